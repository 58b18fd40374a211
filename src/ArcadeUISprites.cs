/*
 * Paints small pixel-art sprites for a casino interface from code rather than image files: chips,
 * panel and card backgrounds, a glow bulb, Mines tiles with gem and bomb, Plinko peg and ball, and
 * one icon per game. Each public getter first returns its cached sprite. Otherwise it fills a
 * Color32 buffer, uploads it to a new RGBA32 Texture2D without mipmaps through SetPixels32 and
 * Apply, wraps it with Sprite.Create, and stores the result in a static field. GetGameIconSprite
 * picks a private icon builder by game id and caches the result the same way. SetPx and DrawDisc
 * are the shared clipped pixel writers. Buffers are indexed y * size + x with row 0 at the bottom
 * of the texture, so a larger y is higher on screen.
 */
using System;
using System.IO;
using BepInEx;
using UnityEngine;
using UnityEngine.UI;

namespace LethalCasinoExtended
{
    public static class ArcadeUISprites
    {
        /// <summary>
        /// Each field holds the sprite its getter built on first call. All start null, and in this
        /// class they are only ever assigned by those getters, so a sprite is built at most once
        /// while it stays alive.
        /// </summary>
        private static Sprite _chipSprite;
        private static Sprite _panelBgSprite;
        private static Sprite _cardBgSprite;
        private static Sprite _bulbSprite;
        private static Sprite _whiteSprite;

        // Casino Window Sprites
        private static Sprite _minesIcon;
        /// <summary>
        /// These three fields and _minesIcon are filled only through GetGameIconSprite. Each field
        /// from _gemSprite on belongs to one public getter of matching name.
        /// </summary>
        private static Sprite _crashIcon;
        private static Sprite _plinkoIcon;
        private static Sprite _slotsIcon;
        private static Sprite _gemSprite;
        private static Sprite _bombSprite;
        private static Sprite _tileHiddenSprite;
        private static Sprite _tileRevealedSprite;
        private static Sprite _plinkoPegSprite;
        private static Sprite _plinkoBallSprite;

