/*
 * Derives a full set of UI colors from one accent color. Backgrounds keep only the accent's hue
 * and use fixed saturation and brightness, and text, badge, balance and exit colors are mostly
 * fixed values; the header text and the exit border reuse the accent. Create assembles the struct
 * and then passes it to ValidateContrast. ValidateContrast measures contrast ratios with the
 * relative-luminance formula below and darkens backgrounds or swaps text colors for any checked
 * pair under 4.5:1.
 */
using UnityEngine;

namespace LethalCasinoExtended
{
    // -----------------------------------------------------------------------
    // UITheme
    // A dark color palette derived from the game's current accent color,
    // with gold badges, an amber balance and red-tinted exit buttons.
    //
    // Usage:
    //   UITheme theme = UITheme.Create(accentColor);
    // -----------------------------------------------------------------------
    public struct UITheme
    {
        public static readonly Color GoldColor = new Color(1f, 0.784f, 0.341f, 1f); // #FFC857
        public static readonly Color MintColor = new Color(0.486f, 1f, 0.698f, 1f); // #7CFFB2
        /// <summary>
        /// Gold and Mint are read-only properties over the static colors, so they are identical for
        /// every theme and are never set by Create.
        /// </summary>
        public Color Gold => GoldColor;
        public Color Mint => MintColor;
        public Color Accent;
        public Color AccentDim;
        public Color PanelBg;
        public Color TileBg;
        public Color TileBgSelected;
        public Color TextPrimary;
        public Color TextSecondary;
        public Color TextMuted;
        public Color HeaderTitleText;
        public Color FooterHintText;
        public Color BadgeText;
        public Color BadgeBg;
        public Color BadgeBorder;
        public Color BalanceText;
        public Color BalancePillBg;
        public Color ExitBg;
        public Color ExitBorder;
        public Color ExitText;

        // -------------------------------------------------------------------
        // Create
        // Takes the in-game accent color and builds a dark palette over it;
        // the accent's hue is retained as a tint so different accents still
        // feel like different flavors.
        // -------------------------------------------------------------------
        public static UITheme Create(Color accent)
        {
            // Only h shapes the backgrounds, while s and v are used just for AccentDim. The
            // accent's alpha is not carried through the HSV conversion.
            Color.RGBToHSV(accent, out float h, out float s, out float v);

            // Deep near-black panel with a barely-there accent tint.
            var panelBg = Color.HSVToRGB(h, 0.18f, 0.10f);
            // HSVToRGB returns an opaque color, so each background's alpha has to be set after the
            // conversion.
            panelBg.a = 0.98f;

            // Subtle accent tint for tiles, nearly opaque so text stays
            // readable against any background.
            var tileBg = Color.HSVToRGB(h, 0.24f, 0.16f);
            tileBg.a = 0.98f;

            // Selected tile is a slightly brighter accent wash.
            var tileBgSelected = Color.HSVToRGB(h, 0.24f, 0.22f);
            tileBgSelected.a = 0.98f;

            // Dimmer variant of the accent.
            var accentDim = Color.HSVToRGB(h, s * 0.85f, v * 0.60f);
            // For example, a fully saturated, full-brightness accent gives saturation 0.85, value
            // 0.60 and alpha 0.80.
            accentDim.a = 0.80f;

            // Readable Text Colors
            Color textPri = new Color(1f, 0.957f, 0.878f, 1f); // #FFF4E0
            Color textSec = new Color(0.847f, 0.812f, 0.753f, 1f); // #D8CFC0
            // The header uses the raw accent, and ValidateContrast does not test or adjust
            // HeaderTitleText.
            Color accentText = accent;
            Color textMuted = new Color(0.604f, 0.565f, 0.627f, 1f); // #9A90A0

            // Gold Badges
            Color badgeText = new Color(1f, 0.784f, 0.341f, 1f);
            Color badgeBg = new Color(0.169f, 0.122f, 0.055f, 0.95f);
            Color badgeBorder = new Color(1f, 0.784f, 0.341f, 0.9f);

            // Balance Amber Text
            Color balanceAmber = new Color(1f, 0.86f, 0.40f, 1f);
            Color balanceBg = new Color(0.094f, 0.078f, 0.071f, 0.92f);

            // Red accent exit buttons
            Color btnBg = new Color(0.18f, 0.12f, 0.14f, 0.95f);
            // The border is halfway between the accent and a fixed pink-red. For example, a white
            // accent (1,1,1) gives (1, 0.65, 0.70).
            Color btnBorder = Color.Lerp(accent, new Color(1f, 0.30f, 0.40f, 1f), 0.5f);
            Color btnText = new Color(1f, 0.88f, 0.90f, 1f);

            var theme = new UITheme
            {
                Accent = accent,
                AccentDim = accentDim,
                PanelBg = panelBg,
                TileBg = tileBg,
                TileBgSelected = tileBgSelected,
                TextPrimary = textPri,
                TextSecondary = textSec,
                TextMuted = textMuted,
                HeaderTitleText = accentText,
                FooterHintText = textMuted,
                BadgeText = badgeText,
                BadgeBg = badgeBg,
                BadgeBorder = badgeBorder,
                BalanceText = balanceAmber,
                BalancePillBg = balanceBg,
                ExitBg = btnBg,
                ExitBorder = btnBorder,
                ExitText = btnText
            };

            // ValidateContrast edits this local struct through ref, so the returned colors may
            // differ from the values assigned above.
            ValidateContrast(ref theme);
            return theme;
        }

