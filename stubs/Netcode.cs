// Stand-in for Unity Netcode for GameObjects: one process is the host (server and client 0).
// Objects spawn with ids, NetworkVariables raise OnValueChanged, RPC arguments are really written
// and read back, a sent ServerRpc runs through __rpc_func_table on the host and a ClientRpc runs
// there when its targets include the local client or name none; other clients have no process
// here, so what is sent to them is dropped. No sockets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;

// The plugin imports this namespace; nothing in it is called.
namespace Unity.Collections
{
    public enum Allocator { Temp }
}

namespace Unity.Netcode
{
    public enum RpcDelivery { Reliable, Unreliable }
    public enum NetworkVariableReadPermission { Everyone }
    public enum NetworkVariableWritePermission { Server }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }

    public struct ServerRpcParams { }
    public struct ClientRpcSendParams { public IReadOnlyList<ulong> TargetClientIds; }
    public struct ClientRpcParams { public ClientRpcSendParams Send; }

    public struct __RpcParams
    {
        public ClientRpcParams Client;
    }

    public class NetworkManager : MonoBehaviour
    {
        private readonly List<ulong> connectedClients = new List<ulong>();
        internal readonly Dictionary<ulong, NetworkObject> spawned = new Dictionary<ulong, NetworkObject>();
        internal ulong nextObjectId = 1;

        public static NetworkManager Singleton { get; private set; }
        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsHost => IsServer && IsClient;
        public bool IsListening { get; private set; }
        public ulong LocalClientId => 0;

        public event Action<ulong> OnClientDisconnectCallback;

        private void Awake() => Singleton = this;

        public bool StartHost()
        {
            IsServer = IsClient = IsListening = true;
            connectedClients.Add(LocalClientId);
            return true;
        }

        // Every client is this one process, so each prefab is already known to all of them.
        public void AddNetworkPrefab(GameObject prefab) { }

        /// <summary>Server: a remote client joins (it has no process here).</summary>
        public void ConnectClient(ulong clientId)
        {
            if (!connectedClients.Contains(clientId)) connectedClients.Add(clientId);
        }

        public void DisconnectClient(ulong clientId)
        {
            if (connectedClients.Remove(clientId)) OnClientDisconnectCallback?.Invoke(clientId);
        }
    }

    public sealed class NetworkObject : MonoBehaviour
    {
        public ulong NetworkObjectId { get; private set; }
        public bool IsSpawned { get; private set; }

        internal NetworkBehaviour[] Behaviours => GetComponentsInChildren<NetworkBehaviour>(true);

        public void Spawn(bool destroyWithScene = false)
        {
            NetworkManager manager = NetworkManager.Singleton;
            if (manager == null || !manager.IsServer) throw new InvalidOperationException("Only the server can spawn NetworkObjects");
            NetworkObjectId = manager.nextObjectId++;
            manager.spawned[NetworkObjectId] = this;
            IsSpawned = true;
            foreach (NetworkBehaviour b in Behaviours) b.OnNetworkSpawn();
        }

        public void Despawn(bool destroy = true)
        {
            if (!IsSpawned) return;
            foreach (NetworkBehaviour b in Behaviours) b.OnNetworkDespawn();
            IsSpawned = false;
            NetworkManager.Singleton.spawned.Remove(NetworkObjectId);
            if (destroy) Destroy(gameObject);
        }
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public delegate void RpcReceiveHandler(NetworkBehaviour behaviour, FastBufferReader reader, __RpcParams parameters);

        public static readonly Dictionary<Type, Dictionary<uint, RpcReceiveHandler>> __rpc_func_table = new Dictionary<Type, Dictionary<uint, RpcReceiveHandler>>();

        protected enum __RpcExecStage { Send, Server, Client }

        protected __RpcExecStage __rpc_exec_stage = __RpcExecStage.Send;

        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public NetworkObject NetworkObject => GetComponentInParent<NetworkObject>();
        public bool IsServer => NetworkManager != null && NetworkManager.IsServer;
        public bool IsClient => NetworkManager != null && NetworkManager.IsClient;
        public bool IsHost => NetworkManager != null && NetworkManager.IsHost;

        public virtual void OnNetworkSpawn() { }
        public virtual void OnNetworkDespawn() { }

        protected FastBufferWriter __beginSendServerRpc(uint rpcMethodId, ServerRpcParams serverRpcParams, RpcDelivery rpcDelivery) => new FastBufferWriter(new List<byte>());

        protected void __endSendServerRpc(ref FastBufferWriter bufferWriter, uint rpcMethodId, ServerRpcParams serverRpcParams, RpcDelivery rpcDelivery)
        {
            Receive(rpcMethodId, bufferWriter, new __RpcParams());
        }

        protected FastBufferWriter __beginSendClientRpc(uint rpcMethodId, ClientRpcParams clientRpcParams, RpcDelivery rpcDelivery) => new FastBufferWriter(new List<byte>());

        protected void __endSendClientRpc(ref FastBufferWriter bufferWriter, uint rpcMethodId, ClientRpcParams clientRpcParams, RpcDelivery rpcDelivery)
        {
            IReadOnlyList<ulong> targets = clientRpcParams.Send.TargetClientIds;
            if (targets == null || targets.Count == 0 || targets.Contains(NetworkManager.LocalClientId))
            {
                Receive(rpcMethodId, bufferWriter, new __RpcParams { Client = clientRpcParams });
            }
        }

        private void Receive(uint rpcMethodId, FastBufferWriter message, __RpcParams parameters)
        {
            for (Type t = GetType(); t != typeof(NetworkBehaviour); t = t.BaseType)
            {
                if (__rpc_func_table.TryGetValue(t, out var table) && table.TryGetValue(rpcMethodId, out RpcReceiveHandler handler))
                {
                    handler(this, new FastBufferReader(message.buffer.ToArray()), parameters);
                    return;
                }
            }
        }
    }

    public class NetworkVariable<T>
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);
        public OnValueChangedDelegate OnValueChanged;
        private T value;

        /// <summary>
        /// Both permissions are ignored by this stub.
        /// </summary>
        public NetworkVariable(T value = default, NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server)
        {
            this.value = value;
        }

        public T Value
        {
            get => value;
            set
            {
                // This stub has no write-permission check, while Netcode throws when a client
                // without write permission sets Value.
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                T previous = this.value;
                this.value = value;
                OnValueChanged?.Invoke(previous, value);
            }
        }
    }

    public struct NetworkBehaviourReference
    {
        private ulong networkObjectId;
        private ushort behaviourIndex;

        public NetworkBehaviourReference(NetworkBehaviour networkBehaviour)
        {
            // An unspawned object has id 0, which TryGet never finds.
            NetworkObject owner = networkBehaviour.NetworkObject;
            networkObjectId = owner.NetworkObjectId;
            behaviourIndex = (ushort)Array.IndexOf(owner.Behaviours, networkBehaviour);
        }

        public static implicit operator NetworkBehaviourReference(NetworkBehaviour networkBehaviour) => new NetworkBehaviourReference(networkBehaviour);

        public bool TryGet<T>(out T networkBehaviour, NetworkManager networkManager = null) where T : NetworkBehaviour
        {
            networkBehaviour = null;
            networkManager ??= NetworkManager.Singleton;
            if (networkManager == null || !networkManager.spawned.TryGetValue(networkObjectId, out NetworkObject owner) || owner == null) return false;
            NetworkBehaviour[] behaviours = owner.Behaviours;
            networkBehaviour = behaviourIndex < behaviours.Length ? behaviours[behaviourIndex] as T : null;
            return networkBehaviour != null;
        }

        internal void Write(FastBufferWriter writer)
        {
            BytePacker.WriteValueBitPacked(writer, networkObjectId);
            BytePacker.WriteValueBitPacked(writer, (ulong)behaviourIndex);
        }

        internal static NetworkBehaviourReference Read(FastBufferReader reader)
        {
            ByteUnpacker.ReadValueBitPacked(reader, out ulong id);
            ByteUnpacker.ReadValueBitPacked(reader, out ulong index);
            return new NetworkBehaviourReference { networkObjectId = id, behaviourIndex = (ushort)index };
        }
    }

    public struct FastBufferWriter
    {
        public struct ForPrimitives { }
        public struct ForNetworkSerializable { }

        internal readonly List<byte> buffer;

        internal FastBufferWriter(List<byte> buffer) { this.buffer = buffer; }

        public void WriteValueSafe<T>(in T value, ForPrimitives unused = default) where T : unmanaged
        {
            T copy = value;
            buffer.AddRange(MemoryMarshal.AsBytes(MemoryMarshal.CreateSpan(ref copy, 1)).ToArray());
        }

        public void WriteValueSafe<T>(T[] value, ForPrimitives unused = default) where T : unmanaged
        {
            WriteValueSafe(value.Length);
            foreach (T item in value) WriteValueSafe(item);
        }

        public void WriteValueSafe(in NetworkBehaviourReference value, ForNetworkSerializable unused = default) => value.Write(this);

        public void WriteValueSafe(string s, bool oneByteChars = false)
        {
            WriteValueSafe(s.Length);
            foreach (char c in s)
            {
                if (oneByteChars) WriteValueSafe((byte)c);
                else WriteValueSafe(c);
            }
        }
    }

    public struct FastBufferReader
    {
        private readonly byte[] data;
        private readonly int[] position;

        internal FastBufferReader(byte[] data)
        {
            this.data = data;
            position = new int[1];
        }

        internal byte ReadByte() => data[position[0]++];

        public void ReadValueSafe<T>(out T value, FastBufferWriter.ForPrimitives unused = default) where T : unmanaged
        {
            value = default;
            Span<byte> bytes = MemoryMarshal.AsBytes(MemoryMarshal.CreateSpan(ref value, 1));
            // Reading past the end throws ArgumentOutOfRangeException from the span here, whereas
            // Netcode's safe reads throw OverflowException.
            new ReadOnlySpan<byte>(data, position[0], bytes.Length).CopyTo(bytes);
            position[0] += bytes.Length;
        }

        public void ReadValueSafe<T>(out T[] value, FastBufferWriter.ForPrimitives unused = default) where T : unmanaged
        {
            ReadValueSafe(out int length);
            value = new T[length];
            for (int i = 0; i < length; i++) ReadValueSafe(out value[i]);
        }

        public void ReadValueSafe(out NetworkBehaviourReference value, FastBufferWriter.ForNetworkSerializable unused = default) => value = NetworkBehaviourReference.Read(this);

        public void ReadValueSafe(out string s, bool oneByteChars = false)
        {
            ReadValueSafe(out int length);
            StringBuilder sb = new StringBuilder(length);
            for (int i = 0; i < length; i++)
            {
                if (oneByteChars) { ReadValueSafe(out byte b); sb.Append((char)b); }
                else { ReadValueSafe(out char c); sb.Append(c); }
            }
            s = sb.ToString();
        }
    }

    // Variable-length integers: seven bits a byte; signed values are zigzag-encoded.
    public static class BytePacker
    {
        public static void WriteValueBitPacked(FastBufferWriter writer, ulong value)
        {
            do
            {
                byte b = (byte)(value & 0x7F);
                value >>= 7;
                writer.buffer.Add(value != 0 ? (byte)(b | 0x80) : b);
            } while (value != 0);
        }

        public static void WriteValueBitPacked(FastBufferWriter writer, int value) => WriteValueBitPacked(writer, (ulong)(uint)((value << 1) ^ (value >> 31)));
    }

    public static class ByteUnpacker
    {
        public static void ReadValueBitPacked(FastBufferReader reader, out ulong value)
        {
            value = 0;
            for (int shift = 0; ; shift += 7)
            {
                byte b = reader.ReadByte();
                value |= (ulong)(b & 0x7F) << shift;
                if ((b & 0x80) == 0) return;
            }
        }

        public static void ReadValueBitPacked(FastBufferReader reader, out int value)
        {
            ReadValueBitPacked(reader, out ulong raw);
            uint zigzag = (uint)raw;
            value = (int)(zigzag >> 1) ^ -(int)(zigzag & 1);
        }
    }
}
