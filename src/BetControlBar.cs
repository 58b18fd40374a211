/*
 * Builds and drives a bet picker: a titled panel showing the wager in a pill, ±5 steppers, six
 * fixed amount presets and MIN, 1/2, 2X and MAX shortcuts. Create fixes the bounds and starting
 * bet, then Build lays out every child under one root and wires each button to AdjustBet, SetBet
 * or SetMaxBet. Every button change funnels through SetBet, which clamps to MinBet..MaxBet, caps
 * the value at the local player's held scrap value, refreshes the text and raises OnBetChanged.
 * SetInteractable gates both the buttons and those methods through one shared flag, while
 * RefreshLimits adjusts the bet from a balance passed in by the caller, without that gate or the
 * event.
 */
using System;
using GameNetcodeStuff;
using LethalCasinoExtended;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LethalCasinoExtended;

/// <summary>
/// A reusable UI control component for bet amount selection.
/// Includes increment/decrement buttons and quick select presets.
/// </summary>
public class BetControlBar
{
    /// <summary>
    /// These defaults are replaced by Create with the adjusted arguments, and only this class's own
    /// methods write them afterwards.
    /// </summary>
    public int CurrentBet { get; private set; } = 5;
    public int MinBet { get; private set; } = 5;
    public int MaxBet { get; private set; } = 100;

    private GameObject rootGO;
    private RectTransform rootRect;
    private TextMeshProUGUI betValueText;
    private UITheme theme;

    public RectTransform Root => rootRect;
    /// <summary>
    /// Raised by every SetBet call that passes the interactable gate, even when the value did not
    /// change; RefreshLimits does not raise it.
    /// </summary>
    public event Action<int> OnBetChanged;

    private Button[] presetButtons;
    private Button[] stepperButtons;
    /// <summary>
    /// Checked at the start of AdjustBet, SetBet and SetMaxBet, so turning it off also blocks calls
    /// made from code, not only clicks.
    /// </summary>
    private bool isInteractable = true;

    public static BetControlBar Create(Transform parent, UITheme uiTheme, int initialBet = 5, int minBet = 5, int maxBet = 100)
    {
        // MinBet is raised to at least 1 and MaxBet to at least the given minBet, while the
        // starting bet is clamped to the raw arguments; for example initialBet 200 with bounds
        // 5..100 starts at 100. The held-scrap cap is not applied here, only on later SetBet
        // calls.
        BetControlBar controlBar = new BetControlBar
        {
            theme = uiTheme,
            MinBet = Mathf.Max(1, minBet),
            MaxBet = Mathf.Max(minBet, maxBet),
            CurrentBet = Mathf.Clamp(initialBet, minBet, maxBet)
        };

        // Build creates betValueText and both button arrays, so the bar has no visible controls
        // until it returns.
        controlBar.Build(parent);
        return controlBar;
    }

