/*
 * Drives the look of one arcade cabinet. Awake gathers per-cabinet material instances from the
 * assigned renderers, ApplyVariant tints them from a neon accent color, and Update animates them
 * every frame. The marquee border material is one instance shared by the non-null border and side
 * neon renderers, so a single intensity write in Update pulses all of them together. Update layers
 * a slow sine pulse with short random flicker bursts, sweeps a highlight across the button bank
 * while the cabinet is free, scrolls and hue-cycles the screen, and tilts the joystick from
 * keyboard input. ApplyVariant relies on Awake's cached materials to reach the face panel and
 * border, and OnDestroy destroys those cached materials.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

namespace LethalCasinoExtended
{
    /// <summary>
    /// Reads a Terminal from the same GameObject; without one, the button bank keeps sweeping and
    /// the joystick never tilts.
    /// </summary>
    public class ArcadeCabinetVisuals : MonoBehaviour
    {
        /// <summary>Renderers that receive neon border emission (marquee border cubes only).</summary>
        public Renderer[] NeonBorderRenderers => MarqueeBorderRenderers;

        [Header("Marquee / signage")]
        public TextMeshPro MarqueeTextMesh;

        public Renderer MarqueeFaceRenderer;
        public Renderer[] MarqueeBorderRenderers;

        public Renderer[] NeonLetterRenderers;

        public Renderer[] FlickerLetterRenderers;

        [Header("Cabinet face (cyan button row)")]
        public Renderer[] ButtonRenderers;

        public Transform PlayButtonTransform;

        [Header("Screen")]
        public Renderer ScreenRenderer;

        [Header("Side marquee strip")]
        public Renderer LeftTrimRenderer;

        public Renderer RightTrimRenderer;
        public Renderer LeftSideArtRenderer;
        public Renderer RightSideArtRenderer;

        /// <summary>LED strip faces; share the marquee border material and its neon color.</summary>
        public Renderer[] SideNeonRenderers;

        [Header("Wobbly stick joystick")]
        public Transform JoystickPivot;
        public Renderer JoystickBallRenderer;

        /// <summary>Marquee lamp; pulses and flickers with the marquee each frame.</summary>
        public Light MarqueeLight;

        /// <summary>Screen lamp; switched off while the cabinet is disabled.</summary>
        public Light ScreenLight;

        /// <summary>
        /// Set by ApplyVariant to the absolute value of the index it receives; its remainder by 4
        /// picks the side art texture.
        /// </summary>
        public int VariantIndex;

        /// <summary>Per-cabinet neon accent color.</summary>
        public Color CurrentNeonColor = new Color(1.00f, 0.15f, 0.58f);

        /// <summary>
        /// A private copy of the text's font material, so pulsing the marquee does not recolor
        /// other text that uses the same font material.
        /// </summary>
        private Material marqueeTextMaterial;
        private Material marqueeFaceMaterial;
        /// <summary>
        /// Taken from the first border renderer and shared with the rest of the border and with the
        /// side neon strips.
        /// </summary>
        private Material marqueeBorderMaterial;
        private Material[] buttonMaterials;
        private Material screenMaterial;
        private Terminal terminal;

        /// <summary>
        /// Awake overwrites this through ScheduleNextFlicker with Time.time plus 5.5 to 10.5
        /// seconds.
        /// </summary>
        private float nextFlickerTime = 5.5f;
        private float flickerTimer;
        private float flickerDuration = 0.2f;
        private bool isFlickering;
        private Vector3 playButtonDefaultLocalPos;
        /// <summary>
        /// Vertical local offset of the play button; a press sets it to -0.015, and Update raises
        /// it back to 0.
        /// </summary>
        private float playButtonPressOffset;
        private bool isButtonPressed;

        // Property binding cache (no per-frame string-based SetColor calls)
        private static readonly int PropColor = Shader.PropertyToID("_Color");
        private static readonly int PropBaseColor = Shader.PropertyToID("_BaseColor");
        private static readonly int PropFaceColor = Shader.PropertyToID("_FaceColor");
        private static readonly int PropGlowColor = Shader.PropertyToID("_GlowColor");
        private static readonly int PropEmissiveColor = Shader.PropertyToID("_EmissiveColor");
        private static readonly int PropEmissionColor = Shader.PropertyToID("_EmissionColor");

        void Awake()
        {
            // May be null; Update then treats the cabinet as unoccupied.
            terminal = GetComponent<Terminal>();

            if (MarqueeFaceRenderer != null)
                marqueeFaceMaterial = MarqueeFaceRenderer.material;

            if (MarqueeBorderRenderers != null && MarqueeBorderRenderers.Length > 0)
            {
                if (MarqueeBorderRenderers[0] != null)
                {
                    // Renderer.material gives this renderer its own instance. Assigning that
                    // instance as sharedMaterial to the other cubes makes all border cubes render
                    // with one material, so one emission write reaches them all. If element 0 is
                    // null, no shared material is made and the other cubes keep their own.
                    marqueeBorderMaterial = MarqueeBorderRenderers[0].material;
                    for (int i = 1; i < MarqueeBorderRenderers.Length; i++)
                    {
                        if (MarqueeBorderRenderers[i] != null)
                            MarqueeBorderRenderers[i].sharedMaterial = marqueeBorderMaterial;
                    }
                }
            }

            // Get and cache dynamic TMP material instance
            if (MarqueeTextMesh != null)
            {
                // Copying, rather than editing fontMaterial directly, keeps the glow settings off
                // every other text that shares the font's material.
                marqueeTextMaterial = new Material(MarqueeTextMesh.fontMaterial);
                MarqueeTextMesh.fontMaterial = marqueeTextMaterial;
            }

            if (SideNeonRenderers != null && SideNeonRenderers.Length > 0)
            {
                // Runs after the border block because it reuses that material. If none was made,
                // the strips keep their own materials and do not follow the neon color.
                if (marqueeBorderMaterial != null)
                {
                    for (int i = 0; i < SideNeonRenderers.Length; i++)
                    {
                        if (SideNeonRenderers[i] != null)
                            SideNeonRenderers[i].sharedMaterial = marqueeBorderMaterial;
                    }
                }
            }

            if (ButtonRenderers != null && ButtonRenderers.Length > 0)
            {
                // Same length as ButtonRenderers; slots for null renderers stay null and are
                // skipped in Update and OnDestroy.
                buttonMaterials = new Material[ButtonRenderers.Length];
                for (int i = 0; i < ButtonRenderers.Length; i++)
                {
                    if (ButtonRenderers[i] != null)
                        buttonMaterials[i] = ButtonRenderers[i].material;
                }
            }

            if (PlayButtonTransform != null)
                playButtonDefaultLocalPos = PlayButtonTransform.localPosition;

            if (ScreenRenderer != null)
                screenMaterial = ScreenRenderer.material;

            // Times the first flicker 5.5 to 10.5 seconds after Awake.
            ScheduleNextFlicker();
        }

        /// <summary>
        /// Picks a gap of 5.5 to 10.5 seconds and a burst length of 0.14 to 0.26 seconds, then
        /// clears the flicker state so Update waits for the new time.
        /// </summary>
        private void ScheduleNextFlicker()
        {
            nextFlickerTime = Time.time + Random.Range(5.5f, 10.5f);
            flickerDuration = Random.Range(0.14f, 0.26f);
            flickerTimer = 0f;
            isFlickering = false;
        }

        /// <summary>Applies the per-cabinet variant: neon color, side art and accent tints.</summary>
        public void ApplyVariant(int index, Color? configColor = null)
        {
            // A negative index gives the same variant as its positive; for example, -6 and 6 both
            // use suit 6 % 4 = 2.
            VariantIndex = Mathf.Abs(index);

            // An explicit color wins. Otherwise the config chooses by variant, and the pink
            // default is used only when there is no config.
            CurrentNeonColor = configColor ?? (Plugin.TerminalConfig != null
                ? Plugin.TerminalConfig.GetNeonColor(VariantIndex)
                : new Color(1.00f, 0.15f, 0.58f));
            Plugin.Logger?.LogInfo($"Cabinet {VariantIndex} assigned neon color: #{ColorUtility.ToHtmlStringRGB(CurrentNeonColor)}");

            // Only the hue is kept, so the face panel becomes a near-black (saturation 0.18, value
            // 0.07) tinted toward the neon color.
            Color.RGBToHSV(CurrentNeonColor, out float h, out _, out _);
            Color darkBlack = Color.HSVToRGB(h, 0.18f, 0.07f);

            // 1. Marquee face panel
            if (marqueeFaceMaterial != null)
            {
                marqueeFaceMaterial.color = darkBlack;
                if (marqueeFaceMaterial.HasProperty("_BaseColor"))
                    marqueeFaceMaterial.SetColor("_BaseColor", darkBlack);
            }

            // 2. Marquee neon border cubes
            if (marqueeBorderMaterial != null)
            {
                // Sets the base emission color at strength 1.2; Update then only rewrites
                // _EmissiveIntensity to make it pulse.
                SetMaterialEmission(marqueeBorderMaterial, CurrentNeonColor, 1.2f);
            }

            // 3. Marquee TMP text
            if (MarqueeTextMesh != null)
            {
                // Per-instance font fallback so cabinets spawned at runtime always resolve a non-null font
                if (MarqueeTextMesh.font == null)
                {
                    TMP_FontAsset shared = TerminalUIManager.GetGameTMPFont();
                    if (shared != null)
                        MarqueeTextMesh.font = shared;
                }
                MarqueeTextMesh.color = CurrentNeonColor;
                MarqueeTextMesh.faceColor = (Color32)CurrentNeonColor;
                MarqueeTextMesh.outlineColor = new Color32(10, 10, 15, 255);

                // Makes the private copy here when Awake did not, so the settings below never land
                // on a material that other texts share.
                if (marqueeTextMaterial == null)
                {
                    marqueeTextMaterial = new Material(MarqueeTextMesh.fontMaterial);
                    MarqueeTextMesh.fontMaterial = marqueeTextMaterial;
                }

                // These are only starting values: Update overwrites the color, face, glow and
                // emission entries every frame with pulsed values.
                ConfigureMarqueeTMPMaterial(marqueeTextMaterial, CurrentNeonColor);
                MarqueeTextMesh.ForceMeshUpdate();
            }

            // 4. Side art panels
            int suitIdx = VariantIndex % 4;
            Texture2D tex = ArcadeModelBuilder.GetSuitTexture(suitIdx);
            // Both panels get the same texture; _BaseColorMap is also set for shaders that read it
            // instead of mainTexture.
            if (LeftSideArtRenderer != null && LeftSideArtRenderer.material != null)
            {
                LeftSideArtRenderer.material.mainTexture = tex;
                if (LeftSideArtRenderer.material.HasProperty("_BaseColorMap"))
                    LeftSideArtRenderer.material.SetTexture("_BaseColorMap", tex);
            }

            if (RightSideArtRenderer != null && RightSideArtRenderer.material != null)
            {
                RightSideArtRenderer.material.mainTexture = tex;
                if (RightSideArtRenderer.material.HasProperty("_BaseColorMap"))
                    RightSideArtRenderer.material.SetTexture("_BaseColorMap", tex);
            }

            // 5. Marquee lamp accent tint
            if (MarqueeLight != null)
            {
                MarqueeLight.color = CurrentNeonColor;
                // Update overwrites this intensity each frame; the color and range set here
                // persist.
                MarqueeLight.intensity = 0.65f;
                MarqueeLight.range = 3.5f;
            }

            // 6. Side trim golden yellow accent slightly tinted toward the neon color
            Color trimCol = Color.Lerp(new Color(0.9f, 0.75f, 0.25f), CurrentNeonColor, 0.18f);
            // With the default pink neon (1, 0.15, 0.58), the trim is about (0.918, 0.642, 0.309),
            // 18% of the way from the gold.
            if (LeftTrimRenderer != null && LeftTrimRenderer.material != null)
            {
                LeftTrimRenderer.material.color = trimCol;
            }

            if (RightTrimRenderer != null && RightTrimRenderer.material != null)
            {
                RightTrimRenderer.material.color = trimCol;
            }

            // 7. Joystick ball
            if (JoystickBallRenderer != null && JoystickBallRenderer.material != null)
            {
                JoystickBallRenderer.material.color = CurrentNeonColor;
                if (JoystickBallRenderer.material.HasProperty("_BaseColor"))
                    JoystickBallRenderer.material.SetColor("_BaseColor", CurrentNeonColor);
            }
        }

        /// <summary>Configures TMP distance-field glow, outline and emission parameters for bright self-illuminated text.</summary>
        public static void ConfigureMarqueeTMPMaterial(Material mat, Color accent)
        {
            if (mat == null) return;
            // Turns on the glow and outline shader variants so the properties below take effect.
            // Each property write is guarded, so the same call works on shaders that expose only
            // some of these names.
            mat.EnableKeyword("GLOW_ON");
            mat.EnableKeyword("OUTLINE_ON");

            if (mat.HasProperty("_Color")) mat.SetColor("_Color", accent);
            if (mat.HasProperty("_BaseColor")) mat.SetColor("_BaseColor", accent);
            if (mat.HasProperty("_FaceColor")) mat.SetColor("_FaceColor", accent);

            // Dark outline
            Color darkOutline = new Color(0.04f, 0.04f, 0.06f, 1.0f);
            if (mat.HasProperty("_OutlineColor")) mat.SetColor("_OutlineColor", darkOutline);
            if (mat.HasProperty("_OutlineWidth")) mat.SetFloat("_OutlineWidth", 0.12f);

            // Clean sharp glow containment
            if (mat.HasProperty("_GlowColor")) mat.SetColor("_GlowColor", accent);
            if (mat.HasProperty("_GlowOffset")) mat.SetFloat("_GlowOffset", 0f);
            if (mat.HasProperty("_GlowInner")) mat.SetFloat("_GlowInner", 0.15f);
            if (mat.HasProperty("_GlowOuter")) mat.SetFloat("_GlowOuter", 0.45f);
            if (mat.HasProperty("_GlowPower")) mat.SetFloat("_GlowPower", 1.0f);

            // HDRP emissive shaders emission
            if (mat.HasProperty("_EmissiveColor")) mat.SetColor("_EmissiveColor", accent * 1.4f);
            // Both emission names get accent × 1.4; for example, a 0.5 channel becomes 0.7, and
            // channels above 1 stay above 1.
            if (mat.HasProperty("_EmissionColor")) mat.SetColor("_EmissionColor", accent * 1.4f);
        }

        /// <summary>
        /// Pushes the button down 0.015 units at once; Update lifts it back at 0.06 units per
        /// second, so the return takes 0.25 seconds. A second call restarts from full depth.
        /// </summary>
        public void AnimatePlayButtonPress()
        {
            isButtonPressed = true;
            playButtonPressOffset = -0.015f;
        }

        void Update()
        {
            if (!isActiveAndEnabled) return;

            // One clock drives every animation. The ambient sine runs at 2 radians per second, a
            // period of about 3.14 seconds.
            float t = Time.time;
            // Slow ambient pulse between 0.8 and 1.0
            float ambiencePulse = 0.9f + 0.1f * Mathf.Sin(t * 2.0f);

            // Light flicker effect
            if (!isFlickering && t >= nextFlickerTime)
            {
                // Entered once Time.time passes the scheduled time; the burst then lasts
                // flickerDuration.
                isFlickering = true;
                flickerTimer = 0f;
            }

            float flickerMul = 1.0f;
            if (isFlickering)
            {
                flickerTimer += Time.deltaTime;
                if (flickerTimer >= flickerDuration)
                {
                    // Ends the burst and books the next one; flickerMul stays 1 for this frame.
                    ScheduleNextFlicker();
                }
                else
                {
                    // PingPong of flickerTimer × 42 bounces 0→1→0 every 2/42 ≈ 0.048 s, so a 0.2 s
                    // burst holds about four dips. At 0.01 s, ping is 0.42, giving 0.35; at 0.02
                    // s, ping is 0.84, giving full brightness; near 0, it drops to 0.15.
                    float ping = Mathf.PingPong(flickerTimer * 42f, 1f);
                    flickerMul = ping > 0.45f ? 1f : (ping > 0.2f ? 0.35f : 0.15f);
                }
            }

            // Ranges from 0.12 to 1.0; for example, a 0.9 ambient pulse during a 0.35 dip gives
            // 0.315.
            float finalPulse = ambiencePulse * flickerMul;

            // 1. Update marquee text
            if (marqueeTextMaterial != null)
            {
                // The glow gets 1.25 times the pulse. At finalPulse 0.8, the face color is neon ×
                // 0.8 and the glow is neon × 1.0.
                Color col = CurrentNeonColor * finalPulse;
                Color emissionCol = CurrentNeonColor * (finalPulse * 1.25f);

                if (marqueeTextMaterial.HasProperty(PropColor)) marqueeTextMaterial.SetColor(PropColor, col);
                if (marqueeTextMaterial.HasProperty(PropBaseColor)) marqueeTextMaterial.SetColor(PropBaseColor, col);
                if (marqueeTextMaterial.HasProperty(PropFaceColor)) marqueeTextMaterial.SetColor(PropFaceColor, col);
                if (marqueeTextMaterial.HasProperty(PropGlowColor)) marqueeTextMaterial.SetColor(PropGlowColor, emissionCol);
                if (marqueeTextMaterial.HasProperty(PropEmissiveColor)) marqueeTextMaterial.SetColor(PropEmissiveColor, col);
                if (marqueeTextMaterial.HasProperty(PropEmissionColor)) marqueeTextMaterial.SetColor(PropEmissionColor, col);
            }

            // 2. Update border cubes emission
            if (marqueeBorderMaterial != null)
            {
                // Only the intensity changes, so on a shader without _EmissiveIntensity the border
                // keeps the color set in ApplyVariant and does not pulse.
                SetMaterialIntensity(marqueeBorderMaterial, finalPulse * 1.2f);
            }

            // 3. Lamp ambience
            if (MarqueeLight != null)
            {
                // The base runs from 0.45 to 0.65. During a burst, the factor flickerMul × 0.7 +
                // 0.3 softens the dips: 0.15 becomes 0.405 and 0.35 becomes 0.545, so the lamp
                // never goes fully dark.
                MarqueeLight.intensity = (0.55f + 0.1f * Mathf.Sin(t * 2.0f)) * (isFlickering ? flickerMul * 0.7f + 0.3f : 1.0f);
            }

            // 4. Button bank
            bool occupied = terminal != null && terminal.occupiedByClientId.Value != -1;
            // A client id of -1 counts as free. While the cabinet is taken, every button sits at
            // intensity 2.0; otherwise the sweep below runs.
            if (buttonMaterials != null && buttonMaterials.Length > 0)
            {
                if (occupied)
                {
                    for (int i = 0; i < buttonMaterials.Length; i++)
                    {
                        if (buttonMaterials[i] != null)
                            SetMaterialIntensity(buttonMaterials[i], 2.0f);
                    }
                }
                else
                {
                    float scanSpeed = 3.2f;
                    // scanIndex walks from 0 toward the button count at 3.2 buttons per second and
                    // wraps back to 0.
                    float scanIndex = (t * scanSpeed) % buttonMaterials.Length;
                    for (int i = 0; i < buttonMaterials.Length; i++)
                    {
                        if (buttonMaterials[i] == null) continue;
                        float dist = Mathf.Abs(i - scanIndex);
                        // Wraps the distance around the row so the highlight passes smoothly from
                        // the last button to the first. With 5 buttons and scanIndex 3.2, button 0
                        // is 3.2 away, which exceeds 2.5, so its distance becomes 1.8.
                        if (dist > buttonMaterials.Length / 2f)
                            dist = buttonMaterials.Length - dist;

                        // Sweeping highlight around the scan position
                        float brightness = Mathf.Clamp01(1.0f - dist) * 2.2f + 0.45f;
                        // Within one button of the scan, brightness rises toward 2.65; farther
                        // away it stays at 0.45. For scanIndex 3.2, button 3 gets 0.8 × 2.2 + 0.45
                        // = 2.21 and button 4 gets 0.89.
                        SetMaterialIntensity(buttonMaterials[i], brightness);
                    }
                }
            }

            // 5. Play button animation
            if (PlayButtonTransform != null && isButtonPressed)
            {
                // MoveTowards never overshoots 0, so the final step lands exactly. The
                // Approximately check then clears the flag and snaps back to the stored rest
                // position.
                playButtonPressOffset = Mathf.MoveTowards(playButtonPressOffset, 0f, Time.deltaTime * 0.06f);
                PlayButtonTransform.localPosition = playButtonDefaultLocalPos + new Vector3(0, playButtonPressOffset, 0);
                if (Mathf.Approximately(playButtonPressOffset, 0f))
                {
                    isButtonPressed = false;
                    PlayButtonTransform.localPosition = playButtonDefaultLocalPos;
                }
            }

            // 6. Screen
            if (screenMaterial != null)
            {
                // Scrolls the texture at 0.04 UV per second and cycles the hue once every ~16.7
                // seconds (1 / 0.06).
                screenMaterial.mainTextureOffset = new Vector2(0, -t * 0.04f);
                Color bg = Color.HSVToRGB((t * 0.06f) % 1f, 0.75f, 1f);
                // SetMaterialEmission also writes this color to _BaseColor and _UnlitColor where
                // present, so the screen's base color cycles too.
                SetMaterialEmission(screenMaterial, bg, 1.35f);
            }

            // 7. Joystick tilt from WASD / arrow keys while the cabinet is in use
            if (JoystickPivot != null)
            {
                Vector2 tiltInput = Vector2.zero;
                // Uses IsOccupied rather than the client id check used for the buttons. Input is
                // read only while it is true; otherwise the stick eases back to upright.
                if (terminal != null && terminal.IsOccupied)
                {
                    Keyboard kb = Keyboard.current;
                    if (kb != null)
                    {
                        if (kb.wKey.isPressed || kb.upArrowKey.isPressed) tiltInput.y += 1f;
                        if (kb.sKey.isPressed || kb.downArrowKey.isPressed) tiltInput.y -= 1f;
                        if (kb.aKey.isPressed || kb.leftArrowKey.isPressed) tiltInput.x -= 1f;
                        if (kb.dKey.isPressed || kb.rightArrowKey.isPressed) tiltInput.x += 1f;
                    }
                }

                Quaternion targetTilt = Quaternion.identity;
                if (tiltInput.sqrMagnitude > 0.01f)
                {
                    // Normalizing keeps a diagonal from deflecting farther than a single
                    // direction: W+D gives about 7.07° on each axis instead of 10°.
                    tiltInput.Normalize();
                    // Maximum stick deflection of 10 degrees
                    targetTilt = Quaternion.Euler(tiltInput.y * 10f, 0f, -tiltInput.x * 10f);
                }
                // Eases toward the target by deltaTime × 12 per frame, about 20% of the remaining
                // angle at 60 frames per second. Slerp clamps the factor at 1 for frames longer
                // than 1/12 s.
                JoystickPivot.localRotation = Quaternion.Slerp(JoystickPivot.localRotation, targetTilt, Time.deltaTime * 12.0f);
            }
        }

        /// <summary>
        /// Enables the emission keywords and writes col × intensity to each emission-style property
        /// the shader exposes, plus the raw intensity, so one call serves several shader families.
        /// </summary>
        private static void SetMaterialEmission(Material mat, Color col, float intensity)
        {
            if (mat == null) return;
            mat.EnableKeyword("_EMISSION");
            mat.EnableKeyword("_EMISSIVE_COLOR_MAP");
            Color emissionColor = col * intensity;
            if (mat.HasProperty("_EmissiveColor"))
                mat.SetColor("_EmissiveColor", emissionColor);
            if (mat.HasProperty("_EmissiveColorLDR"))
                mat.SetColor("_EmissiveColorLDR", emissionColor);
            if (mat.HasProperty("_EmissionColor"))
                mat.SetColor("_EmissionColor", emissionColor);
            if (mat.HasProperty("_EmissiveIntensity"))
                mat.SetFloat("_EmissiveIntensity", intensity);
            if (mat.HasProperty("_UnlitColor"))
                mat.SetColor("_UnlitColor", emissionColor);
            if (mat.HasProperty("_BaseColor"))
                mat.SetColor("_BaseColor", emissionColor);
        }

        /// <summary>
        /// Touches only _EmissiveIntensity, leaving in place the emission color from an earlier
        /// SetMaterialEmission; materials lacking that property are unchanged.
        /// </summary>
        private static void SetMaterialIntensity(Material mat, float intensity)
        {
            if (mat == null) return;
            if (mat.HasProperty("_EmissiveIntensity"))
                mat.SetFloat("_EmissiveIntensity", intensity);
        }

        void OnDisable()
        {
            // Zeroes both lamps while the component is disabled; Update does not run then, so
            // nothing restores them until OnEnable.
            if (MarqueeLight != null) MarqueeLight.intensity = 0f;
            if (ScreenLight != null) ScreenLight.intensity = 0f;
        }

        /// <summary>
        /// The marquee value set here lasts only until the next Update, which applies its own
        /// pulsed intensity; the screen lamp keeps 0.5.
        /// </summary>
        void OnEnable()
        {
            // Restore light intensity on enable since it was zeroed on disable
            if (MarqueeLight != null) MarqueeLight.intensity = 1.3f;
            if (ScreenLight != null) ScreenLight.intensity = 0.5f;
        }

        void OnDestroy()
        {
            // The materials copied or instanced in Awake belong to this cabinet alone
            if (marqueeTextMaterial != null) Destroy(marqueeTextMaterial);
            if (marqueeFaceMaterial != null) Destroy(marqueeFaceMaterial);
            // The border material is destroyed once, even though several renderers share it.
            if (marqueeBorderMaterial != null) Destroy(marqueeBorderMaterial);
            if (screenMaterial != null) Destroy(screenMaterial);
            if (buttonMaterials != null)
            {
                foreach (Material mat in buttonMaterials)
                {
                    if (mat != null) Destroy(mat);
                }
            }
        }
    }
}
