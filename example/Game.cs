/*
 * Runs the arcade plugin from a script of text commands. Boot starts a host, adds the plugin's
 * manager object, a local player holding scrap, a HUD, an optional casino building and a round on
 * level CompanyLevelId, then loads the level and lists the terminals. Run parses one command per
 * line, sends it to an interaction, click, key press, wait or state change, and then steps one
 * frame of FrameTime. Screen and Click look only at top-level canvases and their active
 * descendants, so both follow whatever UI is open at that moment. The players dictionary is shared
 * by AddPlayer and Interact, so each client id gets a single player object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using GameNetcodeStuff;
using HarmonyLib;
using LethalCasinoExtended;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

namespace ArcadeHost
{
    /// <summary>
    /// The game's side of the plugin: boots Netcode as host, the plugin component as BepInEx does,
    /// the local player holding scrap, the HUD and the round on the Company moon, then plays the
    /// player's commands, one frame after each.
    /// </summary>
    public sealed class Game
    {
        /// <summary>
        /// Step size for every Engine.Step and RunFor call here; 0.02 s gives 50 frames per
        /// simulated second.
        /// </summary>
        public const float FrameTime = 0.02f;
        /// <summary>
        /// Written to the round's level id before the level is loaded.
        /// </summary>
        public const int CompanyLevelId = 3;

        public NetworkManager Network { get; private set; }
        public PlayerControllerB LocalPlayer { get; private set; }
        public RoundManager Round { get; private set; }
        /// <summary>
        /// One player per client id, filled by AddPlayer; Interact reuses an entry, so repeated
        /// interactions by the same id drive the same object.
        /// </summary>
        private readonly Dictionary<ulong, PlayerControllerB> players = new Dictionary<ulong, PlayerControllerB>();

        /// <summary>
        /// Command key names to keyboard controls; Key lowercases its argument before the lookup,
        /// so "Space" and "space" both press the space key.
        /// </summary>
        private static readonly Dictionary<string, Func<Keyboard, KeyControl>> keys = new Dictionary<string, Func<Keyboard, KeyControl>>
        {
            ["space"] = k => k.spaceKey, ["escape"] = k => k.escapeKey, ["tab"] = k => k.tabKey, ["enter"] = k => k.enterKey,
            ["a"] = k => k.aKey, ["c"] = k => k.cKey, ["d"] = k => k.dKey, ["e"] = k => k.eKey, ["s"] = k => k.sKey,
            ["t"] = k => k.tKey, ["w"] = k => k.wKey, ["1"] = k => k.digit1Key, ["2"] = k => k.digit2Key,
            ["3"] = k => k.digit3Key, ["4"] = k => k.digit4Key, ["left"] = k => k.leftArrowKey,
            ["right"] = k => k.rightArrowKey, ["up"] = k => k.upArrowKey, ["down"] = k => k.downArrowKey,
        };

        /// <param name="scrap">Value of the scrap item the local player holds.</param>
        /// <param name="casino">"x,y,z[,yaw]": places LethalCasino's CasinoBuilding(Clone) there.</param>
        public static Game Boot(int scrap, string casino = null)
        {
            Game game = new Game();

            // The host is started before anything below calls NetworkObject.Spawn for the player
            // and the scrap.
            game.Network = new GameObject("NetworkManager").AddComponent<NetworkManager>();
            game.Network.StartHost();

            // The game's own UI font, already loaded when plugins start.
            ScriptableObject.CreateInstance<TMP_FontAsset>().name = "3270-Regular SDF";

            // BepInEx's chainloader: the plugin component on its manager object.
            GameObject manager = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(manager);
            manager.AddComponent<Plugin>();

            // TerminalUIManager.Show reads localPlayerController from GameNetworkManager.Instance
            // and does nothing while it is null, so the local player is registered here.
            GameNetworkManager networkManager = new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>();
            game.LocalPlayer = game.AddPlayer(0);
            networkManager.localPlayerController = game.LocalPlayer;
            // Hold writes into LocalPlayer.ItemSlots, so it needs LocalPlayer set first; a scrap
            // of 0 or less leaves the hands empty.
            game.Hold(scrap);
            new GameObject("HUDManager").AddComponent<HUDManager>();

            if (casino != null)
            {
                // The casino argument takes three or four invariant-culture numbers:
                // "12.5,0,-40,90" places the building at (12.5, 0, -40) with a yaw of 90 degrees.
                // At least three values are required.
                float[] p = casino.Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                GameObject building = new GameObject("CasinoBuilding(Clone)");
                building.transform.position = new Vector3(p[0], p[1], p[2]);
                // Yaw is optional and defaults to 0 degrees when only a position is given.
                building.transform.rotation = Quaternion.Euler(0f, p.Length > 3 ? p[3] : 0f, 0f);
            }

            game.Round = new GameObject("RoundManager").AddComponent<RoundManager>();
            game.Round.currentLevel = ScriptableObject.CreateInstance<SelectableLevel>();
            game.Round.currentLevel.levelID = CompanyLevelId;
            // A first frame runs with the round on the Company level before anything is printed.
            Engine.Step(FrameTime);

            // Prints the host's client id, the registered games and every Harmony-patched method,
            // so the output shows what the plugin set up.
            Console.WriteLine($"Host listening as client {game.Network.LocalClientId}; {game.LocalPlayer.playerUsername} holds scrap worth ${scrap}");
            Console.WriteLine($"Games registered: {string.Join(", ", GameRegistry.All.Select(g => g.DisplayName))}");
            Console.WriteLine($"Harmony patches applied: {string.Join(", ", Harmony.GetAllPatchedMethods().Select(m => $"{m.DeclaringType.Name}.{m.Name}"))}");

            // After the level load and one more frame, each Terminal found is printed with its
            // position and yaw.
            game.Round.LoadNewLevelWait(0);
            Engine.Step(FrameTime);
            foreach (Terminal terminal in UnityEngine.Object.FindObjectsOfType<Terminal>())
            {
                Vector3 p = terminal.transform.position;
                Console.WriteLine($"{terminal.name} stands at ({p.x:0.###}, {p.y:0.###}, {p.z:0.###}), facing {terminal.transform.rotation.eulerAngles.y:0.#} degrees");
            }
            return game;
        }

        /// <summary>Runs one command line, then one frame.</summary>
        public void Run(string line)
        {
            // A null separator splits on whitespace, and a count of 2 keeps the rest of the line
            // as one argument: "interact 2 5" becomes "interact" and "2 5".
            string[] words = line.Trim().Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with # are skipped entirely: they are not echoed and
            // no frame is stepped.
            if (words.Length == 0 || words[0].StartsWith("#")) return;
            string arg = words.Length > 1 ? words[1].Trim() : "";

            Console.WriteLine($"> {line.Trim()}");
            // Commands match case-insensitively. Numbers are parsed with the invariant culture,
            // and a malformed number throws out of Run.
            switch (words[0].ToLowerInvariant())
            {
                case "interact": Interact(arg); break;
                case "click": Click(arg); break;
                case "key": Key(arg); break;
                // Runs the given number of seconds in FrameTime steps.
                case "wait": Engine.RunFor(float.Parse(arg, CultureInfo.InvariantCulture), FrameTime); break;
                case "screen": Console.Write(Screen()); break;
                case "hold": Hold(int.Parse(arg, CultureInfo.InvariantCulture)); break;
                // The slot index is not checked here; HeldScrap and Hold index ItemSlots with it.
                case "slot": LocalPlayer.currentItemSlot = int.Parse(arg, CultureInfo.InvariantCulture); break;
                case "die": LocalPlayer.KillPlayer(Vector3.zero); break;
                // A disconnected client can act again through Interact, which reconnects it.
                case "leave": Network.DisconnectClient(ulong.Parse(arg, CultureInfo.InvariantCulture)); break;
                case "endround": Round.DespawnPropsAtEndOfRound(); break;
                case "export":
                    ArcadeModelBuilder.ExportMarqueeScreenshots(arg);
                    ArcadeModelBuilder.ExportSideTrimScreenshots(arg);
                    ArcadeModelBuilder.ExportJoystickScreenshots(arg);
                    break;
                default: Console.WriteLine($"  unknown command '{words[0]}'"); break;
            }
            // Every echoed command, unknown ones included, is followed by one frame. A screen
            // command therefore prints the state from before that frame.
            Engine.Step(FrameTime);
        }

        /// <summary>The local player's held scrap item, or null with empty hands.</summary>
        public GrabbableObject HeldScrap => LocalPlayer.ItemSlots[LocalPlayer.currentItemSlot] is GrabbableObject held && held != null ? held : null;

        /// <summary>
        /// Names the player Player{id} and "Player #{id}", connects the client, spawns the object
        /// and records it, replacing any earlier entry for that id.
        /// </summary>
        private PlayerControllerB AddPlayer(ulong clientId)
        {
            GameObject go = new GameObject($"Player{clientId}", typeof(NetworkObject));
            PlayerControllerB player = go.AddComponent<PlayerControllerB>();
            player.playerClientId = clientId;
            player.playerUsername = $"Player #{clientId}";
            Network.ConnectClient(clientId);
            go.GetComponent<NetworkObject>().Spawn();
            players[clientId] = player;
            return player;
        }

        private void Interact(string arg)
        {
            // The argument is "<terminal> [clientId]": "2 5" finds ArcadeTerminal2 and acts as
            // client 5, and "2" acts as the local client 0. A terminal number is required.
            string[] parts = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            GameObject terminal = GameObject.Find($"ArcadeTerminal{parts[0]}");
            if (terminal == null)
            {
                Console.WriteLine($"  no terminal {parts[0]}");
                return;
            }
            ulong clientId = parts.Length > 1 ? ulong.Parse(parts[1], CultureInfo.InvariantCulture) : 0;
            // An unseen client id gets a new player through AddPlayer.
            PlayerControllerB player = players.TryGetValue(clientId, out PlayerControllerB known) ? known : AddPlayer(clientId);
            Network.ConnectClient(clientId); // a client that left joins again
            // Calls the first InteractTrigger under the terminal with the chosen player, as the
            // game's own interact would.
            terminal.GetComponentInChildren<InteractTrigger>().onInteract.Invoke(player);
        }

        private void Key(string name)
        {
            // Presses the mapped control on the current keyboard; other names only print a
            // message.
            if (keys.TryGetValue(name.ToLowerInvariant(), out Func<Keyboard, KeyControl> key)) key(Keyboard.current).Press();
            else Console.WriteLine($"  unknown key '{name}'");
        }

        /// <summary>
        /// Three cases: a value of 0 or less despawns and clears the held item; a value with an
        /// item in hand changes its scrap value; a value with empty hands spawns a new Scrap object
        /// into the current slot. "hold 0" empties the hands, and "hold 500" then gives a 500 item.
        /// </summary>
        public void Hold(int value)
        {
            GrabbableObject held = HeldScrap;
            if (value <= 0)
            {
                // With empty hands nothing is despawned, but the slot is still cleared.
                held?.NetworkObject.Despawn();
                LocalPlayer.ItemSlots[LocalPlayer.currentItemSlot] = null;
            }
            else if (held != null)
            {
                held.SetScrapValue(value);
            }
            else
            {
                GameObject go = new GameObject("Scrap", typeof(NetworkObject));
                GrabbableObject item = go.AddComponent<GrabbableObject>();
                item.SetScrapValue(value);
                go.GetComponent<NetworkObject>().Spawn();
                LocalPlayer.ItemSlots[LocalPlayer.currentItemSlot] = item;
            }
        }

        // ---------------------------------------------------------------
        // What the player sees and clicks
        // ---------------------------------------------------------------

        private static IEnumerable<Transform> OpenCanvases() =>
            UnityEngine.Object.FindObjectsOfType<Canvas>().Select(c => c.transform).Where(t => t.parent == null || t.parent.GetComponentInParent<Canvas>() == null);

        /// <summary>
        /// A depth-first walk in hierarchy order, parents before children. An inactive object cuts
        /// off its whole subtree, so the order is the top-to-bottom order that Screen reports.
        /// </summary>
        private static IEnumerable<Transform> ActiveTree(Transform root)
        {
            if (!root.gameObject.activeInHierarchy) yield break;
            yield return root;
            foreach (Transform child in root)
            {
                foreach (Transform t in ActiveTree(child)) yield return t;
            }
        }

        /// <summary>
        /// Strips anything between &lt; and &gt;, such as rich-text colour tags, and turns newlines
        /// into " / ". "&lt;color=#FFF4E0&gt;[ESC]&lt;/color&gt; Back" becomes "[ESC] Back", and
        /// null becomes "".
        /// </summary>
        private static string Clean(string text) => Regex.Replace(text ?? "", "<[^>]*>", "").Replace("\n", " / ").Trim();

        /// <summary>The open UI's active texts, top to bottom, and the held scrap's value.</summary>
        public string Screen()
        {
            StringBuilder sb = new StringBuilder();
            foreach (Transform t in OpenCanvases().SelectMany(ActiveTree))
            {
                TMP_Text text = t.GetComponent<TMP_Text>();
                // Only enabled text components whose cleaned text is not empty are printed.
                if (text != null && text.enabled && Clean(text.text).Length > 0) sb.AppendLine($"  {Clean(text.text)}");
            }
            // The placeholder stands in only when no text was found, and the held-scrap line is
            // still added.
            if (sb.Length == 0) sb.AppendLine("  (no UI open)");
            GrabbableObject held = HeldScrap;
            sb.AppendLine(held != null ? $"  held scrap: ${held.scrapValue}" : "  held scrap: none");
            return sb.ToString();
        }

        /// <summary>Clicks the first active button whose object name or label is the text (else whose label starts with it).</summary>
        public void Click(string text)
        {
            // Buttons are gathered in the same order as Screen uses. Disabled Button components
            // are dropped, but non-interactable ones are kept so they can be reported.
            List<Button> buttons = OpenCanvases().SelectMany(ActiveTree).Select(t => t.GetComponent<Button>()).Where(b => b != null && b.enabled).ToList();
            IEnumerable<string> Labels(Button b) => b.GetComponentsInChildren<TMP_Text>().Select(l => Clean(l.text));
            // An exact case-insensitive match on the object name or on any label wins first. Only
            // after that is a label prefix tried, never a name prefix. "click exit" matches the
            // EXIT label exactly, and "click ex" reaches it through the prefix.
            Button button = buttons.FirstOrDefault(b => b.name.Equals(text, StringComparison.OrdinalIgnoreCase) || Labels(b).Any(l => l.Equals(text, StringComparison.OrdinalIgnoreCase)))
                ?? buttons.FirstOrDefault(b => Labels(b).Any(l => l.StartsWith(text, StringComparison.OrdinalIgnoreCase)));
            if (button == null)
            {
                Console.WriteLine($"  no active button '{text}'");
                return;
            }
            Console.WriteLine(button.IsInteractable() ? $"  clicked {button.name}" : $"  {button.name} is not interactable");
            // The click is sent even when the button is not interactable, and Button itself
            // decides whether that does anything.
            button.OnPointerClick(new UnityEngine.EventSystems.PointerEventData());
        }
    }
}