        // -------------------------------------------------------------------
        // Calculate relative luminance and contrast ratio
        // -------------------------------------------------------------------
        public static float CalculateLuminance(Color c)
        {
            // Each channel is linearized: values at or below 0.03928 are scaled linearly, and
            // higher values go through the 2.4 power curve. The weights sum to 1, so white gives
            // 1, black gives 0, and alpha is ignored.
            float r = c.r <= 0.03928f ? c.r / 12.92f : Mathf.Pow((c.r + 0.055f) / 1.055f, 2.4f);
            float g = c.g <= 0.03928f ? c.g / 12.92f : Mathf.Pow((c.g + 0.055f) / 1.055f, 2.4f);
            float b = c.b <= 0.03928f ? c.b / 12.92f : Mathf.Pow((c.b + 0.055f) / 1.055f, 2.4f);
            return 0.2126f * r + 0.7152f * g + 0.0722f * b;
        }

        public static float GetContrastRatio(Color foreground, Color background)
        {
            float l1 = CalculateLuminance(foreground);
            float l2 = CalculateLuminance(background);
            float lighter = Mathf.Max(l1, l2);
            float darker = Mathf.Min(l1, l2);
            // The +0.05 offsets keep the ratio finite and at least 1, and argument order does not
            // matter. White against black gives 1.05 / 0.05 = 21; a 0.16 grey background measures
            // about 13.4 against TextPrimary.
            return (lighter + 0.05f) / (darker + 0.05f);
        }

        // -------------------------------------------------------------------
        // Validate contrast and clamp backgrounds to safe dark ranges
        // -------------------------------------------------------------------
        public static void ValidateContrast(ref UITheme theme)
        {
            // 1. Check TextPrimary against TileBg (target > 4.5:1)
            float ratio1 = GetContrastRatio(theme.TextPrimary, theme.TileBg);
            if (ratio1 < 4.5f)
            {
                Plugin.Logger?.LogWarning($"[UITheme] TextPrimary / TileBg contrast low: {ratio1:F2}. Darkening background.");
                // Lerping 35% toward black scales each channel by 0.65 and raises alpha from 0.98
                // toward 1. This is a single step and the ratio is not rechecked.
                theme.TileBg = Color.Lerp(theme.TileBg, Color.black, 0.35f);
            }

            // 2. Check TextPrimary against TileBgSelected
            float ratio2 = GetContrastRatio(theme.TextPrimary, theme.TileBgSelected);
            if (ratio2 < 4.5f)
            {
                Plugin.Logger?.LogWarning($"[UITheme] TextPrimary / TileBgSelected contrast low: {ratio2:F2}. Darkening background.");
                // This darkens less than the TileBg step. Both background fixes run before the
                // TextSecondary checks, so those checks see the darkened tiles.
                theme.TileBgSelected = Color.Lerp(theme.TileBgSelected, Color.black, 0.25f);
            }

            // 3. Check TextSecondary against TileBg
            float ratio3 = GetContrastRatio(theme.TextSecondary, theme.TileBg);
            if (ratio3 < 4.5f)
            {
                Plugin.Logger?.LogWarning($"[UITheme] TextSecondary / TileBg contrast low: {ratio3:F2}. Falling back to TextPrimary.");
                // After this fallback, check 4 tests the replaced color against TileBgSelected.
                theme.TextSecondary = theme.TextPrimary;
            }

            // 4. Check TextSecondary against TileBgSelected
            float ratio4 = GetContrastRatio(theme.TextSecondary, theme.TileBgSelected);
            if (ratio4 < 4.5f)
            {
                Plugin.Logger?.LogWarning($"[UITheme] TextSecondary / TileBgSelected contrast low: {ratio4:F2}. Falling back to TextPrimary.");
                // If TextPrimary itself is below 4.5 here, nothing further is changed.
                theme.TextSecondary = theme.TextPrimary;
            }

            // 5. Check Badges
            float ratioBadge = GetContrastRatio(theme.BadgeText, theme.BadgeBg);
            if (ratioBadge < 4.5f)
            {
                Plugin.Logger?.LogWarning($"[UITheme] BadgeText / BadgeBg contrast low: {ratioBadge:F2}. Adjusting badge.");
                // Opaque black replaces the 0.95-alpha badge background, and the badge text is
                // left as is.
                theme.BadgeBg = Color.black;
            }

            // 6. Check Balance Pill
            float ratioBal = GetContrastRatio(theme.BalanceText, theme.BalancePillBg);
            if (ratioBal < 4.5f)
            {
                Plugin.Logger?.LogWarning($"[UITheme] BalanceText / BalancePillBg contrast low: {ratioBal:F2}. Adjusting balance.");
                // Only the text changes to white, while the pill background stays as built.
                theme.BalanceText = Color.white;
            }
        }
    }
}
