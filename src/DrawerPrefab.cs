/*
 * Turns a chest prefab into a drawer piece: it strips the chest's visuals and colliders, builds a
 * marble cabinet from scaled copies of meshes taken from game prefabs, then adds a unit box
 * collider, eight snap points and a world-space canvas with a glow, halo, icon and count label for
 * each compartment. LoadParts fills the static mesh, material and sprite fields on the first
 * Build, and RenderIcon needs both those fields and the "New" child that Build creates. The
 * count-label helpers stand apart from this. PrepareCountText lazily copies the inventory's amount
 * font and material into shared fields, and ApplyCountColor, SyncCountAtlas and FitCounts keep
 * labels consistent.
 */
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace SimpleItemDrawer
{
    /// <summary>   Generated mesh for the item drawer: a cabinet with one compartment or two stacked ones. </summary>
    internal static class DrawerPrefab
    {
        /// <summary>
        /// Names given to the children created below: the canvas, its per-slot icon, halo and
        /// count, and the group holding the marble and iron frame parts.
        /// </summary>
        internal const string DisplayName = "ItemDrawerDisplay";
        internal const string IconName    = "Icon";
        internal const string HaloName    = "Halo";
        internal const string CountName   = "Count";
        internal const string FrameGroupName = "Frame";

        /// <summary>
        /// Rail thickness: the top rail at y 0.95 spans 0.9 to 1.0, the bottom rail at 0.05 spans 0
        /// to 0.1, and the side rails at x ±0.45 span 0.4 to 0.5, leaving the Inner 0.8 opening.
        /// </summary>
        private const float FrameWidth = 0.1f;
        /// <summary>
        /// Divider thickness; with two slots each compartment is (0.8 - 0.08) / 2 = 0.36 high.
        /// </summary>
        private const float DividerHeight = 0.08f;
        private const float RecessDepth = 0.12f;
        /// <summary>
        /// Characters added to the count font's atlas up front, covering the digits and the
        /// separator a count can show.
        /// </summary>
        private const string PreloadCharacters = "0123456789,";
        /// <summary>
        /// Multiplies only the red, green and blue of the configured count color; alpha is passed
        /// through unchanged.
        /// </summary>
        private const float CountGlowBoost = 1.1f;
        /// <summary>
        /// Shared by every Build and filled once by LoadParts; RenderIcon and AddDisplay read them,
        /// so they need LoadParts to have run first.
        /// </summary>
        private static Mesh cube;                   // unit cube, center-pivoted
        private static Mesh marbleBlock;            // one block of the marble wall, recentered
        /// <summary>
        /// Bounds center of the marble mesh, passed to Part as the pivot so each block lands
        /// centered on its requested position.
        /// </summary>
        private static Vector3 marbleCenter;
        private static Material marble, darkMarble, iron;
        private static Sprite halo;
        private static Sprite edgeGlowSprite;
        private static TextMeshProUGUI signText;    // sign text, source for the canvas layer and font
        /// <summary>
        /// Scales the purple emission of the edge bars that appear only in the rendered build-menu
        /// icon.
        /// </summary>
        private const float IconEdgeGlow = 0.8f;
        private static TMP_FontAsset countFont;
        private static Material countMaterial;
        /// <summary>
        /// Base and maximum size for count labels; FitCounts resets each label to it before
        /// measuring.
        /// </summary>
        private const float CountFontSize = 30f;
        /// <summary>
        /// Fraction of a label's own fitted size below which FitCounts won't shrink it to the
        /// shared size.
        /// </summary>
        private const float CountSizeFloor = 0.7f;

        /// <summary>   Id of a display-canvas slot. </summary>
        internal static string SlotName(int slot) { return "Slot" + slot; }

        // Cabinet geometry: a unit cube, the face inset behind a frame of FrameWidth,
        // with a dark recessed panel between the frame rails.
        private const float PanelFront = 0.38f;
        /// <summary>
        /// Gap between the panel front and the body front (0.38 - 0.05 = 0.33); also the y center
        /// of the bottom rail.
        /// </summary>
        private const float BodyGap = 0.05f;
        private const float RimInset = 0.04f;
        /// <summary>
        /// Side length of the opening inside the rails, 1 - 2 × FrameWidth.
        /// </summary>
        private const float Inner = 0.8f;

        /// <summary> Prefab pieces: marble body and frame, iron trim, optional divider and the recessed panel. </summary>
        internal static void Build(GameObject prefab, int slots)
        {
            // Loads shared parts only on the first call; later builds reuse them.
            LoadParts();
            // The layers of the removed chest parts are reused for the new visual and collider.
            StripChestVisuals(prefab, out int visualLayer, out int colliderLayer);

            // RenderIcon finds this child by the name "New", and WearNTear shows it for every
            // damage state.
            GameObject visual = new GameObject("New") { layer = visualLayer };
            visual.transform.SetParent(prefab.transform, false);
            GameObject frameGroup = new GameObject(FrameGroupName) { layer = visualLayer };
            frameGroup.transform.SetParent(visual.transform, false);
            Transform frame = frameGroup.transform;
            // Depths along z for a unit cube spanning -0.5..0.5. front = 0.33, and the body runs
            // from -0.5 to 0.33 (depth 0.83, center -0.085). The frame rails run from 0.33 to 0.46
            // (railDepth 0.13, center 0.395), leaving RimInset 0.04 short of the cube face.
            float front = PanelFront - BodyGap;
            float bodyDepth = front + 0.5f;
            float frameFront = 0.5f - RimInset;
            float railDepth = frameFront - front;
            float railCenter = frameFront - railDepth / 2f;
            // Body: everything behind the face.
            Part(frame, marbleBlock, marble, new Vector3(0f, 0.5f, front - bodyDepth / 2f), new Vector3(1f, 1f, bodyDepth), marbleCenter);
            // Frame: top, bottom and side rails in front of the body.
            Part(frame, marbleBlock, marble, new Vector3(0f, 0.95f, railCenter), new Vector3(1f, FrameWidth, railDepth), marbleCenter);
            // The bottom rail's center equals BodyGap 0.05, which is half of FrameWidth, so it
            // sits flush on the cube's base.
            Part(frame, marbleBlock, marble, new Vector3(0f, BodyGap, railCenter), new Vector3(1f, FrameWidth, railDepth), marbleCenter);
            // Side rails are Inner tall and span y 0.1 to 0.9, fitting between the top and bottom
            // rails.
            Part(frame, marbleBlock, marble, new Vector3(-0.45f, 0.5f, railCenter), new Vector3(FrameWidth, Inner, railDepth), marbleCenter);
            Part(frame, marbleBlock, marble, new Vector3(0.45f, 0.5f, railCenter), new Vector3(FrameWidth, Inner, railDepth), marbleCenter);
            AddIronTrim(frame);
            // A divider is added only when there are exactly two compartments.
            if (slots == 2) AddDivider(frame, front);
            // The dark panel spans z 0.33 to PanelFront 0.38 (depth 0.05, center 0.355) and fills
            // the Inner × Inner opening; it is parented to the visual itself, not to the frame
            // group.
            float panelDepth = PanelFront - front;
            Part(visual.transform, cube, darkMarble, new Vector3(0f, 0.5f, front + panelDepth / 2f), new Vector3(Inner, Inner, panelDepth));

            // The box spans y 0 to 1 and x, z -0.5 to 0.5, the same unit cube the snap points
            // mark.
            GameObject collider = new GameObject("collider") { layer = colliderLayer };
            collider.transform.SetParent(prefab.transform, false);
            BoxCollider bc = collider.AddComponent<BoxCollider>();
            bc.center = new Vector3(0, 0.5f, 0);
            bc.size = Vector3.one;

            AddSnapPoints(prefab.transform);
            AddDisplay(prefab.transform, slots);

            // All three damage states point at one visual, so damage never swaps the mesh; the wet
            // overlay and fragment roots are cleared.
            WearNTear wnt = prefab.GetComponent<WearNTear>();
            if (wnt != null)
            {
                wnt.m_new = wnt.m_worn = wnt.m_broken = visual;
                wnt.m_wet = null; wnt.m_fragmentRoots = null;
                wnt.m_supports = true;
            }
        }

        /// <summary> Render the visual with glowing compartment edges into a build-menu icon. </summary>
        internal static Sprite RenderIcon(GameObject prefab, int slots)
        {
            // Returns null when Build hasn't yet run on this prefab.
            Transform newPiece = prefab.transform.Find("New");
            if (newPiece == null) return null;
            // A clone so Jötunn's renderer can park it wherever it likes.
            GameObject display = Object.Instantiate(newPiece.gameObject);
            display.transform.position = new Vector3(0f, -10000f, 0f);
            // Black copy of the dark marble whose purple emission, scaled by IconEdgeGlow, gives
            // the glowing bars; it is destroyed after rendering.
            Material enclosure = new Material(darkMarble) { color = Color.black };
            enclosure.SetColor("_EmissionColor", new Color(0.72f, 0.42f, 1f) * IconEdgeGlow);
            // Glowing bars along the edges of each compartment, just in front of the panel.
            float xInset = Inner / 2f - 0.0125f;
            // Just in front of PanelFront 0.38; a bar 0.01 deep spans z 0.381 to 0.391.
            float barZ = 0.386f;
            // With two slots the centers are ±0.22 and the height is 0.36, giving compartments
            // centered at y 0.72 and 0.28, each with top and bottom bars 0.1675 from its center.
            foreach (float slotY in CompartmentCenters(slots, out float slotHeight))
            {
                float yCenter = 0.5f + slotY;
                float yInset = slotHeight / 2f - 0.0125f;
                Part(display.transform, cube, enclosure, new Vector3(0f, yCenter + yInset, barZ), new Vector3(Inner, 0.025f, 0.01f));
                Part(display.transform, cube, enclosure, new Vector3(0f, yCenter - yInset, barZ), new Vector3(Inner, 0.025f, 0.01f));
                Part(display.transform, cube, enclosure, new Vector3(-xInset, yCenter, barZ), new Vector3(0.025f, slotHeight, 0.01f));
                Part(display.transform, cube, enclosure, new Vector3(xInset, yCenter, barZ), new Vector3(0.025f, slotHeight, 0.01f));
            }
            // The finally block removes the clone and the material even when rendering throws.
            try { return RenderManager.Instance.Render(display, RenderManager.IsometricRotation); }
            finally { Object.DestroyImmediate(display); Object.Destroy(enclosure); }
        }

        /// <summary>    Give a count label the inventory's amount font, with the digits preloaded,
        ///              and a shared material bound to the font's current atlas. </summary>
        internal static void PrepareCountText(TMP_Text text)
        {
            // Initialized only once the inventory element exists; until then the label keeps the
            // sign font that AddCount gave it.
            if (countMaterial == null)
            {
                TMP_Text amountText = InventoryAmountText();
                if (amountText == null) return;   // inventory element unavailable; retry next label
                countFont = amountText.font;
                countFont.TryAddCharacters(PreloadCharacters, false);
                // A copy, so later color and texture changes touch only the drawer labels and not
                // the inventory's material.
                countMaterial = new Material(amountText.fontSharedMaterial);
                countMaterial.name = "ItemDrawer_count";
                ApplyCountColor();
            }
            // Font and material are reassigned only when the label doesn't already use the shared
            // font.
            if (text.font != countFont) { text.font = countFont; text.fontSharedMaterial = countMaterial; }
            SyncCountAtlas();
        }

        /// <summary> Push the configured text color, slightly boosted, into the shared material. </summary>
        internal static void ApplyCountColor()
        {
            // Before PrepareCountText has built the material, this call does nothing. Example:
            // color (0.5, 0.5, 0.5, 1) becomes (0.55, 0.55, 0.55, 1).
            if (countMaterial == null) return;
            Color color = Plugin.CountTextColor;
            countMaterial.SetColor("_FaceColor", new Color(color.r * CountGlowBoost, color.g * CountGlowBoost, color.b * CountGlowBoost, color.a));
        }

        /// <summary>    Rebind the shared material to the current atlas; a regeneration replaces
        ///              the Texture2D object, and applying a stale one skips glyph quads. </summary>
        internal static void SyncCountAtlas()
        {
            if (countMaterial == null) return;
            Texture atlas = countFont.atlasTexture;
            // The textures are compared by reference, so the material is rebound only after the
            // atlas object has been replaced.
            if (countMaterial.mainTexture != atlas) countMaterial.mainTexture = atlas;
        }

        /// <summary>   One uniform font size per refill across the visible labels. </summary>
        internal static void FitCounts(TMP_Text[] texts)
        {
            // Skipped labels leave natural[i] at 0, which is how the second loop recognizes them.
            // If every label is skipped, smallest stays float.MaxValue and no label is touched.
            float[] natural = new float[texts.Length];
            float smallest = float.MaxValue;
            for (int i = 0; i < texts.Length; i++)
            {
                TMP_Text text = texts[i];
                if (text == null || string.IsNullOrEmpty(text.text)) continue;
                text.fontSize = CountFontSize;   // fresh base so a smaller state cannot float the maximum
                text.enableAutoSizing = true;
                // Runs the auto-sizing layout now so the size it picks can be read back on the
                // next line.
                text.ForceMeshUpdate();
                natural[i] = text.fontSize;
                smallest = Mathf.Min(smallest, natural[i]);
            }
            // Example with CountSizeFloor 0.7 and natural sizes 30, 24 and 18: smallest is 18. The
            // label at 24 takes 18 because 18 >= 16.8. The label at 30 keeps 30 because 18 < 21.
            for (int i = 0; i < texts.Length; i++)
            {
                if (natural[i] <= 0f) continue;   // hidden slot
                // Auto-sizing is turned off so the chosen size stays fixed until the next refill.
                texts[i].enableAutoSizing = false;
                // Use the shared smallest size unless it would shrink this label below the floor of its own fit.
                texts[i].fontSize = smallest >= natural[i] * CountSizeFloor ? smallest : natural[i];
            }
        }

        private static TMP_Text InventoryAmountText()
        {
            // Reads the "amount" child of the player grid's slot prefab; returns null if any link
            // in that chain is missing.
            InventoryGui inventory = InventoryGui.instance;
            if (inventory == null || inventory.m_playerGrid == null
                || inventory.m_playerGrid.m_elementPrefab == null) return null;
            Transform amount = inventory.m_playerGrid.m_elementPrefab.transform.Find("amount");
            return amount != null ? amount.GetComponent<TMP_Text>() : null;
        }

        private static void LoadParts()
        {
            // Every shared field is set together below, so cube alone shows whether loading has
            // happened.
            if (cube != null) return;   // shared meshes/materials already loaded
            // Cube: wood beam mesh. Frame/panel: black marble block and its material.
            cube = Find("wood_beam_1", "New").GetComponent<MeshFilter>().sharedMesh;
            iron = Find("iron_wall_1x1", "New/default").GetComponent<MeshRenderer>().sharedMaterial;
            Component marbleRenderer = Find("blackmarble_1x1", "new/stone_low");
            marbleBlock = marbleRenderer.GetComponent<MeshFilter>().sharedMesh;
            // The marble mesh isn't centered on its origin, so its bounds center serves as the
            // pivot in Part.
            marbleCenter = marbleBlock.bounds.center;
            Material wall = marbleRenderer.GetComponent<MeshRenderer>().sharedMaterial;
            // Body and frame use the marble at full brightness with 2× tiling; the panel uses 0.18
            // brightness with 3× tiling.
            marble = Tinted(wall, "marble", 1.00f, 2f);
            darkMarble = Tinted(wall, "darkMarble", 0.18f, 3f);
            // Provides the canvas layer and the initial count font.
            signText = PrefabManager.Instance.GetPrefab("sign").GetComponent<Sign>().m_textWidget;
            halo = CreateHaloSprite();
            edgeGlowSprite = CreateEdgeGlowSprite();
        }

        private static Sprite CreateEdgeGlowSprite()
        {
            // Border-only sprite: alpha strengthens toward each edge and fades out toward the center.
            Texture2D texture = new Texture2D(128, 128, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };
            Color[] pixels = new Color[128 * 128];
            for (int y = 0; y < 128; ++y)
            {
                for (int x = 0; x < 128; ++x)
                {
                    float u = (x + 0.5f) / 128f;
                    float v = (y + 0.5f) / 128f;
                    // Each term grows toward the nearest edge: at an edge pixel, distance 0.5/128
                    // gives exp(-0.065) ≈ 0.94, and at the center, distance 0.5 gives about
                    // 0.0002.
                    float horizontal = Mathf.Exp(-Mathf.Min(u, 1f - u) / 0.06f);
                    float vertical = Mathf.Exp(-Mathf.Min(v, 1f - v) / 0.06f);
                    // Combines the two terms so that either edge alone can make a pixel opaque;
                    // corners, where both are high, come out strongest.
                    float alpha = 1f - (1f - horizontal) * (1f - vertical);
                    pixels[y * 128 + x] = new Color(1f, 1f, 1f, alpha);
                }
            }
            texture.SetPixels(pixels);
            texture.Apply();
            return Sprite.Create(texture, new Rect(0, 0, 128, 128), new Vector2(0.5f, 0.5f));
        }

        private static Transform Find(string prefab, string path) { return PrefabManager.Instance.GetPrefab(prefab).transform.Find(path); }

        private static Material Tinted(Material source, string name, float brightness, float tiling)
        {
            Material m = new Material(source);
            m.name = "ItemDrawer_" + name;
            m.color = source.color * brightness;
            m.mainTextureScale = new Vector2(tiling, tiling);
            return m;
        }

        private static Sprite CreateHaloSprite()
        {
            // Soft glow: brightest at the center, fading out to a circle's edge.
            Texture2D texture = new Texture2D(128, 128, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };
            Color[] pixels = new Color[128 * 128];
            for (int y = 0; y < 128; ++y)
            {
                for (int x = 0; x < 128; ++x)
                {
                    float d = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f),
                        new Vector2(64, 64)) / 64;
                    // d is the distance from the center as a fraction of the 64-pixel radius. At
                    // the center alpha is about 1, at d 0.5 it is exp(-1) × 0.5 ≈ 0.18, and from d
                    // 1 outward it is 0.
                    float brightness = d >= 1f ? 0f : Mathf.Exp(-d * d * 4f) * (1f - d);
                    pixels[y * 128 + x] = new Color(1f, 1f, 1f, brightness);
                }
            }
            texture.SetPixels(pixels);
            texture.Apply();
            return Sprite.Create(texture, new Rect(0, 0, 128, 128), new Vector2(0.5f, 0.5f));
        }

        // Remove the chest's own visuals, colliders and LOD group, keeping the layers they used.
        private static void StripChestVisuals(GameObject prefab, out int visualLayer, out int colliderLayer)
        {
            // Falls back to the "piece" layer for whichever of the two has no renderer or collider
            // to copy from.
            int pieceLayer = LayerMask.NameToLayer("piece");
            visualLayer = pieceLayer;
            colliderLayer = pieceLayer;
            Renderer renderer = prefab.GetComponentInChildren<Renderer>(true);
            if (renderer != null) visualLayer = renderer.gameObject.layer;
            Collider collider = prefab.GetComponentInChildren<Collider>(true);
            if (collider != null) colliderLayer = collider.gameObject.layer;

            // Removes the root's own colliders and LOD groups; child objects are handled below.
            foreach (Collider c in prefab.GetComponents<Collider>()) Object.DestroyImmediate(c);
            foreach (LODGroup lod in prefab.GetComponents<LODGroup>()) Object.DestroyImmediate(lod);
            // Iterates backward so destroying a child doesn't shift the indices still to be
            // visited; any child with a renderer or collider anywhere below it is removed.
            for (int i = prefab.transform.childCount - 1; i >= 0; --i)
            {
                GameObject child = prefab.transform.GetChild(i).gameObject;
                if (child.GetComponentInChildren<Renderer>(true) != null
                    || child.GetComponentInChildren<Collider>(true) != null)
                    Object.DestroyImmediate(child);
            }
            // The prefab must carry a Container; its open and closed references are cleared.
            Container container = prefab.GetComponent<Container>();
            container.m_open = null; container.m_closed = null;   // leftover chest GameObjects
        }

        private static void AddIronTrim(Transform frame)
        {
            // A depth of 0.055 centered at 0.4775 spans z 0.45 to 0.505, so the trim stands proud
            // of the rails (which end at 0.46) and reaches slightly past the cube face.
            float zCenter = 0.4775f;
            float half = 0.415f;
            float depth = 0.055f;
            // The top bar at 0.915 spans y 0.9 to 0.93, lying along the inner edge of the top
            // rail.
            Part(frame, cube, iron, new Vector3(0, 0.5f + half, zCenter), new Vector3(0.86f, 0.03f, depth));
            Part(frame, cube, iron, new Vector3(0, 0.5f - half, zCenter), new Vector3(0.86f, 0.03f, depth));
            // The side bars at x ±0.415 span 0.4 to 0.43, along the inner edges of the side rails.
            Part(frame, cube, iron, new Vector3(-half, 0.5f, zCenter), new Vector3(0.03f, Inner, depth));
            Part(frame, cube, iron, new Vector3(half, 0.5f, zCenter), new Vector3(0.03f, Inner, depth));
        }

        private static void AddDivider(Transform frame, float bodyFront)
        {
            // Runs from the body front (0.33) to 0.495, which is 0.165 deep and centered at
            // 0.4125; with DividerHeight it spans y 0.46 to 0.54.
            float depth = 0.495f - bodyFront;
            Part(frame, marbleBlock, marble, new Vector3(0f, 0.5f, 0.495f - depth / 2f), new Vector3(Inner, DividerHeight, depth), marbleCenter);
        }

        private static float[] CompartmentCenters(int slots, out float height)
        {
            if (slots == 1)
            {
                // One slot is a single compartment offset 0 from the middle (y 0.5), Inner tall.
                height = Inner;
                return new float[1];
            }
            // With two slots, height is 0.36 and the offset is ±0.22, so the upper compartment
            // spans y 0.54 to 0.9 and the lower spans 0.1 to 0.46, meeting the divider and rails;
            // the upper is listed first, making slot 0 the top.
            height = (Inner - DividerHeight) / 2f;
            float center = (DividerHeight + height) / 2f;
            return new[] { center, -center };
        }

        // Eight snap points at the corners of the unit cube.
        private static void AddSnapPoints(Transform root)
        {
            foreach (float y in new[] { 0f, 1f })
                foreach (float z in new[] { 0.5f, -0.5f })
                    foreach (float x in new[] { -0.5f, 0.5f })
                    {
                        // Names read like "Top front left", and the tag marks them as snap points.
                        GameObject point = new GameObject((y > 0 ? "Top" : "Bottom") + (z > 0 ? " front" : " back") + (x < 0 ? " left" : " right"))
                        { tag = "snappoint" };
                        point.transform.SetParent(root, false);
                        point.transform.localPosition = new Vector3(x, y, z);
                    }
        }

        // One world-space canvas on the drawer face with a child per compartment.
        private static void AddDisplay(Transform root, int slots)
        {
            // Use the sign text's layer so the canvas renders like a sign.
            int layer = signText.gameObject.layer;
            GameObject canvasObj = new GameObject(DisplayName, typeof(RectTransform)) { layer = layer };
            canvasObj.transform.SetParent(root, false);
            RectTransform rt = (RectTransform)canvasObj.transform;
            // 100 units at scale 0.008 equal 0.8 world units, the same as Inner, so 125 canvas
            // units equal one cabinet unit.
            rt.sizeDelta = new Vector2(100, 100);
            // Sits 0.015 in front of the dark panel at z 0.395.
            rt.localPosition = new Vector3(0f, 0.5f, PanelFront + 0.015f);
            // Turns the canvas so its visible side faces the drawer front at +z.
            rt.localRotation = Quaternion.Euler(0f, 180f, 0f);
            rt.localScale = Vector3.one * 0.008f;
            canvasObj.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;

            float[] slotCenters = CompartmentCenters(slots, out float slotHeight);
            for (int i = 0; i < slots; ++i)
            {
                GameObject slot = new GameObject(SlotName(i), typeof(RectTransform)) { layer = layer };
                slot.transform.SetParent(canvasObj.transform, false);
                RectTransform slotRect = (RectTransform)slot.transform;
                // With two slots, each slot is 0.36 × 125 = 45 units tall with its center at ±0.22
                // × 125 = ±27.5; a single slot is 100 × 100 at 0.
                slotRect.sizeDelta = new Vector2(100, slotHeight * 125f);
                slotRect.anchoredPosition = new Vector2(0f, slotCenters[i] * 125f);
                if (slots == 1) AddSingleSlot(slot.transform);
                else AddStackedSlot(slot.transform, slotHeight * 125f);
            }
        }

        private static void AddSingleSlot(Transform slot)
        {
            AddEdgeGlow(slot, new Vector2(100f, 100f));
            AddHalo(slot, 76f, new Vector2(0f, 14f));
            AddIcon(slot, 52f, new Vector2(0f, 14f));
            AddCount(slot, 88f, new Vector2(0f, -30f));
        }

        private static void AddStackedSlot(Transform slot, float height)
        {
            AddEdgeGlow(slot, new Vector2(100f, height));
            // The halo is capped at the slot height: with two slots, min(50, 45) = 45.
            AddHalo(slot, Mathf.Min(50f, height), new Vector2(-28f, 0f));
            AddIcon(slot, 34f, new Vector2(-28f, 0f));
            AddCount(slot, 48f, new Vector2(20f, 0f));
        }

        private static void AddEdgeGlow(Transform parent, Vector2 size)
        {
            Image image = AddImage(parent, "EdgeGlow", size, Vector2.zero);
            image.sprite = edgeGlowSprite;
            // Shares its purple hue with the icon's edge bars; it is the only image enabled at
            // build time.
            image.color = new Color(0.72f, 0.42f, 1f, 0.09f);
            image.enabled = true;
        }

        private static void AddHalo(Transform parent, float size, Vector2 position)
        {
            Image image = AddImage(parent, HaloName, new Vector2(size, size), position);
            image.sprite = halo;
            // Faint warm white; it stays disabled, as AddImage leaves it.
            image.color = new Color(1f, 0.93f, 0.8f, 0.08f);
        }

        private static void AddIcon(Transform parent, float size, Vector2 position)
        {
            // No sprite is set here, and the image stays disabled.
            Image image = AddImage(parent, IconName, new Vector2(size, size), position);
            image.preserveAspect = true;
        }

        private static void AddCount(Transform parent, float width, Vector2 position)
        {
            GameObject countObj = new GameObject(CountName, typeof(RectTransform))
            { layer = parent.gameObject.layer };
            countObj.transform.SetParent(parent, false);
            RectTransform rt = (RectTransform)countObj.transform;
            rt.sizeDelta = new Vector2(width, 60f);
            rt.anchoredPosition = position;
            TextMeshProUGUI text = countObj.AddComponent<TextMeshProUGUI>();
            // Starts with the sign font; PrepareCountText later swaps in the inventory amount
            // font.
            text.font = signText.font;
            text.fontSize = CountFontSize;
            // The auto-size range, 6 to 30, is the range FitCounts measures within.
            text.fontSizeMin = 6f;
            text.fontSizeMax = CountFontSize;
            text.fontStyle = FontStyles.Bold;
            text.alignment = TextAlignmentOptions.Center;
            text.textWrappingMode = TextWrappingModes.NoWrap;
            text.overflowMode = TextOverflowModes.Overflow;
            text.color = Color.white;
            text.text = "";
        }

        private static Image AddImage(Transform parent, string name, Vector2 size, Vector2 position)
        {
            GameObject gameObject = new GameObject(name, typeof(RectTransform))
            { layer = parent.gameObject.layer };
            gameObject.transform.SetParent(parent, false);
            RectTransform rt = (RectTransform)gameObject.transform;
            rt.sizeDelta = size;
            rt.anchoredPosition = position;
            Image image = gameObject.AddComponent<Image>();
            // New images start hidden, so nothing draws until a sprite is assigned and the image
            // is enabled.
            image.enabled = false;
            return image;
        }

        private static void Part(Transform parent, Mesh mesh, Material mat, Vector3 center, Vector3 size,
            Vector3 pivot = default)
        {
            GameObject part = new GameObject("part",
                typeof(MeshFilter), typeof(MeshRenderer)) { layer = parent.gameObject.layer };
            part.transform.SetParent(parent, false);
            part.transform.localScale = size;
            // A mesh point p ends up at position + size·p, so subtracting size·pivot brings the
            // pivot point onto center; the default zero pivot suits the center-pivoted cube.
            part.transform.localPosition = center - Vector3.Scale(pivot, size);
            part.GetComponent<MeshFilter>().sharedMesh = mesh;
            part.GetComponent<MeshRenderer>().sharedMaterial = mat;
        }
    }
}
