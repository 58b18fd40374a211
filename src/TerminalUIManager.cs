/*
 * Builds one screen-space overlay canvas in Awake and keeps it hidden until Show is called. Show
 * takes over the local player's terminal session, recolours the canvas from the terminal's neon
 * colour, stops the player's movement and frees the cursor, then lays out GameRegistry's games as
 * tiles. Picking a tile gives the content root to the game through a TerminalContext, and from
 * then on Update calls the game's Tick every frame; on the menu, Escape exits instead. Going back
 * or exiting only asks the terminal, and after Show the canvas is hidden again only in
 * CloseSessionInternal. The static sound and font helpers work through the single Instance set in
 * Awake.
 */
using System;
using System.Linq;
using GameNetcodeStuff;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace LethalCasinoExtended
{
    /// <summary>
    /// The arcade hub every game opens in: a screen-space canvas with a header (title and EXIT),
    /// the content root that games build into, and a footer hint line. A terminal opens it with
    /// Show; it lists the games of GameRegistry and runs the open one every frame.
    /// </summary>
    public class TerminalUIManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake to the latest instance; the static Play methods do nothing while it is
        /// null.
        /// </summary>
        public static TerminalUIManager Instance { get; private set; }

        /// <summary>
        /// Replaced on each Show; ApplyTheme and CreateTile read it, so tiles built after a Show
        /// take that terminal's colours.
        /// </summary>
        public UITheme CurrentTheme { get; private set; }
        /// <summary>
        /// True from Show until CloseSessionInternal; Update, SwitchGame and OnLocalPlayerDied do
        /// nothing while it is false.
        /// </summary>
        public bool IsOpen { get; private set; }

        private const string MenuTitle = "LETHAL ARCADE";
        private const string MenuHint = "<color=#FFF4E0>[CLICK]</color> Pick a game   •   <color=#FFF4E0>[ESC]</color> Exit";

        /// <summary>
        /// Static cache shared by all instances and filled by the first GetGameTMPFont call that
        /// finds a font.
        /// </summary>
        private static TMP_FontAsset gameFont;

        private AudioSource audioSource;
        private GameObject canvasGO;
        private Image windowBg;
        private Outline windowOutline;
        private TextMeshProUGUI headerTitleText;
        private TextMeshProUGUI footerHintText;
        private GameObject exitGO;
        private Image exitBg;
        private Outline exitOutline;
        private TextMeshProUGUI exitText;
        private RectTransform contentRoot;
        /// <summary>
        /// Destroyed and rebuilt by each ShowMenu, and hidden while a game or the debug panel is
        /// shown.
        /// </summary>
        private GameObject menuRoot;

        private Terminal terminal;
        /// <summary>
        /// Built in Show; its Player is the one freed and handed to the terminal on exit or back.
        /// </summary>
        private TerminalContext context;
        /// <summary>
        /// While set, Update ticks this game and no longer handles Escape itself.
        /// </summary>
        private IArcadeGame currentGame;
        /// <summary>
        /// While this is non-null, Update skips everything. Unity's == makes it read as null once
        /// the panel's object is destroyed.
        /// </summary>
        private SlotAssetDebugPanel debugPanel;

        private void Awake()
        {
            Instance = this;

            // A 2D source (spatialBlend 0) that does not play on awake, so clips sound the same
            // wherever the player stands.
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            audioSource.spatialBlend = 0f;

            // Initial colours for building the canvas; Show replaces them with the terminal's own.
            CurrentTheme = UITheme.Create(new Color(1f, 0.15f, 0.58f));
            BuildCanvas();
            // The canvas exists from the start but stays hidden until Show.
            canvasGO.SetActive(false);
        }

        private void Update()
        {
            // The debug panel reads its own keys until it is gone.
            if (!IsOpen || debugPanel != null) return;

            // While a game runs, Escape is left to its Tick; only the menu exits on Escape here.
            if (currentGame != null)
            {
                currentGame.Tick();
            }
            else if (Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame)
            {
                Exit();
            }
        }

        // ---------------------------------------------------------------
        // Session
        // ---------------------------------------------------------------

        public void Show(Terminal terminal)
        {
            // Nothing opens without a terminal or a local player; the ?. covers a missing
            // GameNetworkManager.
            PlayerControllerB player = GameNetworkManager.Instance?.localPlayerController;
            if (terminal == null || player == null) return;

            // A game left running from an earlier session is closed before the context is
            // replaced.
            CloseCurrentGame();
            this.terminal = terminal;
            // Each terminal index has its own neon colour, applied to the canvas right away.
            CurrentTheme = UITheme.Create(Plugin.TerminalConfig.GetNeonColor(terminal.TerminalIndex));
            ApplyTheme();

            ulong clientId = player.playerClientId;
            // Reuses the client's existing session from TerminalManager, or starts a fresh active
            // one with an empty GameId. Games get the content root plus back and exit callbacks
            // through this context.
            context = new TerminalContext
            {
                Session = TerminalManager.GetSession(clientId) ?? new TerminalSession { ClientId = clientId, Terminal = terminal, GameId = "", Active = true },
                Player = player,
                ClientId = clientId,
                ContentRoot = contentRoot,
                OnBackToMenu = OnBackToMenu,
                OnExit = Exit
            };

            IsOpen = true;
            canvasGO.SetActive(true);

            // Hold movement and look as the game's own terminal does, and free the cursor.
            player.inTerminalMenu = true;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;

            // Builds the tiles and resets the header, footer and EXIT button for the menu.
            ShowMenu();
            Plugin.Logger?.LogInfo($"Arcade hub opened on terminal {terminal.TerminalIndex}");
        }

        /// <summary>
        /// The teardown that Exit waits for: closes the game, removes the debug panel, hides the
        /// canvas, gives movement back to the player and locks the cursor again, undoing what Show
        /// did.
        /// </summary>
        public void CloseSessionInternal()
        {
            CloseCurrentGame();
            if (debugPanel != null)
            {
                Destroy(debugPanel.gameObject);
            }

            canvasGO.SetActive(false);
            IsOpen = false;

            if (context?.Player != null)
            {
                context.Player.inTerminalMenu = false;
            }
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
            Plugin.Logger?.LogInfo("Arcade hub closed");
        }

        /// <summary>
        /// Dying while the hub is open goes through the normal release path, not a direct close.
        /// </summary>
        public void OnLocalPlayerDied()
        {
            if (IsOpen)
            {
                Exit();
            }
        }

        /// <summary>
        /// An unknown id or a closed hub does nothing; otherwise the running game is closed before
        /// the new one opens.
        /// </summary>
        public void SwitchGame(string gameId)
        {
            IArcadeGame game = GameRegistry.Get(gameId);
            if (!IsOpen || game == null) return;

            CloseCurrentGame();
            OpenGame(game);
        }

        // The hub closes when the release comes back through CloseSessionInternal.
        private void Exit()
        {
            // The hub stays visible until the terminal answers the release by calling
            // CloseSessionInternal.
            CloseCurrentGame();
            terminal?.RequestRelease(context?.Player);
        }

        private void OnBackToMenu()
        {
            // The game is closed, the terminal is told, and the menu is rebuilt, in that order, so
            // the menu never shows over a running game.
            CloseCurrentGame();
            terminal?.RequestBackToMenu(context?.Player);
            ShowMenu();
        }

        private void OpenGame(IArcadeGame game)
        {
            // A game that is not implemented only plays the click sound; its tile carries the
            // COMING SOON badge.
            if (!game.IsImplemented)
            {
                PlaySound(false);
                return;
            }

            // Hides the menu and EXIT, reports the choice to the terminal, sets currentGame so
            // Update starts ticking it, and retitles the header in the accent colour. Only then
            // does the game build into contentRoot through Open.
            PlaySound(true);
            menuRoot.SetActive(false);
            exitGO.SetActive(false);
            terminal.RequestSelectGame(context.Player, game.Id);
            currentGame = game;
            SetHeaderTitle(game.DisplayName, CurrentTheme.Accent);
            SetFooterHint("<color=#FFF4E0>[ESC]</color> Back");
            game.Open(context);
            Plugin.Logger?.LogInfo($"Opened {game.DisplayName} on terminal {terminal.TerminalIndex}");
        }

        private void CloseCurrentGame()
        {
            // The null guard lets every path call this freely, even when no game is open.
            if (currentGame == null) return;

            IArcadeGame game = currentGame;
            // currentGame is cleared before Close is called, so Update stops ticking it and a
            // nested call during Close returns at once.
            currentGame = null;
            game.Close();
        }

        /// <summary>
        /// The panel is placed under contentRoot in place of the menu and gets ShowMenu as its way
        /// back. Update stays idle until the panel is destroyed.
        /// </summary>
        private void OpenSlotAssetDebugPanel()
        {
            PlaySound(true);
            menuRoot.SetActive(false);
            exitGO.SetActive(false);

            GameObject panelGO = new GameObject("SlotAssetDebugPanel");
            panelGO.transform.SetParent(contentRoot, false);
            debugPanel = panelGO.AddComponent<SlotAssetDebugPanel>();
            debugPanel.Initialize(ShowMenu);

            SetHeaderTitle("SLOT ASSETS", CurrentTheme.HeaderTitleText);
            SetFooterHint("<color=#FFF4E0>[1-4]</color> Tabs   •   <color=#FFF4E0>[ESC]</color> Back");
        }

        // ---------------------------------------------------------------
        // Header & footer
        // ---------------------------------------------------------------

        public void SetHeaderTitle(string title, Color color)
        {
            // Public so that games can retitle the shared header while they run.
            headerTitleText.text = title;
            headerTitleText.color = color;
        }

        public void SetFooterHint(string hint)
        {
            footerHintText.text = hint;
        }

        // ---------------------------------------------------------------
        // Shared assets
        // ---------------------------------------------------------------

        public static TMP_FontAsset GetGameTMPFont()
        {
            // Takes the first font asset loaded anywhere and caches it. While none is found, each
            // call searches again and returns null, and CreateLabel keeps its default font.
            if (gameFont == null)
            {
                gameFont = Resources.FindObjectsOfTypeAll<TMP_FontAsset>().FirstOrDefault();
            }
            return gameFont;
        }

        public static void PlaySound(bool confirm)
        {
            // The confirm sound marks a successful pick; the click sound marks exit and
            // unimplemented games.
            PlayClip(confirm ? "buy_confirm" : "button_click");
        }

        public static void PlayCashout()
        {
            PlayClip("cashout_chime");
        }

        public static void PlayChime()
        {
            PlayClip("small_win");
        }

        public static void PlayExplosion()
        {
            PlayClip("error_buzz");
        }

        private static void PlayClip(string soundId)
        {
            // With no instance, no audio source or an unknown sound id, the call is silent.
            if (Instance == null || Instance.audioSource == null) return;

            AudioClip clip = SlotAssets.GetSound(soundId);
            if (clip != null)
            {
                // PlayOneShot lets clips overlap without stopping one another.
                Instance.audioSource.PlayOneShot(clip);
            }
        }

        // ---------------------------------------------------------------
        // UI build
        // ---------------------------------------------------------------

        private void BuildCanvas()
        {
            // An overlay canvas with sorting order 100 draws above overlay canvases with lower
            // orders. The scaler maps the 1920x1080 reference layout to the real screen size.
            canvasGO = new GameObject("TerminalCanvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            canvasGO.transform.SetParent(transform, false);
            Canvas canvas = canvasGO.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 100;
            CanvasScaler scaler = canvasGO.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);

            GameObject windowGO = new GameObject("Window", typeof(RectTransform), typeof(Image), typeof(Outline));
            windowGO.transform.SetParent(canvasGO.transform, false);
            // The window fills the canvas, inset 60 reference pixels on the left and right and 50
            // on the top and bottom.
            RectTransform windowRect = Stretch(windowGO, new Vector2(60f, 50f), new Vector2(-60f, -50f));
            windowBg = windowGO.GetComponent<Image>();
            windowBg.sprite = ArcadeUISprites.GetPanelBgSprite();
            windowBg.type = Image.Type.Sliced;
            windowOutline = windowGO.GetComponent<Outline>();
            windowOutline.effectDistance = new Vector2(2f, -2f);

            // Header: title on the left, EXIT on the right.
            headerTitleText = CreateLabel(windowRect, MenuTitle, 30f, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(0f, 0.5f), new Vector2(32f, -36f), new Vector2(900f, 44f), TextAlignmentOptions.MidlineLeft);

            exitGO = new GameObject("ExitButton", typeof(RectTransform), typeof(Image), typeof(Outline), typeof(Button));
            // EXIT is anchored to the window's top-right corner: 24 px in, centred 36 px down, the
            // same height as the title.
            RectTransform exitRect = Place(exitGO, windowRect, new Vector2(1f, 1f), new Vector2(1f, 0.5f), new Vector2(-24f, -36f), new Vector2(140f, 40f));
            exitBg = exitGO.GetComponent<Image>();
            exitBg.sprite = ArcadeUISprites.GetWhiteSprite();
            exitOutline = exitGO.GetComponent<Outline>();
            exitOutline.effectDistance = new Vector2(1.5f, -1.5f);
            // EXIT plays the plain click sound, then asks for a release like Escape does.
            exitGO.GetComponent<Button>().onClick.AddListener(() =>
            {
                PlaySound(false);
                Exit();
            });
            exitText = CreateLabel(exitRect, "EXIT", 20f, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero, TextAlignmentOptions.Center);

            GameObject contentGO = new GameObject("ContentRoot", typeof(RectTransform));
            contentGO.transform.SetParent(windowRect, false);
            // The content area leaves 12 px at the sides, 52 px at the bottom for the footer and
            // 72 px at the top for the header.
            contentRoot = Stretch(contentGO, new Vector2(12f, 52f), new Vector2(-12f, -72f));

            // Stretches across the bottom edge, 24 px short of each side (sizeDelta -48) and
            // raised 14 px.
            footerHintText = CreateLabel(windowRect, "", 16f, new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0.5f, 0f), new Vector2(0f, 14f), new Vector2(-48f, 28f), TextAlignmentOptions.Center);

            // Runs last because it colours every element created above.
            ApplyTheme();
        }

        private void ApplyTheme()
        {
            UITheme theme = CurrentTheme;
            windowBg.color = theme.PanelBg;
            windowOutline.effectColor = theme.Accent;
            headerTitleText.color = theme.HeaderTitleText;
            exitBg.color = theme.ExitBg;
            exitOutline.effectColor = theme.ExitBorder;
            exitText.color = theme.ExitText;
            footerHintText.color = theme.FooterHintText;
        }

        // The menu is rebuilt each time so games registered by other mods show up.
        private void ShowMenu()
        {
            // The old menu is destroyed before the new one is built, so tiles never pile up.
            if (menuRoot != null)
            {
                Destroy(menuRoot);
            }

            menuRoot = new GameObject("GameMenu", typeof(RectTransform));
            menuRoot.transform.SetParent(contentRoot, false);
            RectTransform menuRect = Stretch(menuRoot, Vector2.zero, Vector2.zero);

            int index = 0;
            foreach (IArcadeGame game in GameRegistry.All)
            {
                // Each tile's callback captures its own game.
                IArcadeGame tileGame = game;
                // Tiles are numbered in registry order, and unimplemented games get the COMING
                // SOON badge.
                CreateTile(menuRect, index++, $"Game_{game.Id}", game.Icon, game.DisplayName, game.Description, !game.IsImplemented, () => OpenGame(tileGame));
            }

            // The debug tile appears only when DumpSlotAssets is on, and it takes the next free
            // grid position after the games.
            if (Plugin.TerminalConfig != null && Plugin.TerminalConfig.DumpSlotAssets.Value)
            {
                CreateTile(menuRect, index, "SlotAssetDebug", null, "SLOT ASSETS", "Debug view of the slots' art and sounds.", false, OpenSlotAssetDebugPanel);
            }

            exitGO.SetActive(true);
            SetHeaderTitle(MenuTitle, CurrentTheme.HeaderTitleText);
            SetFooterHint(MenuHint);
        }

        private void CreateTile(RectTransform parent, int index, string name, Sprite icon, string title, string description, bool comingSoon, Action onClick)
        {
            UITheme theme = CurrentTheme;
            // Tiles are 440x170 in three columns with 24 px gaps.
            const int columns = 3;
            Vector2 size = new Vector2(440f, 170f);

            GameObject tileGO = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Outline), typeof(Button));
            // The x offset is (column - 1) * 464, so the columns sit at -464, 0 and 464 around the
            // centre. The y offset is -30 - row * 194. Index 4 gives column 1 and row 1, which
            // places the tile at (0, -224).
            Vector2 position = new Vector2((index % columns - 1) * (size.x + 24f), -30f - (index / columns) * (size.y + 24f));
            RectTransform tileRect = Place(tileGO, parent, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), position, size);

            Image bg = tileGO.GetComponent<Image>();
            bg.sprite = ArcadeUISprites.GetCardBgSprite();
            bg.type = Image.Type.Sliced;
            bg.color = theme.TileBg;
            Outline outline = tileGO.GetComponent<Outline>();
            outline.effectColor = theme.AccentDim;
            outline.effectDistance = new Vector2(1.5f, -1.5f);

            Button button = tileGO.GetComponent<Button>();
            button.targetGraphic = bg;
            // The listener is wrapped in a lambda so a plain Action can be used as the click
            // handler.
            button.onClick.AddListener(() => onClick());

            if (icon != null)
            {
                GameObject iconGO = new GameObject("Icon", typeof(RectTransform), typeof(Image));
                // The icon sits centred 62 px from the tile's left edge.
                Place(iconGO, tileRect, new Vector2(0f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(62f, 0f), new Vector2(88f, 88f));
                Image iconImage = iconGO.GetComponent<Image>();
                iconImage.sprite = icon;
                iconImage.preserveAspect = true;
            }

            // Text starts at x 124 whether or not the tile has an icon.
            CreateLabel(tileRect, title, 26f, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(124f, -22f), new Vector2(300f, 34f), TextAlignmentOptions.Left).color = theme.TextPrimary;
            TextMeshProUGUI descriptionText = CreateLabel(tileRect, description, 15f, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(124f, -62f), new Vector2(296f, 80f), TextAlignmentOptions.TopLeft);
            descriptionText.color = theme.TextSecondary;
            descriptionText.enableWordWrapping = true;

            if (comingSoon)
            {
                GameObject badgeGO = new GameObject("Badge", typeof(RectTransform), typeof(Image), typeof(Outline));
                RectTransform badgeRect = Place(badgeGO, tileRect, new Vector2(1f, 1f), new Vector2(1f, 1f), new Vector2(-12f, -12f), new Vector2(130f, 26f));
                badgeGO.GetComponent<Image>().color = theme.BadgeBg;
                Outline badgeOutline = badgeGO.GetComponent<Outline>();
                badgeOutline.effectColor = theme.BadgeBorder;
                badgeOutline.effectDistance = new Vector2(1f, -1f);
                CreateLabel(badgeRect, "COMING SOON", 13f, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero, TextAlignmentOptions.Center).color = theme.BadgeText;
            }
        }

        /// <summary>
        /// Anchors the object to the whole parent; a positive offsetMin and a negative offsetMax
        /// inset the left, bottom, right and top edges by those amounts.
        /// </summary>
        private static RectTransform Stretch(GameObject go, Vector2 offsetMin, Vector2 offsetMax)
        {
            RectTransform rect = go.GetComponent<RectTransform>();
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = offsetMin;
            rect.offsetMax = offsetMax;
            return rect;
        }

        /// <summary>
        /// Uses a single anchor point, so sizeDelta is the absolute size and pos is measured from
        /// that anchor.
        /// </summary>
        private static RectTransform Place(GameObject go, RectTransform parent, Vector2 anchor, Vector2 pivot, Vector2 pos, Vector2 size)
        {
            go.transform.SetParent(parent, false);
            RectTransform rect = go.GetComponent<RectTransform>();
            rect.anchorMin = anchor;
            rect.anchorMax = anchor;
            rect.pivot = pivot;
            rect.anchoredPosition = pos;
            rect.sizeDelta = size;
            return rect;
        }

        /// <summary>
        /// Uses Place and then widens anchorMax. Once the anchors differ, size becomes relative to
        /// the parent, so anchors from zero to one with a size of zero fill the parent exactly.
        /// </summary>
        private static TextMeshProUGUI CreateLabel(RectTransform parent, string text, float fontSize, Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot, Vector2 pos, Vector2 size, TextAlignmentOptions align)
        {
            GameObject go = new GameObject("Label", typeof(RectTransform), typeof(TextMeshProUGUI));
            RectTransform rect = Place(go, parent, anchorMin, pivot, pos, size);
            rect.anchorMax = anchorMax;

            TextMeshProUGUI tmp = go.GetComponent<TextMeshProUGUI>();
            TMP_FontAsset font = GetGameTMPFont();
            if (font != null) tmp.font = font;
            tmp.text = text;
            tmp.fontSize = fontSize;
            tmp.fontStyle = FontStyles.Bold;
            tmp.alignment = align;
            // Wrapping is off by default; the tile description turns it back on.
            tmp.enableWordWrapping = false;
            return tmp;
        }
    }
}
