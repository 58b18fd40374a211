/*
 * Runs a crash-style betting game on the terminal screen. The player sets a bet and an optional
 * auto cash-out, asks the terminal to start a round, and then watches a rocket climb a multiplier
 * curve until the player cashes out or the rocket explodes. Round start, cash-out and explosion
 * arrive as terminal events that move a four-value state: Idle, Flying, CashedOut, Crashed. The
 * explosion can also be triggered locally once the multiplier reaches the crash point sent with
 * the round start. Tick must run every frame after Open: it advances flight time, reads the
 * multiplier from CrashFlightCurve, zooms the axes, and redraws the grid, trail, rocket and
 * particles. Every graph element is placed through PlotToScreen, which uses a linear time axis and
 * a logarithmic multiplier axis.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace LethalCasinoExtended.Games
{
    /// <summary>
    /// Holds every UI reference and all round state for one opened session. Open builds the UI and
    /// Close destroys it, so the UI fields only point at live objects between those two calls.
    /// </summary>
    public class CrashGame : IArcadeGame
    {
        /// <summary>
        /// Set in Open. It supplies the content root the UI is parented under, the terminal whose
        /// crash events drive rounds, and the back-to-menu callback that ESC invokes.
        /// </summary>
        private TerminalContext context;
        private GameObject rootGO;
        /// <summary>
        /// Colors for every element are read from this when each element is built or refreshed. A
        /// theme change while the game is open reaches only elements repainted afterwards.
        /// </summary>
        private UITheme theme;

        // Left Control Panel UI
        private RectTransform leftPanelRect;
        private TextMeshProUGUI betAmountDisplay;
        private TextMeshProUGUI autoCashoutDisplay;
        private TextMeshProUGUI balanceWarningText;
        private Button betDecBtn, betIncBtn;
        private Button autoDecBtn, autoIncBtn;
        /// <summary>
        /// One button per chip value, kept so RefreshButtons can enable them only in the Idle and
        /// Crashed states.
        /// </summary>
        private Button[] chipButtons;
        private Button halfBtn, doubleBtn, minBtn, maxBtn;
        /// <summary>
        /// These four arrays are indexed in step with autoPresets and sized to its five entries.
        /// RefreshAutoCashoutButtons reads all four by the same index to highlight the selected
        /// preset.
        /// </summary>
        private Button[] autoPresetButtons = new Button[5];
        private TextMeshProUGUI[] autoPresetTexts = new TextMeshProUGUI[5];
        private Outline[] autoPresetOutlines = new Outline[5];
        private Image[] autoPresetBgs = new Image[5];

        /// <summary>
        /// Labels of the stats card. RefreshStats rewrites them from lastCrashMultiplier,
        /// cashedOutPayout and sessionMaxWin.
        /// </summary>
        private TextMeshProUGUI lastCrashText;
        private TextMeshProUGUI currentWinText;
        private TextMeshProUGUI maxWinText;

        // Main action button
        private Button actionButton;
        private TextMeshProUGUI actionButtonText;
        /// <summary>
        /// actionButtonBorder is the outline CreatePill adds, and RefreshButtons recolors it by
        /// state. actionButtonGlow is a second, wider outline whose alpha Tick pulses while flying.
        /// </summary>
        private Outline actionButtonBorder;
        private Outline actionButtonGlow;

        // Right Graph Board UI
        private RectTransform rightBoardRect;
        private TextMeshProUGUI boardTopHintText;

        /// <summary>
        /// Every plotted element is a child of this rect with bottom-left anchors, so its
        /// anchoredPosition is in the same pixel space that PlotToScreen returns. The rect's size
        /// is read again on every call, so the graph follows layout changes.
        /// </summary>
        private RectTransform playfieldContainer;

        // Central multiplier UI
        private TextMeshProUGUI centralMultiplierText;
        private TextMeshProUGUI centralSubtitleText;
        private RectTransform multiplierContainerRect;

        // Adaptive Coordinate Axes constants & state
        private const float PlotMarginLeft = 46.0f;
        private const float PlotMarginRight = 48.0f;
        private const float PlotMarginBottom = 32.0f;
        private const float PlotMarginTop = 32.0f;

        /// <summary>
        /// The currentView values are the axis maxima PlotToScreen uses this frame, in seconds and
        /// in multiplier. The targetView values are where UpdateAutoZoom wants the axes to be.
        /// SmoothDamp moves each current value toward its target and keeps its velocity between
        /// calls in the matching velView field.
        /// </summary>
        private float currentViewMaxT = 14.3f;
        private float currentViewMaxM = 2.0f;
        private float targetViewMaxT = 14.3f;
        private float targetViewMaxM = 2.0f;
        private float velViewT = 0f;
        private float velViewM = 0f;

        /// <summary>
        /// Ten line-and-label objects per axis are created up front. UpdateCoordinateGrid thins its
        /// candidates to at most five per axis, so the remaining objects stay hidden.
        /// </summary>
        private const int MaxHGridLines = 10;
        private const int MaxVGridLines = 10;

        private readonly List<RectTransform> hLineRects = new List<RectTransform>();
        private readonly List<Image> hLineImages = new List<Image>();
        private readonly List<TextMeshProUGUI> hLabels = new List<TextMeshProUGUI>();

        private readonly List<RectTransform> vLineRects = new List<RectTransform>();
        private readonly List<Image> vLineImages = new List<Image>();
        private readonly List<TextMeshProUGUI> vLabels = new List<TextMeshProUGUI>();

        /// <summary>
        /// Multiplier values that can get a horizontal grid line, in ascending order. The thinning
        /// loop keeps every other entry starting from the first, so this order decides which labels
        /// survive.
        /// </summary>
        private readonly float[] candidateMultipliers = new float[]
        {
            1.2f, 1.5f, 2f, 3f, 4f, 5f, 8f, 10f, 15f, 20f,
            30f, 50f, 75f, 100f, 150f, 200f, 250f
        };

        // Rocket & Trajectory Trail state
        private readonly List<RectTransform> trailSegments = new List<RectTransform>();
        /// <summary>
        /// Pooled segments of the flight curve. UpdateTrailAndRocket rewrites all of them every
        /// frame it draws, and the pool size also sets how finely the curve is sampled.
        /// </summary>
        private readonly List<Image> trailImages = new List<Image>();
        private const int TrailSegmentCount = 48;

        private GameObject rocketGO;
        private RectTransform rocketRect;
        private Image rocketImage;
        private Outline rocketGlow;

        /// <summary>
        /// Marks the point where the player cashed out. The marker keeps following that point while
        /// the axes zoom.
        /// </summary>
        private GameObject cashoutMarkerGO;
        private RectTransform cashoutMarkerRect;
        private TextMeshProUGUI cashoutMarkerLabel;
        /// <summary>
        /// cashedOutTime is the local flight time at the moment the cash-out event arrived.
        /// Together with cashedOutMultiplier it positions the marker every frame, so the marker
        /// stays on the curve as the view rescales.
        /// </summary>
        private bool hasCashedOutMarker = false;
        private float cashedOutTime = 0f;

        private GameObject explosionGO;
        private RectTransform explosionRect;
        private Image explosionImage;
        private Outline explosionOutline;
        /// <summary>
        /// Counts down from 0.8 s after an explosion. Tick derives the growth and fade of the
        /// effect from it and hides the effect when it reaches zero.
        /// </summary>
        private float explosionTimer = 0f;

        private RectTransform cashoutPopupRect;
        private TextMeshProUGUI cashoutPopupText;
        /// <summary>
        /// Counts down from 1.2 s while the cash-out popup drifts upward. The popup is hidden when
        /// it runs out.
        /// </summary>
        private float cashoutPopupTimer = 0f;

        // Starfield & Flame particles
        private class StarParticle
        {
            public RectTransform Rect;
            public Image Image;
            public Vector2 Pos;
            public float Speed;
            public float BaseAlpha;
        }

        /// <summary>
        /// Life counts down from MaxLife, and 1 - Life/MaxLife gives the 0 to 1 age that drives
        /// growth, color and fade.
        /// </summary>
        private class FlameParticle
        {
            public RectTransform Rect;
            public Image Image;
            public Vector2 Pos;
            public float Life;
            public float MaxLife;
        }

        private readonly List<StarParticle> stars = new List<StarParticle>();
        private readonly List<FlameParticle> flames = new List<FlameParticle>();

        // Game State
        private int currentBet = 5;
        private float currentAutoCashout = 2.0f;
        /// <summary>
        /// Values behind the five preset pills, in the same order as their labels. The 0.0 entry is
        /// the OFF pill, because SetAutoCashout treats anything at or below 1.0 as off.
        /// </summary>
        private readonly float[] autoPresets = new float[] { 1.5f, 2.0f, 3.0f, 5.0f, 0.0f };
        /// <summary>
        /// Ordered ladder stepped by the +/- buttons and the up/down keys. It contains every preset
        /// value, so cycling from a preset always finds that preset's index.
        /// </summary>
        private readonly float[] availableAutoValues = new float[] { 0.0f, 1.2f, 1.5f, 2.0f, 2.5f, 3.0f, 5.0f, 10.0f, 20.0f };

        /// <summary>
        /// The multiplier shown this frame. During a flight Tick recomputes it from
        /// roundFlightTime, and the explosion handler pins it to the crash value.
        /// </summary>
        private float currentMultiplier = 1.0f;
        private float roundFlightTime = 0.0f;

        private int cashedOutPayout = 0;
        private float cashedOutMultiplier = 0.0f;
        /// <summary>
        /// 0 means no crash has been seen yet, and RefreshStats shows "--" for it. ResetToIdleState
        /// leaves it alone, so the last crash stays visible across rounds.
        /// </summary>
        private float lastCrashMultiplier = 0.0f;
        /// <summary>
        /// Largest payout seen since this object was created. Nothing in the reset path clears it.
        /// </summary>
        private int sessionMaxWin = 0;
        /// <summary>
        /// Crash point received with the round-start event; Tick ends the flight locally when the
        /// curve reaches it. The reset value 1.0 fails the Tick check, which requires more than
        /// 1.0, so no local explosion fires until a round has supplied a value.
        /// </summary>
        private float authoritativeCrashPoint = 1.0f;

        /// <summary>
        /// Flying is the only state in which the action button cashes out. In CashedOut the rocket
        /// keeps flying for display until the crash event, or the local crash check, moves the
        /// state to Crashed.
        /// </summary>
        public enum GameState
        {
            Idle, Flying, CashedOut, Crashed
        }
        private GameState state = GameState.Idle;
        /// <summary>
        /// Set to 0.2 s on each accepted action press and decremented in Tick. A click and a key
        /// press landing together therefore act only once.
        /// </summary>
        private float actionDebounceTimer = 0.0f;
        /// <summary>
        /// Throttles the graph debug log in UpdateTrailAndRocket to one line every 0.5 s.
        /// </summary>
        private float debugLogTimer = 0f;

        // Audio
        private AudioSource audioSource;
        /// <summary>
        /// Generated on first use by GetRocketRumbleClip and reused afterwards.
        /// </summary>
        private AudioClip rocketRumbleClip;

        // IArcadeGame Standard Implementation

        public string Id => "crash";
        public string DisplayName => "CRASH";
        public string Description => "Ride the multiplier rocket. Jump out before it crashes.";
        /// <summary>
        /// The same sprite is used as the rocket graphic on the board.
        /// </summary>
        public Sprite Icon => ArcadeUISprites.GetGameIconSprite("crash");
        public bool IsImplemented => true;

        /// <summary>
        /// The order of steps matters here. Terminal events are subscribed first, and BuildUI must
        /// run before anything writes to labels. ResetToIdleState then lays out the grid and places
        /// the rocket at t=0 on the freshly built playfield, and the Refresh calls paint the
        /// initial button and stats state.
        /// </summary>
        public void Open(TerminalContext ctx)
        {
            context = ctx;
            // Without a UI manager a locally built theme is used, so theme is never null for the
            // builders below.
            theme = TerminalUIManager.Instance != null ? TerminalUIManager.Instance.CurrentTheme : UITheme.Create(new Color(1f, 0.20f, 0.55f));

            // The three handlers below are the only way a round starts or cashes out here. The
            // explosion can also come from Tick's local crash check.
            Terminal t = context?.Session?.Terminal;
            if (t != null)
            {
                t.OnCrashRoundStarted += HandleCrashRoundStartedNetwork;
                t.OnCrashCashedOut += HandleCrashCashedOutNetwork;
                t.OnCrashExploded += HandleCrashExplodedNetwork;
            }

            TerminalUIManager.Instance?.SetHeaderTitle(DisplayName, theme.Accent);
            // The footer text is set once per open. It is not refreshed on state changes.
            UpdateFooterHints();

            if (TerminalUIManager.Instance != null)
            {
                audioSource = TerminalUIManager.Instance.GetComponent<AudioSource>();
            }

            BuildUI();

            // Each Open resets the bet to the configured minimum (5 without a config) and the auto
            // cash-out to 2.0x. The pill label was created already reading "2.00x", so it matches
            // without another refresh.
            int minBet = Plugin.TerminalConfig != null ? Plugin.TerminalConfig.MinBet.Value : 5;
            currentBet = minBet;
            if (betAmountDisplay != null) betAmountDisplay.text = $"${currentBet}";
            currentAutoCashout = 2.0f;

            ResetToIdleState();
            RefreshAutoCashoutButtons();
            RefreshStats();
            RefreshButtons();
        }

        /// <summary>
        /// Must run before this instance is dropped or reopened, because it removes the event
        /// handlers that Open added and destroys the UI tree.
        /// </summary>
        public void Close()
        {
            Plugin.Logger?.LogInfo("[CrashGame] Closing Crash");
            // A flight still in progress gets a cash-out request at the multiplier currently
            // shown. The handlers are removed right after, so the result event of that request
            // cannot reach this object.
            if (state == GameState.Flying)
            {
                context?.Session?.Terminal?.RequestCashOutCrash(currentMultiplier);
            }

            Terminal t = context?.Session?.Terminal;
            if (t != null)
            {
                t.OnCrashRoundStarted -= HandleCrashRoundStartedNetwork;
                t.OnCrashCashedOut -= HandleCrashCashedOutNetwork;
                t.OnCrashExploded -= HandleCrashExplodedNetwork;
            }

            // The lists only hold references. The objects themselves go away with rootGO, which is
            // the ancestor of the grid, trail, stars and flames.
            trailSegments.Clear();
            trailImages.Clear();
            stars.Clear();
            flames.Clear();
            hLineRects.Clear();
            hLineImages.Clear();
            hLabels.Clear();
            vLineRects.Clear();
            vLineImages.Clear();
            vLabels.Clear();

            if (rootGO != null)
            {
                GameObject.Destroy(rootGO);
                rootGO = null;
            }
        }

        public void ResolveRound(TerminalRound round) { }

        // Adaptive plotting coordinate transformations
        public Vector2 PlotToScreen(float t, float m)
        {
            // The 680x440 defaults apply while the rect has not been laid out yet, which shows as
            // a size of 50 or less.
            float containerW = 680f;
            float containerH = 440f;
            if (playfieldContainer != null)
            {
                if (playfieldContainer.rect.width > 50f) containerW = playfieldContainer.rect.width;
                if (playfieldContainer.rect.height > 50f) containerH = playfieldContainer.rect.height;
            }

            float plotLeft = PlotMarginLeft;
            // The Max calls keep the plot at least 50 px wide and tall, even in a tiny container.
            float plotRight = Mathf.Max(plotLeft + 50f, containerW - PlotMarginRight);
            float plotBottom = PlotMarginBottom;
            float plotTop = Mathf.Max(plotBottom + 50f, containerH - PlotMarginTop);

            // The 1.0 floor keeps t/vt from blowing up if the view width collapses.
            float vt = Mathf.Max(1.0f, currentViewMaxT);
            float progressX = Mathf.Clamp01(t / vt);
            float x = plotLeft + (plotRight - plotLeft) * progressX;

            // The 1.05 floor keeps log(vm) above zero. At 1.0 the log would be 0 and the division
            // below would be undefined.
            float vm = Mathf.Max(1.05f, currentViewMaxM);
            // Multipliers below 1 sit on the baseline, and anything past the view maximum is
            // clamped to the top edge by Clamp01.
            float logM = Mathf.Log(Mathf.Max(1.0f, m));
            float logMax = Mathf.Log(vm);
            float progressY = Mathf.Clamp01(logM / logMax);
            float y = plotBottom + (plotTop - plotBottom) * progressY;

            return new Vector2(x, y);
        }

        /// <summary>
        /// Splits the content root into a left control panel taking 35% of the width and a right
        /// graph board taking the rest. Both have 10 px outer margins and a 6 px gap between them.
        /// </summary>
        private void BuildUI()
        {
            rootGO = new GameObject("CrashRoot", typeof(RectTransform));
            rootGO.transform.SetParent(context.ContentRoot, false);
            RectTransform rootRect = rootGO.GetComponent<RectTransform>();
            rootRect.anchorMin = Vector2.zero;
            rootRect.anchorMax = Vector2.one;
            rootRect.offsetMin = Vector2.zero;
            rootRect.offsetMax = Vector2.zero;

            // Left Panel
            GameObject leftGO = new GameObject("LeftPanel", typeof(RectTransform), typeof(Image), typeof(Outline));
            leftGO.transform.SetParent(rootRect, false);
            leftPanelRect = leftGO.GetComponent<RectTransform>();
            leftPanelRect.anchorMin = new Vector2(0f, 0f);
            leftPanelRect.anchorMax = new Vector2(0.35f, 1f);
            leftPanelRect.offsetMin = new Vector2(10f, 10f);
            leftPanelRect.offsetMax = new Vector2(-6f, -10f);

            Image leftImg = leftGO.GetComponent<Image>();
            leftImg.color = theme.PanelBg;
            Outline leftOut = leftGO.GetComponent<Outline>();
            leftOut.effectColor = new Color(theme.AccentDim.r, theme.AccentDim.g, theme.AccentDim.b, 0.45f);
            leftOut.effectDistance = new Vector2(1.5f, -1.5f);

            // Builds the controls after the panel so they are the panel's children and are drawn
            // on top of its background.
            BuildLeftControls(leftPanelRect);

            // Right Board
            GameObject rightGO = new GameObject("RightBoard", typeof(RectTransform), typeof(Image), typeof(Outline));
            rightGO.transform.SetParent(rootRect, false);
            rightBoardRect = rightGO.GetComponent<RectTransform>();
            rightBoardRect.anchorMin = new Vector2(0.35f, 0f);
            rightBoardRect.anchorMax = new Vector2(1f, 1f);
            rightBoardRect.offsetMin = new Vector2(6f, 10f);
            rightBoardRect.offsetMax = new Vector2(-10f, -10f);

            Image rightImg = rightGO.GetComponent<Image>();
            rightImg.color = theme.PanelBg;
            Outline rightOut = rightGO.GetComponent<Outline>();
            rightOut.effectColor = new Color(theme.AccentDim.r, theme.AccentDim.g, theme.AccentDim.b, 0.45f);
            rightOut.effectDistance = new Vector2(1.5f, -1.5f);

            BuildRightBoard(rightBoardRect);
        }

        /// <summary>
        /// Lays out the upper controls from the panel's top-center anchor with fixed pixel offsets,
        /// down to the stats card. The warning text and the action button are anchored
        /// bottom-center, so they stay at the bottom when the panel height changes.
        /// </summary>
        private void BuildLeftControls(RectTransform parent)
        {
            // BET AMOUNT Section
            CreateLabel(parent, "BET AMOUNT", 14, theme.TextSecondary, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0f, -18f), new Vector2(320f, 18f), TextAlignmentOptions.Center, true);

            // The bet row uses the same -96/0/+96 x layout as the multiplier row and the auto
            // cash-out row, so the columns line up.
            float betRowY = -48f;
            betDecBtn = CreateButton(parent, "-", 22, theme.TextPrimary, theme.TileBg, theme.AccentDim,
                new Vector2(0.5f, 1f), new Vector2(-96f, betRowY), new Vector2(44f, 28f), () => AdjustBet(-5));

            // The pill only frames the text. betAmountDisplay is its child label and is rewritten
            // by SetBet.
            GameObject betDisplayObj = CreatePill(parent, theme.TileBgSelected, theme.Accent, new Vector2(0.5f, 1f), new Vector2(0f, betRowY), new Vector2(132f, 28f));
            betAmountDisplay = CreateLabel(betDisplayObj.GetComponent<RectTransform>(), $"${currentBet}", 19, theme.Gold, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(128f, 26f), TextAlignmentOptions.Center, true);

            betIncBtn = CreateButton(parent, "+", 22, theme.TextPrimary, theme.TileBg, theme.AccentDim,
                new Vector2(0.5f, 1f), new Vector2(96f, betRowY), new Vector2(44f, 28f), () => AdjustBet(5));

            // Chip Buttons
            float chipRowY = -86f;
            // Chip centers are spaced 64 px apart around zero. With five chips the total span is
            // 256, so x = -128, -64, 0, 64, 128.
            int[] chips = new int[] { 5, 10, 25, 50, 100 };
            chipButtons = new Button[chips.Length];
            float chipW = 58f;
            float cgap = 64f;
            float chipTotalW = (cgap * (chips.Length - 1));
            float chipStartX = -chipTotalW / 2f;

            for (int i = 0; i < chips.Length; i++)
            {
                // val is a fresh local on each pass, so each lambda captures its own chip value
                // rather than the shared loop index.
                int val = chips[i];
                float cx = chipStartX + i * cgap;
                chipButtons[i] = CreateButton(parent, $"{val}", 14, theme.TextPrimary, theme.TileBg, theme.AccentDim,
                    new Vector2(0.5f, 1f), new Vector2(cx, chipRowY), new Vector2(chipW, 24f), () => SetBet(val));
            }

            // Multipliers Row
            float multRowY = -116f;
            halfBtn = CreateButton(parent, "1/2", 13, theme.TextSecondary, theme.TileBg, theme.AccentDim, new Vector2(0.5f, 1f), new Vector2(-96f, multRowY), new Vector2(58f, 24f), HalveBet);
            doubleBtn = CreateButton(parent, "2X", 13, theme.TextSecondary, theme.TileBg, theme.AccentDim, new Vector2(0.5f, 1f), new Vector2(-32f, multRowY), new Vector2(58f, 24f), DoubleBet);
            // MIN and MAX read the config when clicked, not when built, so a config change is
            // honored on the next click.
            minBtn = CreateButton(parent, "MIN", 13, theme.TextSecondary, theme.TileBg, theme.AccentDim, new Vector2(0.5f, 1f), new Vector2(32f, multRowY), new Vector2(58f, 24f), () => SetBet(Plugin.TerminalConfig != null ? Plugin.TerminalConfig.MinBet.Value : 5));
            maxBtn = CreateButton(parent, "MAX", 13, theme.TextSecondary, theme.TileBg, theme.AccentDim, new Vector2(0.5f, 1f), new Vector2(96f, multRowY), new Vector2(58f, 24f), () => SetBet(Plugin.TerminalConfig != null ? Plugin.TerminalConfig.MaxBet.Value : 100));

            // AUTO CASH OUT Section
            CreateLabel(parent, "AUTO CASH OUT", 14, theme.TextSecondary, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0f, -146f), new Vector2(320f, 18f), TextAlignmentOptions.Center, true);

            // The - and + steps move through availableAutoValues one entry at a time, and both
            // ends clamp.
            float autoRowY = -170f;
            autoDecBtn = CreateButton(parent, "-", 22, theme.TextPrimary, theme.TileBg, theme.AccentDim,
                new Vector2(0.5f, 1f), new Vector2(-96f, autoRowY), new Vector2(44f, 26f), () => CycleAutoCashout(-1));

            GameObject autoDisplayObj = CreatePill(parent, theme.TileBgSelected, theme.AccentDim, new Vector2(0.5f, 1f), new Vector2(0f, autoRowY), new Vector2(132f, 26f));
            autoCashoutDisplay = CreateLabel(autoDisplayObj.GetComponent<RectTransform>(), "2.00x", 17, theme.Mint, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(128f, 24f), TextAlignmentOptions.Center, true);

            autoIncBtn = CreateButton(parent, "+", 22, theme.TextPrimary, theme.TileBg, theme.AccentDim,
                new Vector2(0.5f, 1f), new Vector2(96f, autoRowY), new Vector2(44f, 26f), () => CycleAutoCashout(1));

            // Auto presets grid
            float aPresetRowY = -202f;
            // The labels must stay in the same order as autoPresets, since both are read by the
            // same index i.
            string[] autoLabels = new string[] { "1.5x", "2.0x", "3.0x", "5.0x", "OFF" };
            float aw = 58f;
            float agap = 64f;
            float aTotalW = (agap * (autoPresets.Length - 1));
            float aStartX = -aTotalW / 2f;

            for (int i = 0; i < autoPresets.Length; i++)
            {
                // pVal is copied per iteration for the same capture reason as the chip loop.
                float pVal = autoPresets[i];
                float ax = aStartX + i * agap;
                GameObject pillObj = CreatePill(parent, theme.TileBg, theme.AccentDim, new Vector2(0.5f, 1f), new Vector2(ax, aPresetRowY), new Vector2(aw, 24f));
                // The Button is added straight onto the pill, so the pill's Image and Outline are
                // what RefreshAutoCashoutButtons recolors for the selection highlight.
                Button aBtn = pillObj.AddComponent<Button>();
                aBtn.onClick.AddListener(() => SetAutoCashout(pVal));

                autoPresetButtons[i] = aBtn;
                autoPresetBgs[i] = pillObj.GetComponent<Image>();
                autoPresetOutlines[i] = pillObj.GetComponent<Outline>();
                autoPresetTexts[i] = CreateLabel(pillObj.GetComponent<RectTransform>(), autoLabels[i], 13, theme.TextSecondary, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(aw, 22f), TextAlignmentOptions.Center, true);
            }

            // Game stats card
            GameObject statsGO = CreatePill(parent, theme.TileBg, theme.AccentDim, new Vector2(0.5f, 1f), new Vector2(0f, -236f), new Vector2(328f, 96f), new Vector2(0.5f, 1f));
            RectTransform statsRect = statsGO.GetComponent<RectTransform>();

            CreateLabel(statsRect, "GAME STATS", 14, theme.Accent, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0f, -14f), new Vector2(300f, 16f), TextAlignmentOptions.Center, true, new Vector2(0.5f, 0.5f));

            CreateLabel(statsRect, "LAST CRASH:", 14, theme.TextSecondary, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(16f, -36f), new Vector2(110f, 18f), TextAlignmentOptions.Left, false, new Vector2(0f, 0.5f));
            // The value labels are anchored at the card's right edge with a right pivot, so
            // numbers of any width end flush at 16 px from the edge.
            lastCrashText = CreateLabel(statsRect, "--", 15, theme.TextMuted, new Vector2(1f, 1f), new Vector2(1f, 1f), new Vector2(-16f, -36f), new Vector2(160f, 18f), TextAlignmentOptions.Right, true, new Vector2(1f, 0.5f));

            CreateLabel(statsRect, "CURRENT WIN:", 14, theme.TextSecondary, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(16f, -56f), new Vector2(110f, 18f), TextAlignmentOptions.Left, false, new Vector2(0f, 0.5f));
            currentWinText = CreateLabel(statsRect, "--", 15, theme.Gold, new Vector2(1f, 1f), new Vector2(1f, 1f), new Vector2(-16f, -56f), new Vector2(160f, 18f), TextAlignmentOptions.Right, true, new Vector2(1f, 0.5f));

            CreateLabel(statsRect, "MAX WIN:", 14, theme.TextSecondary, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(16f, -76f), new Vector2(110f, 18f), TextAlignmentOptions.Left, false, new Vector2(0f, 0.5f));
            maxWinText = CreateLabel(statsRect, "$0", 15, theme.Mint, new Vector2(1f, 1f), new Vector2(1f, 1f), new Vector2(-16f, -76f), new Vector2(160f, 18f), TextAlignmentOptions.Right, true, new Vector2(1f, 0.5f));

            // Warning text above ACTION button
            balanceWarningText = CreateLabel(parent, "", 14, new Color(1f, 0.35f, 0.35f, 1f), new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(0f, 68f), new Vector2(320f, 20f), TextAlignmentOptions.Center, true);

            // Bottom Action Button
            GameObject actionGO = CreatePill(parent, theme.TileBg, theme.Accent, new Vector2(0.5f, 0f), new Vector2(0f, 32f), new Vector2(328f, 50f));
            actionButton = actionGO.AddComponent<Button>();
            actionButton.onClick.AddListener(OnActionButtonClicked);

            actionButtonBorder = actionGO.GetComponent<Outline>();
            // A second Outline on the same object draws a wider halo around the border outline.
            // Tick animates only this one.
            actionButtonGlow = actionGO.AddComponent<Outline>();
            actionButtonGlow.effectColor = new Color(theme.Accent.r, theme.Accent.g, theme.Accent.b, 0.35f);
            actionButtonGlow.effectDistance = new Vector2(3f, -3f);

            // The text is only a placeholder until the first RefreshButtons call sets it by state.
            actionButtonText = CreateLabel(actionGO.GetComponent<RectTransform>(), $"LAUNCH ROCKET (${currentBet})", 20, theme.TextPrimary, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(310f, 44f), TextAlignmentOptions.Center, true);
        }

        /// <summary>
        /// Children are created in draw order, because later siblings render on top. The order is
        /// grid, stars, trail, cashout marker, rocket, then the multiplier text, explosion and
        /// popup. Flame puffs are added later at runtime, so they end up above all of these.
        /// </summary>
        private void BuildRightBoard(RectTransform parent)
        {
            // Header banner strip
            GameObject stripGO = new GameObject("BoardHeaderStrip", typeof(RectTransform), typeof(Image));
            stripGO.transform.SetParent(parent, false);
            RectTransform stripRect = stripGO.GetComponent<RectTransform>();
            stripRect.anchorMin = new Vector2(0f, 1f);
            stripRect.anchorMax = new Vector2(1f, 1f);
            // The strip is 52 px tall at the top of the board, and the playfield's top offset of
            // -52 starts right below it.
            stripRect.offsetMin = new Vector2(0f, -52f);
            stripRect.offsetMax = new Vector2(0f, 0f);
            Image stripImg = stripGO.GetComponent<Image>();
            stripImg.color = new Color(theme.PanelBg.r * 0.8f, theme.PanelBg.g * 0.8f, theme.PanelBg.b * 0.8f, 0.6f);

            GameObject stripBorderGO = new GameObject("StripDivider", typeof(RectTransform), typeof(Image));
            stripBorderGO.transform.SetParent(stripRect, false);
            RectTransform stripBorderRect = stripBorderGO.GetComponent<RectTransform>();
            stripBorderRect.anchorMin = new Vector2(0f, 0f);
            stripBorderRect.anchorMax = new Vector2(1f, 0f);
            stripBorderRect.offsetMin = Vector2.zero;
            stripBorderRect.offsetMax = new Vector2(0f, 1.5f);
            Image stripBorderImg = stripBorderGO.GetComponent<Image>();
            stripBorderImg.color = new Color(theme.Accent.r, theme.Accent.g, theme.Accent.b, 0.25f);

            // The hint line is rewritten at round start, at cash-out, at explosion and on reset.
            boardTopHintText = CreateLabel(stripRect, "SET BET & LAUNCH   •   CASH OUT BEFORE CRASH!", 16, theme.TextPrimary, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(640f, 32f), TextAlignmentOptions.Center, true);

            // Adaptive plotting area
            GameObject plotGO = new GameObject("PlayfieldContainer", typeof(RectTransform), typeof(Image));
            plotGO.transform.SetParent(parent, false);
            playfieldContainer = plotGO.GetComponent<RectTransform>();
            playfieldContainer.anchorMin = new Vector2(0f, 0f);
            playfieldContainer.anchorMax = new Vector2(1f, 1f);
            playfieldContainer.offsetMin = new Vector2(16f, 16f);
            // The 16 px side and bottom insets, plus the 52 px top inset matching the strip,
            // define the rect that PlotToScreen measures.
            playfieldContainer.offsetMax = new Vector2(-16f, -52f);

            Image plotBgImg = plotGO.GetComponent<Image>();
            plotBgImg.color = new Color(0f, 0f, 0f, 0.35f);

            // These builders run in this order because it sets the sibling order, and so which
            // layer covers which.
            BuildCoordinateGrid(playfieldContainer);
            BuildStarfield(playfieldContainer);
            BuildTrajectoryTrail(playfieldContainer);
            BuildCashoutMarker(playfieldContainer);
            BuildRocket(playfieldContainer);

            // Central multiplier stack
            GameObject multiGO = new GameObject("MultiplierDisplay", typeof(RectTransform));
            multiGO.transform.SetParent(playfieldContainer, false);
            multiplierContainerRect = multiGO.GetComponent<RectTransform>();
            // Anchored and pivoted at the playfield's top-center, so the large readout sits 14 px
            // below the top edge whatever the plot size.
            multiplierContainerRect.anchorMin = new Vector2(0.5f, 1f);
            multiplierContainerRect.anchorMax = new Vector2(0.5f, 1f);
            multiplierContainerRect.pivot = new Vector2(0.5f, 1f);
            multiplierContainerRect.anchoredPosition = new Vector2(0f, -14f);
            multiplierContainerRect.sizeDelta = new Vector2(440f, 100f);

            centralMultiplierText = CreateLabel(multiplierContainerRect, "1.00x", 54, theme.TextPrimary,
                new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0f, 0f), new Vector2(400f, 54f),
                TextAlignmentOptions.Center, true, new Vector2(0.5f, 1f));

            // Sits 70 px under the top of the multiplier text. UpdateMultiplierDisplay rewrites it
            // each frame with the live payout while flying.
            centralSubtitleText = CreateLabel(multiplierContainerRect, "READY TO LAUNCH", 16, theme.TextSecondary,
                new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0f, -70f), new Vector2(440f, 24f),
                TextAlignmentOptions.Center, true, new Vector2(0.5f, 1f));

            // Explosion Effect
            explosionGO = new GameObject("ExplosionEffect", typeof(RectTransform), typeof(Image), typeof(Outline));
            explosionGO.transform.SetParent(playfieldContainer, false);
            explosionRect = explosionGO.GetComponent<RectTransform>();
            explosionRect.anchorMin = Vector2.zero;
            explosionRect.anchorMax = Vector2.zero;
            explosionRect.pivot = new Vector2(0.5f, 0.5f);
            explosionRect.sizeDelta = new Vector2(70f, 70f);

            explosionImage = explosionGO.GetComponent<Image>();
            explosionImage.color = new Color(1f, 0.25f, 0.20f, 0.9f);
            explosionOutline = explosionGO.GetComponent<Outline>();
            explosionOutline.effectColor = new Color(1f, 0.8f, 0.2f, 1f);
            explosionOutline.effectDistance = new Vector2(2f, -2f);
            explosionGO.SetActive(false);

            // Cashout Popup Label
            GameObject popupGO = new GameObject("CashoutPopup", typeof(RectTransform), typeof(TextMeshProUGUI), typeof(Outline));
            popupGO.transform.SetParent(playfieldContainer, false);
            cashoutPopupRect = popupGO.GetComponent<RectTransform>();
            cashoutPopupRect.anchorMin = new Vector2(0.5f, 0.5f);
            cashoutPopupRect.anchorMax = new Vector2(0.5f, 0.5f);
            cashoutPopupRect.sizeDelta = new Vector2(300f, 40f);
            cashoutPopupText = popupGO.GetComponent<TextMeshProUGUI>();
            TMP_FontAsset gameFont = TerminalUIManager.GetGameTMPFont();
            if (gameFont != null) cashoutPopupText.font = gameFont;
            cashoutPopupText.fontSize = 24f;
            cashoutPopupText.fontStyle = FontStyles.Bold;
            cashoutPopupText.alignment = TextAlignmentOptions.Center;
            cashoutPopupText.color = theme.Gold;
            cashoutPopupText.enableWordWrapping = false;
            Outline pOut = popupGO.GetComponent<Outline>();
            pOut.effectColor = new Color(0f, 0f, 0f, 0.9f);
            pOut.effectDistance = new Vector2(1.5f, -1.5f);
            popupGO.SetActive(false);
        }

        /// <summary>
        /// Creates the pooled grid objects once, all hidden. UpdateCoordinateGrid later only moves,
        /// resizes, relabels and toggles them.
        /// </summary>
        private void BuildCoordinateGrid(RectTransform parent)
        {
            GameObject gridContainer = new GameObject("GridContainer", typeof(RectTransform));
            gridContainer.transform.SetParent(parent, false);
            RectTransform gridRect = gridContainer.GetComponent<RectTransform>();
            gridRect.anchorMin = Vector2.zero;
            gridRect.anchorMax = Vector2.one;
            gridRect.offsetMin = Vector2.zero;
            gridRect.offsetMax = Vector2.zero;

            Color lineColor = new Color(theme.AccentDim.r, theme.AccentDim.g, theme.AccentDim.b, 0.15f);
            Color labelColor = theme.TextMuted;

            // Horizontal Lines
            for (int i = 0; i < MaxHGridLines; i++)
            {
                GameObject lineGO = new GameObject($"HLine_{i}", typeof(RectTransform), typeof(Image));
                lineGO.transform.SetParent(gridContainer.transform, false);
                RectTransform lineRect = lineGO.GetComponent<RectTransform>();
                lineRect.anchorMin = Vector2.zero;
                lineRect.anchorMax = Vector2.zero;
                // The left-middle pivot lets a horizontal line start at plotLeft and be centered
                // vertically on its multiplier's y.
                lineRect.pivot = new Vector2(0f, 0.5f);

                Image img = lineGO.GetComponent<Image>();
                img.color = lineColor;

                // The label width equals PlotMarginLeft. The label is placed later at plotRight +
                // 6, inside the right margin.
                TextMeshProUGUI label = CreateLabel(gridContainer.GetComponent<RectTransform>(), "", 12, labelColor,
                    Vector2.zero, Vector2.zero, Vector2.zero, new Vector2(PlotMarginLeft, 16f), TextAlignmentOptions.Left, false, new Vector2(0f, 0.5f));

                lineGO.SetActive(false);
                label.gameObject.SetActive(false);

                hLineRects.Add(lineRect);
                hLineImages.Add(img);
                hLabels.Add(label);
            }

            // Vertical Lines
            for (int i = 0; i < MaxVGridLines; i++)
            {
                GameObject lineGO = new GameObject($"VLine_{i}", typeof(RectTransform), typeof(Image));
                lineGO.transform.SetParent(gridContainer.transform, false);
                RectTransform lineRect = lineGO.GetComponent<RectTransform>();
                lineRect.anchorMin = Vector2.zero;
                lineRect.anchorMax = Vector2.zero;
                // The bottom-center pivot lets a vertical line grow upward from plotBottom by the
                // plot height.
                lineRect.pivot = new Vector2(0.5f, 0f);

                Image img = lineGO.GetComponent<Image>();
                img.color = lineColor;

                // The top-center pivot makes the time label hang down from its anchor, which is
                // set 8 px below the plot.
                TextMeshProUGUI label = CreateLabel(gridContainer.GetComponent<RectTransform>(), "", 12, labelColor,
                    Vector2.zero, Vector2.zero, Vector2.zero, new Vector2(42f, 16f), TextAlignmentOptions.Center, false, new Vector2(0.5f, 1f));

                lineGO.SetActive(false);
                label.gameObject.SetActive(false);

                vLineRects.Add(lineRect);
                vLineImages.Add(img);
                vLabels.Add(label);
            }
        }

        /// <summary>
        /// Recomputes the plot bounds exactly as PlotToScreen does, so the lines and labels share
        /// its geometry. It runs every frame in every state because the axes may still be zooming.
        /// </summary>
        private void UpdateCoordinateGrid()
        {
            if (playfieldContainer == null) return;

            float containerW = playfieldContainer.rect.width > 50f ? playfieldContainer.rect.width : 680f;
            float containerH = playfieldContainer.rect.height > 50f ? playfieldContainer.rect.height : 440f;
            float plotLeft = PlotMarginLeft;
            float plotRight = Mathf.Max(plotLeft + 50f, containerW - PlotMarginRight);
            float plotBottom = PlotMarginBottom;
            float plotTop = Mathf.Max(plotBottom + 50f, containerH - PlotMarginTop);
            float w = plotRight - plotLeft;
            float h = plotTop - plotBottom;

            // Calculate horizontal lines (specific target multipliers)
            List<float> visibleMultipliers = new List<float>();
            for (int i = 0; i < candidateMultipliers.Length; i++)
            {
                float m = candidateMultipliers[i];
                // The 0.96 factor keeps a line off the top edge. With the starting view of 2.0x
                // the cutoff is 1.92, so only 1.2 and 1.5 qualify.
                if (m >= 1.15f && m <= currentViewMaxM * 0.96f)
                {
                    visibleMultipliers.Add(m);
                }
            }

            // Label collision prevention
            while (visibleMultipliers.Count > 5)
            {
                List<float> filtered = new List<float>();
                for (int i = 0; i < visibleMultipliers.Count; i += 2)
                {
                    filtered.Add(visibleMultipliers[i]);
                }
                visibleMultipliers = filtered;
            }

            for (int idx = 0; idx < MaxHGridLines; idx++)
            {
                if (idx < visibleMultipliers.Count)
                {
                    float m = visibleMultipliers[idx];
                    // Only the y of this result is used. Time 0 just keeps the call valid.
                    Vector2 pos = PlotToScreen(0f, m);

                    hLineRects[idx].anchoredPosition = new Vector2(plotLeft, pos.y);
                    hLineRects[idx].sizeDelta = new Vector2(w, 1.2f);
                    hLineRects[idx].gameObject.SetActive(true);

                    // Values of 10 or more print without decimals, so 15 becomes "15x" while 1.5
                    // becomes "1.5x".
                    hLabels[idx].text = (m >= 10f ? m.ToString("0") : m.ToString("0.0")) + "x";
                    hLabels[idx].rectTransform.anchoredPosition = new Vector2(plotRight + 6f, pos.y);
                    hLabels[idx].gameObject.SetActive(true);
                }
                else
                {
                    hLineRects[idx].gameObject.SetActive(false);
                    hLabels[idx].gameObject.SetActive(false);
                }
            }

            // Calculate vertical lines (evenly spaced time steps, at most 5)
            float stepT;
            if (currentViewMaxT <= 12f) stepT = 3f;
            else if (currentViewMaxT <= 25f) stepT = 5f;
            else if (currentViewMaxT <= 50f) stepT = 10f;
            else stepT = 20f;

            List<float> visibleTimes = new List<float>();
            // The first mark is one step in, so the origin itself never gets a line. For a 14.3 s
            // view the limit is 13.73, which gives marks at 5 and 10.
            for (float t = stepT; t <= currentViewMaxT * 0.96f; t += stepT)
            {
                visibleTimes.Add(t);
            }

            // The same thinning as for the multipliers. A 200 s view yields 20 to 180 in steps of
            // 20, which is nine marks, thinned to 20, 60, 100, 140, 180.
            while (visibleTimes.Count > 5)
            {
                List<float> filtered = new List<float>();
                for (int i = 0; i < visibleTimes.Count; i += 2)
                {
                    filtered.Add(visibleTimes[i]);
                }
                visibleTimes = filtered;
            }

            for (int idx = 0; idx < MaxVGridLines; idx++)
            {
                if (idx < visibleTimes.Count)
                {
                    float t = visibleTimes[idx];
                    // Only the x of this result is used. The multiplier 1 puts the point on the
                    // baseline.
                    Vector2 pos = PlotToScreen(t, 1f);

                    vLineRects[idx].anchoredPosition = new Vector2(pos.x, plotBottom);
                    vLineRects[idx].sizeDelta = new Vector2(1.2f, h);
                    vLineRects[idx].gameObject.SetActive(true);

                    // Whole seconds are printed, which fits because every step value is a whole
                    // number.
                    vLabels[idx].text = $"{t:0}s";
                    vLabels[idx].rectTransform.anchoredPosition = new Vector2(pos.x, plotBottom - 8f);
                    vLabels[idx].gameObject.SetActive(true);
                }
                else
                {
                    vLineRects[idx].gameObject.SetActive(false);
                    vLabels[idx].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Creates the fixed pool of trail segments under their own full-size container. The
        /// segments start hidden until a flight time above zero is drawn.
        /// </summary>
        private void BuildTrajectoryTrail(RectTransform parent)
        {
            GameObject trailContainer = new GameObject("TrailContainer", typeof(RectTransform));
            trailContainer.transform.SetParent(parent, false);
            RectTransform trailRect = trailContainer.GetComponent<RectTransform>();
            trailRect.anchorMin = Vector2.zero;
            trailRect.anchorMax = Vector2.one;
            trailRect.offsetMin = Vector2.zero;
            trailRect.offsetMax = Vector2.zero;

            for (int i = 0; i < TrailSegmentCount; i++)
            {
                GameObject segGO = new GameObject($"TrailSeg_{i}", typeof(RectTransform), typeof(Image));
                segGO.transform.SetParent(trailRect, false);
                RectTransform segRect = segGO.GetComponent<RectTransform>();
                segRect.anchorMin = Vector2.zero;
                segRect.anchorMax = Vector2.zero;
                segRect.pivot = new Vector2(0.5f, 0.5f);
                // Only the 3.5 px thickness lasts. UpdateTrailAndRocket sets each segment's length
                // and rotation every frame it draws.
                segRect.sizeDelta = new Vector2(5f, 3.5f);

                Image img = segGO.GetComponent<Image>();
                img.color = theme.Accent;
                segGO.SetActive(false);

                trailSegments.Add(segRect);
                trailImages.Add(img);
            }
        }

        /// <summary>
        /// A zero-sized-anchor holder with a dot and a caption. UpdateCashoutMarker moves it to the
        /// cash-out point and shows it only after a cash-out event.
        /// </summary>
        private void BuildCashoutMarker(RectTransform parent)
        {
            cashoutMarkerGO = new GameObject("CashoutMarker", typeof(RectTransform));
            cashoutMarkerGO.transform.SetParent(parent, false);
            cashoutMarkerRect = cashoutMarkerGO.GetComponent<RectTransform>();
            cashoutMarkerRect.anchorMin = Vector2.zero;
            cashoutMarkerRect.anchorMax = Vector2.zero;
            cashoutMarkerRect.pivot = new Vector2(0.5f, 0.5f);
            cashoutMarkerRect.sizeDelta = new Vector2(16f, 16f);

            GameObject dotGO = new GameObject("MarkerDot", typeof(RectTransform), typeof(Image), typeof(Outline));
            dotGO.transform.SetParent(cashoutMarkerRect, false);
            RectTransform dotRect = dotGO.GetComponent<RectTransform>();
            dotRect.anchorMin = new Vector2(0.5f, 0.5f);
            dotRect.anchorMax = new Vector2(0.5f, 0.5f);
            dotRect.anchoredPosition = Vector2.zero;
            dotRect.sizeDelta = new Vector2(12f, 12f);
            Image dotImg = dotGO.GetComponent<Image>();
            dotImg.color = theme.Mint;
            Outline dotOut = dotGO.GetComponent<Outline>();
            dotOut.effectColor = new Color(0f, 0f, 0f, 0.9f);
            dotOut.effectDistance = new Vector2(1.5f, -1.5f);

            // The label sits 18 px below the dot. Its text is rewritten with the real multiplier
            // whenever the marker is shown.
            cashoutMarkerLabel = CreateLabel(cashoutMarkerRect, "CASHED OUT 2.00x", 13, theme.Mint,
                new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0f, -18f), new Vector2(220f, 20f), TextAlignmentOptions.Center, true);
            Outline txtOut = cashoutMarkerLabel.gameObject.AddComponent<Outline>();
            txtOut.effectColor = new Color(0f, 0f, 0f, 0.95f);
            txtOut.effectDistance = new Vector2(1.5f, -1.5f);

            cashoutMarkerGO.SetActive(false);
        }

        /// <summary>
        /// Builds the rocket sprite once. Later it is only moved, rotated, and hidden or shown.
        /// </summary>
        private void BuildRocket(RectTransform parent)
        {
            rocketGO = new GameObject("Rocket", typeof(RectTransform), typeof(Image), typeof(Outline));
            rocketGO.transform.SetParent(parent, false);
            rocketRect = rocketGO.GetComponent<RectTransform>();
            rocketRect.anchorMin = Vector2.zero;
            rocketRect.anchorMax = Vector2.zero;
            // With this pivot the plotted point falls at three quarters of the sprite's width and
            // height rather than its center, and rotation turns about that point.
            rocketRect.pivot = new Vector2(0.75f, 0.75f);
            rocketRect.sizeDelta = new Vector2(38f, 38f);
            // The rocket is placed at the origin right away. ResetToIdleState places it again
            // after the real layout size is known.
            rocketRect.anchoredPosition = PlotToScreen(0f, 1.0f);

            rocketImage = rocketGO.GetComponent<Image>();
            rocketImage.sprite = ArcadeUISprites.GetGameIconSprite("crash");

            rocketGlow = rocketGO.GetComponent<Outline>();
            rocketGlow.effectColor = new Color(theme.Accent.r, theme.Accent.g, theme.Accent.b, 0.45f);
            rocketGlow.effectDistance = new Vector2(2f, -2f);
        }

        /// <summary>
        /// The fixed seed gives the same star layout and speeds every time the board is built.
        /// Stars start inside a 640x400 area and later wrap over the live playfield size.
        /// </summary>
        private void BuildStarfield(RectTransform parent)
        {
            System.Random rng = new System.Random(1337);
            for (int i = 0; i < 24; i++)
            {
                float sx = (float)rng.NextDouble() * 640f;
                float sy = (float)rng.NextDouble() * 400f;
                float sz = 2.0f + (float)rng.NextDouble() * 3.0f;
                float alpha = 0.20f + (float)rng.NextDouble() * 0.60f;

                GameObject starGO = new GameObject($"Star_{i}", typeof(RectTransform), typeof(Image));
                starGO.transform.SetParent(parent, false);
                RectTransform starRect = starGO.GetComponent<RectTransform>();
                starRect.anchorMin = Vector2.zero;
                starRect.anchorMax = Vector2.zero;
                starRect.anchoredPosition = new Vector2(sx, sy);
                starRect.sizeDelta = new Vector2(sz, sz);

                Image img = starGO.GetComponent<Image>();
                img.color = new Color(1f, 1f, 1f, alpha);

                stars.Add(new StarParticle
                {
                    Rect = starRect,
                    Image = img,
                    Pos = new Vector2(sx, sy),
                    Speed = 15f + (float)rng.NextDouble() * 35f,
                    BaseAlpha = alpha
                });
            }
        }

        /// <summary>
        /// Steps the bet by delta within the configured range. With min 5, a bet of 5 stepped by -5
        /// stays at 5.
        /// </summary>
        private void AdjustBet(int delta)
        {
            if (state == GameState.Flying) return;
            int minBet = Plugin.TerminalConfig != null ? Plugin.TerminalConfig.MinBet.Value : 5;
            int maxBet = Plugin.TerminalConfig != null ? Plugin.TerminalConfig.MaxBet.Value : 100;
            SetBet(Mathf.Clamp(currentBet + delta, minBet, maxBet));
        }

        /// <summary>
        /// Every bet change passes through here, so the clamp, the display update and the button
        /// refresh apply to chips, MIN/MAX, step buttons and keys alike. In the CashedOut state the
        /// on-screen bet buttons are disabled, but keyboard input still reaches these methods.
        /// </summary>
        private void SetBet(int bet)
        {
            if (state == GameState.Flying) return;
            int minBet = Plugin.TerminalConfig != null ? Plugin.TerminalConfig.MinBet.Value : 5;
            int maxBet = Plugin.TerminalConfig != null ? Plugin.TerminalConfig.MaxBet.Value : 100;
            currentBet = Mathf.Clamp(bet, minBet, maxBet);
            if (betAmountDisplay != null) betAmountDisplay.text = $"${currentBet}";
            RefreshButtons();
        }

        /// <summary>
        /// Integer division rounds down: 25 halves to 12. A bet of 5 halves to 2 and is lifted back
        /// to the minimum of 5.
        /// </summary>
        private void HalveBet()
        {
            if (state == GameState.Flying) return;
            int minBet = Plugin.TerminalConfig != null ? Plugin.TerminalConfig.MinBet.Value : 5;
            SetBet(Mathf.Max(minBet, currentBet / 2));
        }

        /// <summary>
        /// With a maximum of 100, a bet of 60 doubles to 120 and is capped at 100.
        /// </summary>
        private void DoubleBet()
        {
            if (state == GameState.Flying) return;
            int maxBet = Plugin.TerminalConfig != null ? Plugin.TerminalConfig.MaxBet.Value : 100;
            SetBet(Mathf.Min(maxBet, currentBet * 2));
        }

        /// <summary>
        /// Finds the current value's index in the ladder and steps one entry. From 2.0 (index 3) a
        /// +1 step gives 2.5. A value not found in the ladder counts as index 0, the OFF entry, and
        /// -1 from OFF clamps back to OFF.
        /// </summary>
        private void CycleAutoCashout(int direction)
        {
            if (state == GameState.Flying) return;
            int currentIndex = 0;
            for (int i = 0; i < availableAutoValues.Length; i++)
            {
                if (Mathf.Approximately(availableAutoValues[i], currentAutoCashout))
                {
                    currentIndex = i;
                    break;
                }
            }
            int nextIdx = Mathf.Clamp(currentIndex + direction, 0, availableAutoValues.Length - 1);
            SetAutoCashout(availableAutoValues[nextIdx]);
        }

        /// <summary>
        /// Any value at or below 1.0 shows as OFF in a muted color. Otherwise it is shown with two
        /// decimals, as in "2.50x".
        /// </summary>
        private void SetAutoCashout(float autoVal)
        {
            if (state == GameState.Flying) return;
            currentAutoCashout = autoVal;
            if (autoCashoutDisplay != null)
            {
                autoCashoutDisplay.text = autoVal <= 1.0f ? "OFF" : $"{autoVal:0.00}x";
                autoCashoutDisplay.color = autoVal <= 1.0f ? theme.TextMuted : theme.Mint;
            }
            RefreshAutoCashoutButtons();
        }

        /// <summary>
        /// Highlights whichever preset pill matches the current value. Ladder values that have no
        /// pill, such as 1.2, 2.5, 10 and 20, leave all five pills unhighlighted.
        /// </summary>
        private void RefreshAutoCashoutButtons()
        {
            for (int i = 0; i < autoPresets.Length; i++)
            {
                bool isSelected = Mathf.Approximately(autoPresets[i], currentAutoCashout);
                if (autoPresetBgs[i] != null)
                {
                    autoPresetBgs[i].color = isSelected ? theme.TileBgSelected : theme.TileBg;
                }
                if (autoPresetOutlines[i] != null)
                {
                    autoPresetOutlines[i].effectColor = isSelected ? theme.Accent : theme.AccentDim;
                    autoPresetOutlines[i].effectDistance = isSelected ? new Vector2(2f, -2f) : new Vector2(1f, -1f);
                }
                if (autoPresetTexts[i] != null)
                {
                    autoPresetTexts[i].color = isSelected ? theme.Mint : theme.TextSecondary;
                }
            }
        }

        /// <summary>
        /// Redraws the three stats lines from the fields. A last crash of 2x or more is shown in
        /// mint, and lower values are muted.
        /// </summary>
        private void RefreshStats()
        {
            if (lastCrashText != null)
            {
                lastCrashText.text = lastCrashMultiplier > 0f ? $"{lastCrashMultiplier:0.00}x" : "--";
                lastCrashText.color = lastCrashMultiplier > 0f ? (lastCrashMultiplier >= 2.0f ? theme.Mint : theme.TextMuted) : theme.TextMuted;
            }
            if (currentWinText != null)
            {
                // cashedOutPayout is zeroed at round start and on reset, so the current-win line
                // shows "--" until a cash-out event reports a positive payout.
                if (cashedOutPayout > 0)
                {
                    currentWinText.text = $"+${cashedOutPayout} ({cashedOutMultiplier:0.00}x)";
                    currentWinText.color = theme.Mint;
                }
                else
                {
                    currentWinText.text = "--";
                    currentWinText.color = theme.Gold;
                }
            }
            if (maxWinText != null)
            {
                maxWinText.text = sessionMaxWin > 0 ? $"${sessionMaxWin}" : "$0";
                maxWinText.color = theme.Mint;
            }
        }

        /// <summary>
        /// Treats the scrap value of the item in the local player's active slot as the balance.
        /// Other slots are not counted, and a missing player, a missing slot array, an out-of-range
        /// slot index or an empty hand each give 0.
        /// </summary>
        private int GetCurrentPlayerScrapBalance()
        {
            GameNetcodeStuff.PlayerControllerB player = GameNetworkManager.Instance?.localPlayerController;
            if (player == null || player.ItemSlots == null) return 0;
            if (player.currentItemSlot < 0 || player.currentItemSlot >= player.ItemSlots.Length) return 0;
            GrabbableObject held = player.ItemSlots[player.currentItemSlot];
            if (held != null) return held.scrapValue;
            return 0;
        }

        /// <summary>
        /// Reapplies all control states from the current state, bet and held scrap. It runs after
        /// every bet change and state change, but not every frame, so a different held item shows
        /// up only on the next refresh.
        /// </summary>
        private void RefreshButtons()
        {
            int scrapBalance = GetCurrentPlayerScrapBalance();
            bool canAfford = scrapBalance >= currentBet;

            if (balanceWarningText != null)
            {
                // The warning is suppressed while flying, since the bet is already placed.
                if (!canAfford && state != GameState.Flying)
                {
                    balanceWarningText.text = $"INSUFFICIENT SCRAP (HELD: ${scrapBalance})";
                    balanceWarningText.gameObject.SetActive(true);
                }
                else
                {
                    balanceWarningText.gameObject.SetActive(false);
                }
            }

            // Bet and auto cash-out controls are usable only in Idle and Crashed. In Crashed a new
            // setup can be made before PLAY AGAIN resets the board.
            bool isSetupsMode = (state == GameState.Idle || state == GameState.Crashed);
            if (betDecBtn != null) betDecBtn.interactable = isSetupsMode;
            if (betIncBtn != null) betIncBtn.interactable = isSetupsMode;
            if (halfBtn != null) halfBtn.interactable = isSetupsMode;
            if (doubleBtn != null) doubleBtn.interactable = isSetupsMode;
            if (minBtn != null) minBtn.interactable = isSetupsMode;
            if (maxBtn != null) maxBtn.interactable = isSetupsMode;
            if (autoDecBtn != null) autoDecBtn.interactable = isSetupsMode;
            if (autoIncBtn != null) autoIncBtn.interactable = isSetupsMode;

            if (chipButtons != null)
            {
                foreach (Button chip in chipButtons)
                {
                    if (chip != null) chip.interactable = isSetupsMode;
                }
            }
            if (autoPresetButtons != null)
            {
                foreach (Button ap in autoPresetButtons)
                {
                    if (ap != null) ap.interactable = isSetupsMode;
                }
            }

            if (actionButton != null && actionButtonText != null)
            {
                // Sets the interactivity, text and colors of the action button for each of the
                // four states.
                switch (state)
                {
                    case GameState.Idle:
                        actionButton.interactable = canAfford;
                        actionButtonText.text = $"LAUNCH ROCKET (${currentBet})";
                        actionButtonText.color = canAfford ? theme.TextPrimary : theme.TextMuted;
                        if (actionButtonBorder != null)
                        {
                            actionButtonBorder.effectColor = canAfford ? theme.Accent : theme.AccentDim;
                        }
                        break;

                    case GameState.Flying:
                        actionButton.interactable = true;
                        // The payout is rounded down. A bet of 25 at 1.37x shows $34, since 34.25
                        // floors to 34.
                        int potentialPayout = Mathf.FloorToInt(currentBet * currentMultiplier);
                        actionButtonText.text = $"CASH OUT (${potentialPayout})";
                        actionButtonText.color = theme.Gold;
                        if (actionButtonBorder != null)
                        {
                            actionButtonBorder.effectColor = theme.Gold;
                        }
                        break;

                    // Not interactable after cashing out. The round continues until the explosion
                    // moves the state to Crashed.
                    case GameState.CashedOut:
                        actionButton.interactable = false;
                        actionButtonText.text = $"CASHED OUT (+${cashedOutPayout})";
                        actionButtonText.color = theme.Mint;
                        if (actionButtonBorder != null)
                        {
                            actionButtonBorder.effectColor = theme.Mint;
                        }
                        break;

                    case GameState.Crashed:
                        actionButton.interactable = true;
                        actionButtonText.text = "PLAY AGAIN";
                        actionButtonText.color = theme.TextPrimary;
                        if (actionButtonBorder != null)
                        {
                            actionButtonBorder.effectColor = theme.Accent;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The shared entry point for the action button and the Space/C keys. The debounce drops a
        /// second trigger within 0.2 s, and the CashedOut state falls through without doing
        /// anything.
        /// </summary>
        public void OnActionButtonClicked()
        {
            if (actionDebounceTimer > 0f) return;
            actionDebounceTimer = 0.2f;
            if (state == GameState.Idle)
            {
                StartRound();
            }
            else if (state == GameState.Flying)
            {
                CashOut();
            }
            else if (state == GameState.Crashed)
            {
                // PLAY AGAIN only returns the board to Idle. A new launch needs another press.
                ResetToIdleState();
                RefreshButtons();
            }
        }

        /// <summary>
        /// Checks the held scrap, then only sends the start request. The state stays Idle until the
        /// terminal raises the round-started event, which is what moves the game to Flying.
        /// </summary>
        private void StartRound()
        {
            int scrapBalance = GetCurrentPlayerScrapBalance();
            if (scrapBalance < currentBet)
            {
                TerminalUIManager.PlaySound(false);
                RefreshButtons();
                return;
            }

            TerminalUIManager.PlaySound(true);
            // The selected auto cash-out value is passed along with the bet. The round-started
            // event then echoes back the values that were accepted.
            context?.Session?.Terminal?.RequestStartCrashRound(currentBet, currentAutoCashout);
        }

        /// <summary>
        /// Sends the multiplier shown this frame. The payout and the state change come back through
        /// HandleCrashCashedOutNetwork.
        /// </summary>
        private void CashOut()
        {
            if (state != GameState.Flying) return;
            context?.Session?.Terminal?.RequestCashOutCrash(currentMultiplier);
        }

        // Network Handling
        private void HandleCrashRoundStartedNetwork(int bet, float autoCashout, float crashMultiplier)
        {
            state = GameState.Flying;
            currentBet = bet;
            currentAutoCashout = autoCashout;
            authoritativeCrashPoint = crashMultiplier;
            roundFlightTime = 0f;
            currentMultiplier = 1.0f;
            cashedOutPayout = 0;
            cashedOutMultiplier = 0f;
            cashedOutTime = 0f;
            hasCashedOutMarker = false;

            // The view restarts at 2.0x high and wide enough that the 2x point sits at 70% of the
            // time axis. Setting the current values equal to the targets and zeroing the
            // velocities makes the reset instant instead of smoothed.
            targetViewMaxM = 2.0f;
            targetViewMaxT = CrashFlightCurve.GetDurationForMultiplier(targetViewMaxM) / 0.70f;
            currentViewMaxM = targetViewMaxM;
            currentViewMaxT = targetViewMaxT;
            velViewM = 0f;
            velViewT = 0f;

            if (rocketGO != null) rocketGO.SetActive(true);
            if (explosionGO != null) explosionGO.SetActive(false);
            if (cashoutMarkerGO != null) cashoutMarkerGO.SetActive(false);
            // The trail is hidden here and reappears as soon as Tick draws a flight time above
            // zero.
            foreach (var seg in trailSegments) seg.gameObject.SetActive(false);
            if (boardTopHintText != null) boardTopHintText.text = "ROCKET ASCENDING   •   CASH OUT BEFORE IT CRASHES!";
            if (centralSubtitleText != null)
            {
                centralSubtitleText.text = $"CURRENT PAYOUT: ${currentBet}";
                centralSubtitleText.color = theme.TextSecondary;
            }

            PlayRocketThrusterSound();
            RefreshStats();
            RefreshButtons();
        }

        /// <summary>
        /// Accepted only while Flying, so a duplicate or late cash-out event is ignored. The payout
        /// and multiplier come from the event, and the marker time is this client's own flight time
        /// at arrival.
        /// </summary>
        private void HandleCrashCashedOutNetwork(float multiplier, int payout, int newBalance)
        {
            if (state != GameState.Flying) return;

            state = GameState.CashedOut;
            cashedOutMultiplier = multiplier;
            cashedOutPayout = payout;
            cashedOutTime = roundFlightTime;
            hasCashedOutMarker = true;

            // Updates the session maximum, which RefreshStats shows on the MAX WIN line.
            if (payout > sessionMaxWin) sessionMaxWin = payout;

            TerminalUIManager.PlayCashout();
            ShowCashoutPopup(multiplier, payout);

            if (boardTopHintText != null) boardTopHintText.text = $"CASHED OUT AT {multiplier:0.00}x! WON ${payout}   •   ROCKET CONTINUES...";
            if (centralSubtitleText != null)
            {
                centralSubtitleText.text = $"CASHED OUT AT {multiplier:0.00}x (+${payout})";
                centralSubtitleText.color = theme.Mint;
            }

            RefreshStats();
            RefreshButtons();
        }

        /// <summary>
        /// Reached both from the terminal event and from Tick's local crash check. The flight time
        /// is rebuilt from the curve's duration for the crash multiplier, so the trail and the
        /// explosion land exactly on the crash point even if the local clock ran a little past it.
        /// </summary>
        private void HandleCrashExplodedNetwork(float crashMultiplier)
        {
            if (state != GameState.Flying && state != GameState.CashedOut) return; // the local tick or the server already ended this flight
            // The state is set before the trail is redrawn below, so UpdateTrailAndRocket picks
            // its red crash colors.
            state = GameState.Crashed;
            lastCrashMultiplier = crashMultiplier;
            currentMultiplier = crashMultiplier;
            roundFlightTime = CrashFlightCurve.GetDurationForMultiplier(crashMultiplier);

            // The axes jump straight to 15% past the crash point instead of easing there, so this
            // single frame already shows the whole flight. A 3.0x crash in a 2.0x view sets the
            // maximum to 3.45.
            if (crashMultiplier > targetViewMaxM) targetViewMaxM = crashMultiplier * 1.15f;
            if (roundFlightTime > targetViewMaxT) targetViewMaxT = roundFlightTime * 1.15f;
            currentViewMaxM = targetViewMaxM;
            currentViewMaxT = targetViewMaxT;
            UpdateCoordinateGrid();

            // The trail drawn here stays on screen through the Crashed state, because Tick no
            // longer redraws it after the crash.
            UpdateTrailAndRocket(roundFlightTime, currentMultiplier);
            UpdateCashoutMarker();

            // The explosion is placed from the same coordinates as the trail's end, and
            // TriggerExplosionEffect hides the rocket.
            Vector2 explosionPos = PlotToScreen(roundFlightTime, crashMultiplier);
            TriggerExplosionEffect(explosionPos);
            TerminalUIManager.PlayExplosion();

            if (centralMultiplierText != null)
            {
                centralMultiplierText.text = $"CRASHED @ {crashMultiplier:0.00}x";
                centralMultiplierText.color = new Color(1f, 0.25f, 0.25f, 1f);
            }

            if (boardTopHintText != null)
            {
                // The outcome text depends on whether a cash-out happened earlier in this flight.
                if (cashedOutPayout > 0) boardTopHintText.text = $"CRASHED AT {crashMultiplier:0.00}x   •   SECURED ${cashedOutPayout} WIN!";
                else boardTopHintText.text = $"CRASHED AT {crashMultiplier:0.00}x   •   BET LOST";
            }

            if (centralSubtitleText != null)
            {
                if (cashedOutPayout > 0)
                {
                    centralSubtitleText.text = $"CASHED OUT AT {cashedOutMultiplier:0.00}x (+${cashedOutPayout})";
                    centralSubtitleText.color = theme.Mint;
                }
                else
                {
                    centralSubtitleText.text = $"CRASHED AT {crashMultiplier:0.00}x (BET LOST)";
                    centralSubtitleText.color = new Color(1f, 0.4f, 0.4f, 1f);
                }
            }

            RefreshStats();
            RefreshButtons();
        }

        /// <summary>
        /// Runs once per frame. It handles input first, and the rest is skipped once ESC has torn
        /// down the UI. Each state updates only the graph parts that can change in it, and the
        /// particle, explosion, popup and glow animations run afterward.
        /// </summary>
        public void Tick()
        {
            float dt = Time.deltaTime;
            if (actionDebounceTimer > 0f) actionDebounceTimer -= dt;

            HandleInput();
            if (rootGO == null) return; // [ESC] closed the game
            UpdateStarfield(dt);

            // In both flying states the multiplier follows the curve. Zoom runs before the grid
            // and the trail so that everything drawn this frame uses the same view. Flame puffs
            // spawn once per frame until the cap is reached.
            if (state == GameState.Flying || state == GameState.CashedOut)
            {
                roundFlightTime += dt;
                currentMultiplier = CrashFlightCurve.GetContinuousMultiplierAtTime(roundFlightTime);

                UpdateAutoZoom(dt);
                UpdateCoordinateGrid();
                UpdateMultiplierDisplay();
                UpdateTrailAndRocket(roundFlightTime, currentMultiplier);
                UpdateCashoutMarker();
                SpawnFlameParticle();

                // Local crash check. The crash point must exceed 1.0, so the reset value never
                // triggers it. The state guard in the handler keeps a later terminal explosion
                // event from running the handler a second time.
                if (currentMultiplier >= authoritativeCrashPoint && authoritativeCrashPoint > 1.0f)
                {
                    HandleCrashExplodedNetwork(authoritativeCrashPoint);
                }
            }
            else if (state == GameState.Idle)
            {
                UpdateAutoZoom(dt);
                UpdateCoordinateGrid();
                UpdateTrailAndRocket(0f, 1.0f);
                UpdateCashoutMarker();
            }
            else if (state == GameState.Crashed)
            {
                UpdateAutoZoom(dt);
                UpdateCoordinateGrid();
                UpdateCashoutMarker();
            }

            // Flames are updated in every state, so puffs spawned during the last frames of a
            // flight keep fading after the explosion.
            UpdateFlameParticles(dt);

            // Age t runs from 0 to 1 over 0.8 s, while the effect scales from 1 to 3.5 and fades
            // to clear. Halfway through, with 0.4 s left, t = 0.5 gives scale 2.25 and alpha 0.5.
            if (explosionTimer > 0f)
            {
                explosionTimer -= dt;
                float t = 1.0f - (explosionTimer / 0.8f);
                float sc = 1.0f + t * 2.5f;
                if (explosionRect != null) explosionRect.localScale = new Vector3(sc, sc, 1f);
                if (explosionImage != null) explosionImage.color = new Color(1f, 0.3f, 0.2f, 1f - t);
                if (explosionTimer <= 0f && explosionGO != null) explosionGO.SetActive(false);
            }

            // The popup rises 25 px per second, about 30 px over its 1.2 s life, then hides.
            if (cashoutPopupTimer > 0f)
            {
                cashoutPopupTimer -= dt;
                if (cashoutPopupRect != null)
                {
                    cashoutPopupRect.anchoredPosition += new Vector2(0f, 25f * dt);
                    if (cashoutPopupTimer <= 0f) cashoutPopupRect.gameObject.SetActive(false);
                }
            }

            // The glow alpha swings between 0.30 and 0.75 at 8 rad/s. Outside Flying it is not
            // updated and keeps its last color.
            if (state == GameState.Flying && actionButtonGlow != null)
            {
                float pulse = 0.5f + 0.5f * Mathf.Sin(Time.time * 8f);
                actionButtonGlow.effectColor = new Color(theme.Gold.r, theme.Gold.g, theme.Gold.b, 0.30f + pulse * 0.45f);
            }
        }

        /// <summary>
        /// Grows the targets when the rocket passes 74% of either axis, and then eases the current
        /// view toward them. Example: at 10.6 s in a 14.3 s view the progress is 0.74, so the new
        /// time target is 10.6 / 0.65 = 16.3 s. A target is only ever raised here.
        /// </summary>
        private void UpdateAutoZoom(float dt)
        {
            if (state == GameState.Flying || state == GameState.CashedOut)
            {
                float progress = roundFlightTime / currentViewMaxT;
                float logM = Mathf.Log(Mathf.Max(1.0f, currentMultiplier));
                float logMaxM = Mathf.Log(Mathf.Max(1.05f, currentViewMaxM));
                float progressY = logM / logMaxM;

                if (progress >= 0.74f)
                {
                    float newTargetT = roundFlightTime / 0.65f;
                    if (newTargetT > targetViewMaxT) targetViewMaxT = newTargetT;
                }
                // The multiplier axis grows the same way in log space. At 1.7x in a 2x view the
                // progress is 0.531 / 0.693 = 0.77, so the new target is exp(0.531 / 0.65) =
                // 2.26x, which puts 1.7x at 65% of the height.
                if (progressY >= 0.74f)
                {
                    float newTargetM = Mathf.Exp(logM / 0.65f);
                    if (newTargetM > targetViewMaxM) targetViewMaxM = newTargetM;
                }
            }

            // SmoothDamp with a 0.30 s smoothing time and no speed cap moves the current view
            // toward the targets. It also runs in Idle and Crashed, where it settles on targets
            // that no longer change.
            currentViewMaxM = Mathf.SmoothDamp(currentViewMaxM, targetViewMaxM, ref velViewM, 0.30f, Mathf.Infinity, dt);
            currentViewMaxT = Mathf.SmoothDamp(currentViewMaxT, targetViewMaxT, ref velViewT, 0.30f, Mathf.Infinity, dt);
        }

        /// <summary>
        /// Writes the big readout each flying frame. The color rises through gold at 2x, mint at 5x
        /// and the accent color at 10x.
        /// </summary>
        private void UpdateMultiplierDisplay()
        {
            if (centralMultiplierText == null) return;
            centralMultiplierText.text = $"{currentMultiplier:0.00}x";

            if (currentMultiplier >= 10f) centralMultiplierText.color = theme.Accent;
            else if (currentMultiplier >= 5f) centralMultiplierText.color = theme.Mint;
            else if (currentMultiplier >= 2f) centralMultiplierText.color = theme.Gold;
            else centralMultiplierText.color = theme.TextPrimary;

            // The live payout on the subtitle and on the action button is refreshed here each
            // frame, because RefreshButtons only runs on state and bet changes.
            if (state == GameState.Flying && centralSubtitleText != null)
            {
                int payout = Mathf.FloorToInt(currentBet * currentMultiplier);
                centralSubtitleText.text = $"CURRENT PAYOUT: ${payout}";
                if (actionButtonText != null)
                {
                    actionButtonText.text = $"CASH OUT (${payout})";
                }
            }
        }

        /// <summary>
        /// Draws the curve from t=0 to tNow as evenly spaced straight segments sampled from
        /// CrashFlightCurve, then puts the rocket at the curve's end and points it along the last
        /// segment.
        /// </summary>
        private void UpdateTrailAndRocket(float tNow, float mNow)
        {
            if (rocketRect == null) return;

            // At or near t=0 there is no curve to draw. The rocket sits unrotated at the origin
            // and every segment is hidden.
            if (tNow <= 0.001f)
            {
                Vector2 basePos = PlotToScreen(0f, 1f);
                rocketRect.anchoredPosition = basePos;
                rocketRect.localRotation = Quaternion.Euler(0, 0, 0);
                rocketGO.SetActive(true);

                for (int i = 0; i < trailSegments.Count; i++) trailSegments[i].gameObject.SetActive(false);
                return;
            }

            int barCount = TrailSegmentCount;
            Vector2 originPos = PlotToScreen(0f, 1f);
            Vector2 lastSegEnd = originPos;
            Vector2 preLastSegEnd = originPos;

            Color baseTrailCol = new Color(theme.Accent.r, theme.Accent.g, theme.Accent.b, 0.35f);
            // The color at the leading end follows the multiplier band. A crashed flight is drawn
            // in red whatever its height.
            Color edgeTrailCol = mNow >= 5f ? theme.Mint : (mNow >= 2f ? theme.Gold : theme.Accent);
            if (state == GameState.Crashed)
            {
                baseTrailCol = new Color(0.9f, 0.2f, 0.2f, 0.4f);
                edgeTrailCol = new Color(1f, 0.25f, 0.25f, 0.95f);
            }

            // Splits [0, tNow] into 48 equal slices. At tNow = 9.6 s each segment covers 0.2 s.
            // Every segment is placed at its midpoint, sized to its length and rotated to its
            // angle.
            for (int i = 0; i < barCount; i++)
            {
                float t1 = (i / (float)barCount) * tNow;
                float t2 = ((i + 1) / (float)barCount) * tNow;
                float m1 = CrashFlightCurve.GetContinuousMultiplierAtTime(t1);
                // The last endpoint uses mNow instead of sampling the curve, so the trail ends
                // exactly where the rocket is drawn, including after the explosion pinned the
                // multiplier.
                float m2 = (i == barCount - 1) ? mNow : CrashFlightCurve.GetContinuousMultiplierAtTime(t2);

                Vector2 p1 = PlotToScreen(t1, m1);
                Vector2 p2 = PlotToScreen(t2, m2);

                Vector2 mid = (p1 + p2) * 0.5f;
                float dist = Vector2.Distance(p1, p2);
                float angle = Mathf.Atan2(p2.y - p1.y, p2.x - p1.x) * Mathf.Rad2Deg;

                trailSegments[i].anchoredPosition = mid;
                // The extra 0.5 px of length makes neighboring segments overlap, so no gaps show
                // at the joints.
                trailSegments[i].sizeDelta = new Vector2(dist + 0.5f, 3.5f);
                trailSegments[i].localRotation = Quaternion.Euler(0, 0, angle);
                trailSegments[i].gameObject.SetActive(true);

                // The gradient runs from the translucent base color at the origin to the edge
                // color at the rocket.
                float t = (i + 1f) / barCount;
                trailImages[i].color = Color.Lerp(baseTrailCol, edgeTrailCol, t);

                if (i == barCount - 1) { preLastSegEnd = p1; lastSegEnd = p2; }
            }

            Vector2 screenPos = PlotToScreen(tNow, mNow);
            rocketRect.anchoredPosition = screenPos;

            // The rotation subtracts 45 degrees from the last segment's direction.
            // SpawnFlameParticle adds the 45 back to recover the flight direction.
            Vector2 dir = lastSegEnd - preLastSegEnd;
            float nozzleAngle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            rocketRect.localRotation = Quaternion.Euler(0, 0, nozzleAngle - 45f);

            // Logs the rocket point and the end of the trail at most twice per second. It only
            // runs on frames that draw a trail above zero time.
            debugLogTimer -= Time.deltaTime;
            if (debugLogTimer <= 0f)
            {
                debugLogTimer = 0.5f;
                float dp = Vector2.Distance(screenPos, lastSegEnd);
                Plugin.Logger?.LogDebug($"[Crash Graph] t={tNow:0.00}s, m={mNow:0.00}x | RocketPt=({screenPos.x:0.0},{screenPos.y:0.0}) | LastTrailPt=({lastSegEnd.x:0.0},{lastSegEnd.y:0.0}) | Diff={dp:0.000}px | ViewMax=({currentViewMaxT:0.0}s, {currentViewMaxM:0.00}x)");
            }
        }

        /// <summary>
        /// Places the marker at the stored cash-out point through PlotToScreen on every call, so it
        /// follows axis zoom. It is hidden whenever no cash-out was recorded in the current round.
        /// </summary>
        private void UpdateCashoutMarker()
        {
            if (hasCashedOutMarker && cashoutMarkerGO != null)
            {
                Vector2 pos = PlotToScreen(cashedOutTime, cashedOutMultiplier);
                cashoutMarkerRect.anchoredPosition = pos;
                if (cashoutMarkerLabel != null) cashoutMarkerLabel.text = $"CASHED OUT {cashedOutMultiplier:0.00}x";
                cashoutMarkerGO.SetActive(true);
            }
            else if (cashoutMarkerGO != null)
            {
                cashoutMarkerGO.SetActive(false);
            }
        }

        /// <summary>
        /// Drifts stars down and to the left, 2.5 times faster while a rocket is in flight and 0.6
        /// times otherwise. Positions wrap over the live playfield size, falling back to 680x440.
        /// </summary>
        private void UpdateStarfield(float dt)
        {
            float speedMod = (state == GameState.Flying || state == GameState.CashedOut) ? 2.5f : 0.6f;

            float w = 680f;
            float h = 440f;
            if (playfieldContainer != null)
            {
                if (playfieldContainer.rect.width > 50f) w = playfieldContainer.rect.width;
                if (playfieldContainer.rect.height > 50f) h = playfieldContainer.rect.height;
            }

            foreach (var star in stars)
            {
                // The x and y factors of 0.7 and 0.5 give a shallow diagonal drift.
                star.Pos -= new Vector2(star.Speed * speedMod * dt * 0.7f, star.Speed * speedMod * dt * 0.5f);
                // Stars only move toward lower x and y, so wrapping is needed only at the low
                // edges. One container width or height is added back.
                if (star.Pos.x < 0f) star.Pos.x += w;
                if (star.Pos.y < 0f) star.Pos.y += h;
                star.Rect.anchoredPosition = star.Pos;

                // Using x as the phase offset keeps neighboring stars from flickering in step.
                float flicker = 0.7f + 0.3f * Mathf.Sin(Time.time * 3f + star.Pos.x);
                star.Image.color = new Color(1f, 1f, 1f, star.BaseAlpha * flicker);
            }
        }

        /// <summary>
        /// Adds one flame puff per call while fewer than 16 are alive. With each puff lasting 0.28
        /// s, the cap is what limits their number at normal frame rates.
        /// </summary>
        private void SpawnFlameParticle()
        {
            if (flames.Count >= 16 || rocketRect == null) return;

            GameObject fGO = new GameObject("FlamePuff", typeof(RectTransform), typeof(Image));
            // Puffs go into the playfield after everything built at startup, so they draw above
            // the rocket.
            fGO.transform.SetParent(playfieldContainer, false);
            RectTransform fRect = fGO.GetComponent<RectTransform>();
            fRect.anchorMin = Vector2.zero;
            fRect.anchorMax = Vector2.zero;
            fRect.sizeDelta = new Vector2(6f, 6f);

            // Adding back the 45 degrees removed in UpdateTrailAndRocket gives the flight
            // direction. The puff is placed 22 px opposite to it, behind the rocket.
            float rocketAngle = rocketRect.localEulerAngles.z + 45f;
            float rad = rocketAngle * Mathf.Deg2Rad;
            Vector2 offset = new Vector2(-Mathf.Cos(rad), -Mathf.Sin(rad)) * 22f;
            fRect.anchoredPosition = rocketRect.anchoredPosition + offset;

            Image img = fGO.GetComponent<Image>();
            img.color = new Color(1f, 0.65f, 0.15f, 0.8f);

            flames.Add(new FlameParticle
            {
                Rect = fRect,
                Image = img,
                Pos = fRect.anchoredPosition,
                Life = 0.28f,
                MaxLife = 0.28f
            });
        }

        /// <summary>
        /// Walks the list backward so RemoveAt does not skip the next element. Expired puffs have
        /// their GameObject destroyed and their entry removed.
        /// </summary>
        private void UpdateFlameParticles(float dt)
        {
            for (int i = flames.Count - 1; i >= 0; i--)
            {
                var f = flames[i];
                f.Life -= dt;
                if (f.Life <= 0f)
                {
                    if (f.Rect != null) GameObject.Destroy(f.Rect.gameObject);
                    flames.RemoveAt(i);
                }
                else
                {
                    // The age t runs from 0 to 1. The puff drifts down and left, grows to 2.5
                    // times its size, turns from orange toward red and fades out.
                    float t = 1f - (f.Life / f.MaxLife);
                    f.Pos -= new Vector2(15f * dt, 12f * dt);
                    f.Rect.anchoredPosition = f.Pos;
                    float sc = 1.0f + t * 1.5f;
                    f.Rect.localScale = new Vector3(sc, sc, 1f);
                    f.Image.color = new Color(1f, 0.5f - t * 0.3f, 0.1f, (1f - t) * 0.8f);
                }
            }
        }

        /// <summary>
        /// Shows the burst at the given plot position, restarts its timer and scale, and hides the
        /// rocket. ResetToIdleState and the next round start show the rocket again.
        /// </summary>
        private void TriggerExplosionEffect(Vector2 pos)
        {
            if (explosionGO == null || explosionRect == null) return;
            explosionRect.anchoredPosition = pos;
            explosionRect.localScale = Vector3.one;
            explosionGO.SetActive(true);
            explosionTimer = 0.8f;
            if (rocketGO != null) rocketGO.SetActive(false);
        }

        /// <summary>
        /// Restarts the popup 40 px below the playfield center with the payout and multiplier. Tick
        /// then moves and hides it.
        /// </summary>
        private void ShowCashoutPopup(float multiplier, int payout)
        {
            if (cashoutPopupRect == null || cashoutPopupText == null) return;
            cashoutPopupText.text = $"+${payout} ({multiplier:0.00}x)";
            cashoutPopupRect.anchoredPosition = new Vector2(0f, -40f);
            cashoutPopupRect.gameObject.SetActive(true);
            cashoutPopupTimer = 1.2f;
        }

        /// <summary>
        /// Clears all per-round state and redraws the board at t=0. lastCrashMultiplier and
        /// sessionMaxWin are left untouched so the stats carry across rounds. The buttons are not
        /// refreshed here, so callers follow this with RefreshButtons.
        /// </summary>
        private void ResetToIdleState()
        {
            state = GameState.Idle;
            roundFlightTime = 0f;
            currentMultiplier = 1.0f;
            authoritativeCrashPoint = 1.0f;
            cashedOutPayout = 0;
            cashedOutMultiplier = 0f;
            cashedOutTime = 0f;
            hasCashedOutMarker = false;

            // The same view reset as at round start, so the idle board already shows the axes the
            // next flight starts with.
            targetViewMaxM = 2.0f;
            targetViewMaxT = CrashFlightCurve.GetDurationForMultiplier(targetViewMaxM) / 0.70f;
            currentViewMaxM = targetViewMaxM;
            currentViewMaxT = targetViewMaxT;
            velViewM = 0f;
            velViewT = 0f;

            if (rocketGO != null) rocketGO.SetActive(true);
            if (explosionGO != null) explosionGO.SetActive(false);
            if (cashoutPopupRect != null) cashoutPopupRect.gameObject.SetActive(false);
            if (cashoutMarkerGO != null) cashoutMarkerGO.SetActive(false);

            UpdateCoordinateGrid();
            UpdateTrailAndRocket(0f, 1.0f);

            if (centralMultiplierText != null)
            {
                centralMultiplierText.text = "1.00x";
                centralMultiplierText.color = theme.TextPrimary;
            }
            if (centralSubtitleText != null)
            {
                centralSubtitleText.text = "READY TO LAUNCH";
                centralSubtitleText.color = theme.TextSecondary;
            }
            if (boardTopHintText != null) boardTopHintText.text = "SET BET & LAUNCH   •   CASH OUT BEFORE CRASH!";
        }

        /// <summary>
        /// Reads keys once per frame from the Input System. Left and right are exclusive within a
        /// frame, as are up and down. The action key goes through the same debounced path as a
        /// click.
        /// </summary>
        private void HandleInput()
        {
            var kb = Keyboard.current;
            if (kb == null) return;

            if (kb.leftArrowKey.wasPressedThisFrame || kb.aKey.wasPressedThisFrame) AdjustBet(-5);
            else if (kb.rightArrowKey.wasPressedThisFrame || kb.dKey.wasPressedThisFrame) AdjustBet(5);

            if (kb.upArrowKey.wasPressedThisFrame || kb.wKey.wasPressedThisFrame) CycleAutoCashout(1);
            else if (kb.downArrowKey.wasPressedThisFrame || kb.sKey.wasPressedThisFrame) CycleAutoCashout(-1);

            if (kb.spaceKey.wasPressedThisFrame || kb.cKey.wasPressedThisFrame) OnActionButtonClicked();

            // ESC only invokes the back-to-menu callback. Tick then checks rootGO to detect that
            // the UI was torn down during this call.
            if (kb.escapeKey.wasPressedThisFrame)
            {
                context?.OnBackToMenu?.Invoke();
            }
        }

        /// <summary>
        /// The color tags are TextMeshPro rich-text markup, rendered by the footer label.
        /// </summary>
        private void UpdateFooterHints()
        {
            string hint = $"<color=#FFC857>◄ ► ▲ ▼</color> or <color=#FFF4E0>[WASD]</color> Bet/Auto   •   <color=#FFF4E0>[SPACE / C]</color> Launch/Cash Out   •   <color=#FFF4E0>[ESC]</color> Back";
            TerminalUIManager.Instance?.SetFooterHint(hint);
        }

        /// <summary>
        /// Plays the generated rumble once at half volume when a round starts. The pitch is reset
        /// first because the source is shared with the UI manager.
        /// </summary>
        private void PlayRocketThrusterSound()
        {
            if (audioSource == null) return;
            audioSource.pitch = 1.0f;
            audioSource.PlayOneShot(GetRocketRumbleClip(), 0.5f);
        }

        /// <summary>
        /// Builds a 1.2 s mono clip at 44100 Hz, 52920 samples in all, from random noise mixed with
        /// a 65 Hz sine tone. The clip is cached after the first call.
        /// </summary>
        private AudioClip GetRocketRumbleClip()
        {
            if (rocketRumbleClip != null) return rocketRumbleClip;
            int sampleRate = 44100;
            float lengthSeconds = 1.2f;
            int sampleCount = (int)(sampleRate * lengthSeconds);
            float[] samples = new float[sampleCount];

            for (int i = 0; i < sampleCount; i++)
            {
                float t = (float)i / sampleRate;
                float noise = (UnityEngine.Random.value * 2f - 1f) * 0.4f;
                float tone = Mathf.Sin(2.0f * Mathf.PI * 65f * t) * 0.5f;
                // Full volume until the last 0.3 s, then a linear fade. At t = 1.05 s the envelope
                // is 0.15 / 0.3 = 0.5.
                float envelope = Mathf.Clamp01((lengthSeconds - t) / 0.3f);
                samples[i] = ((noise + tone) * envelope) * 0.5f;
            }

            rocketRumbleClip = AudioClip.Create("RocketRumble", sampleCount, 1, sampleRate, false);
            rocketRumbleClip.SetData(samples, 0);
            return rocketRumbleClip;
        }

        // Helpers
        private GameObject CreatePill(RectTransform parent, Color bg, Color border, Vector2 anchor, Vector2 pos, Vector2 size, Vector2? pivot = null)
        {
            GameObject go = new GameObject("Pill", typeof(RectTransform), typeof(Image), typeof(Outline));
            go.transform.SetParent(parent, false);
            RectTransform rect = go.GetComponent<RectTransform>();
            rect.anchorMin = anchor;
            rect.anchorMax = anchor;
            if (pivot.HasValue) rect.pivot = pivot.Value;
            rect.anchoredPosition = pos;
            rect.sizeDelta = size;

            Image img = go.GetComponent<Image>();
            img.color = bg;
            Outline outline = go.GetComponent<Outline>();
            outline.effectColor = border;
            outline.effectDistance = new Vector2(1.5f, -1.5f);

            return go;
        }

        /// <summary>
        /// Wraps a pill with a Button, a click handler and a centered label of the same size as the
        /// pill.
        /// </summary>
        private Button CreateButton(RectTransform parent, string label, float fontSize, Color textCol, Color bgCol, Color borderCol, Vector2 anchor, Vector2 pos, Vector2 size, Action onClick)
        {
            GameObject btnGO = CreatePill(parent, bgCol, borderCol, anchor, pos, size);
            Button btn = btnGO.AddComponent<Button>();
            if (onClick != null) btn.onClick.AddListener(() => onClick());

            // The tint colors multiply the pill's own color. The highlighted value above 1
            // brightens it, and the disabled value dims it to 40% and makes it partly transparent.
            ColorBlock colors = btn.colors;
            colors.normalColor = Color.white;
            colors.highlightedColor = new Color(1.2f, 1.2f, 1.2f, 1f);
            colors.pressedColor = new Color(0.85f, 0.85f, 0.85f, 1f);
            colors.disabledColor = new Color(0.4f, 0.4f, 0.4f, 0.7f);
            btn.colors = colors;

            CreateLabel(btnGO.GetComponent<RectTransform>(), label, fontSize, textCol, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, size, TextAlignmentOptions.Center, true);
            return btn;
        }

        /// <summary>
        /// Creates a bold or regular TextMeshPro label with the game font when one is available.
        /// Wrapping is off and overflow is allowed, so text wider than the given size spills past
        /// the rect instead of being cut.
        /// </summary>
        private TextMeshProUGUI CreateLabel(RectTransform parent, string text, float fontSize, Color color, Vector2 anchorMin, Vector2 anchorMax, Vector2 pos, Vector2 size, TextAlignmentOptions align, bool bold = false, Vector2? pivot = null)
        {
            GameObject go = new GameObject("Label", typeof(RectTransform), typeof(TextMeshProUGUI));
            go.transform.SetParent(parent, false);
            RectTransform rect = go.GetComponent<RectTransform>();
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            if (pivot.HasValue) rect.pivot = pivot.Value;
            rect.anchoredPosition = pos;
            rect.sizeDelta = size;

            TextMeshProUGUI tmp = go.GetComponent<TextMeshProUGUI>();
            TMP_FontAsset gameFont = TerminalUIManager.GetGameTMPFont();
            if (gameFont != null) tmp.font = gameFont;
            tmp.text = text;
            tmp.fontSize = fontSize;
            if (bold) tmp.fontStyle = FontStyles.Bold;
            tmp.color = color;
            tmp.alignment = align;
            tmp.enableWordWrapping = false;
            tmp.overflowMode = TextOverflowModes.Overflow;
            return tmp;
        }
    }
}
