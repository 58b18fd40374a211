/*
 * Runs one Mines screen inside the terminal: Open builds a two-panel UI under the context's
 * ContentRoot and subscribes to the Terminal's round-started, tile-revealed and round-ended
 * events. The click handlers only send requests to the Terminal. The round fields (roundActive,
 * gemsFound, currentMultiplier, currentCashout, revealed) are changed by those three event
 * handlers, the round fields are reset by Open, and mineCount is also changed by the +/- buttons.
 * After each change, RefreshUI recomputes every control's text and enabled state from these
 * fields, so it must follow any change to them. The balance is always read from the context rather
 * than stored, and Close undoes Open's subscriptions and destroys the built UI.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace LethalCasinoExtended.Games
{
    public class MinesGame : IArcadeGame
    {
        /// <summary>
        /// Tile index i maps to row i / 5 and column i % 5, and bit i of the round-end mine bitmask
        /// marks tile i, so all 25 tiles fit within an int.
        /// </summary>
        private const int TileCount = 25;
        private const int GridSize = 5;

        /// <summary>
        /// Set by Open; Tick, RefreshUI and OnStartClicked read Balance through it without a null
        /// check, so they depend on Open having run first.
        /// </summary>
        private TerminalContext context;
        private GameObject rootGO;
        private UITheme theme;

        // Left Control Panel UI
        private BetControlBar betBar;
        private TextMeshProUGUI mineCountDisplay;
        private Button mineDecBtn, mineIncBtn;
        private Button startButton;
        private Button cashOutButton;
        private TextMeshProUGUI cashOutButtonText;
        private TextMeshProUGUI balanceText;
        private TextMeshProUGUI gemsText;
        private TextMeshProUGUI multiplierText;
        private TextMeshProUGUI cashOutValueText;
        private TextMeshProUGUI resultText;

        // Board UI
        private readonly Button[] tileButtons = new Button[TileCount];
        private readonly Image[] tileImages = new Image[TileCount];
        private readonly Image[] tileIcons = new Image[TileCount];
        /// <summary>
        /// True once ShowTile has drawn a tile; it blocks repeat reveal requests for that tile and
        /// keeps its button disabled until the next round starts.
        /// </summary>
        private readonly bool[] revealed = new bool[TileCount];

        // Game State
        private int mineCount = 3;
        private bool roundActive;
        /// <summary>
        /// This field and the two below are copied from the Terminal's events and only displayed
        /// here; no payout math is done in this class.
        /// </summary>
        private int gemsFound;
        private float currentMultiplier = 1f;
        private int currentCashout;

        // IArcadeGame Standard Implementation

        public string Id => "mines";
        public string DisplayName => "MINES";
        public string Description => "Uncover gems on a 5x5 grid. Cash out before you hit a mine.";
        public Sprite Icon => ArcadeUISprites.GetGameIconSprite("mines");
        public bool IsImplemented => true;

        public void Open(TerminalContext ctx)
        {
            context = ctx;
            // The theme is resolved before BuildUI because every panel, pill and label reads its
            // colours from it; without a UI manager, a fallback theme built from a fixed accent
            // colour is used.
            theme = TerminalUIManager.Instance != null ? TerminalUIManager.Instance.CurrentTheme : UITheme.Create(new Color(1f, 0.20f, 0.55f));

            Terminal t = context?.Session?.Terminal;
            if (t != null)
            {
                // Each Open adds these handlers again, so it must be paired with Close, or every
                // event would run the handlers twice.
                t.OnMinesRoundStarted += HandleMinesRoundStartedNetwork;
                t.OnMinesTileRevealed += HandleMinesTileRevealedNetwork;
                t.OnMinesRoundEnded += HandleMinesRoundEndedNetwork;
            }

            TerminalUIManager.Instance?.SetFooterHint("<color=#FFF4E0>[CLICK]</color> Reveal tiles   •   <color=#FFF4E0>[ESC]</color> Back");

            // Clears the last round's figures so a reopened screen starts idle; revealed is
            // cleared separately when BuildBoard builds each tile.
            roundActive = false;
            gemsFound = 0;
            currentMultiplier = 1f;
            currentCashout = 0;

            BuildUI();
            RefreshUI();
        }

        public void Close()
        {
            Plugin.Logger?.LogInfo("[MinesGame] Closing Mines");

            // Removes the same three delegates that Open added; removing a handler that was never
            // added is a no-op for C# events.
            Terminal t = context?.Session?.Terminal;
            if (t != null)
            {
                t.OnMinesRoundStarted -= HandleMinesRoundStartedNetwork;
                t.OnMinesTileRevealed -= HandleMinesTileRevealedNetwork;
                t.OnMinesRoundEnded -= HandleMinesRoundEndedNetwork;
            }

            if (rootGO != null)
            {
                GameObject.Destroy(rootGO);
                // Clearing the reference lets a second Close skip the destroy.
                rootGO = null;
            }
        }

        public void ResolveRound(TerminalRound round) { }

        public void Tick()
        {
            var kb = Keyboard.current;
            // Esc only leaves while no round is active, so a bet in play can only end by cashing
            // out or hitting a mine.
            if (kb != null && kb.escapeKey.wasPressedThisFrame && !roundActive)
            {
                context?.OnBackToMenu?.Invoke();
                // Returns at once so the balance label is not touched after leaving.
                return;
            }

            // The balance is rewritten every frame, so the label follows changes to
            // context.Balance made outside this screen between events.
            if (balanceText != null) balanceText.text = $"${context.Balance}";
        }

        // Actions

        private void OnStartClicked()
        {
            if (roundActive) return;

            int bet = betBar.CurrentBet;
            // A local pre-check that only shows a message; the round itself starts only when the
            // round-started event arrives.
            if (context.Balance < bet)
            {
                TerminalUIManager.PlaySound(false);
                resultText.text = $"INSUFFICIENT SCRAP (HELD: ${context.Balance})";
                resultText.color = new Color(1f, 0.35f, 0.35f, 1f);
                return;
            }

            TerminalUIManager.PlaySound(true);
            // The mine count chosen locally is sent with the bet, and the server's reply decides
            // the count actually used.
            context?.Session?.Terminal?.RequestStartMinesRound(bet, mineCount);
        }

        private void OnTileClicked(int index)
        {
            if (!roundActive || revealed[index]) return;
            // The index is the per-tile copy captured in BuildBoard, and the revealed check stops
            // a second request for a tile already shown.
            context?.Session?.Terminal?.RequestRevealMinesTile(index);
        }

        private void OnCashOutClicked()
        {
            // Cashing out needs at least one gem; this mirrors the interactable rule in RefreshUI.
            if (!roundActive || gemsFound <= 0) return;
            context?.Session?.Terminal?.RequestCashOutMines();
        }

        private void AdjustMineCount(int delta)
        {
            if (roundActive) return;
            // Kept between 1 and 24 so at least one safe tile remains; for example, pressing + at
            // 24 gives 25, which clamps back to 24, yet the sound and refresh still happen.
            mineCount = Mathf.Clamp(mineCount + delta, 1, 24);
            TerminalUIManager.PlaySound(false);
            RefreshUI();
        }

        // Network Handling

        private void HandleMinesRoundStartedNetwork(int bet, int mines, int newBalance)
        {
            roundActive = true;
            // The server's mine count replaces the local choice so the label and the gems
            // denominator match the round actually started.
            mineCount = mines;
            gemsFound = 0;
            currentMultiplier = 1f;
            currentCashout = 0;

            // Every tile goes back to the hidden sprite with its icon hidden, wiping the bombs and
            // gems of the previous round.
            for (int i = 0; i < TileCount; i++)
            {
                revealed[i] = false;
                tileImages[i].sprite = ArcadeUISprites.GetTileHiddenSprite();
                tileIcons[i].gameObject.SetActive(false);
            }

            resultText.text = $"ROUND STARTED: ${bet} BET, {mines} MINES";
            resultText.color = theme.TextSecondary;
            RefreshUI();
        }

        private void HandleMinesTileRevealedNetwork(int tileIndex, int gems, float multiplier, int cashout)
        {
            // A reveal event always draws a gem; mines are only drawn from the bitmask when the
            // round ends.
            ShowTile(tileIndex, false);
            gemsFound = gems;
            currentMultiplier = multiplier;
            currentCashout = cashout;

            TerminalUIManager.PlayChime();
            resultText.text = $"GEM! CASH OUT FOR ${cashout}";
            resultText.color = theme.Mint;
            RefreshUI();
        }

        private void HandleMinesRoundEndedNetwork(bool won, int payout, int newBalance, int mineBitmask)
        {
            roundActive = false;

            // Every set bit in the bitmask shows a bomb; for example, a mask of 0b101 marks tiles
            // 0 and 2, while gems revealed earlier stay as drawn.
            for (int i = 0; i < TileCount; i++)
            {
                if ((mineBitmask & (1 << i)) != 0)
                {
                    ShowTile(i, true);
                }
            }

            if (won)
            {
                TerminalUIManager.PlayCashout();
                // The multiplier shown is the one from the last reveal event, since the end event
                // carries no multiplier.
                resultText.text = $"CASHED OUT +${payout} ({currentMultiplier:0.00}x)";
                resultText.color = theme.Mint;
            }
            else
            {
                TerminalUIManager.PlayExplosion();
                // On a loss, the cash-out value reads $0, but gemsFound is left unchanged, so the
                // gems count stays visible until the next round starts.
                currentCashout = 0;
                resultText.text = "BOOM! BET LOST";
                resultText.color = new Color(1f, 0.35f, 0.35f, 1f);
            }

            RefreshUI();
        }

        private void ShowTile(int index, bool mine)
        {
            // Marking the tile revealed disables its button at the next RefreshUI.
            revealed[index] = true;
            tileImages[index].sprite = ArcadeUISprites.GetTileRevealedSprite();
            tileIcons[index].sprite = mine ? ArcadeUISprites.GetBombSprite() : ArcadeUISprites.GetGemSprite();
            tileIcons[index].gameObject.SetActive(true);
        }

        private void RefreshUI()
        {
            // Bet, mine count and start controls are only usable between rounds; the tile buttons
            // and cash out are only usable during a round.
            betBar.SetInteractable(!roundActive);
            betBar.RefreshLimits(context.Balance);
            // These limits match the clamp in AdjustMineCount, so the buttons grey out exactly at
            // 1 and 24.
            mineDecBtn.interactable = !roundActive && mineCount > 1;
            mineIncBtn.interactable = !roundActive && mineCount < 24;
            mineCountDisplay.text = $"{mineCount} MINES";

            startButton.interactable = !roundActive;
            cashOutButton.interactable = roundActive && gemsFound > 0;
            // The amount appears in the label only while a round is running with at least one gem
            // found.
            cashOutButtonText.text = gemsFound > 0 && roundActive ? $"CASH OUT (${currentCashout})" : "CASH OUT";

            for (int i = 0; i < TileCount; i++)
            {
                tileButtons[i].interactable = roundActive && !revealed[i];
            }

            balanceText.text = $"${context.Balance}";
            // The denominator is the number of safe tiles; for example, 3 mines give "0 / 22".
            gemsText.text = $"{gemsFound} / {TileCount - mineCount}";
            multiplierText.text = $"{currentMultiplier:0.00}x";
            cashOutValueText.text = $"${currentCashout}";
        }

        // UI Build

        private void BuildUI()
        {
            rootGO = new GameObject("MinesRoot", typeof(RectTransform));
            // Passing false keeps the local layout values, so the zero-offset, full-range anchors
            // below make the root fill ContentRoot, and destroying it in Close removes the whole
            // screen.
            rootGO.transform.SetParent(context.ContentRoot, false);
            RectTransform rootRect = rootGO.GetComponent<RectTransform>();
            rootRect.anchorMin = Vector2.zero;
            rootRect.anchorMax = Vector2.one;
            rootRect.offsetMin = Vector2.zero;
            rootRect.offsetMax = Vector2.zero;

            // The left panel covers 35% of the width and the board covers the rest, with 10 px
            // outer margins and 6 px on each side of the split (negative max offsets pull edges
            // inward).
            BuildLeftControls(CreatePanel(rootRect, "LeftPanel", new Vector2(0f, 0f), new Vector2(0.35f, 1f), new Vector2(10f, 10f), new Vector2(-6f, -10f)));
            BuildBoard(CreatePanel(rootRect, "RightBoard", new Vector2(0.35f, 0f), new Vector2(1f, 1f), new Vector2(6f, 10f), new Vector2(-10f, -10f)));
        }

        /// <summary>
        /// Stretches a panel between two anchor points, inset by the offsets, and gives it the
        /// theme's panel background and a dimmed-accent outline at 45% alpha.
        /// </summary>
        private RectTransform CreatePanel(RectTransform parent, string name, Vector2 anchorMin, Vector2 anchorMax, Vector2 offsetMin, Vector2 offsetMax)
        {
            GameObject go = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Outline));
            go.transform.SetParent(parent, false);
            RectTransform rect = go.GetComponent<RectTransform>();
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.offsetMin = offsetMin;
            rect.offsetMax = offsetMax;
            go.GetComponent<Image>().color = theme.PanelBg;
            Outline outline = go.GetComponent<Outline>();
            outline.effectColor = new Color(theme.AccentDim.r, theme.AccentDim.g, theme.AccentDim.b, 0.45f);
            outline.effectDistance = new Vector2(1.5f, -1.5f);
            return rect;
        }

        private void BuildLeftControls(RectTransform parent)
        {
            // Without a loaded config, the bet bar uses limits of 5 to 100; the bar starts at the
            // minimum bet.
            int minBet = Plugin.TerminalConfig != null ? Plugin.TerminalConfig.MinBet.Value : 5;
            int maxBet = Plugin.TerminalConfig != null ? Plugin.TerminalConfig.MaxBet.Value : 100;
            betBar = BetControlBar.Create(parent, theme, minBet, minBet, maxBet);
            // Pins the bet bar to the top centre of the panel, 12 px below the top edge; the rows
            // below are placed by their distance from the top.
            betBar.Root.anchorMin = new Vector2(0.5f, 1f);
            betBar.Root.anchorMax = new Vector2(0.5f, 1f);
            betBar.Root.pivot = new Vector2(0.5f, 1f);
            betBar.Root.anchoredPosition = new Vector2(0f, -12f);

            // MINES Section
            CreateLabel(parent, "MINES", 14, theme.TextSecondary, new Vector2(0.5f, 1f), new Vector2(0f, -190f), new Vector2(320f, 18f), TextAlignmentOptions.Center, true);
            // The row sits 218 px below the top, with the - and + buttons 96 px left and right of
            // the centred count display.
            mineDecBtn = CreateButton(parent, "MinesDec", "-", 22, new Vector2(0.5f, 1f), new Vector2(-96f, -218f), new Vector2(44f, 28f), () => AdjustMineCount(-1));
            GameObject mineDisplayObj = CreatePill(parent, "MinesDisplay", theme.TileBgSelected, theme.Accent, new Vector2(0.5f, 1f), new Vector2(0f, -218f), new Vector2(132f, 28f));
            mineCountDisplay = CreateLabel(mineDisplayObj.GetComponent<RectTransform>(), "3 MINES", 18, theme.Gold, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(128f, 26f), TextAlignmentOptions.Center, true);
            mineIncBtn = CreateButton(parent, "MinesInc", "+", 22, new Vector2(0.5f, 1f), new Vector2(96f, -218f), new Vector2(44f, 28f), () => AdjustMineCount(1));

            // Round stats card
            GameObject statsGO = CreatePill(parent, "Stats", theme.TileBg, theme.AccentDim, new Vector2(0.5f, 1f), new Vector2(0f, -300f), new Vector2(328f, 116f));
            // The four stat rows are spaced 24 px apart, from 18 to 90 px down the 116 px card.
            RectTransform statsRect = statsGO.GetComponent<RectTransform>();
            balanceText = CreateStatRow(statsRect, "BALANCE:", -18f, theme.BalanceText);
            gemsText = CreateStatRow(statsRect, "GEMS FOUND:", -42f, theme.Mint);
            multiplierText = CreateStatRow(statsRect, "MULTIPLIER:", -66f, theme.Gold);
            cashOutValueText = CreateStatRow(statsRect, "CASH OUT VALUE:", -90f, theme.Gold);

            // Anchored to the bottom edge, the message sits above the START button at 88 px and
            // the CASH OUT button at 36 px.
            resultText = CreateLabel(parent, "PICK YOUR BET & MINES", 15, theme.TextSecondary, new Vector2(0.5f, 0f), new Vector2(0f, 128f), new Vector2(320f, 20f), TextAlignmentOptions.Center, true);

            // Action buttons
            startButton = CreateButton(parent, "StartButton", "START", 20, new Vector2(0.5f, 0f), new Vector2(0f, 88f), new Vector2(328f, 44f), OnStartClicked);
            cashOutButton = CreateButton(parent, "CashOutButton", "CASH OUT", 20, new Vector2(0.5f, 0f), new Vector2(0f, 36f), new Vector2(328f, 44f), OnCashOutClicked);
            // CreateButton gives each button one text child, so this finds the label that
            // RefreshUI rewrites with the cash-out amount.
            cashOutButtonText = cashOutButton.GetComponentInChildren<TextMeshProUGUI>();
        }

        private TextMeshProUGUI CreateStatRow(RectTransform parent, string label, float y, Color valueColor)
        {
            // The caption is left-pivoted 16 px from the left edge and the value is right-pivoted
            // 16 px from the right edge on the same y; only the value label is returned, and it
            // reads "--" until RefreshUI fills it.
            CreateLabel(parent, label, 14, theme.TextSecondary, new Vector2(0f, 1f), new Vector2(16f, y), new Vector2(150f, 18f), TextAlignmentOptions.Left, false, new Vector2(0f, 0.5f));
            return CreateLabel(parent, "--", 15, valueColor, new Vector2(1f, 1f), new Vector2(-16f, y), new Vector2(150f, 18f), TextAlignmentOptions.Right, true, new Vector2(1f, 0.5f));
        }

        private void BuildBoard(RectTransform parent)
        {
            const float tileSize = 96f;
            const float gap = 10f;
            // The span is 5 × 96 + 4 × 10 = 520 px, which is used to centre the grid on the
            // board's midpoint.
            float span = GridSize * tileSize + (GridSize - 1) * gap;

            for (int i = 0; i < TileCount; i++)
            {
                // A per-iteration copy is needed because the click lambda would otherwise capture
                // the loop variable, which is shared across iterations.
                int index = i;
                int row = i / GridSize;
                int col = i % GridSize;

                GameObject tileGO = new GameObject($"Tile_{i}", typeof(RectTransform), typeof(Image), typeof(Button));
                tileGO.transform.SetParent(parent, false);
                RectTransform tileRect = tileGO.GetComponent<RectTransform>();
                tileRect.anchorMin = new Vector2(0.5f, 0.5f);
                tileRect.anchorMax = new Vector2(0.5f, 0.5f);
                // Row 0 is at the top because y falls as the row grows; for example, tile 7 is row
                // 1, column 2, giving x = −260 + 48 + 2 × 106 = 0 and y = 260 − 48 − 106 = 106.
                tileRect.anchoredPosition = new Vector2(-span / 2f + tileSize / 2f + col * (tileSize + gap), span / 2f - tileSize / 2f - row * (tileSize + gap));
                tileRect.sizeDelta = new Vector2(tileSize, tileSize);

                tileImages[i] = tileGO.GetComponent<Image>();
                tileImages[i].sprite = ArcadeUISprites.GetTileHiddenSprite();
                tileButtons[i] = tileGO.GetComponent<Button>();
                // Makes the button's state colours tint the tile image itself.
                tileButtons[i].targetGraphic = tileImages[i];
                tileButtons[i].onClick.AddListener(() => OnTileClicked(index));

                GameObject iconGO = new GameObject("Icon", typeof(RectTransform), typeof(Image));
                iconGO.transform.SetParent(tileRect, false);
                RectTransform iconRect = iconGO.GetComponent<RectTransform>();
                // The icon keeps the default centred anchors, so it sits in the middle of the tile
                // at 70% of its size.
                iconRect.sizeDelta = new Vector2(tileSize * 0.7f, tileSize * 0.7f);
                tileIcons[i] = iconGO.GetComponent<Image>();
                tileIcons[i].preserveAspect = true;
                // The icon stays hidden until ShowTile sets a gem or bomb sprite on it.
                iconGO.SetActive(false);
                revealed[i] = false;
            }
        }

        // Helpers
        private GameObject CreatePill(RectTransform parent, string name, Color bg, Color border, Vector2 anchor, Vector2 pos, Vector2 size)
        {
            GameObject go = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Outline));
            go.transform.SetParent(parent, false);
            RectTransform rect = go.GetComponent<RectTransform>();
            rect.anchorMin = anchor;
            rect.anchorMax = anchor;
            // The pivot's y equals the anchor's y, so pos.y measures from the element's top edge
            // when it is anchored at the top and from its bottom edge when it is anchored at the
            // bottom.
            rect.pivot = new Vector2(0.5f, anchor.y);
            rect.anchoredPosition = pos;
            rect.sizeDelta = size;

            go.GetComponent<Image>().color = bg;
            Outline outline = go.GetComponent<Outline>();
            outline.effectColor = border;
            outline.effectDistance = new Vector2(1.5f, -1.5f);
            return go;
        }

        private Button CreateButton(RectTransform parent, string name, string label, float fontSize, Vector2 anchor, Vector2 pos, Vector2 size, Action onClick)
        {
            GameObject btnGO = CreatePill(parent, name, theme.TileBg, theme.Accent, anchor, pos, size);
            Button btn = btnGO.AddComponent<Button>();
            // The pill's own image is the tint target, so disabledColor greys the whole button
            // whenever RefreshUI sets interactable to false.
            btn.targetGraphic = btnGO.GetComponent<Image>();
            // Wraps the Action in a lambda to pass it where a UnityAction is expected.
            btn.onClick.AddListener(() => onClick());

            ColorBlock colors = btn.colors;
            colors.normalColor = Color.white;
            colors.highlightedColor = new Color(1.2f, 1.2f, 1.2f, 1f);
            colors.pressedColor = new Color(0.85f, 0.85f, 0.85f, 1f);
            colors.disabledColor = new Color(0.4f, 0.4f, 0.4f, 0.7f);
            btn.colors = colors;

            // The label is as large as the button, so it centres over the whole button.
            CreateLabel(btnGO.GetComponent<RectTransform>(), label, fontSize, theme.TextPrimary, new Vector2(0.5f, 0.5f), Vector2.zero, size, TextAlignmentOptions.Center, true);
            return btn;
        }

        private TextMeshProUGUI CreateLabel(RectTransform parent, string text, float fontSize, Color color, Vector2 anchor, Vector2 pos, Vector2 size, TextAlignmentOptions align, bool bold = false, Vector2? pivot = null)
        {
            GameObject go = new GameObject("Label", typeof(RectTransform), typeof(TextMeshProUGUI));
            go.transform.SetParent(parent, false);
            RectTransform rect = go.GetComponent<RectTransform>();
            rect.anchorMin = anchor;
            rect.anchorMax = anchor;
            // Without a pivot argument, the label keeps the default centre pivot.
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
            // With no wrapping and Overflow mode, long text extends beyond the label's box instead
            // of breaking or being cut off.
            tmp.enableWordWrapping = false;
            tmp.overflowMode = TextOverflowModes.Overflow;
            return tmp;
        }
    }
}
