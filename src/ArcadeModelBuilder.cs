/*
 * Builds an arcade cabinet template GameObject entirely in code from Unity primitives, a generated
 * cone mesh, procedurally drawn textures and shaders found at runtime, and renders PNG screenshots
 * of it for visual checks. BuildTerminalTemplate is the hub: it sets up a solid collider and an
 * interaction trigger, a NetworkObject with a fixed hash, and Terminal and ArcadeCabinetVisuals
 * components. It then assembles each section with CreateChildPrimitive and CreateTruncatedCone,
 * using materials from CreateCabinetMaterial, and stores the renderers and lights needed for later
 * recoloring on ArcadeCabinetVisuals. The texture builders fill Color arrays with the DrawRect,
 * DrawStar, DrawDiamond and DrawLuckySeven helpers before uploading them. The hover icon sprite
 * and the four suit textures are cached statically and shared by every build, while each Export
 * method builds its own template, recolors it through ApplyVariant, captures images and destroys
 * what it created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GameNetcodeStuff;
using TMPro;
using BepInEx;
using HarmonyLib;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

namespace LethalCasinoExtended
{
    public static class ArcadeModelBuilder
    {
        /// <summary>
        /// Resolved once when the class is first used, by reflection on NetworkObject's non-public
        /// or public instance field; if the loaded Netcode assembly has no field with this name the
        /// value is null and SetNetworkObjectHash quietly skips it.
        /// </summary>
        private static readonly System.Reflection.FieldInfo GlobalObjectIdHashField =
            typeof(NetworkObject).GetField("GlobalObjectIdHash", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
        /// <summary>
        /// Same lookup for the prefab hash field; both fields are written together so an object
        /// built from the template reports one consistent id.
        /// </summary>
        private static readonly System.Reflection.FieldInfo PrefabGlobalObjectIdHashField =
            typeof(NetworkObject).GetField("PrefabGlobalObjectIdHash", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);



        /// <summary>
        /// Writes one hash into both NetworkObject id fields, which Netcode for GameObjects uses to
        /// match network objects to registered prefabs. A null object is ignored, and the
        /// null-conditional calls mean a field that reflection could not find is skipped without
        /// error.
        /// </summary>
        public static void SetNetworkObjectHash(NetworkObject netObj, uint hash)
        {
            if (netObj == null) return;
            GlobalObjectIdHashField?.SetValue(netObj, hash);
            PrefabGlobalObjectIdHashField?.SetValue(netObj, hash);
        }

        /// <summary>
        /// Assembles the cabinet under one hidden root and returns it inactive for callers to clone
        /// or activate. Local axes: y is up from the floor at 0, and +z is the player-facing front
        /// where the trigger, control deck, marquee face and coin door sit. Each named section is
        /// an empty parent whose tilt applies to all its children, and every renderer or light that
        /// ArcadeCabinetVisuals later recolors or animates is assigned to it here.
        /// </summary>
        public static GameObject BuildTerminalTemplate()
        {
            GameObject templateRoot = new GameObject("ArcadeTerminalTemplate");
            // HideAndDontSave keeps the template out of the hierarchy and out of saved scenes, and
            // DontDestroyOnLoad keeps it alive across scene loads so it can be cloned later.
            templateRoot.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(templateRoot);

            // NameToLayer returns -1 when no layer has this name, in which case layer 9 is used
            // instead.
            int interactableLayer = LayerMask.NameToLayer("InteractableObject");
            if (interactableLayer == -1) interactableLayer = 9;
            templateRoot.layer = interactableLayer;
            // The root carries the same layer and tag as the trigger child, so ray hits on the
            // solid body also land on an interactable-layer object.
            templateRoot.tag = "InteractTrigger";

            // Solid, non-trigger body collider: its centre y of 1.65 is half the 3.3 height, so it
            // spans y 0 to 3.3 and covers the roof slab at y 3.28 (half-thickness 0.025).
            BoxCollider physicalCollider = templateRoot.AddComponent<BoxCollider>();
            physicalCollider.center = new Vector3(0f, 1.65f, 0.0f);
            physicalCollider.size = new Vector3(1.04f, 3.3f, 0.94f);
            physicalCollider.isTrigger = false;

            // The interaction volume lives on its own child so it can be a trigger while the root
            // collider stays solid.
            var triggerGO = new GameObject("InteractTrigger");
            triggerGO.transform.SetParent(templateRoot.transform, false);
            // Placed 0.55 forward of centre, so the 1.35-deep trigger reaches from z -0.125 to
            // 1.225 and covers the space in front of the cabinet where a player stands.
            triggerGO.transform.localPosition = new Vector3(0f, 1.5f, 0.55f);
            triggerGO.layer = interactableLayer;
            triggerGO.tag = "InteractTrigger";
            BoxCollider trigCol = triggerGO.AddComponent<BoxCollider>();
            trigCol.center = Vector3.zero;
            trigCol.size = new Vector3(1.35f, 2.9f, 1.35f);
            trigCol.isTrigger = true;

            // The InteractTrigger goes on the trigger child, not the root, so it sits with the
            // collider that detects the player.
            InteractTrigger interactTrigger = triggerGO.AddComponent<InteractTrigger>();
            ConfigureInteractTrigger(interactTrigger);

            // The hash is set right after the NetworkObject is added so every copy of the template
            // carries the same id.
            NetworkObject netObj = templateRoot.AddComponent<NetworkObject>();
            SetNetworkObjectHash(netObj, 2937752460u);

            // The Terminal and ArcadeCabinetVisuals components are added before any geometry
            // because the build reads visuals.CurrentNeonColor below and fills visuals' renderer
            // and light fields as it goes.
            templateRoot.AddComponent<Terminal>();
            var visuals = templateRoot.AddComponent<ArcadeCabinetVisuals>();

            // Cabinet materials
            Color paintColor = new Color(0.18f, 0.07f, 0.08f, 1f);
            Color archivedGrayPurple = new Color(0.06f, 0.06f, 0.08f, 1f); // #0F0F14
            Color brassColor = new Color(0.88f, 0.72f, 0.22f, 1f);
            Color topStrip = new Color(0.12f, 0.12f, 0.14f, 1f);
            Color galvanizedMat = new Color(0.7f, 0.65f, 0.5f, 1f); // Galvanized steel
            // Read before any ApplyVariant call, so this is the component's initial colour; every
            // neon material, the marquee text, the border and the marquee light start from it.
            Color neonDefault = visuals.CurrentNeonColor;

            // Each material is shared through sharedMaterial by every primitive that receives it,
            // so changing one of these materials later changes all parts built with it.
            var base_PaintMat = CreateCabinetMaterial(paintColor);
            var crtFrame_SlateMat = CreateCabinetMaterial(archivedGrayPurple);
            var carpetTrimMat = CreateCabinetMaterial(brassColor, new Color(0.2f, 0.15f, 0.04f));
            var card_RedVelvetMat = CreateCabinetMaterial(topStrip);
            var raw_GalvanizedMat = CreateCabinetMaterial(galvanizedMat);
            // Emission is the neon colour scaled by 2.2, so the ribs glow brighter than their base
            // colour.
            var sideNeon_DefaultMat = CreateCabinetMaterial(neonDefault, neonDefault * 2.2f);

            // The base is a flared lip (1.06 wide) under a narrower plinth (0.98), with a darker
            // kick plate set 0.445 forward near the front face of the 0.88-deep plinth.
            CreateChildPrimitive(templateRoot, "Base_FlaredLip", PrimitiveType.Cube, new Vector3(0f, 0.05f, 0f), new Vector3(1.06f, 0.10f, 0.96f), base_PaintMat);
            CreateChildPrimitive(templateRoot, "Base_Plinth", PrimitiveType.Cube, new Vector3(0f, 0.28f, 0f), new Vector3(0.98f, 0.36f, 0.88f), base_PaintMat);
            CreateChildPrimitive(templateRoot, "Base_KickPlate", PrimitiveType.Cube, new Vector3(0f, 0.13f, 0.445f), new Vector3(0.84f, 0.22f, 0.05f), crtFrame_SlateMat);

            // Slimmed cabinet main body
            CreateChildPrimitive(templateRoot, "Body_LowerBelly", PrimitiveType.Cube, new Vector3(0f, 0.81f, 0f), new Vector3(0.92f, 0.70f, 0.80f), base_PaintMat);
            // The deck step juts 0.08 forward of the belly to form the shelf under the tilted
            // control deck.
            CreateChildPrimitive(templateRoot, "Body_DeckStep", PrimitiveType.Cube, new Vector3(0f, 1.18f, 0.08f), new Vector3(0.92f, 0.12f, 0.90f), base_PaintMat);
            // The upper spine is set back (z -0.18) so the tilted CRT and marquee sections can sit
            // in front of it.
            CreateChildPrimitive(templateRoot, "Body_UpperSpine", PrimitiveType.Cube, new Vector3(0f, 2.24f, -0.18f), new Vector3(0.90f, 2.10f, 0.54f), base_PaintMat);
            // Side panels are 0.05 thick and centred at x ±0.465, so their outer faces lie at
            // ±0.49, which is where the side neon ribs are placed.
            CreateChildPrimitive(templateRoot, "Body_SideLower_L", PrimitiveType.Cube, new Vector3(-0.465f, 0.81f, 0f), new Vector3(0.05f, 0.70f, 0.86f), base_PaintMat);
            CreateChildPrimitive(templateRoot, "Body_SideLower_R", PrimitiveType.Cube, new Vector3(0.465f, 0.81f, 0f), new Vector3(0.05f, 0.70f, 0.86f), base_PaintMat);
            CreateChildPrimitive(templateRoot, "Body_SideDeck_L", PrimitiveType.Cube, new Vector3(-0.465f, 1.20f, 0.09f), new Vector3(0.05f, 0.16f, 0.94f), base_PaintMat);
            CreateChildPrimitive(templateRoot, "Body_SideDeck_R", PrimitiveType.Cube, new Vector3(0.465f, 1.20f, 0.09f), new Vector3(0.05f, 0.16f, 0.94f), base_PaintMat);
            CreateChildPrimitive(templateRoot, "Body_SideScreen_L", PrimitiveType.Cube, new Vector3(-0.465f, 1.76f, -0.05f), new Vector3(0.05f, 0.96f, 0.66f), base_PaintMat);
            CreateChildPrimitive(templateRoot, "Body_SideScreen_R", PrimitiveType.Cube, new Vector3(0.465f, 1.76f, -0.05f), new Vector3(0.05f, 0.96f, 0.66f), base_PaintMat);
            CreateChildPrimitive(templateRoot, "Body_SideCanopy_L", PrimitiveType.Cube, new Vector3(-0.465f, 2.75f, 0.08f), new Vector3(0.05f, 1.02f, 0.72f), base_PaintMat);
            CreateChildPrimitive(templateRoot, "Body_SideCanopy_R", PrimitiveType.Cube, new Vector3(0.465f, 2.75f, 0.08f), new Vector3(0.05f, 1.02f, 0.72f), base_PaintMat);

            // Beveled chamfers at top corners
            CreateChildPrimitive(templateRoot, "Body_ChamferLeft", PrimitiveType.Cube, new Vector3(-0.435f, 3.25f, -0.02f), new Vector3(0.10f, 0.08f, 0.72f), base_PaintMat, Quaternion.Euler(0f, 0f, 45f));
            // The two chamfer bars are rotated ±45° about Z and sit at the top outer corners,
            // beside the roof slab at y 3.28.
            CreateChildPrimitive(templateRoot, "Body_ChamferRight", PrimitiveType.Cube, new Vector3(0.435f, 3.25f, -0.02f), new Vector3(0.10f, 0.08f, 0.72f), base_PaintMat, Quaternion.Euler(0f, 0f, -45f));
            CreateChildPrimitive(templateRoot, "Body_Roof", PrimitiveType.Cube, new Vector3(0f, 3.28f, -0.02f), new Vector3(0.84f, 0.05f, 0.72f), base_PaintMat);

            // Side neon trim segments
            var sideNeonRenderersList = new List<Renderer>();
            // The loop runs twice, side -1 for the left and +1 for the right, mirroring every x
            // coordinate by the sign of side.
            for (int side = -1; side <= 1; side += 2)
            {
                string sideStr = side == -1 ? "Left" : "Right";
                // 0.49 is the outer face of the side panels (0.465 + 0.05 / 2), so each rib is
                // centred on the panel surface.
                float sideX = side * 0.49f;
                // Only x and z of this size are used, giving each rib a 0.016 by 0.024
                // cross-section; every rib sets its own length.
                Vector3 neonRibSize = new Vector3(0.016f, 1.0f, 0.024f);

                // Each vertical rib's renderer goes into the list ArcadeCabinetVisuals receives,
                // while the tiny end caps share the material but are never added to the list.
                var n0 = CreateChildPrimitive(templateRoot, $"SideNeon_{sideStr}_Plinth_Front", PrimitiveType.Cube, new Vector3(sideX, 0.28f, 0.405f), new Vector3(neonRibSize.x, 0.32f, neonRibSize.z), sideNeon_DefaultMat);
                sideNeonRenderersList.Add(n0.GetComponent<MeshRenderer>());
                CreateChildPrimitive(templateRoot, $"Cap_{sideStr}_PFront_Top", PrimitiveType.Cube, new Vector3(sideX, 0.445f, 0.405f), new Vector3(0.014f, 0.010f, 0.020f), sideNeon_DefaultMat);
                CreateChildPrimitive(templateRoot, $"Cap_{sideStr}_PFront_Btm", PrimitiveType.Cube, new Vector3(sideX, 0.115f, 0.405f), new Vector3(0.014f, 0.010f, 0.020f), sideNeon_DefaultMat);

                // Front and back ribs use the same height and mirrored z (±0.405 at the plinth),
                // framing the plinth edges on each side.
                var n0b = CreateChildPrimitive(templateRoot, $"SideNeon_{sideStr}_Plinth_Back", PrimitiveType.Cube, new Vector3(sideX, 0.28f, -0.405f), new Vector3(neonRibSize.x, 0.32f, neonRibSize.z), sideNeon_DefaultMat);
                sideNeonRenderersList.Add(n0b.GetComponent<MeshRenderer>());
                CreateChildPrimitive(templateRoot, $"Cap_{sideStr}_PBack_Top", PrimitiveType.Cube, new Vector3(sideX, 0.445f, -0.405f), new Vector3(0.014f, 0.010f, 0.020f), sideNeon_DefaultMat);
                CreateChildPrimitive(templateRoot, $"Cap_{sideStr}_PBack_Btm", PrimitiveType.Cube, new Vector3(sideX, 0.115f, -0.405f), new Vector3(0.014f, 0.010f, 0.020f), sideNeon_DefaultMat);

                var n1 = CreateChildPrimitive(templateRoot, $"SideNeon_{sideStr}_Belly_Front", PrimitiveType.Cube, new Vector3(sideX, 0.79f, 0.395f), new Vector3(neonRibSize.x, 0.64f, neonRibSize.z), sideNeon_DefaultMat);
                sideNeonRenderersList.Add(n1.GetComponent<MeshRenderer>());
                CreateChildPrimitive(templateRoot, $"Cap_{sideStr}_BFront_Btm", PrimitiveType.Cube, new Vector3(sideX, 0.465f, 0.395f), new Vector3(0.014f, 0.010f, 0.020f), sideNeon_DefaultMat);

                var n2 = CreateChildPrimitive(templateRoot, $"SideNeon_{sideStr}_Belly_Back", PrimitiveType.Cube, new Vector3(sideX, 0.79f, -0.395f), new Vector3(neonRibSize.x, 0.64f, neonRibSize.z), sideNeon_DefaultMat);
                sideNeonRenderersList.Add(n2.GetComponent<MeshRenderer>());
                CreateChildPrimitive(templateRoot, $"Cap_{sideStr}_BBack_Btm", PrimitiveType.Cube, new Vector3(sideX, 0.465f, -0.395f), new Vector3(0.014f, 0.010f, 0.020f), sideNeon_DefaultMat);

                // The step ribs are horizontal, 0.02 tall and stretched along z, tracing the deck
                // step line between the vertical ribs.
                var n3 = CreateChildPrimitive(templateRoot, $"SideNeon_{sideStr}_Step_Deck_Front", PrimitiveType.Cube, new Vector3(sideX, 1.12f, 0.46f), new Vector3(neonRibSize.x, 0.020f, 0.13f), sideNeon_DefaultMat);
                sideNeonRenderersList.Add(n3.GetComponent<MeshRenderer>());
                var n4 = CreateChildPrimitive(templateRoot, $"SideNeon_{sideStr}_Step_Deck_Back", PrimitiveType.Cube, new Vector3(sideX, 1.12f, -0.37f), new Vector3(neonRibSize.x, 0.020f, 0.05f), sideNeon_DefaultMat);
                sideNeonRenderersList.Add(n4.GetComponent<MeshRenderer>());

                var n5 = CreateChildPrimitive(templateRoot, $"SideNeon_{sideStr}_Deck_Front", PrimitiveType.Cube, new Vector3(sideX, 1.20f, 0.525f), new Vector3(neonRibSize.x, 0.14f, neonRibSize.z), sideNeon_DefaultMat);
                sideNeonRenderersList.Add(n5.GetComponent<MeshRenderer>());
                CreateChildPrimitive(templateRoot, $"Cap_{sideStr}_DFront_Top", PrimitiveType.Cube, new Vector3(sideX, 1.275f, 0.525f), new Vector3(0.014f, 0.010f, 0.020f), sideNeon_DefaultMat);

                var n6 = CreateChildPrimitive(templateRoot, $"SideNeon_{sideStr}_Deck_Back", PrimitiveType.Cube, new Vector3(sideX, 1.20f, -0.345f), new Vector3(neonRibSize.x, 0.14f, neonRibSize.z), sideNeon_DefaultMat);
                sideNeonRenderersList.Add(n6.GetComponent<MeshRenderer>());
                CreateChildPrimitive(templateRoot, $"Cap_{sideStr}_DBack_Top", PrimitiveType.Cube, new Vector3(sideX, 1.275f, -0.345f), new Vector3(0.014f, 0.010f, 0.020f), sideNeon_DefaultMat);

                // The screen front rib sits at z 0.245 and the back rib at -0.345, bracketing the
                // side screen panel, whose depth runs from -0.38 to 0.28.
                var n7 = CreateChildPrimitive(templateRoot, $"SideNeon_{sideStr}_Screen_Front", PrimitiveType.Cube, new Vector3(sideX, 1.76f, 0.245f), new Vector3(neonRibSize.x, 0.94f, neonRibSize.z), sideNeon_DefaultMat);
                sideNeonRenderersList.Add(n7.GetComponent<MeshRenderer>());
                CreateChildPrimitive(templateRoot, $"Cap_{sideStr}_SFront_Btm", PrimitiveType.Cube, new Vector3(sideX, 1.285f, 0.245f), new Vector3(0.014f, 0.010f, 0.020f), sideNeon_DefaultMat);

                var n8 = CreateChildPrimitive(templateRoot, $"SideNeon_{sideStr}_Screen_Back", PrimitiveType.Cube, new Vector3(sideX, 1.76f, -0.345f), new Vector3(neonRibSize.x, 0.94f, neonRibSize.z), sideNeon_DefaultMat);
                sideNeonRenderersList.Add(n8.GetComponent<MeshRenderer>());
                CreateChildPrimitive(templateRoot, $"Cap_{sideStr}_SBack_Btm", PrimitiveType.Cube, new Vector3(sideX, 1.285f, -0.345f), new Vector3(0.014f, 0.010f, 0.020f), sideNeon_DefaultMat);

                var n9 = CreateChildPrimitive(templateRoot, $"SideNeon_{sideStr}_Step_Canopy_Front", PrimitiveType.Cube, new Vector3(sideX, 2.24f, 0.325f), new Vector3(neonRibSize.x, 0.020f, 0.16f), sideNeon_DefaultMat);
                sideNeonRenderersList.Add(n9.GetComponent<MeshRenderer>());
                var n10 = CreateChildPrimitive(templateRoot, $"SideNeon_{sideStr}_Step_Canopy_Back", PrimitiveType.Cube, new Vector3(sideX, 2.24f, -0.295f), new Vector3(neonRibSize.x, 0.020f, 0.10f), sideNeon_DefaultMat);
                sideNeonRenderersList.Add(n10.GetComponent<MeshRenderer>());

                // The canopy ribs are 0.98 tall around y 2.74, spanning about 2.25 to 3.23, and
                // their caps sit at 3.24 just under the roof.
                var n11 = CreateChildPrimitive(templateRoot, $"SideNeon_{sideStr}_Canopy_Front", PrimitiveType.Cube, new Vector3(sideX, 2.74f, 0.405f), new Vector3(neonRibSize.x, 0.98f, neonRibSize.z), sideNeon_DefaultMat);
                sideNeonRenderersList.Add(n11.GetComponent<MeshRenderer>());
                CreateChildPrimitive(templateRoot, $"Cap_{sideStr}_CFront_Top", PrimitiveType.Cube, new Vector3(sideX, 3.24f, 0.405f), new Vector3(0.014f, 0.010f, 0.020f), sideNeon_DefaultMat);

                var n12 = CreateChildPrimitive(templateRoot, $"SideNeon_{sideStr}_Canopy_Back", PrimitiveType.Cube, new Vector3(sideX, 2.74f, -0.245f), new Vector3(neonRibSize.x, 0.98f, neonRibSize.z), sideNeon_DefaultMat);
                sideNeonRenderersList.Add(n12.GetComponent<MeshRenderer>());
                CreateChildPrimitive(templateRoot, $"Cap_{sideStr}_CBack_Top", PrimitiveType.Cube, new Vector3(sideX, 3.24f, -0.245f), new Vector3(0.014f, 0.010f, 0.020f), sideNeon_DefaultMat);

                // Side cabinet artwork panels
                float artX = side * 0.4935f;
                // Both sides use suit texture 0, taken from the shared cache, but each pass makes
                // its own material, so the left and right art renderers can be given different
                // textures later.
                var suitTex = GetSuitTexture(0);
                var artMat = CreateCabinetMaterial(Color.white, emission: new Color(0.12f, 0.10f, 0.08f), texture: suitTex);
                // The art panel is centred at x ±0.4935, just outside the panel face at 0.49, and
                // is 0.56 tall and 0.44 deep around (1.76, -0.05).
                var artObj = CreateChildPrimitive(templateRoot, $"SideArt_{sideStr}", PrimitiveType.Cube, new Vector3(artX, 1.76f, -0.05f), new Vector3(0.006f, 0.56f, 0.44f), artMat);
                // Which art renderer field is filled depends on the loop side, so
                // ArcadeCabinetVisuals can address each side's art separately.
                if (side == -1) { visuals.LeftSideArtRenderer = artObj.GetComponent<MeshRenderer>(); }
                else { visuals.RightSideArtRenderer = artObj.GetComponent<MeshRenderer>(); }

                // Thin neon picture frame around side panel
                float frameX = side * 0.494f;
                // Frame bars trace the art panel's edges: top 1.76 + 0.28 = 2.04, bottom 1.48,
                // front -0.05 + 0.22 = 0.17 and back -0.27.
                var fTop = CreateChildPrimitive(templateRoot, $"Frame_{sideStr}_Top", PrimitiveType.Cube, new Vector3(frameX, 2.04f, -0.05f), new Vector3(0.003f, 0.004f, 0.44f), sideNeon_DefaultMat);
                var fBtm = CreateChildPrimitive(templateRoot, $"Frame_{sideStr}_Btm", PrimitiveType.Cube, new Vector3(frameX, 1.48f, -0.05f), new Vector3(0.003f, 0.004f, 0.44f), sideNeon_DefaultMat);
                var fFront = CreateChildPrimitive(templateRoot, $"Frame_{sideStr}_Front", PrimitiveType.Cube, new Vector3(frameX, 1.76f, 0.17f), new Vector3(0.003f, 0.56f, 0.004f), sideNeon_DefaultMat);
                var fBack = CreateChildPrimitive(templateRoot, $"Frame_{sideStr}_Back", PrimitiveType.Cube, new Vector3(frameX, 1.76f, -0.27f), new Vector3(0.003f, 0.56f, 0.004f), sideNeon_DefaultMat);

                sideNeonRenderersList.Add(fTop.GetComponent<MeshRenderer>());
                sideNeonRenderersList.Add(fBtm.GetComponent<MeshRenderer>());
                sideNeonRenderersList.Add(fFront.GetComponent<MeshRenderer>());
                sideNeonRenderersList.Add(fBack.GetComponent<MeshRenderer>());
            }
            // The list holds 18 renderers per side (14 ribs and 4 frame bars), 36 in total: left
            // ribs, left frame, right ribs, right frame.
            visuals.SideNeonRenderers = sideNeonRenderersList.ToArray();
            // Both trim renderer fields are set to null, so only the side neon array covers the
            // side trim.
            visuals.LeftTrimRenderer = null;
            visuals.RightTrimRenderer = null;

            // Marquee Section
            var marqueeSection = new GameObject("Marquee_Section");
            marqueeSection.transform.SetParent(templateRoot.transform, false);
            // The marquee group sits high and forward of the spine and tilts -8° about X, so all
            // marquee children are placed in that tilted space.
            marqueeSection.transform.localPosition = new Vector3(0f, 2.78f, 0.22f);
            marqueeSection.transform.localRotation = Quaternion.Euler(-8f, 0f, 0f);
            marqueeSection.transform.localScale = Vector3.one;

            // The housing is 0.46 deep around the section origin, so its front face is at local z
            // 0.23, just behind the face panel, border and text layered in front.
            CreateChildPrimitive(marqueeSection, "Marquee_Housing", PrimitiveType.Cube, Vector3.zero, new Vector3(0.96f, 0.44f, 0.46f), base_PaintMat);

            // Compute tint accent neon colors
            Color.RGBToHSV(neonDefault, out float h_default, out _, out _);
            // Keeps only the neon hue and rebuilds the colour at saturation 0.18 and value 0.07,
            // giving a near-black panel faintly tinted toward the neon colour.
            Color tintedBackground = Color.HSVToRGB(h_default, 0.18f, 0.07f);

            var marqueeFaceMat = CreateCabinetMaterial(tintedBackground);
            // The face panel is centred at z 0.233 with a thickness of 0.008, covering 0.229 to
            // 0.237 in front of the housing face.
            var marqueeFace = CreateChildPrimitive(marqueeSection, "Marquee_DarkPanel", PrimitiveType.Cube, new Vector3(0f, 0f, 0.233f), new Vector3(0.90f, 0.38f, 0.008f), marqueeFaceMat);
            // Stored so the panel tint can be recomputed when the neon colour changes.
            visuals.MarqueeFaceRenderer = marqueeFace.GetComponent<MeshRenderer>();

            // The border glows at 1.2 times its base, weaker than the side ribs' 2.2 factor.
            var marqueeBorder = CreateCabinetMaterial(neonDefault, neonDefault * 1.2f);
            // The bars are laid at z 0.236 along the panel edges: top and bottom at y ±0.186, left
            // and right at x ±0.446, just inside the 0.90 by 0.38 face.
            var borderTop = CreateChildPrimitive(marqueeSection, "Marquee_Border_Top", PrimitiveType.Cube, new Vector3(0f, 0.186f, 0.236f), new Vector3(0.89f, 0.008f, 0.008f), marqueeBorder);
            var borderBtm = CreateChildPrimitive(marqueeSection, "Marquee_Border_Btm", PrimitiveType.Cube, new Vector3(0f, -0.186f, 0.236f), new Vector3(0.89f, 0.008f, 0.008f), marqueeBorder);
            var borderLeft = CreateChildPrimitive(marqueeSection, "Marquee_Border_Left", PrimitiveType.Cube, new Vector3(-0.446f, 0f, 0.236f), new Vector3(0.008f, 0.38f, 0.008f), marqueeBorder);
            var borderRight = CreateChildPrimitive(marqueeSection, "Marquee_Border_Right", PrimitiveType.Cube, new Vector3(0.446f, 0f, 0.236f), new Vector3(0.008f, 0.38f, 0.008f), marqueeBorder);
            // Array order is top, bottom, left, right.
            visuals.MarqueeBorderRenderers = new Renderer[] { borderTop.GetComponent<MeshRenderer>(), borderBtm.GetComponent<MeshRenderer>(), borderLeft.GetComponent<MeshRenderer>(), borderRight.GetComponent<MeshRenderer>() };

            // Marquee TMP Text
            var textObj = new GameObject("Marquee_Text", typeof(RectTransform));
            // RectTransform is requested at creation, which TextMeshPro uses for its text box.
            textObj.transform.SetParent(marqueeSection.transform, false);
            // z 0.242 puts the text in front of the face panel (0.237) and the border bars.
            textObj.transform.localPosition = new Vector3(0f, 0f, 0.242f);
            // Rotated 180° about Y so the text faces the same +z side as the panel.
            textObj.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
            textObj.transform.localScale = Vector3.one;

            var marqueeTMP = textObj.AddComponent<TextMeshPro>();
            // If no game font is returned, the component keeps TextMeshPro's default font.
            TMP_FontAsset f = TerminalUIManager.GetGameTMPFont();
            if (f != null)
            {
                marqueeTMP.font = f;
            }
            marqueeTMP.text = "ARCADE";
            marqueeTMP.alignment = TextAlignmentOptions.Center;
            // Auto-sizing and wrapping are off and overflow is allowed, so the size is fitted by
            // hand below instead.
            marqueeTMP.enableAutoSizing = false;
            marqueeTMP.enableWordWrapping = false;
            marqueeTMP.overflowMode = TextOverflowModes.Overflow;
            marqueeTMP.color = neonDefault;
            marqueeTMP.faceColor = neonDefault;
            marqueeTMP.outlineColor = new Color32(10, 10, 15, 255);

            RectTransform rect = textObj.GetComponent<RectTransform>();
            rect.sizeDelta = new Vector2(0.85f, 0.35f);
            marqueeTMP.fontSize = 2.4f;
            // Rebuilds the mesh so preferredWidth reflects the current text and the 2.4 size
            // before it is measured.
            marqueeTMP.ForceMeshUpdate();
            // Guards against a near-zero width, for example when no glyphs were laid out, which
            // would blow up the division.
            if (marqueeTMP.preferredWidth > 0.05f)
            {
                float targetWidth = 0.72f;
                // Scales the size linearly toward a 0.72 width and then clamps it to 1.2 to 3.2;
                // if "ARCADE" measures 0.9 wide at 2.4, the new size is 2.4 * 0.72 / 0.9 = 1.92.
                marqueeTMP.fontSize = Mathf.Clamp(marqueeTMP.fontSize * (targetWidth / marqueeTMP.preferredWidth), 1.2f, 3.2f);
                // Rebuilds again so the mesh matches the adjusted size.
                marqueeTMP.ForceMeshUpdate();
            }
            
            // Works on a copy of the font material so configuring the marquee's glow does not
            // change the font asset's shared material used by other text.
            var textMat = new Material(marqueeTMP.fontMaterial);
            marqueeTMP.fontMaterial = textMat;
            ArcadeCabinetVisuals.ConfigureMarqueeTMPMaterial(textMat, neonDefault);
            visuals.MarqueeTextMesh = marqueeTMP;

            // Marquee inward point light
            var lightObj = new GameObject("Neon_PointLight");
            // The light is 0.45 in front of the marquee in its tilted space, lighting the front of
            // the cabinet in the neon colour.
            lightObj.transform.SetParent(marqueeSection.transform, false);
            lightObj.transform.localPosition = new Vector3(0f, 0f, 0.45f);
            var ptLight = lightObj.AddComponent<Light>();
            ptLight.type = LightType.Point;
            ptLight.range = 3.5f;
            ptLight.intensity = 0.65f;
            ptLight.color = neonDefault;
            // Shadows are off for this light, as they are for the screen light.
            ptLight.shadows = LightShadows.None;
            visuals.MarqueeLight = ptLight;

            // Speaker Section
            var speakerSection = new GameObject("Speaker_Section");
            speakerSection.transform.SetParent(templateRoot.transform, false);
            // The speaker strip sits just under the marquee section (y 2.22 against 2.78) and in
            // front of the spine.
            speakerSection.transform.localPosition = new Vector3(0f, 2.22f, 0.18f);
            speakerSection.transform.localScale = Vector3.one;

            CreateChildPrimitive(speakerSection, "Speaker_Grille_Plate", PrimitiveType.Cube, Vector3.zero, new Vector3(0.86f, 0.075f, 0.10f), base_PaintMat);
            // Three dark slots at y +0.02, 0 and -0.02 sit just in front of the grille plate's
            // face at z 0.05.
            CreateChildPrimitive(speakerSection, "Speaker_Slot_1", PrimitiveType.Cube, new Vector3(0f, 0.02f, 0.052f), new Vector3(0.60f, 0.01f, 0.008f), crtFrame_SlateMat);
            CreateChildPrimitive(speakerSection, "Speaker_Slot_2", PrimitiveType.Cube, new Vector3(0f, 0f, 0.052f), new Vector3(0.60f, 0.01f, 0.008f), crtFrame_SlateMat);
            CreateChildPrimitive(speakerSection, "Speaker_Slot_3", PrimitiveType.Cube, new Vector3(0f, -0.02f, 0.052f), new Vector3(0.60f, 0.01f, 0.008f), crtFrame_SlateMat);

            // CRT Section
            var crtSection = new GameObject("CRT_Section");
            crtSection.transform.SetParent(templateRoot.transform, false);
            crtSection.transform.localPosition = new Vector3(0f, 1.72f, 0.10f);
            // The CRT group tilts 15° about X, and the control deck below uses the same tilt.
            crtSection.transform.localRotation = Quaternion.Euler(15f, 0f, 0f);
            crtSection.transform.localScale = Vector3.one;

            // The housing uses card_RedVelvetMat, which holds the dark topStrip colour, and the
            // frame bars use the brass trim material.
            CreateChildPrimitive(crtSection, "CRT_Housing", PrimitiveType.Cube, Vector3.zero, new Vector3(0.86f, 0.60f, 0.18f), card_RedVelvetMat);
            CreateChildPrimitive(crtSection, "CRT_FrameTop", PrimitiveType.Cube, new Vector3(0f, 0.25f, 0.092f), new Vector3(0.70f, 0.025f, 0.015f), carpetTrimMat);
            CreateChildPrimitive(crtSection, "CRT_FrameBtm", PrimitiveType.Cube, new Vector3(0f, -0.25f, 0.092f), new Vector3(0.70f, 0.025f, 0.015f), carpetTrimMat);
            CreateChildPrimitive(crtSection, "CRT_FrameLeft", PrimitiveType.Cube, new Vector3(-0.33f, 0f, 0.092f), new Vector3(0.025f, 0.50f, 0.015f), carpetTrimMat);
            CreateChildPrimitive(crtSection, "CRT_FrameRight", PrimitiveType.Cube, new Vector3(0.33f, 0f, 0.092f), new Vector3(0.025f, 0.50f, 0.015f), carpetTrimMat);

            // A new screen texture is generated on every build; unlike the suit textures it is not
            // cached.
            var screenTex = CreateScreenTexture();
            // The emission is light blue, so the screen glows even where the texture is dark.
            var screenMat = CreateCabinetMaterial(Color.white, emission: new Color(0.45f, 0.75f, 0.95f), texture: screenTex);
            // The screen sits at z 0.094, in front of the housing face at 0.09, and inside the
            // brass frame, whose inner edges are at x ±0.3175 and y ±0.2375.
            var screenBody = CreateChildPrimitive(crtSection, "Screen_Display", PrimitiveType.Cube, new Vector3(0f, 0f, 0.094f), new Vector3(0.64f, 0.48f, 0.008f), screenMat);
            visuals.ScreenRenderer = screenBody.GetComponent<MeshRenderer>();

            var screenLightObj = new GameObject("Screen_Light");
            screenLightObj.transform.SetParent(crtSection.transform, false);
            // The light is 0.25 in front of the screen in the tilted CRT space, with a short 2.4
            // range.
            screenLightObj.transform.localPosition = new Vector3(0f, 0f, 0.25f);
            var ptScreenLight = screenLightObj.AddComponent<Light>();
            ptScreenLight.type = LightType.Point;
            ptScreenLight.range = 2.4f;
            ptScreenLight.intensity = 0.7f;
            ptScreenLight.color = new Color(0.35f, 0.7f, 0.95f);
            ptScreenLight.shadows = LightShadows.None;
            visuals.ScreenLight = ptScreenLight;

            // Control Deck Section
            var controlDeckSection = new GameObject("ControlDeck_Section");
            controlDeckSection.transform.SetParent(templateRoot.transform, false);
            // The deck sits on the body's deck step (y 1.18), 0.26 forward, tilted like the CRT so
            // its parts follow the slope.
            controlDeckSection.transform.localPosition = new Vector3(0f, 1.18f, 0.26f);
            controlDeckSection.transform.localRotation = Quaternion.Euler(15f, 0f, 0f);
            controlDeckSection.transform.localScale = Vector3.one;

            CreateChildPrimitive(controlDeckSection, "ControlDeck_Housing", PrimitiveType.Cube, Vector3.zero, new Vector3(0.90f, 0.12f, 0.38f), base_PaintMat);
            // The brass lip runs along the deck's front top edge (half-depth 0.19, half-height
            // 0.06).
            CreateChildPrimitive(controlDeckSection, "ControlDeck_FrontTrim", PrimitiveType.Cube, new Vector3(0f, 0.061f, 0.19f), new Vector3(0.91f, 0.018f, 0.018f), carpetTrimMat);

            // Base Mount Disc
            CreateChildPrimitive(controlDeckSection, "Joystick_BaseDisc", PrimitiveType.Cylinder, new Vector3(-0.22f, 0.0675f, 0.02f), new Vector3(0.065f, 0.0075f, 0.065f), crtFrame_SlateMat);

            // Rubber Dust Boot (Truncated Cone with a = 0.020m, b = 0.007m, h = 0.018m)
            CreateTruncatedCone(controlDeckSection, "Joystick_RubberBoot", 0.020f, 0.007f, 0.018f, new Vector3(-0.22f, 0.075f, 0.02f), crtFrame_SlateMat);

            // Ball-Joint Housing Pivot
            var jPivotObj = new GameObject("JoystickPivot");
            // Shaft and ball are parented to this empty pivot, so rotating JoystickPivot tilts
            // them together about the boot's base point; the disc and boot stay fixed on the deck.
            jPivotObj.transform.SetParent(controlDeckSection.transform, false);
            jPivotObj.transform.localPosition = new Vector3(-0.22f, 0.075f, 0.02f);
            // Shared with ArcadeCabinetVisuals, which receives this transform for moving the
            // stick.
            visuals.JoystickPivot = jPivotObj.transform;

            // Shaft / Stem (Raw Galvanized)
            CreateChildPrimitive(jPivotObj, "Joystick_Shaft", PrimitiveType.Cylinder, new Vector3(0f, 0.065f / 2f, 0f), new Vector3(0.012f, 0.065f / 2f, 0.012f), raw_GalvanizedMat);

            // Bakelite Ball
            var jBallMat = CreateCabinetMaterial(new Color(0.95f, 0.12f, 0.22f), new Color(0.6f, 0.06f, 0.08f));
            // Unity's cylinder primitive is 2 units tall, so the shaft's y scale of 0.0325 makes
            // it 0.065 tall, running from the pivot to y 0.065. The 0.04 ball centred at 0.082
            // therefore starts at 0.062 and caps the shaft top.
            var jBall = CreateChildPrimitive(jPivotObj, "Joystick_Ball", PrimitiveType.Sphere, new Vector3(0f, 0.082f, 0f), new Vector3(0.040f, 0.040f, 0.040f), jBallMat);
            visuals.JoystickBallRenderer = jBall.GetComponent<MeshRenderer>();

            // Filled in the order red, yellow, green, blue, play, and that order is kept in
            // ButtonRenderers.
            var switchRenderers = new List<Renderer>();
            
            // RGB Arcade Buttons & Bezels
            var rMatIdle = CreateCabinetMaterial(new Color(0.95f, 0.18f, 0.18f), new Color(1.0f, 0.20f, 0.20f));
            // Each bezel is a thin, wider dark cylinder under its button; the button cylinder
            // (height 2 * 0.022 = 0.044) stands above it on the deck top.
            CreateChildPrimitive(controlDeckSection, "Bezel_Red", PrimitiveType.Cylinder, new Vector3(0.13f, 0.063f, 0.07f), new Vector3(0.058f, 0.008f, 0.058f), crtFrame_SlateMat);
            // Red and yellow sit at z 0.07, green and blue at z -0.03, forming a 2 by 2 grid at x
            // 0.13 and 0.24 to the right of the joystick.
            var redBtn = CreateChildPrimitive(controlDeckSection, "Button_Red", PrimitiveType.Cylinder, new Vector3(0.13f, 0.072f, 0.07f), new Vector3(0.046f, 0.022f, 0.046f), rMatIdle);
            switchRenderers.Add(redBtn.GetComponent<MeshRenderer>());

            var yMatIdle = CreateCabinetMaterial(new Color(0.98f, 0.85f, 0.18f), new Color(1.0f, 0.85f, 0.20f));
            CreateChildPrimitive(controlDeckSection, "Bezel_Yellow", PrimitiveType.Cylinder, new Vector3(0.24f, 0.063f, 0.07f), new Vector3(0.058f, 0.008f, 0.058f), crtFrame_SlateMat);
            var yelBtn = CreateChildPrimitive(controlDeckSection, "Button_Yellow", PrimitiveType.Cylinder, new Vector3(0.24f, 0.072f, 0.07f), new Vector3(0.046f, 0.022f, 0.046f), yMatIdle);
            switchRenderers.Add(yelBtn.GetComponent<MeshRenderer>());

            var gMatIdle = CreateCabinetMaterial(new Color(0.18f, 0.95f, 0.35f), new Color(0.20f, 1.0f, 0.30f));
            CreateChildPrimitive(controlDeckSection, "Bezel_Green", PrimitiveType.Cylinder, new Vector3(0.13f, 0.063f, -0.03f), new Vector3(0.058f, 0.008f, 0.058f), crtFrame_SlateMat);
            var grnBtn = CreateChildPrimitive(controlDeckSection, "Button_Green", PrimitiveType.Cylinder, new Vector3(0.13f, 0.072f, -0.03f), new Vector3(0.046f, 0.022f, 0.046f), gMatIdle);
            switchRenderers.Add(grnBtn.GetComponent<MeshRenderer>());

            var bMatIdle = CreateCabinetMaterial(new Color(0.2f, 0.6f, 0.98f), new Color(0.20f, 0.6f, 1.0f));
            CreateChildPrimitive(controlDeckSection, "Bezel_Blue", PrimitiveType.Cylinder, new Vector3(0.24f, 0.063f, -0.03f), new Vector3(0.058f, 0.008f, 0.058f), crtFrame_SlateMat);
            var bluBtn = CreateChildPrimitive(controlDeckSection, "Button_Blue", PrimitiveType.Cylinder, new Vector3(0.24f, 0.072f, -0.03f), new Vector3(0.046f, 0.022f, 0.046f), bMatIdle);
            switchRenderers.Add(bluBtn.GetComponent<MeshRenderer>());

            // The play button's emission has channels above 1, making it the brightest button; it
            // sits at the deck centre with a brass bezel.
            var playMatIdle = CreateCabinetMaterial(new Color(0.98f, 0.9f, 0.4f), new Color(1.2f, 0.95f, 0.45f));
            CreateChildPrimitive(controlDeckSection, "Bezel_Play", PrimitiveType.Cylinder, new Vector3(0f, 0.064f, 0.02f), new Vector3(0.095f, 0.010f, 0.095f), carpetTrimMat);
            var playBtn = CreateChildPrimitive(controlDeckSection, "Button_Play", PrimitiveType.Cylinder, new Vector3(0f, 0.076f, 0.02f), new Vector3(0.078f, 0.026f, 0.078f), playMatIdle);
            switchRenderers.Add(playBtn.GetComponent<MeshRenderer>());

            // The play button's transform is kept separately, in addition to its renderer being
            // the last entry in ButtonRenderers.
            visuals.PlayButtonTransform = playBtn.transform;
            visuals.ButtonRenderers = switchRenderers.ToArray();

            // Coin Door & Scrap Slot Section
            var coinDoorSection = new GameObject("CoinDoor_Section");
            coinDoorSection.transform.SetParent(templateRoot.transform, false);
            // The coin door plate is centred on the belly front; at z 0.38 with a thickness of
            // 0.02 it stands just proud of the belly face at 0.40 minus its half depth.
            coinDoorSection.transform.localPosition = new Vector3(0f, 0.80f, 0.38f);
            coinDoorSection.transform.localScale = Vector3.one;

            CreateChildPrimitive(coinDoorSection, "CoinDoor_Plate", PrimitiveType.Cube, Vector3.zero, new Vector3(0.46f, 0.36f, 0.02f), crtFrame_SlateMat);
            var labelTex = CreateScrapLabelTexture();
            // No emission is passed, so the label is lit only by the scene and the cabinet's
            // lights.
            var labelMat = CreateCabinetMaterial(Color.white, null, labelTex);
            CreateChildPrimitive(coinDoorSection, "Scrap_LabelPlate", PrimitiveType.Cube, new Vector3(0.1f, 0.11f, 0.015f), new Vector3(0.10f, 0.028f, 0.006f), labelMat);
            var scrapGlowMat = CreateCabinetMaterial(new Color(1f, 0.65f, 0.15f), new Color(1.4f, 0.8f, 0.2f));
            // The glowing outline, the slit and the label all share x 0.1, stacked slightly
            // forward (z 0.015 to 0.018) of the door plate.
            CreateChildPrimitive(coinDoorSection, "Scrap_GlowOutline", PrimitiveType.Cube, new Vector3(0.1f, 0.04f, 0.016f), new Vector3(0.08f, 0.10f, 0.006f), scrapGlowMat);
            CreateChildPrimitive(coinDoorSection, "Scrap_SlotSlit", PrimitiveType.Cube, new Vector3(0.1f, 0.04f, 0.018f), new Vector3(0.014f, 0.065f, 0.006f), crtFrame_SlateMat);

            // The payout housing is parented to the root rather than a section; its cavity box is
            // set 0.05 further forward and uses the dark material.
            CreateChildPrimitive(templateRoot, "Payout_Housing", PrimitiveType.Cube, new Vector3(0f, 0.52f, 0.35f), new Vector3(0.44f, 0.20f, 0.16f), raw_GalvanizedMat);
            CreateChildPrimitive(templateRoot, "Payout_Cavity", PrimitiveType.Cube, new Vector3(0f, 0.52f, 0.40f), new Vector3(0.38f, 0.15f, 0.10f), crtFrame_SlateMat);

            // Returned inactive, so the template is neither rendered nor updated; the export
            // methods call SetActive(true) on their own copy.
            templateRoot.SetActive(false);
            return templateRoot;
        }

        /// <summary>
        /// Shared across calls; it holds either a real icon taken from a game InteractTrigger or
        /// the 1x1 clear fallback.
        /// </summary>
        private static Sprite _defaultHoverIcon;

        /// <summary>
        /// Returns a hover icon for interaction prompts, preferring one borrowed from any loaded
        /// InteractTrigger.
        /// </summary>
        public static Sprite GetDefaultHoverIcon()
        {
            // A cached sprite counts as valid only if its texture is wider than 1 pixel, so the
            // 1x1 fallback never passes this test and later calls keep searching until a real icon
            // is loaded.
            if (_defaultHoverIcon != null && _defaultHoverIcon.texture != null && _defaultHoverIcon.texture.width > 1)
                return _defaultHoverIcon;

            // Any exception during the search is swallowed and handled like finding nothing.
            try
            {
                // FindObjectsOfTypeAll also returns inactive objects and loaded assets, not only
                // active scene objects.
                var triggers = Resources.FindObjectsOfTypeAll<InteractTrigger>();
                foreach (var t in triggers)
                {
                    if (t != null && t.hoverIcon != null && t.hoverIcon.texture != null && t.hoverIcon.texture.width > 1)
                    {
                        _defaultHoverIcon = t.hoverIcon;
                        return _defaultHoverIcon;
                    }
                }
            }
            catch { }

            // The fallback sprite is created at most once; later failed searches return the same
            // fallback sprite.
            if (_defaultHoverIcon == null)
            {
                // A single transparent pixel gives a valid but invisible sprite instead of a null
                // icon.
                var tex = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                tex.SetPixel(0, 0, Color.clear);
                tex.Apply();
                _defaultHoverIcon = Sprite.Create(tex, new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
            }

            return _defaultHoverIcon;
        }

        /// <summary>
        /// Sets every interaction field the cabinet relies on: a press (not hold) prompt that can
        /// be reused indefinitely, is allowed while holding either item type, and shows the same
        /// icon whether enabled or disabled.
        /// </summary>
        private static void ConfigureInteractTrigger(InteractTrigger trigger)
        {
            if (trigger == null)
            {
                return;
            }

            // May return the transparent fallback if no game icon is loaded yet when the template
            // is built.
            var hoverIcon = GetDefaultHoverIcon();
            trigger.hoverTip = "[E] Play Arcade";
            trigger.hoverIcon = hoverIcon;
            trigger.disabledHoverIcon = hoverIcon;
            trigger.interactable = true;
            trigger.holdInteraction = false;
            // With touchTrigger false the player has to press the key; merely entering the volume
            // does nothing.
            trigger.touchTrigger = false;
            trigger.oneHandedItemAllowed = true;
            trigger.twoHandedItemAllowed = true;
            trigger.triggerOnce = false;
            // timeToHold is 0, matching holdInteraction being false.
            trigger.timeToHold = 0f;
        }

        /// <summary>
        /// Creates a primitive, strips its collider and places it under the parent in local space,
        /// so only the two box colliders added by BuildTerminalTemplate give the cabinet collision.
        /// </summary>
        public static GameObject CreateChildPrimitive(GameObject parent, string name, PrimitiveType type, Vector3 localPos, Vector3 localScale, Material material, Quaternion? localRot = null)
        {
            // CreatePrimitive adds a MeshFilter, MeshRenderer and matching collider, and the
            // collider is removed below.
            GameObject go = GameObject.CreatePrimitive(type);
            go.name = name;
            
            var col = go.GetComponent<Collider>();
            // Destroy defers removal until the end of the frame, so the collider still exists for
            // the rest of the current frame.
            if (col != null) UnityEngine.Object.Destroy(col);
            
            // worldPositionStays false makes the values below relative to the parent, including
            // any tilt of a section parent.
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = localPos;
            go.transform.localScale = localScale;
            // Rotation is changed only when one is given, so parts without one keep the identity
            // local rotation.
            if (localRot.HasValue) go.transform.localRotation = localRot.Value;
            
            var rend = go.GetComponent<MeshRenderer>();
            // With a null material the primitive keeps Unity's default material.
            if (rend != null && material != null)
            {
                rend.sharedMaterial = material;
            }
            return go;
        }

        /// <summary>
        /// Builds an open-ended cone frustum side wall (no top or bottom caps) from 24 segments and
        /// attaches it with its own MeshFilter and MeshRenderer. It starts at localPos and rises
        /// along local +y, so the boot call with radii 0.020 and 0.007 and height 0.018 tapers from
        /// a 0.04-wide base to a 0.014-wide top.
        /// </summary>
        public static GameObject CreateTruncatedCone(GameObject parent, string name, float bottomRadius, float topRadius, float height, Vector3 localPos, Material mat)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = localPos;

            int segments = 24;
            Mesh mesh = new Mesh();
            mesh.name = name + "_Mesh";

            // 25 vertices per ring, because the first angle is repeated at 2π so the seam has
            // separate vertices with u = 0 and u = 1; the bottom ring uses indices 0 to 24 and the
            // top ring 25 to 49.
            Vector3[] vertices = new Vector3[(segments + 1) * 2];
            Vector3[] normals = new Vector3[vertices.Length];
            Vector2[] uvs = new Vector2[vertices.Length];
            // Two triangles per segment at three indices each gives 24 * 6 = 144 entries.
            int[] triangles = new int[segments * 6];

            for (int i = 0; i <= segments; i++)
            {
                // For i from 0 to 24 the angle runs from 0 to 2π in steps of 15°.
                float angle = (float)i / segments * Mathf.PI * 2f;
                float x = Mathf.Cos(angle);
                float z = Mathf.Sin(angle);

                // Bottom vertex
                vertices[i] = new Vector3(x * bottomRadius, 0f, z * bottomRadius);
                // Normals point outward with a fixed 0.25 upward tilt before normalizing, roughly
                // facing up the slope, and are the same for top and bottom rings, so shading is
                // smooth around the wall.
                normals[i] = new Vector3(x, 0.25f, z).normalized;
                uvs[i] = new Vector2((float)i / segments, 0f);

                // Top vertex
                vertices[segments + 1 + i] = new Vector3(x * topRadius, height, z * topRadius);
                normals[segments + 1 + i] = new Vector3(x, 0.25f, z).normalized;
                uvs[segments + 1 + i] = new Vector2((float)i / segments, 1f);
            }

            int curTri = 0;
            for (int i = 0; i < segments; i++)
            {
                // Each quad links bottom vertices i and i+1 with their top counterparts, offset by
                // segments + 1 = 25.
                int p00 = i;
                int p01 = i + 1;
                int p10 = segments + 1 + i;
                int p11 = segments + 1 + i + 1;

                // Triangle winding for both halves of the quad follows the same order, so the
                // whole wall faces one way.
                triangles[curTri++] = p00;
                triangles[curTri++] = p10;
                triangles[curTri++] = p01;

                triangles[curTri++] = p01;
                triangles[curTri++] = p10;
                triangles[curTri++] = p11;
            }

            mesh.vertices = vertices;
            mesh.normals = normals;
            mesh.uv = uvs;
            mesh.triangles = triangles;
            // Bounds are recalculated because the vertices were assigned directly.
            mesh.RecalculateBounds();

            var mf = go.AddComponent<MeshFilter>();
            mf.sharedMesh = mesh;

            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = mat;

            return go;
        }

        /// <summary>
        /// Renders the marquee from three camera positions for each of two colour variants and
        /// writes six 1920x1080 PNGs named marquee_&lt;variant&gt;_&lt;view&gt;.png into outputDir.
        /// Errors are logged instead of thrown, and the template and camera are destroyed in every
        /// case.
        /// </summary>
        public static void ExportMarqueeScreenshots(string outputDir)
        {
            GameObject template = null;
            GameObject cameraObj = null;
            try
            {
                // Creates the output folder if it is missing; File.WriteAllBytes below would fail
                // without it.
                if (!Directory.Exists(outputDir))
                {
                    Directory.CreateDirectory(outputDir);
                }

                // A fresh template is built just for the capture and activated so its renderers
                // and lights draw.
                template = BuildTerminalTemplate();
                template.SetActive(true);
                var visuals = template.GetComponent<ArcadeCabinetVisuals>();

                cameraObj = new GameObject("MarqueeCaptureCamera");
                // The camera clears to a near-black solid colour so the glow is seen against a
                // plain background.
                var cam = cameraObj.AddComponent<Camera>();
                cam.clearFlags = CameraClearFlags.SolidColor;
                cam.backgroundColor = new Color(0.04f, 0.04f, 0.06f, 1f);
                cam.nearClipPlane = 0.05f;
                cam.farClipPlane = 40f;
                cam.fieldOfView = 48f;

                // Each tuple holds a name for the file, a neon colour and the index passed to
                // ApplyVariant.
                var colorVariants = new[]
                {
                    ("term0_pink", new Color(1.0f, 0.15f, 0.53f, 1f), 0),
                    ("term1_cyan", new Color(0.0f, 0.94f, 1.0f, 1f), 1)
                };

                // The template root is new and sits at the world origin with no rotation, so this
                // world target equals the marquee section's local position.
                Vector3 targetPos = new Vector3(0f, 2.78f, 0.22f);
                var cameraPositions = new[]
                {
                    ("front_2m", new Vector3(0f, 2.78f, 2.22f), targetPos),
                    ("front_5m", new Vector3(0f, 2.78f, 5.22f), targetPos),
                    ("angle30_2.5m", new Vector3(1.25f, 2.78f, 2.385f), targetPos)
                };

                int resWidth = 1920;
                int resHeight = 1080;

                foreach (var cVar in colorVariants)
                {
                    if (visuals != null)
                    {
                        // Colours are applied once per variant, before all of that variant's views
                        // are rendered.
                        visuals.ApplyVariant(cVar.Item3, cVar.Item2);
                    }

                    foreach (var camPos in cameraPositions)
                    {
                        cam.transform.position = camPos.Item2;
                        cam.transform.LookAt(camPos.Item3);

                        // A temporary target with a 24-bit depth buffer is taken from Unity's pool
                        // and returned after each shot.
                        var rt = RenderTexture.GetTemporary(resWidth, resHeight, 24, RenderTextureFormat.ARGB32);
                        cam.targetTexture = rt;
                        cam.Render();

                        // ReadPixels copies from the currently active render texture, so the
                        // camera's target has to be made active first.
                        RenderTexture.active = rt;
                        var capture = new Texture2D(resWidth, resHeight, TextureFormat.RGB24, false);
                        capture.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);
                        capture.Apply();

                        // Resetting the active target before encoding leaves the default render
                        // target as it was before this shot.
                        RenderTexture.active = null;
                        byte[] bytes = capture.EncodeToPNG();
                        // The CPU-side copy is destroyed as soon as its PNG bytes exist, so one
                        // capture texture is alive at a time.
                        UnityEngine.Object.Destroy(capture);
                        RenderTexture.ReleaseTemporary(rt);

                        string fileName = $"marquee_{cVar.Item1}_{camPos.Item1}.png";
                        string filePath = Path.Combine(outputDir, fileName);
                        File.WriteAllBytes(filePath, bytes);
                        Plugin.Logger?.LogInfo($"Exported verification screenshot: {fileName}");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one while building the template or writing a file, stops
                // the remaining captures and is only logged.
                Plugin.Logger?.LogError($"ExportMarqueeScreenshots failed: {ex}");
            }
            finally
            {
                // Runs after success or failure and removes both objects this method created.
                if (cameraObj != null) UnityEngine.Object.Destroy(cameraObj);
                if (template != null) UnityEngine.Object.Destroy(template);
            }
        }

        /// <summary>
        /// Captures the side neon, frame and art from four views for each of two colour variants,
        /// eight PNGs named sidetrim_&lt;variant&gt;_&lt;view&gt;.png, with the same render, read
        /// back, encode and cleanup sequence as the marquee export.
        /// </summary>
        public static void ExportSideTrimScreenshots(string outputDir)
        {
            GameObject template = null;
            GameObject cameraObj = null;
            try
            {
                if (!Directory.Exists(outputDir))
                {
                    Directory.CreateDirectory(outputDir);
                }

                template = BuildTerminalTemplate();
                template.SetActive(true);
                var visuals = template.GetComponent<ArcadeCabinetVisuals>();

                cameraObj = new GameObject("SideTrimCaptureCamera");
                var cam = cameraObj.AddComponent<Camera>();
                cam.clearFlags = CameraClearFlags.SolidColor;
                cam.backgroundColor = new Color(0.04f, 0.04f, 0.06f, 1f);
                cam.nearClipPlane = 0.05f;
                cam.farClipPlane = 40f;
                cam.fieldOfView = 48f;

                var colorVariants = new[]
                {
                    ("term0_pink", new Color(1.0f, 0.15f, 0.53f, 1f), 0),
                    ("term1_cyan", new Color(0.0f, 0.94f, 1.0f, 1f), 1)
                };

                // The side views sit 2.2 m out at the art panel's centre height (1.76); the
                // close-up aims at (-0.49, 1.18, 0.45), the left rib line near the deck step front
                // corner.
                var cameraPositions = new[]
                {
                    ("side_left_2m", new Vector3(-2.2f, 1.76f, 0f), new Vector3(0f, 1.76f, 0f)),
                    ("side_right_2m", new Vector3(2.2f, 1.76f, 0f), new Vector3(0f, 1.76f, 0f)),
                    ("three_quarter_5m", new Vector3(3.5f, 2.2f, 3.5f), new Vector3(0f, 1.6f, 0f)),
                    ("corner_closeup", new Vector3(-0.95f, 1.3f, 0.75f), new Vector3(-0.49f, 1.18f, 0.45f))
                };

                int resWidth = 1920;
                int resHeight = 1080;

                foreach (var cVar in colorVariants)
                {
                    if (visuals != null)
                    {
                        visuals.ApplyVariant(cVar.Item3, cVar.Item2);
                    }

                    foreach (var camPos in cameraPositions)
                    {
                        cam.transform.position = camPos.Item2;
                        cam.transform.LookAt(camPos.Item3);

                        var rt = RenderTexture.GetTemporary(resWidth, resHeight, 24, RenderTextureFormat.ARGB32);
                        cam.targetTexture = rt;
                        cam.Render();

                        RenderTexture.active = rt;
                        var capture = new Texture2D(resWidth, resHeight, TextureFormat.RGB24, false);
                        capture.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);
                        capture.Apply();

                        RenderTexture.active = null;
                        byte[] bytes = capture.EncodeToPNG();
                        UnityEngine.Object.Destroy(capture);
                        RenderTexture.ReleaseTemporary(rt);

                        // The file name prefix differs from the other exports, so all three can
                        // share one output folder without overwriting each other.
                        string fileName = $"sidetrim_{cVar.Item1}_{camPos.Item1}.png";
                        string filePath = Path.Combine(outputDir, fileName);
                        File.WriteAllBytes(filePath, bytes);
                        Plugin.Logger?.LogInfo($"Exported verification screenshot: {fileName}");
                    }
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger?.LogError($"ExportSideTrimScreenshots failed: {ex}");
            }
            finally
            {
                if (cameraObj != null) UnityEngine.Object.Destroy(cameraObj);
                if (template != null) UnityEngine.Object.Destroy(template);
            }
        }

        /// <summary>
        /// Captures close-ups of the joystick for each of two colour variants, six PNGs named
        /// joystick_&lt;variant&gt;_&lt;view&gt;.png, framing views around the ball's world
        /// position.
        /// </summary>
        public static void ExportJoystickScreenshots(string outputDir)
        {
            GameObject template = null;
            GameObject cameraObj = null;
            try
            {
                if (!Directory.Exists(outputDir))
                {
                    Directory.CreateDirectory(outputDir);
                }

                template = BuildTerminalTemplate();
                template.SetActive(true);
                var visuals = template.GetComponent<ArcadeCabinetVisuals>();

                cameraObj = new GameObject("JoystickCaptureCamera");
                var cam = cameraObj.AddComponent<Camera>();
                cam.clearFlags = CameraClearFlags.SolidColor;
                cam.backgroundColor = new Color(0.04f, 0.04f, 0.06f, 1f);
                // The near and far planes are tighter than in the other exports because the
                // cameras sit within half a metre of the small joystick.
                cam.nearClipPlane = 0.01f;
                cam.farClipPlane = 20f;
                cam.fieldOfView = 45f;

                var colorVariants = new[]
                {
                    ("term0_pink", new Color(1.0f, 0.15f, 0.53f, 1f), 0),
                    ("term1_cyan", new Color(0.0f, 0.94f, 1.0f, 1f), 1)
                };

                // Finds the ball by its path under the control deck; the path must follow the
                // object names given in BuildTerminalTemplate.
                var ballTransform = template.transform.Find("ControlDeck_Section/JoystickPivot/Joystick_Ball");
                // If the path no longer resolves, a fixed point is used instead of the ball's
                // position.
                Vector3 p = ballTransform != null ? ballTransform.position : new Vector3(-0.22f, 1.25f, 0.28f);

                // Each view is offset from the ball, 0.42 in front, 0.42 to the left and 0.48
                // above, and looks back at it.
                var cameraPositions = new[]
                {
                    ("front_closeup", p + new Vector3(0f, 0.06f, 0.42f), p),
                    ("side_left_closeup", p + new Vector3(-0.42f, 0.06f, 0f), p),
                    ("top_down_clearance", p + new Vector3(0f, 0.48f, 0f), p)
                };

                int resWidth = 1920;
                int resHeight = 1080;

                foreach (var cVar in colorVariants)
                {
                    if (visuals != null)
                    {
                        visuals.ApplyVariant(cVar.Item3, cVar.Item2);
                    }

                    foreach (var camPos in cameraPositions)
                    {
                        cam.transform.position = camPos.Item2;
                        cam.transform.LookAt(camPos.Item3);

                        var rt = RenderTexture.GetTemporary(resWidth, resHeight, 24, RenderTextureFormat.ARGB32);
                        cam.targetTexture = rt;
                        cam.Render();

                        RenderTexture.active = rt;
                        var capture = new Texture2D(resWidth, resHeight, TextureFormat.RGB24, false);
                        capture.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);
                        capture.Apply();

                        RenderTexture.active = null;
                        byte[] bytes = capture.EncodeToPNG();
                        UnityEngine.Object.Destroy(capture);
                        RenderTexture.ReleaseTemporary(rt);

                        string fileName = $"joystick_{cVar.Item1}_{camPos.Item1}.png";
                        string filePath = Path.Combine(outputDir, fileName);
                        File.WriteAllBytes(filePath, bytes);
                        Plugin.Logger?.LogInfo($"Exported verification screenshot: {fileName}");
                    }
                }
            }
            catch (Exception ex)
            {
                Plugin.Logger?.LogError($"ExportJoystickScreenshots failed: {ex}");
            }
            finally
            {
                if (cameraObj != null) UnityEngine.Object.Destroy(cameraObj);
                if (template != null) UnityEngine.Object.Destroy(template);
            }
        }



        /// <summary>
        /// Makes a new material per call, first trying HDRP/Lit and then HDRP/Unlit (each by
        /// Shader.Find, then by scanning loaded shaders), next any non-error shader already used by
        /// a scene MeshRenderer, and finally Standard. Colour, texture and emission are written
        /// under every property name the chosen shader might use.
        /// </summary>
        public static Material CreateCabinetMaterial(Color color, Color? emission = null, Texture2D texture = null)
        {
            // Shader.Find only returns shaders that are loaded or included in the build, so the
            // scan below can still find one that is loaded but not found here.
            Shader s = Shader.Find("HDRP/Lit");
            if (s == null)
            {
                // Fallback to search in all loaded shaders
                foreach (var shader in Resources.FindObjectsOfTypeAll<Shader>())
                {
                    if (shader != null && shader.name == "HDRP/Lit")
                    {
                        s = shader;
                        break;
                    }
                }
            }
            if (s == null)
            {
                s = Shader.Find("HDRP/Unlit");
            }
            if (s == null)
            {
                // Search all loaded shaders for unlit
                foreach (var shader in Resources.FindObjectsOfTypeAll<Shader>())
                {
                    if (shader != null && shader.name == "HDRP/Unlit")
                    {
                        s = shader;
                        break;
                    }
                }
            }
            if (s == null)
            {
                // Grab any working shader from active meshes
                foreach (var rend in UnityEngine.Object.FindObjectsOfType<MeshRenderer>())
                {
                    if (rend.sharedMaterial != null && rend.sharedMaterial.shader != null && !rend.sharedMaterial.shader.name.Contains("Error"))
                    {
                        s = rend.sharedMaterial.shader;
                        break;
                    }
                }
            }
            if (s == null)
            {
                s = Shader.Find("Standard");
            }

            // Base colour goes into the generic colour and into _BaseColor, _Color and
            // _UnlitColor, whichever the chosen shader has.
            Material m = new Material(s);
            m.color = color;
            if (m.HasProperty("_BaseColor"))
                m.SetColor("_BaseColor", color);
            if (m.HasProperty("_Color"))
                m.SetColor("_Color", color);
            if (m.HasProperty("_UnlitColor"))
                m.SetColor("_UnlitColor", color);

            // The texture goes into mainTexture and into the HDRP and built-in texture slots when
            // present; with a null texture the shader's default stays.
            if (texture != null)
            {
                m.mainTexture = texture;
                if (m.HasProperty("_BaseColorMap"))
                    m.SetTexture("_BaseColorMap", texture);
                if (m.HasProperty("_MainTex"))
                    m.SetTexture("_MainTex", texture);
            }

            // When an emission colour is given, both emission keywords are enabled and the
            // intensity settings are applied before the colour is written to every emissive colour
            // property the shader has.
            if (emission.HasValue)
            {
                m.EnableKeyword("_EMISSION");
                m.EnableKeyword("_EMISSIVE_COLOR_MAP");
                if (m.HasProperty("_UseEmissiveIntensity"))
                    m.SetFloat("_UseEmissiveIntensity", 1f);
                if (m.HasProperty("_EmissiveIntensityUnit"))
                    m.SetInt("_EmissiveIntensityUnit", 0); // 0 = Luminance (nits)
                if (m.HasProperty("_EmissiveIntensity"))
                    m.SetFloat("_EmissiveIntensity", 2.0f); // 2.0 nits earthy glow
                if (m.HasProperty("_EmissiveColor"))
                    m.SetColor("_EmissiveColor", emission.Value);
                if (m.HasProperty("_EmissiveColorLDR"))
                    m.SetColor("_EmissiveColorLDR", emission.Value);
                if (m.HasProperty("_EmissionColor"))
                    m.SetColor("_EmissionColor", emission.Value);
            }

            return m;
        }

        /// <summary>
        /// Draws a 128x128 point-filtered screen image in a pixel array: a dark fill, a cyan
        /// border, three gold-edged reels with symbols, two bars, then dimmed scanlines. Indexing
        /// is y * w + x with y = 0 as the bottom row, the layout SetPixels expects.
        /// </summary>
        public static Texture2D CreateScreenTexture()
        {
            int w = 128;
            int h = 128;
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Point;
            var pixels = new Color[w * h];
            Color dark = new Color(0.04f, 0.05f, 0.08f, 1f);
            Color neonCyan = new Color(0.2f, 0.85f, 0.95f, 1f);
            Color brassyGold = new Color(0.98f, 0.82f, 0.22f, 1f);
            Color vibrantRed = new Color(0.95f, 0.18f, 0.22f, 1f);
            Color slotFace = new Color(0.08f, 0.10f, 0.14f, 1f);
            
            // Fills every pixel first so later shapes are drawn over a known background.
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    pixels[y * w + x] = dark;

            // Border lines are 2 pixels thick and inset 4: bottom rows 4-5, top rows 122-123, left
            // columns 4-5 and right columns 122-123.
            DrawRect(pixels, w, 4, 4, w - 8, 2, neonCyan);
            DrawRect(pixels, w, 4, h - 6, w - 8, 2, neonCyan);
            DrawRect(pixels, w, 4, 4, 2, h - 8, neonCyan);
            DrawRect(pixels, w, w - 6, 4, 2, h - 8, neonCyan);

            // Three 28x34 windows start at x 14, 50 and 86, leaving an 8-pixel gap between them
            // and covering rows 56 to 89.
            int slotWidth = 28;
            int slotHeight = 34;
            int slotY = 56;
            int[] xPositions = { 14, 50, 86 };

            for (int i = 0; i < 3; i++)
            {
                int xPos = xPositions[i];
                // Each window is filled with slotFace, then given a 1-pixel gold edge on all four
                // sides.
                DrawRect(pixels, w, xPos, slotY, slotWidth, slotHeight, slotFace);
                DrawRect(pixels, w, xPos, slotY, slotWidth, 1, brassyGold);
                DrawRect(pixels, w, xPos, slotY + slotHeight - 1, slotWidth, 1, brassyGold);
                DrawRect(pixels, w, xPos, slotY, 1, slotHeight, brassyGold);
                DrawRect(pixels, w, xPos + slotWidth - 1, slotY, 1, slotHeight, brassyGold);
            }

            // The seven starts at (21, 62); the star and diamond are centred at (64, 73) and (100,
            // 73), the middle of the second and third windows.
            DrawLuckySeven(pixels, w, xPositions[0] + 7, slotY + 6, vibrantRed);
            DrawStar(pixels, w, xPositions[1] + 14, slotY + 17, 8, brassyGold);
            DrawDiamond(pixels, w, xPositions[2] + 14, slotY + 17, 9, neonCyan);

            // A dark bar across rows 102-113 near the top, with a gold line on rows 106-107.
            DrawRect(pixels, w, 20, 102, 88, 12, slotFace);
            DrawRect(pixels, w, 24, 106, 80, 2, brassyGold);

            // A brown band on rows 14-39 near the bottom, with gold edges on rows 14 and 39, a
            // gold bar on rows 26-31 and a cyan bar on rows 18-22.
            DrawRect(pixels, w, 10, 14, 108, 26, new Color(0.18f, 0.08f, 0.02f, 1f));
            DrawRect(pixels, w, 10, 14, 108, 1, brassyGold);
            DrawRect(pixels, w, 10, 39, 108, 1, brassyGold);
            DrawRect(pixels, w, 16, 26, 96, 6, brassyGold);
            DrawRect(pixels, w, 22, 18, 84, 5, neonCyan);

            // Every third row from row 0 is scaled by 0.82; Color times float scales alpha as
            // well, so those rows end with alpha 0.82.
            for (int y = 0; y < h; y += 3)
                for (int x = 0; x < w; x++)
                    pixels[y * w + x] *= 0.82f;

            tex.SetPixels(pixels);
            tex.Apply();
            return tex;
        }

        /// <summary>
        /// Draws a 64x16 gold label with a 1-pixel dark border and a dark bar, then overlays a gold
        /// line inside the bar.
        /// </summary>
        public static Texture2D CreateScrapLabelTexture()
        {
            int w = 64;
            int h = 16;
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Point;
            var pixels = new Color[w * h];
            Color scrapGold = new Color(0.88f, 0.72f, 0.22f, 1f);
            Color darkText = new Color(0.12f, 0.10f, 0.05f, 1f);

            for (int i = 0; i < pixels.Length; i++) pixels[i] = scrapGold;

            DrawRect(pixels, w, 0, 0, w, 1, darkText);
            DrawRect(pixels, w, 0, h - 1, w, 1, darkText);
            DrawRect(pixels, w, 0, 0, 1, h, darkText);
            DrawRect(pixels, w, w - 1, 0, 1, h, darkText);

            // The dark bar covers x 12-51 and rows 5-10; the gold line at x 14-49, rows 7-8,
            // leaves a 2-pixel dark rim around it at the sides and top and bottom.
            DrawRect(pixels, w, 12, 5, 40, 6, darkText);
            DrawRect(pixels, w, 14, 7, 36, 2, scrapGold);

            tex.SetPixels(pixels);
            tex.Apply();
            return tex;
        }

        /// <summary>
        /// Built on first use and shared by every caller and every build.
        /// </summary>
        private static Texture2D[] cachedSuitTextures = null;

        /// <summary>
        /// Returns one of four cached suit textures, building all four the first time; the index
        /// wraps, so -5 becomes 5 % 4 = 1.
        /// </summary>
        public static Texture2D GetSuitTexture(int suitIndex)
        {
            if (cachedSuitTextures == null)
            {
                cachedSuitTextures = new Texture2D[4];
                for (int i = 0; i < 4; i++)
                {
                    cachedSuitTextures[i] = CreateSuitTexture(i);
                }
            }
            return cachedSuitTextures[Mathf.Abs(suitIndex) % 4];
        }

        /// <summary>
        /// Draws one 256x256 suit image: each pixel gets cream white if it lies in the shape's
        /// core, dark ink if in its outline, and keeps the dark fill otherwise. Every shape is
        /// mirror-symmetric about y = 128 because tests use dyAbs, and indices 0, 1 and 2 have
        /// their own shapes while any other value falls through to the diamond formula.
        /// </summary>
        public static Texture2D CreateSuitTexture(int suitIndex)
        {
            int w = 256;
            int h = 256;
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Point;
            var pixels = new Color[w * h];
            Color dark = new Color(0.04f, 0.04f, 0.06f, 1f);
            Color creamWhite = new Color(0.96f, 0.9f, 0.68f, 1f);
            Color darkInk = new Color(0.06f, 0.03f, 0.04f, 1f);

            for (int i = 0; i < pixels.Length; i++) pixels[i] = dark;

            int cx = 128;
            int cy = 128;

            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    // Only the distance from the centre row is used, which is what mirrors every
                    // shape about y = 128.
                    int dyAbs = Mathf.Abs(y - cy);
                    bool isCORE = false;
                    bool isOutline = false;

                    if (suitIndex == 0)
                    {
                        // Index 0: two discs of radius 34 centred at x 156 and y offsets ±34,
                        // keeping only their x >= 156 halves, with an outline radius of 38.
                        int dy2 = Mathf.Abs(dyAbs - 34);
                        int dx2 = x - 156;
                        bool isRightLobe = (dy2 * dy2 + dx2 * dx2 <= 34 * 34) && (x >= 156);
                        bool isRightOutline = (dy2 * dy2 + dx2 * dx2 <= 38 * 38) && (x >= 156);

                        // A tail joins the discs from x 62 to 156, whose half-height shrinks from
                        // 68 at x 156 to 0 at x 62; at x 109, t = 0.5 and the half-height is 68 *
                        // (1 - 0.5^0.85), about 30.
                        float tTail = Mathf.Clamp01((156 - x) / 94.0f);
                        float dynHalfHTail = 68f * (1.0f - Mathf.Pow(tTail, 0.85f));
                        bool isTailCore = x >= 62 && x < 156 && dyAbs <= dynHalfHTail;
                        bool isTailOutline = x >= 58 && x < 156 && dyAbs <= dynHalfHTail + 4f;

                        isCORE = isRightLobe || isTailCore;
                        isOutline = isRightOutline || isTailOutline;
                    }
                    else if (suitIndex == 1)
                    {
                        // Index 1: a wedge from x 115 to 194 whose half-height grows from 0 at x
                        // 194 to 66 at x 115, with a 4-pixel outline.
                        float t = Mathf.Clamp01((194 - x) / 79.0f);
                        float dynHalfHDiag = 66f * (1.0f - Mathf.Pow(1.0f - t, 0.85f));
                        bool isRightCore = x >= 115 && x <= 194 && dyAbs <= dynHalfHDiag;
                        bool isRightOutline = x >= 115 && x <= 198 && dyAbs <= dynHalfHDiag + 4f;

                        // Two radius-33 discs centred at x 115 and y offsets ±33, kept only
                        // between x 82 and 115, round off the wide end of the wedge.
                        int dy2 = Mathf.Abs(dyAbs - 33);
                        int dx2 = x - 115;
                        bool isLeftLobe = (dy2 * dy2 + dx2 * dx2 <= 33 * 33) && (x <= 115 && x >= 82);
                        bool isLeftOutline = (dy2 * dy2 + dx2 * dx2 <= 37 * 37) && (x <= 115 && x >= 78);

                        // A heel from x 58 to 92 flares from half-height 8 at x 92 to 8 + 22 = 30
                        // at x 58.
                        float tHeel = Mathf.Clamp01((92 - x) / 34.0f);
                        float dynHalfHHeel = 8f + 22f * (tHeel * tHeel);
                        bool isHeelCore = x >= 58 && x <= 92 && dyAbs <= dynHalfHHeel;
                        bool isHeelOutline = x >= 54 && x <= 94 && dyAbs <= dynHalfHHeel + 4f;

                        isCORE = isRightCore || isLeftLobe || isHeelCore;
                        isOutline = isRightOutline || isLeftOutline || isHeelOutline;
                    }
                    else if (suitIndex == 2)
                    {
                        // Index 2: a radius-28 disc at (158, 128) and two more at x 120 with y
                        // offsets ±32, each with an outline radius of 32.
                        int dx2 = x - 158;
                        bool isRightLobe = (dyAbs * dyAbs + dx2 * dx2 <= 28 * 28);
                        bool isRightOutline = (dyAbs * dyAbs + dx2 * dx2 <= 32 * 32);

                        int dy3 = Mathf.Abs(dyAbs - 32);
                        int dx4 = x - 120;
                        bool isLeftLobe = (dy3 * dy3 + dx4 * dx4 <= 28 * 28);
                        bool isLeftOutline = (dy3 * dy3 + dx4 * dx4 <= 32 * 32);

                        // A rectangle over x 116-145 and dyAbs up to 24 fills the gap between the
                        // discs; it counts as core only and has no outline of its own.
                        bool isNotch = (dyAbs <= 24 && x >= 116 && x <= 145);

                        // A tail from x 58 to 118 widens from half-height 7 at x 118 to 7 + 24 =
                        // 31 at x 58.
                        float t = Mathf.Clamp01((118 - x) / 60.0f);
                        float dynHalfHHTail = 7f + 24f * (t * t);
                        bool isTailCore = x >= 58 && x <= 118 && dyAbs <= dynHalfHHTail;
                        bool isTailOutline = x >= 54 && x <= 120 && dyAbs <= dynHalfHHTail + 4f;

                        isCORE = isRightLobe || isLeftLobe || isNotch || isTailCore;
                        isOutline = isRightOutline || isLeftOutline || isTailOutline;
                    }
                    else
                    {
                        // Any other index draws a diamond with a half-height of 52 and a
                        // half-width of 74 around the centre, with an outline band up to 1.08
                        // times that size.
                        float eval = dyAbs / 52.0f + Mathf.Abs(x - cx) / 74.0f;
                        isCORE = eval <= 1.0f;
                        isOutline = eval > 1.0f && eval <= 1.08f;
                    }

                    // Constant 14px Jewel Eyes
                    int dxFixed1 = Mathf.Abs(x - 224);
                    int dxFixed2 = Mathf.Abs(x - 32);
                    int dxMin = Mathf.Min(dxFixed1, dxFixed2);
                    float eye = dyAbs / 8.0f + dxMin / 14.0f;
                    bool isEyeCORE = eye <= 1.0f || (dyAbs * dyAbs + dxMin * dxMin <= 9);
                    bool isEyeOutline = eye <= 1.35f;

                    // Eye core always wins over the suit's outline; an eye outline only adds ink
                    // where the suit has no core.
                    if (isEyeCORE)
                    {
                        isCORE = true;
                        isOutline = false;
                    }
                    else if (isEyeOutline && !isCORE)
                    {
                        isOutline = true;
                    }

                    if (isCORE)
                    {
                        // The index is x * h + y, so the shape's x coordinate becomes the texture
                        // row and y the column; this stays in range only because w equals h.
                        pixels[x * h + y] = creamWhite;
                    }
                    else if (isOutline)
                    {
                        pixels[x * h + y] = darkInk;
                    }
                }
            }

            tex.SetPixels(pixels);
            tex.Apply();
            return tex;
        }

        /// <summary>
        /// Fills a clipped axis-aligned rectangle; the height comes from the array length divided
        /// by w, pixels outside the texture are skipped, and a zero or negative width or height
        /// draws nothing.
        /// </summary>
        private static void DrawRect(Color[] px, int w, int x0, int y0, int width, int height, Color color)
        {
            int h = px.Length / w;
            for (int y = y0; y < y0 + height; y++)
            {
                for (int x = x0; x < x0 + width; x++)
                {
                    if (x >= 0 && x < w && y >= 0 && y < h)
                    {
                        px[y * w + x] = color;
                    }
                }
            }
        }

        /// <summary>
        /// Fills pixels in the square within radius of the centre that lie inside the diamond dx +
        /// dy &lt;= radius or on 3-pixel-wide horizontal or vertical bands through the centre,
        /// clipping to the texture.
        /// </summary>
        private static void DrawStar(Color[] px, int w, int cx, int cy, int radius, Color color)
        {
            int h = px.Length / w;
            for (int y = cy - radius; y <= cy + radius; y++)
            {
                for (int x = cx - radius; x <= cx + radius; x++)
                {
                    int dx = Mathf.Abs(x - cx);
                    int dy = Mathf.Abs(y - cy);
                    if (dx + dy <= radius || (dx <= 1 && dy <= radius + 2) || (dy <= 1 && dx <= radius + 2))
                    {
                        if (x >= 0 && x < w && y >= 0 && y < h)
                        {
                            px[y * w + x] = color;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the filled diamond dx + dy &lt;= radius around the centre, clipped to the texture;
        /// a radius of 9 gives a shape 19 pixels across.
        /// </summary>
        private static void DrawDiamond(Color[] px, int w, int cx, int cy, int radius, Color color)
        {
            int h = px.Length / w;
            for (int y = cy - radius; y <= cy + radius; y++)
            {
                for (int x = cx - radius; x <= cx + radius; x++)
                {
                    int dx = Mathf.Abs(x - cx);
                    int dy = Mathf.Abs(y - cy);
                    if (dx + dy <= radius)
                    {
                        if (x >= 0 && x < w && y >= 0 && y < h)
                        {
                            px[y * w + x] = color;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws a 14x4 bar across rows y0+18 to y0+21, above the diagonal since row 0 is the
        /// bottom, then a 4-pixel-wide stroke on rows y0 to y0+17.
        /// </summary>
        private static void DrawLuckySeven(Color[] px, int w, int x0, int y0, Color color)
        {
            DrawRect(px, w, x0, y0 + 18, 14, 4, color);
            for (int i = 0; i < 18; i++)
            {
                // Integer division moves the stroke from x0+2 at i = 0 to x0+2+8 at i = 17 (17 * 8
                // / 17 = 8), so it slants up to the right toward the bar.
                int xOffset = x0 + 2 + ((i * 8) / 17);
                int yOffset = y0 + i;
                DrawRect(px, w, xOffset, yOffset, 4, 1, color);
            }
        }
    }
}
