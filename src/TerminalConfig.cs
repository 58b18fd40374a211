/*
 * Holds the BepInEx config entries for the arcade terminals (count, placement overrides, bet
 * limits, a debug dump flag and neon colors) and turns the two string entries into per-index
 * values. Neon colors are parsed again on every GetNeonColor call. Position overrides are parsed
 * once, lazily, by EnsureParsed, which GetPosition and GetRotation both call first. Each getter
 * falls back to built-in default tables when an index has no usable override.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BepInEx.Configuration;
using UnityEngine;

namespace LethalCasinoExtended
{
    public class TerminalConfig
    {
        /// <summary>
        /// Read by TerminalManager.SpawnTerminals as the number of terminals to spawn; that method
        /// uses 4 when no TerminalConfig exists.
        /// </summary>
        public ConfigEntry<int> TerminalCount;
        /// <summary>
        /// A non-empty value makes SpawnTerminals take every terminal's placement from GetPosition
        /// and GetRotation instead of the Casino building anchors, even for indices the string
        /// doesn't cover.
        /// </summary>
        public ConfigEntry<string> TerminalPositions;
        public ConfigEntry<int> MinBet;
        public ConfigEntry<int> MaxBet;
        public ConfigEntry<bool> DumpSlotAssets;
        public ConfigEntry<string> TerminalNeonColors;

        /// <summary>
        /// EnsureParsed adds to this list and to parsedYaws together, so both lists have the same
        /// length and index i of each comes from the same entry.
        /// </summary>
        private List<Vector3> parsedPositions;
        private List<float> parsedYaws;
        /// <summary>
        /// Set at the start of the first EnsureParsed call, so the override string is read only
        /// once per instance and later changes to TerminalPositions.Value are not picked up.
        /// </summary>
        private bool parsed;

        /// <summary>
        /// World-space placements that GetPosition uses for indices 0–3 when they have no parsed
        /// override; defaultYaws holds the matching rotation for each.
        /// </summary>
        private static readonly Vector3[] defaultPositions =
        {
            new Vector3(-5.964f, -1.600f, 13.171f),
            new Vector3(-5.964f, -1.600f, 6.901f),
            new Vector3(-15.577f, -1.600f, 18.128f),
            new Vector3(-17.790f, -1.600f, 18.117f),
        };

        private static readonly float[] defaultYaws =
        {
            270f, 270f, 180f, 180f,
        };

        // Neon accent colors per terminal index: Pink(0), Cyan(1), Green(2), Orange(3);
        // indices beyond the fourth terminal wrap around the palette.
        private static readonly Color[] defaultNeonPalette =
        {
            new Color(1.00f, 0.15f, 0.58f), // hot pink (slot 1 / heart)
            new Color(0.00f, 0.92f, 1.00f), // cyan (slot 2 / spade)
            new Color(0.05f, 0.98f, 0.45f), // green (slot 3 / club)
            new Color(1.00f, 0.55f, 0.00f), // orange (slot 4 / diamond)
        };

        /// <summary>
        /// Bind returns the value already stored in the config file when one exists, otherwise the
        /// default given here.
        /// </summary>
        public TerminalConfig(ConfigFile config)
        {
            TerminalCount = config.Bind(
                "Terminals",
                "TerminalCount",
                4,
                "Number of arcade terminals spawned at the Company building (Gordion)."
            );

            TerminalPositions = config.Bind(
                "Terminals",
                "TerminalPositions",
                "",
                "Optional per-terminal position overrides, format: " +
                "x,y,z,yaw;x,y,z,yaw;... Defaults are used for any missing entries."
            );

            MinBet = config.Bind(
                "Economy",
                "MinBet",
                5,
                "Minimum scrap value a player can bet per round."
            );

            MaxBet = config.Bind(
                "Economy",
                "MaxBet",
                500,
                "Maximum scrap value a player can bet per round."
            );

            DumpSlotAssets = config.Bind(
                "Debug",
                "DumpSlotAssets",
                false,
                "When true, logs every slot asset manifest entry as loaded or placeholder on startup."
            );

            TerminalNeonColors = config.Bind(
                "Visuals",
                "TerminalNeonColors",
                "",
                "Optional semicolon-separated hex colors for each terminal's neon marquee, side stripes & glow light " +
                "(e.g. #FF1493;#00F0FF;#00FF88;#FF8C00: 0=Pink/Heart, 1=Cyan/Spade, 2=Green/Club, 3=Orange/Diamond). " +
                "Leave blank for default neon palette."
            );
        }

        /// <summary>
        /// Example: with "#FF1493;;#00FF88", index 0 parses to pink. Index 1 hits the empty entry,
        /// fails TryParseHtmlString and falls back to palette cyan. Index 3 is past the three
        /// entries, so it gets palette orange. With no config, index 5 gives 5 % 4 = 1, which is
        /// cyan.
        /// </summary>
        public Color GetNeonColor(int index)
        {
            if (TerminalNeonColors != null && !string.IsNullOrEmpty(TerminalNeonColors.Value))
            {
                string[] entries = TerminalNeonColors.Value.Split(';');
                if (index < entries.Length && ColorUtility.TryParseHtmlString(entries[index].Trim(), out Color color))
                {
                    return color;
                }
            }

            // Abs is taken before the modulo, which keeps the palette index within 0–3.
            return defaultNeonPalette[Mathf.Abs(index) % defaultNeonPalette.Length];
        }

        private void EnsureParsed()
        {
            if (parsed)
            {
                return;
            }

            // The flag is set before any parsing work, so an empty or fully malformed string
            // leaves both lists empty and later calls fall back to the defaults without parsing
            // again.
            parsed = true;
            parsedPositions = new List<Vector3>();
            parsedYaws = new List<float>();

            if (string.IsNullOrEmpty(TerminalPositions.Value))
            {
                return;
            }

            // Example: "1,2,3,90;bad;4,5,6,180" gives index 0 = (1,2,3) with yaw 90 and index 1 =
            // (4,5,6) with yaw 180. The malformed middle entry is dropped, and the entries after
            // it shift down.
            foreach (string entry in TerminalPositions.Value.Split(';'))
            {
                string[] parts = entry.Split(',');
                if (parts.Length != 4)
                {
                    continue;
                }

                // InvariantCulture means numbers must use '.' as the decimal separator whatever
                // the system locale, since ',' already separates fields. An entry is added only if
                // all four fields parse.
                if (float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x) &&
                    float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y) &&
                    float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float z) &&
                    float.TryParse(parts[3], NumberStyles.Float, CultureInfo.InvariantCulture, out float yaw))
                {
                    parsedPositions.Add(new Vector3(x, y, z));
                    parsedYaws.Add(yaw);
                }
            }
        }

        public Vector3 GetPosition(int index)
        {
            EnsureParsed();

            // Lookup order is the parsed override first, then the built-in default for indices
            // 0–3.
            if (index < parsedPositions.Count)
            {
                return parsedPositions[index];
            }

            if (index < defaultPositions.Length)
            {
                return defaultPositions[index];
            }

            // Beyond the known defaults, fall back to the first default position
            return defaultPositions[0];
        }

        public Quaternion GetRotation(int index)
        {
            EnsureParsed();

            // Yaw stays 0 when an index has neither an override nor a default. For example, index
            // 6 without overrides is placed at defaultPositions[0] but faces yaw 0 rather than
            // 270.
            float yaw = 0f;
            if (index < parsedYaws.Count)
            {
                yaw = parsedYaws[index];
            }
            else if (index < defaultYaws.Length)
            {
                yaw = defaultYaws[index];
            }

            // The result rotates only around the vertical axis, with yaw in degrees.
            return Quaternion.Euler(0f, yaw, 0f);
        }
    }
}
