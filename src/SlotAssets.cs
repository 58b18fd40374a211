/*
 * Resolves slot-machine sprites and sounds at runtime. Each lookup tries loose files under the
 * plugin directory first, then resources embedded in the executing assembly, and otherwise
 * generates a procedural checkerboard sprite or a short tone. Results, including fallbacks, are
 * kept in static caches, so repeated requests with the same key return the same object. Image
 * requests go through TryLoadImageData, which combines TryFindLooseFile and
 * TryFindEmbeddedResource, and CreatePointSprite turns the bytes into a sprite. A diagnostic path
 * reads a JSON asset manifest and logs which entries would resolve to a real file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;

namespace LethalCasinoExtended
{
    /// <summary>
    /// Loads image and audio assets for the Slot Machine system at runtime.
    /// Supports both:
    /// 1. Loose PNG/JPG images and WAV sounds in standard mod folders (highest priority).
    /// 2. Embedded PNG images inside the compiled plugin DLL (and falls back gracefully to
    ///    dynamically generated procedural placeholders if both are missing).
    /// </summary>
    public static class SlotAssets
    {
        // ---------------------------------------------------------
        // PATHS & CONFIGURATION
        // ---------------------------------------------------------

        private static string _pluginDir;
        /// <summary>
        /// Resolved lazily on first access and then reused. It is the folder of the executing
        /// assembly, or the app domain base directory if reading the assembly location throws.
        /// Every loose-file search path is built from this value.
        /// </summary>
        public static string PluginDir
        {
            get
            {
                if (string.IsNullOrEmpty(_pluginDir))
                {
                    try
                    {
                        _pluginDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    }
                    catch
                    {
                        _pluginDir = AppDomain.CurrentDomain.BaseDirectory;
                    }
                }
                return _pluginDir;
            }
        }

        // ---------------------------------------------------------
        // CACHES
        // ---------------------------------------------------------

        private static readonly Dictionary<string, Sprite> spriteCache = new Dictionary<string, Sprite>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Keyed by sound id and compared without case. GetSound and LoadSoundAsync share it, so
        /// whichever loads a sound first serves the other.
        /// </summary>
        private static readonly Dictionary<string, AudioClip> audioCache = new Dictionary<string, AudioClip>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Keyed only by "WIDTHxHEIGHT" with ordinal comparison, so every placeholder request of
        /// the same size shares one sprite whatever its label.
        /// </summary>
        private static readonly Dictionary<string, Sprite> placeholderCache = new Dictionary<string, Sprite>();
        /// <summary>
        /// Asset keys that have already been warned about, compared without case, so each missing
        /// asset is logged once per process.
        /// </summary>
        private static readonly HashSet<string> warnedMissing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Identity set of the sprites built by GetPlaceholder. IsPlaceholder relies on it, so a
        /// sprite counts as a placeholder only if GetPlaceholder created it.
        /// </summary>
        private static readonly HashSet<Sprite> placeholderSprites = new HashSet<Sprite>();

        // ---------------------------------------------------------
        // PUBLIC API
        // ---------------------------------------------------------

        public static Sprite GetSymbol(string slotId, string symbolId)
        {
            // The "symbol:" prefix keeps symbols apart from ui and scene entries in the shared
            // sprite cache. That cache ignores case, so "Cherry" and "cherry" hit the same entry.
            string key = $"symbol:{slotId}:{symbolId}";
            if (spriteCache.TryGetValue(key, out var cached)) return cached;

            byte[] data = TryLoadImageData(slotId, symbolId);
            if (data != null)
            {
                // CreatePointSprite stores the new sprite in spriteCache itself, so no store is
                // needed here. A null result means decoding failed, and the placeholder path is
                // taken instead.
                Sprite sprite = CreatePointSprite(data, key);
                if (sprite != null) return sprite;
            }

            WarnMissing($"{slotId}/{symbolId}");
            Sprite placeholder = GetPlaceholder(128, 128, symbolId);
            // The placeholder is cached under the real key. A missing asset is therefore not
            // searched for again on later calls, even if the file appears afterwards.
            spriteCache[key] = placeholder;
            return placeholder;
        }

        public static Sprite GetUi(string id)
        {
            string key = $"ui:{id}";
            if (spriteCache.TryGetValue(key, out var cached)) return cached;

            // UI images always use the "shared" folder name, both as a loose subdirectory and as
            // the ".shared." embedded suffix.
            byte[] data = TryLoadImageData("shared", id);
            if (data != null)
            {
                Sprite sprite = CreatePointSprite(data, key);
                if (sprite != null) return sprite;
            }

            WarnMissing($"shared/{id}");
            Sprite placeholder = GetPlaceholder(96, 96, id);
            spriteCache[key] = placeholder;
            return placeholder;
        }

        public static Sprite GetScene(string slotId, string id)
        {
            string key = $"scene:{slotId}:{id}";
            if (spriteCache.TryGetValue(key, out var cached)) return cached;

            byte[] data = TryLoadImageData(slotId, id);
            if (data != null)
            {
                Sprite sprite = CreatePointSprite(data, key);
                if (sprite != null) return sprite;
            }

            WarnMissing($"{slotId}/{id}");
            // Placeholder size depends on the id: "logo" gives 512x192, "reel_frame" gives
            // 768x512, and any other id, such as "background", gives 1024x576.
            int width = id == "logo" ? 512 : (id == "reel_frame" ? 768 : 1024);
            int height = id == "logo" ? 192 : (id == "reel_frame" ? 512 : 576);
            Sprite placeholder = GetPlaceholder(width, height, id);
            spriteCache[key] = placeholder;
            return placeholder;
        }

        public static Sprite GetSprite(string slotOrCategory, string id)
        {
            // The "shared" category always goes to GetUi. Otherwise the three scene ids go to
            // GetScene and every other id is treated as a reel symbol. For example, ("fruit",
            // "logo") reaches GetScene and ("fruit", "seven") reaches GetSymbol.
            if (slotOrCategory == "shared")
            {
                return GetUi(id);
            }
            else if (id == "background" || id == "reel_frame" || id == "logo")
            {
                return GetScene(slotOrCategory, id);
            }
            else
            {
                return GetSymbol(slotOrCategory, id);
            }
        }

        /// <summary>
        /// Returns true if the sprite is a procedural placeholder.
        /// </summary>
        public static bool IsPlaceholder(Sprite sprite)
        {
            // Compares by sprite reference against the placeholder set, so a loaded sprite never
            // matches even if it looks alike.
            return sprite != null && placeholderSprites.Contains(sprite);
        }

        /// <summary>
        /// Returns true if any valid asset exists on disk or embedded for the specified key.
        /// </summary>
        public static bool HasAsset(string slotId, string id)
        {
            // Uses the same lookup order as image loading but only checks presence. The embedded
            // lookup also accepts a ".shared." resource with the same id, so this can be true for
            // a slot that has no asset of its own. WAV sounds are not checked.
            if (TryFindLooseFile(slotId, id) != null) return true;
            if (TryFindEmbeddedResource(slotId, id) != null) return true;
            return false;
        }

        // ---------------------------------------------------------
        // AUDIO ASSET LOADERS
        // ---------------------------------------------------------

        public static AudioClip GetSound(string id)
        {
            if (audioCache.TryGetValue(id, out var cached)) return cached;

            // Candidate WAV locations in priority order. The first existing file that parses is
            // used.
            string[] wavPaths = new string[]
            {
                Path.Combine(PluginDir, "Assets", "sounds", $"{id}.wav"),
                Path.Combine(PluginDir, "assets_out", "sounds", $"{id}.wav"),
                Path.Combine(PluginDir, "sounds", $"{id}.wav")
            };

            foreach (var path in wavPaths)
            {
                if (File.Exists(path))
                {
                    // A read or parse error on one path is logged, and the loop moves on to the
                    // next candidate instead of stopping.
                    try
                    {
                        AudioClip clip = LoadWavFromFile(path, id);
                        if (clip != null)
                        {
                            audioCache[id] = clip;
                            return clip;
                        }
                    }
                    catch (Exception e)
                    {
                        Plugin.Logger?.LogError($"[SlotAssets] Error reading WAV audio from '{path}': {e.Message}");
                    }
                }
            }

            WarnMissing($"sounds/{id}");
            AudioClip placeholder = CreatePlaceholderTone(id);
            // The tone is cached like a real clip, so a missing sound is warned about once and the
            // same fallback clip is returned afterwards.
            audioCache[id] = placeholder;
            return placeholder;
        }

        /// <summary>
        /// Coroutine counterpart of GetSound that searches the same three folders and shares the
        /// same cache. The result is handed to onLoaded rather than returned, and onLoaded may be
        /// null.
        /// </summary>
        public static IEnumerator LoadSoundAsync(string id, Action<AudioClip> onLoaded)
        {
            if (audioCache.TryGetValue(id, out var cached))
            {
                onLoaded?.Invoke(cached);
                yield break;
            }

            string wavPath = Path.Combine(PluginDir, "Assets", "sounds", $"{id}.wav");
            if (!File.Exists(wavPath))
            {
                wavPath = Path.Combine(PluginDir, "assets_out", "sounds", $"{id}.wav");
            }
            if (!File.Exists(wavPath))
            {
                wavPath = Path.Combine(PluginDir, "sounds", $"{id}.wav");
            }

            if (!File.Exists(wavPath))
            {
                WarnMissing($"sounds/{id}");
                AudioClip fallback = CreatePlaceholderTone(id);
                audioCache[id] = fallback;
                onLoaded?.Invoke(fallback);
                yield break;
            }

            string uri = "file://" + wavPath.Replace('\\', '/');
            using (UnityWebRequest uwr = UnityWebRequestMultimedia.GetAudioClip(uri, AudioType.WAV))
            {
                // Yielding the request operation suspends the coroutine until the request
                // finishes.
                yield return uwr.SendWebRequest();

                if (uwr.result == UnityWebRequest.Result.Success)
                {
                    AudioClip clip = DownloadHandlerAudioClip.GetContent(uwr);
                    clip.name = id;
                    // Decoding here is left to Unity's audio loader rather than LoadWavFromFile,
                    // and the clip is renamed to the id before caching.
                    audioCache[id] = clip;
                    onLoaded?.Invoke(clip);
                }
                else
                {
                    Plugin.Logger?.LogError($"[SlotAssets] UnityWebRequestMultimedia failed for '{uri}': {uwr.error}");
                    // This fallback tone is not cached, so a later call tries the file again.
                    AudioClip fallback = CreatePlaceholderTone(id);
                    onLoaded?.Invoke(fallback);
                }
            }
        }

        // ---------------------------------------------------------
        // IMAGE ASSET LOADERS
        // ---------------------------------------------------------

        private static byte[] TryLoadImageData(string slotId, string id)
        {
            // Loose files take precedence. If reading one throws, the warning is logged and the
            // embedded resource is tried next instead of giving up.
            string loosePath = TryFindLooseFile(slotId, id);
            if (loosePath != null)
            {
                try
                {
                    return File.ReadAllBytes(loosePath);
                }
                catch (Exception e)
                {
                    Plugin.Logger?.LogWarning($"[SlotAssets] Failed to read loose file '{loosePath}': {e.Message}");
                }
            }

            string resourceKey = TryFindEmbeddedResource(slotId, id);
            if (resourceKey != null)
            {
                try
                {
                    using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceKey))
                    {
                        if (stream != null)
                        {
                            // The buffer is sized from the stream length and filled by a single
                            // Read call.
                            byte[] data = new byte[stream.Length];
                            stream.Read(data, 0, data.Length);
                            return data;
                        }
                    }
                }
                catch (Exception e)
                {
                    Plugin.Logger?.LogWarning($"[SlotAssets] Failed to read embedded resource '{resourceKey}': {e.Message}");
                }
            }
            // Null tells the public Get methods to fall back to a placeholder.
            return null;
        }

        private static string TryFindLooseFile(string slotId, string id)
        {
            // Directories are searched in this order, and within each directory the extensions in
            // their listed order. So Assets/fruit/seven.jpg beats assets_out/fruit/seven.png, and
            // seven.png beats seven.jpg in the same folder.
            string[] searchDirs = new string[]
            {
                Path.Combine(PluginDir, "Assets", slotId),
                Path.Combine(PluginDir, "assets_out", slotId),
                Path.Combine(PluginDir, slotId)
            };

            string[] extensions = new[] { ".png", ".jpg", ".jpeg" };

            foreach (var dir in searchDirs)
            {
                // Skipping missing directories avoids probing three file names in each one.
                if (Directory.Exists(dir))
                {
                    foreach (var ext in extensions)
                    {
                        string path = Path.Combine(dir, $"{id}{ext}");
                        if (File.Exists(path))
                        {
                            return path;
                        }
                    }
                }
            }
            return null;
        }

        private static string TryFindEmbeddedResource(string slotId, string id)
        {
            var assembly = Assembly.GetExecutingAssembly();
            var resourceNames = assembly.GetManifestResourceNames();

            // Resource names are dotted paths, so matching a suffix such as ".fruit.seven.png"
            // finds the resource whatever namespace or folder prefix precedes it. Only .png is
            // matched, compared without case.
            string suffix = $".{slotId}.{id}.png";
            foreach (var name in resourceNames)
            {
                if (name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                {
                    return name;
                }
            }

            // If no slot-specific resource exists, a shared resource with the same id is accepted
            // as a second choice.
            string sharedSuffix = $".shared.{id}.png";
            foreach (var name in resourceNames)
            {
                if (name.EndsWith(sharedSuffix, StringComparison.OrdinalIgnoreCase))
                {
                    return name;
                }
            }
            return null;
        }

        private static Sprite CreatePointSprite(byte[] data, string cacheKey)
        {
            try
            {
                // The 2x2 size is only a starting point, because LoadImage replaces it with the
                // decoded image's dimensions.
                Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                // Point filtering keeps pixel edges sharp when scaled, and clamping stops texels
                // from the opposite edge bleeding in.
                texture.filterMode = FilterMode.Point;
                texture.wrapMode = TextureWrapMode.Clamp;

                // LoadImage returns false for data it cannot decode. In that case null is returned
                // and nothing is cached.
                if (texture.LoadImage(data))
                {
                    texture.filterMode = FilterMode.Point;
                    texture.wrapMode = TextureWrapMode.Clamp;

                    // Pixels per unit equals the texture width, so every sprite is one world unit
                    // wide whatever its resolution, pivoted at its centre. For example, a 256x128
                    // image becomes 1 x 0.5 units.
                    Sprite sprite = Sprite.Create(
                        texture,
                        new Rect(0, 0, texture.width, texture.height),
                        new Vector2(0.5f, 0.5f),
                        texture.width
                    );
                    sprite.name = cacheKey;
                    // Caching here is what lets the public Get methods return without storing the
                    // sprite themselves.
                    spriteCache[cacheKey] = sprite;
                    return sprite;
                }
            }
            catch (Exception e)
            {
                Plugin.Logger?.LogError($"[SlotAssets] Error creating Sprite for '{cacheKey}': {e.Message}");
            }
            return null;
        }

        // ---------------------------------------------------------
        // PROCEDURAL FALLBACK GENERATION
        // ---------------------------------------------------------

        public static Sprite GetPlaceholder(int width = 128, int height = 128, string label = null)
        {
            // The label is not part of the key. As a result, the 128x128 placeholders that
            // GetSymbol returns for different symbols are one and the same sprite object.
            string key = $"{width}x{height}";
            if (placeholderCache.TryGetValue(key, out var cached)) return cached;

            Texture2D tex = new Texture2D(width, height, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Point;
            tex.wrapMode = TextureWrapMode.Clamp;

            // Checker squares are an eighth of the width but at least 4 pixels. A width of 128
            // gives 16, 96 gives 12, and 16 would give 2, which is raised to 4.
            int checkerSize = Mathf.Max(4, width / 8);
            Color colorA = new Color(1f, 0.05f, 0.95f, 1f);
            Color colorB = new Color(0.07f, 0.05f, 0.09f, 1f);

            Color[] pixels = new Color[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // A one-pixel border in the dark colour outlines the placeholder.
                    if (x == 0 || y == 0 || x == width - 1 || y == height - 1)
                    {
                        pixels[y * width + x] = colorB;
                    }
                    else
                    {
                        // Colour alternates by the parity of the cell coordinates. With 16-pixel
                        // cells, pixel (20, 5) is in cell (1, 0), whose sum is 1, so it is dark.
                        // Pixel (20, 20) is in cell (1, 1), whose sum is 2, so it is the bright
                        // colour.
                        bool isEven = ((x / checkerSize) + (y / checkerSize)) % 2 == 0;
                        pixels[y * width + x] = isEven ? colorA : colorB;
                    }
                }
            }
            // The flat array is filled row by row at index y * width + x, the layout SetPixels
            // takes. Apply then uploads the pixels to the GPU.
            tex.SetPixels(pixels);
            tex.Apply();

            // Uses the same one-unit-wide scaling as loaded sprites, so a placeholder takes the
            // same space as the real art would.
            Sprite sprite = Sprite.Create(tex, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f), width);
            sprite.name = $"Placeholder_{key}";
            // Registered here so IsPlaceholder can recognise it later.
            placeholderSprites.Add(sprite);
            placeholderCache[key] = sprite;
            return sprite;
        }

        private static AudioClip CreatePlaceholderTone(string id)
        {
            int sampleRate = 44100;
            float duration = 0.25f;
            // 44100 Hz for 0.25 seconds gives 11025 mono samples.
            int samples = (int)(sampleRate * duration);
            float[] data = new float[samples];
            float freq = 440f;
            for (int i = 0; i < samples; i++)
            {
                float t = (float)i / sampleRate;
                // A linear fade runs from full volume at the first sample toward zero at the last.
                // The result is then scaled by 0.4 so the 440 Hz beep stays quiet. The id only
                // names the clip.
                float envelope = 1.0f - ((float)i / samples);
                data[i] = Mathf.Sin(2.0f * Mathf.PI * freq * t) * envelope * 0.4f;
            }
            AudioClip clip = AudioClip.Create($"Placeholder_{id}", samples, 1, sampleRate, false);
            clip.SetData(data, 0);
            return clip;
        }

        // ---------------------------------------------------------
        // HELPERS & DIAGNOSTICS
        // ---------------------------------------------------------

        private static void WarnMissing(string assetKey)
        {
            // HashSet.Add returns false for a key already present, so each missing asset is logged
            // only the first time.
            if (warnedMissing.Add(assetKey))
            {
                Plugin.Logger?.LogWarning($"[SlotAssets] Asset '{assetKey}' is missing. Falling back to procedural placeholder.");
            }
        }

        /// <summary>
        /// Minimal RIFF/WAVE reader that walks the chunks, takes format fields from "fmt " and
        /// samples from "data", and converts 16-bit PCM into the float samples AudioClip.SetData
        /// needs. Any structural problem throws, which GetSound catches and logs.
        /// </summary>
        private static AudioClip LoadWavFromFile(string filePath, string clipName)
        {
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            using (BinaryReader reader = new BinaryReader(fs))
            {
                string riff = new string(reader.ReadChars(4));
                if (riff != "RIFF") throw new FormatException("Not a valid RIFF WAV file.");

                // Skips the RIFF size field. The chunk loop relies on the stream length instead.
                reader.ReadInt32();

                string wave = new string(reader.ReadChars(4));
                if (wave != "WAVE") throw new FormatException("Not a WAVE format file.");

                // These defaults apply if no fmt chunk comes before the data chunk.
                int channels = 1;
                int sampleRate = 44100;
                int bitsPerSample = 16;
                byte[] pcmData = null;

                while (fs.Position < fs.Length)
                {
                    string chunkId = new string(reader.ReadChars(4));
                    int chunkSize = reader.ReadInt32();

                    if (chunkId == "fmt ")
                    {
                        // audioFormat, byteRate and blockAlign are read only to step through the
                        // standard 16-byte fmt body.
                        short audioFormat = reader.ReadInt16();
                        channels = reader.ReadInt16();
                        sampleRate = reader.ReadInt32();
                        int byteRate = reader.ReadInt32();
                        short blockAlign = reader.ReadInt16();
                        bitsPerSample = reader.ReadInt16();

                        // Extended fmt chunks longer than 16 bytes have their extra bytes skipped,
                        // so the next chunk header lines up.
                        int remaining = chunkSize - 16;
                        if (remaining > 0)
                        {
                            reader.ReadBytes(remaining);
                        }
                    }
                    else if (chunkId == "data")
                    {
                        // Reading stops at the first data chunk, and anything after it is ignored.
                        pcmData = reader.ReadBytes(chunkSize);
                        break;
                    }
                    else
                    {
                        reader.ReadBytes(chunkSize + (chunkSize & 1)); // chunks are padded to an even size
                    }
                }

                if (pcmData == null) throw new FormatException("No 'data' chunk found in WAV.");
                if (bitsPerSample != 16) throw new NotSupportedException($"Only 16-bit PCM is supported (found {bitsPerSample}-bit).");

                // Each sample takes two bytes. Dividing by 32768 maps -32768..32767 onto -1.0 up
                // to just under 1.0.
                int sampleCount = pcmData.Length / 2;
                float[] floatSamples = new float[sampleCount];
                for (int i = 0; i < sampleCount; i++)
                {
                    short sample = BitConverter.ToInt16(pcmData, i * 2);
                    floatSamples[i] = sample / 32768f;
                }

                // Samples stay interleaved, while AudioClip length is counted per channel. For
                // example, a stereo data chunk of 8 bytes holds 4 samples, which make 2 frames.
                int lengthSamples = sampleCount / channels;
                AudioClip clip = AudioClip.Create(clipName, lengthSamples, channels, sampleRate, false);
                clip.SetData(floatSamples, 0);
                return clip;
            }
        }

        // ---------------------------------------------------------
        // MASTER MANIFEST DUMP
        // ---------------------------------------------------------

        public class ManifestEntry
        {
            /// <summary>
            /// One asset record read from the manifest. Width and Height come from its target_size
            /// array.
            /// </summary>
            public string Id;
            public string Slot;
            public string Category;
            public int Width;
            public int Height;
        }

        /// <summary>
        /// Logs, for each manifest entry, whether a loose or embedded file exists, then a summary
        /// line. It only checks presence and neither loads nor caches anything.
        /// </summary>
        public static void DumpManifestStatus()
        {
            Plugin.Logger?.LogInfo("=== [SlotAssets] Master Manifest Status Dump ===");
            
            string manifestJson = ReadManifestJson();
            if (string.IsNullOrEmpty(manifestJson))
            {
                Plugin.Logger?.LogError("[SlotAssets] Could not read assets_manifest.json (loose or embedded).");
                return;
            }

            List<ManifestEntry> assets = ParseManifestAssets(manifestJson);
            int loadedCount = 0;
            int placeholderCount = 0;

            foreach (var entry in assets)
            {
                string id = entry.Id;
                string slot = entry.Slot;
                string category = entry.Category;
                // Sound entries are checked only against the three loose WAV folders and ignore
                // the slot, the same places GetSound searches.
                bool isSound = (category == "sound");
                
                bool hasLoose = false;
                bool hasEmbedded = false;
                string source = "None";

                if (isSound)
                {
                    string wavPath = Path.Combine(PluginDir, "Assets", "sounds", $"{id}.wav");
                    if (!File.Exists(wavPath)) wavPath = Path.Combine(PluginDir, "assets_out", "sounds", $"{id}.wav");
                    if (!File.Exists(wavPath)) wavPath = Path.Combine(PluginDir, "sounds", $"{id}.wav");
                    if (File.Exists(wavPath))
                    {
                        hasLoose = true;
                        source = $"Loose WAV ({wavPath})";
                    }
                }
                else
                {
                    // Embedded resources are checked only when no loose image exists, so the
                    // reported source is the one the loaders would try first.
                    string loosePath = TryFindLooseFile(slot, id);
                    if (loosePath != null)
                    {
                        hasLoose = true;
                        source = $"Loose Image ({loosePath})";
                    }
                    else
                    {
                        string embedKey = TryFindEmbeddedResource(slot, id);
                        if (embedKey != null)
                        {
                            hasEmbedded = true;
                            source = $"Embedded ({embedKey})";
                        }
                    }
                }

                // An entry counts as a placeholder only when neither source exists, so the loaded
                // and placeholder counts always add up to the entry total.
                if (hasLoose || hasEmbedded)
                {
                    loadedCount++;
                    Plugin.Logger?.LogInfo($"[SlotAssets] Asset '{slot}/{id}' [{category}]: LOADED via {source}");
                }
                else
                {
                    placeholderCount++;
                    Plugin.Logger?.LogWarning($"[SlotAssets] Asset '{slot}/{id}' [{category}]: PLACEHOLDER (Missing)");
                }
            }
            Plugin.Logger?.LogInfo($"=== [SlotAssets] Dump complete: {loadedCount} Loaded, {placeholderCount} Placeholders ({assets.Count} Total) ===");
        }

        public static string ReadManifestJson()
        {
            // Loose manifests are preferred, checking the plugin folder before its Assets
            // subfolder. A read error on one is swallowed and the next is tried.
            string[] possiblePaths = new string[]
            {
                Path.Combine(PluginDir, "assets_manifest.json"),
                Path.Combine(PluginDir, "Assets", "assets_manifest.json")
            };

            foreach (var path in possiblePaths)
            {
                if (File.Exists(path))
                {
                    try { return File.ReadAllText(path); } catch { }
                }
            }

            Assembly assembly = Assembly.GetExecutingAssembly();
            string[] resourceNames = assembly.GetManifestResourceNames();
            // Falls back to the first embedded resource whose name ends with the manifest file
            // name, compared without case.
            foreach (var name in resourceNames)
            {
                if (name.EndsWith("assets_manifest.json", StringComparison.OrdinalIgnoreCase))
                {
                    using (Stream stream = assembly.GetManifestResourceStream(name))
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            // Null means no manifest was found in any location.
            return null;
        }

        public static List<ManifestEntry> ParseManifestAssets(string json)
        {
            List<ManifestEntry> assets = new List<ManifestEntry>();
            // Empty input yields an empty list rather than null.
            if (string.IsNullOrEmpty(json)) return assets;

            // Matching is done by pattern rather than a JSON parser. The pattern matches
            // brace-delimited blocks that contain no nested braces and have an "id" string. So
            // only innermost objects become entries, while a flat array such as target_size inside
            // one is allowed.
            var matches = System.Text.RegularExpressions.Regex.Matches(json, @"\{[^{}]*""id""\s*:\s*""([^""]+)""[^{}]*\}", System.Text.RegularExpressions.RegexOptions.Singleline);
            foreach (System.Text.RegularExpressions.Match m in matches)
            {
                string block = m.Value;
                var matchId = System.Text.RegularExpressions.Regex.Match(block, @"""id""\s*:\s*""([^""]+)""");
                var matchSlot = System.Text.RegularExpressions.Regex.Match(block, @"""slot""\s*:\s*""([^""]+)""");
                var matchCat = System.Text.RegularExpressions.Regex.Match(block, @"""category""\s*:\s*""([^""]+)""");
                // target_size must be a two-number array. For example, [256, 128] gives Width 256
                // and Height 128.
                var matchSize = System.Text.RegularExpressions.Regex.Match(block, @"""target_size""\s*:\s*\[\s*(\d+)\s*,\s*(\d+)\s*\]");

                // Missing keys get defaults: slot "shared", category "symbol" and size 128x128.
                // For example, {"id":"coin"} yields a shared 128x128 symbol named coin.
                if (matchId.Success)
                {
                    ManifestEntry entry = new ManifestEntry
                    {
                        Id = matchId.Groups[1].Value,
                        Slot = matchSlot.Success ? matchSlot.Groups[1].Value : "shared",
                        Category = matchCat.Success ? matchCat.Groups[1].Value : "symbol",
                        Width = matchSize.Success ? int.Parse(matchSize.Groups[1].Value) : 128,
                        Height = matchSize.Success ? int.Parse(matchSize.Groups[2].Value) : 128
                    };
                    assets.Add(entry);
                }
            }
            return assets;
        }
    }
}
