/*
 * Runs a Plinko screen inside a terminal session. It builds a two-panel UI: bet, risk, row and
 * ball-count controls on the left, and a peg pyramid over multiplier buckets on the right. Drop
 * requests go out through the session's terminal, and balls are animated only when the terminal
 * raises its Plinko drop events. Each event carries a path bitmask whose set bits count right
 * turns, and that count picks the bucket and its PlinkoPaytable multiplier. Landing events supply
 * the payout shown in the stats and the popup. Open builds the UI and subscribes to the terminal
 * events that Close removes, and Tick advances input, queued spawns and every animation timer by
 * Time.deltaTime.
 */
using System;
using System.Collections.Generic;
using GameNetcodeStuff;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LethalCasinoExtended.Games
{
    public class PlinkoGame : IArcadeGame
    {
        public string Id => "plinko";
        public string DisplayName => "PLINKO";
        public string Description => "Drop chips down the peg pyramid for multiplier drops.";
        public Sprite? Icon => ArcadeUISprites.GetGameIconSprite("plinko");
        public bool IsImplemented => true;

        /// <summary>
        /// Set by Open and null before it. BuildUI parents everything under its ContentRoot, and
        /// drop requests and the back-to-menu action go through it.
        /// </summary>
        private TerminalContext? context;
        private GameObject? rootGO;
        /// <summary>
        /// Read once in Open. Every panel color, selection highlight and text color later set by
        /// the Refresh methods comes from this value.
        /// </summary>
        private UITheme theme;

        // Left panel UI components
        private RectTransform? leftPanelRect;
        private TextMeshProUGUI? betAmountDisplay;
        private TextMeshProUGUI? balanceWarningText;
        private Button? betDecBtn;
        private Button? betIncBtn;
        /// <summary>
        /// One button per chip preset, in the order 5, 10, 25, 50, 100. Each button calls SetBet
        /// with its own value.
        /// </summary>
        private Button[]? chipButtons;
        private Button? halfBtn;
        private Button? doubleBtn;
        private Button? minBtn;
        private Button? maxBtn;

        /// <summary>
        /// The risk, row and ball-count widgets are kept in parallel arrays with one entry per
        /// option. The Refresh methods restyle the selected entry by index, so each array's size
        /// must match the number of options built in BuildLeftPanelControls.
        /// </summary>
        private Button[] riskButtons = new Button[3];
        private TextMeshProUGUI[] riskButtonTexts = new TextMeshProUGUI[3];
        private Outline[] riskButtonOutlines = new Outline[3];
        private Image[] riskButtonBgs = new Image[3];

        private Button[] rowButtons = new Button[5];
        private TextMeshProUGUI[] rowButtonTexts = new TextMeshProUGUI[5];
        private Outline[] rowButtonOutlines = new Outline[5];
        private Image[] rowButtonBgs = new Image[5];
        /// <summary>
        /// Row options in button order. The S and Down keys cycle through them in this order. The
        /// five row widget arrays are sized to match its length.
        /// </summary>
        private readonly int[] availableRows = new int[] { 8, 10, 12, 14, 16 };

        // Drop count UI components
        private Button[] dropCountButtons = new Button[5];
        private TextMeshProUGUI[] dropCountTexts = new TextMeshProUGUI[5];
        private Outline[] dropCountOutlines = new Outline[5];
        private Image[] dropCountBgs = new Image[5];
        /// <summary>
        /// Ball-count options, cycled by the E key. The chosen count multiplies the cost checked in
        /// RefreshButtons and the max win shown in RefreshStats.
        /// </summary>
        private readonly int[] availableDropCounts = new int[] { 1, 5, 10, 15, 20 };
        private int currentDropCount = 1;

        private TextMeshProUGUI? maxWinText;
        private TextMeshProUGUI? totalDropsText;
        private TextMeshProUGUI? lastPayoutText;
        private Button? dropButton;
        private TextMeshProUGUI? dropButtonText;
        private Outline? dropButtonBorder;
        private Outline? dropButtonGlow;

        // Right board UI components
        private RectTransform? rightBoardRect;
        private TextMeshProUGUI? boardTopHintText;

        private RectTransform? playfieldContainer;
        /// <summary>
        /// RebuildPegsAndBuckets repopulates these views whenever rows or risk change.
        /// TriggerPegHit searches pegViews by row and column, and landing events index bucketViews
        /// by bucket number.
        /// </summary>
        private readonly List<PegView> pegViews = new List<PegView>();
        private readonly List<BucketView> bucketViews = new List<BucketView>();
        /// <summary>
        /// Balls that are falling or fading out. Tick removes a ball 0.25 seconds after it reaches
        /// its bucket.
        /// </summary>
        private readonly List<ActiveBall> activeBalls = new List<ActiveBall>();

        private TextMeshProUGUI? floatingPopupText;
        private RectTransform? floatingPopupRect;
        /// <summary>
        /// Seconds left in the popup's 1.2-second rise and fade. Zero means the popup is idle.
        /// </summary>
        private float floatingPopupTimer = 0f;

        // Wagering settings
        private int currentBet = 5;
        private int currentRows = 10;
        private int currentRisk = 1; // 0=LOW, 1=MEDIUM, 2=HIGH
        /// <summary>
        /// Next unused drop id. Each click reserves a block of currentDropCount ids starting here.
        /// </summary>
        private int nextDropId = 1;

        /// <summary>
        /// Counts balls reported by the network drop events, not button presses.
        /// </summary>
        private int totalDropsCount = 0;
        private int lastPayoutAmount = 0;
        /// <summary>
        /// Stays at zero until the first landing event. While it is zero, RefreshStats shows "--"
        /// instead of a payout.
        /// </summary>
        private float lastMultiplierValue = 0f;
        /// <summary>
        /// Seconds left before another drop request is accepted. It is set to 0.2 on each accepted
        /// click and counted down in Tick.
        /// </summary>
        private float dropDebounceTimer = 0f;
        /// <summary>
        /// Balls from a mass drop that wait for their staggered Delay before Tick spawns them.
        /// </summary>
        private readonly List<QueuedBallSpawn> spawnQueue = new List<QueuedBallSpawn>();

        // Layout dimensions
        private const float BoardWidth = 648f;
        private const float BoardHeight = 480f;
        private const float BucketHeight = 34f;
        private const float PegAreaTop = 445f;
        /// <summary>
        /// Used only as the popup's y position when a landing reports a bucket index outside the
        /// current bucket list.
        /// </summary>
        private const float PegAreaBottom = 60f;

        /// <summary>
        /// The terminal's own AudioSource, reused or added in Open. Both sound methods set its
        /// shared pitch just before each one-shot.
        /// </summary>
        private AudioSource? audioSource;
        private AudioClip? clickClip;

        /// <summary>
        /// One peg in the pyramid. Col counts from the left of its row, matching the column index
        /// the ball path math uses. FlashTimer counts down from 0.22 after a hit.
        /// </summary>
        private class PegView
        {
            public int Row;
            public int Col;
            public Vector2 LocalPos;
            public GameObject? RootGO;
            public RectTransform? Rect;
            public Image? Image;
            public float FlashTimer = 0f;
        }

        /// <summary>
        /// One multiplier bucket, where Index runs left to right from 0. PulseTimer counts down
        /// from 0.65 after a landing.
        /// </summary>
        private class BucketView
        {
            public int Index;
            public float Multiplier;
            public GameObject? RootGO;
            public RectTransform? Rect;
            public Image? Background;
            public Outline? Border;
            public TextMeshProUGUI? Label;
            public float PulseTimer = 0f;
        }

        /// <summary>
        /// A ball in flight. It keeps its own bet, rows, risk and path, so changing the row setting
        /// mid-flight does not change its route. Its position is recomputed each frame from Elapsed
        /// / TotalDuration. FinalBucket is the count of right turns, and Payout is computed
        /// locally, while the stats shown come from the landing event.
        /// </summary>
        private class ActiveBall
        {
            public int DropId;
            public int Bet;
            public int Rows;
            public int Risk;
            public int PathBits;
            public float Elapsed;
            public float TotalDuration;
            public GameObject? RootGO;
            public RectTransform? Rect;
            public Image? Image;
            public CanvasGroup? CanvasGrp;
            /// <summary>
            /// Highest peg row already flashed for this ball. -1 means none yet.
            /// </summary>
            public int CurrentBounceStep = -1;

            public int FinalBucket;
            public float Multiplier;
            public int Payout;
            public bool HasLanded;
        }

        /// <summary>
        /// A pending mass-drop ball. Tick subtracts frame time from Delay and spawns the ball once
        /// Delay reaches zero.
        /// </summary>
        private class QueuedBallSpawn
        {
            public int DropId;
            public int Bet;
            public int Rows;
            public int Risk;
            public int PathBits;
            public float Delay;
        }

        /// <summary>
        /// Refreshes must come after BuildUI, because they write into the widgets it creates.
        /// RebuildPegsAndBuckets also reads playfieldContainer's size, so it needs the board to
        /// exist.
        /// </summary>
        public void Open(TerminalContext ctx)
        {
            context = ctx;
            // Without a TerminalUIManager, a theme is created from a fixed accent color so the
            // panels still get colors.
            theme = TerminalUIManager.Instance != null ? TerminalUIManager.Instance.CurrentTheme : UITheme.Create(new Color(1f, 0.2f, 0.55f));
            var term = context?.Session?.Terminal;
            int termIdx = term != null ? term.TerminalIndex : 0;
            Plugin.Logger?.LogInfo($"[PlinkoGame] Opening Plinko on terminal {termIdx} (accent={theme.Accent})");

            var mgr = TerminalUIManager.Instance;
            mgr?.SetHeaderTitle(DisplayName, theme.Accent);
            UpdateFooterHints();

            // Reuses the terminal's AudioSource if it has one, or adds one. playOnAwake off keeps
            // it silent until a one-shot is played, and spatialBlend 0 makes it a 2D source, so
            // its volume does not depend on listener position.
            if (term != null)
            {
                audioSource = term.GetComponent<AudioSource>();
                if (audioSource == null)
                {
                    audioSource = term.gameObject.AddComponent<AudioSource>();
                }
                audioSource.playOnAwake = false;
                audioSource.spatialBlend = 0f;
            }

            BuildUI();

            // Listen to network events
            if (term != null)
            {
                // These three handlers are the only path by which balls appear and payouts are
                // shown. Close unsubscribes the same three methods, so each subscription here
                // needs a matching removal there.
                term.OnPlinkoBallDropped += HandleBallDroppedNetwork;
                term.OnPlinkoMassDropped += HandleMassDroppedNetwork;
                term.OnPlinkoBallLanded += HandleBallLandedNetwork;
            }

            // Applies the default risk, row and ball-count selection to the freshly built widgets.
            // It then builds the default 10-row pyramid and fills the stats and drop button from
            // the current bet and held item.
            RefreshRiskAndRowButtons();
            RefreshDropCountButtons();
            RebuildPegsAndBuckets();
            RefreshStats();
            RefreshButtons();
        }

        /// <summary>
        /// Unsubscribes first, so a late network event cannot spawn a ball into a board that is
        /// being torn down.
        /// </summary>
        public void Close()
        {
            Plugin.Logger?.LogInfo("[PlinkoGame] Closing Plinko");

            var term = context?.Session?.Terminal;
            if (term != null)
            {
                term.OnPlinkoBallDropped -= HandleBallDroppedNetwork;
                term.OnPlinkoMassDropped -= HandleMassDroppedNetwork;
                term.OnPlinkoBallLanded -= HandleBallLandedNetwork;
            }

            // Clearing the queue stops any mass-drop balls that have not spawned yet. Balls
            // already spawned are destroyed one by one before their list is emptied.
            spawnQueue.Clear();
            foreach (var ball in activeBalls)
            {
                if (ball.RootGO != null)
                {
                    UnityEngine.Object.Destroy(ball.RootGO);
                }
            }
            activeBalls.Clear();

            // Pegs and buckets are children of the playfield under rootGO, so destroying rootGO
            // removes their objects. Only the lists that reference them need clearing here.
            pegViews.Clear();
            bucketViews.Clear();

            if (rootGO != null)
            {
                UnityEngine.Object.Destroy(rootGO);
                rootGO = null;
            }
        }

        public void ResolveRound(TerminalRound round)
        {
        }

        // ----------------------------------------------------------------------
        // UI BUILD PHASE
        // ----------------------------------------------------------------------

        private void BuildUI()
        {
            // The root fills ContentRoot with zero offsets. Both panels are anchored inside it as
            // fractions of its size, so they scale with the terminal screen.
            rootGO = new GameObject("PlinkoRoot", typeof(RectTransform));
            rootGO.transform.SetParent(context.ContentRoot, false);
            var rootRect = rootGO.GetComponent<RectTransform>();
            rootRect.anchorMin = Vector2.zero;
            rootRect.anchorMax = Vector2.one;
            rootRect.offsetMin = Vector2.zero;
            rootRect.offsetMax = Vector2.zero;

            // Left Control Panel
            var leftPanelGO = new GameObject("LeftPanel", typeof(RectTransform), typeof(Image), typeof(Outline));
            leftPanelGO.transform.SetParent(rootRect, false);
            leftPanelRect = leftPanelGO.GetComponent<RectTransform>();
            leftPanelRect.anchorMin = new Vector2(0f, 0f);
            // The left panel's right anchor at 0.35 equals the right board's left anchor. Combined
            // with the -6 and +6 offsets, this leaves a 12-unit gap between them.
            leftPanelRect.anchorMax = new Vector2(0.35f, 1f);
            leftPanelRect.offsetMin = new Vector2(10f, 10f);
            leftPanelRect.offsetMax = new Vector2(-6f, -10f);

            var leftBg = leftPanelGO.GetComponent<Image>();
            leftBg.color = theme.PanelBg;
            var leftOutline = leftPanelGO.GetComponent<Outline>();
            leftOutline.effectColor = theme.AccentDim;
            leftOutline.effectDistance = new Vector2(1.5f, -1.5f);

            // Left controls are built before the right board. The right board's playfield must
            // exist before Open calls RebuildPegsAndBuckets.
            BuildLeftPanelControls(leftPanelRect);

            // Right Game Board Panel
            var rightBoardGO = new GameObject("RightBoard", typeof(RectTransform), typeof(Image), typeof(Outline));
            rightBoardGO.transform.SetParent(rootRect, false);
            rightBoardRect = rightBoardGO.GetComponent<RectTransform>();
            rightBoardRect.anchorMin = new Vector2(0.35f, 0f);
            rightBoardRect.anchorMax = new Vector2(1f, 1f);
            rightBoardRect.offsetMin = new Vector2(6f, 10f);
            rightBoardRect.offsetMax = new Vector2(-10f, -10f);

            var rightBg = rightBoardGO.GetComponent<Image>();
            rightBg.color = theme.PanelBg;
            var rightOutline = rightBoardGO.GetComponent<Outline>();
            rightOutline.effectColor = theme.AccentDim;
            rightOutline.effectDistance = new Vector2(1.5f, -1.5f);

            BuildRightBoard(rightBoardRect);
        }

        private void BuildLeftPanelControls(RectTransform parent)
        {
            // All left-panel controls hang from the panel's top-center anchor at fixed negative y
            // offsets. The drop button and balance warning anchor to the bottom instead, so they
            // stay pinned there whatever the panel height.
            var font = TerminalUIManager.GetGameTMPFont();

            // Bet Amount Section
            CreateLabel(parent, "BET AMOUNT", 14f, theme.TextSecondary, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f),
                new Vector2(0, -18f), new Vector2(320f, 16f), TextAlignmentOptions.Center);

            float betRowY = -44f;
            // The minus and plus buttons step the bet by 5 through AdjustBet. RefreshButtons
            // disables each one once the bet reaches the matching limit.
            var betDec = CreateButton(parent, "-", 22f, theme.TextPrimary, theme.TileBg, theme.AccentDim,
                new Vector2(0.5f, 1f), new Vector2(-96f, betRowY), new Vector2(44f, 30f), () => AdjustBet(-5));
            betDecBtn = betDec;

            var amountPillGO = CreatePill(parent, theme.TileBgSelected, theme.Accent, new Vector2(0.5f, 1f),
                new Vector2(0, betRowY), new Vector2(128f, 30f));
            var amtRect = amountPillGO.GetComponent<RectTransform>();
            betAmountDisplay = CreateLabel(amtRect, $"${currentBet}", 20f, theme.Gold, new Vector2(0.5f, 0.5f),
                new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(120f, 28f), TextAlignmentOptions.Center, bold: true);

            var betInc = CreateButton(parent, "+", 22f, theme.TextPrimary, theme.TileBg, theme.AccentDim,
                new Vector2(0.5f, 1f), new Vector2(96f, betRowY), new Vector2(44f, 30f), () => AdjustBet(5));
            betIncBtn = betInc;

            // Chip preset row
            float chipRowY = -78f;
            int[] chips = new int[] { 5, 10, 25, 50, 100 };
            chipButtons = new Button[chips.Length];
            float chipW = 58f;
            float chipSpacing = 64f;
            // With a spacing of 64 and a start of -128, the five chips sit at x = -128, -64, 0, 64
            // and 128, centered on the panel.
            float chipStartX = -chipSpacing * 2;

            for (int i = 0; i < chips.Length; i++)
            {
                // The value is copied into a per-iteration local so each click lambda keeps its
                // own chip amount. A lambda capturing the for-loop variable i would see its final
                // value instead.
                int val = chips[i];
                float px = chipStartX + i * chipSpacing;
                chipButtons[i] = CreateButton(parent, $"{val}", 15f, theme.TextPrimary, theme.TileBg, theme.AccentDim,
                    new Vector2(0.5f, 1f), new Vector2(px, chipRowY), new Vector2(chipW, 26f), () => SetBet(val));
            }

            // 1/2, 2x, Min, Max Row
            float bounceRowY = -108f;
            halfBtn = CreateButton(parent, "1/2", 14f, theme.TextSecondary, theme.TileBg, theme.AccentDim,
                new Vector2(0.5f, 1f), new Vector2(-114f, bounceRowY), new Vector2(68f, 24f), () => HalveBet());
            doubleBtn = CreateButton(parent, "2X", 14f, theme.TextSecondary, theme.TileBg, theme.AccentDim,
                new Vector2(0.5f, 1f), new Vector2(-38f, bounceRowY), new Vector2(68f, 24f), () => DoubleBet());
            minBtn = CreateButton(parent, "MIN", 14f, theme.TextSecondary, theme.TileBg, theme.AccentDim,
                new Vector2(0.5f, 1f), new Vector2(38f, bounceRowY), new Vector2(68f, 24f), () => {
                    // MIN and MAX read the config when clicked rather than when built, so they
                    // always match the limits SetBet clamps to.
                    int minVal = Plugin.TerminalConfig != null ? Plugin.TerminalConfig.MinBet.Value : 5;
                    SetBet(minVal);
                });
            maxBtn = CreateButton(parent, "MAX", 14f, theme.TextSecondary, theme.TileBg, theme.AccentDim,
                new Vector2(0.5f, 1f), new Vector2(114f, bounceRowY), new Vector2(68f, 24f), () => {
                    int maxVal = Plugin.TerminalConfig != null ? Plugin.TerminalConfig.MaxBet.Value : 100;
                    SetBet(maxVal);
                });

            // Risk Selector
            float riskLabelY = -138f;
            CreateLabel(parent, "RISK LEVEL", 14f, theme.TextSecondary, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f),
                new Vector2(0, riskLabelY), new Vector2(320f, 16f), TextAlignmentOptions.Center);

            float riskRowY = -162f;
            string[] riskNames = new string[] { "LOW", "MEDIUM", "HIGH" };
            float riskButtonWidth = 100f;
            float riskSpacing = 106f;

            for (int i = 0; i < 3; i++)
            {
                // Copied for the same reason as val above: each listener must keep its own risk
                // index.
                int riskIndex = i;
                // (i - 1) * 106 places LOW, MEDIUM and HIGH at x = -106, 0 and 106.
                float px = (i - 1) * riskSpacing;
                var riskGO = CreatePill(parent, theme.TileBg, theme.AccentDim, new Vector2(0.5f, 1f),
                    new Vector2(px, riskRowY), new Vector2(riskButtonWidth, 26f));
                // The Button is added to a plain pill, with no ColorBlock changes. The selected
                // look comes entirely from RefreshRiskAndRowButtons recoloring the pill's Image,
                // Outline and label.
                var btn = riskGO.AddComponent<Button>();
                btn.onClick.AddListener(() => SetRisk(riskIndex));

                riskButtons[i] = btn;
                riskButtonBgs[i] = riskGO.GetComponent<Image>();
                riskButtonOutlines[i] = riskGO.GetComponent<Outline>();
                riskButtonTexts[i] = CreateLabel(riskGO.GetComponent<RectTransform>(), riskNames[i], 15f, theme.TextSecondary, new Vector2(0.5f, 0.5f),
                    new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(riskButtonWidth, 24f), TextAlignmentOptions.Center, bold: true);
            }

            // Rows Selector
            float rowsLabelY = -194f;
            CreateLabel(parent, "ROWS", 14f, theme.TextSecondary, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f),
                new Vector2(0, rowsLabelY), new Vector2(320f, 16f), TextAlignmentOptions.Center);

            float rowSelY = -218f;
            float rowButtonWidth = 58f;
            float rowSpacing = 64f;

            for (int i = 0; i < availableRows.Length; i++)
            {
                int rCount = availableRows[i];
                // Same five-slot layout as the chips: x = -128, -64, 0, 64, 128 for rows 8 to 16.
                float px = (-rowSpacing * 2) + (i * rowSpacing);
                var rowGO = CreatePill(parent, theme.TileBg, theme.AccentDim, new Vector2(0.5f, 1f),
                    new Vector2(px, rowSelY), new Vector2(rowButtonWidth, 26f));
                var btn = rowGO.AddComponent<Button>();
                btn.onClick.AddListener(() => SetRows(rCount));

                rowButtons[i] = btn;
                rowButtonBgs[i] = rowGO.GetComponent<Image>();
                rowButtonOutlines[i] = rowGO.GetComponent<Outline>();
                rowButtonTexts[i] = CreateLabel(rowGO.GetComponent<RectTransform>(), $"{rCount}", 15f, theme.TextSecondary,
                    new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(rowButtonWidth, 24f), TextAlignmentOptions.Center, bold: true);
            }

            // Drop Count Section
            float countLabelY = -250f;
            CreateLabel(parent, "BALL COUNT", 14f, theme.TextSecondary, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f),
                new Vector2(0, countLabelY), new Vector2(320f, 16f), TextAlignmentOptions.Center);

            float countRowY = -274f;
            float countButtonWidth = 58f;
            float countSpacing = 64f;

            for (int i = 0; i < availableDropCounts.Length; i++)
            {
                int dCount = availableDropCounts[i];
                // Ball-count pills use the same five positions. SetDropCount receives the captured
                // count, not the slot index.
                float px = (-countSpacing * 2) + (i * countSpacing);
                var countGO = CreatePill(parent, theme.TileBg, theme.AccentDim, new Vector2(0.5f, 1f),
                    new Vector2(px, countRowY), new Vector2(countButtonWidth, 26f));
                var btn = countGO.AddComponent<Button>();
                btn.onClick.AddListener(() => SetDropCount(dCount));

                dropCountButtons[i] = btn;
                dropCountBgs[i] = countGO.GetComponent<Image>();
                dropCountOutlines[i] = countGO.GetComponent<Outline>();
                dropCountTexts[i] = CreateLabel(countGO.GetComponent<RectTransform>(), $"{dCount}", 15f, theme.TextSecondary,
                    new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(countButtonWidth, 24f), TextAlignmentOptions.Center, bold: true);
            }

            // Stats Panel
            var statsPanelGO = CreatePill(parent, theme.TileBg, theme.AccentDim, new Vector2(0.5f, 1f),
                new Vector2(0f, -304f), new Vector2(328f, 96f), new Vector2(0.5f, 1f));
            var statsRect = statsPanelGO.GetComponent<RectTransform>();

            CreateLabel(statsRect, "GAME STATS", 14f, theme.Accent, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0, -14f), new Vector2(300f, 16f), TextAlignmentOptions.Center, bold: true, pivot: new Vector2(0.5f, 0.5f));
            CreateLabel(statsRect, "MAX WIN:", 14f, theme.TextSecondary, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(16, -36f), new Vector2(110, 18f), TextAlignmentOptions.Left, pivot: new Vector2(0f, 0.5f));
            maxWinText = CreateLabel(statsRect, "76.0x ($380)", 15f, theme.Gold, new Vector2(1f, 1f), new Vector2(1f, 1f), new Vector2(-16, -36f), new Vector2(160, 18f), TextAlignmentOptions.Right, bold: true, pivot: new Vector2(1f, 0.5f));

            CreateLabel(statsRect, "TOTAL DROPS:", 14f, theme.TextSecondary, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(16, -56f), new Vector2(110, 18f), TextAlignmentOptions.Left, pivot: new Vector2(0f, 0.5f));
            totalDropsText = CreateLabel(statsRect, "0", 15f, theme.TextPrimary, new Vector2(1f, 1f), new Vector2(1f, 1f), new Vector2(-16, -56f), new Vector2(160, 18f), TextAlignmentOptions.Right, bold: true, pivot: new Vector2(1f, 0.5f));

            CreateLabel(statsRect, "LAST WIN:", 14f, theme.TextSecondary, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(16, -76f), new Vector2(110, 18f), TextAlignmentOptions.Left, pivot: new Vector2(0f, 0.5f));
            lastPayoutText = CreateLabel(statsRect, "--", 15f, theme.Mint, new Vector2(1f, 1f), new Vector2(1f, 1f), new Vector2(-16, -76f), new Vector2(160, 18f), TextAlignmentOptions.Right, bold: true, pivot: new Vector2(1f, 0.5f));

            // Balance warning text
            balanceWarningText = CreateLabel(parent, "", 14f, new Color(1f, 0.35f, 0.35f, 1f), new Vector2(0.5f, 0f), new Vector2(0.5f, 0f),
                new Vector2(0, 68f), new Vector2(320f, 20f), TextAlignmentOptions.Center, bold: true);

            // Massive Drop Button at bottom
            var dropPillGO = CreatePill(parent, theme.TileBg, theme.Accent, new Vector2(0.5f, 0f), new Vector2(0f, 32f), new Vector2(328f, 50f));
            dropButton = dropPillGO.AddComponent<Button>();
            dropButton.onClick.AddListener(OnDropButtonClicked);
            dropButtonBorder = dropPillGO.GetComponent<Outline>();

            dropButtonGlow = dropPillGO.AddComponent<Outline>();
            dropButtonGlow.effectColor = new Color(theme.Accent.r, theme.Accent.g, theme.Accent.b, 0.35f);
            dropButtonGlow.effectDistance = new Vector2(3f, -3f);

            // The initial text assumes one ball. RefreshButtons rewrites it with the count and
            // total cost.
            dropButtonText = CreateLabel(dropPillGO.GetComponent<RectTransform>(), $"DROP BALL (${currentBet})", 22f, theme.TextPrimary,
                new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(310f, 44f), TextAlignmentOptions.Center, bold: true);
        }

        private void BuildRightBoard(RectTransform parent)
        {
            // The board is a 52-unit header strip along the top, with the playfield filling the
            // rest and inset 16 units on the other three sides.
            var font = TerminalUIManager.GetGameTMPFont();

            var headerStripGO = new GameObject("BoardHeaderStrip", typeof(RectTransform), typeof(Image));
            headerStripGO.transform.SetParent(parent, false);
            var stripRect = headerStripGO.GetComponent<RectTransform>();
            stripRect.anchorMin = new Vector2(0f, 1f);
            stripRect.anchorMax = new Vector2(1f, 1f);
            stripRect.offsetMin = new Vector2(0f, -52f);
            stripRect.offsetMax = Vector2.zero;

            var stripImg = headerStripGO.GetComponent<Image>();
            // The strip is the panel color darkened to 80 percent, at 0.6 alpha. A 1.5-unit accent
            // line along its bottom edge divides it from the playfield.
            stripImg.color = new Color(theme.PanelBg.r * 0.8f, theme.PanelBg.g * 0.8f, theme.PanelBg.b * 0.8f, 0.6f);

            var stripLineGO = new GameObject("StripDivider", typeof(RectTransform), typeof(Image));
            stripLineGO.transform.SetParent(stripRect, false);
            var lineRect = stripLineGO.GetComponent<RectTransform>();
            lineRect.anchorMin = new Vector2(0f, 0f);
            lineRect.anchorMax = new Vector2(1f, 0f);
            lineRect.offsetMin = Vector2.zero;
            lineRect.offsetMax = new Vector2(0f, 1.5f);
            var lineImg = stripLineGO.GetComponent<Image>();
            lineImg.color = new Color(theme.Accent.r, theme.Accent.g, theme.Accent.b, 0.25f);

            boardTopHintText = CreateLabel(stripRect, $"SELECT BET & RISK • PRESS [SPACE] OR CLICK TO DROP",
                17f, theme.TextPrimary, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero,
                new Vector2(640f, 32f), TextAlignmentOptions.Center, bold: true);

            var playContainerGO = new GameObject("PlayfieldContainer", typeof(RectTransform), typeof(Image));
            playContainerGO.transform.SetParent(parent, false);
            playfieldContainer = playContainerGO.GetComponent<RectTransform>();
            playfieldContainer.anchorMin = new Vector2(0f, 0f);
            playfieldContainer.anchorMax = new Vector2(1f, 1f);
            playfieldContainer.offsetMin = new Vector2(16f, 16f);
            // The -52 top offset matches the strip height, so the playfield starts right below the
            // divider.
            playfieldContainer.offsetMax = new Vector2(-16f, -52f);
            var playImg = playContainerGO.GetComponent<Image>();
            playImg.color = new Color(0f, 0f, 0f, 0.2f);

            // The popup uses the same bottom-center anchor as buckets, pegs and balls. This lets
            // ShowFloatingPopup copy a bucket's anchoredPosition directly.
            var popupGO = new GameObject("FloatingPopup", typeof(RectTransform), typeof(TextMeshProUGUI), typeof(Outline));
            popupGO.transform.SetParent(playfieldContainer, false);
            floatingPopupRect = popupGO.GetComponent<RectTransform>();
            floatingPopupRect.anchorMin = new Vector2(0.5f, 0f);
            floatingPopupRect.anchorMax = new Vector2(0.5f, 0f);
            floatingPopupRect.sizeDelta = new Vector2(240f, 36f);

            floatingPopupText = popupGO.GetComponent<TextMeshProUGUI>();
            if (font != null) floatingPopupText.font = font;
            floatingPopupText.fontSize = 22f;
            floatingPopupText.fontStyle = FontStyles.Bold;
            floatingPopupText.alignment = TextAlignmentOptions.Center;
            floatingPopupText.color = theme.Gold;
            floatingPopupText.enableWordWrapping = false;

            var popupOutline = popupGO.GetComponent<Outline>();
            popupOutline.effectColor = new Color(0f, 0f, 0f, 0.9f);
            popupOutline.effectDistance = new Vector2(1.5f, -1.5f);
            // Hidden until ShowFloatingPopup activates it. Tick hides it again when its timer runs
            // out.
            popupGO.SetActive(false);
        }

        // ----------------------------------------------------------------------
        // MATRIX BUILDERS
        // ----------------------------------------------------------------------

        private void RebuildPegsAndBuckets()
        {
            // Destroys the previous pyramid and buckets before rebuilding. Runs from Open and from
            // every risk or row change.
            foreach (var p in pegViews) { if (p.RootGO != null) UnityEngine.Object.Destroy(p.RootGO); }
            pegViews.Clear();
            foreach (var b in bucketViews) { if (b.RootGO != null) UnityEngine.Object.Destroy(b.RootGO); }
            bucketViews.Clear();

            int rows = currentRows;
            int bucketsCount = rows + 1;
            // The multipliers are indexed by bucket from left to right, one per bucket for rows +
            // 1 buckets.
            float[] multipliers = PlinkoPaytable.GetMultipliers(rows, currentRisk);

            // Match pyramid math with the responsive container size
            float playWidth = playfieldContainer.rect.width > 100f ? playfieldContainer.rect.width : BoardWidth;
            float playHeight = playfieldContainer.rect.height > 100f ? playfieldContainer.rect.height : BoardHeight;

            float margin = 3f;
            // Example with a width of 648 and 10 rows (11 buckets): (616 - 10 * 3) / 11 = 53.27,
            // floored to 53, which gives a spacing of 56. startX is then -(10 * 56) / 2 = -280, so
            // the buckets run from -280 to 280.
            float availableWidth = playWidth - 32f;
            float bucketWidth = (availableWidth - (bucketsCount - 1) * margin) / bucketsCount;
            bucketWidth = Mathf.Floor(bucketWidth);
            float bucketSpacing = bucketWidth + margin;

            float startX = -((bucketsCount - 1) * bucketSpacing) * 0.5f;

            var font = TerminalUIManager.GetGameTMPFont();

            // 1. Build Buckets at the absolute bottom of the base
            for (int i = 0; i < bucketsCount; i++)
            {
                // A paytable array shorter than the bucket count gives the remaining buckets a 1x
                // multiplier instead of throwing.
                float mult = i < multipliers.Length ? multipliers[i] : 1f;
                float px = startX + i * bucketSpacing;
                // 24 is the bucket centers' height above the playfield bottom.
                // CalculateBallPositionAtTime ends each ball at this same y.
                float py = 24f;

                var bGO = new GameObject($"Bucket_{i}", typeof(RectTransform), typeof(Image), typeof(Outline));
                bGO.transform.SetParent(playfieldContainer, false);
                var rect = bGO.GetComponent<RectTransform>();
                rect.anchorMin = new Vector2(0.5f, 0f);
                rect.anchorMax = new Vector2(0.5f, 0f);
                rect.anchoredPosition = new Vector2(px, py);
                rect.sizeDelta = new Vector2(bucketWidth, BucketHeight);

                var bImg = bGO.GetComponent<Image>();
                Color baseCol = PlinkoPaytable.GetBucketColor(mult);
                bImg.color = baseCol;

                var bOutline = bGO.GetComponent<Outline>();
                bOutline.effectColor = new Color(0.1f, 0.08f, 0.14f, 0.8f);
                bOutline.effectDistance = new Vector2(1f, -1f);

                Color textCol = PlinkoPaytable.GetBucketTextColor(mult);
                string multText;
                // Multipliers of 10 or more show no decimals, such as "26x" or "1000x". Smaller
                // ones keep one decimal, such as "0.5x" or "2.0x".
                if (mult >= 100f) multText = $"{mult:0}x";
                else if (mult >= 10f) multText = $"{mult:0}x";
                else multText = $"{mult:0.0}x";

                var label = CreateLabel(rect, multText, 14f, textCol, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(bucketWidth, BucketHeight), TextAlignmentOptions.Center, bold: true);

                bucketViews.Add(new BucketView
                {
                    Index = i,
                    Multiplier = mult,
                    RootGO = bGO,
                    Rect = rect,
                    Background = bImg,
                    Border = bOutline,
                    Label = label
                });
            }

            // 2. Build Triangular Pyramid of Pegs
            float pegX = bucketSpacing;
            float pegTop = 76f;
            // Row 0 is the top row, at playHeight - 35, and each following row is pegY lower,
            // ending at 76. For a height of 480 and 10 rows, rows sit at 445, 404 and so on, 41
            // apart.
            float pegBottom = playHeight - 35f;
            float pegY = (pegBottom - pegTop) / (rows - 1);

            var pegSprite = ArcadeUISprites.GetPlinkoPegSprite();

            for (int r = 0; r < rows; r++)
            {
                // Row r has r + 3 pegs centered on x = 0, so row 0's three pegs are at -s, 0 and
                // s. A ball that starts at column 1 is therefore on center.
                int pCount = r + 3;
                float py = pegBottom - r * pegY;
                float rowStartX = -((pCount - 1) * pegX) * 0.5f;

                for (int c = 0; c < pCount; c++)
                {
                    float px = rowStartX + c * pegX;

                    var pegGO = new GameObject($"Peg_{r}_{c}", typeof(RectTransform), typeof(Image));
                    pegGO.transform.SetParent(playfieldContainer, false);
                    var rect = pegGO.GetComponent<RectTransform>();
                    rect.anchorMin = new Vector2(0.5f, 0f);
                    rect.anchorMax = new Vector2(0.5f, 0f);
                    rect.anchoredPosition = new Vector2(px, py);
                    rect.sizeDelta = new Vector2(14f, 14f);

                    var img = pegGO.GetComponent<Image>();
                    img.sprite = pegSprite;
                    img.color = Color.white;

                    pegViews.Add(new PegView
                    {
                        Row = r,
                        Col = c,
                        LocalPos = new Vector2(px, py),
                        RootGO = pegGO,
                        Rect = rect,
                        Image = img,
                        FlashTimer = 0f
                    });
                }
            }
        }

        // ----------------------------------------------------------------------
        // ACTION SETTERS
        // ----------------------------------------------------------------------

        private void AdjustBet(int delta)
        {
            // The min and max fall back to 5 and 100 without a config. SetBet clamps again, so the
            // clamp here only shapes the step.
            int min = Plugin.TerminalConfig != null ? Plugin.TerminalConfig.MinBet.Value : 5;
            int max = Plugin.TerminalConfig != null ? Plugin.TerminalConfig.MaxBet.Value : 100;
            int next = Mathf.Clamp(currentBet + delta, min, max);
            SetBet(next);
        }

        private void SetBet(int bet)
        {
            int min = Plugin.TerminalConfig != null ? Plugin.TerminalConfig.MinBet.Value : 5;
            int max = Plugin.TerminalConfig != null ? Plugin.TerminalConfig.MaxBet.Value : 100;
            // Every bet change ends here. The amount label, drop-button cost and max-win stat are
            // refreshed together, so they never disagree with currentBet.
            currentBet = Mathf.Clamp(bet, min, max);
            if (betAmountDisplay != null) betAmountDisplay.text = $"${currentBet}";
            RefreshButtons();
            RefreshStats();
        }

        private void HalveBet()
        {
            int min = Plugin.TerminalConfig != null ? Plugin.TerminalConfig.MinBet.Value : 5;
            // Integer division rounds down, so 25 becomes 12. The result never falls below the
            // minimum bet.
            int next = Mathf.Max(min, currentBet / 2);
            SetBet(next);
        }

        private void DoubleBet()
        {
            int max = Plugin.TerminalConfig != null ? Plugin.TerminalConfig.MaxBet.Value : 100;
            // Doubling is capped at the maximum, so with the default limits 60 becomes 100 rather
            // than 120.
            int next = Mathf.Min(max, currentBet * 2);
            SetBet(next);
        }

        private void SetRisk(int risk)
        {
            // Returns before clamping when the value is unchanged, which avoids destroying and
            // rebuilding the whole pyramid for a repeat click.
            if (currentRisk == risk) return;
            currentRisk = Mathf.Clamp(risk, 0, 2);
            RefreshRiskAndRowButtons();
            // Rebuilding replaces the bucket views mid-game. Balls in flight keep their own rows,
            // but a later landing's bucketIndex is checked against the new bucket list.
            RebuildPegsAndBuckets();
            RefreshStats();
        }

        private void SetRows(int rows)
        {
            // No validation is done here. Within this class, only availableRows values are passed
            // in.
            if (currentRows == rows) return;
            currentRows = rows;
            RefreshRiskAndRowButtons();
            RebuildPegsAndBuckets();
            RefreshStats();
        }

        private void RefreshRiskAndRowButtons()
        {
            // Three iterations, matching the size of the risk widget arrays. Null checks skip any
            // slot that was never built.
            for (int i = 0; i < 3; i++)
            {
                bool selected = i == currentRisk;
                if (riskButtonBgs[i] != null) riskButtonBgs[i].color = selected ? theme.TileBgSelected : theme.TileBg;
                if (riskButtonOutlines[i] != null) riskButtonOutlines[i].effectColor = selected ? theme.Accent : theme.AccentDim;
                if (riskButtonTexts[i] != null) riskButtonTexts[i].color = selected ? theme.TextPrimary : theme.TextSecondary;
            }

            for (int i = 0; i < availableRows.Length; i++)
            {
                bool selected = availableRows[i] == currentRows;
                if (rowButtonBgs[i] != null) rowButtonBgs[i].color = selected ? theme.TileBgSelected : theme.TileBg;
                if (rowButtonOutlines[i] != null) rowButtonOutlines[i].effectColor = selected ? theme.Accent : theme.AccentDim;
                if (rowButtonTexts[i] != null) rowButtonTexts[i].color = selected ? theme.TextPrimary : theme.TextSecondary;
            }
        }

        private void SetDropCount(int count)
        {
            if (currentDropCount == count) return;
            currentDropCount = count;
            RefreshDropCountButtons();
            RefreshStats();
            RefreshButtons();
        }

        /// <summary>
        /// Restyles the five ball-count pills the same way: the selected count gets the selected
        /// tile color, accent outline and primary text.
        /// </summary>
        private void RefreshDropCountButtons()
        {
            for (int i = 0; i < availableDropCounts.Length; i++)
            {
                bool selected = availableDropCounts[i] == currentDropCount;
                if (dropCountBgs[i] != null) dropCountBgs[i].color = selected ? theme.TileBgSelected : theme.TileBg;
                if (dropCountOutlines[i] != null) dropCountOutlines[i].effectColor = selected ? theme.Accent : theme.AccentDim;
                if (dropCountTexts[i] != null) dropCountTexts[i].color = selected ? theme.TextPrimary : theme.TextSecondary;
            }
        }

        private void RefreshStats()
        {
            // The max win assumes every ball lands in the best bucket. For example, a bet of 10
            // with a 26x top multiplier and 5 balls gives floor(10 * 26 * 5) = 1300.
            float[] multipliers = PlinkoPaytable.GetMultipliers(currentRows, currentRisk);
            float maxMult = 0f;
            foreach (var m in multipliers) { if (m > maxMult) maxMult = m; }
            int maxWin = (int)Mathf.Floor(currentBet * maxMult * currentDropCount);

            if (maxWinText != null) maxWinText.text = $"{maxMult:0.0}x (${maxWin})";
            if (totalDropsText != null) totalDropsText.text = $"{totalDropsCount}";
            if (lastPayoutText != null)
            {
                if (lastMultiplierValue > 0f)
                {
                    lastPayoutText.text = $"+${lastPayoutAmount} ({lastMultiplierValue:0.0}x)";
                    // Landings of 1.5x or more show in mint. Smaller positive multipliers show in
                    // gold.
                    lastPayoutText.color = lastMultiplierValue >= 1.5f ? theme.Mint : theme.Gold;
                }
                else
                {
                    lastPayoutText.text = "--";
                    lastPayoutText.color = theme.TextMuted;
                }
            }
        }

        public void RefreshButtons()
        {
            // The whole drop cost must be covered by the held item. A bet of 25 with 10 balls
            // costs 250, so the held item's scrap value must be at least 250 for the button to
            // enable.
            if (dropButton == null || dropButtonText == null) return;
            int totalBetCost = currentBet * currentDropCount;
            int scrapBalance = GetCurrentPlayerScrapBalance();
            bool canDrop = scrapBalance >= totalBetCost;

            dropButton.interactable = canDrop;
            // The label shows the ball count and combined cost only when more than one ball is
            // selected.
            if (currentDropCount > 1)
            {
                dropButtonText.text = $"DROP {currentDropCount} BALLS (${totalBetCost})";
            }
            else
            {
                dropButtonText.text = $"DROP BALL (${currentBet})";
            }

            dropButtonText.color = canDrop ? theme.TextPrimary : theme.TextMuted;
            dropButtonBorder.effectColor = canDrop ? theme.Accent : theme.AccentDim;

            if (balanceWarningText != null)
            {
                balanceWarningText.text = canDrop ? "" : "HOLD HIGHER SCRAP VALUE TO BET";
            }

            int min = Plugin.TerminalConfig != null ? Plugin.TerminalConfig.MinBet.Value : 5;
            int max = Plugin.TerminalConfig != null ? Plugin.TerminalConfig.MaxBet.Value : 100;
            // The minus and plus buttons are disabled at the bet limits. The chip and MIN/MAX
            // buttons stay enabled because SetBet clamps their values anyway.
            if (betDecBtn != null) betDecBtn.interactable = currentBet > min;
            if (betIncBtn != null) betIncBtn.interactable = currentBet < max;
        }

        private int GetCurrentPlayerScrapBalance()
        {
            // The balance is the scrap value of the item in the local player's current slot. It is
            // 0 when there is no local player, no slot array, an out-of-range slot index or an
            // empty slot.
            var pc = GameNetworkManager.Instance?.localPlayerController;
            if (pc == null || pc.ItemSlots == null || pc.currentItemSlot < 0 || pc.currentItemSlot >= pc.ItemSlots.Length) return 0;
            var heldItem = pc.ItemSlots[pc.currentItemSlot];
            if (heldItem == null) return 0;
            return heldItem.scrapValue;
        }

        // ----------------------------------------------------------------------
        // DROP & ANIMATION
        // ----------------------------------------------------------------------

        private void OnDropButtonClicked()
        {
            // Both the button and the Space/Enter keys come through here. The 0.2-second lockout
            // keeps one press from sending repeated requests.
            if (dropDebounceTimer > 0f) return;
            dropDebounceTimer = 0.2f;

            int totalBetCost = currentBet * currentDropCount;
            int scrapBalance = GetCurrentPlayerScrapBalance();
            // The same balance test RefreshButtons uses. It is repeated here because the keyboard
            // path bypasses the button's interactable state.
            if (scrapBalance < totalBetCost)
            {
                Plugin.Logger?.LogWarning($"[PlinkoGame] Insufficient scrap ({scrapBalance} < {totalBetCost})");
                RefreshButtons();
                return;
            }

            // Reserves one id per ball. Starting at 1 with 10 balls, this request uses ids 1 to 10
            // and the next click starts at 11.
            int startDropId = nextDropId;
            nextDropId += currentDropCount;

            Plugin.Logger?.LogInfo($"[PlinkoGame] Requesting ball drop (startDropId={startDropId}, count={currentDropCount}, bet=${currentBet}, rows={currentRows}, risk={currentRisk})");
            // A single ball and a multi-ball drop use separate terminal requests. They come back
            // through the single or mass drop event respectively.
            if (currentDropCount > 1)
            {
                context?.Session?.Terminal?.RequestDropPlinkoMass(startDropId, currentDropCount, currentBet, currentRows, currentRisk);
            }
            else
            {
                context?.Session?.Terminal?.RequestDropPlinkoBall(startDropId, currentBet, currentRows, currentRisk);
            }
        }

        /// <summary>
        /// Spawns its ball at once. The drop counter is bumped when the network confirms the drop,
        /// not when the request is sent.
        /// </summary>
        private void HandleBallDroppedNetwork(int dropId, int bet, int rows, int risk, int pathBits)
        {
            totalDropsCount++;
            RefreshStats();

            SpawnVisualBall(dropId, bet, rows, risk, pathBits);

            if (boardTopHintText != null)
            {
                boardTopHintText.text = "BALL IN MOTION... • WATCH THE BOUNCES!";
            }
        }

        /// <summary>
        /// Mass drops are staggered: ball i waits i * 0.08 seconds, so 20 balls spread over 1.52
        /// seconds. All are counted immediately.
        /// </summary>
        private void HandleMassDroppedNetwork(int startDropId, int count, int bet, int rows, int risk, int[] pathBitsArray)
        {
            totalDropsCount += count;
            RefreshStats();

            for (int i = 0; i < count; i++)
            {
                int dropId = startDropId + i;
                // A missing or short path array yields path 0 for the extra balls. Path 0 means
                // all left turns, which lands in bucket 0.
                int pathBits = pathBitsArray != null && i < pathBitsArray.Length ? pathBitsArray[i] : 0;
                spawnQueue.Add(new QueuedBallSpawn
                {
                    DropId = dropId,
                    Bet = bet,
                    Rows = rows,
                    Risk = risk,
                    PathBits = pathBits,
                    Delay = i * 0.08f
                });
            }

            if (boardTopHintText != null)
            {
                boardTopHintText.text = $"{count} BALLS IN MOTION... • WATCH THE CASCADE!";
            }
        }

        /// <summary>
        /// The payout and multiplier shown come from this event, not from the ball's locally
        /// computed values. The event arrives separately from the ball's animation.
        /// </summary>
        private void HandleBallLandedNetwork(int dropId, int bucketIndex, float multiplier, int payout, int newBalance)
        {
            lastPayoutAmount = payout;
            lastMultiplierValue = multiplier;
            RefreshStats();
            RefreshButtons();

            // The index is checked against the current bucket list, which may have been rebuilt
            // since the drop. Out-of-range indexes skip the pulse, and the popup then uses its
            // fallback position.
            if (bucketIndex >= 0 && bucketIndex < bucketViews.Count)
            {
                var b = bucketViews[bucketIndex];
                b.PulseTimer = 0.65f;
            }

            ShowFloatingPopup(bucketIndex, multiplier, payout);

            if (boardTopHintText != null)
            {
                // The hint says "Won" only for multipliers of 1x or more. Anything lower is shown
                // as a loss with a retry prompt.
                string hint = multiplier >= 1f
                    ? $"Landed in {multiplier:0.0}x! Won ${payout} • Drop again!"
                    : $"Landed in {multiplier:0.0}x! (${payout}) • Try again!";
                boardTopHintText.text = hint;
            }

            // Bigger landings of 1.5x or more play the click at a higher pitch of 1.4. Others use
            // 0.9.
            PlaySound(multiplier >= 1.5f ? 1.4f : 0.9f);
        }

        /// <summary>
        /// Builds a 20-unit ball under the playfield and derives its bucket locally from the path
        /// bits. It then adds the ball to activeBalls, which Tick animates.
        /// </summary>
        private void SpawnVisualBall(int dropId, int bet, int rows, int risk, int pathBits)
        {
            var ballGO = new GameObject($"Ball_{dropId}", typeof(RectTransform), typeof(Image), typeof(CanvasGroup));
            ballGO.transform.SetParent(playfieldContainer, false);
            var rect = ballGO.GetComponent<RectTransform>();
            rect.anchorMin = new Vector2(0.5f, 0f);
            rect.anchorMax = new Vector2(0.5f, 0f);
            rect.sizeDelta = new Vector2(20f, 20f);

            var img = ballGO.GetComponent<Image>();
            img.sprite = ArcadeUISprites.GetPlinkoBallSprite();

            var cg = ballGO.GetComponent<CanvasGroup>();

            // Bit i set means a right turn at row i. With 8 rows and pathBits 0b00101101, bits 0,
            // 2, 3 and 5 are set, giving 4 rights, so the ball lands in bucket 4 of 9.
            int rights = 0;
            for (int i = 0; i < rows; i++)
            {
                if ((pathBits >> i & 1) == 1) rights++;
            }
            float mult = PlinkoPaytable.GetMultiplier(rows, risk, rights);
            // The local payout rounds down. A bet of 5 at 0.5x gives 2.
            int payout = (int)Mathf.Floor(bet * mult);

            float playHeight = playfieldContainer.rect.height > 100f ? playfieldContainer.rect.height : BoardHeight;
            // The ball starts centered, 10 units below the playfield top, above the first peg row.
            // This matches the start of segment 0 in CalculateBallPositionAtTime.
            rect.anchoredPosition = new Vector2(0f, playHeight - 10f);

            // TotalDuration comes from the paytable per row count. CurrentBounceStep starts at -1
            // so the first peg flash is not skipped.
            var activeBall = new ActiveBall
            {
                DropId = dropId,
                Bet = bet,
                Rows = rows,
                Risk = risk,
                PathBits = pathBits,
                Elapsed = 0f,
                TotalDuration = PlinkoPaytable.GetDropDuration(rows),
                RootGO = ballGO,
                Rect = rect,
                Image = img,
                CanvasGrp = cg,
                CurrentBounceStep = -1,

                FinalBucket = rights,
                Multiplier = mult,
                Payout = payout,
                HasLanded = false
            };

            activeBalls.Add(activeBall);
        }

        /// <summary>
        /// Maps progress t from 0 to 1 onto rows + 1 equal segments. Segment 0 drops from the top
        /// to row 0's center peg, segment k runs from peg row k - 1 to row k, and the last segment
        /// runs from the bottom peg row into the bucket.
        /// </summary>
        private Vector2 CalculateBallPositionAtTime(ActiveBall ball, float t)
        {
            int rows = ball.Rows;
            int bucketsCount = rows + 1;

            float playWidth = playfieldContainer.rect.width > 100f ? playfieldContainer.rect.width : BoardWidth;
            float playHeight = playfieldContainer.rect.height > 100f ? playfieldContainer.rect.height : BoardHeight;

            // The same spacing RebuildPegsAndBuckets produces, since bucketsCount - 1 equals rows.
            // For a width of 648 and 10 rows: floor((616 - 30) / 11) + 3 = 56. This keeps balls on
            // the drawn pegs.
            float bucketWidth = Mathf.Floor(((playWidth - 32f) - (rows * 3f)) / (rows + 1)) + 3f;
            float bucketSpacing = bucketWidth;

            float pegTop = 76f;
            float pegBottom = playHeight - 35f;
            float pegYDist = (pegBottom - pegTop) / (rows - 1);

            // With 8 rows there are 9 segments, so t = 0.5 gives u = 4.5, step 4 and localT 0.5,
            // which is halfway from row 3 to row 4. The clamp keeps t = 1 on the last segment.
            float u = t * bucketsCount;
            int step = Mathf.Clamp((int)u, 0, bucketsCount - 1);
            float localT = u - step;

            Vector2 start;
            Vector2 end;

            // The first segment falls straight down at x = 0 with no sideways movement.
            if (step == 0)
            {
                start = new Vector2(0f, playHeight - 10f);
                end = new Vector2(0f, pegBottom);
            }
            else if (step <= rows - 1)
            {
                int prevStep = step - 1;
                int currStep = step;

                // The ball's column in peg row j is 1 plus the right turns in bits 0 to j - 1. Row
                // j has j + 3 pegs, so each right turn moves one column and a left turn keeps the
                // column, shifting half a spacing left.
                int prevRights = 1;
                for (int i = 0; i < prevStep; i++)
                {
                    if ((ball.PathBits >> i & 1) == 1) prevRights++;
                }
                int currDir = ball.PathBits >> prevStep & 1;
                int currRights = prevRights + currDir;

                int prevPegs = prevStep + 3;
                int currPegs = currStep + 3;

                // The x of column c in a row of n pegs is -(n - 1) * s / 2 + c * s. Row 0 at
                // column 1 gives -s + s = 0, directly under the start.
                float startX = (-((prevPegs - 1) * bucketSpacing * 0.5f) + prevRights * bucketSpacing);
                float startY = pegBottom - prevStep * pegYDist;

                float endX = (-((currPegs - 1) * bucketSpacing * 0.5f) + currRights * bucketSpacing);
                float endY = pegBottom - currStep * pegYDist;

                start = new Vector2(startX, startY);
                end = new Vector2(endX, endY);
            }
            else
            {
                // The final segment starts at the last peg row's position. It then lands on the
                // bucket numbered by the total right turns across all rows.
                int prevStep = rows - 1;
                int prevRights = 1;
                for (int i = 0; i < prevStep; i++)
                {
                    if ((ball.PathBits >> i & 1) == 1) prevRights++;
                }

                int prevPegs = prevStep + 3;
                float startX = (-((prevPegs - 1) * bucketSpacing * 0.5f) + prevRights * bucketSpacing);
                float startY = pegBottom - prevStep * pegYDist;

                // Bucket x uses the same centering as RebuildPegsAndBuckets, -(rows * s) / 2 + i *
                // s, and y = 24 matches the bucket centers.
                float endX = -(rows * bucketSpacing * 0.5f) + ball.FinalBucket * bucketSpacing;
                float endY = 24f;

                start = new Vector2(startX, startY);
                end = new Vector2(endX, endY);
            }

            // A parabolic hop added on top of the straight lerp. 4 * l * (1 - l) peaks at 1 when l
            // = 0.5, so the lift is 12 units mid-segment, and 6 on the entry drop and the final
            // drop into the bucket.
            float bounceHeight = (step == 0 || step == bucketsCount - 1) ? 6f : 12f;
            float bounceY = 4f * localT * (1f - localT) * bounceHeight;

            float curX = Mathf.Lerp(start.x, end.x, localT);
            float curY = Mathf.Lerp(start.y, end.y, localT) + bounceY;

            return new Vector2(curX, curY);
        }

        private void TriggerPegHit(ActiveBall ball, int step)
        {
            int rows = ball.Rows;
            // Ignores steps outside the peg rows, so a stray step never searches for a row that
            // does not exist.
            if (step < 0 || step >= rows) return;

            // Recomputes the ball's column in row step with the same rule as
            // CalculateBallPositionAtTime. The flashed peg is the one the ball's path reaches at
            // the end of that segment.
            int rights = 1;
            for (int i = 0; i < step; i++)
            {
                if ((ball.PathBits >> i & 1) == 1) rights++;
            }

            // A linear search through all pegs, stopping at the first match. Each row and column
            // pair exists at most once per rebuild.
            foreach (var peg in pegViews)
            {
                if (peg.Row == step && peg.Col == rights)
                {
                    peg.FlashTimer = 0.22f;
                    break;
                }
            }

            // The pitch rises 0.05 per row, from 0.9 at row 0 to 1.65 at row 15 of a 16-row board.
            // That stays inside PlayPinClick's clamp.
            PlayPinClick(0.9f + step * 0.05f);
        }

        public void Tick()
        {
            // One frame's time drives every timer below, so all animation runs in real time
            // whatever the frame rate.
            float dt = Time.deltaTime;

            if (dropDebounceTimer > 0f)
            {
                dropDebounceTimer -= dt;
            }

            // Input is read before spawning and animation, so a drop requested this frame is sent
            // before the timers advance.
            HandleInput();

            // Process delayed spawn queue
            for (int i = spawnQueue.Count - 1; i >= 0; i--)
            {
                // Iterating backwards lets RemoveAt delete spawned entries without skipping the
                // next one.
                var q = spawnQueue[i];
                q.Delay -= dt;
                if (q.Delay <= 0f)
                {
                    SpawnVisualBall(q.DropId, q.Bet, q.Rows, q.Risk, q.PathBits);
                    spawnQueue.RemoveAt(i);
                }
            }

            // Animate pegs
            foreach (var peg in pegViews)
            {
                if (peg.FlashTimer > 0f)
                {
                    peg.FlashTimer -= dt;
                    // alpha falls from 1 to 0 over 0.22 seconds. The peg fades from pale yellow
                    // back to white while shrinking from 1.35x to normal size.
                    float alpha = Mathf.Clamp01(peg.FlashTimer / 0.22f);
                    peg.Image.color = Color.Lerp(Color.white, new Color(1f, 0.95f, 0.6f, 1f), alpha);
                    float scale = 1f + (alpha * 0.35f);
                    peg.Rect.localScale = new Vector3(scale, scale, 1f);
                }
                else
                {
                    // Idle pegs are reset every frame. This also restores a peg whose flash ended
                    // between frames.
                    peg.Image.color = Color.white;
                    peg.Rect.localScale = Vector3.one;
                }
            }

            // Animate buckets
            foreach (var bucket in bucketViews)
            {
                if (bucket.PulseTimer > 0f)
                {
                    bucket.PulseTimer -= dt;
                    // Over 0.65 seconds the bucket shrinks from 1.18x back to 1x. Its border fades
                    // from white toward the accent color, then snaps back to the dark outline once
                    // idle.
                    float alpha = Mathf.Clamp01(bucket.PulseTimer / 0.65f);
                    float scale = 1f + (alpha * 0.18f);
                    bucket.Rect.localScale = new Vector3(scale, scale, 1f);
                    bucket.Border.effectColor = Color.Lerp(theme.Accent, Color.white, alpha);
                }
                else
                {
                    bucket.Rect.localScale = Vector3.one;
                    bucket.Border.effectColor = new Color(0.1f, 0.08f, 0.14f, 0.8f);
                }
            }

            // Animate active balls with pyramid navigation
            for (int i = activeBalls.Count - 1; i >= 0; i--)
            {
                // Walking backwards keeps indexes valid when a finished ball is removed.
                var ball = activeBalls[i];
                ball.Elapsed += dt;
                // Clamping holds t at 1 after the drop ends, so the ball rests on its bucket
                // during the fade.
                float t = Mathf.Clamp01(ball.Elapsed / ball.TotalDuration);

                int rows = ball.Rows;
                int bucketsCount = rows + 1;
                float u = t * bucketsCount;
                int currentStep = Mathf.Clamp((int)u, 0, bucketsCount - 1);

                // Flashes a peg at most once per segment. Entering segment k flashes row k - 1,
                // the peg just reached. If a long frame jumps several segments, only the latest
                // row flashes.
                if (currentStep > 0 && currentStep - 1 > ball.CurrentBounceStep && currentStep - 1 < ball.Rows)
                {
                    ball.CurrentBounceStep = currentStep - 1;
                    TriggerPegHit(ball, ball.CurrentBounceStep);
                }

                ball.Rect.anchoredPosition = CalculateBallPositionAtTime(ball, t);

                if (t >= 1.0f)
                {
                    if (!ball.HasLanded)
                    {
                        ball.HasLanded = true;
                    }

                    // Once landed, the ball fades over 0.25 seconds through its CanvasGroup alpha,
                    // then is destroyed and dropped from the list.
                    float fadeOut = ball.Elapsed - ball.TotalDuration;
                    if (fadeOut >= 0.25f)
                    {
                        if (ball.RootGO != null) UnityEngine.Object.Destroy(ball.RootGO);
                        activeBalls.RemoveAt(i);
                    }
                    else
                    {
                        ball.CanvasGrp.alpha = 1.0f - (fadeOut / 0.25f);
                    }
                }
            }

            // Floating popup animation
            if (floatingPopupTimer > 0f)
            {
                // The popup rises 25 units per second. Its alpha is clamp01(1.2 - 1.2 * hoverT),
                // so it stays fully opaque for the first 0.2 seconds and then fades to 0 as the
                // 1.2-second timer runs out.
                floatingPopupTimer -= dt;
                float hoverT = 1.0f - (floatingPopupTimer / 1.2f);
                floatingPopupRect.anchoredPosition += new Vector2(0f, 25f * dt);
                floatingPopupText.color = new Color(floatingPopupText.color.r, floatingPopupText.color.g, floatingPopupText.color.b, Mathf.Clamp01(1.2f - hoverT * 1.2f));

                if (floatingPopupTimer <= 0f)
                {
                    floatingPopupRect.gameObject.SetActive(false);
                }
            }
        }

        private void ShowFloatingPopup(int bucketIndex, float multiplier, int payout)
        {
            // Each landing moves the single shared popup and restarts its timer. With several
            // balls landing close together, only the latest result stays visible.
            if (floatingPopupRect == null || floatingPopupText == null) return;

            if (bucketIndex >= 0 && bucketIndex < bucketViews.Count)
            {
                var b = bucketViews[bucketIndex];
                // Placed 26 units above the bucket's center, using the bucket's anchoredPosition
                // because both share the same bottom-center anchor.
                floatingPopupRect.anchoredPosition = new Vector2(b.Rect.anchoredPosition.x, b.Rect.anchoredPosition.y + 26f);
            }
            else
            {
                floatingPopupRect.anchoredPosition = new Vector2(0f, PegAreaBottom);
            }

            // Winning landings of 1x or more show the payout and multiplier. Losses show only the
            // multiplier, in the secondary text color.
            string text = multiplier >= 1f ? $"+${payout} ({multiplier:0.0}x)" : $"{multiplier:0.0}x";
            floatingPopupText.text = text;
            floatingPopupText.color = multiplier >= 1.5f ? theme.Mint : (multiplier >= 1f ? theme.Gold : theme.TextSecondary);

            floatingPopupRect.gameObject.SetActive(true);
            floatingPopupTimer = 1.2f;
        }

        private void HandleInput()
        {
            // Returns when no keyboard is present. Each check uses wasPressedThisFrame, so holding
            // a key acts once per press.
            var kb = UnityEngine.InputSystem.Keyboard.current;
            if (kb == null) return;

            // Space and both Enter keys share the button's path, including its debounce and
            // balance check.
            if (kb.spaceKey.wasPressedThisFrame || kb.enterKey.wasPressedThisFrame || kb.numpadEnterKey.wasPressedThisFrame)
            {
                OnDropButtonClicked();
            }

            if (kb.escapeKey.wasPressedThisFrame)
            {
                context?.OnBackToMenu?.Invoke();
            }

            if (kb.aKey.wasPressedThisFrame || kb.leftArrowKey.wasPressedThisFrame)
            {
                AdjustBet(-5);
            }

            if (kb.dKey.wasPressedThisFrame || kb.rightArrowKey.wasPressedThisFrame)
            {
                AdjustBet(5);
            }

            if (kb.wKey.wasPressedThisFrame || kb.upArrowKey.wasPressedThisFrame)
            {
                // W and Up cycle risk LOW to MEDIUM to HIGH, wrapping back to LOW.
                SetRisk((currentRisk + 1) % 3);
            }

            if (kb.sKey.wasPressedThisFrame || kb.downArrowKey.wasPressedThisFrame)
            {
                // Finds the current row count's slot and moves to the next, wrapping from 16 to 8.
                // A row count not in the list restarts at the first option.
                int nextIdx = 0;
                for (int i = 0; i < availableRows.Length; i++)
                {
                    if (availableRows[i] == currentRows) { nextIdx = (i + 1) % availableRows.Length; break; }
                }
                SetRows(availableRows[nextIdx]);
            }

            if (kb.eKey.wasPressedThisFrame)
            {
                // E cycles ball counts in the same way, wrapping from 20 back to 1.
                int nextIdx = 0;
                for (int i = 0; i < availableDropCounts.Length; i++)
                {
                    if (availableDropCounts[i] == currentDropCount) { nextIdx = (i + 1) % availableDropCounts.Length; break; }
                }
                SetDropCount(availableDropCounts[nextIdx]);
            }
        }

        private void UpdateFooterHints()
        {
            // Rich-text color tags highlight the key names in the shared footer. It is set once in
            // Open.
            string hints = $"<color=#FFC857>◄ ► ▲ ▼</color> or <color=#FFF4E0>[WASD]</color> Navigate   •   <color=#FFF4E0>[E]</color> Count   •   <color=#FFF4E0>[SPACE]</color> Drop   •   <color=#FFF4E0>[ESC]</color> Back";
            TerminalUIManager.Instance?.SetFooterHint(hints);
        }

        // ----------------------------------------------------------------------
        // PROCEDURAL AUDIO
        // ----------------------------------------------------------------------

        private void PlayPinClick(float pitch)
        {
            // Pin clicks are quieter, at 0.45 volume, with pitch clamped to 0.7 to 1.8. They share
            // the one generated clip with landing sounds.
            if (audioSource == null) return;
            audioSource.pitch = Mathf.Clamp(pitch, 0.7f, 1.8f);
            audioSource.PlayOneShot(GetAudioClickClip(), 0.45f);
        }

        private void PlaySound(float pitch)
        {
            if (audioSource == null) return;
            // Landing sounds play at 0.7 volume, with pitch clamped to 0.8 to 1.6.
            audioSource.pitch = Mathf.Clamp(pitch, 0.8f, 1.6f);
            audioSource.PlayOneShot(GetAudioClickClip(), 0.7f);
        }

        private AudioClip GetAudioClickClip()
        {
            // The clip is generated on first use and cached, so later calls return the same clip.
            if (clickClip != null) return clickClip;
            int sampleRate = 44100;
            int samples = 1200;
            float[] data = new float[samples];
            for (int i = 0; i < samples; i++)
            {
                float t = (float)i / sampleRate;
                // 1200 samples at 44100 Hz last about 27 ms. The exponential envelope decays at a
                // rate of 80 per second, down to about 11 percent by the last sample. The sine
                // runs at 1400 Hz at half amplitude.
                float envelope = Mathf.Exp(-t * 80f);
                data[i] = Mathf.Sin(2f * Mathf.PI * 1400f * t) * envelope * 0.5f;
            }
            // A mono, non-streamed clip, filled with the generated samples in one call.
            clickClip = AudioClip.Create("PlinkoTick", samples, 1, sampleRate, false);
            clickClip.SetData(data, 0);
            return clickClip;
        }

        // ----------------------------------------------------------------------
        // UI COMPONENT FACTORIES
        // ----------------------------------------------------------------------

        private GameObject CreatePill(RectTransform parent, Color bg, Color border, Vector2 anchor, Vector2 pos, Vector2 size, Vector2? pivot = null)
        {
            // A point-anchored panel: anchorMin and anchorMax are the same point, so sizeDelta is
            // its exact size. The pivot stays at the center unless one is given, and the outline
            // uses the same 1.5-unit offset as the main panels.
            var go = new GameObject("Pill", typeof(RectTransform), typeof(Image), typeof(Outline));
            go.transform.SetParent(parent, false);
            var rect = go.GetComponent<RectTransform>();
            rect.anchorMin = anchor;
            rect.anchorMax = anchor;
            if (pivot.HasValue) rect.pivot = pivot.Value;
            rect.anchoredPosition = pos;
            rect.sizeDelta = size;

            var img = go.GetComponent<Image>();
            img.color = bg;

            var outline = go.GetComponent<Outline>();
            outline.effectColor = border;
            outline.effectDistance = new Vector2(1.5f, -1.5f);
            return go;
        }

        private Button CreateButton(RectTransform parent, string label, float fontSize, Color textCol, Color bgCol, Color borderCol,
            Vector2 anchor, Vector2 pos, Vector2 size, Action? onClick)
        {
            var go = CreatePill(parent, bgCol, borderCol, anchor, pos, size);
            var btn = go.AddComponent<Button>();
            // The Action is wrapped in a lambda, because onClick takes a UnityAction. A null
            // Action adds no listener.
            if (onClick != null) btn.onClick.AddListener(() => onClick());

            var colors = btn.colors;
            colors.normalColor = Color.white;
            // These ColorBlock colors multiply the pill's Image color. Components above 1 brighten
            // on hover, and the disabled tint greys the button and makes it partly transparent
            // when RefreshButtons turns it off.
            colors.highlightedColor = new Color(1.2f, 1.2f, 1.2f, 1f);
            colors.pressedColor = new Color(0.85f, 0.85f, 0.85f, 1f);
            colors.disabledColor = new Color(0.4f, 0.4f, 0.4f, 0.7f);
            btn.colors = colors;

            // The label is centered and sized like the button. Its text color never changes, so
            // the disabled look comes only from the tint.
            CreateLabel(go.GetComponent<RectTransform>(), label, fontSize, textCol,
                new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, size, TextAlignmentOptions.Center, bold: true);
            return btn;
        }

        private TextMeshProUGUI CreateLabel(RectTransform parent, string text, float fontSize, Color color,
            Vector2 anchorMin, Vector2 anchorMax, Vector2 pos, Vector2 size, TextAlignmentOptions align,
            bool bold = false, Vector2? pivot = null)
        {
            var go = new GameObject("Label", typeof(RectTransform), typeof(TextMeshProUGUI));
            go.transform.SetParent(parent, false);
            var rect = go.GetComponent<RectTransform>();
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            if (pivot.HasValue) rect.pivot = pivot.Value;
            rect.anchoredPosition = pos;
            rect.sizeDelta = size;

            var tmp = go.GetComponent<TextMeshProUGUI>();
            var font = TerminalUIManager.GetGameTMPFont();
            // Uses the game font when one is available, and otherwise keeps TextMeshPro's default
            // font.
            if (font != null) tmp.font = font;
            tmp.text = text;
            tmp.fontSize = fontSize;
            if (bold) tmp.fontStyle = FontStyles.Bold;
            tmp.color = color;
            tmp.alignment = align;
            // With wrapping off and overflow allowed, long text spills past the rect instead of
            // wrapping or being cut off.
            tmp.enableWordWrapping = false;
            tmp.overflowMode = TextOverflowModes.Overflow;
            return tmp;
        }
    }
}