    /// <summary>
    /// Builds the UI structure for the bet control bar.
    /// </summary>
    private void Build(Transform parent)
    {
        // Root container
        rootGO = new GameObject("BetControlBar", typeof(RectTransform));
        rootGO.transform.SetParent(parent, false);
        rootRect = rootGO.GetComponent<RectTransform>();
        // Fixed 440x160 panel; the child offsets below reach down to -150 for the bottom row, so
        // they fit inside this height.
        rootRect.sizeDelta = new Vector2(440, 160);

        // Background panel
        Image bg = rootGO.AddComponent<Image>();
        bg.sprite = ArcadeUISprites.GetCardBgSprite();
        bg.type = Image.Type.Sliced;
        bg.color = theme.TileBg;

        Outline outline = rootGO.AddComponent<Outline>();
        outline.effectColor = theme.AccentDim;
        outline.effectDistance = new Vector2(1.5f, 1.5f);

        // Label
        CreateText(rootGO.transform, "BetLabel", "BET AMOUNT", 16, FontStyles.Bold, theme.HeaderTitleText,
            new Vector2(0, 1), new Vector2(1, 1), new Vector2(0.5f, 1), new Vector2(0, -14), new Vector2(0, 22));

        // Clean amount display background
        GameObject amountPillGO = new GameObject("BetPill", typeof(RectTransform));
        amountPillGO.transform.SetParent(rootGO.transform, false);
        RectTransform amountPillRect = amountPillGO.GetComponent<RectTransform>();
        amountPillRect.anchorMin = new Vector2(0.5f, 1);
        amountPillRect.anchorMax = new Vector2(0.5f, 1);
        amountPillRect.pivot = new Vector2(0.5f, 1);
        amountPillRect.anchoredPosition = new Vector2(0, -38);
        // The pill spans x -105..105 and y -38..-74 from the top centre, so the - and + buttons at
        // x ±140 sit just outside it on the same row.
        amountPillRect.sizeDelta = new Vector2(210, 36);

        Image pillBg = amountPillGO.AddComponent<Image>();
        pillBg.sprite = ArcadeUISprites.GetWhiteSprite();
        pillBg.color = theme.BalancePillBg;

        Outline pillOutline = amountPillGO.AddComponent<Outline>();
        pillOutline.effectColor = new Color(0.88f, 0.72f, 0.22f, 0.5f);
        pillOutline.effectDistance = new Vector2(1.2f, 1.2f);

        // Small chip icon inside the pill
        GameObject chipIconGO = new GameObject("ChipIcon", typeof(RectTransform));
        chipIconGO.transform.SetParent(amountPillGO.transform, false);
        RectTransform chipRect = chipIconGO.GetComponent<RectTransform>();
        chipRect.anchorMin = new Vector2(0, 0.5f);
        chipRect.anchorMax = new Vector2(0, 0.5f);
        chipRect.pivot = new Vector2(0, 0.5f);
        // The chip covers 10..32 px from the pill's left edge, which is why the value text is
        // shifted 14 px right.
        chipRect.anchoredPosition = new Vector2(10, 0);
        chipRect.sizeDelta = new Vector2(22, 22);

        Image chipImg = chipIconGO.AddComponent<Image>();
        chipImg.sprite = ArcadeUISprites.GetChipSprite();

        // Current Bet Value Text
        betValueText = CreateText(amountPillGO.transform, "BetValueText", $"${CurrentBet}", 24, FontStyles.Bold, theme.BalanceText,
            Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), new Vector2(14, 0), Vector2.zero);

        // Stepper and Preset buttons
        stepperButtons = new Button[6];
        // Indices 0 and 1 are the ±5 steppers; indices 2 to 5 are filled after the preset row, so
        // the array is complete only when Build returns.
        stepperButtons[0] = CreateButton(rootGO.transform, "DecBtn", "-", new Vector2(-140, -38), new Vector2(40, 34), () => AdjustBet(-5), 18);
        stepperButtons[1] = CreateButton(rootGO.transform, "IncBtn", "+", new Vector2(140, -38), new Vector2(40, 34), () => AdjustBet(5), 18);

        // Amounts above MaxBet or the held scrap value still get buttons, but SetBet clamps them
        // when pressed.
        int[] presets = { 5, 10, 20, 40, 80, 100 };
        presetButtons = new Button[presets.Length];
        // Centres run -175, -105, -35, 35, 105, 175, symmetric about the panel middle; with width
        // 62 each neighbouring pair leaves an 8 px gap.
        float startX = -175f;
        float spacing = 70f;
        for (int i = 0; i < presets.Length; i++)
        {
            // Copied each iteration because all lambdas would otherwise share the single loop
            // variable i; capturing val gives each preset its own amount.
            int val = presets[i];
            presetButtons[i] = CreateButton(rootGO.transform, $"Preset_{val}", $"${val}", new Vector2(startX + i * spacing, -88), new Vector2(62, 28), () => SetBet(val), 15);
        }