        /// <summary>
        /// Builds a 32x32 cut gem. Rows 6 to 24 are filled one horizontal span at a time. Each
        /// row's left and right edges come from two linear ramps that meet at row 17, the widest
        /// row, giving a point at the bottom and a flat top.
        /// </summary>
        public static Sprite GetGemSprite()
        {
            // Unity's overloaded null check also treats a destroyed sprite as missing, so in that
            // case it is rebuilt rather than returned.
            if (_gemSprite != null) return _gemSprite;

            int size = 32;
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            // Point filtering keeps the hard pixel edges when the sprite is scaled up in the UI.
            tex.filterMode = FilterMode.Point;
            Color32[] pixels = new Color32[size * size];

            Color32 transparent = new Color32(0, 0, 0, 0);
            Color32 black = new Color32(4, 32, 28, 255);
            Color32 white = new Color32(255, 255, 255, 255);
            Color32 c1 = new Color32(0, 240, 255, 255);
            Color32 c2 = new Color32(0, 195, 220, 255);
            Color32 c3 = new Color32(0, 140, 175, 255);
            Color32 c4 = new Color32(0, 95, 125, 255);

            // The buffer starts fully transparent so everything outside the gem outline shows what
            // lies behind it.
            for (int i = 0; i < pixels.Length; i++) pixels[i] = transparent;

            for (int y = 6; y <= 24; y++)
            {
                int left, right;
                // Lower part widens as y rises. At y = 6, t = 0 and the span is 15..16, two pixels
                // forming the tip. At y = 16, t = 10/11, left is 5.9 rounded to 6 and right is
                // 25.1 rounded to 25.
                if (y < 17)
                {
                    float t = (y - 6) / 11f;
                    left = Mathf.RoundToInt(Mathf.Lerp(15, 5, t));
                    right = Mathf.RoundToInt(Mathf.Lerp(16, 26, t));
                }
                else
                {
                    // Upper part narrows from the full 5..26 span at row 17 to 11..20 at row 24,
                    // forming the flat table of the gem.
                    float t = (y - 17) / 7f;
                    left = Mathf.RoundToInt(Mathf.Lerp(5, 11, t));
                    right = Mathf.RoundToInt(Mathf.Lerp(26, 20, t));
                }

                for (int x = left; x <= right; x++)
                {
                    // Span ends form the side outline. Rows 6 and 24 are drawn entirely in the
                    // outline colour, closing the tip and the top edge.
                    if (x == left || x == right || y == 6 || y == 24)
                    {
                        SetPx(pixels, size, x, y, black);
                    }
                    else
                    {
                        // Facets
                        bool isFacetLine = (x == 12) || (x == 19) || (y == 17 && (x < 12 || x > 19));
                        if (isFacetLine)
                        {
                            SetPx(pixels, size, x, y, black);
                            continue;
                        }

                        // Colors for facets
                        if (x < 12) SetPx(pixels, size, x, y, y < 12 ? c2 : c1);
                        else if (x <= 19) SetPx(pixels, size, x, y, y < 11 ? c4 : c2);
                        else SetPx(pixels, size, x, y, y < 12 ? c4 : c3);
                    }
                }
            }

            // Shine
            SetPx(pixels, size, 10, 22, white);
            SetPx(pixels, size, 11, 22, white);
            SetPx(pixels, size, 10, 21, white);

            // SetPixels32 only changes the CPU-side copy. Apply is what uploads the pixels so the
            // rendered sprite shows them.
            tex.SetPixels32(pixels);
            tex.Apply();

            // Centre pivot and Unity's default 100 pixels per unit. The assignment both caches and
            // returns the sprite.
            return _gemSprite = Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// Builds a 32x32 spiked bomb. The order matters: spikes are drawn first, and the sphere
        /// pass afterwards overwrites their inner ends so they appear to emerge from behind the
        /// sphere.
        /// </summary>
        public static Sprite GetBombSprite()
        {
            if (_bombSprite != null) return _bombSprite;

            int size = 32;
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Point;
            Color32[] pixels = new Color32[size * size];

            Color32 transparent = new Color32(0, 0, 0, 0);
            Color32 black = new Color32(14, 16, 22, 255);
            Color32 steelLight = new Color32(110, 122, 145, 255);
            Color32 steelMid = new Color32(65, 74, 92, 255);
            Color32 steelDark = new Color32(32, 38, 50, 255);
            Color32 steelHigh = new Color32(85, 96, 118, 255);
            Color32 gold = new Color32(235, 185, 55, 255);
            Color32 red = new Color32(255, 38, 55, 255);
            Color32 white = new Color32(255, 180, 190, 255);

            for (int i = 0; i < pixels.Length; i++) pixels[i] = transparent;

            // Centre 15.5 lies midway between pixels 15 and 16, so distance tests are symmetric
            // over the 0..31 grid.
            Vector2 center = new Vector2(15.5f, 15.5f);
            float sphereR = 7.5f;

            // Draw 8 spikes radiating outward from the sphere center
            for (int i = 0; i < 8; i++)
            {
                // Eight directions at 0, 45, ... 315 degrees. The normal is the direction turned
                // 90 degrees and offsets the two outline rails by 0.9 px on each side.
                float angleRad = (i * 45f) * Mathf.Deg2Rad;
                Vector2 dir = new Vector2(Mathf.Cos(angleRad), Mathf.Sin(angleRad));
                Vector2 normal = new Vector2(-dir.y, dir.x);

                // Samples run at half-pixel steps from 7.0 to 12.0. Rounding can send two samples
                // to the same pixel, which just rewrites it. SetPx discards any that leave the
                // grid.
                for (float r = 7.0f; r <= 12.0f; r += 0.5f)
                {
                    // Outer shell outline
                    Vector2 outerPoint1 = center + dir * r + normal * 0.9f;
                    Vector2 outerPoint2 = center + dir * r - normal * 0.9f;
                    SetPx(pixels, size, Mathf.RoundToInt(outerPoint1.x), Mathf.RoundToInt(outerPoint1.y), black);
                    SetPx(pixels, size, Mathf.RoundToInt(outerPoint2.x), Mathf.RoundToInt(outerPoint2.y), black);

                    // Inner highlight line
                    Vector2 innerPoint = center + dir * r;
                    // The outer 1.5 px of each spike, from r 10.5 to 12, gets a gold tip. The rest
                    // of the centre line is lighter steel.
                    Color32 hlCol = (r >= 10.5f) ? gold : steelHigh;
                    SetPx(pixels, size, Mathf.RoundToInt(innerPoint.x), Mathf.RoundToInt(innerPoint.y), hlCol);
                }
            }

            // Draw sphere outline and shaded body
            for (int yy = 0; yy < size; yy++)
            {
                for (int xx = 0; xx < size; xx++)
                {
                    float dc = Vector2.Distance(new Vector2(xx, yy), center);
                    // Pixels whose distance is within 0.6 of the 7.5 radius (6.9 to 8.1) form the
                    // black outline. This also covers the spike bases drawn from r = 7.
                    if (dc <= sphereR + 0.6f && dc >= sphereR - 0.6f)
                    {
                        pixels[yy * size + xx] = black;
                    }
                    else if (dc < sphereR - 0.6f)
                    {
                        // A linear gradient that grows to the right and upward picks one of three
                        // shades. Pixel (20,20) gives 4.5*0.55 + 4.5*0.75 = 5.85, above 2.2, so it
                        // is light. Pixel (11,11) gives -5.85, so it is dark.
                        float val = (xx - center.x) * 0.55f + (yy - center.y) * 0.75f;
                        if (val > 2.2f) pixels[yy * size + xx] = steelLight;
                        else if (val < -1.8f) pixels[yy * size + xx] = steelDark;
                        else pixels[yy * size + xx] = steelMid;
                    }
                }
            }

            // Center red punch disc
            DrawDisc(pixels, size, 16, 16, 2.5f, black);
            DrawDisc(pixels, size, 16, 16, 1.8f, red);
            SetPx(pixels, size, 15, 17, white);

            tex.SetPixels32(pixels);
            tex.Apply();

            return _bombSprite = Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// Builds the raised Mines tile shown before a cell is opened. Every pixel is written by
        /// the bevel loop, so no transparent clear is needed.
        /// </summary>
        public static Sprite GetTileHiddenSprite()
        {
            if (_tileHiddenSprite != null) return _tileHiddenSprite;

            int size = 32;
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Point;
            Color32[] pixels = new Color32[size * size];

            Color32 border = new Color32(20, 17, 30, 255);
            Color32 topHighlight = new Color32(65, 54, 84, 255);
            Color32 bottomShadow = new Color32(24, 20, 36, 255);
            Color32 faceColor = new Color32(38, 32, 52, 255);
            Color32 watermark = new Color32(185, 165, 215, 78); // Almost transparent purple watermark

            // Draw bevels
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // The checks run in priority order: the 1 px outer border, then a 2 px
                    // top/left highlight band, then a bottom/right shadow band. Because the
                    // highlight is tested first, the top-right and bottom-left corners where the
                    // bands meet take the highlight, and only the bottom-right corner keeps the
                    // shadow.
                    if (y == 0 || y == size - 1 || x == 0 || x == size - 1)
                    {
                        pixels[y * size + x] = border;
                    }
                    else if (y >= size - 3 || x <= 2)
                    {
                        pixels[y * size + x] = topHighlight;
                    }
                    else if (y <= 2 || x >= size - 3)
                    {
                        pixels[y * size + x] = bottomShadow;
                    }
                    else
                    {
                        pixels[y * size + x] = faceColor;
                    }
                }
            }

            // Draw subtle diamond watermark in the center
            int cx = 15;
            int cy = 15;

            // Half-width 3 - |ky| gives rows of 1, 3, 5, 7, 5, 3, 1 pixels, a 25-pixel diamond.
            // SetPixels32 stores the alpha of 78 rather than blending it, so those texture pixels
            // themselves are translucent and whatever is behind the tile shows through faintly.
            for (int ky = -3; ky <= 3; ky++)
            {
                int half = 3 - Mathf.Abs(ky);
                for (int kx = -half; kx <= half; kx++)
                {
                    // Direct indexing is within bounds here because the diamond stays inside
                    // columns and rows 12 to 18.
                    pixels[(cy + ky) * size + (cx + kx)] = watermark;
                }
            }

            tex.SetPixels32(pixels);
            tex.Apply();

            // A 3 px border on every side matches the 1 px outline plus 2 px bevel. A sliced Image
            // keeps the bevel at fixed size and stretches only the face, using a full-rect mesh.
            return _tileHiddenSprite = Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(3, 3, 3, 3));
        }

