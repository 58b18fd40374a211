/*
 * Runs a 5x5 cluster-pays slot inside a terminal content panel, building all of its UI in code and
 * driving each spin as a chain of coroutines. A spin flows from TriggerSpin (balance check and
 * deduction) to RunSpinSequenceRoutine (column drop) to EvaluateCascadeLoopRoutine. That loop
 * repeatedly finds clusters of five or more, pays them, turns their cells golden with rising
 * multipliers and refills by gravity, then runs the coin activation and scatter checks.
 * FinishRoundRoutine credits the win and then chains the next free spin, returns to Idle, or
 * starts an autoplay spin. The grid, golden-square arrays and win counters are shared fields that
 * every stage reads and writes, and currentState gates player input so bets and toggles change
 * only while Idle. Open must run first, because it creates the tile views and buttons that the
 * later calls use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using TMPro;

namespace LethalCasinoExtended.Games.Slots.ScrapBandit
{
    /// <summary>
    /// The host calls Open once, then Tick every frame, then Close. Gameplay coroutines cannot run
    /// on this plain class, so they run on a MonoBehaviour attached to the root object.
    /// </summary>
    public class ScrapBanditGame : IArcadeGame
    {
        /// <summary>
        /// Supplies the balance used for affordability checks, the held scrap item whose value is
        /// changed to pay and charge, the parent for the UI, and the back-to-menu callback.
        /// </summary>
        private TerminalContext context;
        private GameObject rootGO;
        private UITheme theme;
        private AudioSource audioSource;
        /// <summary>
        /// Holds the handle of the most recently started gameplay routine. Only Close clears it, so
        /// after the first spin it stays non-null even once the routine has finished.
        /// </summary>
        private Coroutine activeGameCoroutine;

        public string Id => "slots";
        public string DisplayName => "SCRAP BANDIT";
        public string Description => "Cluster pays slot with golden squares & scrap heist.";
        public Sprite Icon => SlotAssets.GetSprite("scrap_bandit", "logo") ?? ArcadeUISprites.GetGameIconSprite("slots");
        public bool IsImplemented => true;

        public const int GridRows = 5;
        public const int GridCols = 5;
        public const int TotalTiles = 25;

        /// <summary>
        /// Only Idle accepts spins, bet changes, ante, bonus buy and switching. The other states
        /// are set in sequence by the spin routines, and each change refreshes button
        /// interactability through SetState.
        /// </summary>
        public enum GameState
        {
            Idle,
            Spinning,
            Cascading,
            ActivatingCoins,
            BonusTrigger,
            RoundEnding
        }

        // State
        private GameState currentState = GameState.Idle;
        /// <summary>
        /// Indexed [row, column]. Row 0 is laid out at the top of each column and row 4 at the
        /// bottom, which the gravity refill relies on.
        /// </summary>
        private BanditSymbol[,] gridSymbols = new BanditSymbol[GridRows, GridCols];
        /// <summary>
        /// Golden flags and multipliers belong to grid positions, not to symbols, so a cell keeps
        /// its status when symbols fall through it. ClearGoldenSquares resets every multiplier to
        /// 1, and cascades raise it by one per win up to a cap of 10.
        /// </summary>
        private bool[,] isGoldenSquare = new bool[GridRows, GridCols];
        private int[,] goldenSquareMultipliers = new int[GridRows, GridCols];

        /// <summary>
        /// Once changed through SetBet it stays between 5 and 100, and never above the balance when
        /// the balance is at least 5.
        /// </summary>
        private int currentBet = 10;
        /// <summary>
        /// Adds 25% to the spin cost and is passed to the symbol generator on every draw, including
        /// refills.
        /// </summary>
        private bool isAnteActive = false;
        private bool isTurboActive = false;
        private bool isAutoplayActive = false;
        /// <summary>
        /// While set, spins cost nothing, golden squares are not cleared between spins, and ante,
        /// bonus buy and game switching are disabled.
        /// </summary>
        private bool isFreeSpinsActive = false;
        private int freeSpinsRemaining = 0;
        private int totalFreeSpinsAwarded = 0;
        /// <summary>
        /// Sum of all cascade payouts and coin payouts for the current spin. FinishRoundRoutine
        /// pays it to the balance.
        /// </summary>
        private int currentRoundWin = 0;
        /// <summary>
        /// Running total shown on the free-spins badge. Each free spin's win is still paid on its
        /// own through currentRoundWin, so this value is display only and is never credited.
        /// </summary>
        private int totalBonusWin = 0;
        private int cascadeCount = 0;
        /// <summary>
        /// Marks the spin that triggered the bonus, so FinishRoundRoutine starts the first free
        /// spin without spending one from the count.
        /// </summary>
        private bool bonusJustTriggered = false;

        // UI Rects
        private RectTransform leftPanelRect;
        private RectTransform rightBoardRect;
        private RectTransform gridContainerRect;
        private RectTransform reelFrameRect;
        private RectTransform logoRect;

        // Left Panel UI
        private TextMeshProUGUI betDisplay;
        private TextMeshProUGUI roundWinDisplay;
        private TextMeshProUGUI statusHintText;
        private TextMeshProUGUI freeSpinsBadgeText;
        private TextMeshProUGUI bonusBuyCostText;
        private GameObject freeSpinsBadgeGO;

        private Button spinButton;
        private Image spinButtonImg;
        private Image anteToggleImg;
        private Button anteButton;
        private Button bonusBuyButton;
        private Button switchSlotButton;
        private Image turboIconImg;
        private Image autoplayIconImg;

        private Button[] chipButtons;
        private Button halfBtn, doubleBtn, minBtn, maxBtn;
        private Button decBtn, incBtn;

        // Grid UI
        private TileView[,] tileViews = new TileView[GridRows, GridCols];
        /// <summary>
        /// Each column's tiles are children of one RectTransform, so the drop animation moves a
        /// whole column by changing a single anchored position.
        /// </summary>
        private RectTransform[] columnRects = new RectTransform[GridCols];

        /// <summary>
        /// Holds the references to one cell's stacked UI layers: background, golden overlay,
        /// multiplier tag, symbol, win frame and coin. Visual updates change these layers without
        /// rebuilding the cell.
        /// </summary>
        private class TileView
        {
            public int Row;
            public int Col;
            public GameObject RootGO;
            public RectTransform Rect;
            public Image Background;
            public Image GoldenOverlay;
            public TextMeshProUGUI MultiplierText;
            public Image SymbolImage;
            public Image WinHighlight;
            public Image CoinImage;
            public TextMeshProUGUI CoinText;
            public CanvasGroup CanvasGroup;
        }

        // Celebration Banner
        private GameObject celebrationBannerGO;
        private TextMeshProUGUI celebrationTitle;
        private TextMeshProUGUI celebrationSubtitle;
        private Image celebrationBannerBg;
        private Image celebrationBurstImg;

        // Floating text
        private TextMeshProUGUI floatingWinText;
        private RectTransform floatingWinRect;
        /// <summary>
        /// Counts down in Tick. While it is positive, the floating win label rises, and it is
        /// hidden when the timer crosses zero.
        /// </summary>
        private float floatingWinTimer = 0f;

        /// <summary>
        /// Uses the terminal manager's theme when the manager exists, otherwise a theme built from
        /// a fixed orange. The order matters: the layout must exist before ResetBoardToInitialGrid
        /// draws tiles and before RefreshUI touches buttons.
        /// </summary>
        public void Open(TerminalContext ctx)
        {
            context = ctx;
            theme = TerminalUIManager.Instance != null ? TerminalUIManager.Instance.CurrentTheme : UITheme.Create(new Color(1.0f, 0.45f, 0.15f, 1f));

            // Stretches the root across the whole content area with zero offsets, so the
            // fixed-size panels below are positioned relative to its edges and centre.
            rootGO = new GameObject("ScrapBanditRoot", typeof(RectTransform));
            rootGO.transform.SetParent(ctx.ContentRoot, false);
            RectTransform rt = rootGO.GetComponent<RectTransform>();
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;

            // Spatial blend 0 makes the source play as flat 2D audio regardless of where the
            // terminal sits in the scene.
            audioSource = rootGO.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            audioSource.spatialBlend = 0f; // 2D UI audio
            audioSource.volume = 0.85f;

            // Scale default bet
            int bal = context.Balance;
            // Starts the bet at 10 only when the balance covers it. A balance of 7 gives 7, and
            // any balance below 5 still gives 5, because the upper bound is raised to at least 5.
            currentBet = Mathf.Clamp(10, 5, Mathf.Max(5, bal));

            BuildLayout(rt);
            ResetBoardToInitialGrid();
            SetState(GameState.Idle);
            RefreshUI();
        }

        /// <summary>
        /// Stops every coroutine on the host behaviour, including a chained free-spin sequence,
        /// before destroying the root. Destroying the root also removes its children, the audio
        /// source and the host.
        /// </summary>
        public void Close()
        {
            if (activeGameCoroutine != null && rootGO != null)
            {
                MonoBehaviour mb = rootGO.GetComponent<MonoBehaviour>();
                if (mb != null) mb.StopAllCoroutines();
                activeGameCoroutine = null;
            }
            if (audioSource != null) audioSource.Stop();

            if (rootGO != null)
            {
                UnityEngine.Object.Destroy(rootGO);
                rootGO = null;
            }
        }

        /// <summary>
        /// Keyboard handling runs every frame. The floating label moves up 40 units per second, so
        /// over its 1.2 second life it rises about 48 units from the grid centre.
        /// </summary>
        public void Tick()
        {
            HandleKeyboardInput();

            // Floating text animation
            if (floatingWinTimer > 0f)
            {
                floatingWinTimer -= Time.deltaTime;
                if (floatingWinRect != null)
                {
                    floatingWinRect.anchoredPosition += new Vector2(0, 40f * Time.deltaTime);
                }
                if (floatingWinTimer <= 0f && floatingWinText != null)
                {
                    floatingWinText.gameObject.SetActive(false);
                }
            }
        }

        public void ResolveRound(TerminalRound round) { }

        // ==============================================================
        // PROCEDURAL LAYOUT CREATION
        // ==============================================================

        private void BuildLayout(RectTransform root)
        {
            // 1. Background
            GameObject bgGo = new GameObject("Background", typeof(RectTransform), typeof(Image));
            // The background fills the root and sits first in the hierarchy, so every later panel
            // draws on top of it.
            bgGo.transform.SetParent(root, false);
            RectTransform bgRt = bgGo.GetComponent<RectTransform>();
            bgRt.anchorMin = Vector2.zero;
            bgRt.anchorMax = Vector2.one;
            bgRt.offsetMin = Vector2.zero;
            bgRt.offsetMax = Vector2.zero;
            Image bgImg = bgGo.GetComponent<Image>();
            bgImg.sprite = SlotAssets.GetSprite("scrap_bandit", "background");
            bgImg.color = new Color(0.4f, 0.42f, 0.48f, 1f);

            // 2. Left Panel (Control Dashboard)
            GameObject leftGo = new GameObject("LeftPanel", typeof(RectTransform), typeof(Image), typeof(Outline));
            leftGo.transform.SetParent(root, false);
            leftPanelRect = leftGo.GetComponent<RectTransform>();
            // The control panel is pinned to the left edge, pivoted on its left side and inset 24
            // units. The stage below is mirrored on the right edge, so both keep their fixed sizes
            // on any root width.
            leftPanelRect.anchorMin = new Vector2(0f, 0.5f);
            leftPanelRect.anchorMax = new Vector2(0f, 0.5f);
            leftPanelRect.pivot = new Vector2(0f, 0.5f);
            leftPanelRect.anchoredPosition = new Vector2(24f, 0f);
            leftPanelRect.sizeDelta = new Vector2(300f, 570f);
            Image leftImg = leftGo.GetComponent<Image>();
            leftImg.sprite = ArcadeUISprites.GetCardBgSprite();
            leftImg.type = Image.Type.Sliced;
            leftImg.color = new Color(0.08f, 0.10f, 0.14f, 0.94f);
            Outline leftOut = leftGo.GetComponent<Outline>();
            leftOut.effectColor = new Color(0.7f, 0.4f, 0.15f, 0.8f);
            leftOut.effectDistance = new Vector2(2f, -2f);

            BuildLeftControls(leftPanelRect);

            // 3. Right Board (Stage)
            GameObject rightGo = new GameObject("RightBoard", typeof(RectTransform));
            rightGo.transform.SetParent(root, false);
            rightBoardRect = rightGo.GetComponent<RectTransform>();
            rightBoardRect.anchorMin = new Vector2(1f, 0.5f);
            rightBoardRect.anchorMax = new Vector2(1f, 0.5f);
            rightBoardRect.pivot = new Vector2(1f, 0.5f);
            rightBoardRect.anchoredPosition = new Vector2(-24f, 0f);
            rightBoardRect.sizeDelta = new Vector2(740f, 570f);

            BuildRightStage(rightBoardRect);

            // 4. Big Celebration Banner
            BuildCelebrationBanner(root);
        }

        private void BuildLeftControls(RectTransform parent)
        {
            // The shared game font may be absent. In that case every label keeps the TextMeshPro
            // default, and each creation site checks for null the same way.
            TMP_FontAsset customFont = TerminalUIManager.GetGameTMPFont();

            // --- Top Status ---
            GameObject statusGo = new GameObject("StatusText", typeof(RectTransform), typeof(TextMeshProUGUI));
            statusGo.transform.SetParent(parent, false);
            RectTransform statusRt = statusGo.GetComponent<RectTransform>();
            statusRt.anchorMin = new Vector2(0f, 1f);
            statusRt.anchorMax = new Vector2(1f, 1f);
            statusRt.pivot = new Vector2(0.5f, 1f);
            statusRt.anchoredPosition = new Vector2(0f, -12f);
            statusRt.sizeDelta = new Vector2(280f, 28f);
            statusHintText = statusGo.GetComponent<TextMeshProUGUI>();
            if (customFont != null) statusHintText.font = customFont;
            statusHintText.fontSize = 15f;
            statusHintText.fontStyle = FontStyles.Bold;
            statusHintText.alignment = TextAlignmentOptions.Center | TextAlignmentOptions.Midline;
            statusHintText.color = new Color(1f, 0.78f, 0.28f, 1f);
            statusHintText.text = "READY TO SPIN";

            // --- Free Spins Badge ---
            freeSpinsBadgeGO = new GameObject("FreeSpinsBadge", typeof(RectTransform), typeof(Image), typeof(Outline));
            freeSpinsBadgeGO.transform.SetParent(parent, false);
            RectTransform badgeRt = freeSpinsBadgeGO.GetComponent<RectTransform>();
            badgeRt.anchorMin = new Vector2(0.5f, 1f);
            badgeRt.anchorMax = new Vector2(0.5f, 1f);
            badgeRt.pivot = new Vector2(0.5f, 1f);
            badgeRt.anchoredPosition = new Vector2(0f, -42f);
            badgeRt.sizeDelta = new Vector2(240f, 28f);
            Image badgeImg = freeSpinsBadgeGO.GetComponent<Image>();
            badgeImg.color = new Color(0.9f, 0.2f, 0.5f, 0.95f);
            Outline badgeOut = freeSpinsBadgeGO.GetComponent<Outline>();
            badgeOut.effectColor = new Color(1f, 0.9f, 0.3f, 1f);
            badgeOut.effectDistance = new Vector2(1.5f, -1.5f);

            GameObject badgeTextGo = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI));
            badgeTextGo.transform.SetParent(freeSpinsBadgeGO.transform, false);
            RectTransform badgeTextRt = badgeTextGo.GetComponent<RectTransform>();
            badgeTextRt.anchorMin = Vector2.zero;
            badgeTextRt.anchorMax = Vector2.one;
            freeSpinsBadgeText = badgeTextGo.GetComponent<TextMeshProUGUI>();
            if (customFont != null) freeSpinsBadgeText.font = customFont;
            freeSpinsBadgeText.fontSize = 13f;
            freeSpinsBadgeText.fontStyle = FontStyles.Bold;
            freeSpinsBadgeText.alignment = TextAlignmentOptions.Center | TextAlignmentOptions.Midline;
            freeSpinsBadgeText.color = Color.white;
            freeSpinsBadgeText.text = "SCRAP HEIST: 10 SPINS";

            // The badge starts hidden. CheckScattersRoutine shows it when a bonus begins, and
            // FinishRoundRoutine hides it when the last free spin ends.
            freeSpinsBadgeGO.SetActive(false);

            // --- Bet Card ---
            RectTransform betCard = CreateCard(parent, "BetCard", new Vector2(0f, -44f), new Vector2(276f, 130f));
            CreateLabel(betCard, "BET AMOUNT", 13f, new Color(0.8f, 0.8f, 0.8f, 0.8f), new Vector2(0, 1), new Vector2(0, -8f), new Vector2(260f, 18f), FontStyles.Normal, TextAlignmentOptions.Center | TextAlignmentOptions.Midline);

            // The pill is anchored to the card's top centre, and the minus and plus buttons sit
            // 104 units either side of it at the same height.
            RectTransform betPill = CreatePill(betCard, "BetPill", new Vector2(0.5f, 1f), new Vector2(0f, -32f), new Vector2(164f, 34f));
            betDisplay = CreateLabel(betPill, $"${currentBet}", 19f, new Color(1f, 0.88f, 0.35f, 1f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(156f, 30f), FontStyles.Bold, TextAlignmentOptions.Center | TextAlignmentOptions.Midline);

            // The steps go through ChangeBetStep and then SetBet, so they obey the same Idle check
            // and the same 5 to 100 clamp. At a bet of 5, the minus button leaves it at 5.
            decBtn = CreateButton(betCard, "DecBtn", "-", new Vector2(0.5f, 1f), new Vector2(-104f, -32f), new Vector2(34f, 34f), () => ChangeBetStep(-5), 14f);
            incBtn = CreateButton(betCard, "IncBtn", "+", new Vector2(0.5f, 1f), new Vector2(104f, -32f), new Vector2(34f, 34f), () => ChangeBetStep(5), 14f);

            // Every preset goes through SetBet. Half uses integer division, so 5 becomes 2 and is
            // clamped back to 5, and 15 becomes 7. MAX asks for 100 but is cut to the balance when
            // that is lower.
            halfBtn = CreateButton(betCard, "HalfBtn", "1/2", new Vector2(0f, 0f), new Vector2(22f, 36f), new Vector2(54f, 24f), () => SetBet(currentBet / 2), 11f);
            doubleBtn = CreateButton(betCard, "DoubleBtn", "2X", new Vector2(0f, 0f), new Vector2(80f, 36f), new Vector2(54f, 24f), () => SetBet(currentBet * 2), 11f);
            minBtn = CreateButton(betCard, "MinBtn", "MIN", new Vector2(0f, 0f), new Vector2(138f, 36f), new Vector2(54f, 24f), () => SetBet(5), 11f);
            maxBtn = CreateButton(betCard, "MaxBtn", "MAX", new Vector2(0f, 0f), new Vector2(196f, 36f), new Vector2(54f, 24f), () => SetBet(100), 11f);

            // Chips row
            chipButtons = new Button[5];
            int[] chipVals = new int[] { 5, 10, 25, 50, 100 };
            // Each chip's value is copied into a loop-local variable so its click handler keeps
            // its own value. With bottom-left pivots, the chips sit at x = 20, 70, 120, 170 and
            // 220, spaced 50 apart.
            for (int i = 0; i < 5; i++)
            {
                int val = chipVals[i];
                float xPos = 20f + i * 50f;
                chipButtons[i] = CreateButton(betCard, $"Chip_{val}", $"${val}", new Vector2(0f, 0f), new Vector2(xPos, 8f), new Vector2(46f, 22f), () => SetBet(val), 11f);
            }

            // --- ANTE BET TOGGLE CARD ---
            RectTransform anteCard = CreateCard(parent, "AnteCard", new Vector2(0f, -182f), new Vector2(276f, 60f));
            GameObject anteIconGo = new GameObject("AnteIcon", typeof(RectTransform), typeof(Image));
            anteIconGo.transform.SetParent(anteCard, false);
            RectTransform anteIconRt = anteIconGo.GetComponent<RectTransform>();
            anteIconRt.anchorMin = new Vector2(0f, 0.5f);
            anteIconRt.anchorMax = new Vector2(0f, 0.5f);
            anteIconRt.anchoredPosition = new Vector2(28f, 0f);
            anteIconRt.sizeDelta = new Vector2(42f, 42f);
            anteToggleImg = anteIconGo.GetComponent<Image>();
            anteToggleImg.sprite = SlotAssets.GetSprite("shared", "ante_toggle_off");

            CreateLabel(anteCard, "ANTE BET (+25%)", 12f, new Color(0.95f, 0.95f, 0.95f, 1f), new Vector2(0f, 0.5f), new Vector2(58f, 9f), new Vector2(190f, 18f), FontStyles.Bold, TextAlignmentOptions.Left | TextAlignmentOptions.Midline);
            CreateLabel(anteCard, "2x Chance for Scatters & Cards", 10f, new Color(0.7f, 0.75f, 0.8f, 0.8f), new Vector2(0f, 0.5f), new Vector2(58f, -9f), new Vector2(200f, 16f), FontStyles.Normal, TextAlignmentOptions.Left | TextAlignmentOptions.Midline);

            // The button is added to the whole card, so a click anywhere on it toggles ante.
            // ToggleAnteBet repeats the Idle and free-spin guard for keyboard use.
            anteButton = anteCard.gameObject.AddComponent<Button>();
            anteButton.onClick.AddListener(ToggleAnteBet);

            // --- Bonus Buy Card ---
            RectTransform buyCard = CreateCard(parent, "BonusBuyCard", new Vector2(0f, -250f), new Vector2(276f, 54f));
            GameObject buyIconGo = new GameObject("BuyIcon", typeof(RectTransform), typeof(Image));
            buyIconGo.transform.SetParent(buyCard, false);
            RectTransform buyIconRt = buyIconGo.GetComponent<RectTransform>();
            buyIconRt.anchorMin = new Vector2(0f, 0.5f);
            buyIconRt.anchorMax = new Vector2(0f, 0.5f);
            buyIconRt.anchoredPosition = new Vector2(28f, 0f);
            buyIconRt.sizeDelta = new Vector2(36f, 36f);
            Image buyBtnImg = buyIconGo.GetComponent<Image>();
            buyBtnImg.sprite = SlotAssets.GetSprite("shared", "bonus_buy_button");

            CreateLabel(buyCard, "BUY SCRAP HEIST", 13f, new Color(1f, 0.85f, 0.25f, 1f), new Vector2(0f, 0.5f), new Vector2(56f, 8f), new Vector2(180f, 18f), FontStyles.Bold, TextAlignmentOptions.Left | TextAlignmentOptions.Midline);
            // Shows the starting bet times 100. RefreshUI rewrites this text after every bet
            // change so it matches the cost TriggerBonusBuy charges.
            bonusBuyCostText = CreateLabel(buyCard, $"Cost: ${currentBet * 100} (100x Bet)", 11f, new Color(0.85f, 0.85f, 0.85f, 0.9f), new Vector2(0f, 0.5f), new Vector2(56f, -10f), new Vector2(180f, 16f), FontStyles.Normal, TextAlignmentOptions.Left | TextAlignmentOptions.Midline);

            bonusBuyButton = buyCard.gameObject.AddComponent<Button>();
            bonusBuyButton.onClick.AddListener(TriggerBonusBuy);

            // --- Switch Slot Button ---
            switchSlotButton = CreateButton(parent, "SwitchSlotBtn", "> SWITCH TO BASS COMPANY", new Vector2(0.5f, 1f), new Vector2(0f, -320f), new Vector2(276f, 32f), SwitchToBassCompany, 11f);

            // --- Win Card ---
            RectTransform winCard = CreateCard(parent, "WinCard", new Vector2(0f, -364f), new Vector2(276f, 54f));
            CreateLabel(winCard, "ROUND WIN", 12f, new Color(0.7f, 0.75f, 0.8f, 0.8f), new Vector2(0, 1), new Vector2(0, -6f), new Vector2(260f, 16f), FontStyles.Normal, TextAlignmentOptions.Center | TextAlignmentOptions.Midline);
            roundWinDisplay = CreateLabel(winCard, "$0", 22f, new Color(0.2f, 0.95f, 0.55f, 1f), new Vector2(0.5f, 0.5f), new Vector2(0f, -6f), new Vector2(240f, 26f), FontStyles.Bold, TextAlignmentOptions.Center | TextAlignmentOptions.Midline);

            // --- Turbo Toggle ---
            Button turboBtn = CreateButton(parent, "TurboBtn", "", new Vector2(0.5f, 0f), new Vector2(-60f, 120f), new Vector2(52f, 40f), ToggleTurbo, 14f);
            GameObject turboIconGo = new GameObject("Icon", typeof(RectTransform), typeof(Image));
            turboIconGo.transform.SetParent(turboBtn.transform, false);
            RectTransform turboIconRt = turboIconGo.GetComponent<RectTransform>();
            turboIconRt.sizeDelta = new Vector2(30f, 30f);
            turboIconImg = turboIconGo.GetComponent<Image>();
            turboIconImg.sprite = SlotAssets.GetSprite("shared", "turbo_icon");
            turboIconImg.color = new Color(0.5f, 0.5f, 0.5f, 0.8f);

            // --- Autoplay Toggle ---
            Button autoBtn = CreateButton(parent, "AutoBtn", "", new Vector2(0.5f, 0f), new Vector2(60f, 120f), new Vector2(52f, 40f), ToggleAutoplay, 14f);
            GameObject autoIconGo = new GameObject("Icon", typeof(RectTransform), typeof(Image));
            autoIconGo.transform.SetParent(autoBtn.transform, false);
            RectTransform autoIconRt = autoIconGo.GetComponent<RectTransform>();
            autoIconRt.sizeDelta = new Vector2(30f, 30f);
            autoplayIconImg = autoIconGo.GetComponent<Image>();
            autoplayIconImg.sprite = SlotAssets.GetSprite("shared", "autoplay_icon");
            autoplayIconImg.color = new Color(0.5f, 0.5f, 0.5f, 0.8f);

            // --- Large Spin Button ---
            GameObject spinGo = new GameObject("SpinButton", typeof(RectTransform), typeof(Image), typeof(Button));
            spinGo.transform.SetParent(parent, false);
            RectTransform spinRt = spinGo.GetComponent<RectTransform>();
            spinRt.anchorMin = new Vector2(0.5f, 0f);
            spinRt.anchorMax = new Vector2(0.5f, 0f);
            spinRt.pivot = new Vector2(0.5f, 0f);
            spinRt.anchoredPosition = new Vector2(0f, 14f);
            spinRt.sizeDelta = new Vector2(96f, 96f);
            spinButtonImg = spinGo.GetComponent<Image>();
            spinButtonImg.sprite = SlotAssets.GetSprite("shared", "spin_button_normal");
            spinButton = spinGo.GetComponent<Button>();
            spinButton.onClick.AddListener(TriggerSpin);

            EventTrigger spinTrigger = spinGo.AddComponent<EventTrigger>();
            // The hover and press sprites only apply in Idle. Outside Idle they would overwrite
            // the disabled sprite that RefreshUI sets while a spin runs.
            AddTrigger(spinTrigger, EventTriggerType.PointerEnter, (e) => { if (currentState == GameState.Idle) spinButtonImg.sprite = SlotAssets.GetSprite("shared", "spin_button_hover"); });
            AddTrigger(spinTrigger, EventTriggerType.PointerExit, (e) => { if (currentState == GameState.Idle) spinButtonImg.sprite = SlotAssets.GetSprite("shared", "spin_button_normal"); });
            AddTrigger(spinTrigger, EventTriggerType.PointerDown, (e) => { if (currentState == GameState.Idle) spinButtonImg.sprite = SlotAssets.GetSprite("shared", "spin_button_pressed"); });
            AddTrigger(spinTrigger, EventTriggerType.PointerUp, (e) => { if (currentState == GameState.Idle) spinButtonImg.sprite = SlotAssets.GetSprite("shared", "spin_button_normal"); });
        }

        /// <summary>
        /// Builds the logo, the reel frame and the masked 5x5 grid. Each tile holds its visual
        /// layers, is stored in tileViews, and is parented under one of five column transforms.
        /// </summary>
        private void BuildRightStage(RectTransform parent)
        {
            // --- LOGO MARQUEE ---
            GameObject logoGo = new GameObject("LogoMarquee", typeof(RectTransform), typeof(Image));
            logoGo.transform.SetParent(parent, false);
            logoRect = logoGo.GetComponent<RectTransform>();
            logoRect.anchorMin = new Vector2(0.5f, 1f);
            logoRect.anchorMax = new Vector2(0.5f, 1f);
            logoRect.pivot = new Vector2(0.5f, 1f);
            logoRect.anchoredPosition = new Vector2(0f, -4f);
            logoRect.sizeDelta = new Vector2(330f, 94f);
            Image logoImg = logoGo.GetComponent<Image>();
            logoImg.sprite = SlotAssets.GetSprite("scrap_bandit", "logo");

            // --- REEL FRAME ---
            GameObject reelFrameGo = new GameObject("ReelFrame", typeof(RectTransform), typeof(Image));
            reelFrameGo.transform.SetParent(parent, false);
            reelFrameRect = reelFrameGo.GetComponent<RectTransform>();
            reelFrameRect.anchorMin = new Vector2(0.5f, 0f);
            reelFrameRect.anchorMax = new Vector2(0.5f, 0f);
            reelFrameRect.pivot = new Vector2(0.5f, 0f);
            reelFrameRect.anchoredPosition = new Vector2(0f, 12f);
            // Large frame size to encompass 5x5 grid
            reelFrameRect.sizeDelta = new Vector2(690f, 455f);
            Image reelImg = reelFrameGo.GetComponent<Image>();
            reelImg.sprite = SlotAssets.GetSprite("scrap_bandit", "reel_frame");

            // --- GRID CONTAINER ---
            GameObject gridGo = new GameObject("GridContainer", typeof(RectTransform), typeof(RectMask2D));
            // The RectMask2D clips tiles to the grid container. A column moved to y = 340 by the
            // drop routine is therefore fully hidden: its bottom edge is at 340 - 155 = 185, above
            // the mask's top at 155.
            gridGo.transform.SetParent(reelFrameRect, false);
            gridContainerRect = gridGo.GetComponent<RectTransform>();
            gridContainerRect.anchorMin = new Vector2(0.5f, 0.5f);
            gridContainerRect.anchorMax = new Vector2(0.5f, 0.5f);
            gridContainerRect.pivot = new Vector2(0.5f, 0.5f);
            gridContainerRect.anchoredPosition = new Vector2(0f, -18f);
            gridContainerRect.sizeDelta = new Vector2(310f, 310f);

            // Five 58-unit cells with four 5-unit gaps give 5*58 + 4*5 = 310, the exact width and
            // height of the grid container.
            float colWidth = 58f;
            float padding = 5f;

            // Create 5x5 tiles layout
            for (int c = 0; c < GridCols; c++)
            {
                GameObject colGo = new GameObject($"Col_{c}", typeof(RectTransform));
                colGo.transform.SetParent(gridContainerRect, false);
                RectTransform colRt = colGo.GetComponent<RectTransform>();
                colRt.anchorMin = new Vector2(0.5f, 0.5f);
                colRt.anchorMax = new Vector2(0.5f, 0.5f);
                colRt.pivot = new Vector2(0.5f, 0.5f);
                colRt.sizeDelta = new Vector2(colWidth, gridContainerRect.sizeDelta.y);
                
                // The start is two steps left of centre: -2 * 63 = -126. Columns are centred at
                // -126, -63, 0, 63 and 126.
                float startX = -2.0f * (colWidth + padding);
                colRt.anchoredPosition = new Vector2(startX + c * (colWidth + padding), 0f);
                columnRects[c] = colRt;

                for (int r = 0; r < GridRows; r++)
                {
                    TileView tile = new TileView
                    {
                        Row = r,
                        Col = c
                    };

                    GameObject tileGo = new GameObject($"Tile_{r}_{c}", typeof(RectTransform), typeof(CanvasGroup));
                    tileGo.transform.SetParent(colRt, false);
                    tile.RootGO = tileGo;
                    tile.Rect = tileGo.GetComponent<RectTransform>();
                    tile.Rect.sizeDelta = new Vector2(colWidth, colWidth);

                    float colHeight = gridContainerRect.sizeDelta.y;
                    // With a column height of 310, the first tile centre is 155 - 29 = 126. Rows
                    // are placed downward at 126, 63, 0, -63 and -126, which puts row 0 at the
                    // top.
                    float startTileY = colHeight / 2f - colWidth / 2f;
                    tile.Rect.anchoredPosition = new Vector2(0f, startTileY - r * (colWidth + padding));

                    tile.CanvasGroup = tileGo.GetComponent<CanvasGroup>();

                    // Tile BG
                    GameObject bgGoTile = new GameObject("Bg", typeof(RectTransform), typeof(Image));
                    bgGoTile.transform.SetParent(tileGo.transform, false);
                    RectTransform bgRtTile = bgGoTile.GetComponent<RectTransform>();
                    bgRtTile.anchorMin = Vector2.zero;
                    bgRtTile.anchorMax = Vector2.one;
                    bgRtTile.offsetMin = Vector2.zero;
                    bgRtTile.offsetMax = Vector2.zero;
                    tile.Background = bgGoTile.GetComponent<Image>();
                    tile.Background.color = new Color(0.12f, 0.14f, 0.18f, 0.85f);

                    // Golden Square Overlay
                    GameObject goldGo = new GameObject("GoldenSquare", typeof(RectTransform), typeof(Image));
                    goldGo.transform.SetParent(tileGo.transform, false);
                    RectTransform goldRt = goldGo.GetComponent<RectTransform>();
                    goldRt.anchorMin = Vector2.zero;
                    goldRt.anchorMax = Vector2.one;
                    goldRt.offsetMin = Vector2.zero;
                    goldRt.offsetMax = Vector2.zero;
                    tile.GoldenOverlay = goldGo.GetComponent<Image>();
                    tile.GoldenOverlay.sprite = SlotAssets.GetSprite("scrap_bandit", "golden_tile_overlay");
                    tile.GoldenOverlay.color = new Color(1f, 0.88f, 0.35f, 0.95f);
                    // The golden overlay and multiplier tag start hidden. UpdateTileVisual shows
                    // them from isGoldenSquare and goldenSquareMultipliers.
                    goldGo.SetActive(false);

                    // Multiplier Tag
                    GameObject multGo = new GameObject("MultiplierTag", typeof(RectTransform), typeof(TextMeshProUGUI), typeof(Outline));
                    multGo.transform.SetParent(tileGo.transform, false);
                    RectTransform multRt = multGo.GetComponent<RectTransform>();
                    multRt.anchorMin = new Vector2(1f, 1f);
                    multRt.anchorMax = new Vector2(1f, 1f);
                    multRt.pivot = new Vector2(1f, 1f);
                    multRt.anchoredPosition = new Vector2(-2f, -2f);
                    multRt.sizeDelta = new Vector2(36f, 18f);
                    tile.MultiplierText = multGo.GetComponent<TextMeshProUGUI>();
                    TMP_FontAsset customFontTile = TerminalUIManager.GetGameTMPFont();
                    if (customFontTile != null) tile.MultiplierText.font = customFontTile;
                    tile.MultiplierText.fontSize = 11f;
                    tile.MultiplierText.fontStyle = FontStyles.Bold;
                    tile.MultiplierText.alignment = TextAlignmentOptions.Right | TextAlignmentOptions.Midline;
                    tile.MultiplierText.color = new Color(1f, 0.95f, 0.4f, 1f);
                    Outline multOut = multGo.GetComponent<Outline>();
                    multOut.effectColor = Color.black;
                    multOut.effectDistance = new Vector2(1f, -1f);
                    multGo.SetActive(false);

                    // Main Symbol Image
                    GameObject symGo = new GameObject("Symbol", typeof(RectTransform), typeof(Image));
                    symGo.transform.SetParent(tileGo.transform, false);
                    RectTransform symRt = symGo.GetComponent<RectTransform>();
                    symRt.anchorMin = new Vector2(0.5f, 0.5f);
                    symRt.anchorMax = new Vector2(0.5f, 0.5f);
                    symRt.sizeDelta = new Vector2(64f, 64f);
                    tile.SymbolImage = symGo.GetComponent<Image>();

                    // Win Overlay Line/Glow
                    GameObject overlayGo = new GameObject("WinFrame", typeof(RectTransform), typeof(Image));
                    overlayGo.transform.SetParent(tileGo.transform, false);
                    RectTransform ovRt = overlayGo.GetComponent<RectTransform>();
                    ovRt.anchorMin = Vector2.zero;
                    ovRt.anchorMax = Vector2.one;
                    ovRt.offsetMin = new Vector2(-4f, -4f);
                    ovRt.offsetMax = new Vector2(4f, 4f);
                    tile.WinHighlight = overlayGo.GetComponent<Image>();
                    tile.WinHighlight.sprite = SlotAssets.GetSprite("shared", "win_line_highlight");
                    overlayGo.SetActive(false);

                    // Coin In-Grid Overlay (active during end-of-game activator phase)
                    GameObject coinGo = new GameObject("CoinOverlay", typeof(RectTransform), typeof(Image));
                    // The coin overlay stays hidden until CheckCreditActivatorRoutine reveals it
                    // on golden cells, and that routine hides all coins again after paying.
                    coinGo.transform.SetParent(tileGo.transform, false);
                    RectTransform coinRt = coinGo.GetComponent<RectTransform>();
                    coinRt.anchorMin = new Vector2(0.5f, 0.5f);
                    coinRt.anchorMax = new Vector2(0.5f, 0.5f);
                    coinRt.sizeDelta = new Vector2(60f, 60f);
                    tile.CoinImage = coinGo.GetComponent<Image>();
                    coinGo.SetActive(false);

                    GameObject coinValGo = new GameObject("CoinValue", typeof(RectTransform), typeof(TextMeshProUGUI), typeof(Outline));
                    coinValGo.transform.SetParent(coinGo.transform, false);
                    RectTransform coinValRt = coinValGo.GetComponent<RectTransform>();
                    coinValRt.anchorMin = Vector2.zero;
                    coinValRt.anchorMax = Vector2.one;
                    tile.CoinText = coinValGo.GetComponent<TextMeshProUGUI>();
                    TMP_FontAsset cFontVal = TerminalUIManager.GetGameTMPFont();
                    if (cFontVal != null) tile.CoinText.font = cFontVal;
                    tile.CoinText.fontSize = 13f;
                    tile.CoinText.fontStyle = FontStyles.Bold;
                    tile.CoinText.alignment = TextAlignmentOptions.Center | TextAlignmentOptions.Midline;
                    tile.CoinText.color = new Color(1f, 0.95f, 0.30f, 1f);
                    Outline coinOut = coinValGo.GetComponent<Outline>();
                    coinOut.effectColor = Color.black;
                    coinOut.effectDistance = new Vector2(1.5f, -1.5f);

                    tileViews[r, c] = tile;
                }
            }

            // 6. Floating Win Text
            GameObject floatGo = new GameObject("FloatingWin", typeof(RectTransform), typeof(TextMeshProUGUI), typeof(Outline));
            // The floating label is a child of the grid container and is reset to its centre on
            // each show, so it rises from the middle of the grid.
            floatGo.transform.SetParent(gridContainerRect, false);
            floatingWinRect = floatGo.GetComponent<RectTransform>();
            floatingWinRect.sizeDelta = new Vector2(300f, 50f);
            floatingWinText = floatGo.GetComponent<TextMeshProUGUI>();
            TMP_FontAsset fontF = TerminalUIManager.GetGameTMPFont();
            if (fontF != null) floatingWinText.font = fontF;
            floatingWinText.fontSize = 28f;
            floatingWinText.fontStyle = FontStyles.Bold;
            floatingWinText.alignment = TextAlignmentOptions.Center | TextAlignmentOptions.Midline;
            floatingWinText.color = new Color(1f, 0.88f, 0.28f, 1f);
            Outline floatOut = floatGo.GetComponent<Outline>();
            floatOut.effectColor = Color.black;
            floatOut.effectDistance = new Vector2(2f, -2f);
            floatGo.SetActive(false);
        }

        /// <summary>
        /// Builds the banner once and leaves it hidden. ShowCelebrationBannerRoutine only swaps its
        /// texts and toggles it for two seconds.
        /// </summary>
        private void BuildCelebrationBanner(RectTransform root)
        {
            TMP_FontAsset customF = TerminalUIManager.GetGameTMPFont();
            celebrationBannerGO = new GameObject("CelebrationBanner", typeof(RectTransform), typeof(Image), typeof(Outline));
            celebrationBannerGO.transform.SetParent(root, false);
            RectTransform bannerRt = celebrationBannerGO.GetComponent<RectTransform>();
            bannerRt.anchorMin = new Vector2(0.5f, 0.5f);
            bannerRt.anchorMax = new Vector2(0.5f, 0.5f);
            bannerRt.pivot = new Vector2(0.5f, 0.5f);
            // The banner is placed 160 units right of the root centre, not at the exact centre.
            bannerRt.anchoredPosition = new Vector2(160f, 0f);
            bannerRt.sizeDelta = new Vector2(460f, 150f);
            celebrationBannerBg = celebrationBannerGO.GetComponent<Image>();
            celebrationBannerBg.sprite = ArcadeUISprites.GetCardBgSprite();
            celebrationBannerBg.type = Image.Type.Sliced;
            celebrationBannerBg.color = new Color(0.06f, 0.08f, 0.12f, 0.96f);
            Outline bannerOut = celebrationBannerGO.GetComponent<Outline>();
            bannerOut.effectColor = new Color(1f, 0.8f, 0.2f, 1f);
            bannerOut.effectDistance = new Vector2(3f, -3f);

            GameObject titleGo = new GameObject("Title", typeof(RectTransform), typeof(TextMeshProUGUI));
            titleGo.transform.SetParent(celebrationBannerGO.transform, false);
            RectTransform titleRt = titleGo.GetComponent<RectTransform>();
            titleRt.anchorMin = new Vector2(0f, 0.5f);
            titleRt.anchorMax = new Vector2(1f, 0.5f);
            titleRt.anchoredPosition = new Vector2(0f, 26f);
            titleRt.sizeDelta = new Vector2(440f, 44f);
            celebrationTitle = titleGo.GetComponent<TextMeshProUGUI>();
            if (customF != null) celebrationTitle.font = customF;
            celebrationTitle.fontSize = 32f;
            celebrationTitle.fontStyle = FontStyles.Bold;
            celebrationTitle.alignment = TextAlignmentOptions.Center | TextAlignmentOptions.Midline;
            celebrationTitle.color = new Color(1f, 0.88f, 0.35f, 1f);

            GameObject subGo = new GameObject("Subtitle", typeof(RectTransform), typeof(TextMeshProUGUI));
            subGo.transform.SetParent(celebrationBannerGO.transform, false);
            RectTransform subRt = subGo.GetComponent<RectTransform>();
            subRt.anchorMin = new Vector2(0f, 0.5f);
            subRt.anchorMax = new Vector2(1f, 0.5f);
            subRt.anchoredPosition = new Vector2(0f, -22f);
            subRt.sizeDelta = new Vector2(440f, 36f);
            celebrationSubtitle = subGo.GetComponent<TextMeshProUGUI>();
            if (customF != null) celebrationSubtitle.font = customF;
            celebrationSubtitle.fontSize = 20f;
            celebrationSubtitle.alignment = TextAlignmentOptions.Center | TextAlignmentOptions.Midline;
            celebrationSubtitle.color = Color.white;

            GameObject burstGo = new GameObject("Burst", typeof(RectTransform), typeof(Image));
            burstGo.transform.SetParent(celebrationBannerGO.transform, false);
            RectTransform burstRt = burstGo.GetComponent<RectTransform>();
            burstRt.anchorMin = new Vector2(0.5f, 1f);
            burstRt.anchorMax = new Vector2(0.5f, 1f);
            burstRt.anchoredPosition = new Vector2(0f, 20f);
            burstRt.sizeDelta = new Vector2(64f, 64f);
            celebrationBurstImg = burstGo.GetComponent<Image>();
            celebrationBurstImg.sprite = SlotAssets.GetSprite("shared", "confetti_sprite");

            celebrationBannerGO.SetActive(false);
        }

        /// <summary>
        /// Resets both golden arrays for every cell. Multipliers go back to 1, so the first win on
        /// a cell shows 2X. The method also hides leftover overlays, win frames and coins, then
        /// redraws each tile so symbols stay visible.
        /// </summary>
        private void ClearGoldenSquares()
        {
            for (int r = 0; r < GridRows; r++)
            {
                for (int c = 0; c < GridCols; c++)
                {
                    isGoldenSquare[r, c] = false;
                    goldenSquareMultipliers[r, c] = 1;
                    if (tileViews[r, c] != null)
                    {
                        if (tileViews[r, c].GoldenOverlay != null) tileViews[r, c].GoldenOverlay.gameObject.SetActive(false);
                        if (tileViews[r, c].MultiplierText != null) tileViews[r, c].MultiplierText.gameObject.SetActive(false);
                        if (tileViews[r, c].WinHighlight != null) tileViews[r, c].WinHighlight.gameObject.SetActive(false);
                        if (tileViews[r, c].CoinImage != null) tileViews[r, c].CoinImage.gameObject.SetActive(false);
                    }
                    UpdateTileVisual(r, c);
                }
            }
        }

        /// <summary>
        /// Fills the grid without free-spin weighting and without animation. This is only the
        /// resting board shown before the first spin.
        /// </summary>
        private void ResetBoardToInitialGrid()
        {
            for (int r = 0; r < GridRows; r++)
            {
                for (int c = 0; c < GridCols; c++)
                {
                    gridSymbols[r, c] = ScrapBanditPaytable.GenerateRandomSymbol(isAnteActive, false);
                }
            }
            ClearGoldenSquares();
        }

        // ==============================================================
        // MECHANICS ENGINE
        // ==============================================================

        private void TriggerSpin()
        {
            // Rejects the spin outside Idle. This also blocks repeat space presses and autoplay
            // calls while a round runs. Free spins are started straight from FinishRoundRoutine
            // and never pass through here, and their cost would be 0 anyway.
            if (currentState != GameState.Idle) return;

            int totalCost = GetTotalSpinCost();
            int bal = context.Balance;

            if (bal < totalCost)
            {
                PlaySound("error_buzz");
                statusHintText.text = "NOT ENOUGH SCRAP!";
                statusHintText.color = new Color(1f, 0.3f, 0.3f, 1f);
                return;
            }

            // The cost is taken before anything is shown. If the routine is later stopped by
            // Close, the stake stays spent.
            DeductBalance(totalCost);
            currentRoundWin = 0;
            cascadeCount = 0;
            roundWinDisplay.text = "$0";
            if (!isFreeSpinsActive)
            {
                ClearGoldenSquares();
            }

            PlaySound("button_click");

            // All visual work happens in the coroutine. This method returns at once, and the
            // button state changes when the routine sets Spinning.
            StartGameRoutine(RunSpinSequenceRoutine());
        }

        /// <summary>
        /// This is also the entry point for each free spin chained from FinishRoundRoutine, so it
        /// repeats the round reset and skips the golden clear while free spins are active.
        /// </summary>
        private IEnumerator RunSpinSequenceRoutine()
        {
            SetState(GameState.Spinning);
            currentRoundWin = 0;
            cascadeCount = 0;
            roundWinDisplay.text = "$0";
            if (!isFreeSpinsActive)
            {
                ClearGoldenSquares();
            }

            PlaySound("spin_loop");
            statusHintText.text = isFreeSpinsActive ? $"FREE SPIN ({freeSpinsRemaining} LEFT)" : "ROLLING SCRAP...";
            statusHintText.color = new Color(0.9f, 0.9f, 0.9f, 1f);

            BanditSymbol[,] targetSymbols = new BanditSymbol[GridRows, GridCols];
            for (int r = 0; r < GridRows; r++)
            {
                for (int c = 0; c < GridCols; c++)
                {
                    // The whole result is drawn up front. The drop animation only reveals it
                    // column by column.
                    targetSymbols[r, c] = ScrapBanditPaytable.GenerateRandomSymbol(isAnteActive, isFreeSpinsActive);
                }
            }

            // Passes total fall time per column into the drop routine. Non-turbo column c falls
            // for 0.28 + 0.12*c seconds, so column 0 lands at 0.28 s and column 4 at 0.76 s. In
            // turbo these become 0.12 and 0.17.
            float duration = isTurboActive ? 0.12f : 0.28f;
            float initialStagger = isTurboActive ? 0.05f : 0.12f;

            IEnumerator[] colRunners = new IEnumerator[GridCols];
            for (int c = 0; c < GridCols; c++)
            {
                float startDelay = duration + (c * initialStagger);
                colRunners[c] = DropSingleColumnRoutine(c, startDelay, targetSymbols);
            }

            // Steps all five column enumerators by hand once per frame, so they animate in
            // parallel within this one coroutine. The loop ends one frame after the last column
            // finishes.
            bool anyRunning = true;
            while (anyRunning)
            {
                anyRunning = false;
                for (int c = 0; c < GridCols; c++)
                {
                    if (colRunners[c] != null && colRunners[c].MoveNext())
                    {
                        anyRunning = true;
                    }
                }
                yield return null;
            }
            // Evaluation waits until every column has landed and bounced, so cluster search only
            // ever sees the final drawn grid.
            yield return EvaluateCascadeLoopRoutine();
            yield return FinishRoundRoutine();
        }

        /// <summary>
        /// The duration argument already includes the column's stagger. The symbols are written on
        /// the first step, while the column is parked above the mask, so the new symbols are never
        /// seen mid-swap.
        /// </summary>
        private IEnumerator DropSingleColumnRoutine(int col, float duration, BanditSymbol[,] targets)
        {
            RectTransform colRect = columnRects[col];
            float startY = 340f;
            
            // Only y is changed. The x set during layout is kept so the column stays in its slot.
            colRect.anchoredPosition = new Vector2(colRect.anchoredPosition.x, startY);
            
            for (int r = 0; r < GridRows; r++)
            {
                gridSymbols[r, col] = targets[r, col];
                UpdateTileVisual(r, col);
            }
            
            // Eases in with t squared: falling from 340 to 0, the column is at about 255 when t =
            // 0.5, so it speeds up toward the end. The clamp keeps t at 1 when a long frame
            // overshoots.
            float elapsed = 0f;
            
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.Clamp01(elapsed / duration);
                float curvedT = t * t; // ease in
                float currentY = Mathf.Lerp(startY, 0f, curvedT);
                colRect.anchoredPosition = new Vector2(colRect.anchoredPosition.x, currentY);
                yield return null;
            }
            
            colRect.anchoredPosition = new Vector2(colRect.anchoredPosition.x, 0f);
            PlaySound("reel_stop");
            
            // Recoil bounce
            float bounceTime = isTurboActive ? 0.06f : 0.12f;
            // Dips the column down to 12 units below rest at the midpoint of the bounce, using -12
            // * sin(progress * pi), and returns to 0. The final assignment removes any overshoot
            // from the last frame.
            float bounceTimer = 0f;
            while (bounceTimer < bounceTime)
            {
                bounceTimer += Time.deltaTime;
                float progress = bounceTimer / bounceTime;
                float yOffset = -12f * Mathf.Sin(progress * Mathf.PI);
                colRect.anchoredPosition = new Vector2(colRect.anchoredPosition.x, yOffset);
                yield return null;
            }
            colRect.anchoredPosition = new Vector2(colRect.anchoredPosition.x, 0f);
        }

        /// <summary>
        /// Loops until a pass finds no cluster. Each pass pays the clusters, upgrades their cells,
        /// animates them out and refills with gravity. The coin and scatter checks run only on the
        /// final settled grid.
        /// </summary>
        private IEnumerator EvaluateCascadeLoopRoutine()
        {
            SetState(GameState.Cascading);

            while (true)
            {
                // Payouts are computed here with the golden multipliers from before this pass.
                // Cells upgraded in this pass only boost later passes, and during free spins later
                // spins as well.
                List<ClusterWin> winningClusters = FindWinningClusters();

                if (winningClusters.Count == 0)
                {
                    break;
                }

                // Counts passes, not clusters. Two clusters found together count as one cascade
                // step.
                cascadeCount++;
                int stepWin = 0;

                foreach (ClusterWin cluster in winningClusters)
                {
                    stepWin += cluster.Payout;

                    foreach (Vector2Int pos in cluster.Positions)
                    {
                        TileView tv = tileViews[pos.x, pos.y];
                        tv.WinHighlight.gameObject.SetActive(true);

                        // Every winning cell becomes golden and gains one multiplier step, up to
                        // 10. Search marks cells as visited, so a cell belongs to at most one
                        // cluster per pass and rises at most once per pass. A cell at 1 becomes 2,
                        // and one at 10 stays 10.
                        isGoldenSquare[pos.x, pos.y] = true;
                        if (goldenSquareMultipliers[pos.x, pos.y] < 10)
                        {
                            goldenSquareMultipliers[pos.x, pos.y] = Mathf.Min(10, goldenSquareMultipliers[pos.x, pos.y] + 1);
                        }
                    }
                }

                currentRoundWin += stepWin;
                roundWinDisplay.text = $"${currentRoundWin}";
                statusHintText.text = $"CASCADE x{cascadeCount} (+${stepWin})!";
                statusHintText.color = new Color(0.2f, 0.95f, 0.55f, 1f);

                // The tier depends on this step's win compared with the base bet, not the ante
                // cost. With a bet of 10, 50 or more plays big_win, 20 to 49 plays medium_win, and
                // less plays small_win.
                if (stepWin >= currentBet * 5) PlaySound("big_win");
                else if (stepWin >= currentBet * 2) PlaySound("medium_win");
                else PlaySound("small_win");

                ShowFloatingWin($"+${stepWin}");

                // Pops the winners to 1.15 scale at the midpoint using 1 + 0.15 * sin, then
                // shrinks them linearly to zero. Turbo halves both phases.
                float popTime = isTurboActive ? 0.08f : 0.16f;
                float popTimer = 0f;
                while (popTimer < popTime)
                {
                    popTimer += Time.deltaTime;
                    float scaleMod = 1f + 0.15f * Mathf.Sin((popTimer / popTime) * Mathf.PI);
                    foreach (ClusterWin c in winningClusters)
                    {
                        foreach (Vector2Int pos in c.Positions)
                        {
                            tileViews[pos.x, pos.y].Rect.localScale = new Vector3(scaleMod, scaleMod, 1f);
                        }
                    }
                    yield return null;
                }

                float shrinkTime = isTurboActive ? 0.06f : 0.12f;
                float shrinkTimer = 0f;
                while (shrinkTimer < shrinkTime)
                {
                    shrinkTimer += Time.deltaTime;
                    float scaleVal = 1f - Mathf.Clamp01(shrinkTimer / shrinkTime);
                    foreach (ClusterWin c in winningClusters)
                    {
                        foreach (Vector2Int pos in c.Positions)
                        {
                            tileViews[pos.x, pos.y].Rect.localScale = new Vector3(scaleVal, scaleVal, 1f);
                        }
                    }
                    yield return null;
                }

                // Scale is restored and the win frame hidden before the symbol is hidden. This
                // prevents shrunk tiles or frames from carrying into the refill.
                foreach (ClusterWin c in winningClusters)
                {
                    foreach (Vector2Int pos in c.Positions)
                    {
                        TileView tv = tileViews[pos.x, pos.y];
                        tv.WinHighlight.gameObject.SetActive(false);
                        tv.Rect.localScale = Vector3.one;
                        tv.SymbolImage.gameObject.SetActive(false);
                    }
                }

                // Gravity is applied per column. Surviving symbols are gathered from the bottom
                // row upward and written back from the bottom, so they keep their order and drop
                // down. The empty rows at the top get fresh symbols. Example: if row 4 clears, row
                // 3 moves to 4, row 0 moves to 1, and row 0 is new.
                for (int c = 0; c < GridCols; c++)
                {
                    List<BanditSymbol> remaining = new List<BanditSymbol>();
                    for (int r = GridRows - 1; r >= 0; r--)
                    {
                        bool isCleared = false;
                        foreach (ClusterWin cluster in winningClusters)
                        {
                            if (cluster.Positions.Contains(new Vector2Int(r, c)))
                            {
                                isCleared = true;
                                break;
                            }
                        }
                        if (!isCleared) remaining.Add(gridSymbols[r, c]);
                    }

                    int shift = 0;
                    for (int r = GridRows - 1; r >= 0; r--)
                    {
                        // UpdateTileVisual runs for every row of the column, which also re-shows
                        // the symbol images hidden above.
                        if (shift < remaining.Count) gridSymbols[r, c] = remaining[shift++];
                        else gridSymbols[r, c] = ScrapBanditPaytable.GenerateRandomSymbol(isAnteActive, isFreeSpinsActive);
                        UpdateTileVisual(r, c);
                    }
                }

                PlaySound("reel_stop");
                // Gives the refill a moment on screen before the next search, so consecutive
                // cascades are seen as separate steps.
                yield return new WaitForSeconds(isTurboActive ? 0.14f : 0.28f);
            }

            // The activator runs before the scatter check. Coin winnings therefore count toward
            // currentRoundWin before any bonus is triggered.
            yield return CheckCreditActivatorRoutine();
            yield return CheckScattersRoutine();
        }

        /// <summary>
        /// A single CompanyCredit anywhere on the settled grid activates the phase. Without one the
        /// routine ends at once and golden squares pay no coins.
        /// </summary>
        private IEnumerator CheckCreditActivatorRoutine()
        {
            bool hasActivator = false;
            for (int r = 0; r < GridRows; r++)
            {
                for (int c = 0; c < GridCols; c++)
                {
                    if (gridSymbols[r, c] == BanditSymbol.CompanyCredit)
                    {
                        hasActivator = true;
                        break;
                    }
                }
                if (hasActivator) break;
            }

            // The inner break only leaves the column loop, so the outer check is needed to stop
            // scanning rows once one is found.
            if (!hasActivator) yield break;

            SetState(GameState.ActivatingCoins);
            PlaySound("activator_whoosh");
            statusHintText.text = "COMPANY CREDIT ACTIVATED!";
            statusHintText.color = new Color(0.3f, 0.9f, 1f, 1f);
            yield return new WaitForSeconds(0.4f);

            // Cash coins add multiplier * bet to the total. Multiplier coins combine into one
            // board multiplier, applied once at the end. Collector coins are shown here but add
            // nothing to either value.
            int creditCoinWin = 0;
            int boardMultiplier = 1;

            for (int r = 0; r < GridRows; r++)
            {
                for (int c = 0; c < GridCols; c++)
                {
                    if (isGoldenSquare[r, c])
                    {
                        TileView tv = tileViews[r, c];
                        tv.CoinImage.gameObject.SetActive(true);

                        // Each golden cell rolls its own coin, one after another in row-major
                        // order, with a short pause for each.
                        CoinType roll = ScrapBanditPaytable.RollCoinType();
                        int mult = ScrapBanditPaytable.GetCoinMultiplier(roll);

                        switch (roll)
                        {
                            case CoinType.Bronze:
                                tv.CoinImage.sprite = SlotAssets.GetSprite("scrap_bandit", "coin_bronze");
                                int bValue = mult * currentBet;
                                tv.CoinText.text = $"${bValue}";
                                creditCoinWin += bValue;
                                break;
                            case CoinType.Silver:
                                tv.CoinImage.sprite = SlotAssets.GetSprite("scrap_bandit", "coin_silver");
                                int sValue = mult * currentBet;
                                tv.CoinText.text = $"${sValue}";
                                creditCoinWin += sValue;
                                break;
                            case CoinType.Gold:
                                tv.CoinImage.sprite = SlotAssets.GetSprite("scrap_bandit", "coin_gold");
                                int gValue = mult * currentBet;
                                tv.CoinText.text = $"${gValue}";
                                creditCoinWin += gValue;
                                break;
                            case CoinType.Multiplier:
                                tv.CoinImage.sprite = SlotAssets.GetSprite("scrap_bandit", "ship_horn_mult");
                                tv.CoinText.text = $"{mult}X";
                                // The board multiplier is capped after each product. With coins of
                                // 3X and 5X the result is min(10, 15) = 10, not 15.
                                boardMultiplier = Mathf.Min(10, boardMultiplier * mult);
                                break;
                            case CoinType.Collector:
                                tv.CoinImage.sprite = SlotAssets.GetSprite("scrap_bandit", "vacuum_collector");
                                tv.CoinText.text = "VACUUM";
                                break;
                        }

                        PlaySound("coin_collect");
                        yield return new WaitForSeconds(isTurboActive ? 0.05f : 0.12f);
                    }
                }
            }

            // Example with a bet of 10: cash coins of 2 and 5 give 20 + 50 = 70, and a 3X board
            // multiplier makes 210. If no cash coin lands, the total stays 0 whatever the
            // multiplier, and nothing is paid.
            creditCoinWin *= boardMultiplier;
            if (creditCoinWin > 0)
            {
                currentRoundWin += creditCoinWin;
                roundWinDisplay.text = $"${currentRoundWin}";
                ShowFloatingWin($"+${creditCoinWin} COIN PAYOUT!");
                PlaySound("cashout_chime");
                yield return new WaitForSeconds(0.8f);
            }

            // Hides coins on all cells, not only golden ones, so no coin image carries into the
            // next cascade or spin.
            for (int r = 0; r < GridRows; r++)
            {
                for (int c = 0; c < GridCols; c++)
                {
                    tileViews[r, c].CoinImage.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Counts scatters on the settled grid after cascades and coins. Three or more award 10 + 2
        /// per extra scatter: 3 give 10 spins, 4 give 12 and 5 give 14.
        /// </summary>
        private IEnumerator CheckScattersRoutine()
        {
            int scatterCount = 0;
            for (int r = 0; r < GridRows; r++)
            {
                for (int c = 0; c < GridCols; c++)
                {
                    if (gridSymbols[r, c] == BanditSymbol.ScatterCrate) scatterCount++;
                }
            }

            if (scatterCount >= 3)
            {
                SetState(GameState.BonusTrigger);
                PlaySound("scatter_land");
                yield return new WaitForSeconds(0.4f);
                PlaySound("bonus_intro");

                int awardedSpins = 10 + (scatterCount - 3) * 2;

                // A first trigger starts a fresh bonus and sets bonusJustTriggered. A trigger
                // during free spins only adds spins and keeps the current golden squares.
                if (!isFreeSpinsActive)
                {
                    isFreeSpinsActive = true;
                    bonusJustTriggered = true;
                    freeSpinsRemaining = awardedSpins;
                    totalFreeSpinsAwarded = awardedSpins;
                    totalBonusWin = 0;

                    freeSpinsBadgeGO.SetActive(true);
                    freeSpinsBadgeText.text = $"SCRAP HEIST: {freeSpinsRemaining} SPINS";

                    yield return ShowCelebrationBannerRoutine("SCRAP HEIST!", $"{awardedSpins} FREE SPINS AWARDED\nGOLDEN SQUARES ARE PERSISTENT!");
                    PlaySound("free_spin_start");
                    // The grid is cleared after the banner, so the bonus starts with no golden
                    // cells. Cells earned on the triggering spin are dropped even though they were
                    // shown during the banner.
                    ClearGoldenSquares();
                }
                else
                {
                    freeSpinsRemaining += awardedSpins;
                    freeSpinsBadgeText.text = $"SCRAP HEIST: {freeSpinsRemaining} SPINS";
                    yield return ShowCelebrationBannerRoutine("RETRIGGER!", $"+{awardedSpins} MORE FREE SPINS!");
                }
            }
        }

        /// <summary>
        /// Pays this spin's win first, then decides between chaining a free spin, ending the bonus
        /// or returning to Idle. The chaining branches start a new routine on the same host and
        /// exit, so the chain never nests deeper.
        /// </summary>
        private IEnumerator FinishRoundRoutine()
        {
            SetState(GameState.RoundEnding);

            if (currentRoundWin > 0)
            {
                // Every spin, free or paid, is credited here on its own, so the balance grows
                // during the bonus rather than at its end.
                CreditBalance(currentRoundWin);
                TerminalUIManager.PlayChime();

                // Banners compare the win with the base bet. With a bet of 10, 500 or more shows
                // JACKPOT, 200 to 499 shows MEGA WIN, and smaller wins show no banner.
                if (currentRoundWin >= currentBet * 50)
                {
                    yield return ShowCelebrationBannerRoutine("JACKPOT!", $"${currentRoundWin} WON!");
                }
                else if (currentRoundWin >= currentBet * 20)
                {
                    yield return ShowCelebrationBannerRoutine("MEGA WIN!", $"${currentRoundWin} WON!");
                }
            }

            if (isFreeSpinsActive)
            {
                // The triggering spin neither spends a free spin nor adds its win to the bonus
                // total. The first free spin starts after 0.8 seconds without the state returning
                // to Idle.
                if (bonusJustTriggered)
                {
                    bonusJustTriggered = false;
                    freeSpinsBadgeText.text = $"SCRAP HEIST: {freeSpinsRemaining} SPINS";
                    yield return new WaitForSeconds(0.8f);
                    StartGameRoutine(RunSpinSequenceRoutine());
                    yield break;
                }

                // The spin's win is added and one spin spent, so a bonus of 10 runs exactly 10
                // chained spins unless a retrigger adds more.
                totalBonusWin += currentRoundWin;
                freeSpinsRemaining--;

                if (freeSpinsRemaining > 0)
                {
                    freeSpinsBadgeText.text = $"SCRAP HEIST: {freeSpinsRemaining} SPINS (WIN: ${totalBonusWin})";
                    yield return new WaitForSeconds(0.6f);
                    StartGameRoutine(RunSpinSequenceRoutine());
                    yield break;
                }
                else
                {
                    // After the last spin the bonus flag is cleared before the banner, then golden
                    // squares are cleared. The next paid spin starts from a clean grid.
                    isFreeSpinsActive = false;
                    freeSpinsBadgeGO.SetActive(false);
                    yield return ShowCelebrationBannerRoutine("HEIST COMPLETE!", $"TOTAL BONUS PAYOUT: ${totalBonusWin}");
                    ClearGoldenSquares();
                }
            }
            else
            {
                // In the base game golden squares only last one spin. They are cleared here as
                // well as at the next spin's start.
                ClearGoldenSquares();
            }

            SetState(GameState.Idle);
            RefreshUI();

            // Autoplay only continues from Idle. The flag and state are checked again after the
            // delay, so turning autoplay off or starting a spin meanwhile stops this repeat.
            // TriggerSpin still rejects the spin if the balance is too low.
            if (isAutoplayActive)
            {
                yield return new WaitForSeconds(0.6f);
                if (isAutoplayActive && currentState == GameState.Idle)
                {
                    TriggerSpin();
                }
            }
        }

        /// <summary>
        /// Flood-fills same-symbol groups through up, down, left and right neighbours, never
        /// diagonals. Only groups of five or more pay. Each payout is the paytable multiplier times
        /// the highest golden multiplier inside the group times the bet.
        /// </summary>
        private List<ClusterWin> FindWinningClusters()
        {
            List<ClusterWin> wins = new List<ClusterWin>();
            bool[,] visited = new bool[GridRows, GridCols];

            for (int r = 0; r < GridRows; r++)
            {
                for (int c = 0; c < GridCols; c++)
                {
                    if (visited[r, c]) continue;

                    BanditSymbol sym = gridSymbols[r, c];
                    // Non-regular symbols never start a group. Neighbours must equal the starting
                    // symbol, so they never join one either.
                    if (!ScrapBanditPaytable.IsRegularSymbol(sym)) continue;

                    List<Vector2Int> cluster = new List<Vector2Int>();
                    Queue<Vector2Int> queue = new Queue<Vector2Int>();
                    queue.Enqueue(new Vector2Int(r, c));
                    // A cell is marked visited when it is queued, not when it is dequeued. This
                    // keeps a cell from being queued twice and means each cell lands in exactly
                    // one group.
                    visited[r, c] = true;

                    while (queue.Count > 0)
                    {
                        Vector2Int curr = queue.Dequeue();
                        cluster.Add(curr);

                        Vector2Int[] neighbors = new Vector2Int[]
                        {
                            new Vector2Int(curr.x + 1, curr.y),
                            new Vector2Int(curr.x - 1, curr.y),
                            new Vector2Int(curr.x, curr.y + 1),
                            new Vector2Int(curr.x, curr.y - 1)
                        };

                        foreach (Vector2Int n in neighbors)
                        {
                            if (n.x >= 0 && n.x < GridRows && n.y >= 0 && n.y < GridCols && !visited[n.x, n.y])
                            {
                                if (gridSymbols[n.x, n.y] == sym)
                                {
                                    visited[n.x, n.y] = true;
                                    queue.Enqueue(n);
                                }
                            }
                        }
                    }

                    // Groups under five are skipped, but their cells stay visited, so they are not
                    // searched again from another start cell in this pass.
                    if (cluster.Count >= 5)
                    {
                        float baseMult = ScrapBanditPaytable.GetClusterPayoutMultiplier(sym, cluster.Count);
                        int baseGoldenMult = 1;
                        foreach (Vector2Int pos in cluster)
                        {
                            if (isGoldenSquare[pos.x, pos.y])
                            {
                                // Only the single largest golden multiplier in the group counts,
                                // and multipliers are not stacked. A group covering cells at 2X
                                // and 4X pays 4X.
                                baseGoldenMult = Mathf.Max(baseGoldenMult, goldenSquareMultipliers[pos.x, pos.y]);
                            }
                        }

                        float totalMult = baseMult * baseGoldenMult;
                        // Example with a bet of 10: a paytable multiplier of 0.5 and a golden 3X
                        // give 1.5 * 10 = 15. Fractional results are rounded to the nearest whole
                        // credit.
                        int payout = Mathf.RoundToInt(totalMult * currentBet);

                        wins.Add(new ClusterWin
                        {
                            Symbol = sym,
                            Count = cluster.Count,
                            BaseMultiplier = baseMult,
                            TotalMultiplier = totalMult,
                            Payout = payout,
                            Positions = cluster
                        });
                    }
                }
            }

            return wins;
        }

        /// <summary>
        /// Redraws one cell from the model arrays and always re-shows the symbol image. It returns
        /// quietly for cells whose view is not built yet.
        /// </summary>
        private void UpdateTileVisual(int r, int c)
        {
            TileView tv = tileViews[r, c];
            if (tv == null) return;

            BanditSymbol sym = gridSymbols[r, c];
            string assetId = ScrapBanditPaytable.GetAssetId(sym);
            tv.SymbolImage.sprite = SlotAssets.GetSprite("scrap_bandit", assetId);
            tv.SymbolImage.gameObject.SetActive(true);

            if (isGoldenSquare[r, c])
            {
                tv.GoldenOverlay.gameObject.SetActive(true);
                int mult = goldenSquareMultipliers[r, c];
                // A golden cell at 1X shows the overlay without a tag. The tag appears from 2X
                // upward.
                if (mult > 1)
                {
                    tv.MultiplierText.gameObject.SetActive(true);
                    tv.MultiplierText.text = $"{mult}X";
                }
                else
                {
                    tv.MultiplierText.gameObject.SetActive(false);
                }
            }
            else
            {
                tv.GoldenOverlay.gameObject.SetActive(false);
                tv.MultiplierText.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Guards itself because the A key reaches it without the button. Ante cannot change
        /// mid-round or mid-bonus, so a bonus keeps the ante setting it started with.
        /// </summary>
        private void ToggleAnteBet()
        {
            if (currentState != GameState.Idle || isFreeSpinsActive) return;
            isAnteActive = !isAnteActive;
            anteToggleImg.sprite = SlotAssets.GetSprite("shared", isAnteActive ? "ante_toggle_on" : "ante_toggle_off");
            PlaySound("button_click");
            RefreshUI();
        }

        /// <summary>
        /// Costs 100 times the base bet, without the ante surcharge. With a bet of 10 the buy costs
        /// 1000. The check uses the context balance, and the charge goes through DeductBalance.
        /// </summary>
        private void TriggerBonusBuy()
        {
            if (currentState != GameState.Idle || isFreeSpinsActive) return;
            int buyCost = currentBet * 100;
            int bal = context.Balance;

            if (bal < buyCost)
            {
                PlaySound("error_buzz");
                statusHintText.text = "NEED MORE SCRAP FOR BONUS BUY!";
                statusHintText.color = new Color(1f, 0.3f, 0.3f, 1f);
                return;
            }

            PlaySound("buy_confirm");
            DeductBalance(buyCost);
            StartGameRoutine(RunBonusBuySpinRoutine());
        }

        /// <summary>
        /// Reveals a fixed-seed board column by column every 0.15 seconds without the drop
        /// animation or turbo timing. It then shares the cascade and finishing stages with normal
        /// spins.
        /// </summary>
        private IEnumerator RunBonusBuySpinRoutine()
        {
            SetState(GameState.Spinning);
            currentRoundWin = 0;
            cascadeCount = 0;
            roundWinDisplay.text = "$0";
            ClearGoldenSquares();

            PlaySound("spin_loop");
            statusHintText.text = "DELIVERING BONUS SHIPMENT...";

            yield return new WaitForSeconds(0.4f);

            for (int r = 0; r < GridRows; r++)
            {
                for (int c = 0; c < GridCols; c++)
                {
                    // The board is drawn with base-game weighting because free spins are not yet
                    // active, and ante still applies.
                    gridSymbols[r, c] = ScrapBanditPaytable.GenerateRandomSymbol(isAnteActive, false);
                }
            }
            // Three scatters are placed in three different rows and columns. The scatter check
            // runs only after cascades settle, so the bonus depends on at least three still being
            // on the grid then.
            gridSymbols[1, 1] = BanditSymbol.ScatterCrate;
            gridSymbols[2, 3] = BanditSymbol.ScatterCrate;
            gridSymbols[3, 2] = BanditSymbol.ScatterCrate;

            for (int c = 0; c < GridCols; c++)
            {
                for (int r = 0; r < GridRows; r++) UpdateTileVisual(r, c);
                PlaySound("reel_stop");
                yield return new WaitForSeconds(0.15f);
            }

            yield return EvaluateCascadeLoopRoutine();
            yield return FinishRoundRoutine();
        }

        /// <summary>
        /// Turbo can change mid-round. Each timing value is read when its phase begins, so the
        /// change applies from the next phase.
        /// </summary>
        private void ToggleTurbo()
        {
            isTurboActive = !isTurboActive;
            turboIconImg.color = isTurboActive ? Color.white : new Color(0.5f, 0.5f, 0.5f, 0.8f);
            PlaySound("button_click");
        }

        /// <summary>
        /// Turning autoplay on while Idle starts a spin at once. Later spins come from
        /// FinishRoundRoutine.
        /// </summary>
        private void ToggleAutoplay()
        {
            isAutoplayActive = !isAutoplayActive;
            autoplayIconImg.color = isAutoplayActive ? Color.white : new Color(0.5f, 0.5f, 0.5f, 0.8f);
            PlaySound("button_click");

            if (isAutoplayActive && currentState == GameState.Idle)
            {
                TriggerSpin();
            }
        }

        /// <summary>
        /// The Idle check also sits in SetBet. Here it only saves the addition.
        /// </summary>
        private void ChangeBetStep(int delta)
        {
            if (currentState != GameState.Idle) return;
            SetBet(currentBet + delta);
        }

        /// <summary>
        /// The upper bound is min(100, max(5, balance)). With a balance of 60, doubling 40 gives
        /// 60. With a balance of 3, the bound is 5 and any request gives 5.
        /// </summary>
        private void SetBet(int newBet)
        {
            if (currentState != GameState.Idle) return;
            int bal = Mathf.Max(5, context.Balance);
            currentBet = Mathf.Clamp(newBet, 5, Mathf.Min(100, bal));
            PlaySound("button_click");
            RefreshUI();
        }

        /// <summary>
        /// The ante cost rounds up: a bet of 10 costs ceil(12.5) = 13, and 5 costs ceil(6.25) = 7.
        /// Free spins cost 0, so RefreshUI shows $0 during a bonus.
        /// </summary>
        private int GetTotalSpinCost()
        {
            if (isFreeSpinsActive) return 0;
            return isAnteActive ? Mathf.CeilToInt(currentBet * 1.25f) : currentBet;
        }

        /// <summary>
        /// Every state change refreshes interactability, so buttons disable at the start of a spin
        /// and enable at its end without separate calls.
        /// </summary>
        private void SetState(GameState newState)
        {
            currentState = newState;
            RefreshUI();
        }

        /// <summary>
        /// Each element is null-checked so the method is harmless before the layout exists. The bet
        /// label shows the full spin cost including ante, not the base bet.
        /// </summary>
        private void RefreshUI()
        {
            bool isIdle = (currentState == GameState.Idle);

            if (betDisplay != null)
            {
                int cost = GetTotalSpinCost();
                betDisplay.text = isAnteActive ? $"${cost} (ANTE)" : $"${cost}";
                betDisplay.fontSize = isAnteActive ? 15f : 19f;
                betDisplay.alignment = TextAlignmentOptions.Center | TextAlignmentOptions.Midline;
            }

            if (bonusBuyCostText != null) bonusBuyCostText.text = $"Cost: ${currentBet * 100} (100x Bet)";

            // The sprite follows the state here. The hover triggers only change it in Idle, so the
            // disabled sprite holds through a spin.
            if (spinButtonImg != null) spinButtonImg.sprite = SlotAssets.GetSprite("shared", isIdle ? "spin_button_normal" : "spin_button_disabled");
            if (spinButton != null) spinButton.interactable = isIdle;
            if (anteButton != null) anteButton.interactable = (isIdle && !isFreeSpinsActive);
            if (bonusBuyButton != null) bonusBuyButton.interactable = (isIdle && !isFreeSpinsActive);
            // Switching is blocked during a bonus as well as mid-spin. Leaving would drop the
            // chained free-spin coroutines when the root is closed.
            if (switchSlotButton != null) switchSlotButton.interactable = (isIdle && !isFreeSpinsActive);
            if (decBtn != null) decBtn.interactable = isIdle;
            if (incBtn != null) incBtn.interactable = isIdle;
            if (halfBtn != null) halfBtn.interactable = isIdle;
            if (doubleBtn != null) doubleBtn.interactable = isIdle;
            if (minBtn != null) minBtn.interactable = isIdle;
            if (maxBtn != null) maxBtn.interactable = isIdle;

            if (chipButtons != null)
            {
                foreach (Button b in chipButtons)
                {
                    if (b != null) b.interactable = isIdle;
                }
            }
        }

        /// <summary>
        /// Blocks the calling routine for two seconds, which is why bonus and big-win announcements
        /// pause the spin chain.
        /// </summary>
        private IEnumerator ShowCelebrationBannerRoutine(string title, string subtitle)
        {
            celebrationTitle.text = title;
            celebrationSubtitle.text = subtitle;
            celebrationBannerGO.SetActive(true);
            yield return new WaitForSeconds(2.0f);
            celebrationBannerGO.SetActive(false);
        }

        /// <summary>
        /// Restarting resets the position and timer, so a new win replaces a label that is still
        /// rising instead of stacking another one.
        /// </summary>
        private void ShowFloatingWin(string text)
        {
            if (floatingWinText == null) return;
            floatingWinText.text = text;
            floatingWinRect.anchoredPosition = Vector2.zero;
            floatingWinText.gameObject.SetActive(true);
            floatingWinTimer = 1.2f;
        }

        /// <summary>
        /// Reads the Input System keyboard directly each Tick and does nothing when no keyboard is
        /// present. Ante and switching rely on guards inside their own methods.
        /// </summary>
        private void HandleKeyboardInput()
        {
            if (Keyboard.current == null) return;

            // Escape returns to the menu only while Idle. In every state it ends input handling
            // for this frame, so no other key acts alongside it.
            if (Keyboard.current.escapeKey.wasPressedThisFrame)
            {
                if (currentState == GameState.Idle)
                {
                    context?.OnBackToMenu?.Invoke();
                }
                return;
            }

            if (Keyboard.current.spaceKey.wasPressedThisFrame)
            {
                if (currentState == GameState.Idle) TriggerSpin();
            }
            // Turbo toggles in any state, unlike the other keys.
            if (Keyboard.current.tKey.wasPressedThisFrame) ToggleTurbo();
            if (Keyboard.current.aKey.wasPressedThisFrame) ToggleAnteBet();
            if (Keyboard.current.tabKey.wasPressedThisFrame) SwitchToBassCompany();
        }

        /// <summary>
        /// When the terminal manager is open, the switch goes through it. Otherwise this game
        /// closes itself and opens the registry's game directly with the same context.
        /// </summary>
        private void SwitchToBassCompany()
        {
            if (currentState != GameState.Idle) return;
            PlaySound("button_click");

            if (TerminalUIManager.Instance != null && TerminalUIManager.Instance.IsOpen)
            {
                TerminalUIManager.Instance.SwitchGame("bass_company");
            }
            else
            {
                Close();
                IArcadeGame bass = GameRegistry.Get("bass_company");
                if (bass != null) bass.Open(context);
            }
        }

        /// <summary>
        /// Charges by lowering the held scrap item's value, floored at 0. Nothing is charged when
        /// there is no held item.
        /// </summary>
        private void DeductBalance(int amount)
        {
            if (context?.HeldScrap != null)
            {
                int after = Mathf.Max(0, context.HeldScrap.scrapValue - amount);
                context.HeldScrap.SetScrapValue(after);
            }
        }

        /// <summary>
        /// Pays by raising the held scrap item's value. With no held item the win is shown but not
        /// paid.
        /// </summary>
        private void CreditBalance(int amount)
        {
            if (context?.HeldScrap != null)
            {
                int after = context.HeldScrap.scrapValue + amount;
                context.HeldScrap.SetScrapValue(after);
            }
        }

        /// <summary>
        /// Sound lookups and playback errors are swallowed, so a missing or failing clip never
        /// interrupts a spin routine. PlayOneShot lets clips overlap on the one source.
        /// </summary>
        private void PlaySound(string soundId)
        {
            try
            {
                AudioClip clip = SlotAssets.GetSound(soundId);
                if (clip != null && audioSource != null) audioSource.PlayOneShot(clip);
            }
            catch {}
        }

        /// <summary>
        /// Reuses a MonoBehaviour already on the root, or attaches an empty one on first use, to
        /// host the coroutines. Nothing runs if the root was destroyed.
        /// </summary>
        private void StartGameRoutine(IEnumerator routine)
        {
            if (rootGO != null)
            {
                MonoBehaviour mb = rootGO.GetComponent<MonoBehaviour>();
                if (mb == null)
                {
                    mb = rootGO.AddComponent<EmptyMonoBehaviour>();
                }
                activeGameCoroutine = mb.StartCoroutine(routine);
            }
        }

        /// <summary>
        /// Exists only so a plain class can start coroutines. It has no behaviour of its own.
        /// </summary>
        private class EmptyMonoBehaviour : MonoBehaviour { }

        // --- UI UTILS ---

        private RectTransform CreateCard(RectTransform parent, string name, Vector2 pos, Vector2 size)
        {
            // Cards anchor and pivot on the parent's top centre, so the positions passed in are
            // offsets down from the top of the panel.
            GameObject go = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Outline));
            go.transform.SetParent(parent, false);
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0.5f, 1f);
            rt.anchorMax = new Vector2(0.5f, 1f);
            rt.pivot = new Vector2(0.5f, 1f);
            rt.anchoredPosition = pos;
            rt.sizeDelta = size;

            Image img = go.GetComponent<Image>();
            img.sprite = ArcadeUISprites.GetCardBgSprite();
            img.type = Image.Type.Sliced;
            img.color = new Color(0.10f, 0.12f, 0.16f, 0.90f);

            Outline outline = go.GetComponent<Outline>();
            outline.effectColor = new Color(0.35f, 0.40f, 0.50f, 0.6f);
            outline.effectDistance = new Vector2(1f, -1f);

            return rt;
        }

        private RectTransform CreatePill(RectTransform parent, string name, Vector2 anchor, Vector2 pos, Vector2 size)
        {
            GameObject go = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Outline));
            go.transform.SetParent(parent, false);
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.anchorMin = anchor;
            rt.anchorMax = anchor;
            rt.pivot = anchor;
            rt.anchoredPosition = pos;
            rt.sizeDelta = size;

            Image img = go.GetComponent<Image>();
            img.sprite = ArcadeUISprites.GetCardBgSprite();
            img.type = Image.Type.Sliced;
            img.color = new Color(0.04f, 0.05f, 0.08f, 0.95f);

            Outline outline = go.GetComponent<Outline>();
            outline.effectColor = new Color(0.7f, 0.45f, 0.2f, 0.8f);
            outline.effectDistance = new Vector2(1.5f, -1.5f);

            return rt;
        }

        /// <summary>
        /// Pill, label and button helpers use the same point for anchor and pivot, so a position is
        /// measured from that edge of the parent.
        /// </summary>
        private TextMeshProUGUI CreateLabel(RectTransform parent, string text, float size, Color color, Vector2 anchor, Vector2 pos, Vector2 sizeDelta, FontStyles style = FontStyles.Normal, TextAlignmentOptions align = TextAlignmentOptions.Center)
        {
            GameObject go = new GameObject("Label", typeof(RectTransform), typeof(TextMeshProUGUI));
            go.transform.SetParent(parent, false);
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.anchorMin = anchor;
            rt.anchorMax = anchor;
            rt.pivot = anchor;
            rt.anchoredPosition = pos;
            rt.sizeDelta = sizeDelta;

            TextMeshProUGUI tmp = go.GetComponent<TextMeshProUGUI>();
            TMP_FontAsset customFont = TerminalUIManager.GetGameTMPFont();
            if (customFont != null) tmp.font = customFont;

            tmp.text = text;
            tmp.fontSize = size;
            tmp.color = color;
            tmp.fontStyle = style;
            tmp.alignment = align;
            // Wrapping is off, so long text overflows its box instead of breaking onto a second
            // line.
            tmp.enableWordWrapping = false;

            return tmp;
        }

        /// <summary>
        /// A label is added only for non-empty text. The turbo and autoplay buttons pass "" and get
        /// an icon child instead.
        /// </summary>
        private Button CreateButton(RectTransform parent, string name, string text, Vector2 anchor, Vector2 pos, Vector2 size, Action onClick, float fontSize = 14f)
        {
            GameObject go = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Button), typeof(Outline));
            go.transform.SetParent(parent, false);
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.anchorMin = anchor;
            rt.anchorMax = anchor;
            rt.pivot = anchor;
            rt.anchoredPosition = pos;
            rt.sizeDelta = size;

            Image img = go.GetComponent<Image>();
            img.sprite = ArcadeUISprites.GetCardBgSprite();
            img.type = Image.Type.Sliced;
            img.color = new Color(0.16f, 0.20f, 0.28f, 1f);

            Outline outline = go.GetComponent<Outline>();
            outline.effectColor = new Color(0.5f, 0.6f, 0.7f, 0.8f);
            outline.effectDistance = new Vector2(1.0f, -1.0f);

            Button b = go.GetComponent<Button>();
            // The handler is wrapped with a null-conditional call, so a button created with a null
            // action is clickable but does nothing.
            b.onClick.AddListener(() => onClick?.Invoke());

            if (!string.IsNullOrEmpty(text))
            {
                TextMeshProUGUI tmp = CreateLabel(rt, text, fontSize, Color.white, new Vector2(0.5f, 0.5f), Vector2.zero, size, FontStyles.Bold, TextAlignmentOptions.Center | TextAlignmentOptions.Midline);
            }

            return b;
        }

        /// <summary>
        /// Adds one pointer callback as a new entry on the trigger. Repeated calls for the same
        /// event type add separate entries rather than replacing one.
        /// </summary>
        private void AddTrigger(EventTrigger trigger, EventTriggerType type, Action<BaseEventData> action)
        {
            EventTrigger.Entry entry = new EventTrigger.Entry { eventID = type };
            entry.callback.AddListener(new UnityEngine.Events.UnityAction<BaseEventData>(action));
            trigger.triggers.Add(entry);
        }
    }
}
