/*
 * Runs a 5x3 slot machine inside a terminal content panel. Open builds the whole uGUI tree in
 * code, fills the board and wires buttons and hover triggers to handlers that do nothing unless
 * the state is Idle. A paid spin charges the bet to the context's held scrap and pre-rolls the
 * final grid. It then animates five reel columns as iterators stepped together in one coroutine,
 * scores ten paylines, runs the fisherman cash collect only during free spins, counts scatters and
 * settles the round, which may chain the next free spin or start an autoplay spin. All coroutines
 * run on a MonoBehaviour added to the root object, so Close stops them and destroys that root, and
 * Tick must be called every frame for keyboard input and the floating collect text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace LethalCasinoExtended.Games.Slots.BassCompany
{
    /// <summary>
    /// Bass Company Slots: fishing-themed 5x3 cash-collect slot game.
    /// </summary>
    public class BassCompanyGame : IArcadeGame
    {
        public string Id => "bass_company";
        public string DisplayName => "BASS COMPANY";
        public string Description => "5x3 Fisherman cash-collect slot with expanding multipliers.";
        /// <summary>
        /// Falls back to the generic slots icon when the lookup for the bass_company logo sprite
        /// returns null.
        /// </summary>
        public Sprite Icon => SlotAssets.GetSprite("bass_company", "logo") ?? ArcadeUISprites.GetGameIconSprite("slots");
        public bool IsImplemented => true;

        /// <summary>
        /// Set by Open and used for the balance check, for the held scrap that is debited and
        /// credited, and for the back-to-menu callback; Close does not clear it.
        /// </summary>
        private TerminalContext context;
        /// <summary>
        /// Root of every UI object this game creates and host of the coroutine runner component, so
        /// destroying it in Close tears down the whole screen.
        /// </summary>
        private GameObject rootGO;
        private UITheme theme;
        private AudioSource audioSource;

        /// <summary>
        /// Base stake in scrap, kept within MinBet..MaxBet and also capped by a lower balance (see
        /// SetBet). Fish values, line pay, bonus buy price and win thresholds all scale from it.
        /// </summary>
        private int currentBet = 10;
        private const int MinBet = 5;
        private const int MaxBet = 100;

        /// <summary>
        /// Every state except Idle locks the controls the same way in RefreshUI; the extra states
        /// only mark which phase of the round is running.
        /// </summary>
        public enum GameState
        {
            Idle,
            Spinning,
            CollectingFish,
            BonusTrigger,
            RoundEnding
        }

        private GameState currentState = GameState.Idle;

        // Game states
        private bool isAnteActive = false;
        /// <summary>
        /// Read wherever a timing value is computed, so a toggle mid-round changes waits not yet
        /// reached, while reel durations and scroll speed stay fixed once a spin or reel routine
        /// has computed them.
        /// </summary>
        private bool isTurboActive = false;
        /// <summary>
        /// When set, FinishRoundRoutine starts another paid spin after 0.6 s of Idle. A spin
        /// refused for lack of balance ends the chain, because nothing schedules another attempt.
        /// </summary>
        private bool isAutoplayActive = false;

        // Free Spins State
        private bool isFreeSpinsActive = false;
        /// <summary>
        /// Decremented once per finished free spin, except in the round that triggered the bonus;
        /// retriggers and level-ups add to it.
        /// </summary>
        private int freeSpinsRemaining = 0;
        /// <summary>
        /// Sum of line wins and cash-collect gains for the round in progress; FinishRoundRoutine
        /// credits it to the held scrap.
        /// </summary>
        private int currentRoundWin = 0;
        /// <summary>
        /// Adds up each free spin's round win for the closing banner. The round that triggered the
        /// bonus is credited but not included here.
        /// </summary>
        private int totalBonusWin = 0;
        /// <summary>
        /// Marks the round that started free spins, so FinishRoundRoutine launches the first free
        /// spin without using up a spin.
        /// </summary>
        private bool bonusJustTriggered = false;

        // Progression Level state
        private int currentBonusLevel = 1;
        /// <summary>
        /// Indexed by currentBonusLevel - 1, so levels 1 to 4 multiply fish values during cash
        /// collect by 1, 2, 3 and 10.
        /// </summary>
        private readonly int[] levelMultipliers = { 1, 2, 3, 10 }; // Maps to 1X, 2X, 3X, 10X
        /// <summary>
        /// Fishermen landed during the current bonus. It lights the meter pills, and each fourth
        /// one raises the level, up to level 4 at 12.
        /// </summary>
        private int fishermenCollected = 0;

        // Grid symbols and fish values
        public const int GridCols = 5;
        public const int GridRows = 3;
        /// <summary>
        /// Indexed [column, row], with row 0 as the top tile. The reel animation writes to it while
        /// scrolling, and scoring reads it only after every reel has written its pre-rolled result.
        /// </summary>
        private BassSymbol[,] gridSymbols = new BassSymbol[GridCols, GridRows];
        /// <summary>
        /// Cash value per cell, nonzero only where the symbol is a fish. It is computed as
        /// currentBet times a rolled multiplier when the fish appears, so it keeps the bet in force
        /// at that moment.
        /// </summary>
        private int[,] fishValues = new int[GridCols, GridRows];

        // Tile sprites containers
        private TileView[,] tileViews = new TileView[GridCols, GridRows];

        /// <summary>
        /// Holds the references to one cell's UI objects so updates need no hierarchy lookups; Col
        /// and Row repeat its index in tileViews.
        /// </summary>
        private class TileView
        {
            public int Col, Row;
            public GameObject RootGO;
            public RectTransform Rect;
            public Image Background;
            public Image SymbolImage;
            public Image WinHighlight;
            public GameObject CashTagGO;
            public TextMeshProUGUI CashTagText;
        }

        // Reel vertical scroller containers
        private RectTransform[] reelColumnRects = new RectTransform[5];
        /// <summary>
        /// Last coroutine started through StartGameRoutine. Close calls StopAllCoroutines only when
        /// this is set.
        /// </summary>
        private Coroutine activeGameCoroutine;

        // UI Elements
        private RectTransform leftPanelRect;
        private TextMeshProUGUI betDisplay, roundWinDisplay;
        private TextMeshProUGUI statusHintText;
        private TextMeshProUGUI bonusBuyCostText;
        private Button spinButton;
        private Image spinButtonImg;
        private Image anteToggleImg;
        private Button anteButton;
        private Button bonusBuyButton;
        private Button switchSlotButton;
        private Image turboIconImg;
        private Image autoplayIconImg;
        private Button[] chipButtons;
        private Button halfBtn, doubleBtn, minBtn, maxBtn, decBtn, incBtn;

        // Right screen containers
        private RectTransform rightBoardRect;
        private RectTransform reelFrameRect;
        private RectTransform gridContainerRect;
        private GameObject levelMeterGO;
        /// <summary>
        /// Twelve meter pills, one per fisherman collected, lit in index order by
        /// UpdateLevelMeterVisuals.
        /// </summary>
        private Image[] progressPills = new Image[12];
        private TextMeshProUGUI multiplierBadgeText;
        private GameObject celebrationBannerGO;
        private TextMeshProUGUI celebrationTitle, celebrationSubtitle;
        private TextMeshProUGUI floatingCollectText;
        private RectTransform floatingCollectRect;
        /// <summary>
        /// Seconds left for the floating collect text; Tick counts it down and hides the text when
        /// it reaches zero.
        /// </summary>
        private float floatingCollectTimer;

        /// <summary>
        /// Builds the screen in a fixed order: the root must exist before the layout, and the tile
        /// views must exist before ResetBoardToInitialGrid draws symbols into them.
        /// </summary>
        public void Open(TerminalContext ctx)
        {
            context = ctx;
            // Uses the manager's current theme when a manager instance exists, otherwise a theme
            // made from a fixed teal colour.
            theme = TerminalUIManager.Instance != null ? TerminalUIManager.Instance.CurrentTheme : UITheme.Create(new Color(0.2f, 0.85f, 0.75f));

            rootGO = new GameObject("BassCompanyRoot", typeof(RectTransform));
            rootGO.transform.SetParent(ctx.ContentRoot, false);
            var rt = rootGO.GetComponent<RectTransform>();
            // Stretches the root to fill the content root with no margins.
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;

            // Every one-shot sound plays through a 2D audio source on the root, so destroying the
            // root silences them as well.
            audioSource = rootGO.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            audioSource.spatialBlend = 0f;
            audioSource.volume = 0.85f;

            int startingBalance = context.Balance;
            // Starts at 10, but never above the balance and never below MinBet. A balance of 7
            // gives a bet of 7, and a balance of 3 gives 5.
            currentBet = Mathf.Clamp(10, MinBet, Mathf.Max(MinBet, startingBalance));

            BuildLayout(rt);

            // Initial board populated with random symbols
            ResetBoardToInitialGrid();

            SetState(GameState.Idle);
            RefreshUI();
        }

        /// <summary>
        /// Creates the root's children back to front. uGUI draws later siblings on top, so the
        /// background comes first and the celebration banner last, which lets the banner cover both
        /// panels.
        /// </summary>
        private void BuildLayout(RectTransform root)
        {
            // 1. GLOBAL BACKGROUND CURTAIN
            GameObject bgGO = new GameObject("Background", typeof(RectTransform), typeof(Image));
            bgGO.transform.SetParent(root, false);
            RectTransform bgRect = bgGO.GetComponent<RectTransform>();
            bgRect.anchorMin = Vector2.zero;
            bgRect.anchorMax = Vector2.one;
            bgRect.offsetMin = Vector2.zero;
            bgRect.offsetMax = Vector2.zero;

            Image bgImg = bgGO.GetComponent<Image>();
            bgImg.sprite = SlotAssets.GetSprite("bass_company", "background");
            bgImg.color = new Color(0.42f, 0.46f, 0.52f); // Muted midday sky blue/teal overcast tone

            // 2. COCKPIT AND CONTROL PANEL
            GameObject leftGO = new GameObject("LeftPanel", typeof(RectTransform), typeof(Image), typeof(Outline));
            leftGO.transform.SetParent(root, false);
            leftPanelRect = leftGO.GetComponent<RectTransform>();
            leftPanelRect.anchorMin = new Vector2(0, 0.5f);
            leftPanelRect.anchorMax = new Vector2(0, 0.5f);
            leftPanelRect.pivot = new Vector2(0, 0.5f);
            // The left panel sits 24 px in from the left edge, centred vertically; the right board
            // mirrors it 24 px in from the right edge.
            leftPanelRect.anchoredPosition = new Vector2(24, 0);
            leftPanelRect.sizeDelta = new Vector2(300, 570);

            Image leftBg = leftGO.GetComponent<Image>();
            leftBg.sprite = ArcadeUISprites.GetCardBgSprite();
            leftBg.type = Image.Type.Sliced;
            leftBg.color = new Color(0.08f, 0.12f, 0.14f, 0.95f);

            Outline leftOutline = leftGO.GetComponent<Outline>();
            leftOutline.effectColor = new Color(0.15f, 0.65f, 0.55f, 0.8f);
            leftOutline.effectDistance = new Vector2(2, -2);

            BuildLeftControls(leftPanelRect);

            // 3. SPOOL & REEL STAGE (RIGHT)
            GameObject rightGO = new GameObject("RightBoard", typeof(RectTransform));
            rightGO.transform.SetParent(root, false);
            rightBoardRect = rightGO.GetComponent<RectTransform>();
            rightBoardRect.anchorMin = new Vector2(1, 0.5f);
            rightBoardRect.anchorMax = new Vector2(1, 0.5f);
            rightBoardRect.pivot = new Vector2(1, 0.5f);
            rightBoardRect.anchoredPosition = new Vector2(-24, 0);
            rightBoardRect.sizeDelta = new Vector2(740, 570);

            BuildRightStage(rightBoardRect);

            BuildCelebrationBanner(root);
        }

        /// <summary>
        /// Lays out the control column top to bottom with fixed pixel offsets. Each button handler
        /// re-checks the game state itself, and RefreshUI also toggles interactable.
        /// </summary>
        private void BuildLeftControls(RectTransform parent)
        {
            var tmpFont = TerminalUIManager.GetGameTMPFont();

            // STATUS HINT
            GameObject statusGO = new GameObject("StatusText", typeof(RectTransform), typeof(TextMeshProUGUI));
            statusGO.transform.SetParent(parent, false);
            var statusRect = statusGO.GetComponent<RectTransform>();
            statusRect.anchorMin = new Vector2(0, 1);
            statusRect.anchorMax = new Vector2(1, 1);
            statusRect.pivot = new Vector2(0.5f, 1);
            statusRect.anchoredPosition = new Vector2(0, -12);
            statusRect.sizeDelta = new Vector2(280, 26);

            statusHintText = statusGO.GetComponent<TextMeshProUGUI>();
            if (tmpFont != null) statusHintText.font = tmpFont;
            statusHintText.fontSize = 15;
            statusHintText.fontStyle = FontStyles.Bold;
            statusHintText.alignment = TextAlignmentOptions.Center;
            statusHintText.color = new Color(0.2f, 0.95f, 0.85f);
            statusHintText.text = "READY TO FISH";

            // BET DISPLAY CARD
            RectTransform betCard = CreateCard(parent, "BetCard", new Vector2(0, -44), new Vector2(276, 130));
            CreateLabel(betCard, "TOTAL BET (10 LINES)", 13, new Color(0.8f, 0.85f, 0.9f, 0.8f), new Vector2(0, 1), new Vector2(0, -8), new Vector2(260, 18));

            RectTransform betPill = CreatePill(betCard, "BetPill", new Vector2(0.5f, 1), new Vector2(0, -32), new Vector2(164, 34));
            // Initial text only. RefreshUI replaces it with the cost per spin, including the ante
            // surcharge.
            betDisplay = CreateLabel(betPill, $"${currentBet}", 19, new Color(1f, 0.88f, 0.35f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(156, 30), FontStyles.Bold, TextAlignmentOptions.Center);

            // Steps of 5 go through ChangeBetStep and SetBet, so they stop at the limits rather
            // than wrap around.
            decBtn = CreateButton(betCard, "DecBtn", "-", new Vector2(0.5f, 1), new Vector2(-104, -32), new Vector2(34, 34), () => ChangeBetStep(-5), 14);
            incBtn = CreateButton(betCard, "IncBtn", "+", new Vector2(0.5f, 1), new Vector2(104, -32), new Vector2(34, 34), () => ChangeBetStep(5), 14);

            // Presets
            halfBtn = CreateButton(betCard, "HalfBtn", "1/2", new Vector2(0, 0), new Vector2(22, 36), new Vector2(54, 24), () => SetBet(currentBet / 2), 11);
            doubleBtn = CreateButton(betCard, "DoubleBtn", "2X", new Vector2(0, 0), new Vector2(80, 36), new Vector2(54, 24), () => SetBet(currentBet * 2), 11);
            minBtn = CreateButton(betCard, "MinBtn", "MIN", new Vector2(0, 0), new Vector2(138, 36), new Vector2(54, 24), () => SetBet(MinBet), 11);
            maxBtn = CreateButton(betCard, "MaxBtn", "MAX", new Vector2(0, 0), new Vector2(196, 36), new Vector2(54, 24), () => SetBet(MaxBet), 11);

            // Chips
            chipButtons = new Button[5];
            int[] presets = { 5, 10, 25, 50, 100 };
            // Chips sit 50 px apart starting at x=20, so at 20, 70, 120, 170 and 220 within the
            // 276 px card. val is declared inside the loop, so each listener keeps its own preset.
            for (int i = 0; i < 5; i++)
            {
                int val = presets[i];
                float xPos = 20f + (i * 50f);
                chipButtons[i] = CreateButton(betCard, $"Chip_{val}", $"${val}", new Vector2(0, 0), new Vector2(xPos, 8), new Vector2(46, 22), () => SetBet(val), 11);
            }

            // ANTE BET CARD
            RectTransform anteCard = CreateCard(parent, "AnteCard", new Vector2(0, -182), new Vector2(276, 60));
            GameObject anteIconGO = new GameObject("AnteIcon", typeof(RectTransform), typeof(Image));
            anteIconGO.transform.SetParent(anteCard, false);
            var anteRect = anteIconGO.GetComponent<RectTransform>();
            anteRect.anchorMin = new Vector2(0, 0.5f);
            anteRect.anchorMax = new Vector2(0, 0.5f);
            anteRect.anchoredPosition = new Vector2(28, 0);
            anteRect.sizeDelta = new Vector2(42, 42);
            anteToggleImg = anteIconGO.GetComponent<Image>();
            anteToggleImg.sprite = SlotAssets.GetSprite("shared", "ante_toggle_off");

            CreateLabel(anteCard, "EMERGENCY FLARE (+25%)", 12, new Color(0.95f, 0.95f, 0.95f), new Vector2(0, 0.5f), new Vector2(58, 9), new Vector2(190, 18), FontStyles.Bold, TextAlignmentOptions.Left);
            CreateLabel(anteCard, "2x Chance for Bobber Scatters", 10, new Color(0.6f, 0.85f, 0.8f, 0.8f), new Vector2(0, 0.5f), new Vector2(58, -9), new Vector2(200, 16), FontStyles.Normal, TextAlignmentOptions.Left);

            // The whole ante card is the clickable area, because the Button is added to the card
            // rather than to its icon.
            anteButton = anteCard.gameObject.AddComponent<Button>();
            anteButton.onClick.AddListener(ToggleAnteBet);

            // BONUS BUY
            RectTransform buyCard = CreateCard(parent, "BonusBuyCard", new Vector2(0, -250), new Vector2(276, 54));
            GameObject buyIconGO = new GameObject("BuyIcon", typeof(RectTransform), typeof(Image));
            buyIconGO.transform.SetParent(buyCard, false);
            var buyIconRect = buyIconGO.GetComponent<RectTransform>();
            buyIconRect.anchorMin = new Vector2(0, 0.5f);
            buyIconRect.anchorMax = new Vector2(0, 0.5f);
            buyIconRect.anchoredPosition = new Vector2(28, 0);
            buyIconRect.sizeDelta = new Vector2(36, 36);
            var buyIconImg = buyIconGO.GetComponent<Image>();
            buyIconImg.sprite = SlotAssets.GetSprite("shared", "bonus_buy_button");

            CreateLabel(buyCard, "BUY FREE SPINS", 13, new Color(0.3f, 0.95f, 0.85f), new Vector2(0, 0.5f), new Vector2(56, 8), new Vector2(180, 18), FontStyles.Bold, TextAlignmentOptions.Left);
            // Shows the bonus-buy price as 100 times the base bet; RefreshUI rewrites it whenever
            // the bet changes.
            bonusBuyCostText = CreateLabel(buyCard, $"Cost: ${currentBet * 100} (100x Bet)", 11, new Color(0.85f, 0.85f, 0.85f, 0.9f), new Vector2(0, 0.5f), new Vector2(56, -10), new Vector2(180, 16), FontStyles.Normal, TextAlignmentOptions.Left);

            bonusBuyButton = buyCard.gameObject.AddComponent<Button>();
            bonusBuyButton.onClick.AddListener(TriggerBonusBuy);

            // SWITCH TO SCRAP BANDIT
            switchSlotButton = CreateButton(parent, "SwitchSlotBtn", "< SWITCH TO SCRAP BANDIT", new Vector2(0.5f, 1), new Vector2(0, -320), new Vector2(276, 32), SwitchToScrapBandit, 11);

            // WIN DISPLAY
            RectTransform winCard = CreateCard(parent, "WinCard", new Vector2(0, -364), new Vector2(276, 54));
            CreateLabel(winCard, "ROUND WIN", 12, new Color(0.7f, 0.85f, 0.8f, 0.8f), new Vector2(0, 1), new Vector2(0, -6), new Vector2(260, 16));
            roundWinDisplay = CreateLabel(winCard, "$0", 22, new Color(0.2f, 0.95f, 0.55f), new Vector2(0.5f, 0.5f), new Vector2(0, -6), new Vector2(240, 26), FontStyles.Bold, TextAlignmentOptions.Center);

            // BOTTOM ACTION STACK
            // Toggle Turbo
            var turboBtn = CreateButton(parent, "TurboBtn", "", new Vector2(0.5f, 0), new Vector2(-60, 120), new Vector2(52, 40), ToggleTurbo, 14);
            GameObject turboIcon = new GameObject("Icon", typeof(RectTransform), typeof(Image));
            turboIcon.transform.SetParent(turboBtn.transform, false);
            var turboIconRect = turboIcon.GetComponent<RectTransform>();
            turboIconRect.sizeDelta = new Vector2(30, 30);
            turboIconImg = turboIcon.GetComponent<Image>();
            turboIconImg.sprite = SlotAssets.GetSprite("shared", "turbo_icon");
            turboIconImg.color = new Color(0.5f, 0.5f, 0.5f, 0.8f);

            // Toggle Autoplay
            var autoBtn = CreateButton(parent, "AutoBtn", "", new Vector2(0.5f, 0), new Vector2(60, 120), new Vector2(52, 40), ToggleAutoplay, 14);
            GameObject auIcon = new GameObject("Icon", typeof(RectTransform), typeof(Image));
            auIcon.transform.SetParent(autoBtn.transform, false);
            var auIconRect = auIcon.GetComponent<RectTransform>();
            auIconRect.sizeDelta = new Vector2(30, 30);
            autoplayIconImg = auIcon.GetComponent<Image>();
            autoplayIconImg.sprite = SlotAssets.GetSprite("shared", "autoplay_icon");
            autoplayIconImg.color = new Color(0.5f, 0.5f, 0.5f, 0.8f);

            // MAIN SPIN CIRCLE BUTTON
            GameObject spinGO = new GameObject("SpinButton", typeof(RectTransform), typeof(Image), typeof(Button));
            spinGO.transform.SetParent(parent, false);
            var spinRect = spinGO.GetComponent<RectTransform>();
            spinRect.anchorMin = new Vector2(0.5f, 0);
            spinRect.anchorMax = new Vector2(0.5f, 0);
            spinRect.pivot = new Vector2(0.5f, 0);
            spinRect.anchoredPosition = new Vector2(0, 14);
            spinRect.sizeDelta = new Vector2(96, 96);

            spinButtonImg = spinGO.GetComponent<Image>();
            spinButtonImg.sprite = SlotAssets.GetSprite("shared", "spin_button_normal");
            spinButton = spinGO.GetComponent<Button>();
            spinButton.onClick.AddListener(TriggerSpin);

            // Hover and press sprites change only while Idle. In other states RefreshUI holds the
            // disabled sprite, and the next RefreshUI also replaces any hover sprite.
            var spinHover = spinGO.AddComponent<EventTrigger>();
            AddTrigger(spinHover, EventTriggerType.PointerEnter, (e) => { if (currentState == GameState.Idle) spinButtonImg.sprite = SlotAssets.GetSprite("shared", "spin_button_hover"); });
            AddTrigger(spinHover, EventTriggerType.PointerExit, (e) => { if (currentState == GameState.Idle) spinButtonImg.sprite = SlotAssets.GetSprite("shared", "spin_button_normal"); });
            AddTrigger(spinHover, EventTriggerType.PointerDown, (e) => { if (currentState == GameState.Idle) spinButtonImg.sprite = SlotAssets.GetSprite("shared", "spin_button_pressed"); });
            AddTrigger(spinHover, EventTriggerType.PointerUp, (e) => { if (currentState == GameState.Idle) spinButtonImg.sprite = SlotAssets.GetSprite("shared", "spin_button_normal"); });
        }

        /// <summary>
        /// Builds the logo, the framed reel area, the level meter overlay, the masked 5x3 tile grid
        /// and the floating collect text, and stores each reference that later code updates.
        /// </summary>
        private void BuildRightStage(RectTransform parent)
        {
            var tmpFont = TerminalUIManager.GetGameTMPFont();
            // Logo Marquee placard at top
            GameObject logoGO = new GameObject("LogoMarquee", typeof(RectTransform), typeof(Image));
            logoGO.transform.SetParent(parent, false);
            var logoRect = logoGO.GetComponent<RectTransform>();
            logoRect.anchorMin = new Vector2(0.5f, 1);
            logoRect.anchorMax = new Vector2(0.5f, 1);
            logoRect.pivot = new Vector2(0.5f, 1);
            logoRect.anchoredPosition = new Vector2(0, -4);
            logoRect.sizeDelta = new Vector2(330, 94);

            Image logoImg = logoGO.GetComponent<Image>();
            logoImg.sprite = SlotAssets.GetSprite("bass_company", "logo");

            // Reel Frame Assembly (Paper Map Frame)
            GameObject reelFrameGO = new GameObject("ReelFrame", typeof(RectTransform), typeof(Image));
            reelFrameGO.transform.SetParent(parent, false);
            reelFrameRect = reelFrameGO.GetComponent<RectTransform>();
            reelFrameRect.anchorMin = new Vector2(0.5f, 0);
            reelFrameRect.anchorMax = new Vector2(0.5f, 0);
            reelFrameRect.pivot = new Vector2(0.5f, 0);
            reelFrameRect.anchoredPosition = new Vector2(0, 12);
            reelFrameRect.sizeDelta = new Vector2(690, 455);

            Image reelFrameImg = reelFrameGO.GetComponent<Image>();
            reelFrameImg.sprite = SlotAssets.GetSprite("bass_company", "reel_frame");

            // --- LEVEL METER BAR ---
            levelMeterGO = new GameObject("LevelMeter", typeof(RectTransform), typeof(Image));
            levelMeterGO.transform.SetParent(reelFrameRect, false);
            var meterRect = levelMeterGO.GetComponent<RectTransform>();
            meterRect.anchorMin = new Vector2(0.5f, 1);
            meterRect.anchorMax = new Vector2(0.5f, 1);
            meterRect.pivot = new Vector2(0.5f, 1);
            meterRect.anchoredPosition = new Vector2(0, -46);
            meterRect.sizeDelta = new Vector2(560, 44);

            Image meterBg = levelMeterGO.GetComponent<Image>();
            meterBg.sprite = ArcadeUISprites.GetCardBgSprite();
            meterBg.type = Image.Type.Sliced;
            meterBg.color = new Color(0.06f, 0.1f, 0.14f, 0.95f);

            // Anchor Icon left side (Depth Designation)
            GameObject anchorGO = new GameObject("AnchorIcon", typeof(RectTransform), typeof(Image));
            anchorGO.transform.SetParent(levelMeterGO.transform, false);
            var anchorRect = anchorGO.GetComponent<RectTransform>();
            anchorRect.anchorMin = new Vector2(0, 0.5f);
            anchorRect.anchorMax = new Vector2(0, 0.5f);
            anchorRect.anchoredPosition = new Vector2(24, 0);
            anchorRect.sizeDelta = new Vector2(36, 36);
            var anchorImg = anchorGO.GetComponent<Image>();
            anchorImg.sprite = SlotAssets.GetSprite("bass_company", "level_badge");

            // Segmented Pills (12 pills total, one per catch, a level-up every 4 catches)
            float startX = 58f;
            // Each pill sits 28 px after the previous one, plus 12 px for every completed group of
            // four. Pill 5 lands at 58 + 5*28 + 1*12 = 210.
            for (int i = 0; i < 12; i++)
            {
                GameObject pillGO = new GameObject($"Pill_{i}", typeof(RectTransform), typeof(Image));
                pillGO.transform.SetParent(levelMeterGO.transform, false);
                var pillRect = pillGO.GetComponent<RectTransform>();
                pillRect.anchorMin = new Vector2(0, 0.5f);
                pillRect.anchorMax = new Vector2(0, 0.5f);
                // Space out pills in groups of 4 with an extra gap between groups
                float xPos = startX + (i * 28f) + (Mathf.Floor(i / 4f) * 12f);
                pillRect.anchoredPosition = new Vector2(xPos, 0);
                pillRect.sizeDelta = new Vector2(18, 18);

                progressPills[i] = pillGO.GetComponent<Image>();
                progressPills[i].color = new Color(0.2f, 0.3f, 0.35f, 0.8f); // Dark unlit pill state
            }

            // Multiplier circle badge on right side
            GameObject badgeGO = new GameObject("BuoyIcon", typeof(RectTransform), typeof(Image));
            badgeGO.transform.SetParent(levelMeterGO.transform, false);
            var badgeRect = badgeGO.GetComponent<RectTransform>();
            badgeRect.anchorMin = new Vector2(1, 0.5f);
            badgeRect.anchorMax = new Vector2(1, 0.5f);
            badgeRect.anchoredPosition = new Vector2(-28, 0);
            badgeRect.sizeDelta = new Vector2(40, 40);

            Image badgeImg = badgeGO.GetComponent<Image>();
            badgeImg.sprite = SlotAssets.GetSprite("bass_company", "multiplier_badge");

            GameObject txtGO = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI), typeof(Outline));
            txtGO.transform.SetParent(badgeGO.transform, false);
            RectTransform txtRect = txtGO.GetComponent<RectTransform>();
            txtRect.anchorMin = Vector2.zero;
            txtRect.anchorMax = Vector2.one;
            multiplierBadgeText = txtGO.GetComponent<TextMeshProUGUI>();
            if (tmpFont != null) multiplierBadgeText.font = tmpFont;
            multiplierBadgeText.fontSize = 12;
            multiplierBadgeText.fontStyle = FontStyles.Bold;
            multiplierBadgeText.alignment = TextAlignmentOptions.Center;
            multiplierBadgeText.color = new Color(0.1f, 0.12f, 0.16f, 1);
            multiplierBadgeText.text = "1X";

            // Hidden here and shown only while free spins are active: CheckScattersRoutine turns
            // it on and FinishRoundRoutine turns it off.
            levelMeterGO.SetActive(false);

            // GRID CONTAINER WITH SCISSOR STENCIL CLIPPING
            GameObject gridMaskGO = new GameObject("GridContainer", typeof(RectTransform), typeof(RectMask2D));
            // The RectMask2D on this container clips tiles that scroll past its edges during a
            // spin. It also clips the floating text placed inside it.
            gridMaskGO.transform.SetParent(reelFrameRect, false);
            gridContainerRect = gridMaskGO.GetComponent<RectTransform>();
            gridContainerRect.anchorMin = new Vector2(0.5f, 0.5f);
            gridContainerRect.anchorMax = new Vector2(0.5f, 0.5f);
            gridContainerRect.pivot = new Vector2(0.5f, 0.5f);
            gridContainerRect.anchoredPosition = new Vector2(0, -6);
            gridContainerRect.sizeDelta = new Vector2(540, 292);

            // Initialize 5 Reel Columns inside the grid container, spaced cleanly
            float colWidth = 100f;
            // Five 100 px columns with 10 px gaps are centred on x=0, so columns sit at -220,
            // -110, 0, 110 and 220. Rows are 100 px apart.
            float colHeight = 92f;
            float rowGap = 8f;
            float colGap = 10f;
            float stripStartX = -2f * (colWidth + colGap);

            float rowPitch = colHeight + rowGap;
            // Row 0 is placed at +100, row 1 at 0 and row 2 at -100. The top row is index 0, and
            // the middle row sits on the column centre.
            float colVertUpOffset = 1f * rowPitch; // Places the middle row at the column centre

            for (int c = 0; c < GridCols; c++)
            {
                GameObject colGO = new GameObject($"ReelCol_{c}", typeof(RectTransform));
                colGO.transform.SetParent(gridContainerRect, false);
                RectTransform colRect = colGO.GetComponent<RectTransform>();

                colRect.anchorMin = new Vector2(0.5f, 0.5f);
                colRect.anchorMax = new Vector2(0.5f, 0.5f);
                colRect.pivot = new Vector2(0.5f, 0.5f);
                colRect.sizeDelta = new Vector2(colWidth, 292f);
                colRect.anchoredPosition = new Vector2(stripStartX + (c * (colWidth + colGap)), 0);
                reelColumnRects[c] = colRect;

                // Create 3 tiles inside this reel column
                for (int r = 0; r < GridRows; r++)
                {
                    TileView tv = new TileView
                    {
                        Col = c,
                        Row = r
                    };

                    // Tile Container
                    GameObject tileGO = new GameObject($"Tile_{c}_{r}", typeof(RectTransform));
                    tileGO.transform.SetParent(colRect, false);
                    tv.RootGO = tileGO;
                    tv.Rect = tileGO.GetComponent<RectTransform>();
                    tv.Rect.sizeDelta = new Vector2(colWidth, colHeight);
                    // With a row pitch of 100, the 92 px tile for row r sits at y = 100 - 100r.
                    tv.Rect.anchoredPosition = new Vector2(0, colVertUpOffset - (r * rowPitch));

                    // Card Background
                    GameObject bgGO = new GameObject("Bg", typeof(RectTransform), typeof(Image));
                    bgGO.transform.SetParent(tileGO.transform, false);
                    RectTransform bgRect = bgGO.GetComponent<RectTransform>();
                    bgRect.anchorMin = Vector2.zero;
                    bgRect.anchorMax = Vector2.one;
                    bgRect.offsetMin = Vector2.zero;
                    bgRect.offsetMax = Vector2.zero;
                    tv.Background = bgGO.GetComponent<Image>();
                    tv.Background.color = new Color(0.08f, 0.14f, 0.18f, 0.75f);

                    // Symbol Image
                    GameObject symGO = new GameObject("Symbol", typeof(RectTransform), typeof(Image));
                    symGO.transform.SetParent(tileGO.transform, false);
                    RectTransform symRect = symGO.GetComponent<RectTransform>();
                    symRect.anchorMin = new Vector2(0.5f, 0.5f);
                    symRect.anchorMax = new Vector2(0.5f, 0.5f);
                    symRect.sizeDelta = new Vector2(76, 76);
                    tv.SymbolImage = symGO.GetComponent<Image>();

                    // Cash Tag (for fish money values)
                    GameObject tagGO = new GameObject("CashTag", typeof(RectTransform), typeof(Image), typeof(Outline));
                    // The cash tag sits at the bottom of the tile and starts hidden;
                    // UpdateTileVisual shows it only for fish.
                    tagGO.transform.SetParent(tileGO.transform, false);
                    tv.CashTagGO = tagGO;
                    RectTransform tagRect = tagGO.GetComponent<RectTransform>();
                    tagRect.anchorMin = new Vector2(0.5f, 0);
                    tagRect.anchorMax = new Vector2(0.5f, 0);
                    tagRect.pivot = new Vector2(0.5f, 0);
                    tagRect.anchoredPosition = new Vector2(0, 3);
                    tagRect.sizeDelta = new Vector2(74, 18);
                    Image tagImg = tagGO.GetComponent<Image>();
                    tagImg.color = new Color(0.92f, 0.88f, 0.75f, 0.95f);
                    Outline tagOutline = tagGO.GetComponent<Outline>();
                    tagOutline.effectColor = Color.black;
                    tagOutline.effectDistance = new Vector2(1, -1);

                    // Text inside Cash Tag
                    GameObject tagTxtGO = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI));
                    tagTxtGO.transform.SetParent(tagGO.transform, false);
                    RectTransform tagTxtRect = tagTxtGO.GetComponent<RectTransform>();
                    tagTxtRect.anchorMin = Vector2.zero;
                    tagTxtRect.anchorMax = Vector2.one;
                    tv.CashTagText = tagTxtGO.GetComponent<TextMeshProUGUI>();
                    if (tmpFont != null) tv.CashTagText.font = tmpFont;
                    tv.CashTagText.fontSize = 11;
                    tv.CashTagText.fontStyle = FontStyles.Bold;
                    tv.CashTagText.alignment = TextAlignmentOptions.Center;
                    tv.CashTagText.color = new Color(0.1f, 0.12f, 0.16f, 1);
                    tagGO.SetActive(false);

                    // Winning highlight frame
                    GameObject frameGO = new GameObject("WinFrame", typeof(RectTransform), typeof(Image));
                    // Created last among the tile's children, so it draws over the symbol and tag.
                    // It extends 4 px beyond the tile on each side.
                    frameGO.transform.SetParent(tileGO.transform, false);
                    RectTransform frameRect = frameGO.GetComponent<RectTransform>();
                    frameRect.anchorMin = Vector2.zero;
                    frameRect.anchorMax = Vector2.one;
                    frameRect.offsetMin = new Vector2(-4, -4);
                    frameRect.offsetMax = new Vector2(4, 4);
                    tv.WinHighlight = frameGO.GetComponent<Image>();
                    tv.WinHighlight.sprite = SlotAssets.GetSprite("shared", "win_line_highlight");
                    frameGO.SetActive(false);

                    tileViews[c, r] = tv;
                }
            }

            // Moves the meter after the grid container among the reel frame's children, so it
            // draws on top of the tiles.
            levelMeterGO.transform.SetAsLastSibling();

            // --- FLOATING CASH COLLECT TEXT ---
            GameObject floatGO = new GameObject("FloatingCollect", typeof(RectTransform), typeof(TextMeshProUGUI), typeof(Outline));
            // Parented to the grid container, so it starts at the grid centre and is clipped by
            // the same mask.
            floatGO.transform.SetParent(gridContainerRect, false);
            floatingCollectRect = floatGO.GetComponent<RectTransform>();
            floatingCollectRect.sizeDelta = new Vector2(360, 50);
            floatingCollectText = floatGO.GetComponent<TextMeshProUGUI>();
            if (tmpFont != null) floatingCollectText.font = tmpFont;
            floatingCollectText.fontSize = 28;
            floatingCollectText.fontStyle = FontStyles.Bold;
            floatingCollectText.alignment = TextAlignmentOptions.Center;
            floatingCollectText.color = new Color(0.2f, 0.95f, 0.55f);
            Outline floatOut = floatGO.GetComponent<Outline>();
            floatOut.effectColor = Color.black;
            floatOut.effectDistance = new Vector2(2, -2);
            floatGO.SetActive(false);
        }

        /// <summary>
        /// Builds the single banner that ShowCelebrationBannerRoutine reuses. It sits 160 px right
        /// of centre, over the reel side, and starts hidden.
        /// </summary>
        private void BuildCelebrationBanner(RectTransform root)
        {
            var tmpFont = TerminalUIManager.GetGameTMPFont();
            celebrationBannerGO = new GameObject("CelebrationBanner", typeof(RectTransform), typeof(Image), typeof(Outline));
            celebrationBannerGO.transform.SetParent(root, false);
            RectTransform bannerRect = celebrationBannerGO.GetComponent<RectTransform>();
            bannerRect.anchorMin = new Vector2(0.5f, 0.5f);
            bannerRect.anchorMax = new Vector2(0.5f, 0.5f);
            bannerRect.pivot = new Vector2(0.5f, 0.5f);
            bannerRect.anchoredPosition = new Vector2(160, 0);
            bannerRect.sizeDelta = new Vector2(460, 150);

            Image bannerBg = celebrationBannerGO.GetComponent<Image>();
            bannerBg.sprite = ArcadeUISprites.GetCardBgSprite();
            bannerBg.type = Image.Type.Sliced;
            bannerBg.color = new Color(0.06f, 0.1f, 0.14f, 0.96f);

            Outline outline = celebrationBannerGO.GetComponent<Outline>();
            outline.effectColor = new Color(0.2f, 0.95f, 0.8f);
            outline.effectDistance = new Vector2(3, -3);

            GameObject titleGO = new GameObject("Title", typeof(RectTransform), typeof(TextMeshProUGUI));
            titleGO.transform.SetParent(celebrationBannerGO.transform, false);
            RectTransform titleRect = titleGO.GetComponent<RectTransform>();
            titleRect.anchorMin = new Vector2(0, 0.5f);
            titleRect.anchorMax = new Vector2(1, 0.5f);
            titleRect.anchoredPosition = new Vector2(0, 26);
            titleRect.sizeDelta = new Vector2(440, 44);
            celebrationTitle = titleGO.GetComponent<TextMeshProUGUI>();
            if (tmpFont != null) celebrationTitle.font = tmpFont;
            celebrationTitle.fontSize = 30;
            celebrationTitle.fontStyle = FontStyles.Bold;
            celebrationTitle.alignment = TextAlignmentOptions.Center;
            celebrationTitle.color = new Color(0.2f, 0.95f, 0.85f);

            GameObject subGO = new GameObject("Subtitle", typeof(RectTransform), typeof(TextMeshProUGUI));
            subGO.transform.SetParent(celebrationBannerGO.transform, false);
            RectTransform subRect = subGO.GetComponent<RectTransform>();
            subRect.anchorMin = new Vector2(0, 0.5f);
            subRect.anchorMax = new Vector2(1, 0.5f);
            subRect.anchoredPosition = new Vector2(0, -22);
            subRect.sizeDelta = new Vector2(440, 36);
            celebrationSubtitle = subGO.GetComponent<TextMeshProUGUI>();
            if (tmpFont != null) celebrationSubtitle.font = tmpFont;
            celebrationSubtitle.fontSize = 18;
            celebrationSubtitle.alignment = TextAlignmentOptions.Center;
            celebrationSubtitle.color = Color.white;

            celebrationBannerGO.SetActive(false);
        }

        /// <summary>
        /// Fills every cell with a fresh random symbol using the current free-spin and ante flags,
        /// gives each fish currentBet times a rolled multiplier, and redraws each tile. No wins are
        /// evaluated here.
        /// </summary>
        private void ResetBoardToInitialGrid()
        {
            for (int c = 0; c < GridCols; c++)
            {
                for (int r = 0; r < GridRows; r++)
                {
                    gridSymbols[c, r] = BassCompanyPaytable.GenerateRandomSymbol(isFreeSpinsActive, isAnteActive);
                    if (gridSymbols[c, r] == BassSymbol.ScrapFishMoney)
                    {
                        int mult = BassCompanyPaytable.RollFishMultiplier();
                        fishValues[c, r] = currentBet * mult;
                    }
                    else
                    {
                        fishValues[c, r] = 0;
                    }
                    UpdateTileVisual(c, r);
                }
            }
        }

        // --- SPIN SYSTEM ---

        private void TriggerSpin()
        {
            // Entry point for paid spins from the button, Space, autoplay and the autoplay toggle.
            // Free spins bypass it, so they are never charged.
            if (currentState != GameState.Idle) return;

            int cost = GetTotalSpinCost();
            int balance = context.Balance;

            // Compares the cost against context.Balance, while the charge itself comes off the
            // held scrap in DeductBalance. With ante on and a bet of 10 the cost is 13, so a
            // balance of 12 is refused.
            if (balance < cost)
            {
                PlaySound("error_buzz");
                statusHintText.text = "NOT ENOUGH SCRAP!";
                statusHintText.color = new Color(1f, 0.3f, 0.3f);
                return;
            }

            DeductBalance(cost);
            currentRoundWin = 0;
            roundWinDisplay.text = "$0";
            PlaySound("button_click");

            // StartCoroutine runs the routine up to its first yield at once. The state is
            // therefore already Spinning when this returns, and repeated clicks are ignored.
            StartGameRoutine(RunSpinSequenceRoutine());
        }

        /// <summary>
        /// One full round, used for paid spins and for every free spin, which FinishRoundRoutine
        /// chains by starting this routine again. Order matters: reels settle the grid before line
        /// scoring, cash collect runs before the scatter check so dynamite changes are counted, and
        /// FinishRoundRoutine comes last to credit the win.
        /// </summary>
        private IEnumerator RunSpinSequenceRoutine()
        {
            SetState(GameState.Spinning);
            currentRoundWin = 0;
            roundWinDisplay.text = "$0";
            PlaySound("spin_loop");
            statusHintText.text = isFreeSpinsActive ? $"FREE SPIN ({freeSpinsRemaining} LEFT)" : "CASTING REELS...";
            statusHintText.color = new Color(0.9f, 0.95f, 1f);

            // Clears highlights left by the previous round's line wins and cash collect.
            for (int c = 0; c < GridCols; c++)
            {
                for (int r = 0; r < GridRows; r++)
                {
                    tileViews[c, r].WinHighlight.gameObject.SetActive(false);
                }
            }

            // Pre-roll the final symbols for every cell
            BassSymbol[,] targetResults = new BassSymbol[GridCols, GridRows];
            // Final symbols and fish values are decided before any animation. The random symbols
            // shown while scrolling are replaced by these when each reel stops.
            int[,] targetFish = new int[GridCols, GridRows];
            for (int c = 0; c < GridCols; c++)
            {
                for (int r = 0; r < GridRows; r++)
                {
                    BassSymbol sym = BassCompanyPaytable.GenerateRandomSymbol(isFreeSpinsActive, isAnteActive);
                    targetResults[c, r] = sym;
                    targetFish[c, r] = (sym == BassSymbol.ScrapFishMoney) ? currentBet * BassCompanyPaytable.RollFishMultiplier() : 0;
                }
            }

            // Temporal pacing adjusted for turbo boosts
            float baseSpinTime = isTurboActive ? 0.12f : 0.35f;
            // Reel c stops after base + c*step seconds: 0.35, 0.51, 0.67, 0.83 and 0.99 s
            // normally, or 0.12 to 0.36 s in turbo.
            float reelStep = isTurboActive ? 0.06f : 0.16f;

            // Spawning staggered vertical reel-slot scrollers
            IEnumerator[] reelRunners = new IEnumerator[GridCols];
            // Each reel is an iterator created here but never started as a coroutine of its own.
            for (int c = 0; c < GridCols; c++)
            {
                float colSpinDuration = baseSpinTime + (c * reelStep);
                reelRunners[c] = SpinSingleReelRoutine(c, colSpinDuration, targetResults, targetFish);
            }

            // Wait until ALL reel scrollers finish
            bool anyRunning = true;
            // Steps every reel iterator once per frame. This works because the reel routines only
            // yield null, so one MoveNext equals one frame; a finished reel just keeps returning
            // false. The loop yields one last frame after the final reel ends.
            while (anyRunning)
            {
                anyRunning = false;
                for (int c = 0; c < GridCols; c++)
                {
                    if (reelRunners[c] != null && reelRunners[c].MoveNext())
                    {
                        anyRunning = true;
                    }
                }
                yield return null;
            }

            // Evaluate grid lines
            int lineWin = EvaluateLineWins();
            // Adds the line total to the round; scoring has already lit the winning tiles.
            currentRoundWin += lineWin;
            roundWinDisplay.text = $"${currentRoundWin}";

            if (lineWin > 0)
            {
                // A line total of at least five times the bet picks the big-win sound; with a bet
                // of 20 that means 100 or more.
                if (lineWin >= currentBet * 5)
                    PlaySound("big_win");
                else
                    PlaySound("small_win");

                yield return new WaitForSeconds(isTurboActive ? 0.3f : 0.6f);
            }

            // Cash-Collect feature check
            if (isFreeSpinsActive)
            {
                // Cash collect runs only during free spins; in the base game, fishermen do nothing
                // at this step.
                yield return EvaluateCashCollectRoutine();
            }

            // Bobber Scatters Check
            yield return CheckScattersRoutine();

            // Round conclusion
            yield return FinishRoundRoutine();
        }

        /// <summary>
        /// Scores the ten paylines left to right from column 0. Each line takes its first symbol
        /// and extends while the next cell matches it, or is a fisherman during free spins. It then
        /// pays GetLinePayoutMultiplier times a tenth of the bet.
        /// </summary>
        private int EvaluateLineWins()
        {
            int roundTotal = 0;
            // The stake per line is a tenth of the total bet, with a minimum of 1. A bet of 25
            // gives 2, and a bet of 5 gives 1 rather than 0.
            int standardBaseBet = Mathf.Max(1, currentBet / 10);

            for (int lineIdx = 0; lineIdx < 10; lineIdx++)
            {
                int[] rows = BassCompanyPaytable.Paylines[lineIdx];
                BassSymbol baseSym = gridSymbols[0, rows[0]];

                // Lines whose first cell is a scatter never pay; scatters are counted separately.
                if (baseSym == BassSymbol.BobberScatter) continue;

                int matchLen = 1;
                List<Vector2Int> activeCells = new List<Vector2Int> { new Vector2Int(0, rows[0]) };

                for (int col = 1; col < GridCols; col++)
                {
                    BassSymbol currSym = gridSymbols[col, rows[col]];
                    // A fisherman substitutes only during free spins. A line that starts on a
                    // fisherman continues only through more fishermen, because any other symbol
                    // fails both tests.
                    if (currSym != baseSym && (!isFreeSpinsActive || currSym != BassSymbol.FishermanWild))
                    {
                        break;
                    }

                    matchLen++;
                    activeCells.Add(new Vector2Int(col, rows[col]));
                }

                // The paytable decides whether a match of this length pays. A zero multiplier
                // means this line pays nothing and lights nothing.
                float mult = BassCompanyPaytable.GetLinePayoutMultiplier(baseSym, matchLen);
                if (mult > 0)
                {
                    // Rounded to the nearest whole unit: a multiplier of 2.2 on a per-line stake
                    // of 3 gives 6.6, which rounds to 7.
                    int lineWin = Mathf.RoundToInt(mult * standardBaseBet);
                    roundTotal += lineWin;

                    foreach (var coord in activeCells)
                    {
                        tileViews[coord.x, coord.y].WinHighlight.gameObject.SetActive(true);
                    }
                }
            }

            return roundTotal;
        }

        /// <summary>
        /// Free-spin feature. Every fisherman on the grid collects every fish value times the
        /// current level multiplier, then each fisherman advances the level meter. If fishermen
        /// land without any fish, a random dynamite blast may first turn a few cells into fish.
        /// </summary>
        private IEnumerator EvaluateCashCollectRoutine()
        {
            // 1. CASH COLLECT MECHANIC: Check Fishermen Wild appearances
            List<Vector2Int> fishermenPositions = new List<Vector2Int>();
            List<Vector2Int> fishPositions = new List<Vector2Int>();

            for (int c = 0; c < GridCols; c++)
            {
                for (int r = 0; r < GridRows; r++)
                {
                    if (gridSymbols[c, r] == BassSymbol.FishermanWild)
                        fishermenPositions.Add(new Vector2Int(c, r));
                    else if (gridSymbols[c, r] == BassSymbol.ScrapFishMoney)
                        fishPositions.Add(new Vector2Int(c, r));
                }
            }

            // Dynamite needs at least one fisherman and no fish. Range(0, 100) < 18 passes for 18
            // of its 100 possible values.
            if (fishermenPositions.Count > 0 && fishPositions.Count == 0)
            {
                if (UnityEngine.Random.Range(0, 100) < 18) // 18% Dynamite Blast chance on whiff
                {
                    statusHintText.text = "DYNAMITE EXPLOSION!";
                    statusHintText.color = new Color(1f, 0.4f, 0.2f);
                    TerminalUIManager.PlayExplosion();
                    yield return new WaitForSeconds(0.4f);

                    // Integer Range excludes its maximum, so there are 1 to 3 blasts. Each picks a
                    // random cell that may repeat. Repeats, fishermen and existing fish are
                    // skipped, so fewer fish than blasts can appear.
                    int dynPops = UnityEngine.Random.Range(1, 4);
                    for (int d = 0; d < dynPops; d++)
                    {
                        int rc = UnityEngine.Random.Range(0, GridCols);
                        int rr = UnityEngine.Random.Range(0, GridRows);

                        if (gridSymbols[rc, rr] != BassSymbol.FishermanWild && !fishPositions.Contains(new Vector2Int(rc, rr)))
                        {
                            // Any other symbol, scatters included, is overwritten. This happens
                            // before CheckScattersRoutine counts scatters.
                            gridSymbols[rc, rr] = BassSymbol.ScrapFishMoney;
                            fishValues[rc, rr] = currentBet * BassCompanyPaytable.RollFishMultiplier();
                            fishPositions.Add(new Vector2Int(rc, rr));
                            UpdateTileVisual(rc, rr);
                        }
                    }
                }
            }

            // Collection uses the multiplier in force before this spin's fishermen are counted, so
            // a level-up below affects only later spins.
            if (fishermenPositions.Count > 0 && fishPositions.Count > 0)
            {
                SetState(GameState.CollectingFish);
                int levelMult = levelMultipliers[currentBonusLevel - 1];

                foreach (var fm in fishermenPositions)
                {
                    PlaySound("wild_land");
                    tileViews[fm.x, fm.y].WinHighlight.gameObject.SetActive(true);
                    statusHintText.text = $"FISHERMAN CATCH! ({levelMult}X MULTIPLIER)";
                    statusHintText.color = new Color(0.2f, 0.95f, 0.6f);

                    int grabTally = 0;
                    foreach (var target in fishPositions)
                    {
                        TileView tv = tileViews[target.x, target.y];
                        tv.WinHighlight.gameObject.SetActive(true);

                        // Every fisherman collects every fish. Two fishermen with fish worth 20
                        // and 50 at level 2 each grab (20+50)*2 = 140, adding 280 to the round.
                        int gain = fishValues[target.x, target.y] * levelMult;
                        grabTally += gain;

                        PlaySound("coin_collect");
                        yield return new WaitForSeconds(isTurboActive ? 0.08f : 0.16f);
                    }

                    currentRoundWin += grabTally;
                    roundWinDisplay.text = $"${currentRoundWin}";
                    // The floating text is moved by Tick, not by this coroutine.
                    ShowFloatingCollect($"+${grabTally} CATCH!");
                    PlaySound("cashout_chime");
                    yield return new WaitForSeconds(0.4f);
                }
            }

            // 2. VENTURE XP LEVEL METER PROGRESSION
            if (fishermenPositions.Count > 0)
            {
                // Each fisherman counts as one catch, whether or not it collected anything. Levels
                // rise at 4, 8 and 12 catches, each adding 10 free spins and a banner; beyond
                // level 4 the count keeps rising but triggers nothing.
                foreach (var fm in fishermenPositions)
                {
                    // Tally a catch
                    fishermenCollected++;
                    UpdateLevelMeterVisuals();

                    // Level up every 4 catches, up to level 4
                    if (fishermenCollected % 4 == 0 && currentBonusLevel < 4)
                    {
                        currentBonusLevel++;
                        freeSpinsRemaining += 10; // Bonus spins awarded per level up
                        int mult = levelMultipliers[currentBonusLevel - 1];
                        multiplierBadgeText.text = $"{mult}X";
                        PlaySound("level_up");
                        yield return ShowCelebrationBannerRoutine("LEVEL UP!", $"+10 FREE SPINS!\nCASH COLLECT MULTIPLIER IS NOW {mult}X!");
                    }
                }
            }
        }

        /// <summary>
        /// Counts scatters over the whole grid, not along lines. Three award 10 spins, four award
        /// 15, and five or more award 20. Outside free spins it starts the bonus and resets its
        /// counters; during free spins it only adds spins.
        /// </summary>
        private IEnumerator CheckScattersRoutine()
        {
            int scatterCount = 0;
            for (int c = 0; c < GridCols; c++)
            {
                for (int r = 0; r < GridRows; r++)
                {
                    if (gridSymbols[c, r] == BassSymbol.BobberScatter) scatterCount++;
                }
            }

            if (scatterCount >= 3)
            {
                SetState(GameState.BonusTrigger);
                PlaySound("scatter_land");
                yield return new WaitForSeconds(0.4f);
                PlaySound("bonus_intro");

                int awardedSpins = (scatterCount == 3) ? 10 : (scatterCount == 4 ? 15 : 20);

                if (!isFreeSpinsActive)
                {
                    // All bonus state is set before the banner, so the meter and counters already
                    // show the fresh bonus. bonusJustTriggered tells FinishRoundRoutine that this
                    // round is not a free spin.
                    isFreeSpinsActive = true;
                    bonusJustTriggered = true;
                    freeSpinsRemaining = awardedSpins;
                    totalBonusWin = 0;
                    fishermenCollected = 0;
                    currentBonusLevel = 1;

                    // Activate level meter bar while in Venture
                    levelMeterGO.SetActive(true);
                    UpdateLevelMeterVisuals();

                    yield return ShowCelebrationBannerRoutine("DEEP SEA EXPEDITION!", $"{awardedSpins} FREE SPINS AWARDED!\nCASH COLLECT FISHERMEN ARE ACTIVE!");
                    PlaySound("free_spin_start");
                }
                else
                {
                    freeSpinsRemaining += awardedSpins;
                    yield return ShowCelebrationBannerRoutine("RETRIGGER!", $"+{awardedSpins} MORE FREE SPINS!");
                }
            }
        }

        /// <summary>
        /// Settles the round and decides what runs next. Every round, free spins included, credits
        /// its own win immediately; the bonus total is kept only for display.
        /// </summary>
        private IEnumerator FinishRoundRoutine()
        {
            SetState(GameState.RoundEnding);

            if (currentRoundWin > 0)
            {
                CreditBalance(currentRoundWin);
                TerminalUIManager.PlayChime();

                // Banner thresholds scale with the bet. With a bet of 10, wins of 500 or more show
                // the jackpot banner, wins of 200 to 499 show the mega-win banner, and smaller
                // wins only chime.
                if (currentRoundWin >= currentBet * 50)
                    yield return ShowCelebrationBannerRoutine("JACKPOT CATCH!", $"${currentRoundWin} WON!");
                else if (currentRoundWin >= currentBet * 20)
                    yield return ShowCelebrationBannerRoutine("MEGA WIN!", $"${currentRoundWin} WON!");
            }

            if (isFreeSpinsActive)
            {
                // The triggering round does not use up a spin. With 10 spins awarded, the next ten
                // rounds are free spins before the bonus ends.
                if (bonusJustTriggered)
                {
                    bonusJustTriggered = false;
                    statusHintText.text = $"EXPEDITION: {freeSpinsRemaining} SPINS LEFT";
                    yield return new WaitForSeconds(0.8f);
                    // Chains the next free spin as a new coroutine and ends this one. Nothing is
                    // charged, because TriggerSpin is bypassed.
                    StartGameRoutine(RunSpinSequenceRoutine());
                    yield break;
                }
                else
                {
                    totalBonusWin += currentRoundWin;
                    // A free spin is used up only here, after its win is banked. Spins added by a
                    // retrigger or level-up in this round are already in the counter.
                    freeSpinsRemaining--;

                    if (freeSpinsRemaining > 0)
                    {
                        statusHintText.text = $"EXPEDITION: {freeSpinsRemaining} SPINS LEFT (WIN: ${totalBonusWin})";
                        yield return new WaitForSeconds(0.5f);
                        StartGameRoutine(RunSpinSequenceRoutine());
                        yield break;
                    }
                    else
                    {
                        // Ending the bonus hides the meter. Level and catch counts stay as they
                        // are until the next bonus resets them.
                        isFreeSpinsActive = false;
                        levelMeterGO.SetActive(false);
                        yield return ShowCelebrationBannerRoutine("EXPEDITION FINISHED!", $"TOTAL HAUL: ${totalBonusWin}");
                    }
                }
            }

            SetState(GameState.Idle);
            RefreshUI();

            if (isAutoplayActive)
            {
                yield return new WaitForSeconds(0.6f);
                // Checks both conditions again after the delay, because autoplay may have been
                // turned off or another action started in the meantime.
                if (isAutoplayActive && currentState == GameState.Idle)
                {
                    TriggerSpin();
                }
            }
        }

        /// <summary>
        /// Animates one column for spinDuration seconds by sliding it down. Each time it has moved
        /// one row pitch, symbols shift down a row and a fresh random one enters at the top. It
        /// then writes the pre-rolled result, plays the stop sound and bounces the column.
        /// </summary>
        private IEnumerator SpinSingleReelRoutine(int col, float spinDuration, BassSymbol[,] targets, int[,] fishVals)
        {
            RectTransform colRect = reelColumnRects[col];
            float elapsed = 0f;
            // Pixels per second. At 60 frames per second, the normal 1200 moves 20 px a frame, so
            // a shift happens about every fifth frame; turbo's 2200 shifts about every third.
            float scrollSpeed = isTurboActive ? 2200f : 1200f;
            float stepDist = 100f; // rowPitch = 92 + 8 = 100
            float currentOffset = 0f;

            while (elapsed < spinDuration)
            {
                float dt = Time.deltaTime;
                elapsed += dt;
                currentOffset -= scrollSpeed * dt;

                // A while rather than an if, so a long frame that moves more than one pitch
                // performs several shifts and keeps the offset within (-100, 0].
                while (currentOffset <= -stepDist)
                {
                    currentOffset += stepDist;

                    // Shifts from the bottom up, so each row is copied before it is overwritten;
                    // the old bottom symbol drops off.
                    gridSymbols[col, 2] = gridSymbols[col, 1];
                    fishValues[col, 2] = fishValues[col, 1];

                    gridSymbols[col, 1] = gridSymbols[col, 0];
                    fishValues[col, 1] = fishValues[col, 0];

                    gridSymbols[col, 0] = BassCompanyPaytable.GenerateRandomSymbol(isFreeSpinsActive, isAnteActive);
                    fishValues[col, 0] = (gridSymbols[col, 0] == BassSymbol.ScrapFishMoney)
                        ? currentBet * BassCompanyPaytable.RollFishMultiplier() : 0;

                    UpdateTileVisual(col, 0);
                    UpdateTileVisual(col, 1);
                    UpdateTileVisual(col, 2);
                }

                // The column's y follows the offset, so tiles slide down by up to one pitch
                // between shifts and snap back when the symbols move.
                colRect.anchoredPosition = new Vector2(colRect.anchoredPosition.x, currentOffset);
                yield return null;
            }

            // The final symbols replace whatever scrolled in, so the outcome never depends on the
            // animation or the frame rate.
            for (int r = 0; r < GridRows; r++)
            {
                gridSymbols[col, r] = targets[col, r];
                fishValues[col, r] = fishVals[col, r];
                UpdateTileVisual(col, r);
            }

            PlaySound("reel_stop");

            float bounceTime = isTurboActive ? 0.07f : 0.14f;
            float bounceTimer = 0f;
            while (bounceTimer < bounceTime)
            {
                bounceTimer += Time.deltaTime;
                float bProgress = bounceTimer / bounceTime;
                // A sine dip from 0 down to -14 px at the midpoint and back. Progress can
                // overshoot 1 on the last frame, so the position is reset to 0 afterwards.
                float bounceY = -14.0f * Mathf.Sin(bProgress * Mathf.PI);
                colRect.anchoredPosition = new Vector2(colRect.anchoredPosition.x, bounceY);
                yield return null;
            }

            colRect.anchoredPosition = new Vector2(colRect.anchoredPosition.x, 0f);
        }

        /// <summary>
        /// Redraws one cell from gridSymbols and fishValues, and returns early if that tile view
        /// does not exist yet. The cash tag shows the stored fish value and is hidden for every
        /// other symbol.
        /// </summary>
        private void UpdateTileVisual(int c, int r)
        {
            TileView tv = tileViews[c, r];
            if (tv == null) return;

            BassSymbol sym = gridSymbols[c, r];
            string id = BassCompanyPaytable.GetAssetId(sym);
            tv.SymbolImage.sprite = SlotAssets.GetSprite("bass_company", id);
            tv.SymbolImage.gameObject.SetActive(true);

            if (sym == BassSymbol.ScrapFishMoney)
            {
                tv.CashTagGO.SetActive(true);
                tv.CashTagText.text = $"${fishValues[c, r]}";
            }
            else
            {
                tv.CashTagGO.SetActive(false);
            }
        }

        /// <summary>
        /// Lights the first fishermenCollected pills and dims the rest, then sets the badge from
        /// the current level. With 12 or more catches, every pill stays lit.
        /// </summary>
        private void UpdateLevelMeterVisuals()
        {
            for (int i = 0; i < 12; i++)
            {
                if (i < fishermenCollected)
                {
                    progressPills[i].color = new Color(0.2f, 0.95f, 0.85f, 1f);
                }
                else
                {
                    progressPills[i].color = new Color(0.18f, 0.25f, 0.3f, 0.8f);
                }
            }
            int mult = levelMultipliers[currentBonusLevel - 1];
            multiplierBadgeText.text = $"{mult}X";
        }

        /// <summary>
        /// Allowed only while Idle and outside free spins, because the ante both raises
        /// GetTotalSpinCost and changes symbol generation. The icon and the bet display update at
        /// once.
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
        /// Charges 100 times the base bet, for example 1,000 at a bet of 10, then starts a round
        /// that always triggers free spins. The ante surcharge is not added to this price.
        /// </summary>
        private void TriggerBonusBuy()
        {
            if (currentState != GameState.Idle || isFreeSpinsActive) return;

            int cost = currentBet * 100;
            int balance = context.Balance;

            if (balance < cost)
            {
                PlaySound("error_buzz");
                statusHintText.text = "NEED MORE SCRAP FOR BONUS BUY!";
                statusHintText.color = new Color(1f, 0.3f, 0.3f);
                return;
            }

            PlaySound("buy_confirm");
            DeductBalance(cost);
            StartGameRoutine(RunBonusBuySpinRoutine());
        }

        /// <summary>
        /// Rolls a random grid with no reel animation, forces three scatters and reveals the
        /// columns one by one. It then scores lines and runs the scatter check and round end as a
        /// normal spin does. Cash collect is skipped because free spins are not active yet.
        /// </summary>
        private IEnumerator RunBonusBuySpinRoutine()
        {
            SetState(GameState.Spinning);
            currentRoundWin = 0;
            roundWinDisplay.text = "$0";
            PlaySound("spin_loop");
            statusHintText.text = "LAUNCHING EXPEDITION...";

            yield return new WaitForSeconds(0.4f);

            for (int c = 0; c < GridCols; c++)
            {
                for (int r = 0; r < GridRows; r++)
                {
                    gridSymbols[c, r] = BassCompanyPaytable.GenerateRandomSymbol(isFreeSpinsActive, isAnteActive);
                    fishValues[c, r] = (gridSymbols[c, r] == BassSymbol.ScrapFishMoney)
                        ? currentBet * BassCompanyPaytable.RollFishMultiplier() : 0;
                }
            }
            // Three fixed cells become scatters, which guarantees the bonus. If the random roll
            // placed more scatters elsewhere, the count is higher and more spins are awarded, up
            // to 20.
            gridSymbols[0, 1] = BassSymbol.BobberScatter;
            gridSymbols[2, 0] = BassSymbol.BobberScatter;
            gridSymbols[4, 2] = BassSymbol.BobberScatter;

            for (int c = 0; c < GridCols; c++)
            {
                for (int r = 0; r < GridRows; r++)
                {
                    UpdateTileVisual(c, r);
                }
                PlaySound("reel_stop");
                yield return new WaitForSeconds(0.15f);
            }

            // Line wins from the forced grid count toward this round and are credited by
            // FinishRoundRoutine.
            int lineWin = EvaluateLineWins();
            currentRoundWin += lineWin;
            yield return CheckScattersRoutine();
            yield return FinishRoundRoutine();
        }

        /// <summary>
        /// Leaves this game for the one registered as "slots", but only while Idle. With an open
        /// terminal manager it hands the switch to the manager; otherwise it closes itself and
        /// opens that game directly on the same context.
        /// </summary>
        private void SwitchToScrapBandit()
        {
            if (currentState != GameState.Idle) return;
            PlaySound("button_click");

            if (TerminalUIManager.Instance != null && TerminalUIManager.Instance.IsOpen)
            {
                TerminalUIManager.Instance.SwitchGame("slots");
            }
            else
            {
                Close();
                var arcadeGame = GameRegistry.Get("slots");
                if (arcadeGame != null)
                {
                    arcadeGame.Open(context);
                }
            }
        }

        /// <summary>
        /// Allowed in any state; see the turbo field for when the change takes effect.
        /// </summary>
        private void ToggleTurbo()
        {
            isTurboActive = !isTurboActive;
            turboIconImg.color = isTurboActive ? Color.white : new Color(0.5f, 0.5f, 0.5f, 0.8f);
            PlaySound("button_click");
        }

        /// <summary>
        /// Turning autoplay on while Idle spins at once. Turning it off mid-round lets that round
        /// finish and stops before the next spin.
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

        private void ChangeBetStep(int delta)
        {
            if (currentState != GameState.Idle) return;
            SetBet(currentBet + delta);
        }

        /// <summary>
        /// Clamps the bet to MinBet at the bottom and to the lower of MaxBet and the balance at the
        /// top; a balance under MinBet makes the cap MinBet. With a balance of 40, doubling a bet
        /// of 30 gives 60, clamped to 40.
        /// </summary>
        private void SetBet(int newBet)
        {
            if (currentState != GameState.Idle) return;
            int maxPossible = Mathf.Max(MinBet, context.Balance);
            currentBet = Mathf.Clamp(newBet, MinBet, Mathf.Min(MaxBet, maxPossible));
            PlaySound("button_click");
            RefreshUI();
        }

        /// <summary>
        /// Free spins cost nothing. With ante on, the cost is 125% of the bet rounded up: a bet of
        /// 10 costs 13, and a bet of 5 costs 7 (6.25 rounded up).
        /// </summary>
        private int GetTotalSpinCost()
        {
            if (isFreeSpinsActive) return 0;
            return isAnteActive ? Mathf.CeilToInt(currentBet * 1.25f) : currentBet;
        }

        /// <summary>
        /// Every state change refreshes the controls, which is what keeps them disabled for the
        /// whole round.
        /// </summary>
        private void SetState(GameState newState)
        {
            currentState = newState;
            RefreshUI();
        }

        /// <summary>
        /// Syncs every control from the current state and can be called any number of times. Null
        /// checks skip controls that do not exist. The bet display shows the cost per spin, so
        /// during free spins it reads $0.
        /// </summary>
        private void RefreshUI()
        {
            bool idle = currentState == GameState.Idle;

            if (betDisplay != null)
            {
                int cost = GetTotalSpinCost();
                betDisplay.text = isAnteActive ? $"${cost} (FLARE)" : $"${cost}";
                betDisplay.fontSize = isAnteActive ? 15 : 19;
                betDisplay.alignment = TextAlignmentOptions.Center;
            }

            if (bonusBuyCostText != null) bonusBuyCostText.text = $"Cost: ${currentBet * 100} (100x Bet)";

            if (spinButtonImg != null)
            {
                spinButtonImg.sprite = SlotAssets.GetSprite("shared", idle ? "spin_button_normal" : "spin_button_disabled");
            }

            if (spinButton != null) spinButton.interactable = idle;
            // Ante, bonus buy and slot switch also stay locked for the whole bonus.
            if (anteButton != null) anteButton.interactable = idle && !isFreeSpinsActive;
            if (bonusBuyButton != null) bonusBuyButton.interactable = idle && !isFreeSpinsActive;
            if (switchSlotButton != null) switchSlotButton.interactable = idle && !isFreeSpinsActive;
            if (decBtn != null) decBtn.interactable = idle;
            if (incBtn != null) incBtn.interactable = idle;
            if (halfBtn != null) halfBtn.interactable = idle;
            if (doubleBtn != null) doubleBtn.interactable = idle;
            if (minBtn != null) minBtn.interactable = idle;
            if (maxBtn != null) maxBtn.interactable = idle;
            if (chipButtons != null)
            {
                foreach (var cb in chipButtons)
                {
                    if (cb != null) cb.interactable = idle;
                }
            }
        }

        /// <summary>
        /// Shows the shared banner for two seconds. Callers yield on it, so the round pauses
        /// meanwhile, and each call overwrites the banner's text.
        /// </summary>
        private IEnumerator ShowCelebrationBannerRoutine(string title, string subtitle)
        {
            celebrationTitle.text = title;
            celebrationSubtitle.text = subtitle;
            celebrationBannerGO.SetActive(true);
            yield return new WaitForSeconds(2f);
            celebrationBannerGO.SetActive(false);
        }

        /// <summary>
        /// Moves the text back to the grid centre and starts a 1.3 s timer. Tick then drifts it up
        /// at 45 px/s, about 58 px in total, and hides it; a new call restarts it.
        /// </summary>
        private void ShowFloatingCollect(string text)
        {
            if (floatingCollectText == null) return;
            floatingCollectText.text = text;
            floatingCollectRect.anchoredPosition = Vector2.zero;
            floatingCollectText.gameObject.SetActive(true);
            floatingCollectTimer = 1.3f;
        }

        /// <summary>
        /// Stops round coroutines through the root's MonoBehaviour host, stops audio and destroys
        /// the root with all its UI. A second call does nothing, because rootGO has been nulled.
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
        /// Called by the host each frame. It handles keys and moves the floating text, which no
        /// coroutine animates.
        /// </summary>
        public void Tick()
        {
            HandleKeyboardInput();
            if (floatingCollectTimer > 0)
            {
                floatingCollectTimer -= Time.deltaTime;
                if (floatingCollectRect != null)
                {
                    floatingCollectRect.anchoredPosition += new Vector2(0, 45f * Time.deltaTime);
                }
                if (floatingCollectTimer <= 0 && floatingCollectText != null)
                {
                    floatingCollectText.gameObject.SetActive(false);
                }
            }
        }

        public void ResolveRound(TerminalRound round) { }

        /// <summary>
        /// Uses the Input System's current keyboard and does nothing without one. Escape returns to
        /// the menu only while Idle and skips the other keys for that frame; the other keys call
        /// the same handlers as the buttons, which run their own state checks.
        /// </summary>
        private void HandleKeyboardInput()
        {
            var kb = UnityEngine.InputSystem.Keyboard.current;
            if (kb == null) return;

            if (kb.escapeKey.wasPressedThisFrame)
            {
                if (currentState == GameState.Idle)
                {
                    context?.OnBackToMenu?.Invoke();
                }
                return;
            }

            if (kb.spaceKey.wasPressedThisFrame)
            {
                if (currentState == GameState.Idle)
                {
                    TriggerSpin();
                }
            }

            if (kb.tabKey.wasPressedThisFrame)
            {
                SwitchToScrapBandit();
            }

            if (kb.tKey.wasPressedThisFrame)
            {
                ToggleTurbo();
            }

            if (kb.aKey.wasPressedThisFrame)
            {
                ToggleAnteBet();
            }
        }

        /// <summary>
        /// Lowers the held scrap's value, never below 0. Without held scrap, no charge is taken.
        /// </summary>
        private void DeductBalance(int amount)
        {
            var scrap = context?.HeldScrap;
            if (scrap != null)
            {
                int newVal = Mathf.Max(0, scrap.scrapValue - amount);
                scrap.SetScrapValue(newVal);
            }
        }

        /// <summary>
        /// Adds the win to the held scrap's value. Without held scrap, nothing is credited.
        /// </summary>
        private void CreditBalance(int amount)
        {
            var scrap = context?.HeldScrap;
            if (scrap != null)
            {
                int newVal = scrap.scrapValue + amount;
                scrap.SetScrapValue(newVal);
            }
        }

        /// <summary>
        /// Missing clips, a missing audio source and any exception from the lookup or playback are
        /// all ignored, so sound never interrupts a round.
        /// </summary>
        private void PlaySound(string soundId)
        {
            try
            {
                var clip = SlotAssets.GetSound(soundId);
                if (clip != null && audioSource != null)
                {
                    audioSource.PlayOneShot(clip);
                }
            }
            catch { }
        }

        /// <summary>
        /// Coroutines need a MonoBehaviour, so the first call adds an empty one to the root and
        /// later calls reuse it. Without a root, nothing starts.
        /// </summary>
        private void StartGameRoutine(IEnumerator routine)
        {
            if (rootGO != null)
            {
                MonoBehaviour mb = rootGO.GetComponent<MonoBehaviour>();
                if (mb == null) mb = rootGO.AddComponent<EmptyMonoBehaviour>();
                activeGameCoroutine = mb.StartCoroutine(routine);
            }
        }

        /// <summary>
        /// Exists only to host coroutines on the root object.
        /// </summary>
        private class EmptyMonoBehaviour : MonoBehaviour { }

        // --- UI BUILDER METHODS ---

        private RectTransform CreateCard(RectTransform parent, string name, Vector2 pos, Vector2 size)
        {
            // Cards are anchored and pivoted at the parent's top centre, so pos is measured down
            // from the top edge; (0, -44) sits 44 px below it.
            GameObject card = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Outline));
            card.transform.SetParent(parent, false);
            RectTransform rt = card.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0.5f, 1);
            rt.anchorMax = new Vector2(0.5f, 1);
            rt.pivot = new Vector2(0.5f, 1);
            rt.anchoredPosition = pos;
            rt.sizeDelta = size;

            Image img = card.GetComponent<Image>();
            img.sprite = ArcadeUISprites.GetCardBgSprite();
            img.type = Image.Type.Sliced;
            img.color = new Color(0.1f, 0.14f, 0.18f, 0.9f);

            Outline outline = card.GetComponent<Outline>();
            outline.effectColor = new Color(0.15f, 0.5f, 0.45f, 0.6f);
            outline.effectDistance = new Vector2(1, -1);
            return rt;
        }

        /// <summary>
        /// Anchor and pivot are the same point, so pos is an offset from that point of the parent.
        /// </summary>
        private RectTransform CreatePill(RectTransform parent, string name, Vector2 anchor, Vector2 pos, Vector2 size)
        {
            GameObject pill = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Outline));
            pill.transform.SetParent(parent, false);
            RectTransform rt = pill.GetComponent<RectTransform>();
            rt.anchorMin = anchor;
            rt.anchorMax = anchor;
            rt.pivot = anchor;
            rt.anchoredPosition = pos;
            rt.sizeDelta = size;

            Image img = pill.GetComponent<Image>();
            img.sprite = ArcadeUISprites.GetCardBgSprite();
            img.type = Image.Type.Sliced;
            img.color = new Color(0.04f, 0.08f, 0.1f, 0.95f);

            Outline outline = pill.GetComponent<Outline>();
            outline.effectColor = new Color(0.2f, 0.7f, 0.6f, 0.8f);
            outline.effectDistance = new Vector2(1.5f, -1.5f);
            return rt;
        }

        /// <summary>
        /// Anchor also serves as the pivot, as in the other builders. Word wrapping is off, so text
        /// longer than sizeDelta overflows instead of wrapping.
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
            var tmpFont = TerminalUIManager.GetGameTMPFont();
            if (tmpFont != null) tmp.font = tmpFont;
            tmp.text = text;
            tmp.fontSize = size;
            tmp.color = color;
            tmp.fontStyle = style;
            tmp.alignment = align;
            tmp.enableWordWrapping = false;
            return tmp;
        }

        /// <summary>
        /// Builds a styled button and wraps onClick in a listener that tolerates null. A bold label
        /// the size of the button is added only when text is non-empty.
        /// </summary>
        private Button CreateButton(RectTransform parent, string name, string text, Vector2 anchor, Vector2 pos, Vector2 size, Action onClick, float fontSize = 14)
        {
            GameObject btnGO = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Button), typeof(Outline));
            btnGO.transform.SetParent(parent, false);
            RectTransform rt = btnGO.GetComponent<RectTransform>();
            rt.anchorMin = anchor;
            rt.anchorMax = anchor;
            rt.pivot = anchor;
            rt.anchoredPosition = pos;
            rt.sizeDelta = size;

            Image img = btnGO.GetComponent<Image>();
            img.sprite = ArcadeUISprites.GetCardBgSprite();
            img.type = Image.Type.Sliced;
            img.color = new Color(0.12f, 0.22f, 0.26f, 1f); // Rich steel-teal finish

            Outline outline = btnGO.GetComponent<Outline>();
            outline.effectColor = new Color(0.25f, 0.65f, 0.6f, 0.8f);
            outline.effectDistance = new Vector2(1, -1);

            Button btn = btnGO.GetComponent<Button>();
            btn.onClick.AddListener(() => onClick?.Invoke());

            if (!string.IsNullOrEmpty(text))
            {
                CreateLabel(rt, text, fontSize, Color.white, new Vector2(0.5f, 0.5f), Vector2.zero, size, FontStyles.Bold, TextAlignmentOptions.Center);
            }

            return btn;
        }

        /// <summary>
        /// Adds one EventTrigger entry that forwards events of the given type to action.
        /// </summary>
        private void AddTrigger(EventTrigger trigger, EventTriggerType type, Action<BaseEventData> action)
        {
            EventTrigger.Entry entry = new EventTrigger.Entry { eventID = type };
            entry.callback.AddListener((data) => action(data));
            trigger.triggers.Add(entry);
        }
    }
}
