/*
 * Builds a full-screen debug overlay entirely in code that previews slot sprites, scene art and
 * sound effects fetched from SlotAssets, grouped into four tabs. Initialize must run once after
 * the component is added: it stores the close callback, resolves the font and an AudioSource,
 * builds the fixed frame (header, tab row, scroll view), then shows tab 0. SwitchTab recolors the
 * tab buttons, empties the shared scrollContent and calls one tab builder, which appends headers,
 * grids and cards beneath it. Digit keys, tab buttons, Escape and the back button all route into
 * SwitchTab or Close, and Close hands control back through the callback before destroying the
 * panel.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.InputSystem;
using System;

namespace LethalCasinoExtended
{
    /// <summary>
    /// Every visual element is created at runtime under this GameObject, so the panel has no prefab
    /// and depends on Initialize having run before Update or any click does useful work.
    /// </summary>
    public class SlotAssetDebugPanel : MonoBehaviour
    {
        /// <summary>
        /// Set by Initialize and invoked once by Close just before the panel destroys itself; may
        /// be null, in which case closing only destroys the panel.
        /// </summary>
        private Action onCloseCallback;
        /// <summary>
        /// Plays every sound preview as a one-shot, so all audio cards share this single source.
        /// </summary>
        private AudioSource audioSource;
        private GameObject tabsRoot;
        private GameObject contentRoot;
        /// <summary>
        /// Parent transform for all tab content; assigned in BuildUI, so SwitchTab must not run
        /// before BuildUI.
        /// </summary>
        private Transform scrollContent;
        /// <summary>
        /// The length of this array sets how many tab buttons BuildUI creates, and its order has to
        /// match the case numbers in SwitchTab and the digit keys 1 to 4 handled in Update.
        /// </summary>
        private readonly string[] tabNames = new[] { "SCRAP BANDIT", "BASS COMPANY", "SHARED UI", "AUDIO SFX" };
        /// <summary>
        /// Parallel to tabTexts: entry i of each list belongs to the same tab, and SwitchTab
        /// indexes both with one counter.
        /// </summary>
        private readonly List<Button> tabButtons = new List<Button>();
        private readonly List<TextMeshProUGUI> tabTexts = new List<TextMeshProUGUI>();
        private int activeTabIndex = 0;
        /// <summary>
        /// Can stay null; every text element checks it before assigning, so TextMeshPro falls back
        /// to its default font.
        /// </summary>
        private TMP_FontAsset font;

        /// <summary>
        /// The order matters: the font is fetched before BuildUI because every label reads it
        /// during construction, and BuildUI must fill tabButtons and scrollContent before
        /// SwitchTab(0) reads them.
        /// </summary>
        public void Initialize(Action onClose)
        {
            onCloseCallback = onClose;
            font = TerminalUIManager.GetGameTMPFont();

            audioSource = gameObject.GetComponent<AudioSource>();
            // An AudioSource already on the object is reused unchanged; only a newly added one
            // gets these settings.
            if (audioSource == null)
            {
                audioSource = gameObject.AddComponent<AudioSource>();
                // A spatialBlend of 0 makes playback fully 2D, so previews sound the same wherever
                // the panel sits in the scene.
                audioSource.spatialBlend = 0f;
                audioSource.playOnAwake = false;
            }

            BuildUI();
            SwitchTab(0);
        }

        private void Update()
        {
            // Keyboard.current from the Input System is null when no keyboard is connected, and
            // then the panel ignores keys entirely.
            var kb = Keyboard.current;
            if (kb == null) return;

            // Each branch returns, so at most one action happens per frame; Escape is checked
            // first and wins if several keys are pressed together.
            if (kb.escapeKey.wasPressedThisFrame) { Close(); return; }
            if (kb.digit1Key.wasPressedThisFrame) { SwitchTab(0); return; }
            if (kb.digit2Key.wasPressedThisFrame) { SwitchTab(1); return; }
            if (kb.digit3Key.wasPressedThisFrame) { SwitchTab(2); return; }
            if (kb.digit4Key.wasPressedThisFrame) { SwitchTab(3); return; }
        }

        private void Close()
        {
            // The callback runs before Destroy, and Destroy only takes effect at the end of the
            // frame, so the callback still sees this panel alive.
            onCloseCallback?.Invoke();
            Destroy(gameObject);
        }

        /// <summary>
        /// Builds the fixed chrome once: the panel itself becomes a stretched dark background, then
        /// header, tab row and scroll view are added as children, each inset 20 px from the left
        /// and right edges through a sizeDelta width of -40.
        /// </summary>
        private void BuildUI()
        {
            // 1. Panel Overlay / Background
            RectTransform panelRt = gameObject.AddComponent<RectTransform>();
            // Anchors 0 to 1 with a zero sizeDelta stretch the panel to fill its parent exactly.
            panelRt.anchorMin = Vector2.zero;
            panelRt.anchorMax = Vector2.one;
            panelRt.sizeDelta = Vector2.zero;
            panelRt.anchoredPosition = Vector2.zero;

            Image bg = gameObject.AddComponent<Image>();
            bg.color = new Color(0.08f, 0.07f, 0.11f, 0.98f);

            // 2. Header Section
            GameObject header = new GameObject("Header", typeof(RectTransform));
            header.transform.SetParent(transform, false);
            RectTransform headerRt = header.GetComponent<RectTransform>();
            // The header is anchored to the top edge with a top pivot, so it sits 8 px below the
            // top and is 48 px tall, ending 56 px down.
            headerRt.anchorMin = new Vector2(0f, 1f);
            headerRt.anchorMax = new Vector2(1f, 1f);
            headerRt.pivot = new Vector2(0.5f, 1f);
            headerRt.anchoredPosition = new Vector2(0, -8);
            headerRt.sizeDelta = new Vector2(-40, 48);

            // Subtitle/Title text
            GameObject titleObj = new GameObject("Subtitle", typeof(RectTransform));
            titleObj.transform.SetParent(header.transform, false);
            RectTransform titleRt = titleObj.GetComponent<RectTransform>();
            // The title covers only the left half of the header, leaving the right side free for
            // the back button.
            titleRt.anchorMin = new Vector2(0f, 0f);
            titleRt.anchorMax = new Vector2(0.5f, 1f);
            titleRt.anchoredPosition = Vector2.zero;
            titleRt.sizeDelta = Vector2.zero;
            TextMeshProUGUI titleTmp = titleObj.AddComponent<TextMeshProUGUI>();
            if (font != null) titleTmp.font = font;
            titleTmp.text = "SLOTS ART & AUDIO DEBUG [ESC: BACK | 1-4: TABS]";
            titleTmp.fontSize = 18f;
            titleTmp.color = new Color(0.85f, 0.8f, 0.75f, 1f);
            titleTmp.alignment = TextAlignmentOptions.MidlineLeft;

            // Back button right side
            GameObject btnObj = new GameObject("BackButton", typeof(RectTransform), typeof(Image), typeof(Button));
            btnObj.transform.SetParent(header.transform, false);
            RectTransform btnRt = btnObj.GetComponent<RectTransform>();
            // Anchored and pivoted at the header's right-middle point, so the 120x36 button hugs
            // the right edge whatever the screen width.
            btnRt.anchorMin = new Vector2(1f, 0.5f);
            btnRt.anchorMax = new Vector2(1f, 0.5f);
            btnRt.pivot = new Vector2(1f, 0.5f);
            btnRt.anchoredPosition = new Vector2(0, 0);
            btnRt.sizeDelta = new Vector2(120, 36);
            Image btnBg = btnObj.GetComponent<Image>();
            btnBg.color = new Color(0.22f, 0.18f, 0.28f, 1f);
            Button btn = btnObj.GetComponent<Button>();
            btn.onClick.AddListener(() => Close());
            GameObject btnText = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI));
            btnText.transform.SetParent(btnObj.transform, false);
            RectTransform btnTextRt = btnText.GetComponent<RectTransform>();
            btnTextRt.anchorMin = Vector2.zero;
            btnTextRt.anchorMax = Vector2.one;
            btnTextRt.sizeDelta = Vector2.zero;
            TextMeshProUGUI btnTmp = btnText.GetComponent<TextMeshProUGUI>();
            if (font != null) btnTmp.font = font;
            btnTmp.text = "[ESC] RETURN";
            btnTmp.fontSize = 16f;
            btnTmp.color = Color.white;
            btnTmp.alignment = TextAlignmentOptions.Center;

            // 3. Tabs Row
            tabsRoot = new GameObject("TabsRow", typeof(RectTransform), typeof(HorizontalLayoutGroup));
            tabsRoot.transform.SetParent(transform, false);
            RectTransform tabsRt = tabsRoot.GetComponent<RectTransform>();
            tabsRt.anchorMin = new Vector2(0f, 1f);
            tabsRt.anchorMax = new Vector2(1f, 1f);
            tabsRt.pivot = new Vector2(0.5f, 1f);
            // Starts 56 px from the top, directly below the header's 8 px offset plus 48 px
            // height, and is 40 px tall.
            tabsRt.anchoredPosition = new Vector2(0, -56);
            tabsRt.sizeDelta = new Vector2(-40, 40);
            HorizontalLayoutGroup hlg = tabsRoot.GetComponent<HorizontalLayoutGroup>();
            hlg.spacing = 10f;
            // Force-expand width splits the row evenly among the tab buttons; with four tabs and
            // 10 px spacing, each gets a quarter of the width left after 30 px of gaps.
            hlg.childForceExpandWidth = true;
            hlg.childForceExpandHeight = true;

            for (int i = 0; i < tabNames.Length; i++)
            {
                // A per-iteration copy for the click lambda; capturing i itself would share one
                // variable, and every button would call SwitchTab(4) after the loop ends.
                int tabIdx = i;
                GameObject tBtn = new GameObject("Tab_" + i, typeof(RectTransform), typeof(Image), typeof(Button));
                tBtn.transform.SetParent(tabsRoot.transform, false);
                Button tButton = tBtn.GetComponent<Button>();
                Image tImg = tBtn.GetComponent<Image>();
                tImg.color = new Color(0.16f, 0.14f, 0.22f, 1f);

                GameObject tTextObj = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI));
                tTextObj.transform.SetParent(tBtn.transform, false);
                RectTransform tTextRt = tTextObj.GetComponent<RectTransform>();
                tTextRt.anchorMin = Vector2.zero;
                tTextRt.anchorMax = Vector2.one;
                tTextRt.sizeDelta = Vector2.zero;
                TextMeshProUGUI tTmp = tTextObj.GetComponent<TextMeshProUGUI>();
                if (font != null) tTmp.font = font;
                // Produces labels such as "[1] SCRAP BANDIT", matching the digit key Update binds
                // to each tab.
                tTmp.text = "[" + (i + 1) + "] " + tabNames[i];
                tTmp.fontSize = 17f;
                tTmp.alignment = TextAlignmentOptions.Center;

                tButton.onClick.AddListener(() => SwitchTab(tabIdx));
                // Buttons and texts are added in step, keeping the two lists index-aligned for
                // SwitchTab.
                tabButtons.Add(tButton);
                tabTexts.Add(tTmp);
            }

            // 4. Scroll Content View
            contentRoot = new GameObject("ScrollView", typeof(RectTransform), typeof(ScrollRect), typeof(Image), typeof(Mask));
            contentRoot.transform.SetParent(transform, false);
            RectTransform scrollRt = contentRoot.GetComponent<RectTransform>();
            scrollRt.anchorMin = new Vector2(0f, 0f);
            scrollRt.anchorMax = new Vector2(1f, 1f);
            scrollRt.pivot = new Vector2(0.5f, 0.5f);
            // Stretched, then shrunk by 120 px in height and shifted down 30 px, which puts the
            // top edge 90 px below the panel top and the bottom edge 30 px above the panel bottom.
            scrollRt.anchoredPosition = new Vector2(0, -30);
            scrollRt.sizeDelta = new Vector2(-40, -120);

            Image scrollBg = contentRoot.GetComponent<Image>();
            scrollBg.color = new Color(0.12f, 0.1f, 0.16f, 0.95f);
            Mask mask = contentRoot.GetComponent<Mask>();
            // The Mask clips scrolled children to this rect, and showMaskGraphic keeps its own
            // tinted background visible instead of hiding it.
            mask.showMaskGraphic = true;

            ScrollRect scrollRect = contentRoot.GetComponent<ScrollRect>();
            scrollRect.horizontal = false;
            scrollRect.vertical = true;
            scrollRect.scrollSensitivity = 25f;

            // The viewport fills the scroll view, and ScrollRect measures content against it to
            // decide how far scrolling can go.
            GameObject viewport = new GameObject("Viewport", typeof(RectTransform));
            viewport.transform.SetParent(contentRoot.transform, false);
            RectTransform viewRt = viewport.GetComponent<RectTransform>();
            viewRt.anchorMin = Vector2.zero;
            viewRt.anchorMax = Vector2.one;
            viewRt.sizeDelta = Vector2.zero;
            scrollRect.viewport = viewRt;

            GameObject content = new GameObject("Content", typeof(RectTransform), typeof(VerticalLayoutGroup), typeof(ContentSizeFitter));
            content.transform.SetParent(viewport.transform, false);
            scrollContent = content.transform;
            RectTransform contentRt = content.GetComponent<RectTransform>();
            // Content is pinned to the top and stretches across the width; its height is left to
            // the ContentSizeFitter so it grows with whatever a tab adds.
            contentRt.anchorMin = new Vector2(0f, 1f);
            contentRt.anchorMax = new Vector2(1f, 1f);
            contentRt.pivot = new Vector2(0.5f, 1f);
            contentRt.anchoredPosition = Vector2.zero;
            contentRt.sizeDelta = new Vector2(0, 0);

            VerticalLayoutGroup vlg = content.GetComponent<VerticalLayoutGroup>();
            vlg.padding = new RectOffset(16, 16, 16, 16);
            vlg.spacing = 16f;
            vlg.childForceExpandWidth = true;
            // Width is forced to fill, but height is not, so each child keeps its own preferred
            // height: 32 for section headers and fitter-driven heights for grids and rows.
            vlg.childForceExpandHeight = false;
            vlg.childControlHeight = true;
            vlg.childControlWidth = true;

            ContentSizeFitter fitter = content.GetComponent<ContentSizeFitter>();
            // PreferredSize makes the content exactly as tall as the stacked children plus
            // padding, which is what gives ScrollRect something to scroll.
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            scrollRect.content = contentRt;
        }

        /// <summary>
        /// Any index is accepted; the matching tab is highlighted and every other tab is dimmed,
        /// and an index outside 0 to 3 leaves all tabs dimmed and the content empty.
        /// </summary>
        private void SwitchTab(int index)
        {
            activeTabIndex = index;
            for (int i = 0; i < tabButtons.Count; i++)
            {
                bool active = (i == index);
                Image img = tabButtons[i].GetComponent<Image>();
                img.color = active ? new Color(0.28f, 0.22f, 0.40f, 1f) : new Color(0.15f, 0.13f, 0.19f, 1f);
                tabTexts[i].color = active ? new Color(1f, 0.78f, 0.34f, 1f) : new Color(0.7f, 0.65f, 0.75f, 1f);
            }

            // Clear old scroll content
            for (int i = scrollContent.childCount - 1; i >= 0; i--)
            {
                Destroy(scrollContent.GetChild(i).gameObject);
            }

            switch (index)
            {
                case 0: BuildScrapBanditTab(); break;
                case 1: BuildBassCompanyTab(); break;
                case 2: BuildSharedUiTab(); break;
                case 3: BuildAudioTab(); break;
            }
        }

        private void BuildScrapBanditTab()
        {
            // The pixel sizes in header text are display only; the cell sizes passed to
            // CreateAssetGrid are what actually size the previews.
            CreateSectionHeader("SCRAP BANDIT: SYMBOLS (128x128)");
            string[] keys = { "pickle_jar", "air_horn", "flashlight", "walkie_talkie", "rubber_duck", "brass_bell", "stop_sign", "cash_register", "gold_bars", "masked_scavenger" };
            // isSymbol true makes each card look its sprite up with GetSymbol under the
            // "scrap_bandit" slot id.
            CreateAssetGrid("scrap_bandit", keys, 128, 128, true);

            CreateSectionHeader("SCRAP BANDIT: SPECIALS & COINS (96x96)");
            string[] specKeys = { "scatter_crate", "company_credit", "ship_horn_mult", "vacuum_collector", "golden_tile_overlay", "coin_bronze", "coin_silver", "coin_gold" };
            CreateAssetGrid("scrap_bandit", specKeys, 96, 96, true);

            CreateSectionHeader("SCRAP BANDIT: SCENES & MARQUEES");
            // Scene keys have fixed preview sizes chosen by name inside CreateSceneRow.
            CreateSceneRow("scrap_bandit", new[] { "logo", "reel_frame", "background" });
        }

        private void BuildBassCompanyTab()
        {
            CreateSectionHeader("BASS COMPANY: SYMBOLS (128x128)");
            string[] keys = { "card_10", "card_j", "card_q", "card_k", "card_a", "rubber_boot", "tackle_box", "bobber", "fishing_lure" };
            // Same layout as the Scrap Bandit tab, but all lookups use the "bass_company" slot id.
            CreateAssetGrid("bass_company", keys, 128, 128, true);

            CreateSectionHeader("BASS COMPANY: SPECIALS & HELPERS (96x96)");
            string[] specKeys = { "fisherman_wild", "scrap_fish_money", "bobber_scatter", "flare_gun", "dynamite_crate", "level_badge", "multiplier_badge" };
            CreateAssetGrid("bass_company", specKeys, 96, 96, true);

            CreateSectionHeader("BASS COMPANY: SCENES & MARQUEES");
            CreateSceneRow("bass_company", new[] { "logo", "reel_frame", "background" });
        }

        private void BuildSharedUiTab()
        {
            CreateSectionHeader("SHARED CONTROLS & ICONS (96x96)");
            string[] uiKeys = { "spin_button_normal", "spin_button_hover", "spin_button_pressed", "spin_button_disabled",
                                "ante_toggle_on", "ante_toggle_off", "bonus_buy_button", "turbo_icon", "autoplay_icon", "win_line_highlight" };
            // With isSymbol false, CreateAssetCard calls GetUi(id) and does not use the "shared"
            // slot id for the lookup.
            CreateAssetGrid("shared", uiKeys, 96, 96, false);

            CreateSectionHeader("SPRITE SHEETS & PARTICLES");
            string[] miscKeys = { "sparkle_sheet", "coin_burst", "confetti_sprite" };
            CreateAssetGrid("shared", miscKeys, 96, 96, false);
        }

        /// <summary>
        /// Audio cards go into a fixed 4-column grid; the 16 keys fill 4 rows, so the grid measures
        /// 4*250+3*12 = 1036 px wide and 4*64+3*12 = 292 px tall.
        /// </summary>
        private void BuildAudioTab()
        {
            CreateSectionHeader("SOUND EFFECTS (44.1 kHz 16-Bit Mono -3dB)");
            string[] sfxKeys = { "spin_loop", "reel_stop", "small_win", "medium_win", "big_win", "coin_collect", "activator_whoosh", "scatter_land",
                                 "bonus_intro", "free_spin_start", "level_up", "wild_land", "button_click", "buy_confirm", "error_buzz", "cashout_chime" };

            GameObject audioGrid = new GameObject("AudioGrid", typeof(RectTransform), typeof(GridLayoutGroup), typeof(ContentSizeFitter));
            audioGrid.transform.SetParent(scrollContent, false);
            GridLayoutGroup grid = audioGrid.GetComponent<GridLayoutGroup>();
            grid.cellSize = new Vector2(250, 64);
            grid.spacing = new Vector2(12, 12);
            grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            grid.constraintCount = 4;
            ContentSizeFitter gridFitter = audioGrid.GetComponent<ContentSizeFitter>();
            // The fitter reports the grid's full row height to the parent vertical layout, so
            // later content is not drawn over it.
            gridFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            foreach (string key in sfxKeys)
            {
                CreateAudioCard(audioGrid.transform, key);
            }
        }

        private void CreateSectionHeader(string title)
        {
            // The LayoutElement's preferredHeight of 32 sets this header's row height, because the
            // parent vertical layout controls child heights.
            GameObject go = new GameObject("SectionHeader", typeof(RectTransform), typeof(TextMeshProUGUI), typeof(LayoutElement));
            go.transform.SetParent(scrollContent, false);
            LayoutElement le = go.GetComponent<LayoutElement>();
            le.preferredHeight = 32;
            TextMeshProUGUI tmp = go.GetComponent<TextMeshProUGUI>();
            if (font != null) tmp.font = font;
            tmp.text = title;
            tmp.fontSize = 20f;
            tmp.fontStyle = FontStyles.Bold;
            tmp.color = new Color(1f, 0.78f, 0.34f, 1f);
            tmp.alignment = TextAlignmentOptions.MidlineLeft;
        }

        /// <summary>
        /// Adds one flowing grid of asset cards to the scroll content; there is no column
        /// constraint, so the number of columns follows the available width.
        /// </summary>
        private void CreateAssetGrid(string slotId, string[] ids, int cellW, int cellH, bool isSymbol)
        {
            GameObject gridGo = new GameObject("AssetGrid", typeof(RectTransform), typeof(GridLayoutGroup), typeof(ContentSizeFitter));
            gridGo.transform.SetParent(scrollContent, false);
            GridLayoutGroup grid = gridGo.GetComponent<GridLayoutGroup>();
            // Each cell adds 24 px of width and 46 px of height around the preview to make room
            // for the label and badge strips; 128 gives a 152x174 cell and 96 gives 120x142.
            grid.cellSize = new Vector2(cellW + 24, cellH + 46);
            grid.spacing = new Vector2(12, 12);
            grid.startCorner = GridLayoutGroup.Corner.UpperLeft;
            grid.startAxis = GridLayoutGroup.Axis.Horizontal;
            grid.childAlignment = TextAnchor.UpperLeft;

            ContentSizeFitter fitter = gridGo.GetComponent<ContentSizeFitter>();
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            foreach (var key in ids)
            {
                CreateAssetCard(gridGo.transform, slotId, key, cellW, cellH, isSymbol);
            }
        }

        private void CreateAssetCard(Transform parent, string slotId, string id, int cellW, int cellH, bool isSymbol)
        {
            // isSymbol chooses between a per-slot symbol lookup and a slot-independent UI lookup;
            // the placeholder flag then drives the card tint, label color, overlay text and badge.
            Sprite s = isSymbol ? SlotAssets.GetSymbol(slotId, id) : SlotAssets.GetUi(id);
            bool isPlaceholder = SlotAssets.IsPlaceholder(s);

            GameObject card = new GameObject("Card_" + id, typeof(RectTransform), typeof(Image));
            card.transform.SetParent(parent, false);
            Image cardBg = card.GetComponent<Image>();
            cardBg.color = isPlaceholder ? new Color(0.18f, 0.10f, 0.18f, 1f) : new Color(0.12f, 0.16f, 0.14f, 1f);

            // Image preview
            GameObject imgGo = new GameObject("Sprite", typeof(RectTransform), typeof(Image));
            imgGo.transform.SetParent(card.transform, false);
            RectTransform imgRt = imgGo.GetComponent<RectTransform>();
            imgRt.anchorMin = new Vector2(0.5f, 1f);
            imgRt.anchorMax = new Vector2(0.5f, 1f);
            imgRt.pivot = new Vector2(0.5f, 1f);
            // The preview is held 8 px below the card top at the exact requested size; in a 174 px
            // cell it ends 38 px above the bottom, leaving room for the label and badge below.
            imgRt.anchoredPosition = new Vector2(0, -8);
            imgRt.sizeDelta = new Vector2(cellW, cellH);
            Image img = imgGo.GetComponent<Image>();
            img.sprite = s;
            // preserveAspect fits non-square sprites inside the cellW x cellH box without
            // stretching them.
            img.preserveAspect = true;

            if (isPlaceholder)
            {
                GameObject phLbl = new GameObject("PhLabel", typeof(RectTransform), typeof(TextMeshProUGUI));
                phLbl.transform.SetParent(imgGo.transform, false);
                RectTransform phRt = phLbl.GetComponent<RectTransform>();
                phRt.anchorMin = Vector2.zero;
                phRt.anchorMax = Vector2.one;
                phRt.sizeDelta = Vector2.zero;
                TextMeshProUGUI phTmp = phLbl.GetComponent<TextMeshProUGUI>();
                if (font != null) phTmp.font = font;
                // Splitting the id on underscores stacks words on the placeholder, so
                // "walkie_talkie" shows as "walkie" over "talkie".
                phTmp.text = id.Replace('_', '\n');
                phTmp.fontSize = 14f;
                phTmp.fontStyle = FontStyles.Bold;
                phTmp.color = Color.yellow;
                phTmp.alignment = TextAlignmentOptions.Center;
                phTmp.enableWordWrapping = true;
            }

            // Text key
            GameObject textGo = new GameObject("Label", typeof(RectTransform), typeof(TextMeshProUGUI));
            textGo.transform.SetParent(card.transform, false);
            RectTransform txtRt = textGo.GetComponent<RectTransform>();
            txtRt.anchorMin = new Vector2(0f, 0f);
            txtRt.anchorMax = new Vector2(1f, 0f);
            txtRt.pivot = new Vector2(0.5f, 0f);
            // The label occupies 18 to 36 px above the card bottom, and the badge below sits at 2
            // to 16 px, so the two bottom strips never overlap.
            txtRt.anchoredPosition = new Vector2(0, 18);
            txtRt.sizeDelta = new Vector2(0, 18);
            TextMeshProUGUI txtTmp = textGo.GetComponent<TextMeshProUGUI>();
            if (font != null) txtTmp.font = font;
            txtTmp.text = id;
            txtTmp.fontSize = 13f;
            txtTmp.color = isPlaceholder ? new Color(1f, 0.4f, 0.8f, 1f) : new Color(0.8f, 0.9f, 0.85f, 1f);
            txtTmp.alignment = TextAlignmentOptions.Center;

            // Placeholder / Loaded badge
            GameObject bdgGo = new GameObject("Badge", typeof(RectTransform), typeof(TextMeshProUGUI));
            bdgGo.transform.SetParent(card.transform, false);
            RectTransform bdgRt = bdgGo.GetComponent<RectTransform>();
            bdgRt.anchorMin = new Vector2(0f, 0f);
            bdgRt.anchorMax = new Vector2(1f, 0f);
            bdgRt.pivot = new Vector2(0.5f, 0f);
            bdgRt.anchoredPosition = new Vector2(0, 2);
            bdgRt.sizeDelta = new Vector2(0, 14);
            TextMeshProUGUI bdgTmp = bdgGo.GetComponent<TextMeshProUGUI>();
            if (font != null) bdgTmp.font = font;
            bdgTmp.text = isPlaceholder ? "[PLACEHOLDER]" : "[LOADED]";
            bdgTmp.fontSize = 11f;
            bdgTmp.color = isPlaceholder ? new Color(1f, 0.2f, 0.8f, 1f) : new Color(0.48f, 1f, 0.7f, 1f);
            bdgTmp.alignment = TextAlignmentOptions.Center;
        }

        /// <summary>
        /// Builds one horizontal row of larger scene previews whose sizes come from the key name
        /// rather than a parameter.
        /// </summary>
        private void CreateSceneRow(string slotId, string[] sceneIds)
        {
            GameObject row = new GameObject("SceneRow", typeof(RectTransform), typeof(HorizontalLayoutGroup), typeof(ContentSizeFitter));
            row.transform.SetParent(scrollContent, false);
            HorizontalLayoutGroup hlg = row.GetComponent<HorizontalLayoutGroup>();
            hlg.spacing = 16f;
            // Force-expand is off, so each card keeps the preferred size set by its LayoutElement
            // instead of being stretched to fill the row.
            hlg.childForceExpandWidth = false;
            hlg.childForceExpandHeight = false;
            ContentSizeFitter fitter = row.GetComponent<ContentSizeFitter>();
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            foreach (var key in sceneIds)
            {
                Sprite s = SlotAssets.GetScene(slotId, key);
                bool isPh = SlotAssets.IsPlaceholder(s);

                // "logo" gives 256x96, "reel_frame" 256x170, and any other key 280x157; each card
                // then adds 20 px of width and 42 px of height, so a logo card is 276x138.
                int wSize = key == "logo" ? 256 : (key == "reel_frame" ? 256 : 280);
                int hSize = key == "logo" ? 96 : (key == "reel_frame" ? 170 : 157);

                GameObject card = new GameObject("Scene_" + key, typeof(RectTransform), typeof(Image), typeof(LayoutElement));
                card.transform.SetParent(row.transform, false);
                LayoutElement le = card.GetComponent<LayoutElement>();
                le.preferredWidth = wSize + 20;
                le.preferredHeight = hSize + 42;
                Image cardBg = card.GetComponent<Image>();
                cardBg.color = new Color(0.12f, 0.11f, 0.16f, 1f);

                GameObject imgGo = new GameObject("Preview", typeof(RectTransform), typeof(Image));
                imgGo.transform.SetParent(card.transform, false);
                RectTransform imgRt = imgGo.GetComponent<RectTransform>();
                imgRt.anchorMin = new Vector2(0.5f, 1f);
                imgRt.anchorMax = new Vector2(0.5f, 1f);
                imgRt.pivot = new Vector2(0.5f, 1f);
                // The preview sits 6 px below the card top at its key-based size, and
                // preserveAspect letterboxes sprites whose proportions differ.
                imgRt.anchoredPosition = new Vector2(0, -6);
                imgRt.sizeDelta = new Vector2(wSize, hSize);
                Image img = imgGo.GetComponent<Image>();
                img.sprite = s;
                img.preserveAspect = true;

                GameObject lblGo = new GameObject("Label", typeof(RectTransform), typeof(TextMeshProUGUI));
                lblGo.transform.SetParent(card.transform, false);
                RectTransform lblRt = lblGo.GetComponent<RectTransform>();
                lblRt.anchorMin = new Vector2(0f, 0f);
                lblRt.anchorMax = new Vector2(1f, 0f);
                lblRt.pivot = new Vector2(0.5f, 0f);
                lblRt.anchoredPosition = new Vector2(0, 4);
                lblRt.sizeDelta = new Vector2(0, 26);
                TextMeshProUGUI lblTmp = lblGo.GetComponent<TextMeshProUGUI>();
                if (font != null) lblTmp.font = font;
                // Here the status is inlined into the label with TextMeshPro rich-text color tags,
                // rather than given a separate badge object as the asset cards have.
                string stp = isPh ? "<color=#FF33CC>[PLACEHOLDER]</color>" : "<color=#7CFFB2>[LOADED]</color>";
                lblTmp.text = key + "\n" + stp;
                lblTmp.fontSize = 12f;
                lblTmp.alignment = TextAlignmentOptions.Center;
            }
        }

        /// <summary>
        /// Builds one clickable sound tile; the label shows whether the clip is a generated tone or
        /// a loaded file, and a click plays the clip and flashes the tile.
        /// </summary>
        private void CreateAudioCard(Transform parent, string soundId)
        {
            GameObject card = new GameObject("AudioCard_" + soundId, typeof(RectTransform), typeof(Image), typeof(Button));
            card.transform.SetParent(parent, false);
            Image img = card.GetComponent<Image>();
            img.color = new Color(0.18f, 0.15f, 0.24f, 1f);
            // The base color is captured after it is set, so FlashButton restores exactly this
            // tint.
            Color cardColor = img.color;
            Button btn = card.GetComponent<Button>();

            GameObject txtGo = new GameObject("Label", typeof(RectTransform), typeof(TextMeshProUGUI));
            txtGo.transform.SetParent(card.transform, false);
            RectTransform txtRt = txtGo.GetComponent<RectTransform>();
            txtRt.anchorMin = Vector2.zero;
            txtRt.anchorMax = Vector2.one;
            txtRt.sizeDelta = Vector2.zero;
            TextMeshProUGUI tmp = txtGo.GetComponent<TextMeshProUGUI>();
            if (font != null) tmp.font = font;

            AudioClip clip = SlotAssets.GetSound(soundId);
            // Tones are recognized only by the "Placeholder_" clip-name prefix; a null clip fails
            // the null check, so isPh is false for it.
            bool isPh = clip != null && clip.name.StartsWith("Placeholder_");
            string stp = isPh ? "<color=#FF33CC>[TONE]</color>" : "<color=#7CFFB2>[WAV]</color>";
            tmp.text = "▶ " + soundId + "\n" + stp;
            tmp.fontSize = 14f;
            tmp.alignment = TextAlignmentOptions.Center;

            // The lambda captures this card's clip, image and base color, so each tile plays and
            // flashes only itself.
            btn.onClick.AddListener(() =>
            {
                if (clip != null && audioSource != null)
                {
                    // PlayOneShot lets rapid clicks on several cards overlap on the single shared
                    // AudioSource instead of cutting each other off.
                    audioSource.PlayOneShot(clip);
                    // The coroutine runs on this panel, so it stops if the panel is destroyed
                    // before the flash ends.
                    StartCoroutine(FlashButton(img, cardColor));
                }
            });
        }

        /// <summary>
        /// WaitForSecondsRealtime keeps the 0.15 s flash running even when Time.timeScale is 0;
        /// overlapping flashes each restore the same captured color, so the tile always ends on its
        /// base tint.
        /// </summary>
        private System.Collections.IEnumerator FlashButton(Image img, Color orig)
        {
            img.color = new Color(0.48f, 1f, 0.7f, 1f);
            yield return new WaitForSecondsRealtime(0.15f);
            img.color = orig;
        }
    }
}
