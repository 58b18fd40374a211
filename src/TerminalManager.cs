/*
 * Spawns and tracks networked arcade terminals on the server and keeps the map from client id to
 * open TerminalSession. The terminal prefab is built once through EnsureTemplate, registered with
 * Netcode by RegisterNetworkPrefab, then cloned once per terminal in SpawnTerminals. Placement
 * comes from TerminalConfig overrides when they are set, else from anchors relative to the Casino
 * building, else from fixed world positions. All state is static and shared; on the server, Awake
 * hooks client disconnects so FreeSession releases a leaving player's terminal. DespawnTerminals
 * undoes spawning and clears both the terminal list and the sessions.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using Unity.Netcode;
using UnityEngine;

namespace LethalCasinoExtended
{
    public class TerminalManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake to the most recently awakened component.
        /// </summary>
        public static TerminalManager Instance;

        /// <summary>
        /// Keyed by Netcode client id, so a client has at most one entry. It is read through
        /// GetSession and emptied by FreeSession or DespawnTerminals.
        /// </summary>
        public static readonly Dictionary<ulong, TerminalSession> SessionsByClient =
            new Dictionary<ulong, TerminalSession>();

        /// <summary>
        /// Holds the clones SpawnTerminals created; only clones that carried a Terminal component
        /// are added.
        /// </summary>
        private static readonly List<Terminal> terminals = new List<Terminal>();

        // Fallback world-space terminal positions and rotations, used when
        // neither config overrides nor the Casino building are available.
        private static readonly Vector3[] defaultPositions =
        {
            new Vector3(-5.964f, -1.600f, 13.171f),
            new Vector3(-5.964f, -1.600f, 6.901f),
            new Vector3(-15.577f, -1.600f, 18.128f),
            new Vector3(-17.790f, -1.600f, 18.117f),
        };

        private static readonly Quaternion[] defaultRotations =
        {
            Quaternion.Euler(0f, 270f, 0f),
            Quaternion.Euler(0f, 270f, 0f),
            Quaternion.Euler(0f, 180f, 0f),
            Quaternion.Euler(0f, 180f, 0f),
        };

        /// <summary>
        /// Local-space anchors relative to the Casino building root, paired by index with
        /// casinoLocalYaws. TransformPoint turns them into world space, so the cabinets move and
        /// turn with the building.
        /// </summary>
        private static readonly Vector3[] casinoLocalOffsets =
        {
            new Vector3(-6.374f, 0f, -2.852f),
            new Vector3(-6.374f, 0f, 0.836f),
            new Vector3(-0.719f, 0f, -5.768f),
            new Vector3(0.583f, 0f, -5.762f),
        };

        private static readonly float[] casinoLocalYaws =
        {
            90f, 90f, 0f, 0f,
        };

        /// <summary>
        /// Built once and kept alive across scenes; each spawned terminal is an Instantiate copy of
        /// it.
        /// </summary>
        private static GameObject terminalTemplate;
        /// <summary>
        /// Set only after AddNetworkPrefab succeeds. A call made before NetworkManager exists, or
        /// with no NetworkObject on the template, tries again on the next call.
        /// </summary>
        private static bool prefabRegistered;
        private static GameObject casinoBuildingInstance;
        private static Transform casinoRootTransform;
        private static GameObject firstSlotMachine;
        private static GameObject rouletteWheel;
        private static Transform slotMachineTransform;
        private static Transform rouletteTransform;

        private void Awake()
        {
            Instance = this;

            if (terminalTemplate != null)
            {
                // HideAndDontSave together with DontDestroyOnLoad keeps the template out of the
                // hierarchy and alive through scene loads, so later spawns can still clone it.
                terminalTemplate.hideFlags = HideFlags.HideAndDontSave;
                DontDestroyOnLoad(terminalTemplate);
            }

            FindCasinoReferenceObjects();

            // The server frees a player's terminal when that player disconnects.
            if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer)
            {
                // The handler is added only if this is the server at Awake time. OnDestroy removes
                // it regardless, and removing a handler that was never added does nothing.
                NetworkManager.Singleton.OnClientDisconnectCallback += OnClientDisconnected;
            }
        }

        private void OnDestroy()
        {
            if (NetworkManager.Singleton != null)
            {
                NetworkManager.Singleton.OnClientDisconnectCallback -= OnClientDisconnected;
            }
        }

        /// <summary>
        /// Clears the cached references first, so objects not found this time end up null rather
        /// than stale. Each name test keeps the first match. Because of the else-if, an object
        /// whose name contains "SlotMachine" is never taken as the roulette.
        /// </summary>
        private static void FindCasinoReferenceObjects()
        {
            firstSlotMachine = null;
            rouletteWheel = null;
            slotMachineTransform = null;
            rouletteTransform = null;

            // Collects the GameObjects of all active MonoBehaviours. An object with several
            // behaviours appears several times, which the first-match checks tolerate.
            List<GameObject> allGO = new List<GameObject>(FindObjectsOfType<MonoBehaviour>().Select(m => m.gameObject));

            foreach (GameObject go in allGO)
            {
                if (go.name.Contains("SlotMachine") && firstSlotMachine == null)
                {
                    firstSlotMachine = go;
                    slotMachineTransform = firstSlotMachine.transform;
                }
                else if (go.name.Contains("Roulette") && rouletteWheel == null)
                {
                    rouletteWheel = go;
                    rouletteTransform = rouletteWheel.transform;
                }
            }

            // Falls back to a lookup by exact clone name when the scan found no match.
            if (firstSlotMachine == null)
            {
                GameObject slot = GameObject.Find("SlotMachine(Clone)");
                if (slot != null)
                {
                    firstSlotMachine = slot;
                    slotMachineTransform = firstSlotMachine.transform;
                }
            }

            if (rouletteWheel == null)
            {
                GameObject roulette = GameObject.Find("Roulette(Clone)");
                if (roulette != null)
                {
                    rouletteWheel = roulette;
                    rouletteTransform = rouletteWheel.transform;
                }
            }

            // The building is found by exact name, so an instance under a different name leaves
            // casinoRootTransform null and SpawnTerminals uses the world defaults.
            casinoBuildingInstance = GameObject.Find("CasinoBuilding(Clone)");
            casinoRootTransform = casinoBuildingInstance != null ? casinoBuildingInstance.transform : null;
        }

        /// <summary>
        /// Runs only on the server and does nothing for clients that have no open session.
        /// </summary>
        private void OnClientDisconnected(ulong clientId)
        {
            TerminalSession session = GetSession(clientId);
            if (session == null)
            {
                return;
            }

            Plugin.Logger?.LogInfo($"Client {clientId} disconnected with an open terminal session; freeing terminal");
            FreeSession(session);
        }

        // Registers the terminal template as a network prefab once, building
        // the template first if needed.
        public static void RegisterNetworkPrefab()
        {
            if (prefabRegistered)
            {
                return;
            }

            // EnsureTemplate leaves terminalTemplate null if building it threw; then nothing is
            // registered and prefabRegistered stays false. Netcode needs the prefab registered
            // before clients can create instances spawned from it, so this must run before
            // SpawnTerminals.
            EnsureTemplate();
            if (NetworkManager.Singleton != null && terminalTemplate != null)
            {
                NetworkObject networkObject = terminalTemplate.GetComponent<NetworkObject>();
                if (networkObject == null)
                {
                    Plugin.Logger?.LogError("Terminal template missing NetworkObject, cannot register prefab");
                    return;
                }

                NetworkManager.Singleton.AddNetworkPrefab(terminalTemplate);
                prefabRegistered = true;
                Plugin.Logger?.LogInfo("Arcade terminal network prefab registered (NetworkObject present)");
            }
        }

        // Builds the terminal template once; spawned terminals are cloned from it.
        private static void EnsureTemplate()
        {
            if (terminalTemplate != null)
            {
                return;
            }
            // Exceptions from the builder are logged, not rethrown, so callers must check
            // terminalTemplate for null.
            try
            {
                terminalTemplate = BuildTerminalTemplate();
            }
            catch (System.Exception e)
            {
                Plugin.Logger?.LogError($"Failed to build terminal template: {e}");
            }
        }

        public static void SpawnTerminals()
        {
            try
            {
                // Only the server spawns; clients receive the terminals through Netcode spawning.
                if (!NetworkManager.Singleton.IsServer)
                {
                    return;
                }

                EnsureTemplate();
                if (terminalTemplate == null)
                {
                    Plugin.Logger?.LogError("Terminal template is null, cannot spawn terminals");
                    return;
                }

                // Looked up again on every spawn in case the building appeared after Awake; the
                // full scan runs only if it is still missing.
                casinoBuildingInstance = GameObject.Find("CasinoBuilding(Clone)");
                casinoRootTransform = casinoBuildingInstance != null ? casinoBuildingInstance.transform : null;

                if (casinoRootTransform == null)
                {
                    FindCasinoReferenceObjects();
                }

                // A count of zero or less spawns nothing.
                int count = Plugin.TerminalConfig != null
                    ? Plugin.TerminalConfig.TerminalCount.Value
                    : 4;

                for (int i = 0; i < count; i++)
                {
                    Vector3 position;
                    Quaternion rotation;

                    // Explicit config overrides always win. Otherwise cabinets follow
                    // the Casino building transform; extras reuse the anchors with an
                    // added z offset so they don't overlap.
                    if (Plugin.TerminalConfig != null && !string.IsNullOrEmpty(Plugin.TerminalConfig.TerminalPositions.Value))
                    {
                        // Indices past the parsed entries still come from TerminalConfig, which
                        // falls back to its own defaults.
                        position = Plugin.TerminalConfig.GetPosition(i);
                        rotation = Plugin.TerminalConfig.GetRotation(i);
                    }
                    else if (casinoRootTransform != null)
                    {
                        // Example: with 4 anchors, i = 5 uses anchor 1 (-6.374, 0, 0.836) and adds
                        // (5 / 4) * 1.5 = 1.5 to z, giving local z 2.336. It faces anchor yaw 90
                        // combined with the building's rotation. Indices 0–3 use their anchors
                        // unchanged.
                        Vector3 localOffset = casinoLocalOffsets[i % casinoLocalOffsets.Length];
                        if (i >= casinoLocalOffsets.Length)
                        {
                            localOffset.z += (i / casinoLocalOffsets.Length) * 1.5f;
                        }

                        position = casinoRootTransform.TransformPoint(localOffset);
                        rotation = casinoRootTransform.rotation *
                                   Quaternion.Euler(0f, casinoLocalYaws[i % casinoLocalYaws.Length], 0f);
                    }
                    else
                    {
                        // Fallback positions defined directly in world space
                        position = defaultPositions[i % defaultPositions.Length];
                        rotation = defaultRotations[i % defaultRotations.Length];
                    }

                    // Ensure the terminal itself is interactable before instantiation
                    InteractTrigger terminalTrigger = terminalTemplate.GetComponent<InteractTrigger>();
                    // The flag is set on the template before Instantiate so that the clone copies
                    // it.
                    if (terminalTrigger != null)
                    {
                        terminalTrigger.interactable = true;
                    }

                    GameObject terminalObj = Instantiate(terminalTemplate, position, rotation);
                    terminalObj.name = $"ArcadeTerminal{i}";

                    NetworkObject terminalNetObj = terminalObj.GetComponent<NetworkObject>();

                    // Enable all InteractTriggers in children (buttons/slots)
                    InteractTrigger[] allTriggers = terminalObj.GetComponentsInChildren<InteractTrigger>(true);
                    // The true argument above includes inactive children, so triggers on disabled
                    // buttons are enabled too.
                    foreach (InteractTrigger trigger in allTriggers)
                    {
                        trigger.interactable = true;
                    }

                    Terminal terminal = terminalObj.GetComponent<Terminal>();
                    if (terminal != null)
                    {
                        // Init receives the loop index, the same index used for placement and for
                        // the TerminalConfig lookups.
                        terminal.Init(i);
                        terminals.Add(terminal);
                    }
                    else
                    {
                        Plugin.Logger?.LogError($"Terminal {i} - Missing Terminal component");
                    }

                    // Instantiate() clones the template's active state, so activate
                    // each clone explicitly before it is spawned.
                    terminalObj.SetActive(true);

                    if (terminalNetObj != null)
                    {
                        // Spawn comes after Init and activation, so the object is fully set up
                        // before Netcode replicates it to clients.
                        terminalNetObj.Spawn();
                    }
                    else
                    {
                        Plugin.Logger?.LogError($"Terminal {i} - Missing NetworkObject after Instantiate");
                    }
                }

                Plugin.Logger?.LogInfo($"Spawned {terminals.Count} arcade terminals at the Casino building.");
            }
            catch (System.Exception e)
            {
                // An exception stops the loop; terminals spawned before it stay spawned and stay
                // in the list.
                Plugin.Logger?.LogError($"SpawnTerminals failed with exception: {e}");
            }
        }

        public static void DespawnTerminals()
        {
            // Like SpawnTerminals, this runs only on the server; despawning is propagated to
            // clients by Netcode.
            if (!NetworkManager.Singleton.IsServer)
            {
                return;
            }

            foreach (Terminal terminal in terminals)
            {
                if (terminal != null && terminal.NetworkObject != null)
                {
                    terminal.NetworkObject.Despawn();
                }
            }

            Plugin.Logger?.LogInfo($"Despawned {terminals.Count} arcade terminals.");
            terminals.Clear();
            // Sessions are cleared directly rather than through FreeSession, so SetOccupied is not
            // called for them.
            SessionsByClient.Clear();
        }

        private static GameObject CasinoBuildingInstance => casinoBuildingInstance;

        /// <summary>
        /// Both helpers delegate directly to ArcadeModelBuilder.
        /// </summary>
        private static Material CreateCabinetMaterial(Color color, Color? emission = null, Texture2D texture = null)
        {
            return ArcadeModelBuilder.CreateCabinetMaterial(color, emission, texture);
        }

        private static GameObject BuildTerminalTemplate()
        {
            return ArcadeModelBuilder.BuildTerminalTemplate();
        }

        public static TerminalSession GetSession(ulong clientId)
        {
            // Returns null when the client has no session.
            return SessionsByClient.TryGetValue(clientId, out TerminalSession session) ? session : null;
        }

        /// <summary>
        /// Null input is ignored. A session whose Terminal is null is still removed from the
        /// dictionary.
        /// </summary>
        public static void FreeSession(TerminalSession session)
        {
            if (session == null)
            {
                return;
            }

            if (session.Terminal != null)
            {
                session.Terminal.SetOccupied(-1);
            }

            // Removal is keyed by session.ClientId; removing a key that is absent does nothing.
            SessionsByClient.Remove(session.ClientId);
            Plugin.Logger?.LogInfo($"Freed terminal session for client {session.ClientId}");
        }
    }
}
