/*
 * Runs a networked arcade cabinet. A player presses it, the host records a per-client session,
 * marks the cabinet occupied and tells that client to open the terminal UI. Three games then run
 * on the host: Mines, Plinko and Crash. Each takes its bet from the scrap item in the player's
 * current slot, rolls the outcome, writes the new scrap value and reports back through client
 * RPCs. Those RPCs raise C# events only on the client whose id matches. Each RPC method has two
 * branches chosen by __rpc_exec_stage: called directly it serializes its arguments under a fixed
 * uint id, and the static __rpc_handler_<id> method registered by RegisterRpcHandlers sets the
 * stage and calls the same method again to run the body. Each game Request method runs a
 * Handle...Local twin in-process when no NetworkManager is listening or the RPC call throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameNetcodeStuff;
using LethalCasinoExtended.Games;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LethalCasinoExtended
{
    public class Terminal : NetworkBehaviour
    {
        // Synced terminal index so all clients see the right variant visuals on spawn
        // (late joiners, host without sync, etc.). Set by the host before/after spawn.
        public NetworkVariable<int> terminalIndex = new NetworkVariable<int>(0,
            NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission.Server);

        /// <summary>
        /// Holds -1 when the cabinet is free, otherwise the claiming client id cast to long. Only
        /// the server writes it. Every peer reads it, so OnInteract can refuse a press locally and
        /// IsOccupied works on clients.
        /// </summary>
        public NetworkVariable<long> occupiedByClientId = new NetworkVariable<long>(-1L,
            NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission.Server);

        /// <summary>
        /// The getter falls back to 0 if the variable is missing. The setter writes only on the
        /// server, so on a client assigning TerminalIndex changes nothing and the host's value
        /// wins.
        /// </summary>
        public int TerminalIndex
        {
            get => terminalIndex == null ? 0 : terminalIndex.Value;
            set { if (terminalIndex != null && IsServer) terminalIndex.Value = value; }
        }

        // Must be called early (Awake) so clients have RPC handlers registered before any client RPC
        public static void RegisterRpcHandlers()
        {
            try
            {
                // Reuses the per-type handler table if one exists, else creates and installs it.
                // Entries are keyed by the same uint that each RPC method passes to
                // __beginSendServerRpc or __beginSendClientRpc. A message whose id has no entry
                // here cannot be dispatched to this type.
                if (!NetworkBehaviour.__rpc_func_table.TryGetValue(typeof(Terminal), out var table) || table == null)
                {
                    table = new Dictionary<uint, NetworkBehaviour.RpcReceiveHandler>();
                    NetworkBehaviour.__rpc_func_table[typeof(Terminal)] = table;
                }

                // Without BindingFlags.Instance only static methods come back, and every receive
                // handler below is static.
                var methods = typeof(Terminal).GetMethods(BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public);
                foreach (var m in methods)
                {
                    if (m.Name.StartsWith("__rpc_handler_"))
                    {
                        // The suffix after the prefix becomes the message id. For example,
                        // __rpc_handler_2278266042 is stored under 2278266042, the id that
                        // ClaimServerRpc writes when sending. Renaming a handler or changing an id
                        // on one side only breaks that RPC.
                        var hashStr = m.Name.Substring("__rpc_handler_".Length);
                        if (uint.TryParse(hashStr, out var hash))
                        {
                            // The handler must match the RpcReceiveHandler signature
                            // (NetworkBehaviour, FastBufferReader, __RpcParams). A mismatch throws
                            // here, and the catch below then logs and skips every method after it
                            // in the loop.
                            var handler = (NetworkBehaviour.RpcReceiveHandler)Delegate.CreateDelegate(typeof(NetworkBehaviour.RpcReceiveHandler), m);
                            // Indexer assignment overwrites, so calling this again from each Awake
                            // and from OnInteract leaves one entry per id rather than duplicates.
                            table[hash] = handler;
                        }
                    }
                }
                // Reports the table's total size, which includes entries already present before
                // this call.
                Plugin.Logger?.LogInfo($"Registered {table.Count} Terminal RPC handlers into NetworkBehaviour.__rpc_func_table");
            }
            catch (Exception e)
            {
                Plugin.Logger?.LogError($"Error registering Terminal RPC handlers: {e}");
            }
        }

        private void Awake()
        {
            // Registration happens before any network message can reach this instance. Every
            // cabinet instance repeats it, which is harmless because the table is keyed by type.
            RegisterRpcHandlers();
        }

        private void Start()
        {
            // Wires the triggers for cabinets that are never network-spawned, such as placement
            // previews, which still need the press to open the UI.
            SetupTriggers();
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            // Wires the triggers again after spawning. SetupTriggers clears old listeners first,
            // so this adds no second handler.
            SetupTriggers();
            // Re-apply variant visuals once the network is up so every peer
            // reflects the host's chosen variant + neon color.
            ApplyVariantVisuals(TerminalIndex);
            // The current value is applied first and the change callback subscribed after it. A
            // late joiner thus renders the value it received at spawn, and later host changes
            // arrive through OnTerminalIndexChanged.
            terminalIndex.OnValueChanged += OnTerminalIndexChanged;
        }

        public override void OnNetworkDespawn()
        {
            // Unsubscribes before base despawn so a value change cannot call ApplyVariantVisuals
            // on a despawned cabinet.
            terminalIndex.OnValueChanged -= OnTerminalIndexChanged;
            base.OnNetworkDespawn();
        }

        private void OnTerminalIndexChanged(int previous, int current)
        {
            // The previous index is ignored; the visuals are simply rebuilt for the new one.
            ApplyVariantVisuals(current);
        }

        // Per-variant styling, including the per-terminal neon color override (if any).
        public void ApplyVariantVisuals(int index)
        {
            // Does nothing if the cabinet has no ArcadeCabinetVisuals. The neon colour argument is
            // null when Plugin.TerminalConfig is null.
            var visuals = GetComponent<ArcadeCabinetVisuals>();
            if (visuals != null) visuals.ApplyVariant(index, Plugin.TerminalConfig?.GetNeonColor(index));
        }

        // Setup interact triggers on the root and all children
        public void SetupTriggers()
        {
            Sprite hoverIcon = ArcadeModelBuilder.GetDefaultHoverIcon();
            // includeInactive is true, so triggers on currently disabled children are configured
            // too and work once enabled.
            var triggers = GetComponentsInChildren<InteractTrigger>(true);
            foreach (var trigger in triggers)
            {
                if (trigger == null) continue;
                // Sets every trigger to a plain single press with no hold and no one-shot, usable
                // with one- or two-handed items. The same icon shows whether or not the trigger is
                // enabled.
                trigger.hoverTip = "[E] Play Arcade";
                trigger.hoverIcon = hoverIcon;
                trigger.disabledHoverIcon = hoverIcon;
                trigger.interactable = true;
                trigger.touchTrigger = false;
                trigger.holdInteraction = false;
                trigger.oneHandedItemAllowed = true;
                trigger.twoHandedItemAllowed = true;
                trigger.triggerOnce = false;
                trigger.timeToHold = 0f;
                // SetupTriggers runs from Start, OnNetworkSpawn and Init. Without clearing first,
                // one press would call OnInteract once per setup call. RemoveAllListeners only
                // removes listeners added from script.
                trigger.onInteract.RemoveAllListeners();
                trigger.onInteract.AddListener(OnInteract);
            }
        }

        // Call this after instantiating a terminal prefab to set index & visuals
        public void Init(int index)
        {
            // On a client this assignment is ignored, but the visuals below still use the passed
            // index. On the host the value change also fires OnTerminalIndexChanged once the
            // object is spawned.
            TerminalIndex = index;
            SetupTriggers();
            ApplyVariantVisuals(index);
        }

        private void OnInteract(PlayerControllerB player)
        {
            // Trigger events may pass no player; the local player is then assumed to be the one
            // pressing.
            if (player == null)
                player = GameNetworkManager.Instance?.localPlayerController;

            if (player == null)
                return;

            Plugin.Logger?.LogInfo($"Player {player.playerUsername} (id {player.playerClientId}) interacted with terminal {TerminalIndex}");

            // Local visual feedback for the press.
            GetComponent<ArcadeCabinetVisuals>()?.AnimatePlayButtonPress();

            // Only another client's id blocks here. If the current holder presses again, the
            // request goes to the server, which finds the holder's existing session and answers
            // with the "Cannot open terminal" tip. The server repeats this occupancy check, so
            // this copy only saves a round trip.
            if (occupiedByClientId.Value != -1L && occupiedByClientId.Value != (long)player.playerClientId)
            {
                // In Lethal Company, DisplayTip signature: (headerText, bodyText, isWarning, useSave, prefsKey)
                HUDManager.Instance?.DisplayTip("Terminal occupied", "Wait for the current player to finish", true, false, "LC_Tip1");
                return;
            }

            // If we're not currently in a network session (e.g. clicking an unspawned
            // placement preview), open the UI directly without going through RPC.
            if (NetworkManager.Singleton == null || !NetworkManager.Singleton.IsListening)
            {
                // Outside a session no TerminalSession or occupancy is recorded; the UI simply
                // opens for this cabinet.
                TerminalUIManager.Instance.Show(this);
                return;
            }

            // Registration is repeated right before the first RPC in case Awake ran before the
            // handler table could be filled.
            RegisterRpcHandlers();
            try
            {
                // The PlayerControllerB converts implicitly to a NetworkBehaviourReference, which
                // the server resolves back to the same player object.
                ClaimServerRpc(player);
            }
            catch (Exception ex)
            {
                Plugin.Logger?.LogError($"ClaimServerRpc exception: {ex}. Opening terminal directly.");
                // Only the server may write the session table and the occupancy variable. A client
                // whose RPC threw just opens its UI without any record.
                if (IsServer)
                {
                    // An empty GameId is the menu state, the same value BackToMenu writes.
                    var session = new TerminalSession { ClientId = player.playerClientId, Terminal = this, GameId = "", Active = true };
                    TerminalManager.SessionsByClient[player.playerClientId] = session;
                    occupiedByClientId.Value = (long)player.playerClientId;
                }
                TerminalUIManager.Instance.Show(this);
            }
        }

        // ---- Networking RPCs & handlers ----
        [ServerRpc(RequireOwnership = false)]
        private void ClaimServerRpc(NetworkBehaviourReference playerRef)
        {
            // Each RPC method here follows one pattern. Called directly, the stage is Send and the
            // method serializes its arguments. When the registered handler receives the message,
            // it sets the stage to Server or Client and calls the method again, so the second
            // block runs the body.
            NetworkManager networkManager = this.NetworkManager;
            if ((object)networkManager != null && networkManager.IsListening)
            {
                // The arguments are written in exactly the order __rpc_handler_2278266042 reads
                // them back.
                if (__rpc_exec_stage == __RpcExecStage.Send && (networkManager.IsClient || networkManager.IsHost))
                {
                    ServerRpcParams server = default(ServerRpcParams);
                    FastBufferWriter bufferWriter = __beginSendServerRpc(2278266042u, server, RpcDelivery.Reliable);
                    bufferWriter.WriteValueSafe(in playerRef, default(FastBufferWriter.ForNetworkSerializable));
                    __endSendServerRpc(ref bufferWriter, 2278266042u, server, RpcDelivery.Reliable);
                }
                if (__rpc_exec_stage == __RpcExecStage.Server && (networkManager.IsServer || networkManager.IsHost))
                {
                    // The stage is reset to Send before any nested RPC call. Without it,
                    // RejectClientRpc and OpenClientRpc below would see a non-Send stage and would
                    // not send.
                    __rpc_exec_stage = __RpcExecStage.Send;
                    if (!IsServer) return;

                    // If the reference no longer resolves, for example because the player
                    // despawned, the claim is dropped with no reply.
                    if (!playerRef.TryGet(out PlayerControllerB player, NetworkManager)) return;
                    ulong clientId = player.playerClientId;

                    var tm = TerminalManager.Instance;
                    if (tm == null) return;

                    // One terminal per client: any existing session, on any cabinet, refuses the
                    // claim.
                    var existing = TerminalManager.GetSession(clientId);
                    if (existing != null)
                    {
                        // TargetClientIds restricts delivery to the requesting client, so other
                        // players get no tip.
                        RejectClientRpc(clientId, "Already using another terminal", new ClientRpcParams { Send = new ClientRpcSendParams { TargetClientIds = new[] { clientId } } });
                        return;
                    }

                    // Because the session check comes first, a client already on another terminal
                    // gets that message even when this cabinet is also occupied.
                    if (occupiedByClientId.Value != -1L)
                    {
                        RejectClientRpc(clientId, "Terminal is occupied", new ClientRpcParams { Send = new ClientRpcSendParams { TargetClientIds = new[] { clientId } } });
                        return;
                    }

                    var session = new TerminalSession
                    {
                        ClientId = clientId,
                        Terminal = this,
                        GameId = "",
                        Active = true
                    };
                    // The session is stored before occupancy is published, so by the time clients
                    // see the occupied flag the host already has the matching session.
                    TerminalManager.SessionsByClient[clientId] = session;
                    occupiedByClientId.Value = (long)clientId;
                    Plugin.Logger?.LogInfo($"Client {clientId} claimed terminal {TerminalIndex}");

                    // Passes this cabinet as terminalRef so the client opens the UI for exactly
                    // the cabinet it claimed.
                    OpenClientRpc(clientId, this, new ClientRpcParams { Send = new ClientRpcSendParams { TargetClientIds = new[] { clientId } } });
                }
            }
        }

        [ClientRpc]
        private void OpenClientRpc(ulong clientId, NetworkBehaviourReference terminalRef, ClientRpcParams clientRpcParams = default)
        {
            NetworkManager networkManager = this.NetworkManager;
            if ((object)networkManager != null && networkManager.IsListening)
            {
                // Client RPCs are sent only from the server or host; a pure client calling this
                // only hits the receive branch when the handler sets the stage.
                if (__rpc_exec_stage == __RpcExecStage.Send && (networkManager.IsServer || networkManager.IsHost))
                {
                    FastBufferWriter bufferWriter = __beginSendClientRpc(1352801722u, clientRpcParams, RpcDelivery.Reliable);
                    BytePacker.WriteValueBitPacked(bufferWriter, clientId);
                    bufferWriter.WriteValueSafe(in terminalRef, default(FastBufferWriter.ForNetworkSerializable));
                    __endSendClientRpc(ref bufferWriter, 1352801722u, clientRpcParams, RpcDelivery.Reliable);
                }
                if (__rpc_exec_stage == __RpcExecStage.Client && (networkManager.IsClient || networkManager.IsHost))
                {
                    // Because the send was targeted, only the claiming client normally runs this
                    // body.
                    if (!IsClient) return;

                    try
                    {
                        Terminal target = this;
                        // Prefers the cabinet named in the message and falls back to the receiving
                        // instance if the reference cannot be resolved on this peer.
                        if (terminalRef.TryGet(out Terminal t, NetworkManager) && t != null)
                        {
                            target = t;
                        }
                        Plugin.Logger?.LogInfo($"Opening UI for terminal {target.TerminalIndex}");
                        // Exceptions from showing the UI are logged and swallowed, so a UI failure
                        // does not disrupt message processing.
                        TerminalUIManager.Instance.Show(target);
                    }
                    catch (Exception e)
                    {
                        Plugin.Logger?.LogError($"Error in OpenClientRpc: {e}");
                    }
                }
            }
        }

        [ClientRpc]
        private void RejectClientRpc(ulong clientId, string reason, ClientRpcParams clientRpcParams = default)
        {
            NetworkManager networkManager = this.NetworkManager;
            if ((object)networkManager != null && networkManager.IsListening)
            {
                if (__rpc_exec_stage == __RpcExecStage.Send && (networkManager.IsServer || networkManager.IsHost))
                {
                    FastBufferWriter bufferWriter = __beginSendClientRpc(737501558u, clientRpcParams, RpcDelivery.Reliable);
                    BytePacker.WriteValueBitPacked(bufferWriter, clientId);
                    // A string may be null, so a presence flag is written first and the string
                    // only when present. The handler mirrors this order exactly.
                    bool flag = reason != null;
                    bufferWriter.WriteValueSafe(in flag, default(FastBufferWriter.ForPrimitives));
                    if (flag)
                    {
                        bufferWriter.WriteValueSafe(reason, oneByteChars: false);
                    }
                    __endSendClientRpc(ref bufferWriter, 737501558u, clientRpcParams, RpcDelivery.Reliable);
                }
                if (__rpc_exec_stage == __RpcExecStage.Client && (networkManager.IsClient || networkManager.IsHost))
                {
                    if (!IsClient) return;
                    // Matches the exact literal sent by ClaimServerRpc. Any other reason,
                    // including null, shows the "Cannot open terminal" tip, so changing one text
                    // without the other shows the wrong message.
                    if (reason == "Terminal is occupied")
                    {
                        HUDManager.Instance?.DisplayTip("Terminal occupied", "Wait for the current player to finish", true, false, "LC_Tip1");
                    }
                    else
                    {
                        HUDManager.Instance?.DisplayTip("Cannot open terminal", "Finish using your current terminal first", true, false, "LC_Tip1");
                    }
                }
            }
        }

        [ServerRpc(RequireOwnership = false)]
        private void ReleaseServerRpc(NetworkBehaviourReference playerRef)
        {
            NetworkManager networkManager = this.NetworkManager;
            if ((object)networkManager != null && networkManager.IsListening)
            {
                if (__rpc_exec_stage == __RpcExecStage.Send && (networkManager.IsClient || networkManager.IsHost))
                {
                    ServerRpcParams server = default(ServerRpcParams);
                    FastBufferWriter bufferWriter = __beginSendServerRpc(1833020988u, server, RpcDelivery.Reliable);
                    bufferWriter.WriteValueSafe(in playerRef, default(FastBufferWriter.ForNetworkSerializable));
                    __endSendServerRpc(ref bufferWriter, 1833020988u, server, RpcDelivery.Reliable);
                }
                if (__rpc_exec_stage == __RpcExecStage.Server && (networkManager.IsServer || networkManager.IsHost))
                {
                    // The stage is reset before sending ClosedClientRpc below, for the same reason
                    // as in ClaimServerRpc.
                    __rpc_exec_stage = __RpcExecStage.Send;
                    if (!IsServer) return;

                    if (!playerRef.TryGet(out PlayerControllerB player, NetworkManager)) return;
                    ulong clientId = player.playerClientId;
                    var session = TerminalManager.GetSession(clientId);
                    // The session is freed only if it belongs to this cabinet. ClosedClientRpc is
                    // sent either way, so the requester's UI closes even when no matching session
                    // was found.
                    if (session != null && session.Terminal == this) TerminalManager.FreeSession(session);

                    ClosedClientRpc(clientId, new ClientRpcParams { Send = new ClientRpcSendParams { TargetClientIds = new[] { clientId } } });
                }
            }
        }

        [ClientRpc]
        private void ClosedClientRpc(ulong clientId, ClientRpcParams clientRpcParams = default)
        {
            NetworkManager networkManager = this.NetworkManager;
            if ((object)networkManager != null && networkManager.IsListening)
            {
                if (__rpc_exec_stage == __RpcExecStage.Send && (networkManager.IsServer || networkManager.IsHost))
                {
                    FastBufferWriter bufferWriter = __beginSendClientRpc(3872714795u, clientRpcParams, RpcDelivery.Reliable);
                    BytePacker.WriteValueBitPacked(bufferWriter, clientId);
                    __endSendClientRpc(ref bufferWriter, 3872714795u, clientRpcParams, RpcDelivery.Reliable);
                }
                if (__rpc_exec_stage == __RpcExecStage.Client && (networkManager.IsClient || networkManager.IsHost))
                {
                    if (!IsClient) return;
                    try
                    {
                        // Closes the UI via TerminalUIManager.
                        TerminalUIManager.Instance.CloseSessionInternal();
                    }
                    catch (Exception e)
                    {
                        Plugin.Logger?.LogError($"Error in ClosedClientRpc: {e}");
                    }
                }
            }
        }

        [ServerRpc(RequireOwnership = false)]
        private void SelectGameServerRpc(NetworkBehaviourReference playerRef, string gameId)
        {
            NetworkManager networkManager = this.NetworkManager;
            if ((object)networkManager != null && networkManager.IsListening)
            {
                if (__rpc_exec_stage == __RpcExecStage.Send && (networkManager.IsClient || networkManager.IsHost))
                {
                    ServerRpcParams server = default(ServerRpcParams);
                    FastBufferWriter bufferWriter = __beginSendServerRpc(3452528919u, server, RpcDelivery.Reliable);
                    bufferWriter.WriteValueSafe(in playerRef, default(FastBufferWriter.ForNetworkSerializable));
                    bool flag = gameId != null;
                    bufferWriter.WriteValueSafe(in flag, default(FastBufferWriter.ForPrimitives));
                    if (flag)
                    {
                        bufferWriter.WriteValueSafe(gameId, oneByteChars: false);
                    }
                    __endSendServerRpc(ref bufferWriter, 3452528919u, server, RpcDelivery.Reliable);
                }
                if (__rpc_exec_stage == __RpcExecStage.Server && (networkManager.IsServer || networkManager.IsHost))
                {
                    // The GameId is stored on the host's session only, with no reply to the
                    // client; the client's UI is expected to change screens on its own.
                    if (!IsServer) return;

                    if (!playerRef.TryGet(out PlayerControllerB player, NetworkManager)) return;
                    ulong clientId = player.playerClientId;
                    var session = TerminalManager.GetSession(clientId);
                    // A null gameId is stored as null, unlike BackToMenu, which stores an empty
                    // string.
                    if (session != null && session.Terminal == this) session.GameId = gameId;
                }
            }
        }

        [ServerRpc(RequireOwnership = false)]
        private void BackToMenuServerRpc(NetworkBehaviourReference playerRef)
        {
            NetworkManager networkManager = this.NetworkManager;
            if ((object)networkManager != null && networkManager.IsListening)
            {
                if (__rpc_exec_stage == __RpcExecStage.Send && (networkManager.IsClient || networkManager.IsHost))
                {
                    ServerRpcParams server = default(ServerRpcParams);
                    FastBufferWriter bufferWriter = __beginSendServerRpc(2032275562u, server, RpcDelivery.Reliable);
                    bufferWriter.WriteValueSafe(in playerRef, default(FastBufferWriter.ForNetworkSerializable));
                    __endSendServerRpc(ref bufferWriter, 2032275562u, server, RpcDelivery.Reliable);
                }
                if (__rpc_exec_stage == __RpcExecStage.Server && (networkManager.IsServer || networkManager.IsHost))
                {
                    if (!IsServer) return;

                    if (!playerRef.TryGet(out PlayerControllerB player, NetworkManager)) return;
                    ulong clientId = player.playerClientId;
                    var session = TerminalManager.GetSession(clientId);
                    // An empty GameId returns the session to the menu state.
                    if (session != null && session.Terminal == this) session.GameId = "";
                }
            }
        }

        // client state query helper
        public bool IsOccupied => occupiedByClientId.Value != -1L;

        // ---------------------------------------------------------------
        // Mines RPCs
        // ---------------------------------------------------------------
        public class MinesHostState
        {
            /// <summary>
            /// Duplicates the dictionary key so the state object can be logged or passed around on
            /// its own.
            /// </summary>
            public ulong ClientId;
            /// <summary>
            /// The stake already deducted from ScrapItem when the round started; payouts are
            /// computed from it.
            /// </summary>
            public int Bet;
            /// <summary>
            /// The number of true entries in MineGrid, 1 to 24 on the networked path.
            /// </summary>
            public int MineCount;
            /// <summary>
            /// The number of safe tiles revealed so far. It drives the multiplier and the
            /// perfect-clear check.
            /// </summary>
            public int GemsFound;
            /// <summary>
            /// Index i (0 to 24) is true when that tile holds a mine. Revealed is a parallel array
            /// of the same length that marks tiles already picked.
            /// </summary>
            public bool[] MineGrid = new bool[25];
            public bool[] Revealed = new bool[25];
            /// <summary>
            /// Becomes false on a mine hit, a perfect clear or a cash-out. After that, every
            /// further reveal or cash-out request for this round is ignored.
            /// </summary>
            public bool Active;
            /// <summary>
            /// The scrap item whose scrapValue serves as the balance. It is captured at round
            /// start, so payouts credit that item even if the player switches slots.
            /// </summary>
            public GrabbableObject ScrapItem;
        }

        /// <summary>
        /// Keyed by client id, one round per client on this cabinet. Starting a new round replaces
        /// the entry, whatever state the old one was in.
        /// </summary>
        public readonly Dictionary<ulong, MinesHostState> ActiveMines = new Dictionary<ulong, MinesHostState>();

        /// <summary>
        /// Raised with (bet, mineCount, balance after the bet).
        /// </summary>
        public event System.Action<int, int, int> OnMinesRoundStarted;
        /// <summary>
        /// Raised with (tileIndex, gemsFound, current multiplier, cashout value at that
        /// multiplier).
        /// </summary>
        public event System.Action<int, int, float, int> OnMinesTileRevealed;
        /// <summary>
        /// Raised with (won, payout, new balance, mine bitmask) so the UI can show every mine
        /// position at the end.
        /// </summary>
        public event System.Action<bool, int, int, int> OnMinesRoundEnded;

        [ServerRpc(RequireOwnership = false)]
        private void StartMinesRoundServerRpc(NetworkBehaviourReference playerRef, int bet, int mineCount)
        {
            NetworkManager nm = NetworkManager;
            if (nm == null || !nm.IsListening) return;

            if (__rpc_exec_stage == __RpcExecStage.Send && (nm.IsClient || nm.IsHost))
            {
                var sendParams = default(ServerRpcParams);
                var writer = __beginSendServerRpc(614083553u, sendParams, RpcDelivery.Reliable);
                writer.WriteValueSafe(in playerRef, default(FastBufferWriter.ForNetworkSerializable));
                BytePacker.WriteValueBitPacked(writer, bet);
                BytePacker.WriteValueBitPacked(writer, mineCount);
                __endSendServerRpc(ref writer, 614083553u, sendParams, RpcDelivery.Reliable);
            }

            if (__rpc_exec_stage == __RpcExecStage.Server && (nm.IsServer || nm.IsHost))
            {
                // The stage is reset before SyncScrapValueClientRpc and MinesRoundStartedClientRpc
                // below so they take their send branch.
                __rpc_exec_stage = __RpcExecStage.Send;
                if (!IsServer) return;

                if (!playerRef.TryGet(out PlayerControllerB player, NetworkManager) || player == null) return;
                ulong clientId = player.playerClientId;

                // Access held scrap on player
                if (player.ItemSlots == null || player.currentItemSlot < 0 || player.currentItemSlot >= player.ItemSlots.Length) return;
                // The bet is paid from whatever item is in the player's active slot at request
                // time.
                GrabbableObject heldItem = player.ItemSlots[player.currentItemSlot];
                if (heldItem == null) return;

                // Uses defaults of 5 and 100 when no config is loaded.
                int minBet = Plugin.TerminalConfig != null ? Plugin.TerminalConfig.MinBet.Value : 5;
                int maxBet = Plugin.TerminalConfig != null ? Plugin.TerminalConfig.MaxBet.Value : 100;
                // The upper bound is the lower of the max bet and the item's value. Example: bet
                // 150 with limits 5–100 and scrap worth 60 gives a bet of 60.
                bet = Mathf.Clamp(bet, minBet, Mathf.Min(maxBet, heldItem.scrapValue));
                // Capping at 24 leaves at least one safe tile out of 25, so a perfect clear stays
                // reachable and the multiplier's divisor never reaches zero.
                mineCount = Mathf.Clamp(mineCount, 1, 24);

                if (heldItem.scrapValue < bet) return; // Not enough scrap

                int remainingBalance = heldItem.scrapValue - bet;
                // The stake is taken up front. Every later payout adds the full bet times
                // multiplier, so what comes back includes the stake.
                heldItem.SetScrapValue(remainingBalance);

                // Synchronize scrap value instantly to ensure clients see the deducted balance immediately (ghost scrap)
                SyncScrapValueClientRpc(heldItem, remainingBalance);

                var state = new MinesHostState
                {
                    ClientId = clientId,
                    Bet = bet,
                    MineCount = mineCount,
                    GemsFound = 0,
                    Active = true,
                    ScrapItem = heldItem
                };

                // Generate mine grid
                System.Random rng = new System.Random();
                // Sorting 0..24 by random keys shuffles them; taking the first mineCount gives
                // that many distinct mine positions, and the HashSet makes the lookup below cheap.
                var indices = Enumerable.Range(0, 25).OrderBy(_ => rng.Next()).Take(mineCount).ToHashSet();
                for (int i = 0; i < 25; i++)
                {
                    state.MineGrid[i] = indices.Contains(i);
                    state.Revealed[i] = false;
                }

                ActiveMines[clientId] = state;
                Plugin.Logger?.LogInfo($"Client {clientId} started Mines round: bet=${bet}, mines={mineCount}, remaining balance=${remainingBalance}");

                // Broadcast to all clients. The receive branch raises the event only on the client
                // whose local player id equals clientId.
                MinesRoundStartedClientRpc(clientId, bet, mineCount, remainingBalance);
            }
        }

        [ClientRpc]
        private void MinesRoundStartedClientRpc(ulong clientId, int bet, int mineCount, int newBalance, ClientRpcParams clientRpcParams = default)
        {
            NetworkManager nm = NetworkManager;
            if (nm == null || !nm.IsListening) return;

            if (__rpc_exec_stage == __RpcExecStage.Send && (nm.IsServer || nm.IsHost))
            {
                var writer = __beginSendClientRpc(540047782u, clientRpcParams, RpcDelivery.Reliable);
                BytePacker.WriteValueBitPacked(writer, clientId);
                BytePacker.WriteValueBitPacked(writer, bet);
                BytePacker.WriteValueBitPacked(writer, mineCount);
                BytePacker.WriteValueBitPacked(writer, newBalance);
                __endSendClientRpc(ref writer, 540047782u, clientRpcParams, RpcDelivery.Reliable);
            }

            if (__rpc_exec_stage == __RpcExecStage.Client && (nm.IsClient || nm.IsHost))
            {
                if (!IsClient) return;

                PlayerControllerB local = GameNetworkManager.Instance?.localPlayerController;
                // Clients not playing this round ignore the message.
                if (local != null && local.playerClientId == clientId)
                {
                    OnMinesRoundStarted?.Invoke(bet, mineCount, newBalance);
                }
            }
        }

        [ServerRpc(RequireOwnership = false)]
        private void RevealMinesTileServerRpc(NetworkBehaviourReference playerRef, int tileIndex)
        {
            NetworkManager nm = NetworkManager;
            if (nm == null || !nm.IsListening) return;

            if (__rpc_exec_stage == __RpcExecStage.Send && (nm.IsClient || nm.IsHost))
            {
                var sendParams = default(ServerRpcParams);
                var writer = __beginSendServerRpc(346018116u, sendParams, RpcDelivery.Reliable);
                writer.WriteValueSafe(in playerRef, default(FastBufferWriter.ForNetworkSerializable));
                BytePacker.WriteValueBitPacked(writer, tileIndex);
                __endSendServerRpc(ref writer, 346018116u, sendParams, RpcDelivery.Reliable);
            }

            if (__rpc_exec_stage == __RpcExecStage.Server && (nm.IsServer || nm.IsHost))
            {
                __rpc_exec_stage = __RpcExecStage.Send;
                if (!IsServer) return;

                if (!playerRef.TryGet(out PlayerControllerB player, NetworkManager) || player == null) return;
                ulong clientId = player.playerClientId;

                // Ignores requests from clients with no round or a finished round.
                if (!ActiveMines.TryGetValue(clientId, out var state) || !state.Active) return;
                // Rejects out-of-range indices and tiles already picked. Because the tile is
                // marked revealed before the outcome, a repeated request for the same tile does
                // nothing.
                if (tileIndex < 0 || tileIndex >= 25 || state.Revealed[tileIndex]) return;

                state.Revealed[tileIndex] = true;

                // Bit i is set when tile i holds a mine. For example, mines at tiles 0 and 3 give
                // 1 | 8 = 9. Twenty-five bits fit in an int.
                int mineBitmask = 0;
                for (int i = 0; i < 25; i++)
                {
                    if (state.MineGrid[i]) mineBitmask |= (1 << i);
                }

                GrabbableObject heldItem = state.ScrapItem;

                if (state.MineGrid[tileIndex])
                {
                    // HIT MINE!
                    state.Active = false;
                    Plugin.Logger?.LogInfo($"Client {clientId} hit a mine at tile {tileIndex}!");

                    // Remove the scrap entirely if it's 0
                    if (heldItem != null && heldItem.scrapValue <= 0 && heldItem.NetworkObject != null && heldItem.NetworkObject.IsSpawned)
                    {
                        // Despawns only when the remaining balance is zero or below, meaning the
                        // bet used up the whole item. A hit with value left over keeps the item.
                        heldItem.NetworkObject.Despawn(true);
                    }

                    // Payout is 0 and the balance is left as it was, because the stake was already
                    // removed when the round started.
                    int newBalance = heldItem != null ? heldItem.scrapValue : 0;
                    MinesRoundEndedClientRpc(clientId, false, 0, newBalance, mineBitmask);
                }
                else
                {
                    // SAFE GEM!
                    state.GemsFound++;

                    // Calculate payout multiplier: 0.96 * product of (TotalTiles - i) / (TotalTiles - MinesCount - i)
                    double multRaw = 0.96;
                    // The multiplier is 0.96 divided by the chance of surviving GemsFound picks.
                    // Example: 3 mines and 2 gems gives 0.96 × 25/22 × 24/21 ≈ 1.2468.
                    for (int i = 0; i < state.GemsFound; i++)
                    {
                        multRaw *= (double)(25 - i) / (25 - state.MineCount - i);
                    }
                    // That value is rounded to 1.25, then a bet of 20 gives floor(20 × 1.25) = 25.
                    // Rounding happens before the floor, so the client sees the same multiplier
                    // that is paid.
                    float multiplier = (float)Math.Round(multRaw, 2);
                    int cashout = (int)Math.Floor(state.Bet * multiplier);

                    // The round ends automatically once every safe tile is found. Example: 24
                    // mines, and the first gem already clears it at 0.96 × 25 = 24.00.
                    if (state.GemsFound >= (25 - state.MineCount))
                    {
                        // PERFECT CLEAR!
                        state.Active = false;
                        // The final tile is reported before the round end, so the client can show
                        // the last gem before the result.
                        MinesTileRevealedClientRpc(clientId, tileIndex, state.GemsFound, multiplier, cashout);
                        int payout = cashout;
                        int newBalance = (heldItem != null ? heldItem.scrapValue : 0) + payout;
                        if (heldItem != null)
                        {
                            heldItem.SetScrapValue(newBalance);
                            // Each balance change is broadcast so every peer sees the credited
                            // value.
                            SyncScrapValueClientRpc(heldItem, newBalance);
                        }

                        Plugin.Logger?.LogInfo($"Client {clientId} cleared all gems! Payout: ${payout}, balance: ${newBalance}");
                        MinesRoundEndedClientRpc(clientId, true, payout, newBalance, mineBitmask);
                    }
                    else
                    {
                        // cashout is what CashOutMinesServerRpc would pay if called right now,
                        // since it uses the same formula.
                        MinesTileRevealedClientRpc(clientId, tileIndex, state.GemsFound, multiplier, cashout);
                    }
                }
            }
        }

        [ClientRpc]
        private void MinesTileRevealedClientRpc(ulong clientId, int tileIndex, int gemsFound, float multiplier, int cashout, ClientRpcParams clientRpcParams = default)
        {
            NetworkManager nm = NetworkManager;
            if (nm == null || !nm.IsListening) return;

            if (__rpc_exec_stage == __RpcExecStage.Send && (nm.IsServer || nm.IsHost))
            {
                var writer = __beginSendClientRpc(2874212767u, clientRpcParams, RpcDelivery.Reliable);
                BytePacker.WriteValueBitPacked(writer, clientId);
                BytePacker.WriteValueBitPacked(writer, tileIndex);
                BytePacker.WriteValueBitPacked(writer, gemsFound);
                // The float is written as raw bytes while the integers are bit-packed; the handler
                // reads each with the matching method.
                writer.WriteValueSafe(in multiplier, default(FastBufferWriter.ForPrimitives));
                BytePacker.WriteValueBitPacked(writer, cashout);
                __endSendClientRpc(ref writer, 2874212767u, clientRpcParams, RpcDelivery.Reliable);
            }

            if (__rpc_exec_stage == __RpcExecStage.Client && (nm.IsClient || nm.IsHost))
            {
                if (!IsClient) return;

                PlayerControllerB local = GameNetworkManager.Instance?.localPlayerController;
                if (local != null && local.playerClientId == clientId)
                {
                    OnMinesTileRevealed?.Invoke(tileIndex, gemsFound, multiplier, cashout);
                }
            }
        }

        [ServerRpc(RequireOwnership = false)]
        private void CashOutMinesServerRpc(NetworkBehaviourReference playerRef)
        {
            NetworkManager nm = NetworkManager;
            if (nm == null || !nm.IsListening) return;

            if (__rpc_exec_stage == __RpcExecStage.Send && (nm.IsClient || nm.IsHost))
            {
                var sendParams = default(ServerRpcParams);
                var writer = __beginSendServerRpc(4050884128u, sendParams, RpcDelivery.Reliable);
                writer.WriteValueSafe(in playerRef, default(FastBufferWriter.ForNetworkSerializable));
                __endSendServerRpc(ref writer, 4050884128u, sendParams, RpcDelivery.Reliable);
            }

            if (__rpc_exec_stage == __RpcExecStage.Server && (nm.IsServer || nm.IsHost))
            {
                __rpc_exec_stage = __RpcExecStage.Send;
                if (!IsServer) return;

                if (!playerRef.TryGet(out PlayerControllerB player, NetworkManager) || player == null) return;
                ulong clientId = player.playerClientId;

                // A cash-out needs at least one gem, so a player cannot take back the stake at
                // 0.96× without revealing a tile.
                if (!ActiveMines.TryGetValue(clientId, out var state) || !state.Active || state.GemsFound <= 0) return;

                // Active is cleared before crediting, so a second cash-out request cannot pay
                // twice.
                state.Active = false;

                // Calculate payout
                double multRaw = 0.96;
                for (int i = 0; i < state.GemsFound; i++)
                {
                    multRaw *= (double)(25 - i) / (25 - state.MineCount - i);
                }
                float finalMult = (float)Math.Round(multRaw, 2);
                int payout = (int)Math.Floor(state.Bet * finalMult);

                GrabbableObject heldItem = state.ScrapItem;
                // Example: scrap worth 100 and a bet of 20 leaves 80. Cashing out at 1.25 adds 25,
                // for a balance of 105.
                int newBalance = (heldItem != null ? heldItem.scrapValue : 0) + payout;
                if (heldItem != null)
                {
                    heldItem.SetScrapValue(newBalance);
                    SyncScrapValueClientRpc(heldItem, newBalance);
                }

                // The bitmask is built so the client can reveal every mine after a cash-out.
                int mineBitmask = 0;
                for (int i = 0; i < 25; i++)
                {
                    if (state.MineGrid[i]) mineBitmask |= (1 << i);
                }

                Plugin.Logger?.LogInfo($"Client {clientId} cashed out Mines! Payout: ${payout}, final balance: ${newBalance}");
                MinesRoundEndedClientRpc(clientId, true, payout, newBalance, mineBitmask);
            }
        }

        [ClientRpc]
        private void MinesRoundEndedClientRpc(ulong clientId, bool won, int payout, int newBalance, int mineBitmask, ClientRpcParams clientRpcParams = default)
        {
            NetworkManager nm = NetworkManager;
            if (nm == null || !nm.IsListening) return;

            if (__rpc_exec_stage == __RpcExecStage.Send && (nm.IsServer || nm.IsHost))
            {
                var writer = __beginSendClientRpc(3258891529u, clientRpcParams, RpcDelivery.Reliable);
                BytePacker.WriteValueBitPacked(writer, clientId);
                writer.WriteValueSafe(in won, default(FastBufferWriter.ForPrimitives));
                BytePacker.WriteValueBitPacked(writer, payout);
                BytePacker.WriteValueBitPacked(writer, newBalance);
                BytePacker.WriteValueBitPacked(writer, mineBitmask);
                __endSendClientRpc(ref writer, 3258891529u, clientRpcParams, RpcDelivery.Reliable);
            }

            if (__rpc_exec_stage == __RpcExecStage.Client && (nm.IsClient || nm.IsHost))
            {
                if (!IsClient) return;

                PlayerControllerB local = GameNetworkManager.Instance?.localPlayerController;
                if (local != null && local.playerClientId == clientId)
                {
                    // won is true for both cash-out and perfect clear; payout is 0 on a mine hit.
                    OnMinesRoundEnded?.Invoke(won, payout, newBalance, mineBitmask);
                }
            }
        }

        [ClientRpc]
        private void SyncScrapValueClientRpc(NetworkBehaviourReference scrapRef, int newValue, ClientRpcParams clientRpcParams = default)
        {
            NetworkManager nm = NetworkManager;
            if (nm == null || !nm.IsListening) return;

            if (__rpc_exec_stage == __RpcExecStage.Send && (nm.IsServer || nm.IsHost))
            {
                var writer = __beginSendClientRpc(2102377053u, clientRpcParams, RpcDelivery.Reliable);
                writer.WriteValueSafe(in scrapRef, default(FastBufferWriter.ForNetworkSerializable));
                BytePacker.WriteValueBitPacked(writer, newValue);
                __endSendClientRpc(ref writer, 2102377053u, clientRpcParams, RpcDelivery.Reliable);
            }

            if (__rpc_exec_stage == __RpcExecStage.Client && (nm.IsClient || nm.IsHost))
            {
                if (!IsClient) return;

                // The scrap may not resolve on a peer where it has already been despawned; such
                // peers skip the update.
                if (scrapRef.TryGet(out GrabbableObject scrap, NetworkManager) && scrap != null)
                {
                    scrap.SetScrapValue(newValue);
                }
            }
        }

        public void SetOccupied(long clientId)
        {
            if (IsServer)
            {
                // Occupancy is written only on the server; on clients the call has no effect, and
                // the value syncs from the host.
                occupiedByClientId.Value = clientId;
            }
        }

        // Client -> server release request convenience
        public void RequestRelease(PlayerControllerB player)
        {
            if (player == null) return;
            try
            {
                // Not listening means no networked session, so the release is done in-process. An
                // exception from the RPC also falls back to the local path.
                if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsListening)
                {
                    ReleaseServerRpc(player);
                }
                else
                {
                    HandleReleaseLocal(player.playerClientId);
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger?.LogWarning($"ReleaseServerRpc error: {ex}. Handling release locally.");
                HandleReleaseLocal(player.playerClientId);
            }
        }

        private void HandleReleaseLocal(ulong clientId)
        {
            // Frees the session only if it belongs to this cabinet, then clears occupancy and
            // closes the UI whatever the session state was.
            var session = TerminalManager.GetSession(clientId);
            if (session != null && session.Terminal == this)
            {
                TerminalManager.FreeSession(session);
            }
            SetOccupied(-1L);
            TerminalUIManager.Instance.CloseSessionInternal();
        }

        public void RequestSelectGame(PlayerControllerB player, string gameId)
        {
            if (player == null) return;
            try
            {
                // Outside a session the GameId is set on the local session directly. If the RPC
                // call throws, the choice is only logged and not applied locally.
                if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsListening)
                {
                    SelectGameServerRpc(player, gameId);
                }
                else
                {
                    var session = TerminalManager.GetSession(player.playerClientId);
                    if (session != null && session.Terminal == this) session.GameId = gameId;
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger?.LogWarning($"SelectGameServerRpc error: {ex}");
            }
        }

        public void RequestBackToMenu(PlayerControllerB player)
        {
            if (player == null) return;
            try
            {
                if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsListening)
                {
                    BackToMenuServerRpc(player);
                }
                else
                {
                    var session = TerminalManager.GetSession(player.playerClientId);
                    if (session != null && session.Terminal == this) session.GameId = "";
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger?.LogWarning($"BackToMenuServerRpc error: {ex}");
            }
        }

        public void RequestStartMinesRound(int bet, int mineCount)
        {
            // The game Request methods always act for the local player, never for a passed-in
            // player.
            PlayerControllerB local = GameNetworkManager.Instance?.localPlayerController;
            if (local == null) return;
            try
            {
                if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsListening)
                {
                    // Outside a session, and when the RPC throws, the round runs in-process
                    // through HandleStartMinesRoundLocal.
                    StartMinesRoundServerRpc(local, bet, mineCount);
                }
                else
                {
                    // Local fallback
                    HandleStartMinesRoundLocal(local, bet, mineCount);
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger?.LogWarning($"RequestStartMinesRound error: {ex}. Running locally.");
                HandleStartMinesRoundLocal(local, bet, mineCount);
            }
        }

        public void RequestRevealMinesTile(int tileIndex)
        {
            PlayerControllerB local = GameNetworkManager.Instance?.localPlayerController;
            if (local == null) return;
            try
            {
                if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsListening)
                {
                    RevealMinesTileServerRpc(local, tileIndex);
                }
                else
                {
                    HandleRevealMinesTileLocal(local, tileIndex);
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger?.LogWarning($"RequestRevealMinesTile error: {ex}. Running locally.");
                HandleRevealMinesTileLocal(local, tileIndex);
            }
        }

        public void RequestCashOutMines()
        {
            PlayerControllerB local = GameNetworkManager.Instance?.localPlayerController;
            if (local == null) return;
            try
            {
                if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsListening)
                {
                    CashOutMinesServerRpc(local);
                }
                else
                {
                    HandleCashOutMinesLocal(local);
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger?.LogWarning($"RequestCashOutMines error: {ex}. Running locally.");
                HandleCashOutMinesLocal(local);
            }
        }

        private void HandleStartMinesRoundLocal(PlayerControllerB player, int bet, int mineCount)
        {
            if (player.ItemSlots == null || player.currentItemSlot < 0 || player.currentItemSlot >= player.ItemSlots.Length) return;
            GrabbableObject heldItem = player.ItemSlots[player.currentItemSlot];
            // The local version uses the bet and mine count as given, with no config limits
            // applied.
            if (heldItem == null || heldItem.scrapValue < bet) return;

            int remainingBalance = heldItem.scrapValue - bet;
            // The stake is deducted locally; there is no sync RPC because there are no other
            // peers.
            heldItem.SetScrapValue(remainingBalance);

            var state = new MinesHostState
            {
                ClientId = player.playerClientId,
                Bet = bet,
                MineCount = mineCount,
                GemsFound = 0,
                Active = true,
                ScrapItem = heldItem
            };

            System.Random rng = new System.Random();
            var indices = Enumerable.Range(0, 25).OrderBy(_ => rng.Next()).Take(mineCount).ToHashSet();
            for (int i = 0; i < 25; i++)
            {
                state.MineGrid[i] = indices.Contains(i);
                state.Revealed[i] = false;
            }

            ActiveMines[player.playerClientId] = state;
            // The event is raised directly, because there is no client RPC whose receive branch
            // could raise it.
            OnMinesRoundStarted?.Invoke(bet, mineCount, remainingBalance);
        }

        private void HandleRevealMinesTileLocal(PlayerControllerB player, int tileIndex)
        {
            if (!ActiveMines.TryGetValue(player.playerClientId, out var state) || !state.Active) return;
            if (tileIndex < 0 || tileIndex >= 25 || state.Revealed[tileIndex]) return;

            state.Revealed[tileIndex] = true;

            int mineBitmask = 0;
            for (int i = 0; i < 25; i++)
            {
                if (state.MineGrid[i]) mineBitmask |= (1 << i);
            }

            GrabbableObject heldItem = state.ScrapItem;

            // The outcome rules match RevealMinesTileServerRpc, but a mine hit never despawns the
            // item here.
            if (state.MineGrid[tileIndex])
            {
                state.Active = false;
                int newBalance = heldItem != null ? heldItem.scrapValue : 0;
                OnMinesRoundEnded?.Invoke(false, 0, newBalance, mineBitmask);
            }
            else
            {
                state.GemsFound++;

                double multRaw = 0.96;
                for (int i = 0; i < state.GemsFound; i++)
                {
                    multRaw *= (double)(25 - i) / (25 - state.MineCount - i);
                }
                float multiplier = (float)Math.Round(multRaw, 2);
                int cashout = (int)Math.Floor(state.Bet * multiplier);

                // On a perfect clear the round-end event fires without a preceding tile-revealed
                // event, unlike the networked path.
                if (state.GemsFound >= (25 - state.MineCount))
                {
                    state.Active = false;
                    int payout = cashout;
                    int newBalance = (heldItem != null ? heldItem.scrapValue : 0) + payout;
                    if (heldItem != null) heldItem.SetScrapValue(newBalance);
                    OnMinesRoundEnded?.Invoke(true, payout, newBalance, mineBitmask);
                }
                else
                {
                    OnMinesTileRevealed?.Invoke(tileIndex, state.GemsFound, multiplier, cashout);
                }
            }
        }

        private void HandleCashOutMinesLocal(PlayerControllerB player)
        {
            // Same gate as the networked cash-out: the round must be active with at least one gem
            // found.
            if (!ActiveMines.TryGetValue(player.playerClientId, out var state) || !state.Active || state.GemsFound <= 0) return;

            state.Active = false;

            double multRaw = 0.96;
            for (int i = 0; i < state.GemsFound; i++)
            {
                multRaw *= (double)(25 - i) / (25 - state.MineCount - i);
            }
            float finalMult = (float)Math.Round(multRaw, 2);
            // Same multiplier and floor as CashOutMinesServerRpc, so local and networked play pay
            // identically.
            int payout = (int)Math.Floor(state.Bet * finalMult);

            GrabbableObject heldItem = state.ScrapItem;
            int newBalance = (heldItem != null ? heldItem.scrapValue : 0) + payout;
            if (heldItem != null) heldItem.SetScrapValue(newBalance);

            int mineBitmask = 0;
            for (int i = 0; i < 25; i++)
            {
                if (state.MineGrid[i]) mineBitmask |= (1 << i);
            }

            OnMinesRoundEnded?.Invoke(true, payout, newBalance, mineBitmask);
        }

        // ---------------------------------------------------------------
        // Plinko RPCs
        // ---------------------------------------------------------------
        public event System.Action<int, int, int, int, int> OnPlinkoBallDropped;
        /// <summary>
        /// Raised with (startDropId, count, bet, rows, risk, one path bitmask per ball). The
        /// single-drop event above carries (dropId, bet, rows, risk, pathBits).
        /// </summary>
        public event System.Action<int, int, int, int, int, int[]> OnPlinkoMassDropped;
        /// <summary>
        /// Raised with (dropId, bucketIndex, multiplier, payout, balance after credit) when a
        /// ball's animation time has passed.
        /// </summary>
        public event System.Action<int, int, float, int, int> OnPlinkoBallLanded;

        [ServerRpc(RequireOwnership = false)]
        private void DropPlinkoBallServerRpc(NetworkBehaviourReference playerRef, int dropId, int bet, int rows, int risk)
        {
            NetworkManager nm = NetworkManager;
            if (nm == null || !nm.IsListening) return;

            if (__rpc_exec_stage == __RpcExecStage.Send && (nm.IsClient || nm.IsHost))
            {
                ServerRpcParams sendParams = default;
                var writer = __beginSendServerRpc(1549220005u, sendParams, RpcDelivery.Reliable);
                writer.WriteValueSafe(in playerRef, default(FastBufferWriter.ForNetworkSerializable));
                BytePacker.WriteValueBitPacked(writer, dropId);
                BytePacker.WriteValueBitPacked(writer, bet);
                BytePacker.WriteValueBitPacked(writer, rows);
                BytePacker.WriteValueBitPacked(writer, risk);
                __endSendServerRpc(ref writer, 1549220005u, sendParams, RpcDelivery.Reliable);
            }

            if (__rpc_exec_stage == __RpcExecStage.Server && (nm.IsServer || nm.IsHost))
            {
                // The stage is reset so the nested client RPCs send.
                __rpc_exec_stage = __RpcExecStage.Send;
                if (!IsServer) return;

                if (!playerRef.TryGet(out PlayerControllerB player, NetworkManager) || player == null) return;
                ulong clientId = player.playerClientId;

                if (player.ItemSlots == null || player.currentItemSlot < 0 || player.currentItemSlot >= player.ItemSlots.Length) return;
                GrabbableObject heldItem = player.ItemSlots[player.currentItemSlot];
                if (heldItem == null) return;

                int minBet = Plugin.TerminalConfig != null ? Plugin.TerminalConfig.MinBet.Value : 5;
                int maxBet = Plugin.TerminalConfig != null ? Plugin.TerminalConfig.MaxBet.Value : 100;
                // The bet is clamped to the config limits and the item's value, as for Mines.
                bet = Mathf.Clamp(bet, minBet, Mathf.Min(maxBet, heldItem.scrapValue));

                if (heldItem.scrapValue < bet) return;

                int remainingBalance = heldItem.scrapValue - bet;
                // The stake is deducted at drop time. The payout is credited later by the
                // coroutine, after the ball has had time to land.
                heldItem.SetScrapValue(remainingBalance);
                SyncScrapValueClientRpc(heldItem, remainingBalance);

                // Validate rows and risk
                rows = Mathf.Clamp(rows, 8, 16);
                // Rows are clamped to 8–16, then any odd count becomes 10: 9 → 10, 20 → 16, 3 → 8.
                // Risk is clamped to 0–2.
                if (rows % 2 != 0) rows = 10;
                risk = Mathf.Clamp(risk, 0, 2);

                System.Random rng = new System.Random();
                int pathBits = 0;
                int bucketIndex = 0;
                // One fair coin per row. Bit i set means the ball went right at row i, and the
                // bucket is the number of rights, so buckets range from 0 to rows. Example with 8
                // rows: rights at rows 0 and 2 give pathBits 5 and bucket 2.
                for (int i = 0; i < rows; i++)
                {
                    bool right = rng.Next(2) == 1;
                    if (right)
                    {
                        pathBits |= (1 << i);
                        bucketIndex++;
                    }
                }

                float multiplier = PlinkoPaytable.GetMultiplier(rows, risk, bucketIndex);
                // The payout is floored; for example, a 1.5 multiplier on a bet of 15 gives 22.
                int payout = (int)Math.Floor(bet * multiplier);

                Plugin.Logger?.LogInfo($"Client {clientId} dropped Plinko ball: dropId={dropId}, bet=${bet}, rows={rows}, risk={risk}, bucket={bucketIndex}, mult={multiplier}x, payout=${payout}");

                // The full path goes to the client so its animation ends in the same bucket the
                // host chose. The payout is known now but is not yet credited.
                PlinkoBallDroppedClientRpc(clientId, dropId, bet, rows, risk, pathBits, payout, remainingBalance);

                // Wait for ball drop animation to complete
                StartCoroutine(ResolvePlinkoDropRoutine(player, heldItem, dropId, rows, bucketIndex, multiplier, payout));
            }
        }

        /// <summary>
        /// Waits for the drop animation to finish, then adds the payout to the item's value at that
        /// moment. Overlapping drops therefore each add to the latest balance rather than overwrite
        /// one another.
        /// </summary>
        private IEnumerator ResolvePlinkoDropRoutine(PlayerControllerB player, GrabbableObject scrap, int dropId, int rows, int bucketIndex, float multiplier, int payout)
        {
            float duration = PlinkoPaytable.GetDropDuration(rows);
            yield return new WaitForSeconds(duration);

            // If the player object is gone by landing time, nothing is credited or reported.
            if (player == null) yield break;
            ulong clientId = player.playerClientId;

            int newBalance = 0;
            if (scrap != null)
            {
                newBalance = scrap.scrapValue + payout;
                // A zero or negative result despawns the item instead of writing the value; the
                // landed message still reports the balance.
                if (newBalance > 0)
                {
                    scrap.SetScrapValue(newBalance);
                    SyncScrapValueClientRpc(scrap, newBalance);
                }
                else
                {
                    if (scrap.NetworkObject != null && scrap.NetworkObject.IsSpawned)
                    {
                        scrap.NetworkObject.Despawn(true);
                    }
                }
            }

            PlinkoBallLandedClientRpc(clientId, dropId, bucketIndex, multiplier, payout, newBalance);
        }

        [ClientRpc]
        private void PlinkoBallDroppedClientRpc(ulong clientId, int dropId, int bet, int rows, int risk, int pathBits, int payout, int balanceAfterBet, ClientRpcParams clientRpcParams = default)
        {
            NetworkManager nm = NetworkManager;
            if (nm == null || !nm.IsListening) return;

            if (__rpc_exec_stage == __RpcExecStage.Send && (nm.IsServer || nm.IsHost))
            {
                var writer = __beginSendClientRpc(2488563949u, clientRpcParams, RpcDelivery.Reliable);
                BytePacker.WriteValueBitPacked(writer, clientId);
                BytePacker.WriteValueBitPacked(writer, dropId);
                BytePacker.WriteValueBitPacked(writer, bet);
                BytePacker.WriteValueBitPacked(writer, rows);
                BytePacker.WriteValueBitPacked(writer, risk);
                BytePacker.WriteValueBitPacked(writer, pathBits);
                BytePacker.WriteValueBitPacked(writer, payout);
                BytePacker.WriteValueBitPacked(writer, balanceAfterBet);
                __endSendClientRpc(ref writer, 2488563949u, clientRpcParams, RpcDelivery.Reliable);
            }

            if (__rpc_exec_stage == __RpcExecStage.Client && (nm.IsClient || nm.IsHost))
            {
                if (!IsClient) return;

                PlayerControllerB local = GameNetworkManager.Instance?.localPlayerController;
                if (local != null && local.playerClientId == clientId)
                {
                    // Only the dropping client gets the event; dropId lets its UI match the
                    // landing to the right ball.
                    OnPlinkoBallDropped?.Invoke(dropId, bet, rows, risk, pathBits);
                }
            }
        }

        [ClientRpc]
        private void PlinkoBallLandedClientRpc(ulong clientId, int dropId, int bucketIndex, float multiplier, int payout, int newBalance, ClientRpcParams clientRpcParams = default)
        {
            NetworkManager nm = NetworkManager;
            if (nm == null || !nm.IsListening) return;

            if (__rpc_exec_stage == __RpcExecStage.Send && (nm.IsServer || nm.IsHost))
            {
                var writer = __beginSendClientRpc(4266002035u, clientRpcParams, RpcDelivery.Reliable);
                BytePacker.WriteValueBitPacked(writer, clientId);
                BytePacker.WriteValueBitPacked(writer, dropId);
                BytePacker.WriteValueBitPacked(writer, bucketIndex);
                writer.WriteValueSafe(in multiplier, default(FastBufferWriter.ForPrimitives));
                BytePacker.WriteValueBitPacked(writer, payout);
                BytePacker.WriteValueBitPacked(writer, newBalance);
                __endSendClientRpc(ref writer, 4266002035u, clientRpcParams, RpcDelivery.Reliable);
            }

            if (__rpc_exec_stage == __RpcExecStage.Client && (nm.IsClient || nm.IsHost))
            {
                if (!IsClient) return;

                PlayerControllerB local = GameNetworkManager.Instance?.localPlayerController;
                if (local != null && local.playerClientId == clientId)
                {
                    OnPlinkoBallLanded?.Invoke(dropId, bucketIndex, multiplier, payout, newBalance);
                }
            }
        }

        public void RequestDropPlinkoBall(int dropId, int bet, int rows, int risk)
        {
            PlayerControllerB local = GameNetworkManager.Instance?.localPlayerController;
            if (local == null) return;
            try
            {
                // Falls back to the in-process drop both when there is no session and when the RPC
                // throws.
                if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsListening)
                {
                    DropPlinkoBallServerRpc(local, dropId, bet, rows, risk);
                }
                else
                {
                    HandleDropPlinkoBallLocal(local, dropId, bet, rows, risk);
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger?.LogWarning($"RequestDropPlinkoBall error: {ex}. Running locally.");
                HandleDropPlinkoBallLocal(local, dropId, bet, rows, risk);
            }
        }

        private void HandleDropPlinkoBallLocal(PlayerControllerB player, int dropId, int bet, int rows, int risk)
        {
            if (player.ItemSlots == null || player.currentItemSlot < 0 || player.currentItemSlot >= player.ItemSlots.Length) return;
            GrabbableObject heldItem = player.ItemSlots[player.currentItemSlot];
            // The local drop checks only that the item can cover the bet, with no config clamping.
            if (heldItem == null || heldItem.scrapValue < bet) return;

            int remainingBalance = heldItem.scrapValue - bet;
            heldItem.SetScrapValue(remainingBalance);

            rows = Mathf.Clamp(rows, 8, 16);
            // Row and risk validation is identical to the networked drop, so both paths read the
            // same paytable entries.
            if (rows % 2 != 0) rows = 10;
            risk = Mathf.Clamp(risk, 0, 2);

            System.Random rng = new System.Random();
            int pathBits = 0;
            int bucketIndex = 0;
            for (int i = 0; i < rows; i++)
            {
                bool right = rng.Next(2) == 1;
                if (right)
                {
                    pathBits |= (1 << i);
                    bucketIndex++;
                }
            }

            float multiplier = PlinkoPaytable.GetMultiplier(rows, risk, bucketIndex);
            int payout = (int)Math.Floor(bet * multiplier);

            OnPlinkoBallDropped?.Invoke(dropId, bet, rows, risk, pathBits);
            // The coroutine keeps a reference to the item, so the credit goes to it even if the
            // player changes slots during the fall.
            StartCoroutine(ResolvePlinkoDropRoutineLocal(player, heldItem, dropId, rows, bucketIndex, multiplier, payout));
        }

        private IEnumerator ResolvePlinkoDropRoutineLocal(PlayerControllerB player, GrabbableObject scrap, int dropId, int rows, int bucketIndex, float multiplier, int payout)
        {
            float duration = PlinkoPaytable.GetDropDuration(rows);
            yield return new WaitForSeconds(duration);

            int newBalance = 0;
            if (scrap != null)
            {
                newBalance = scrap.scrapValue + payout;
                // Locally the value is always written, even at zero; the item is never despawned
                // on this path.
                scrap.SetScrapValue(newBalance);
            }

            OnPlinkoBallLanded?.Invoke(dropId, bucketIndex, multiplier, payout, newBalance);
        }

        [ServerRpc(RequireOwnership = false)]
        private void DropPlinkoMassServerRpc(NetworkBehaviourReference playerRef, int startDropId, int count, int bet, int rows, int risk)
        {
            NetworkManager nm = NetworkManager;
            if (nm == null || !nm.IsListening) return;

            if (__rpc_exec_stage == __RpcExecStage.Send && (nm.IsClient || nm.IsHost))
            {
                ServerRpcParams sendParams = default;
                var writer = __beginSendServerRpc(839673367u, sendParams, RpcDelivery.Reliable);
                writer.WriteValueSafe(in playerRef, default(FastBufferWriter.ForNetworkSerializable));
                BytePacker.WriteValueBitPacked(writer, startDropId);
                BytePacker.WriteValueBitPacked(writer, count);
                BytePacker.WriteValueBitPacked(writer, bet);
                BytePacker.WriteValueBitPacked(writer, rows);
                BytePacker.WriteValueBitPacked(writer, risk);
                __endSendServerRpc(ref writer, 839673367u, sendParams, RpcDelivery.Reliable);
            }

            if (__rpc_exec_stage == __RpcExecStage.Server && (nm.IsServer || nm.IsHost))
            {
                __rpc_exec_stage = __RpcExecStage.Send;
                if (!IsServer) return;

                if (!playerRef.TryGet(out PlayerControllerB player, NetworkManager) || player == null) return;
                ulong clientId = player.playerClientId;

                if (player.ItemSlots == null || player.currentItemSlot < 0 || player.currentItemSlot >= player.ItemSlots.Length) return;
                GrabbableObject heldItem = player.ItemSlots[player.currentItemSlot];
                if (heldItem == null) return;

                // Clamps the batch to 1–50 balls.
                count = Mathf.Clamp(count, 1, 50);
                int minBet = Plugin.TerminalConfig != null ? Plugin.TerminalConfig.MinBet.Value : 5;
                int maxBet = Plugin.TerminalConfig != null ? Plugin.TerminalConfig.MaxBet.Value : 100;
                // The per-ball bet is clamped only to the config range; the item's value is
                // checked against the whole batch instead. Example: 10 balls at 20 need at least
                // 200.
                bet = Mathf.Clamp(bet, minBet, maxBet);
                
                int totalBet = count * bet;
                if (heldItem.scrapValue < totalBet) return;

                int remainingBalance = heldItem.scrapValue - totalBet;
                // The whole batch's stake is taken at once, before any ball is rolled.
                heldItem.SetScrapValue(remainingBalance);
                SyncScrapValueClientRpc(heldItem, remainingBalance);
                rows = Mathf.Clamp(rows, 8, 16);
                if (rows % 2 != 0) rows = 10;
                risk = Mathf.Clamp(risk, 0, 2);

                System.Random rng = new System.Random();
                // These four arrays are parallel, indexed by ball number k.
                int[] allPathBits = new int[count];
                int[] allBucketIndices = new int[count];
                float[] allMultipliers = new float[count];
                int[] allPayouts = new int[count];

                for (int k = 0; k < count; k++)
                {
                    int pathBits = 0;
                    int bucketIndex = 0;
                    for (int i = 0; i < rows; i++)
                    {
                        bool right = rng.Next(2) == 1;
                        if (right)
                        {
                            pathBits |= (1 << i);
                            bucketIndex++;
                        }
                    }
                    allPathBits[k] = pathBits;
                    allBucketIndices[k] = bucketIndex;

                    float multiplier = PlinkoPaytable.GetMultiplier(rows, risk, bucketIndex);
                    allMultipliers[k] = multiplier;
                    allPayouts[k] = (int)Math.Floor(bet * multiplier);
                }

                Plugin.Logger?.LogInfo($"Client {clientId} mass dropped {count} Plinko balls (totalBet=${totalBet})");

                // Only the path bitmasks travel to the client; each bucket can be recovered by
                // counting set bits.
                PlinkoMassDroppedClientRpc(clientId, startDropId, count, bet, rows, risk, allPathBits, remainingBalance);

                // Let host resolve all drops based on total duration + small delays
                StartCoroutine(ResolvePlinkoMassDropRoutine(player, heldItem, startDropId, count, rows, allBucketIndices, allMultipliers, allPayouts));
            }
        }

        /// <summary>
        /// The first ball resolves after one drop duration and each later ball 0.08 s after the one
        /// before. With 5 balls, the last resolves at duration + 0.32 s. Ball i reports dropId
        /// startDropId + i.
        /// </summary>
        private IEnumerator ResolvePlinkoMassDropRoutine(PlayerControllerB player, GrabbableObject scrap, int startDropId, int count, int rows, int[] bucketIndices, float[] multipliers, int[] payouts)
        {
            float firstDuration = PlinkoPaytable.GetDropDuration(rows);
            yield return new WaitForSeconds(firstDuration);

            if (player == null) yield break;
            ulong clientId = player.playerClientId;

            for (int i = 0; i < count; i++)
            {
                if (i > 0)
                {
                    yield return new WaitForSeconds(0.08f);
                }

                int dropId = startDropId + i;
                int bucketIndex = bucketIndices[i];
                float multiplier = multipliers[i];
                int payout = payouts[i];

                int newBalance = 0;
                if (scrap != null)
                {
                    newBalance = scrap.scrapValue + payout;
                    // A positive balance is written and synced. A non-positive one despawns the
                    // item, but only on the batch's final ball, so earlier zero-payout balls leave
                    // it in place.
                    if (newBalance > 0)
                    {
                        scrap.SetScrapValue(newBalance);
                        SyncScrapValueClientRpc(scrap, newBalance);
                    }
                    else if (scrap.NetworkObject != null && scrap.NetworkObject.IsSpawned && i == count - 1)
                    {
                        // Despawn only after finishing the entire batch or on last item landed
                        scrap.NetworkObject.Despawn(true);
                    }
                }

                PlinkoBallLandedClientRpc(clientId, dropId, bucketIndex, multiplier, payout, newBalance);
            }
        }

        [ClientRpc]
        private void PlinkoMassDroppedClientRpc(ulong clientId, int startDropId, int count, int bet, int rows, int risk, int[] pathBitsArray, int balanceAfterBet, ClientRpcParams clientRpcParams = default)
        {
            NetworkManager nm = NetworkManager;
            if (nm == null || !nm.IsListening) return;

            if (__rpc_exec_stage == __RpcExecStage.Send && (nm.IsServer || nm.IsHost))
            {
                var writer = __beginSendClientRpc(3131253726u, clientRpcParams, RpcDelivery.Reliable);
                BytePacker.WriteValueBitPacked(writer, clientId);
                BytePacker.WriteValueBitPacked(writer, startDropId);
                BytePacker.WriteValueBitPacked(writer, count);
                BytePacker.WriteValueBitPacked(writer, bet);
                BytePacker.WriteValueBitPacked(writer, rows);
                BytePacker.WriteValueBitPacked(writer, risk);
                // A null-presence flag comes first, then the array; WriteValueSafe on an int array
                // stores its length before the elements, and the handler reads it back the same
                // way.
                bool flag = pathBitsArray != null;
                writer.WriteValueSafe(in flag, default(FastBufferWriter.ForPrimitives));
                if (flag)
                {
                    writer.WriteValueSafe(pathBitsArray, default(FastBufferWriter.ForPrimitives));
                }
                BytePacker.WriteValueBitPacked(writer, balanceAfterBet);
                __endSendClientRpc(ref writer, 3131253726u, clientRpcParams, RpcDelivery.Reliable);
            }

            if (__rpc_exec_stage == __RpcExecStage.Client && (nm.IsClient || nm.IsHost))
            {
                if (!IsClient) return;

                PlayerControllerB local = GameNetworkManager.Instance?.localPlayerController;
                if (local != null && local.playerClientId == clientId)
                {
                    // Only the dropping client animates the batch.
                    OnPlinkoMassDropped?.Invoke(startDropId, count, bet, rows, risk, pathBitsArray);
                }
            }
        }

        public void RequestDropPlinkoMass(int startDropId, int count, int bet, int rows, int risk)
        {
            PlayerControllerB local = GameNetworkManager.Instance?.localPlayerController;
            if (local == null) return;
            try
            {
                if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsListening)
                {
                    DropPlinkoMassServerRpc(local, startDropId, count, bet, rows, risk);
                }
                else
                {
                    HandleDropPlinkoMassLocal(local, startDropId, count, bet, rows, risk);
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger?.LogWarning($"RequestDropPlinkoMass error: {ex}. Running locally.");
                HandleDropPlinkoMassLocal(local, startDropId, count, bet, rows, risk);
            }
        }

        private void HandleDropPlinkoMassLocal(PlayerControllerB player, int startDropId, int count, int bet, int rows, int risk)
        {
            if (player.ItemSlots == null || player.currentItemSlot < 0 || player.currentItemSlot >= player.ItemSlots.Length) return;
            GrabbableObject heldItem = player.ItemSlots[player.currentItemSlot];
            if (heldItem == null) return;

            count = Mathf.Clamp(count, 1, 50);
            // The local batch uses the bet as given, with no config clamping.
            int totalBet = count * bet;
            if (heldItem.scrapValue < totalBet) return;

            int remainingBalance = heldItem.scrapValue - totalBet;
            heldItem.SetScrapValue(remainingBalance);

            rows = Mathf.Clamp(rows, 8, 16);
            if (rows % 2 != 0) rows = 10;
            risk = Mathf.Clamp(risk, 0, 2);

            System.Random rng = new System.Random();
            int[] allPathBits = new int[count];
            int[] allBucketIndices = new int[count];
            float[] allMultipliers = new float[count];
            int[] allPayouts = new int[count];

            for (int k = 0; k < count; k++)
            {
                int pathBits = 0;
                int bucketIndex = 0;
                for (int i = 0; i < rows; i++)
                {
                    bool right = rng.Next(2) == 1;
                    if (right)
                    {
                        pathBits |= (1 << i);
                        bucketIndex++;
                    }
                }
                allPathBits[k] = pathBits;
                allBucketIndices[k] = bucketIndex;

                float multiplier = PlinkoPaytable.GetMultiplier(rows, risk, bucketIndex);
                allMultipliers[k] = multiplier;
                allPayouts[k] = (int)Math.Floor(bet * multiplier);
            }

            OnPlinkoMassDropped?.Invoke(startDropId, count, bet, rows, risk, allPathBits);
            // Resolves with the same staggered timing as the networked batch.
            StartCoroutine(ResolvePlinkoMassDropRoutineLocal(player, heldItem, startDropId, count, rows, allBucketIndices, allMultipliers, allPayouts));
        }

        private IEnumerator ResolvePlinkoMassDropRoutineLocal(PlayerControllerB player, GrabbableObject scrap, int startDropId, int count, int rows, int[] bucketIndices, float[] multipliers, int[] payouts)
        {
            float firstDuration = PlinkoPaytable.GetDropDuration(rows);
            yield return new WaitForSeconds(firstDuration);

            for (int i = 0; i < count; i++)
            {
                if (i > 0)
                {
                    yield return new WaitForSeconds(0.08f);
                }

                int dropId = startDropId + i;
                int bucketIndex = bucketIndices[i];
                float multiplier = multipliers[i];
                int payout = payouts[i];

                int newBalance = 0;
                if (scrap != null)
                {
                    newBalance = scrap.scrapValue + payout;
                    // Each ball's payout is added to the current value as it lands.
                    scrap.SetScrapValue(newBalance);
                }

                OnPlinkoBallLanded?.Invoke(dropId, bucketIndex, multiplier, payout, newBalance);
            }
        }

        // ---------------------------------------------------------------
        // Crash RPCs
        // ---------------------------------------------------------------
        public class CrashHostState
        {
            /// <summary>
            /// Duplicates the dictionary key so the flight coroutine can address messages without
            /// the dictionary.
            /// </summary>
            public ulong ClientId;
            public int Bet;
            /// <summary>
            /// The multiplier at which the host cashes out automatically. Values of 1.0 or below,
            /// or above CrashMultiplier, mean no auto cash-out takes place.
            /// </summary>
            public float AutoCashout;
            /// <summary>
            /// The multiplier at which the rocket explodes, drawn once at round start from
            /// CrashFlightCurve.
            /// </summary>
            public float CrashMultiplier;
            /// <summary>
            /// The Time.time when the round started. Elapsed time from here, fed into
            /// CrashFlightCurve.GetMultiplierAtTime, gives the host's view of the current
            /// multiplier.
            /// </summary>
            public float StartTime;
            /// <summary>
            /// Cleared only when the flight coroutine reaches the explosion; cash-out requests are
            /// refused after that.
            /// </summary>
            public bool Active;
            /// <summary>
            /// Set by either the auto or the manual cash-out. Each path checks it first, so a round
            /// pays out at most once.
            /// </summary>
            public bool CashedOut;
            public GrabbableObject ScrapItem;
            /// <summary>
            /// The handle of the running flight coroutine for this round.
            /// </summary>
            public Coroutine FlightCoroutine;
        }

        /// <summary>
        /// Keyed by client id; starting a new round overwrites the entry.
        /// </summary>
        public readonly Dictionary<ulong, CrashHostState> ActiveCrash = new Dictionary<ulong, CrashHostState>();

        /// <summary>
        /// Raised with (bet, autoCashout, crashMultiplier). Cash-out is raised with (multiplier,
        /// payout, new balance); explosion with the crash multiplier.
        /// </summary>
        public event System.Action<int, float, float> OnCrashRoundStarted;
        public event System.Action<float, int, int> OnCrashCashedOut;
        public event System.Action<float> OnCrashExploded;

        public void RequestStartCrashRound(int bet, float autoCashout)
        {
            PlayerControllerB local = GameNetworkManager.Instance?.localPlayerController;
            if (local == null) return;
            try
            {
                if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsListening)
                {
                    StartCrashRoundServerRpc(local, bet, autoCashout);
                }
                else
                {
                    HandleStartCrashRoundLocal(local, bet, autoCashout);
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger?.LogWarning($"RequestStartCrashRound error: {ex}. Running locally.");
                HandleStartCrashRoundLocal(local, bet, autoCashout);
            }
        }

        /// <summary>
        /// clientMultiplier is the value the client showed when the player clicked; the host only
        /// uses it as an upper bound on the exit multiplier.
        /// </summary>
        public void RequestCashOutCrash(float clientMultiplier)
        {
            PlayerControllerB local = GameNetworkManager.Instance?.localPlayerController;
            if (local == null) return;
            try
            {
                if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsListening)
                {
                    CashOutCrashServerRpc(local, clientMultiplier);
                }
                else
                {
                    HandleCashOutCrashLocal(local, clientMultiplier);
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger?.LogWarning($"RequestCashOutCrash error: {ex}. Running locally.");
                HandleCashOutCrashLocal(local, clientMultiplier);
            }
        }

        [ServerRpc(RequireOwnership = false)]
        private void StartCrashRoundServerRpc(NetworkBehaviourReference playerRef, int bet, float autoCashout)
        {
            NetworkManager nm = NetworkManager;
            if (nm == null || !nm.IsListening) return;

            if (__rpc_exec_stage == __RpcExecStage.Send && (nm.IsClient || nm.IsHost))
            {
                ServerRpcParams sendParams = default;
                var writer = __beginSendServerRpc(1741261054u, sendParams, RpcDelivery.Reliable);
                writer.WriteValueSafe(in playerRef, default(FastBufferWriter.ForNetworkSerializable));
                BytePacker.WriteValueBitPacked(writer, bet);
                writer.WriteValueSafe(in autoCashout, default(FastBufferWriter.ForPrimitives));
                __endSendServerRpc(ref writer, 1741261054u, sendParams, RpcDelivery.Reliable);
            }

            if (__rpc_exec_stage == __RpcExecStage.Server && (nm.IsServer || nm.IsHost))
            {
                __rpc_exec_stage = __RpcExecStage.Send;
                if (!IsServer) return;

                if (!playerRef.TryGet(out PlayerControllerB player, NetworkManager) || player == null) return;
                ulong clientId = player.playerClientId;

                if (player.ItemSlots == null || player.currentItemSlot < 0 || player.currentItemSlot >= player.ItemSlots.Length) return;
                GrabbableObject heldItem = player.ItemSlots[player.currentItemSlot];
                // This first check uses the raw bet; it is repeated after clamping below.
                if (heldItem == null || heldItem.scrapValue < bet) return;

                int minBet = Plugin.TerminalConfig != null ? Plugin.TerminalConfig.MinBet.Value : 5;
                int maxBet = Plugin.TerminalConfig != null ? Plugin.TerminalConfig.MaxBet.Value : 100;
                // The bet is clamped only to the config range, unlike Mines and single Plinko,
                // which also cap it at the item's value.
                bet = Mathf.Clamp(bet, minBet, maxBet);
                if (heldItem.scrapValue < bet) return;

                int remainingBalance = heldItem.scrapValue - bet;
                heldItem.SetScrapValue(remainingBalance);
                // The stake leaves the item immediately, and every peer sees the reduced value.
                SyncScrapValueClientRpc(heldItem, remainingBalance);

                float crashTarget = CrashFlightCurve.GenerateCrashMultiplier();

                var state = new CrashHostState
                {
                    ClientId = clientId,
                    Bet = bet,
                    AutoCashout = autoCashout,
                    CrashMultiplier = crashTarget,
                    StartTime = Time.time,
                    Active = true,
                    CashedOut = false,
                    ScrapItem = heldItem
                };

                // Replaces any earlier round for this client on this cabinet.
                ActiveCrash[clientId] = state;
                Plugin.Logger?.LogInfo($"Client {clientId} started Crash round: bet=${bet}, autoCashout={autoCashout}x, crashTarget={crashTarget:0.00}x");

                // The client gets the crash point with the start message.
                CrashRoundStartedClientRpc(clientId, bet, autoCashout, crashTarget, remainingBalance);

                // Host secures Auto-Cashout regardless of client presence, and waits for rocket crash
                state.FlightCoroutine = StartCoroutine(ResolveCrashFlightRoutine(player, state));
            }
        }

        private IEnumerator ResolveCrashFlightRoutine(PlayerControllerB player, CrashHostState state)
        {
            if (state == null) yield break;

            // Auto cash-out runs only when the target is above 1.0 and does not exceed the crash
            // point. Example: auto 2.0 and crash 3.5 pay at 2.0, then the rocket explodes at 3.5.
            // Auto 4.0 with crash 3.5 skips the payout and explodes at 3.5.
            if (state.AutoCashout > 1.0f && state.AutoCashout <= state.CrashMultiplier)
            {
                // Wait until the curve reaches auto cashout multiplier
                float autoDuration = CrashFlightCurve.GetDurationForMultiplier(state.AutoCashout);
                yield return new WaitForSeconds(autoDuration);

                // A manual cash-out during the wait has already paid, so the auto payout is
                // skipped.
                if (state.Active && !state.CashedOut)
                {
                    state.CashedOut = true;
                    // Example: a bet of 20 at auto 2.0 pays floor(40.0) = 40 on top of the already
                    // reduced balance.
                    int payout = (int)Math.Floor(state.Bet * state.AutoCashout);

                    int newBalance = 0;
                    if (state.ScrapItem != null)
                    {
                        newBalance = state.ScrapItem.scrapValue + payout;
                        state.ScrapItem.SetScrapValue(newBalance);
                        SyncScrapValueClientRpc(state.ScrapItem, newBalance);
                    }

                    Plugin.Logger?.LogInfo($"Crash host auto-cashed out client {state.ClientId} at {state.AutoCashout:0.00}x (won ${payout})");
                    CrashCashedOutClientRpc(state.ClientId, state.AutoCashout, payout, newBalance);
                }

                // Wait for the rest of flight to crash
                float crashDuration = CrashFlightCurve.GetDurationForMultiplier(state.CrashMultiplier);
                // Waits only for the rest of the flight; Max keeps the wait non-negative if the
                // two durations come out equal or reversed.
                float remDuration = Mathf.Max(0f, crashDuration - autoDuration);
                if (remDuration > 0f)
                {
                    yield return new WaitForSeconds(remDuration);
                }
            }
            else
            {
                // Wait for full rocket duration
                float crashDuration = CrashFlightCurve.GetDurationForMultiplier(state.CrashMultiplier);
                if (crashDuration > 0f)
                {
                    yield return new WaitForSeconds(crashDuration);
                }
            }

            // Ending the round here makes every later cash-out request fail its Active check.
            state.Active = false;
            Plugin.Logger?.LogInfo($"Crash rocket exploded at {state.CrashMultiplier:0.00}x for client {state.ClientId}");
            // Sent whether or not the player cashed out, so the client always sees the flight end.
            CrashExplodedClientRpc(state.ClientId, state.CrashMultiplier);
        }

        [ServerRpc(RequireOwnership = false)]
        private void CashOutCrashServerRpc(NetworkBehaviourReference playerRef, float clientMultiplier)
        {
            NetworkManager nm = NetworkManager;
            if (nm == null || !nm.IsListening) return;

            if (__rpc_exec_stage == __RpcExecStage.Send && (nm.IsClient || nm.IsHost))
            {
                ServerRpcParams sendParams = default;
                var writer = __beginSendServerRpc(1305161818u, sendParams, RpcDelivery.Reliable);
                writer.WriteValueSafe(in playerRef, default(FastBufferWriter.ForNetworkSerializable));
                writer.WriteValueSafe(in clientMultiplier, default(FastBufferWriter.ForPrimitives));
                __endSendServerRpc(ref writer, 1305161818u, sendParams, RpcDelivery.Reliable);
            }

            if (__rpc_exec_stage == __RpcExecStage.Server && (nm.IsServer || nm.IsHost))
            {
                __rpc_exec_stage = __RpcExecStage.Send;
                if (!IsServer) return;

                if (!playerRef.TryGet(out PlayerControllerB player, NetworkManager) || player == null) return;
                ulong clientId = player.playerClientId;

                // Rejects requests with no round, a finished round or one already paid.
                if (!ActiveCrash.TryGetValue(clientId, out var state) || !state.Active || state.CashedOut) return;

                float elapsed = Time.time - state.StartTime;
                // The host computes its own multiplier from elapsed time rather than relying on
                // the client's clock.
                float hostMultiplier = CrashFlightCurve.GetMultiplierAtTime(elapsed);

                // A cash-out is refused only once the host multiplier has reached the crash point
                // and more than 0.15 s has passed beyond the crash time. Requests arriving
                // slightly late are still honoured while the round is active.
                if (hostMultiplier >= state.CrashMultiplier && elapsed >= CrashFlightCurve.GetDurationForMultiplier(state.CrashMultiplier) + 0.15f)
                {
                    Plugin.Logger?.LogWarning($"Client {clientId} cash out rejected: rocket already crashed ({hostMultiplier:0.00}x >= {state.CrashMultiplier:0.00}x)");
                    return;
                }

                // Validate locked exit multiplier: we trust the actual physical exit locked at click time, but bounded by server state
                float actualExitMult = Mathf.Min(clientMultiplier, state.CrashMultiplier, hostMultiplier + 0.1f);
                // The exit multiplier is the smallest of the client's claim, the crash point and
                // the host value plus 0.1, rounded to 2 places. Example: claim 3.0, crash 2.5,
                // host 1.4 give 1.5, so a bet of 20 pays 30.
                actualExitMult = (float)Math.Round(actualExitMult, 2);
                // Clamped to at least 1.0, so a cash-out never returns less than the stake.
                if (actualExitMult < 1.0f) actualExitMult = 1.0f;

                // Marked before crediting, so the flight coroutine's auto step sees it and does
                // not pay again.
                state.CashedOut = true;
                int payout = (int)Math.Floor(state.Bet * actualExitMult);

                int newBalance = 0;
                if (state.ScrapItem != null)
                {
                    newBalance = state.ScrapItem.scrapValue + payout;
                    state.ScrapItem.SetScrapValue(newBalance);
                    SyncScrapValueClientRpc(state.ScrapItem, newBalance);
                }

                Plugin.Logger?.LogInfo($"Client {clientId} cashed out Crash at {actualExitMult:0.00}x (payout=${payout}, balance=${newBalance})");
                CrashCashedOutClientRpc(clientId, actualExitMult, payout, newBalance);
            }
        }

        [ClientRpc]
        private void CrashRoundStartedClientRpc(ulong clientId, int bet, float autoCashout, float crashMultiplier, int balanceAfterBet, ClientRpcParams clientRpcParams = default)
        {
            NetworkManager nm = NetworkManager;
            if (nm == null || !nm.IsListening) return;

            if (__rpc_exec_stage == __RpcExecStage.Send && (nm.IsServer || nm.IsHost))
            {
                var writer = __beginSendClientRpc(3719268269u, clientRpcParams, RpcDelivery.Reliable);
                BytePacker.WriteValueBitPacked(writer, clientId);
                BytePacker.WriteValueBitPacked(writer, bet);
                writer.WriteValueSafe(in autoCashout, default(FastBufferWriter.ForPrimitives));
                writer.WriteValueSafe(in crashMultiplier, default(FastBufferWriter.ForPrimitives));
                BytePacker.WriteValueBitPacked(writer, balanceAfterBet);
                __endSendClientRpc(ref writer, 3719268269u, clientRpcParams, RpcDelivery.Reliable);
            }

            if (__rpc_exec_stage == __RpcExecStage.Client && (nm.IsClient || nm.IsHost))
            {
                if (!IsClient) return;

                PlayerControllerB local = GameNetworkManager.Instance?.localPlayerController;
                if (local != null && local.playerClientId == clientId)
                {
                    OnCrashRoundStarted?.Invoke(bet, autoCashout, crashMultiplier);
                }
            }
        }

        [ClientRpc]
        private void CrashCashedOutClientRpc(ulong clientId, float multiplier, int payout, int newBalance, ClientRpcParams clientRpcParams = default)
        {
            NetworkManager nm = NetworkManager;
            if (nm == null || !nm.IsListening) return;

            if (__rpc_exec_stage == __RpcExecStage.Send && (nm.IsServer || nm.IsHost))
            {
                var writer = __beginSendClientRpc(1738369099u, clientRpcParams, RpcDelivery.Reliable);
                BytePacker.WriteValueBitPacked(writer, clientId);
                writer.WriteValueSafe(in multiplier, default(FastBufferWriter.ForPrimitives));
                BytePacker.WriteValueBitPacked(writer, payout);
                BytePacker.WriteValueBitPacked(writer, newBalance);
                __endSendClientRpc(ref writer, 1738369099u, clientRpcParams, RpcDelivery.Reliable);
            }

            if (__rpc_exec_stage == __RpcExecStage.Client && (nm.IsClient || nm.IsHost))
            {
                if (!IsClient) return;

                PlayerControllerB local = GameNetworkManager.Instance?.localPlayerController;
                if (local != null && local.playerClientId == clientId)
                {
                    OnCrashCashedOut?.Invoke(multiplier, payout, newBalance);
                }
            }
        }

        [ClientRpc]
        private void CrashExplodedClientRpc(ulong clientId, float crashMultiplier, ClientRpcParams clientRpcParams = default)
        {
            NetworkManager nm = NetworkManager;
            if (nm == null || !nm.IsListening) return;

            if (__rpc_exec_stage == __RpcExecStage.Send && (nm.IsServer || nm.IsHost))
            {
                var writer = __beginSendClientRpc(2926121772u, clientRpcParams, RpcDelivery.Reliable);
                BytePacker.WriteValueBitPacked(writer, clientId);
                writer.WriteValueSafe(in crashMultiplier, default(FastBufferWriter.ForPrimitives));
                __endSendClientRpc(ref writer, 2926121772u, clientRpcParams, RpcDelivery.Reliable);
            }

            if (__rpc_exec_stage == __RpcExecStage.Client && (nm.IsClient || nm.IsHost))
            {
                if (!IsClient) return;

                PlayerControllerB local = GameNetworkManager.Instance?.localPlayerController;
                if (local != null && local.playerClientId == clientId)
                {
                    OnCrashExploded?.Invoke(crashMultiplier);
                }
            }
        }

        private void HandleStartCrashRoundLocal(PlayerControllerB player, int bet, float autoCashout)
        {
            if (player.ItemSlots == null || player.currentItemSlot < 0 || player.currentItemSlot >= player.ItemSlots.Length) return;
            GrabbableObject heldItem = player.ItemSlots[player.currentItemSlot];
            // The local start takes the bet as given, without the config clamp.
            if (heldItem == null || heldItem.scrapValue < bet) return;

            int remainingBalance = heldItem.scrapValue - bet;
            heldItem.SetScrapValue(remainingBalance);

            float crashTarget = CrashFlightCurve.GenerateCrashMultiplier();
            var state = new CrashHostState
            {
                ClientId = player.playerClientId,
                Bet = bet,
                AutoCashout = autoCashout,
                CrashMultiplier = crashTarget,
                StartTime = Time.time,
                Active = true,
                CashedOut = false,
                ScrapItem = heldItem
            };

            ActiveCrash[player.playerClientId] = state;
            OnCrashRoundStarted?.Invoke(bet, autoCashout, crashTarget);

            // Resolve the flight locally
            state.FlightCoroutine = StartCoroutine(ResolveCrashFlightRoutineLocal(player, state));
        }

        private IEnumerator ResolveCrashFlightRoutineLocal(PlayerControllerB player, CrashHostState state)
        {
            if (state == null) yield break;

            // Same auto cash-out condition as the networked flight.
            if (state.AutoCashout > 1.0f && state.AutoCashout <= state.CrashMultiplier)
            {
                // Wait until the curve reaches auto cashout multiplier
                float autoDuration = CrashFlightCurve.GetDurationForMultiplier(state.AutoCashout);
                yield return new WaitForSeconds(autoDuration);

                if (state.Active && !state.CashedOut)
                {
                    state.CashedOut = true;
                    int payout = (int)Math.Floor(state.Bet * state.AutoCashout);

                    int newBalance = 0;
                    if (state.ScrapItem != null)
                    {
                        newBalance = state.ScrapItem.scrapValue + payout;
                        state.ScrapItem.SetScrapValue(newBalance);
                    }

                    OnCrashCashedOut?.Invoke(state.AutoCashout, payout, newBalance);
                }

                // Wait for the rest of flight to crash
                float crashDuration = CrashFlightCurve.GetDurationForMultiplier(state.CrashMultiplier);
                float remDuration = Mathf.Max(0f, crashDuration - autoDuration);
                if (remDuration > 0f)
                {
                    yield return new WaitForSeconds(remDuration);
                }
            }
            else
            {
                // Wait for full rocket duration
                float crashDuration = CrashFlightCurve.GetDurationForMultiplier(state.CrashMultiplier);
                if (crashDuration > 0f)
                {
                    yield return new WaitForSeconds(crashDuration);
                }
            }

            state.Active = false;
            // Raised whether or not the round was cashed out, matching the networked explosion.
            OnCrashExploded?.Invoke(state.CrashMultiplier);
        }

        private void HandleCashOutCrashLocal(PlayerControllerB player, float clientMultiplier)
        {
            ulong clientId = player.playerClientId;
            if (!ActiveCrash.TryGetValue(clientId, out var state) || !state.Active || state.CashedOut) return;

            float elapsed = Time.time - state.StartTime;
            float hostMultiplier = CrashFlightCurve.GetMultiplierAtTime(elapsed);

            // Applies the same late-click rule and multiplier bounds as CashOutCrashServerRpc, so
            // local and networked payouts match.
            if (hostMultiplier >= state.CrashMultiplier && elapsed >= CrashFlightCurve.GetDurationForMultiplier(state.CrashMultiplier) + 0.15f) return;

            float actualExitMult = Mathf.Min(clientMultiplier, state.CrashMultiplier, hostMultiplier + 0.1f);
            actualExitMult = (float)Math.Round(actualExitMult, 2);
            if (actualExitMult < 1.0f) actualExitMult = 1.0f;

            state.CashedOut = true;
            int payout = (int)Math.Floor(state.Bet * actualExitMult);

            int newBalance = 0;
            if (state.ScrapItem != null)
            {
                newBalance = state.ScrapItem.scrapValue + payout;
                state.ScrapItem.SetScrapValue(newBalance);
            }

            OnCrashCashedOut?.Invoke(actualExitMult, payout, newBalance);
        }

        // ---------------------------------------------------------------
        // RPC receive handlers (collected by RegisterRpcHandlers)
        // ---------------------------------------------------------------

        private static void __rpc_handler_2278266042(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            // Each receive handler reads the arguments in the order the send branch wrote them,
            // sets the stage, re-enters the RPC method so its body runs, then restores Send. The
            // Send reset keeps later direct calls on this instance serializing.
            NetworkManager networkManager = target.NetworkManager;
            if ((object)networkManager != null && networkManager.IsListening)
            {
                reader.ReadValueSafe(out NetworkBehaviourReference playerRef, default(FastBufferWriter.ForNetworkSerializable));
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Server;
                ((Terminal)target).ClaimServerRpc(playerRef);
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Send;
            }
        }

        /// <summary>
        /// Reads the target client id, then the cabinet reference, and runs OpenClientRpc's client
        /// body.
        /// </summary>
        private static void __rpc_handler_1352801722(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if ((object)networkManager != null && networkManager.IsListening)
            {
                ByteUnpacker.ReadValueBitPacked(reader, out ulong clientId);
                reader.ReadValueSafe(out NetworkBehaviourReference terminalRef, default(FastBufferWriter.ForNetworkSerializable));
                // The receive parameters are forwarded as the ClientRpcParams argument; the client
                // body does not read them.
                ClientRpcParams client = rpcParams.Client;
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Client;
                ((Terminal)target).OpenClientRpc(clientId, terminalRef, client);
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Send;
            }
        }

        /// <summary>
        /// Reads the id, the presence flag and, if set, the reason string; an absent reason reaches
        /// RejectClientRpc as null.
        /// </summary>
        private static void __rpc_handler_737501558(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if ((object)networkManager != null && networkManager.IsListening)
            {
                ByteUnpacker.ReadValueBitPacked(reader, out ulong clientId);
                reader.ReadValueSafe(out bool reasonPresent, default(FastBufferWriter.ForPrimitives));
                string reason = null;
                if (reasonPresent)
                {
                    reader.ReadValueSafe(out reason, oneByteChars: false);
                }
                ClientRpcParams client = rpcParams.Client;
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Client;
                ((Terminal)target).RejectClientRpc(clientId, reason, client);
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Send;
            }
        }

        /// <summary>
        /// Runs the release on the server for the player in the message.
        /// </summary>
        private static void __rpc_handler_1833020988(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if ((object)networkManager != null && networkManager.IsListening)
            {
                reader.ReadValueSafe(out NetworkBehaviourReference playerRef, default(FastBufferWriter.ForNetworkSerializable));
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Server;
                ((Terminal)target).ReleaseServerRpc(playerRef);
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Send;
            }
        }

        /// <summary>
        /// Closes the terminal UI on the client that received this message.
        /// </summary>
        private static void __rpc_handler_3872714795(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if ((object)networkManager != null && networkManager.IsListening)
            {
                ByteUnpacker.ReadValueBitPacked(reader, out ulong clientId);
                ClientRpcParams client = rpcParams.Client;
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Client;
                ((Terminal)target).ClosedClientRpc(clientId, client);
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Send;
            }
        }

        /// <summary>
        /// An absent game id is passed on as null rather than an empty string.
        /// </summary>
        private static void __rpc_handler_3452528919(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if ((object)networkManager != null && networkManager.IsListening)
            {
                reader.ReadValueSafe(out NetworkBehaviourReference playerRef, default(FastBufferWriter.ForNetworkSerializable));
                reader.ReadValueSafe(out bool gameIdPresent, default(FastBufferWriter.ForPrimitives));
                string gameId = null;
                if (gameIdPresent)
                {
                    reader.ReadValueSafe(out gameId, oneByteChars: false);
                }
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Server;
                ((Terminal)target).SelectGameServerRpc(playerRef, gameId);
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Send;
            }
        }

        /// <summary>
        /// Runs BackToMenuServerRpc's server body for the player in the message.
        /// </summary>
        private static void __rpc_handler_2032275562(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if ((object)networkManager != null && networkManager.IsListening)
            {
                reader.ReadValueSafe(out NetworkBehaviourReference playerRef, default(FastBufferWriter.ForNetworkSerializable));
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Server;
                ((Terminal)target).BackToMenuServerRpc(playerRef);
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Send;
            }
        }

        /// <summary>
        /// bet and mineCount arrive exactly as the client sent them; all clamping happens inside
        /// the server body.
        /// </summary>
        private static void __rpc_handler_614083553(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if ((object)networkManager != null && networkManager.IsListening)
            {
                reader.ReadValueSafe(out NetworkBehaviourReference playerRef, default(FastBufferWriter.ForNetworkSerializable));
                ByteUnpacker.ReadValueBitPacked(reader, out int bet);
                ByteUnpacker.ReadValueBitPacked(reader, out int mineCount);
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Server;
                ((Terminal)target).StartMinesRoundServerRpc(playerRef, bet, mineCount);
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Send;
            }
        }

        /// <summary>
        /// Carries the start of a Mines round; the client body raises the event only for the
        /// matching local player.
        /// </summary>
        private static void __rpc_handler_540047782(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if ((object)networkManager != null && networkManager.IsListening)
            {
                ByteUnpacker.ReadValueBitPacked(reader, out ulong clientId);
                ByteUnpacker.ReadValueBitPacked(reader, out int bet);
                ByteUnpacker.ReadValueBitPacked(reader, out int mineCount);
                ByteUnpacker.ReadValueBitPacked(reader, out int newBalance);
                ClientRpcParams client = rpcParams.Client;
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Client;
                ((Terminal)target).MinesRoundStartedClientRpc(clientId, bet, mineCount, newBalance, client);
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Send;
            }
        }

        /// <summary>
        /// An unchecked tile index passes straight through; range and duplicate checks live in the
        /// server body.
        /// </summary>
        private static void __rpc_handler_346018116(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if ((object)networkManager != null && networkManager.IsListening)
            {
                reader.ReadValueSafe(out NetworkBehaviourReference playerRef, default(FastBufferWriter.ForNetworkSerializable));
                ByteUnpacker.ReadValueBitPacked(reader, out int tileIndex);
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Server;
                ((Terminal)target).RevealMinesTileServerRpc(playerRef, tileIndex);
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Send;
            }
        }

        /// <summary>
        /// The multiplier is read as a raw float, the others as bit-packed ints, matching the
        /// writer.
        /// </summary>
        private static void __rpc_handler_2874212767(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if ((object)networkManager != null && networkManager.IsListening)
            {
                ByteUnpacker.ReadValueBitPacked(reader, out ulong clientId);
                ByteUnpacker.ReadValueBitPacked(reader, out int tileIndex);
                ByteUnpacker.ReadValueBitPacked(reader, out int gemsFound);
                reader.ReadValueSafe(out float multiplier, default(FastBufferWriter.ForPrimitives));
                ByteUnpacker.ReadValueBitPacked(reader, out int cashout);
                ClientRpcParams client = rpcParams.Client;
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Client;
                ((Terminal)target).MinesTileRevealedClientRpc(clientId, tileIndex, gemsFound, multiplier, cashout, client);
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Send;
            }
        }

        /// <summary>
        /// The player reference is the only payload; the cash-out amount is recomputed on the
        /// server.
        /// </summary>
        private static void __rpc_handler_4050884128(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if ((object)networkManager != null && networkManager.IsListening)
            {
                reader.ReadValueSafe(out NetworkBehaviourReference playerRef, default(FastBufferWriter.ForNetworkSerializable));
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Server;
                ((Terminal)target).CashOutMinesServerRpc(playerRef);
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Send;
            }
        }

        /// <summary>
        /// Delivers the round result with the mine bitmask.
        /// </summary>
        private static void __rpc_handler_3258891529(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if ((object)networkManager != null && networkManager.IsListening)
            {
                ByteUnpacker.ReadValueBitPacked(reader, out ulong clientId);
                reader.ReadValueSafe(out bool won, default(FastBufferWriter.ForPrimitives));
                ByteUnpacker.ReadValueBitPacked(reader, out int payout);
                ByteUnpacker.ReadValueBitPacked(reader, out int newBalance);
                ByteUnpacker.ReadValueBitPacked(reader, out int mineBitmask);
                ClientRpcParams client = rpcParams.Client;
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Client;
                ((Terminal)target).MinesRoundEndedClientRpc(clientId, won, payout, newBalance, mineBitmask, client);
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Send;
            }
        }

        /// <summary>
        /// Applied on every client, because scrap value updates are broadcast.
        /// </summary>
        private static void __rpc_handler_2102377053(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if ((object)networkManager != null && networkManager.IsListening)
            {
                reader.ReadValueSafe(out NetworkBehaviourReference scrapRef, default(FastBufferWriter.ForNetworkSerializable));
                ByteUnpacker.ReadValueBitPacked(reader, out int newValue);
                ClientRpcParams client = rpcParams.Client;
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Client;
                ((Terminal)target).SyncScrapValueClientRpc(scrapRef, newValue, client);
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Send;
            }
        }

        /// <summary>
        /// rows and risk arrive unvalidated; the server body clamps them.
        /// </summary>
        private static void __rpc_handler_1549220005(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if ((object)networkManager != null && networkManager.IsListening)
            {
                reader.ReadValueSafe(out NetworkBehaviourReference playerRef, default(FastBufferWriter.ForNetworkSerializable));
                ByteUnpacker.ReadValueBitPacked(reader, out int dropId);
                ByteUnpacker.ReadValueBitPacked(reader, out int bet);
                ByteUnpacker.ReadValueBitPacked(reader, out int rows);
                ByteUnpacker.ReadValueBitPacked(reader, out int risk);
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Server;
                ((Terminal)target).DropPlinkoBallServerRpc(playerRef, dropId, bet, rows, risk);
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Send;
            }
        }

        /// <summary>
        /// Carries the full path so the client animation ends in the host-chosen bucket.
        /// </summary>
        private static void __rpc_handler_2488563949(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if ((object)networkManager != null && networkManager.IsListening)
            {
                ByteUnpacker.ReadValueBitPacked(reader, out ulong clientId);
                ByteUnpacker.ReadValueBitPacked(reader, out int dropId);
                ByteUnpacker.ReadValueBitPacked(reader, out int bet);
                ByteUnpacker.ReadValueBitPacked(reader, out int rows);
                ByteUnpacker.ReadValueBitPacked(reader, out int risk);
                ByteUnpacker.ReadValueBitPacked(reader, out int pathBits);
                ByteUnpacker.ReadValueBitPacked(reader, out int payout);
                ByteUnpacker.ReadValueBitPacked(reader, out int balanceAfterBet);
                ClientRpcParams client = rpcParams.Client;
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Client;
                ((Terminal)target).PlinkoBallDroppedClientRpc(clientId, dropId, bet, rows, risk, pathBits, payout, balanceAfterBet, client);
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Send;
            }
        }

        /// <summary>
        /// Reports one landed ball; a batch produces one of these per ball.
        /// </summary>
        private static void __rpc_handler_4266002035(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if ((object)networkManager != null && networkManager.IsListening)
            {
                ByteUnpacker.ReadValueBitPacked(reader, out ulong clientId);
                ByteUnpacker.ReadValueBitPacked(reader, out int dropId);
                ByteUnpacker.ReadValueBitPacked(reader, out int bucketIndex);
                reader.ReadValueSafe(out float multiplier, default(FastBufferWriter.ForPrimitives));
                ByteUnpacker.ReadValueBitPacked(reader, out int payout);
                ByteUnpacker.ReadValueBitPacked(reader, out int newBalance);
                ClientRpcParams client = rpcParams.Client;
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Client;
                ((Terminal)target).PlinkoBallLandedClientRpc(clientId, dropId, bucketIndex, multiplier, payout, newBalance, client);
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Send;
            }
        }

        /// <summary>
        /// count, bet, rows and risk arrive raw and are clamped in the server body.
        /// </summary>
        private static void __rpc_handler_839673367(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if ((object)networkManager != null && networkManager.IsListening)
            {
                reader.ReadValueSafe(out NetworkBehaviourReference playerRef, default(FastBufferWriter.ForNetworkSerializable));
                ByteUnpacker.ReadValueBitPacked(reader, out int startDropId);
                ByteUnpacker.ReadValueBitPacked(reader, out int count);
                ByteUnpacker.ReadValueBitPacked(reader, out int bet);
                ByteUnpacker.ReadValueBitPacked(reader, out int rows);
                ByteUnpacker.ReadValueBitPacked(reader, out int risk);
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Server;
                ((Terminal)target).DropPlinkoMassServerRpc(playerRef, startDropId, count, bet, rows, risk);
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Send;
            }
        }

        /// <summary>
        /// The path array is read only when its presence flag is set, otherwise passed on as null.
        /// </summary>
        private static void __rpc_handler_3131253726(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if ((object)networkManager != null && networkManager.IsListening)
            {
                ByteUnpacker.ReadValueBitPacked(reader, out ulong clientId);
                ByteUnpacker.ReadValueBitPacked(reader, out int startDropId);
                ByteUnpacker.ReadValueBitPacked(reader, out int count);
                ByteUnpacker.ReadValueBitPacked(reader, out int bet);
                ByteUnpacker.ReadValueBitPacked(reader, out int rows);
                ByteUnpacker.ReadValueBitPacked(reader, out int risk);
                reader.ReadValueSafe(out bool pathBitsArrayPresent, default(FastBufferWriter.ForPrimitives));
                int[] pathBitsArray = null;
                if (pathBitsArrayPresent)
                {
                    reader.ReadValueSafe(out pathBitsArray, default(FastBufferWriter.ForPrimitives));
                }
                ByteUnpacker.ReadValueBitPacked(reader, out int balanceAfterBet);
                ClientRpcParams client = rpcParams.Client;
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Client;
                ((Terminal)target).PlinkoMassDroppedClientRpc(clientId, startDropId, count, bet, rows, risk, pathBitsArray, balanceAfterBet, client);
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Send;
            }
        }

        /// <summary>
        /// autoCashout is a raw float, so the client's requested target reaches the server
        /// unchanged.
        /// </summary>
        private static void __rpc_handler_1741261054(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if ((object)networkManager != null && networkManager.IsListening)
            {
                reader.ReadValueSafe(out NetworkBehaviourReference playerRef, default(FastBufferWriter.ForNetworkSerializable));
                ByteUnpacker.ReadValueBitPacked(reader, out int bet);
                reader.ReadValueSafe(out float autoCashout, default(FastBufferWriter.ForPrimitives));
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Server;
                ((Terminal)target).StartCrashRoundServerRpc(playerRef, bet, autoCashout);
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Send;
            }
        }

        /// <summary>
        /// clientMultiplier is only an upper bound on the exit multiplier; the server body decides
        /// the payout.
        /// </summary>
        private static void __rpc_handler_1305161818(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if ((object)networkManager != null && networkManager.IsListening)
            {
                reader.ReadValueSafe(out NetworkBehaviourReference playerRef, default(FastBufferWriter.ForNetworkSerializable));
                reader.ReadValueSafe(out float clientMultiplier, default(FastBufferWriter.ForPrimitives));
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Server;
                ((Terminal)target).CashOutCrashServerRpc(playerRef, clientMultiplier);
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Send;
            }
        }

        /// <summary>
        /// Starts the Crash round on the client with its crash point and post-bet balance.
        /// </summary>
        private static void __rpc_handler_3719268269(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if ((object)networkManager != null && networkManager.IsListening)
            {
                ByteUnpacker.ReadValueBitPacked(reader, out ulong clientId);
                ByteUnpacker.ReadValueBitPacked(reader, out int bet);
                reader.ReadValueSafe(out float autoCashout, default(FastBufferWriter.ForPrimitives));
                reader.ReadValueSafe(out float crashMultiplier, default(FastBufferWriter.ForPrimitives));
                ByteUnpacker.ReadValueBitPacked(reader, out int balanceAfterBet);
                ClientRpcParams client = rpcParams.Client;
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Client;
                ((Terminal)target).CrashRoundStartedClientRpc(clientId, bet, autoCashout, crashMultiplier, balanceAfterBet, client);
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Send;
            }
        }

        /// <summary>
        /// Reports the exit multiplier and payout, whether the cash-out was automatic or manual.
        /// </summary>
        private static void __rpc_handler_1738369099(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if ((object)networkManager != null && networkManager.IsListening)
            {
                ByteUnpacker.ReadValueBitPacked(reader, out ulong clientId);
                reader.ReadValueSafe(out float multiplier, default(FastBufferWriter.ForPrimitives));
                ByteUnpacker.ReadValueBitPacked(reader, out int payout);
                ByteUnpacker.ReadValueBitPacked(reader, out int newBalance);
                ClientRpcParams client = rpcParams.Client;
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Client;
                ((Terminal)target).CrashCashedOutClientRpc(clientId, multiplier, payout, newBalance, client);
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Send;
            }
        }

        /// <summary>
        /// Signals the end of the flight at the crash multiplier.
        /// </summary>
        private static void __rpc_handler_2926121772(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if ((object)networkManager != null && networkManager.IsListening)
            {
                ByteUnpacker.ReadValueBitPacked(reader, out ulong clientId);
                reader.ReadValueSafe(out float crashMultiplier, default(FastBufferWriter.ForPrimitives));
                ClientRpcParams client = rpcParams.Client;
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Client;
                ((Terminal)target).CrashExplodedClientRpc(clientId, crashMultiplier, client);
                ((Terminal)target).__rpc_exec_stage = __RpcExecStage.Send;
            }
        }
    }
}