        stepperButtons[2] = CreateButton(rootGO.transform, "MinBtn", "MIN", new Vector2(-140, -124), new Vector2(80, 26), () => SetBet(MinBet), 14);
        // Integer division rounds the half down to a multiple of 5: 25 gives 2*5 = 10, 40 gives
        // 20, and anything under 10 gives 0, which is lifted to MinBet.
        stepperButtons[3] = CreateButton(rootGO.transform, "HalfBtn", "1/2", new Vector2(-50, -124), new Vector2(74, 26), () => SetBet(Mathf.Max(MinBet, (CurrentBet / 10) * 5)), 14);
        // Doubling may overshoot and is clamped by SetBet, e.g. 80 becomes 160 and then MaxBet
        // 100.
        stepperButtons[4] = CreateButton(rootGO.transform, "DoubleBtn", "2X", new Vector2(50, -124), new Vector2(74, 26), () => SetBet(CurrentBet * 2), 14);
        // Routed through SetMaxBet so the target is MaxBet reduced to the held scrap value.
        stepperButtons[5] = CreateButton(rootGO.transform, "MaxBtn", "MAX", new Vector2(140, -124), new Vector2(80, 26), () => SetMaxBet(), 14);
    }

    /// <summary>
    /// Toggles the interactivity state of all stepper and preset buttons.
    /// </summary>
    public void SetInteractable(bool interactable)
    {
        isInteractable = interactable;
        // The null checks let this run before Build has created the arrays.
        if (stepperButtons != null)
        {
            foreach (Button btn in stepperButtons)
            {
                if (btn != null) btn.interactable = interactable;
            }
        }
        if (presetButtons != null)
        {
            foreach (Button btn in presetButtons)
            {
                if (btn != null) btn.interactable = interactable;
            }
        }
    }

    /// <summary>
    /// Adjusts the bet by a delta and clamps it within bounds.
    /// </summary>
    public void AdjustBet(int delta)
    {
        if (!isInteractable) return;
        SetBet(CurrentBet + delta);
    }

    /// <summary>
    /// Directly sets the bet to a specific value and clamps it within bounds.
    /// </summary>
    public void SetBet(int newBet)
    {
        if (!isInteractable) return;

        // Bounds are applied first and the held-item cap after, so a held value below MinBet wins:
        // with MinBet 5 and scrap 3, SetBet(10) gives 3.
        int clamped = Mathf.Clamp(newBet, MinBet, MaxBet);

        // Restrict wager strictly to held item's scrap value
        PlayerControllerB localPlayer = GameNetworkManager.Instance?.localPlayerController;
        int heldVal = 0;
        // Needs a local player and an in-range current slot; an empty slot or a zero scrap value
        // leaves heldVal at 0, which means no cap.
        if (localPlayer?.ItemSlots != null && localPlayer.currentItemSlot >= 0 && localPlayer.currentItemSlot < localPlayer.ItemSlots.Length)
        {
            heldVal = localPlayer.ItemSlots[localPlayer.currentItemSlot]?.scrapValue ?? 0;
            if (heldVal > 0 && clamped > heldVal)
            {
                clamped = heldVal;
            }
        }

        // The sound plays only on a real change, but the display refresh and OnBetChanged below
        // run every time, so pressing MAX at the maximum still notifies listeners.
        if (CurrentBet != clamped)
        {
            CurrentBet = clamped;
            TerminalUIManager.PlaySound(false);
        }

        UpdateDisplay();
        OnBetChanged?.Invoke(CurrentBet);
    }

    /// <summary>
    /// Sets the bet to the maximum allowed limit, restricted to held scrap value.
    /// </summary>
    public void SetMaxBet()
    {
        if (!isInteractable) return;

        // Example: MaxBet 100 with held scrap 64 gives 64, and no held item or a zero value keeps
        // 100. SetBet then applies the same cap again, so the result is unchanged.
        int maxLimit = MaxBet;
        PlayerControllerB localPlayer = GameNetworkManager.Instance?.localPlayerController;
        if (localPlayer?.ItemSlots != null && localPlayer.currentItemSlot >= 0 && localPlayer.currentItemSlot < localPlayer.ItemSlots.Length)
        {
            int heldVal = localPlayer.ItemSlots[localPlayer.currentItemSlot]?.scrapValue ?? 0;
            if (heldVal > 0)
            {
                maxLimit = Mathf.Min(MaxBet, heldVal);
            }
        }

        SetBet(maxLimit);
    }

    /// <summary>
    /// Restricts the current bet according to the user's held balance.
    /// </summary>
    public void RefreshLimits(int heldBalance)
    {
        // Unlike SetBet this skips the interactable check, plays no sound and raises no
        // OnBetChanged. With no balance the bet resets to MinBet; otherwise it is lowered only
        // when above the balance and never below MinBet, e.g. bet 50 with balance 30 gives 30, and
        // with balance 3 gives 5.
        if (heldBalance <= 0)
        {
            CurrentBet = MinBet;
        }
        else if (CurrentBet > heldBalance)
        {
            CurrentBet = Mathf.Max(MinBet, heldBalance);
        }
        UpdateDisplay();
    }

    private void UpdateDisplay()
    {
        // betValueText exists only after Build, so an instance not made through Create is left
        // untouched.
        if (betValueText != null)
        {
            betValueText.text = $"${CurrentBet}";
        }
    }

    private Button CreateButton(Transform parent, string name, string label, Vector2 pos, Vector2 size, Action onClick, float fontSize = 18)
    {
        GameObject btnGO = new GameObject(name, typeof(RectTransform));
        btnGO.transform.SetParent(parent, false);
        RectTransform rect = btnGO.GetComponent<RectTransform>();
        // Positions are offsets from the panel's top centre, with the pivot on the button's top
        // edge, matching the coordinates used in Build.
        rect.anchorMin = new Vector2(0.5f, 1);
        rect.anchorMax = new Vector2(0.5f, 1);
        rect.pivot = new Vector2(0.5f, 1);
        rect.anchoredPosition = pos;
        rect.sizeDelta = size;

        Image img = btnGO.AddComponent<Image>();
        img.sprite = ArcadeUISprites.GetWhiteSprite();
        img.color = theme.TileBgSelected;

        Outline outline = btnGO.AddComponent<Outline>();
        outline.effectColor = theme.AccentDim;
        outline.effectDistance = new Vector2(1.2f, 1.2f);

        Button button = btnGO.AddComponent<Button>();
        button.targetGraphic = img;
        ColorBlock colors = button.colors;
        // The tints multiply the TileBgSelected base colour: white keeps it, the above-1 highlight
        // brightens it on hover, pressed darkens it, and disabled dims and half-fades it.
        colors.normalColor = Color.white;
        colors.highlightedColor = new Color(1.3f, 1.3f, 1.3f, 1f);
        colors.pressedColor = new Color(0.7f, 0.7f, 0.7f, 1f);
        colors.disabledColor = new Color(0.35f, 0.35f, 0.35f, 0.5f);
        button.colors = colors;

        // Wrapping the call means a null onClick is tolerated; the listener passes no arguments.
        button.onClick.AddListener(() => onClick?.Invoke());

        CreateText(btnGO.transform, "Label", label, fontSize, FontStyles.Bold, theme.TextPrimary, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);

        return button;
    }

    private static TextMeshProUGUI CreateText(Transform parent, string name, string text, float fontSize, FontStyles style, Color color, Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot, Vector2 pos, Vector2 size, TextAlignmentOptions align = TextAlignmentOptions.Center)
    {
        GameObject textGO = new GameObject(name, typeof(RectTransform));
        textGO.transform.SetParent(parent, false);
        RectTransform rect = textGO.GetComponent<RectTransform>();
        rect.anchorMin = anchorMin;
        rect.anchorMax = anchorMax;
        rect.pivot = pivot;
        rect.anchoredPosition = pos;
        rect.sizeDelta = size;

        TextMeshProUGUI tmp = textGO.AddComponent<TextMeshProUGUI>();
        // When the game font is unavailable, the text component keeps its default font.
        TMP_FontAsset gameFont = TerminalUIManager.GetGameTMPFont();
        if (gameFont != null)
        {
            tmp.font = gameFont;
        }
        tmp.text = text;
        tmp.fontSize = fontSize;
        tmp.fontStyle = style;
        tmp.color = color;
        tmp.alignment = align;

        return tmp;
    }
}