        /// <summary>
        /// Same layout and 3 px slice border as the hidden tile, so the two can be swapped on one
        /// Image without changing layout. The lighting is inverted: top and left are darker than
        /// the face, bottom and right lighter, so the cell reads as sunken once opened.
        /// </summary>
        public static Sprite GetTileRevealedSprite()
        {
            if (_tileRevealedSprite != null) return _tileRevealedSprite;

            int size = 32;
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Point;
            Color32[] pixels = new Color32[size * size];

            Color32 border = new Color32(16, 13, 24, 255);
            Color32 topShadow = new Color32(12, 10, 18, 255);
            Color32 bottomHighlight = new Color32(32, 27, 44, 255);
            Color32 faceColor = new Color32(18, 15, 26, 255);

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    if (y == 0 || y == size - 1 || x == 0 || x == size - 1)
                    {
                        pixels[y * size + x] = border;
                    }
                    else if (y >= size - 3 || x <= 2)
                    {
                        pixels[y * size + x] = topShadow;
                    }
                    else if (y <= 2 || x >= size - 3)
                    {
                        pixels[y * size + x] = bottomHighlight;
                    }
                    else
                    {
                        pixels[y * size + x] = faceColor;
                    }
                }
            }

            tex.SetPixels32(pixels);
            tex.Apply();

            return _tileRevealedSprite = Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(3, 3, 3, 3));
        }

        /// <summary>
        /// Builds a 32x32 casino chip from concentric bands chosen by each pixel's distance from
        /// the centre.
        /// </summary>
        public static Sprite GetChipSprite()
        {
            if (_chipSprite != null) return _chipSprite;

            int size = 32;
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Point;
            Color32[] pixels = new Color32[size * size];

            // Color palette
            Color32 transparent = new Color32(0, 0, 0, 0);
            Color32 gold = new Color32(235, 185, 55, 255);
            Color32 lightGold = new Color32(255, 220, 100, 255);
            Color32 darkGoldShadow = new Color32(165, 120, 25, 255);
            Color32 darkRed = new Color32(140, 22, 35, 255);
            Color32 innerRedShadow = new Color32(85, 10, 18, 255);

            // With outerR = 15 the bands are: transparent beyond 15.5, gold ring from 13.8 to
            // 15.5, alternating segments from 11.2 to 13.8, gold divider from 10 to 11.2, red band
            // from 5.5 to 10, and a light gold centre at 5.5 or less.
            float outerR = size / 2f - 1f;
            Vector2 center = new Vector2(size / 2f - 0.5f, size / 2f - 0.5f);

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dist = Vector2.Distance(new Vector2(x, y), center);
                    if (dist > outerR + 0.5f)
                    {
                        pixels[y * size + x] = transparent;
                        continue;
                    }

                    // Outer golden ring
                    if (dist > outerR - 1.2f)
                    {
                        pixels[y * size + x] = gold;
                        continue;
                    }

                    // Alternating gold radial segments (8 segments of 45 degrees)
                    if (dist > outerR - 3.8f) // Segments ring
                    {
                        // Atan2 in degrees (-180 to 180) is shifted to 0 to 360 and cut into
                        // 45-degree sectors. Even sectors are light and odd ones dark, giving four
                        // of each in alternation. Pixel (28,16) sits about 12.5 from centre at
                        // roughly 182 degrees, so it falls in sector 4 and is light.
                        float angle = Mathf.Atan2(y - center.y, x - center.x) * Mathf.Rad2Deg + 180f;
                        int seg = (int)(angle / (360f / 8f));
                        bool isLight = (seg % 2 == 0);
                        pixels[y * size + x] = isLight ? lightGold : darkGoldShadow;
                    }
                    else if (dist > outerR - 5f) // Thin gold divider ring
                    {
                        pixels[y * size + x] = gold;
                    }
                    else if (dist > outerR - 9.5f) // Thick dark red inner band
                    {
                        // Flat bevel shading
                        if (y < center.y)
                        {
                            pixels[y * size + x] = innerRedShadow; // Lower half shadow
                        }
                        else
                        {
                            pixels[y * size + x] = darkRed; // Upper half dark red
                        }
                    }
                    else
                    {
                        pixels[y * size + x] = lightGold; // Inner center is light gold
                    }
                }
            }

            tex.SetPixels32(pixels);
            tex.Apply();
            _chipSprite = Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
            return _chipSprite;
        }

        /// <summary>
        /// A 4x4 fully opaque white sprite. Because it is pure white, the colour set on whatever
        /// draws it decides the final colour.
        /// </summary>
        public static Sprite GetWhiteSprite()
        {
            if (_whiteSprite != null) return _whiteSprite;
            Texture2D tex = new Texture2D(4, 4, TextureFormat.RGBA32, false);
            Color32[] pixels = new Color32[16];
            for (int i = 0; i < 16; i++) pixels[i] = new Color32(255, 255, 255, 255);
            tex.SetPixels32(pixels);
            tex.Apply();
            _whiteSprite = Sprite.Create(tex, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            return _whiteSprite;
        }

        /// <summary>
        /// Builds a 16x16 soft round glow. Bilinear filtering keeps the falloff smooth when the
        /// sprite is enlarged.
        /// </summary>
        public static Sprite GetBulbSprite()
        {
            if (_bulbSprite != null) return _bulbSprite;

            int size = 16;
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;
            Color32[] pixels = new Color32[size * size];

            // Centre 7.5 with radius 7 leaves pixels more than 7 px from the centre, such as the
            // corners and edge midpoints, fully transparent.
            Vector2 center = new Vector2(size * 0.5f - 0.5f, size * 0.5f - 0.5f);
            float radius = (size - 2) * 0.5f;

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dist = Vector2.Distance(new Vector2(x, y), center);
                    if (dist > radius)
                    {
                        pixels[y * size + x] = new Color32(0, 0, 0, 0);
                    }
                    else
                    {
                        // Alpha and brightness both fall linearly towards the edge. At distance
                        // 3.5, alpha is 0.5, so a = 127 and the grey value is 180 + 37.5,
                        // truncated to 217. At the centre it is 255 and 255.
                        float alpha = 1.0f - (dist / radius);
                        byte a = (byte)Mathf.Clamp(alpha * 255, 0, 255);
                        byte rgb = (byte)Mathf.Clamp(180 + alpha * 75, 0, 255);
                        pixels[y * size + x] = new Color32(rgb, rgb, rgb, a);
                    }
                }
            }

            tex.SetPixels32(pixels);
            tex.Apply();
            _bulbSprite = Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
            return _bulbSprite;
        }

        /// <summary>
        /// Builds a 128x128 dark background with a vertical gradient and faint horizontal
        /// scanlines.
        /// </summary>
        public static Sprite GetPanelBgSprite()
        {
            if (_panelBgSprite != null) return _panelBgSprite;

            int width = 128;
            int height = 128;
            Texture2D tex = new Texture2D(width, height, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;
            Color32[] pixels = new Color32[width * height];

            // Dark slate gradient
            Color32 feltTop = new Color32(24, 26, 34, 255); // Dark purple/slate #181A22
            Color32 feltBottom = new Color32(11, 12, 16, 255); // Deep black #0B0C10

            for (int y = 0; y < height; y++)
            {
                // t runs from 0 at the bottom row to 127/128 at the top, so the top row comes
                // close to feltTop without quite reaching it.
                float t = (float)y / height;
                Color baseCol = Color.Lerp(feltBottom, feltTop, t);

                // Darken every third row
                if (y % 3 == 0)
                {
                    baseCol = new Color(baseCol.r * 0.88f, baseCol.g * 0.88f, baseCol.b * 0.88f, baseCol.a); // slightly darker scanlines
                }

                for (int x = 0; x < width; x++)
                {
                    // baseCol is a float Color and is converted to Color32 on each store into the
                    // buffer.
                    pixels[y * width + x] = baseCol;
                }
            }

            tex.SetPixels32(pixels);
            tex.Apply();
            _panelBgSprite = Sprite.Create(tex, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
            return _panelBgSprite;
        }

        /// <summary>
        /// Builds a 64x64 panel with a vertical gradient and corners rounded to an 8 px radius.
        /// </summary>
        public static Sprite GetCardBgSprite()
        {
            if (_cardBgSprite != null) return _cardBgSprite;

            int size = 64;
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;
            Color32[] pixels = new Color32[size * size];

            // Steel Panel Gradient
            Color32 steelTop = new Color32(26, 28, 36, 255); // Dark slate #1A1C24
            Color32 steelBottom = new Color32(16, 17, 22, 255); // Deeper charcoal #101116

            float outRad = 8f;

            for (int y = 0; y < size; y++)
            {
                float t = (float)y / size;
                Color32 baseCol = Color.Lerp(steelBottom, steelTop, t);

                for (int x = 0; x < size; x++)
                {
                    // dx is how far a pixel lies inside a corner column. x = 0..7 maps to 8..1, x
                    // = 56..63 maps to 1..8, and the middle columns give 0. dy is the same for
                    // rows. Only pixels where both are positive are candidates for cutting.
                    int dx = x < outRad ? Mathf.RoundToInt(outRad - x) : (x >= size - outRad ? x - (int)(size - outRad - 1) : 0);
                    int dy = y < outRad ? Mathf.RoundToInt(outRad - y) : (y >= size - outRad ? y - (int)(size - outRad - 1) : 0);

                    // A corner pixel is cleared when it lies outside the radius. At (0,0), dx = dy
                    // = 8 and 64 + 64 = 128 > 64, so it is cut. At (2,2), 36 + 36 = 72, also cut.
                    // At (3,3), 25 + 25 = 50, so it is kept.
                    if (dx > 0 && dy > 0 && (dx * dx + dy * dy) > (outRad * outRad))
                    {
                        pixels[y * size + x] = new Color32(0, 0, 0, 0);
                    }
                    else
                    {
                        pixels[y * size + x] = baseCol;
                    }
                }
            }

            tex.SetPixels32(pixels);
            tex.Apply();
            // The 12 px slice border is wider than the 8 px corner arc, so a sliced Image
            // stretches only the straight parts and the corners stay round.
            _cardBgSprite = Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(12f, 12f, 12f, 12f));
            return _cardBgSprite;
        }

        /// <summary>
        /// Returns a cached icon per game, building it on first request. The id is lower-cased, so
        /// matching ignores case. A null id makes gameId?. yield null, and any unmatched id falls
        /// to the default branch, so both get the slots icon and share _slotsIcon with "slots".
        /// </summary>
        public static Sprite GetGameIconSprite(string gameId)
        {
            switch (gameId?.ToLowerInvariant())
            {
                case "mines": return _minesIcon != null ? _minesIcon : (_minesIcon = CreateMinesIcon());
                case "crash": return _crashIcon != null ? _crashIcon : (_crashIcon = CreateCrashIcon());
                case "plinko": return _plinkoIcon != null ? _plinkoIcon : (_plinkoIcon = CreatePlinkoIcon());
                case "slots": default: return _slotsIcon != null ? _slotsIcon : (_slotsIcon = CreateSlotsIcon());
            }
        }

        /// <summary>
        /// Builds the Mines game icon: a larger, thicker-spiked version of the bomb, drawn as spike
        /// outlines, spike fill, sphere outline, shaded core, then the centre punch, each layer
        /// overwriting the last.
        /// </summary>
        private static Sprite CreateMinesIcon()
        {
            int size = 32;
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Point;
            Color32[] pixels = new Color32[size * size];

            Color32 transparent = new Color32(0, 0, 0, 0);
            Color32 black = new Color32(14, 16, 22, 255);
            Color32 steelLight = new Color32(130, 142, 168, 255);
            Color32 steelMid = new Color32(75, 84, 105, 255);
            Color32 steelDark = new Color32(40, 44, 58, 255);
            Color32 gold = new Color32(235, 185, 55, 255);
            Color32 goldDark = new Color32(160, 115, 25, 255);
            Color32 red = new Color32(255, 38, 55, 255);
            Color32 white = new Color32(255, 175, 185, 255);        // Shine

            for (int i = 0; i < pixels.Length; i++) pixels[i] = transparent;

            Vector2 center = new Vector2(15.5f, 15.5f);
            float sphereR = 7.5f;
            float spikeBlockLenEnd = 13.5f;
            float accentLenStart = 9.5f;
            float accentLenEnd = 11.0f;

            // 1. Draw 8 rotated spike outlines outwards
            for (int i = 0; i < 8; i++)
            {
                float angleRad = (i * 45f) * Mathf.Deg2Rad;
                Vector2 dir = new Vector2(Mathf.Cos(angleRad), Mathf.Sin(angleRad));
                Vector2 normal = new Vector2(-dir.y, dir.x);

                // Each spike is a tube of samples across offsets -1.2 to 1.2 in 0.6 steps, about
                // 2.4 px wide, from r 7.0 out to 13.5, all in the outline colour.
                for (float r = 7.0f; r <= spikeBlockLenEnd; r += 0.5f)
                {
                    for (float off = -1.2f; off <= 1.2f; off += 0.6f) // Thick tube width 2.4
                    {
                        Vector2 point = center + dir * r + normal * off;
                        SetPx(pixels, size, Mathf.RoundToInt(point.x), Mathf.RoundToInt(point.y), black);
                    }
                }
            }

            // Draw inner colored spike fill
            for (int i = 0; i < 8; i++)
            {
                float angleRad = (i * 45f) * Mathf.Deg2Rad;
                Vector2 dir = new Vector2(Mathf.Cos(angleRad), Mathf.Sin(angleRad));

                // The coloured centre line runs from 7.5 to 13.0, half a pixel inside both ends of
                // the tube. It is steel below r 9.5, dark gold from 9.5 to 11, and bright gold at
                // 11 and beyond.
                for (float r = 7.5f; r <= spikeBlockLenEnd - 0.5f; r += 0.5f)
                {
                    Vector2 point = center + dir * r;
                    Color32 fillCol = (r >= accentLenEnd) ? gold : (r >= accentLenStart ? goldDark : steelMid);
                    SetPx(pixels, size, Mathf.RoundToInt(point.x), Mathf.RoundToInt(point.y), fillCol);
                }
            }

            // 2. Draw central spherical mine core outline
            for (int yy = 0; yy < size; yy++)
            {
                for (int xx = 0; xx < size; xx++)
                {
                    float dc = Vector2.Distance(new Vector2(xx, yy), center);
                    // This ring spans 7.2 to 8.8. The core pass below repaints everything under
                    // 7.5, so the visible outline is the 7.5 to 8.8 part.
                    if (dc <= 8.8f && dc >= 7.2f)
                    {
                        pixels[yy * size + xx] = black;
                    }
                }
            }

            // Shaded core
            for (int yy = 0; yy < size; yy++)
            {
                for (int xx = 0; xx < size; xx++)
                {
                    float dc = Vector2.Distance(new Vector2(xx, yy), center);
                    if (dc < sphereR)
                    {
                        // Offsets are divided by the radius, so the thresholds are fractions of
                        // it. Pixel (20,20) gives 0.6*0.55 + 0.6*0.75 = 0.78, above 0.45, so it is
                        // light.
                        float lightDir = (xx - center.x) / sphereR * 0.55f + (yy - center.y) / sphereR * 0.75f;
                        if (lightDir > 0.45f) pixels[yy * size + xx] = steelLight;
                        else if (lightDir < -0.25f) pixels[yy * size + xx] = steelDark;
                        else pixels[yy * size + xx] = steelMid;
                    }
                }
            }

            // Central white highlight + red bomb punch in center
            DrawDisc(pixels, size, 16, 16, 3.4f, black);
            DrawDisc(pixels, size, 16, 16, 2.5f, red);
            SetPx(pixels, size, 15, 17, white);

            tex.SetPixels32(pixels);
            tex.Apply();
            // The sprite is returned without caching. GetGameIconSprite stores it in _minesIcon.
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// Builds the Crash game icon: a rocket flying diagonally up and to the right. Layers are
        /// painted back to front (flame, sparks, fins, body, window), so each later layer covers
        /// overlaps from the earlier ones.
        /// </summary>
        private static Sprite CreateCrashIcon()
        {
            int size = 32;
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Point;
            Color32[] pixels = new Color32[size * size];

            Color32 transparent = new Color32(0, 0, 0, 0);
            Color32 black = new Color32(14, 16, 22, 255);
            Color32 chrome = new Color32(248, 250, 255, 255);
            Color32 steelWhite = new Color32(255, 255, 255, 255);
            Color32 steelLight = new Color32(175, 188, 210, 255);
            Color32 steelMid = new Color32(120, 132, 155, 255);
            Color32 cyan = new Color32(0, 235, 255, 255);
            Color32 cyanBright = new Color32(200, 255, 255, 255);
            Color32 crashRed = new Color32(230, 42, 58, 255);
            Color32 crashRedDark = new Color32(165, 25, 40, 255);
            Color32 crashWhite = new Color32(255, 255, 230, 255);
            Color32 goldSpark = new Color32(255, 230, 70, 255);
            Color32 orangeSpark = new Color32(255, 130, 25, 255);
            Color32 darkRedSpark = new Color32(225, 45, 30, 255);

            for (int i = 0; i < pixels.Length; i++) pixels[i] = transparent;

            Vector2 tailPos = new Vector2(17.5f, 17.5f);
            // With row 0 at the bottom, dirDiag points up and to the right along the rocket axis,
            // and normDiag is across it. Every shape is placed as tailPos + dirDiag * r + normDiag
            // * off, with negative r behind the tail.
            Vector2 dirDiag = new Vector2(1f, 1f).normalized;
            Vector2 normDiag = new Vector2(-dirDiag.y, dirDiag.x);

            // Draw exhaust flame
            for (float r = -6.5f; r >= -15.5f; r -= 0.5f)
            {
                // t goes from 0 at the flame root (r = -6.5) to 1 at r = -15.5, while the
                // half-width shrinks from 3.2 to 0.4. At r = -11, t = 0.5 and the half-width is
                // 1.8.
                float t = (-6.5f - r) / 9f;
                float widthHalf = Mathf.Lerp(3.2f, 0.4f, t);

                Vector2 midPoint = tailPos + dirDiag * r;
                for (float off = -widthHalf - 0.8f; off <= widthHalf + 0.8f; off += 0.5f)
                {
                    Vector2 pt = midPoint + normDiag * off;
                    int px = Mathf.RoundToInt(pt.x);
                    int py = Mathf.RoundToInt(pt.y);
                    if (px >= 0 && px < size && py >= 0 && py < size)
                    {
                        // The 0.8 px margin beyond the flame width is outline, but only while t <
                        // 0.85, so the tip of the flame has no outline.
                        if (Mathf.Abs(off) > widthHalf) // Outer black line
                        {
                            if (t < 0.85f) SetPx(pixels, size, px, py, black);
                        }
                        else
                        {
                            // Colour depends on distance from the axis and on t. At t = 0.5 with
                            // half-width 1.8, the white core is already gone (t ≥ 0.45), |off|
                            // below 1.17 is gold, and the rest is orange.
                            if (Mathf.Abs(off) < widthHalf * 0.35f && t < 0.45f)
                            {
                                SetPx(pixels, size, px, py, crashWhite); // Highlight center
                            }
                            else if (Mathf.Abs(off) < widthHalf * 0.65f && t < 0.7f)
                            {
                                SetPx(pixels, size, px, py, goldSpark); // Inner gold
                            }
                            else if (t < 0.9f)
                            {
                                SetPx(pixels, size, px, py, orangeSpark); // Outer orange spark
                            }
                            else
                            {
                                SetPx(pixels, size, px, py, darkRedSpark); // Darker red spark tip
                            }
                        }
                    }
                }
            }

            // Draw side sparks
            SetPx(pixels, size, 4, 3, orangeSpark);
            SetPx(pixels, size, 2, 5, darkRedSpark);
            SetPx(pixels, size, 6, 2, goldSpark);

            // Red tail fins
            for (float r = -7.0f; r <= -2.0f; r += 0.5f)
            {
                // Fin half-width narrows from 6.2 at r = -7 to 3.0 at r = -2. Offsets under 2.5
                // are skipped, leaving the middle for the body.
                float widthHalf = Mathf.Lerp(6.2f, 3.0f, (r + 7f) / 5f);
                Vector2 mid = tailPos + dirDiag * r;
                for (float off = -widthHalf; off <= widthHalf; off += 0.5f)
                {
                    if (Mathf.Abs(off) < 2.5f) continue;
                    Vector2 pt = mid + normDiag * off;
                    int px = Mathf.RoundToInt(pt.x);
                    int py = Mathf.RoundToInt(pt.y);
                    if (px >= 0 && px < size && py >= 0 && py < size)
                    {
                        // Outline covers pixels within 0.6 of the fin's outer edge, plus the whole
                        // rear edge where r ≤ -6.5.
                        if (Mathf.Abs(Mathf.Abs(off) - widthHalf) < 0.6f || r <= -6.5f)
                        {
                            SetPx(pixels, size, px, py, black);
                        }
                        else
                        {
                            // The positive-offset side is brighter red and the other side darker,
                            // matching the body's shading.
                            SetPx(pixels, size, px, py, off > 0f ? crashRed : crashRedDark);
                        }
                    }
                }
            }

            // Rocket body
            for (float r = -6f; r <= 9.5f; r += 0.5f)
            {
                float widthHalf;
                // Body half-width profile: a nose that tapers for r > 4 (r = 7 gives 1.5, r = 9.5
                // gives 0), a constant 3.3 through the middle, and a narrower tail below -4 (r =
                // -6 gives 1.9). A 0.9 px margin around it becomes outline.
                if (r > 4f) widthHalf = (9.5f - r) * 0.6f;
                else if (r < -4f) widthHalf = 2.4f + (r + 4f) * 0.25f;
                else widthHalf = 3.3f;

                Vector2 p = tailPos + dirDiag * r;
                for (float off = -widthHalf - 0.9f; off <= widthHalf + 0.9f; off += 0.5f)
                {
                    Vector2 pt = p + normDiag * off;
                    int px = Mathf.RoundToInt(pt.x);
                    int py = Mathf.RoundToInt(pt.y);
                    if (px >= 0 && px < size && py >= 0 && py < size)
                    {
                        if (Mathf.Abs(off) > widthHalf)
                        {
                            SetPx(pixels, size, px, py, black);
                        }
                        else
                        {
                            Color32 fill;
                            // Samples past r = 7.5 are the red nose. Elsewhere the shade is chosen
                            // by offset across the body, brightest on the positive side and
                            // darkest on the negative side.
                            if (r > 7.5f) fill = crashRed;                   // Red tip
                            else if (off > 1.2f) fill = steelWhite;          // Metallic shine
                            else if (off > -0.6f) fill = chrome;
                            else if (off > -2.0f) fill = steelLight;
                            else fill = steelMid;
                            SetPx(pixels, size, px, py, fill);
                        }
                    }
                }
            }

            // Central cyan glass dome nozzle
            Vector2 nozzle = tailPos + dirDiag * 1.5f + normDiag * 0.2f;
            int nx = Mathf.RoundToInt(nozzle.x);
            int ny = Mathf.RoundToInt(nozzle.y);
            DrawDisc(pixels, size, nx, ny, 2.5f, black);
            DrawDisc(pixels, size, nx, ny, 1.7f, cyan);
            SetPx(pixels, size, nx, ny + 1, cyanBright);

            tex.SetPixels32(pixels);
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// Builds the Plinko game icon: a four-row peg pyramid, a ball with a faint trail, and a
        /// row of coloured pockets along the bottom edge.
        /// </summary>
        private static Sprite CreatePlinkoIcon()
        {
            int size = 32;
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Point;
            Color32[] pixels = new Color32[size * size];

            Color32 transparent = new Color32(0, 0, 0, 0);
            Color32 black = new Color32(14, 16, 22, 255);
            Color32 gold = new Color32(255, 220, 80, 255);
            Color32 goldDark = new Color32(165, 125, 25, 255);
            Color32 cyan = new Color32(0, 240, 255, 255);
            Color32 white = new Color32(255, 255, 255, 255);
            Color32 glow = new Color32(0, 240, 255, 120);
            Color32[] pocketColors = new Color32[]
            {
                new Color32(140, 45, 90, 255),  // Dark pink
                new Color32(225, 85, 60, 255),  // Orange
                new Color32(255, 190, 45, 255), // Gold
                new Color32(225, 85, 60, 255),  // Orange
                new Color32(140, 45, 90, 255)   // Dark pink
            };

            for (int i = 0; i < pixels.Length; i++) pixels[i] = transparent;

            // Draw 4-row staggered pegs pyramid at top
            int[] pegCounts = { 1, 2, 3, 4 };
            // With row 0 at the bottom, the single peg sits highest at y = 21 and the row of four
            // lowest at y = 6.
            int[] ys = { 21, 16, 11, 6 };

            for (int r = 0; r < 4; r++)
            {
                int count = pegCounts[r];
                int y = ys[r];
                // Pegs are 8 px apart and centred on 15.5. For three pegs, baseX = 7.5, so the
                // positions 7.5, 15.5 and 23.5 round to 8, 16 and 24.
                float baseX = 15.5f - ((count - 1) * 4f);
                for (int c = 0; c < count; c++)
                {
                    int pegX = Mathf.RoundToInt(baseX + c * 8f);

                    // Outline 4x4 circle
                    SetPx(pixels, size, pegX - 1, y, black);
                    SetPx(pixels, size, pegX + 2, y, black);
                    SetPx(pixels, size, pegX, y + 2, black);
                    SetPx(pixels, size, pegX + 1, y + 2, black);
                    SetPx(pixels, size, pegX, y - 1, black);
                    SetPx(pixels, size, pegX + 1, y - 1, black);

                    // Inner peg core fill (gold highlight on top)
                    SetPx(pixels, size, pegX, y + 1, gold);
                    SetPx(pixels, size, pegX + 1, y + 1, gold);
                    SetPx(pixels, size, pegX, y, goldDark);
                    SetPx(pixels, size, pegX + 1, y, goldDark);
                }
            }

            // Cyan highlight path arrow leading from top to bottom
            SetPx(pixels, size, 16, 29, glow);
            SetPx(pixels, size, 16, 27, glow);
            SetPx(pixels, size, 15, 25, glow);
            SetPx(pixels, size, 14, 23, glow);
            SetPx(pixels, size, 13, 20, glow);

            // Bouncing Cyan ball at 13, 18
            DrawDisc(pixels, size, 13, 18, 2.6f, black);
            DrawDisc(pixels, size, 13, 18, 1.8f, cyan);
            SetPx(pixels, size, 13, 19, white); // highlight

            // Target pocket at bottom
            int[] pocketX = { 2, 8, 14, 20, 26 };
            for (int i = 0; i < 5; i++)
            {
                int pX = pocketX[i];
                Color32 pCol = pocketColors[i];

                // Black outline on top
                for (int dx = pX; dx <= pX + 4; dx++)
                {
                    // Row 0 is the bottom edge of the texture. The interior fills rows 1 to 3, and
                    // the side borders rise to row 4 while row 4 between them stays transparent,
                    // so each pocket is open at the top.
                    SetPx(pixels, size, dx, 0, black);
                    // Pocket interior
                    for (int dy = 1; dy <= 3; dy++)
                    {
                        SetPx(pixels, size, dx, dy, pCol);
                    }
                }
                // Side borders for pockets
                for (int dy = 1; dy <= 4; dy++)
                {
                    SetPx(pixels, size, pX - 1, dy, black);
                    SetPx(pixels, size, pX + 5, dy, black);
                }
            }

            tex.SetPixels32(pixels);
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// Builds the slots game icon: a framed cabinet with three reel windows each showing a red
        /// 7, and a pull lever on the right side.
        /// </summary>
        private static Sprite CreateSlotsIcon()
        {
            int size = 32;
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Point;
            Color32[] pixels = new Color32[size * size];

            Color32 transparent = new Color32(0, 0, 0, 0);
            Color32 black = new Color32(14, 16, 22, 255);
            Color32 goldLight = new Color32(255, 215, 60, 255);
            Color32 goldDark = new Color32(165, 125, 25, 255);
            Color32 darkBg = new Color32(18, 20, 28, 255);
            Color32 red = new Color32(245, 35, 55, 255);
            Color32 lightRed = new Color32(255, 125, 135, 255);
            Color32 steel = new Color32(190, 200, 215, 255);
            Color32 solenoidRed = new Color32(255, 35, 50, 255);
            Color32 solenoidLight = new Color32(255, 160, 170, 255);

            for (int i = 0; i < pixels.Length; i++) pixels[i] = transparent;

            // --- CABINET FRAME WITH GOLDEN BORDERS ---
            for (int x = 2; x <= 24; x++)
            {
                SetPx(pixels, size, x, 6, black);
                SetPx(pixels, size, x, 25, black);
            }
            for (int y = 6; y <= 25; y++)
            {
                SetPx(pixels, size, 2, y, black);
                SetPx(pixels, size, 24, y, black);
            }
            // Here the counter named y is used as the x coordinate. It draws the inner gold trim
            // on rows 24 (light) and 7 (dark). The next loop's counter x likewise serves as the
            // row for the left (light) and right (dark) trim.
            for (int y = 3; y <= 23; y++)
            {
                SetPx(pixels, size, y, 24, goldLight);
                SetPx(pixels, size, y, 7, goldDark);
            }
            for (int x = 8; x <= 23; x++)
            {
                SetPx(pixels, size, 3, x, goldLight);
                SetPx(pixels, size, 23, x, goldDark);
            }

            // --- 3 VERTICAL GOLD DIVIDERS & DARK REEL WINDOWS ---
            int[] dividerX = { 5, 11, 17 };
            // Each window covers columns x to x+4 and rows 9 to 22, written directly since it
            // stays inside the grid. The glyph is a bar on rows 19 and 20 with a stroke stepping
            // down and left to x+1 at rows 12 to 14, which reads as a 7 because y points up.
            for (int i = 0; i < 3; i++)
            {
                int x = dividerX[i];
                for (int y = 9; y <= 22; y++)
                {
                    for (int dx = x; dx <= x + 4; dx++)
                    {
                        pixels[y * size + dx] = darkBg;
                    }
                }
                for (int dx = x + 1; dx <= x + 4; dx++)
                {
                    SetPx(pixels, size, dx, 19, red);
                    SetPx(pixels, size, dx, 20, lightRed);
                }
                SetPx(pixels, size, x + 3, 18, red);
                SetPx(pixels, size, x + 3, 17, red);
                SetPx(pixels, size, x + 2, 16, red);
                SetPx(pixels, size, x + 2, 15, red);
                SetPx(pixels, size, x + 1, 14, red);
                SetPx(pixels, size, x + 1, 13, red);
                SetPx(pixels, size, x + 1, 12, red);
            }

            // Columns 10 and 16 fill the one-pixel gaps between the windows, which span 5–9, 11–15
            // and 17–21.
            for (int y = 8; y <= 23; y++)
            {
                SetPx(pixels, size, 3 + 7, y, goldDark);
                SetPx(pixels, size, 3 + 13, y, goldDark);
            }

            // --- RED PULL LEVER ON THE RIGHT ---
            SetPx(pixels, size, 25, 9, black);
            SetPx(pixels, size, 25, 10, goldDark);
            SetPx(pixels, size, 25, 11, black);
            SetPx(pixels, size, 26, 11, steel);
            SetPx(pixels, size, 26, 12, black);
            SetPx(pixels, size, 27, 13, steel);
            SetPx(pixels, size, 27, 14, black);
            SetPx(pixels, size, 28, 15, steel);
            SetPx(pixels, size, 28, 16, black);
            SetPx(pixels, size, 28, 17, steel);

            DrawDisc(pixels, size, 29, 19, 2.6f, black);
            DrawDisc(pixels, size, 29, 19, 1.8f, solenoidRed);
            SetPx(pixels, size, 29, 20, solenoidLight);

            tex.SetPixels32(pixels);
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// Fills every pixel whose squared distance from the integer centre is at most radius
        /// squared. The bounding box is clamped to 0..size-1, so discs near an edge are clipped,
        /// not indexed out of range. Radius 1.8 yields a 3x3 block, and radius 2.5 adds the (±2,
        /// 0..±1) pixels for 21 in all.
        /// </summary>
        private static void DrawDisc(Color32[] px, int size, int cx, int cy, float radius, Color32 col)
        {
            int minX = Mathf.Max(0, Mathf.FloorToInt(cx - radius));
            int maxX = Mathf.Min(size - 1, Mathf.CeilToInt(cx + radius));
            int minY = Mathf.Max(0, Mathf.FloorToInt(cy - radius));
            int maxY = Mathf.Min(size - 1, Mathf.CeilToInt(cy + radius));
            float r2 = radius * radius;

            for (int y = minY; y <= maxY; y++)
            {
                for (int x = minX; x <= maxX; x++)
                {
                    float dist2 = (x - cx) * (x - cx) + (y - cy) * (y - cy);
                    if (dist2 <= r2)
                    {
                        px[y * size + x] = col;
                    }
                }
            }
        }

        /// <summary>
        /// Draws an 8-wide, 18-tall 7 glyph whose lower-left corner is (x, y). The bar sits on rows
        /// y+16 and y+17. The 2 px stroke leans right as it rises: offset = dy*6/16 in integer
        /// division gives 0 at dy = 0, 3 at dy = 8 and 5 at dy = 15, reaching the bar's right end.
        /// All writes go through SetPx, so parts off the buffer are dropped.
        /// </summary>
        public static void DrawSeven(Color32[] px, int size, int x, int y, Color32 col)
        {
            for (int dx = 0; dx < 8; dx++)
            {
                SetPx(px, size, x + dx, y + 16, col);
                SetPx(px, size, x + dx, y + 17, col);
            }
            for (int dy = 0; dy < 16; dy++)
            {
                int offset = (dy * 6) / 16;
                SetPx(px, size, x + 1 + offset, y + dy, col);
                SetPx(px, size, x + 2 + offset, y + dy, col);
            }
        }

        /// <summary>
        /// Builds a 16x16 chrome peg: a disc with a dark rim and a white highlight.
        /// </summary>
        public static Sprite GetPlinkoPegSprite()
        {
            if (_plinkoPegSprite != null) return _plinkoPegSprite;

            int size = 16;
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Point;
            Color32[] pixels = new Color32[size * size];

            Color32 transparent = new Color32(0, 0, 0, 0);

            for (int i = 0; i < pixels.Length; i++) pixels[i] = transparent;

            float cx = 7.5f;
            float cy = 7.5f;
            float r = 5.5f;

            // Premium metallic chrome palette
            Color32 border = new Color32(40, 45, 60, 255);
            Color32 body = new Color32(210, 225, 245, 255); // Silver
            Color32 highlight = new Color32(255, 255, 255, 255); // White hot spot

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // Squared distances are compared, so no square root is taken. Pixels within
                    // 30.25 (radius 5.5) are drawn, and those at 18.49 (4.3 squared) or beyond
                    // form the rim.
                    float d = (x - cx) * (x - cx) + (y - cy) * (y - cy);
                    if (d <= r * r)
                    {
                        if (d < (r - 1.2f) * (r - 1.2f))
                        {
                            // Hot white highlight spot on upper-left
                            float d_hl = (x - (cx - 1.5f)) * (x - (cx - 1.5f)) + (y - (cy + 1.5f)) * (y - (cy + 1.5f));
                            if (d_hl <= 2.2f)
                            {
                                pixels[y * size + x] = highlight;
                            }
                            else
                            {
                                pixels[y * size + x] = body;
                            }
                        }
                        else
                        {
                            pixels[y * size + x] = border;
                        }
                    }
                }
            }

            tex.SetPixels32(pixels);
            tex.Apply();
            // Passes 100 pixels per unit explicitly, the same value the shorter Sprite.Create
            // overloads use.
            _plinkoPegSprite = Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
            return _plinkoPegSprite;
        }

        /// <summary>
        /// Builds a 32x32 gold ball, radius 11.5, with a copper rim and a specular highlight up and
        /// to the left.
        /// </summary>
        public static Sprite GetPlinkoBallSprite()
        {
            if (_plinkoBallSprite != null) return _plinkoBallSprite;

            int size = 32;
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Point;
            Color32[] pixels = new Color32[size * size];

            Color32 transparent = new Color32(0, 0, 0, 0);

            for (int i = 0; i < pixels.Length; i++) pixels[i] = transparent;

            float cx = 15.5f;
            float cy = 15.5f;
            float r = 11.5f;

            // Beautiful polished 3D gold metallic palette
            Color32 border = new Color32(110, 65, 10, 255);     // Dark copper
            Color32 bodyDark = new Color32(200, 130, 20, 255);  // Medium gold
            Color32 bodyLight = new Color32(255, 195, 45, 255); // Bright gold
            Color32 highlight = new Color32(255, 230, 110, 255); // Specular streak
            Color32 hotSpot = new Color32(255, 255, 255, 255); // Center white reflection

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float d = (x - cx) * (x - cx) + (y - cy) * (y - cy);
                    if (d <= r * r)
                    {
                        // Pixels at or beyond 10.1 squared (102.01) form the rim, about 1.4 px
                        // wide.
                        if (d >= (r - 1.4f) * (r - 1.4f))
                        {
                            pixels[y * size + x] = border;
                        }
                        else
                        {
                            // 3D sphere specular calculations based on upper-left lighting
                            float dx = x - (cx - 3.2f);
                            float dy = y - (cy + 3.2f);
                            float distFromLight = dx * dx + dy * dy;

                            // Hot center specular highlight
                            if (distFromLight <= 5.5f)
                            {
                                pixels[y * size + x] = hotSpot;
                            }
                            else if (distFromLight <= 24f)
                            {
                                pixels[y * size + x] = highlight;
                            }
                            else if (y < cy - 2f || x > cx + 3f)
                            {
                                pixels[y * size + x] = bodyDark;
                            }
                            else
                            {
                                pixels[y * size + x] = bodyLight;
                            }
                        }
                    }
                }
            }

            tex.SetPixels32(pixels);
            tex.Apply();
            _plinkoBallSprite = Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
            return _plinkoBallSprite;
        }


        /// <summary>
        /// Writes one pixel only when (x, y) lies inside the size-by-size buffer and silently
        /// ignores anything outside it. This lets the drawing code compute positions past the
        /// edges, while the direct pixels[...] writes elsewhere get no such check.
        /// </summary>
        private static void SetPx(Color32[] px, int size, int x, int y, Color32 col)
        {
            if (x >= 0 && x < size && y >= 0 && y < size)
            {
                px[y * size + x] = col;
            }
        }
    }
}
