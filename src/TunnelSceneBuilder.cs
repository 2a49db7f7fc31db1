/*
 * Generates a playable metro tunnel at edit time and at runtime entirely from code: every wall,
 * prop, sign and light is a child GameObject under one generated root. BuildTunnel removes any
 * earlier root, then calls the Build* methods in a fixed order; each one places tinted sprite
 * rectangles or circles through Shape, Rect and Glow, sometimes with box colliders, plus TextMesh
 * labels and URP 2D lights. The sprites and lit material are created once and cached in static
 * fields shared by every instance. BuildMarkers must run before BuildFuelPickups, because each
 * canister is positioned by looking up its marker by name under the new root. In play mode
 * LateUpdate fixes the camera size, switches the player sprite to the lit material and attaches a
 * flashlight that turns toward the player's facing direction.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Procedurally builds a metro tunnel from runtime-generated sprites, 2D lights and spawn markers,
/// so it does not require binary art assets in the repository.
/// </summary>
[ExecuteAlways]
[DisallowMultipleComponent]
public sealed class TunnelSceneBuilder : MonoBehaviour
{
    /// <summary>
    /// When true, OnEnable regenerates the whole tunnel every time the component is enabled, in
    /// edit mode as well as in play mode.
    /// </summary>
    [SerializeField]
    private bool buildOnEnable = true;

    /// <summary>
    /// Only gates BuildScatteredDetails; the floor, walls, rooms, lights, markers and fuel
    /// canisters are built either way.
    /// </summary>
    [SerializeField]
    private bool includeDecorations = true;

    private const string GeneratedRootName = "TunnelGenerated";
    /// <summary>
    /// These three caches are static, so every instance and every rebuild share one sprite pair and
    /// one material; destroying the generated root removes the renderers that use them but leaves
    /// the cached assets alive.
    /// </summary>
    private static Sprite unitSprite;
    private static Sprite circleSprite;
    private static Material litMaterial;
    /// <summary>
    /// Set the first time LateUpdate finds a Player-tagged object; while it stays non-null, later
    /// frames skip the search and no second flashlight is created.
    /// </summary>
    private Transform followedPlayer;
    private Light2D playerFlashlight;
    /// <summary>
    /// Filled lazily from Camera.main in LateUpdate, so a camera created after this component still
    /// gets picked up.
    /// </summary>
    private Camera tunnelCamera;
    /// <summary>
    /// Orthographic size is half the visible height, so the camera shows 6.7 world units
    /// vertically, about half the 14.8-unit width of the main tunnel floor.
    /// </summary>
    private const float TunnelCameraSize = 3.35f;

    /// <summary>
    /// Because the class is marked ExecuteAlways, this also runs in the editor when the scene opens
    /// or scripts reload, so the hierarchy is regenerated rather than saved with hand edits.
    /// </summary>
    private void OnEnable()
    {
        if (!buildOnEnable)
        {
            return;
        }

        BuildTunnel();
    }

    /// <summary>
    /// The context-menu entry lets the tunnel be regenerated from the component's menu in the
    /// Inspector; OnEnable calls the same method.
    /// </summary>
    [ContextMenu("Rebuild Tunnel")]
    public void BuildTunnel()
    {
        // Transform.Find with a plain name only checks direct children, so only a root placed
        // directly under this object is detected and replaced.
        Transform previous = transform.Find(GeneratedRootName);

        if (previous != null)
        {
            // Destroy is not allowed in edit mode and DestroyImmediate is discouraged during play,
            // so the branch picks the call that fits the current mode.
            if (Application.isPlaying)
            {
                // Destroy is deferred until later in the frame, so the old root is deactivated
                // first; otherwise its colliders, lights and sprites would stay active alongside
                // the new copy for the rest of that frame.
                previous.gameObject.SetActive(false);
                Destroy(previous.gameObject);
            }
            else
            {
                // In edit mode the old hierarchy is removed at once, so the new root never
                // coexists with it.
                DestroyImmediate(previous.gameObject);
            }
        }

        // Every generated object hangs under this one root, which is what lets a rebuild clear the
        // previous tunnel with a single destroy.
        GameObject rootObject = new GameObject(GeneratedRootName);
        Transform root      = rootObject.transform;
        // Passing false keeps the root's local transform at identity, so all the hard-coded
        // coordinates below are relative to this component's transform.
        root.SetParent(transform, false);

        // Sorting orders rather than this call order decide what draws on top, so most of these
        // steps can be reordered; the last two are the exception.
        BuildFloor(root);
        BuildTrack(root);
        BuildMainTunnelWalls(root);
        BuildArrivalArea(root);
        BuildNorthRooms(root);
        BuildSouthRooms(root);
        BuildTrain(root);
        BuildTechnicalDetails(root);
        BuildVentilationZone(root);
        BuildAbandonedZone(root);
        BuildLighting(root);
        // Turning decorations off removes extra pipes, crates, barrels and debris, including some
        // that carry colliders, so it also changes collision in the main tunnel.
        if (includeDecorations)
        {
            BuildScatteredDetails(root);
        }
        // Must precede BuildFuelPickups: each canister copies the local position of a FuelSpawn
        // marker found by name, and without it every canister is skipped with a logged error.
        BuildMarkers(root);
        BuildFuelPickups(root);
        // Returns at once in play mode, so a runtime rebuild never moves the camera.
        AlignCameraWithPlayerInEditor();
    }

    /// <summary>
    /// Snaps the scene camera onto the player in the editor so the Game view shows the spawn area
    /// after a rebuild; the orthographic size is only changed in LateUpdate during play.
    /// </summary>
    private void AlignCameraWithPlayerInEditor()
    {
        if (Application.isPlaying)
        {
            return;
        }

        GameObject player = GameObject.FindGameObjectWithTag("Player");
        Camera targetCamera = Camera.main;

        // Camera.main only finds cameras tagged MainCamera, so an object literally named "Main
        // Camera" serves as a fallback for an untagged camera.
        if (targetCamera == null)
        {
            GameObject mainCameraObject = GameObject.Find("Main Camera");

            if (mainCameraObject != null)
            {
                targetCamera = mainCameraObject.GetComponent<Camera>();
            }
        }

        // If either the player or the camera is missing, the method quietly does nothing and the
        // rebuild still finishes.
        if (player == null || targetCamera == null)
        {
            return;
        }

        Vector3 position = player.transform.position;
        // The camera keeps a fixed z of -10 so it stays in front of the sprites at z 0 and the
        // labels at z -0.2.
        targetCamera.transform.position = new Vector3(position.x, position.y, -10f);
    }

    /// <summary>
    /// Lazily creates the URP 2D lit sprite material so that generated sprites react to the Light2D
    /// objects built in BuildLighting and LateUpdate.
    /// </summary>
    private static Material LitMaterial
    {
        get
        {
            if (litMaterial != null)
            {
                return litMaterial;
            }

            // Shader.Find returns null when this shader is not available, for example when the URP
            // 2D package is not in the project; the cache then stays null, the lookup is tried
            // again on each access, and callers leave their renderers on the material they already
            // had.
            Shader litShader = Shader.Find("Universal Render Pipeline/2D/Sprite-Lit-Default");

            if (litShader != null)
            {
                litMaterial      = new Material(litShader);
                litMaterial.name = "Tunnel Sprite Lit Material";
            }

            return litMaterial;
        }
    }    
    /// <summary>
    /// A single white pixel tinted by SpriteRenderer.color makes every rectangle in the tunnel, so
    /// no texture assets are needed.
    /// </summary>
    private static Sprite UnitSprite
    {
        get
        {
            if (unitSprite != null)
            {
                return unitSprite;
            }

            Texture2D texture   = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            texture.name        = "Tunnel Runtime Pixel";
            // Point filtering with clamp keeps a single-pixel texture flat-coloured with no blur
            // from neighbouring texels at its edges.
            texture.filterMode  = FilterMode.Point;
            texture.wrapMode    = TextureWrapMode.Clamp;
            texture.SetPixel(0, 0, Color.white);
            texture.Apply();

            // At 1 pixel per unit with a centred pivot, the sprite is exactly 1×1 world unit
            // around its origin, so a transform scale of (w, h) gives a w×h rectangle centred on
            // the position.
            unitSprite          = Sprite.Create(texture, new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f), 1f);
            unitSprite.name     = "Tunnel Runtime Pixel Sprite";
            return unitSprite;
        }
    }

    /// <summary>
    /// Builds a 32×32 white disc with a soft rim, used for glow pools, shadows, fan rings, skulls
    /// and other round shapes.
    /// </summary>
    private static Sprite CircleSprite
    {
        get
        {
            if (circleSprite != null)
            {
                return circleSprite;
            }

            const int size      = 32;
            Texture2D texture   = new Texture2D(size, size, TextureFormat.RGBA32, false);
            texture.name        = "Tunnel Runtime Circle";
            texture.filterMode  = FilterMode.Bilinear;
            texture.wrapMode    = TextureWrapMode.Clamp;

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // Maps pixel centres into the range -1..1 across the texture: pixel 0 becomes
                    // -0.96875 and pixel 31 becomes 0.96875, so the inscribed circle has radius 1.
                    float nx     = (x + 0.5f) / size * 2f - 1f;
                    float ny     = (y + 0.5f) / size * 2f - 1f;
                    float radius = Mathf.Sqrt(nx * nx + ny * ny);
                    // The 25.6 factor (32 × 0.8) makes the alpha ramp about 1.25 pixels wide. For
                    // example, a pixel at radius 0.98 gets 0.02 × 25.6 ≈ 0.51, anything within
                    // radius ≈ 0.961 is fully opaque, and the corners beyond radius 1 clamp to 0.
                    float alpha  = Mathf.Clamp01((1f - radius) * size * 0.8f);
                    texture.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
                }
            }

            texture.Apply();
            // Using the texture size as pixels per unit makes the disc 1 world unit across, the
            // same footprint as the unit sprite, so Shape can treat both the same way.
            circleSprite        = Sprite.Create(texture, new Rect(0f, 0f, size, size), new Vector2(0.5f, 0.5f), size);
            circleSprite.name   = "Tunnel Runtime Circle Sprite";
            return circleSprite;
        }
    }

    /// <summary>
    /// The shared primitive behind every sprite in the tunnel: it creates a child at a local
    /// position, rotation in degrees around Z and a scale equal to the requested world size, then
    /// attaches a tinted renderer and optionally a box collider.
    /// </summary>
    private static GameObject Shape(Transform parent, string name, Vector2 position,
        Vector2 size, Color color, int sortingOrder, float rotation = 0f,
        bool collider = false, bool circle = false)
    {
        GameObject obj = new GameObject(name);
        obj.transform.SetParent(parent, false);
        obj.transform.localPosition     = new Vector3(position.x, position.y, 0f);
        obj.transform.localRotation     = Quaternion.Euler(0f, 0f, rotation);
        // Size is applied as scale rather than as sprite dimensions, and this only gives the
        // intended size because both cached sprites measure exactly one unit.
        obj.transform.localScale        = new Vector3(size.x, size.y, 1f);

        SpriteRenderer renderer       = obj.AddComponent<SpriteRenderer>();
        renderer.sprite               = circle ? CircleSprite : UnitSprite;
        renderer.color                = color;
        renderer.sortingOrder         = sortingOrder;

        // The lit material is only assigned when the shader was found; otherwise the renderer
        // keeps its default sprite material and the shape ignores 2D lighting.
        if (LitMaterial != null)
        {
            renderer.sharedMaterial = LitMaterial;
        }

        // A collider of size one in local space matches the one-unit sprite, and the transform's
        // scale and rotation then fit it to the drawn rectangle; circle shapes get a box collider
        // too if asked.
        if (collider)
        {
            BoxCollider2D box   = obj.AddComponent<BoxCollider2D>();
            box.size            = Vector2.one;
        }

        return obj;
    }

    /// <summary>
    /// Thin wrapper over Shape that always uses the square sprite; the return value is dropped
    /// because none of the builders touch the object afterwards.
    /// </summary>
    private static void Rect(Transform parent, string name, Vector2 position, Vector2 size,
        Color color, int order, float rotation = 0f, bool collider = false)
    {
        Shape(parent, name, position, size, color, order, rotation, collider);
    }

    /// <summary>
    /// Always circular and never collidable; with a low alpha colour it works as a fake light pool
    /// or a soft shadow under objects.
    /// </summary>
    private static void Glow(Transform parent, string name, Vector2 position, Vector2 size,
        Color color, int order)
    {
        Shape(parent, name, position, size, color, order, 0f, false, true);
    }

    /// <summary>
    /// World-space TextMesh for signs and canister marks, centred on its position in both
    /// directions.
    /// </summary>
    private static void Label(Transform parent, string name, string value, Vector2 position,
        float size, Color color)
    {
        GameObject obj = new GameObject(name);
        obj.transform.SetParent(parent, false);
        // The z of -0.2 puts the text slightly toward the camera; draw order still comes from the
        // sorting order set below.
        obj.transform.localPosition     = new Vector3(position.x, position.y, -0.2f);

        TextMesh text                   = obj.AddComponent<TextMesh>();
        text.text                       = value;
        text.anchor                     = TextAnchor.MiddleCenter;
        text.alignment                  = TextAlignment.Center;
        // Rendered glyph size scales with characterSize × fontSize, so a fixed font size of 48
        // keeps the glyphs sharp while characterSize sets their world size; for example 0.15 gives
        // text roughly a third as large as 0.5 would.
        text.characterSize              = size;
        text.fontSize                   = 48;
        text.color                      = color;
        text.font                       = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");

        // TextMesh requires a MeshRenderer, so one is added automatically with the TextMesh and is
        // fetched here rather than created.
        MeshRenderer mesh               = obj.GetComponent<MeshRenderer>();

        if (mesh != null)
        {
            // Order 30 is above every sprite order used in the tunnel, the highest being 23 on
            // canister parts, so labels are never hidden behind props.
            mesh.sortingOrder = 30;
        }
    }

    /// <summary>
    /// Lays down the walkable ground. Floor slabs sit at orders -30 to -28, stains and puddles at
    /// -24 and -23, and joints and cracks at -20 and -19, so the detail always draws over the
    /// concrete and under everything else.
    /// </summary>
    private static void BuildFloor(Transform root)
    {
        Color concrete      = new Color32(35,  43,  46,  255);
        Color concreteLight = new Color32(42,  49,  49,  255);
        Color concreteDark  = new Color32(28,  36,  39,  255);

        // The main slab runs from x -39 to 39 and y -7.4 to 7.4; the two extensions at ±39 push
        // the floor out to x ±43, where the outer walls stand.
        Rect(root, "Main Tunnel Floor",                  new Vector2(0f,    0f),    new Vector2(78f,   14.8f), concrete,      -30);
        Rect(root, "North West Passage Floor",           new Vector2(-21f,  10.8f),  new Vector2(13f,   8.4f),  concreteLight, -29);
        Rect(root, "North East Ventilation Floor",        new Vector2(20f,   12.8f),  new Vector2(16f,   12.4f), concreteDark,  -29);
        Rect(root, "North East Side Passage",            new Vector2(20f,   8.7f),   new Vector2(5.5f,  5.2f),  concreteLight, -28);
        Rect(root, "South West Maintenance Floor",        new Vector2(-19f,  -12.5f), new Vector2(15f,   10.5f), concreteDark,  -29);
        Rect(root, "South West Connector",               new Vector2(-19f,  -8.4f),  new Vector2(5.8f,  5.2f),  concreteLight, -28);
        Rect(root, "South East Ruined Section Floor",     new Vector2(25f,   -14f),   new Vector2(18f,   12.8f), concreteLight, -29);
        Rect(root, "South East Connector",               new Vector2(24f,   -8.4f),  new Vector2(6f,    5.2f),  concreteLight, -28);
        Rect(root, "Far East Tunnel Extension",          new Vector2(39f,   0f),     new Vector2(8f,    14.8f), concrete,      -30);
        Rect(root, "Far West Tunnel Extension",          new Vector2(-39f,  0f),     new Vector2(8f,    14.8f), concrete,      -30);

        // The vestibule runs from x -61.5 to -43.5 with a height of 7.2, so it overlaps the west
        // extension and joins the tunnel through the gap between the two west outer walls.
        Rect(root, "Old Access Vestibule Floor",         new Vector2(-52.5f, 0f),    new Vector2(18f,   7.2f),  concreteLight, -29);
        Rect(root, "Old Access Stair Landing",           new Vector2(-59f,  0f),     new Vector2(5f,    6.4f),  concreteDark,  -28);

        // The stains use float colours with alpha below 1 and a rotation, so the concrete shows
        // through and they do not line up with the grid.
        Rect(root, "Oil Stain 01",                       new Vector2(-29f,  4.1f),   new Vector2(5.8f,  1.3f),  new Color(0.09f, 0.15f, 0.17f, 0.70f), -24, 8f);
        Rect(root, "Oil Stain 02",                       new Vector2(10f,   -4.8f),  new Vector2(4.2f,  1.4f),  new Color(0.12f, 0.17f, 0.17f, 0.65f), -24, -13f);
        Rect(root, "Puddle North",                       new Vector2(19f,   5.1f),   new Vector2(4.5f,  0.8f),  new Color(0.20f, 0.31f, 0.34f, 0.52f), -23, -7f);
        Rect(root, "Puddle South",                       new Vector2(-24f,  -5.2f),  new Vector2(3.7f,  0.7f),  new Color(0.20f, 0.30f, 0.32f, 0.52f), -23, 11f);
        Rect(root, "Puddle Vent Room",                   new Vector2(25f,   16.2f),  new Vector2(4.8f,  0.9f),  new Color(0.17f, 0.27f, 0.29f, 0.55f), -23, 5f);
        Rect(root, "Wet Concrete South East",             new Vector2(31f,   -17.8f), new Vector2(5.5f,  1.5f),  new Color(0.12f, 0.19f, 0.20f, 0.62f), -23, -9f);

        // Seventeen joints spaced 4.2 apart run from x -35 to 32.2 along y -6.5, with every odd
        // one tilted 5 degrees.
        for (int index = 0; index < 17; index++)
        {
            float x = -35f + index * 4.2f;
            Rect(root, "Floor Expansion Joint " + index,
                new Vector2(x, -6.5f), new Vector2(0.055f, 1.2f),
                new Color32(20, 27, 29, 255), -20, index % 2 == 0 ? 0f : 5f);
        }

        for (int index = 0; index < 20; index++)
        {
            // Twenty cracks from x -34 to 33.45 alternate between the south side (y -4.8, 18°) and
            // the north side (y 4.9, -24°), and their lengths cycle through 1.2, 1.65 and 2.1 via
            // index % 3.
            float x         = -34f + index * 3.55f;
            float y         = index % 2 == 0 ? -4.8f : 4.9f;
            float rotation  = index % 2 == 0 ? 18f : -24f;
            Rect(root, "Floor Crack " + index,
                new Vector2(x, y), new Vector2(1.2f + (index % 3) * 0.45f, 0.045f),
                new Color32(16, 23, 25, 255), -19, rotation);
        }
    }

    /// <summary>
    /// Draws the single track down the tunnel centre line: sleepers under the rails, the rails,
    /// rust stripes and a few displaced pieces, all at orders -10 to -5 and without colliders, so
    /// the player can walk over it.
    /// </summary>
    private static void BuildTrack(Transform root)
    {
        Color rail     = new Color32(112, 116, 109, 255);
        Color rustStripe = new Color32(119, 69,  46,  255);
        Color sleeper  = new Color32(72, 54,  43,  255);

        // Iterates x from -36 to 36 inclusive, giving 73 sleepers. C#'s % keeps the sign of the
        // left operand, but multiples still give 0, so -35 % 5 == 0 and x = -35 gets a wide
        // sleeper just like x = 35.
        for (int index = -36; index <= 36; index++)
        {
            // Shifting by 37 gives zero-padded names "Sleeper 01" to "Sleeper 73", so they sort in
            // hierarchy order.
            Rect(root, "Sleeper " + (index + 37).ToString("00"),
                new Vector2(index, 0f), new Vector2(index % 5 == 0 ? 0.46f : 0.34f, 2.65f),
                sleeper, -10, index % 7 == 0 ? 2f : 0f);

            // Multiples of 6 from -36 to 36, thirteen in all, get a broken end piece offset
            // slightly right and below the rail.
            if (index % 6 == 0)
            {
                Rect(root, "Sleeper Broken End " + index,
                    new Vector2(index + 0.16f, -1.15f), new Vector2(0.42f, 0.18f),
                    new Color32(49, 43, 37, 255), -9, -12f);
            }
        }

        // The 74-unit rails span x -37 to 37, just past the outermost sleepers at ±36, and sit at
        // y ±0.76, inside the 2.65-unit sleeper length.
        Rect(root, "Rail Left",        new Vector2(0f, -0.76f), new Vector2(74f, 0.14f), rail,      -7);
        Rect(root, "Rail Right",       new Vector2(0f,  0.76f), new Vector2(74f, 0.14f), rail,      -7);
        Rect(root, "Rail Rust Left",   new Vector2(0f, -0.65f), new Vector2(74f, 0.035f), rustStripe, -6);
        Rect(root, "Rail Rust Right",  new Vector2(0f,  0.87f), new Vector2(74f, 0.035f), rustStripe, -6);
        Rect(root, "Bent Rail Segment",new Vector2(28.5f, -0.76f), new Vector2(2.2f, 0.14f),
            new Color32(73, 81, 78, 255), -6, 3f);

        Rect(root, "Loose Sleeper",    new Vector2(-31f, 2.5f), new Vector2(2.3f, 0.28f), sleeper, -5, 17f);
        Rect(root, "Loose Sleeper 02", new Vector2(34f, -2.7f), new Vector2(1.8f, 0.25f), sleeper, -5, -12f);
    }

    /// <summary>
    /// Builds the collidable shell of the main tunnel. The gaps between the north and south wall
    /// segments are the doorways into the side rooms, and the gap between the two west outer walls
    /// leads to the arrival vestibule.
    /// </summary>
    private static void BuildMainTunnelWalls(Transform root)
    {
        Color wall  = new Color32(66, 69, 65, 255);
        Color dark  = new Color32(30, 36, 38, 255);

        // North wall coverage: -39..-29, -15..3, 3..16.8, 23..28.2 and 28..38. This leaves
        // openings at -29..-15 for the north-west room and at 16.8..23 for the ventilation room.
        Rect(root, "North Wall West End",         new Vector2(-34f, 7.45f),  new Vector2(10f,   0.8f), wall, 4, 0f, true);
        Rect(root, "North Wall Middle West",      new Vector2(-6f,  7.45f),  new Vector2(18f,   0.8f), wall, 4, 0f, true);
        Rect(root, "North Wall Vent Entrance Left",new Vector2(9.9f, 7.45f), new Vector2(13.8f,  0.8f), wall, 4, 0f, true); Rect(root, "North Wall Vent Entrance Right",new Vector2(25.6f,7.45f), new Vector2(5.2f,  0.8f), wall, 4, 0f, true);
        Rect(root, "North Wall East End",         new Vector2(33f,  7.45f),  new Vector2(10f,   0.8f), wall, 4, 0f, true);
        // South wall coverage: -39..-29, the closure at -29..-27, -12.5..4.5 and 31.5..38.5. This
        // leaves openings at -27..-12.5 and 4.5..31.5 toward the two southern rooms.
        Rect(root, "South Wall West End",         new Vector2(-34f,-7.45f),  new Vector2(10f,   0.8f), wall, 4, 0f, true);
        Rect(root, "South Wall Middle West",      new Vector2(-4f, -7.45f),  new Vector2(17f,   0.8f), wall, 4, 0f, true);
        Rect(root, "South Wall Entrance Gap Closure",new Vector2(-28f, -7.45f), new Vector2(2f, 0.8f), wall, 4, 0f, true);
        Rect(root, "South Wall East End",         new Vector2(35f, -7.45f),  new Vector2(7f,    0.8f), wall, 4, 0f, true);
        // Each upper and lower piece spans 4.2 units, from ±3.25 to ±7.45, leaving the passage y
        // -3.25..3.25 into the vestibule, whose own walls sit at y ±3.65.
        Rect(root, "West Outer Wall Upper",       new Vector2(-43.1f, 5.35f),  new Vector2(0.8f, 4.2f), dark, 4, 0f, true);
        Rect(root, "West Outer Wall Lower",       new Vector2(-43.1f, -5.35f), new Vector2(0.8f, 4.2f), dark, 4, 0f, true);
        // The east end is solid across the full tunnel height, backed by a slightly larger
        // bulkhead that also collides; the strip and patches after it are decoration only.
        Rect(root, "East Outer Wall",             new Vector2(43.1f, 0f),    new Vector2(0.8f, 15.4f), dark, 4, 0f, true);
        Rect(root, "East Terminal Concrete Bulkhead",new Vector2(43.35f, 0f),new Vector2(1.25f, 15.7f),
            new Color32(74, 77, 71, 255), 5, 0f, true);
        Rect(root, "East Bulkhead Rusted Reinforcement",new Vector2(42.72f, 0f),new Vector2(0.12f, 12.8f),
            new Color32(91, 58, 43, 255), 7);
        Rect(root, "East Bulkhead Upper Patch",   new Vector2(43f, 5.7f),    new Vector2(0.38f, 1.15f), new Color32(94, 91, 79, 255), 8);
        Rect(root, "East Bulkhead Lower Patch",   new Vector2(43f, -5.9f),   new Vector2(0.38f, 1f),   new Color32(61, 67, 63, 255), 8);      
        // Twenty rib positions from x -38 to 38 in steps of 4; each one gets a full-height crown
        // line and, outside the gap ranges, collidable ribs against the walls.
        for (int index = -38; index <= 38; index += 4)
        {
            // These ranges skip the collidable ribs where the wall has doorway openings, so a rib
            // at y ±6.7 does not block a room entrance; the crown line and any support plate are
            // still drawn there.
            bool gapNorth = (index >= -28 && index <= -16) || (index >= 12 && index <= 28);
            bool gapSouth = (index >= -28 && index <= -12) || (index >= 4 && index <= 32);

            if (!gapNorth)
            {
                Rect(root, "Arch Rib North " + index, new Vector2(index, 6.7f),
                    new Vector2(0.72f, 1.65f), dark, 3, 0f, true);
            }

            if (!gapSouth)
            {
                Rect(root, "Arch Rib South " + index, new Vector2(index, -6.7f),
                    new Vector2(0.72f, 1.65f), dark, 3, 0f, true);
            }

            // At order -5, the crowns draw above the floor and track but below the train, walls
            // and props.
            Rect(root, "Arch Crown " + index, new Vector2(index, 0f),
                new Vector2(0.18f, 12.5f), new Color32(49, 56, 56, 255), -5);

            // Among the step-4 positions only multiples of 8 qualify, so nine plates from -32 to
            // 32, including some inside the north gap ranges.
            if (index % 8 == 0)
            {
                Rect(root, "Arch Support Plate " + index, new Vector2(index, 5.95f),
                    new Vector2(1.25f, 0.22f), new Color32(88, 82, 69, 255), 5);
            }
        }

        // Nine pairs of pilasters from x -32 to 32 sit just inside each wall face, at order 5 and
        // without colliders.
        for (int index = -32; index <= 32; index += 8)
        {
            Rect(root, "North Wall Pilaster " + index, new Vector2(index, 6.92f),
                new Vector2(1.2f, 0.45f), new Color32(81, 82, 74, 255), 5);

            Rect(root, "South Wall Pilaster " + index, new Vector2(index, -6.92f),
                new Vector2(1.2f, 0.45f), new Color32(77, 78, 71, 255), 5);
        }

        Rect(root, "North Cable Raceway", new Vector2(-2f, 6.9f),  new Vector2(16f, 0.12f), new Color32(23, 29, 30, 255), 6);
        Rect(root, "South Drainage Channel", new Vector2(-2f, -6.95f), new Vector2(16f, 0.18f), new Color32(22, 29, 31, 255), 5);
    }

    /// <summary>
    /// Builds the enclosed vestibule west of the tunnel that holds the player spawn and return
    /// markers: walls, a stair, a sealed grille, a bench and assorted clutter.
    /// </summary>
    private static void BuildArrivalArea(Transform root)
    {
        Color concrete = new Color32(55, 61, 59, 255);
        Color painted  = new Color32(75, 81, 75, 255);
        Color stairRust = new Color32(112, 70, 48, 255);

        // The north and south walls span x -61.5 to -43.5 at y ±3.65; the two west pieces, 4.3
        // tall each at y ±1.75, overlap to close the west end from -3.9 to 3.9.
        Rect(root, "Arrival North Wall",          new Vector2(-52.5f, 3.65f), new Vector2(18f, 0.55f), concrete, 4, 0f, true);
        Rect(root, "Arrival South Wall",          new Vector2(-52.5f, -3.65f), new Vector2(18f, 0.55f), concrete, 4, 0f, true);
        Rect(root, "Arrival West Wall Left",      new Vector2(-61.2f, 1.75f), new Vector2(0.55f, 4.3f), concrete, 4, 0f, true);
        Rect(root, "Arrival West Wall Right",     new Vector2(-61.2f, -1.75f), new Vector2(0.55f, 4.3f), concrete, 4, 0f, true);

        // Five treads step east 0.78 apart from x -60 and shrink by 0.55 each, from 4.8 to 2.6
        // units tall; each tread collides, and its front edge strip moves up 0.22 per step.
        for (int step = 0; step < 5; step++)
        {
            float x = -60f + step * 0.78f;
            Rect(root, "Old Stair Tread " + step, new Vector2(x, 0f),
                new Vector2(0.62f, 4.8f - step * 0.55f), new Color32(70, 73, 67, 255), 2, 0f, true);

            Rect(root, "Old Stair Front " + step, new Vector2(x, -1.95f + step * 0.22f),
                new Vector2(0.62f, 0.12f), new Color32(100, 94, 79, 255), 5);
        }

        // The grille has a collider spanning y -2.25 to 2.25 at x -57.2; its seven bars are drawn
        // from y -2 to 1.96 in steps of 0.66, as decoration only.
        Rect(root, "Sealed Access Grille", new Vector2(-57.2f, 0f), new Vector2(0.18f, 4.5f),
            painted, 7, 0f, true);

        for (int bar = 0; bar < 7; bar++)
        {
            Rect(root, "Access Grille Bar " + bar, new Vector2(-57.2f, -2f + bar * 0.66f),
                new Vector2(0.16f, 0.07f), stairRust, 8);
        }

        Rect(root, "Old Bench Seat",  new Vector2(-50.5f, 1.65f), new Vector2(2.2f, 0.22f), new Color32(86, 66, 48, 255), 7, 0f, true);
        Rect(root, "Old Bench Legs",  new Vector2(-50.5f, 1.25f), new Vector2(1.8f, 0.12f), painted, 6);

        Crate(root, "Arrival Luggage Crate", new Vector2(-48.2f, -1.75f), new Vector2(0.9f, 0.8f));
        Barrel(root, "Arrival Rusted Canister", new Vector2(-54.1f, 1.45f), 0.72f);

        Rect(root, "Arrival Wall Lamp", new Vector2(-50.1f, 3.15f), new Vector2(0.52f, 0.18f),
            new Color32(105, 91, 62, 255), 8);

        // A low-alpha warm circle under the wall lamp stands in for light; no Light2D is created
        // for this lamp.
        Glow(root, "Arrival Lamp Glow", new Vector2(-50.1f, 2.55f), new Vector2(2.8f, 1.9f),
            new Color(0.78f, 0.57f, 0.28f, 0.16f), 1);

        Rect(root, "Arrival Pipe", new Vector2(-55.5f, 3.1f), new Vector2(8f, 0.14f),
            new Color32(89, 83, 69, 255), 6);

        Rect(root, "Arrival Debris", new Vector2(-59.5f, -2.5f), new Vector2(1.2f, 0.55f),
            new Color32(77, 75, 66, 255), 7, -13f, true);
    }

    /// <summary>
    /// Encloses the north-west workshop room and the ventilation room north of the tunnel, places
    /// the exit signs, and also adds the east spur walls in the tunnel extension.
    /// </summary>
    private static void BuildNorthRooms(Transform root)
    {
        Color wall = new Color32(62, 68, 65, 255);

        // The north-west room's side walls at x -27.8 and -14.2 frame the north wall opening at
        // -29..-15; the jambs at y 7.5 narrow that doorway to about x -25.6 to -16.4.
        Rect(root, "North West Outer Wall",        new Vector2(-21f, 15.15f), new Vector2(13.8f, 0.7f), wall, 4, 0f, true);
        Rect(root, "North West Left Wall",         new Vector2(-27.8f, 11.1f), new Vector2(0.7f, 8.4f), wall, 4, 0f, true);
        Rect(root, "North West Right Wall",        new Vector2(-14.2f, 11.1f), new Vector2(0.7f, 8.4f), wall, 4, 0f, true);
        Rect(root, "North West Door Jamb L",       new Vector2(-25.8f, 7.5f),  new Vector2(0.45f, 1.1f), wall, 5, 0f, true);
        Rect(root, "North West Door Jamb R",       new Vector2(-16.2f, 7.5f),  new Vector2(0.45f, 1.1f), wall, 5, 0f, true);

        // The ventilation room spans x 11.8 to 28.2 and reaches y 19.1; its jambs at 16.8 and 23.2
        // stand on the edges of the 16.8..23 north wall opening.
        Rect(root, "Vent Room North Wall",         new Vector2(20f, 19.1f),   new Vector2(16.8f, 0.7f), wall, 4, 0f, true);
        Rect(root, "Vent Room West Wall",          new Vector2(11.8f, 13.1f), new Vector2(0.7f, 12.3f), wall, 4, 0f, true);
        Rect(root, "Vent Room East Wall",          new Vector2(28.2f, 13.1f), new Vector2(0.7f, 12.3f), wall, 4, 0f, true);
        Rect(root, "Vent Room Door Jamb L",        new Vector2(16.8f, 7.5f),  new Vector2(0.45f, 1.1f), wall, 5, 0f, true);
        Rect(root, "Vent Room Door Jamb R",        new Vector2(23.2f, 7.5f),  new Vector2(0.45f, 1.1f), wall, 5, 0f, true);

        // A small characterSize of 0.105 is used here so the long label fits across the room's
        // north wall.
        Label(root, "Vent Room Sign", "ВЕНТИЛЯЦИОННАЯ", new Vector2(20f, 18.25f), 0.105f,
            new Color32(190, 164, 119, 255));

        // Every exit sign shares this amber colour; the arrow points west on every sign except the
        // one in the arrival vestibule, which points east.
        Color exitAmber = new Color32(222, 184, 112, 255);

        // North main corridor
        Label(root, "Station Exit Sign West North",     "← СТАНЦИЯ", new Vector2(-36f, 6.15f), 0.15f, exitAmber);
        Label(root, "Station Exit Sign Mid West North", "← СТАНЦИЯ", new Vector2(-22f, 6.15f), 0.15f, exitAmber);
        Label(root, "Station Exit Sign Center North",   "← СТАНЦИЯ", new Vector2(-5f,  6.15f), 0.15f, exitAmber);
        Label(root, "Station Exit Sign East North",     "← СТАНЦИЯ", new Vector2(15f,  6.15f), 0.15f, exitAmber);
        Label(root, "Station Exit Sign Far East North", "← СТАНЦИЯ", new Vector2(34f,  6.15f), 0.15f, exitAmber);

        // South main corridor
        Label(root, "Station Exit Sign West South",     "← СТАНЦИЯ", new Vector2(-35f, -6.15f), 0.15f, exitAmber);
        Label(root, "Station Exit Sign Mid South",      "← СТАНЦИЯ", new Vector2(-8f,  -6.15f), 0.15f, exitAmber);
        Label(root, "Station Exit Sign East South",     "← СТАНЦИЯ", new Vector2(18f,  -6.15f), 0.15f, exitAmber);
        Label(root, "Station Exit Sign Far East South", "← СТАНЦИЯ", new Vector2(35f,  -6.15f), 0.15f, exitAmber);

        // Rooms & terminals
        Label(root, "Station Exit Sign Vent Room",       "← К СТАНЦИИ", new Vector2(20f,   10.1f),  0.13f, exitAmber);
        Label(root, "Station Exit Sign South West Room", "← К СТАНЦИИ", new Vector2(-19f,  -16.8f), 0.13f, exitAmber);
        Label(root, "Station Exit Sign South East Room", "← К СТАНЦИИ", new Vector2(25f,   -18.7f), 0.13f, exitAmber);
        Label(root, "Station Exit Sign Arrival",         "СТАНЦИЯ →",   new Vector2(-45.8f, 2.75f), 0.15f, exitAmber);

        // These span x 31.3 to 43.1 at y ±4.6, narrowing the east end of the tunnel to a corridor
        // that meets the east outer wall.
        Rect(root, "East Spur North Wall",         new Vector2(37.2f, 4.6f),  new Vector2(11.8f, 0.7f), wall, 4, 0f, true);
        Rect(root, "East Spur South Wall",         new Vector2(37.2f, -4.6f), new Vector2(11.8f, 0.7f), wall, 4, 0f, true);
    }

    /// <summary>
    /// Encloses the south-west maintenance room and the south-east ruined room below the tunnel;
    /// their door jambs sit at y -7.45, on the line of the south wall.
    /// </summary>
    private static void BuildSouthRooms(Transform root)
    {
        Color wall = new Color32(57, 63, 61, 255);

        Rect(root, "South West Outer Wall",        new Vector2(-19f, -17.75f), new Vector2(15.8f, 0.7f), wall, 4, 0f, true);
        Rect(root, "South West Left Wall",         new Vector2(-26.9f, -12.7f), new Vector2(0.7f, 10.2f), wall, 4, 0f, true);
        Rect(root, "South West Right Wall",        new Vector2(-11.1f, -12.7f), new Vector2(0.7f, 10.2f), wall, 4, 0f, true);
        Rect(root, "South West Door Jamb L",       new Vector2(-22f, -7.45f),  new Vector2(0.45f, 1.1f), wall, 5, 0f, true);
        Rect(root, "South West Door Jamb R",       new Vector2(-16f, -7.45f),  new Vector2(0.45f, 1.1f), wall, 5, 0f, true);

        Rect(root, "South East Outer Wall",        new Vector2(25f, -20.1f), new Vector2(18.8f, 0.7f), wall, 4, 0f, true);
        Rect(root, "South East Left Wall",         new Vector2(15.6f, -14f), new Vector2(0.7f, 12.4f), wall, 4, 0f, true);
        Rect(root, "South East Right Wall",        new Vector2(34.4f, -14f), new Vector2(0.7f, 12.4f), wall, 4, 0f, true);
        Rect(root, "South East Door Jamb L",       new Vector2(21.6f, -7.45f), new Vector2(0.45f, 1.1f), wall, 5, 0f, true);
        Rect(root, "South East Door Jamb R",       new Vector2(28.4f, -7.45f), new Vector2(0.45f, 1.1f), wall, 5, 0f, true);
    }

    /// <summary>
    /// Places a stationary service car on the track west of the tunnel centre; only the body
    /// collides, and the rest are overlays at higher sorting orders.
    /// </summary>
    private static void BuildTrain(Transform root)
    {
        Color body  = new Color32(64, 72, 70, 255);
        Color rust  = new Color32(119, 78, 52, 255);

        // The collidable body spans x -5.1 to 2.1 and y -1.225 to 1.225, so it blocks the track in
        // that stretch.
        Rect(root, "Abandoned Service Car Body", new Vector2(-1.5f, 0f), new Vector2(7.2f, 2.45f), body, 1, 0f, true);
        Rect(root, "Service Car Roof Panel",      new Vector2(-1.5f, 0.15f), new Vector2(6.8f, 1.9f), new Color32(48, 57, 56, 255), 2);
        Rect(root, "Service Car Rust Stripe",     new Vector2(-1.5f, -1.02f), new Vector2(7.1f, 0.18f), rust, 4);

        // The four windows sit 1.72 apart at x -4.1, -2.38, -0.66 and 1.06, each with a thin rust
        // bar drawn one order above.
        for (int index = 0; index < 4; index++)
        {
            float x = -4.1f + index * 1.72f;
            Rect(root, "Car Window " + (index + 1),
                new Vector2(x, 0.35f), new Vector2(1.05f, 0.72f),
                new Color32(14, 25, 28, 255), 3);

            Rect(root, "Window Frame " + (index + 1),
                new Vector2(x, 0.35f), new Vector2(1.14f, 0.08f),
                rust, 4);
        }

        Rect(root, "Car Door", new Vector2(2.15f, 0f), new Vector2(0.7f, 1.85f),
            new Color32(35, 43, 43, 255), 4);

        // The wheel shadows use order 0, one below the body, so only their parts outside the body
        // remain visible.
        Rect(root, "Car Wheel Shadow L", new Vector2(-3.5f, -1.35f), new Vector2(1.1f, 0.3f), new Color32(10, 14, 15, 255), 0);
        Rect(root, "Car Wheel Shadow R", new Vector2(0.5f, -1.35f), new Vector2(1.1f, 0.3f), new Color32(10, 14, 15, 255), 0);

        Rect(root, "Car Number Plate", new Vector2(-1.5f, -0.55f), new Vector2(0.7f, 0.24f),
            new Color32(148, 133, 102, 255), 5);

        Label(root, "Car Warning", "НЕ ВХОДИТЬ", new Vector2(-1.5f, 0.72f), 0.12f,
            new Color32(196, 139, 91, 255));
    }

    /// <summary>
    /// Fills the north-west room with cabinets, a workbench, crates and pipes, lines the north
    /// tunnel wall with junction boxes, and adds a telephone box and a door frame in the east
    /// extension.
    /// </summary>
    private static void BuildTechnicalDetails(Transform root)
    {
        Color metal = new Color32(78, 81, 73, 255);
        Color dark  = new Color32(42, 49, 48, 255);

        Rect(root, "West Power Cabinet 01", new Vector2(-25.3f, 11.5f), new Vector2(1.25f, 2.2f), metal, 7, 0f, true);
        Rect(root, "West Power Cabinet Door", new Vector2(-25.3f, 11.5f), new Vector2(0.96f, 1.82f), dark, 8);
        Rect(root, "West Cabinet Warning Plate", new Vector2(-25.3f, 12.15f), new Vector2(0.55f, 0.16f),
            new Color32(157, 119, 61, 255), 9);

        Rect(root, "West Power Cabinet 02", new Vector2(-23.1f, 11.5f), new Vector2(1.15f, 1.8f), new Color32(83, 76, 62, 255), 7, 0f, true);
        Rect(root, "Maintenance Workbench", new Vector2(-18.2f, 9.7f), new Vector2(3.2f, 0.75f), new Color32(92, 66, 45, 255), 7, 0f, true);
        Rect(root, "Workbench Legs", new Vector2(-18.2f, 9.25f), new Vector2(2.8f, 0.12f), dark, 6);
        Rect(root, "Tool Case", new Vector2(-17.1f, 10.25f), new Vector2(0.8f, 0.35f), new Color32(90, 88, 68, 255), 9, -5f);
        Rect(root, "Long Wrench", new Vector2(-19.2f, 10.3f), new Vector2(0.95f, 0.08f), new Color32(151, 151, 139, 255), 10, 27f);

        Crate(root, "West Wooden Crate A", new Vector2(-24f, 8.9f), new Vector2(1.15f, 1.05f));
        Crate(root, "West Wooden Crate B", new Vector2(-22.8f, 8.8f), new Vector2(0.82f, 0.8f));
        Barrel(root, "West Barrel", new Vector2(-14.8f, 10.1f), 0.78f);

        Rect(root, "West Room Main Pipe", new Vector2(-21f, 14.1f), new Vector2(11.2f, 0.22f), new Color32(105, 86, 64, 255), 6);
        Rect(root, "West Room Downpipe", new Vector2(-26.8f, 11.7f), new Vector2(0.2f, 4.2f), new Color32(101, 84, 66, 255), 6);
        Rect(root, "West Room Cable Bundle", new Vector2(-20f, 13.45f), new Vector2(8.4f, 0.07f), new Color32(19, 25, 26, 255), 8, -3f);
        Rect(root, "West Room Cable Drop", new Vector2(-15.3f, 12.4f), new Vector2(0.07f, 2.2f), new Color32(18, 23, 24, 255), 8, 3f);

        // Five boxes 15 units apart at x -32, -17, -2, 13 and 28, each with a collider and a small
        // indicator square drawn two orders above.
        for (int index = 0; index < 5; index++)
        {
            float x = -32f + index * 15f;
            Rect(root, "Wall Junction Box " + index,
                new Vector2(x, 6.15f), new Vector2(0.72f, 0.72f),
                new Color32(66, 74, 69, 255), 7, 0f, true);

            Rect(root, "Junction Box Indicator " + index,
                new Vector2(x, 6.15f), new Vector2(0.13f, 0.13f),
                new Color32(175, 117, 64, 255), 9);
        }

        Rect(root, "Emergency Telephone Box", new Vector2(5.5f, 5.8f), new Vector2(0.8f, 1.25f),
            new Color32(89, 48, 39, 255), 7, 0f, true);

        Rect(root, "Telephone Glass", new Vector2(5.5f, 6.05f), new Vector2(0.52f, 0.48f),
            new Color32(26, 39, 40, 255), 8);

        // The collidable frame is 1.2 by 3.4 at (35.8, 0), so it spans the track from y -1.7 to
        // 1.7 across x 35.2 to 36.4.
        Door(root, "North Utility Door", new Vector2(35.8f, 0f), 1.2f, 3.4f);
    }

    /// <summary>
    /// Furnishes the ventilation room with two fans, ducts, a grille and service equipment; only
    /// the cabinet, motor base and the crate and barrel bodies collide.
    /// </summary>
    private static void BuildVentilationZone(Transform root)
    {
        Color steel = new Color32(70, 78, 76, 255);
        Color blade = new Color32(111, 119, 111, 255);

        // Both fans sit at y 15.1, 7.4 units apart, and the Fan helper gives them no colliders.
        Fan(root, "Ventilation Fan A", new Vector2(16.2f, 15.1f), 2.25f, blade);
        Fan(root, "Ventilation Fan B", new Vector2(23.6f, 15.1f), 2.25f, blade);

        Rect(root, "Ventilation Duct Main", new Vector2(20f, 17.6f), new Vector2(13.2f, 0.42f), steel, 7);
        Rect(root, "Ventilation Duct Drop L", new Vector2(13.4f, 14.1f), new Vector2(0.4f, 6.6f), steel, 7);
        Rect(root, "Ventilation Duct Drop R", new Vector2(26.6f, 14.1f), new Vector2(0.4f, 6.6f), steel, 7);

        // Eight slats stacked 0.34 apart, from y 10.7 to 13.08, near the room's entrance.
        for (int index = 0; index < 8; index++)
        {
            Rect(root, "Ventilation Grille Slat " + index,
                new Vector2(19.9f, 10.7f + index * 0.34f), new Vector2(4.6f, 0.07f),
                new Color32(94, 105, 102, 255), 8);
        }

        Rect(root, "Ventilation Control Cabinet", new Vector2(13.8f, 10.2f), new Vector2(1.4f, 2.4f), steel, 8, 0f, true);
        Rect(root, "Ventilation Control Screen", new Vector2(13.8f, 10.7f), new Vector2(0.7f, 0.38f),
            new Color32(40, 73, 73, 255), 9);

        Rect(root, "Ventilation Motor Base", new Vector2(25.8f, 10.4f), new Vector2(2.2f, 0.55f), new Color32(52, 60, 59, 255), 7, 0f, true);
        Barrel(root, "Ventilation Oil Drum", new Vector2(26.6f, 12.1f), 0.86f);
        Crate(root, "Ventilation Spare Parts Crate", new Vector2(15.5f, 9.5f), new Vector2(1.2f, 1f));
        Rect(root, "Ventilation Loose Cable", new Vector2(22.2f, 9.4f), new Vector2(3.1f, 0.07f),
            new Color32(19, 25, 26, 255), 9, 14f);
    }

    /// <summary>
    /// Scatters rubble, a fallen beam, crates, barrels and remains across the south-east ruined
    /// room; most rubble pieces are rotated and collidable, which makes the room's footprint
    /// irregular.
    /// </summary>
    private static void BuildAbandonedZone(Transform root)
    {
        Color rubble = new Color32(80, 76, 68, 255);

        Rect(root, "Rubble Block A", new Vector2(17.8f, -16.8f), new Vector2(2.8f, 1.35f), rubble, 8, 12f, true);
        Rect(root, "Rubble Block B", new Vector2(19.4f, -18f), new Vector2(2.2f, 1.2f), new Color32(67, 69, 65, 255), 8, -18f, true);
        Rect(root, "Rubble Block C", new Vector2(31.5f, -17.2f), new Vector2(3.4f, 1.6f), new Color32(91, 82, 70, 255), 8, 9f, true);
        Rect(root, "Fallen Support Beam", new Vector2(29.1f, -12.2f), new Vector2(4.5f, 0.28f), new Color32(92, 67, 49, 255), 9, 21f, true);
        Rect(root, "Collapsed Ceiling Slab", new Vector2(33f, -10.3f), new Vector2(2.8f, 1.15f), new Color32(76, 78, 72, 255), 8, -13f, true);
        Rect(root, "Bent Metal Sheet", new Vector2(17.6f, -12.4f), new Vector2(2.3f, 0.24f), new Color32(78, 86, 83, 255), 9, -28f);

        Crate(root, "Abandoned Crate A", new Vector2(31.7f, -11.8f), new Vector2(1.2f, 1.05f));
        Barrel(root, "Abandoned Barrel A", new Vector2(33f, -15f), 0.82f);
        Barrel(root, "Abandoned Barrel B", new Vector2(18.2f, -10.2f), 0.74f);
        // The second set of remains uses a smaller scale, and Skeleton scales every bone offset
        // and size by it.
        Skeleton(root, "Old Remains A", new Vector2(26f, -17.6f), 0.95f);
        Skeleton(root, "Old Remains B", new Vector2(21.6f, -12.8f), 0.75f);

        Rect(root, "Broken Lamp Housing", new Vector2(30.2f, -8.8f), new Vector2(0.8f, 0.3f), new Color32(54, 62, 60, 255), 9, -18f);
        Rect(root, "Broken Lamp Glass", new Vector2(30.2f, -9.1f), new Vector2(0.52f, 0.08f), new Color32(91, 116, 116, 180), 10);
    }

    /// <summary>
    /// Combines real 2D lights with painted glow circles: one global light sets the base
    /// brightness, a row of cold lamps runs along the north side and amber emergency lamps along
    /// the south, and each lamp also gets a low-alpha pool at order -15 or -14.
    /// </summary>
    private static void BuildLighting(Transform root)
    {
        CreateGlobalTunnelLight(root);

        Color warmBulb   = new Color32(193, 139, 78, 255);
        Color coldBulb   = new Color32(99, 145, 157, 255);

        // Six cold lamp positions along y 6.4, extending to x 40 inside the east spur.
        float[] coldX =
        {
            -34f, -24f, -10f, 10f, 31f, 40f
        };

        for (int index = 0; index < coldX.Length; index++)
        {
            float x = coldX[index];

            // Each pool is a 4.8×3.1 circle at 7% alpha centred 1.9 units below its lamp, tinting
            // the floor even when lighting is unavailable.
            Glow(root, "Cold Tunnel Pool " + index,
                new Vector2(x, 4.5f), new Vector2(4.8f, 3.1f),
                new Color(0.27f, 0.48f, 0.53f, 0.070f), -15);

            Rect(root, "Cold Ceiling Lamp " + index,
                new Vector2(x, 6.4f), new Vector2(0.82f, 0.18f),
                coldBulb, 12);

            Rect(root, "Lamp Housing " + index,
                new Vector2(x, 6.62f), new Vector2(1.12f, 0.22f),
                new Color32(39, 47, 47, 255), 11);

            // Intensity 0.06 with a 2.4-unit reach gives only a faint local lift over the 0.16
            // ambient; the 360 angle makes the light omnidirectional.
            CreatePointLight(root, "Ceiling Lamp Light " + index,
                new Vector2(x, 5.65f), new Color(0.48f, 0.66f, 0.72f),
                0.06f, 2.4f, 360f);
        }

        float[] emergencyX =
        {
            -30f, -2f, 18f, 36f
        };

        // Four emergency lamps along the south wall at y -6.25, with their lights 0.7 units toward
        // the tunnel centre.
        for (int index = 0; index < emergencyX.Length; index++)
        {
            float x = emergencyX[index];

            Glow(root, "Emergency Amber Pool " + index,
                new Vector2(x, -4.5f), new Vector2(4.2f, 2.8f),
                new Color(0.72f, 0.39f, 0.16f, 0.070f), -14);

            Rect(root, "Emergency Amber Lamp " + index,
                new Vector2(x, -6.25f), new Vector2(0.72f, 0.16f),
                warmBulb, 12);

            CreatePointLight(root, "Emergency Lamp Light " + index,
                new Vector2(x, -5.55f), new Color(1f, 0.58f, 0.28f),
                0.07f, 2.2f, 360f);
        }

        // These room pools use higher alpha, from 0.12 to 0.18, than the 0.07 of the corridor
        // pools, and the three rooms get no Light2D of their own, only the pools and the lamp
        // rectangles below.
        Glow(root, "West Workshop Warm Pool", new Vector2(-20f, 12.8f), new Vector2(6f, 4.2f),
            new Color(0.75f, 0.49f, 0.23f, 0.16f), -14);

        Glow(root, "Vent Room Cold Pool", new Vector2(20f, 15.8f), new Vector2(8f, 5.5f),
            new Color(0.25f, 0.48f, 0.56f, 0.18f), -14);

        Glow(root, "Abandoned Room Weak Amber Pool", new Vector2(28f, -14f), new Vector2(7f, 4f),
            new Color(0.62f, 0.31f, 0.16f, 0.12f), -14);

        Rect(root, "West Room Ceiling Lamp", new Vector2(-21f, 14.6f), new Vector2(0.7f, 0.15f), warmBulb, 12);
        Rect(root, "Vent Room Ceiling Lamp", new Vector2(20f, 18.2f),  new Vector2(0.8f, 0.15f), coldBulb, 12);
        Rect(root, "Maintenance Room Ceiling Lamp", new Vector2(-19f, -16.8f), new Vector2(0.7f, 0.15f), warmBulb, 12);
    }

    /// <summary>
    /// A single global Light2D at intensity 0.16 lights every lit sprite dimly with a cool tint, so
    /// the point lights and the flashlight stand out.
    /// </summary>
    private static void CreateGlobalTunnelLight(Transform parent)
    {
        GameObject lightObject      = new GameObject("Tunnel Ambient Darkness");
        lightObject.transform.SetParent(parent, false);

        Light2D ambient             = lightObject.AddComponent<Light2D>();
        ambient.lightType           = Light2D.LightType.Global;
        ambient.color               = new Color(0.58f, 0.66f, 0.72f);
        ambient.intensity           = 0.16f;
    }

    /// <summary>
    /// Creates a point Light2D whose inner radius and angle are fixed fractions of the outer
    /// values. For example, radius 2.4 and angle 360 give an inner radius of 0.6 and an inner angle
    /// of 259.2.
    /// </summary>
    private static void CreatePointLight(Transform parent, string name, Vector2 position,
            Color color, float intensity, float radius, float angle)
    {
        GameObject lightObject      = new GameObject(name);
        lightObject.transform.SetParent(parent, false);
        // The z of -0.1 places the light slightly toward the camera, the same offset used for the
        // player flashlight.
        lightObject.transform.localPosition = new Vector3(position.x, position.y, -0.1f);

        Light2D light               = lightObject.AddComponent<Light2D>();
        light.lightType             = Light2D.LightType.Point;
        // Blend style 0 is the first blend style defined in the 2D renderer data; every light
        // created here uses it.
        light.blendStyleIndex       = 0;
        light.color                 = color;
        light.intensity             = intensity;
        light.pointLightInnerRadius = radius * 0.25f;
        light.pointLightOuterRadius = radius;
        light.pointLightInnerAngle  = angle * 0.72f;
        light.pointLightOuterAngle  = angle;
    }

    /// <summary>
    /// Runs only in play mode. Each frame it enforces the camera size and, once a player exists,
    /// sets up and then aims the flashlight; it never moves the camera.
    /// </summary>
    private void LateUpdate()
    {
        // Without this guard the ExecuteAlways attribute would let the editor add a flashlight to
        // the player and change its material while editing.
        if (!Application.isPlaying)
        {
            return;
        }

        if (tunnelCamera == null)
        {
            tunnelCamera = Camera.main;
        }

        // The size is written every frame, so any other script that changes the orthographic size
        // is overridden after its own Update; perspective cameras are left alone.
        if (tunnelCamera != null && tunnelCamera.orthographic)
        {
            tunnelCamera.orthographicSize = TunnelCameraSize;
        }

        // The search only runs while no player is cached. If the cached player is destroyed,
        // Unity's null comparison becomes true and the next Player-tagged object gets its own new
        // flashlight.
        if (followedPlayer == null)
        {
            GameObject player = GameObject.FindGameObjectWithTag("Player");

            if (player == null)
            {
                return;
            }

            followedPlayer = player.transform;

            SpriteRenderer playerRenderer = player.GetComponent<SpriteRenderer>();

            // Switching the player to the lit material makes it respond to the same 2D lights as
            // the tunnel; if the shader was not found, the player's material is left unchanged.
            if (playerRenderer != null && LitMaterial != null)
            {
                playerRenderer.sharedMaterial = LitMaterial;
            }

            // The flashlight is parented to the player rather than to the generated root, so
            // BuildTunnel does not remove it and it moves with the player automatically.
            GameObject lightObject    = new GameObject("Player Flashlight");
            lightObject.transform.SetParent(followedPlayer, false);
            lightObject.transform.localPosition = new Vector3(0.18f, 0.08f, -0.1f);

            playerFlashlight          = lightObject.AddComponent<Light2D>();
            playerFlashlight.lightType = Light2D.LightType.Point;
            playerFlashlight.blendStyleIndex = 0;
            playerFlashlight.color    = new Color(1f, 0.91f, 0.72f);
            playerFlashlight.intensity = 0.90f;
            playerFlashlight.pointLightInnerRadius = 0.35f;
            playerFlashlight.pointLightOuterRadius = 7.2f;
            playerFlashlight.pointLightInnerAngle  = 48f;
            // Inner and outer angles of 48 and 76 degrees give a narrow cone with a soft edge,
            // reaching 7.2 units, much further than the 2.4-unit ceiling lamps.
            playerFlashlight.pointLightOuterAngle  = 76f;
        }

        // The component is looked up every frame, so adding or removing it during play takes
        // effect immediately; when it is absent the light aims along +X.
        PlayerMovement2D movement = followedPlayer.GetComponent<PlayerMovement2D>();

        Vector2 direction = movement != null
            ? movement.FacingDirection
            : Vector2.right;

        // A squared magnitude above 0.001 requires a length of about 0.032 or more, so a near-zero
        // facing vector keeps the last rotation instead of snapping to an arbitrary angle.
        if (direction.sqrMagnitude > 0.001f && playerFlashlight != null)
        {
            // The cone of a point Light2D is centred on its local +Y, while Atan2 measures from
            // +X, hence the -90. Facing (1, 0) gives 0 - 90 = -90, turning +Y to +X; facing (0,
            // -1) gives -90 - 90 = -180, pointing the cone down.
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90f;
            playerFlashlight.transform.localRotation = Quaternion.Euler(0f, 0f, angle);
        }
    }

    /// <summary>
    /// Creates nine canisters, one for each FuelSpawn marker placed by BuildMarkers, which
    /// therefore has to run first.
    /// </summary>
    private void BuildFuelPickups(Transform root)
    {
        CreateFuelCanister(root, "Fuel Canister 01", "FuelSpawn_01");
        CreateFuelCanister(root, "Fuel Canister 02", "FuelSpawn_02");
        CreateFuelCanister(root, "Fuel Canister 03", "FuelSpawn_03");
        CreateFuelCanister(root, "Fuel Canister 04", "FuelSpawn_04");
        CreateFuelCanister(root, "Fuel Canister 05", "FuelSpawn_05");
        CreateFuelCanister(root, "Fuel Canister 06", "FuelSpawn_06");
        CreateFuelCanister(root, "Fuel Canister 07", "FuelSpawn_07");
        CreateFuelCanister(root, "Fuel Canister 08", "FuelSpawn_08");
        CreateFuelCanister(root, "Fuel Canister 09", "FuelSpawn_09");
    }

    private void CreateFuelCanister(Transform root, string canisterName, string markerName)
    {
        // Find searches direct children of the new root only, and markers are created directly
        // under it, so a marker moved deeper in the hierarchy would not be found.
        Transform marker = root.Find(markerName);

        // When a marker is missing, that canister is skipped with an error logged against this
        // component, and the rest are still built.
        if (marker == null)
        {
            Debug.LogError("Missing fuel spawn marker: " + markerName, this);
            return;
        }

        GameObject fuelCanister = new GameObject(canisterName);
        fuelCanister.transform.SetParent(root, false);
        // Both the marker and the canister are children of the same root, so copying the local
        // position puts the canister exactly on its marker.
        fuelCanister.transform.localPosition = marker.localPosition;

        // The canister's parts are built as children of the canister, so their positions are
        // offsets from its centre; their orders from 13 to 23 draw them above every prop, and the
        // glow sits lowest at 13.
        Glow(fuelCanister.transform, "Canister Glow",
            Vector2.zero, new Vector2(1.2f, 1.2f),
            new Color(0.95f, 0.48f, 0.12f, 0.18f), 13);

        Rect(fuelCanister.transform, "Canister Body",
            Vector2.zero, new Vector2(0.58f, 0.72f),
            new Color32(174, 91, 37, 255), 20);

        Rect(fuelCanister.transform, "Canister Shoulder",
            new Vector2(0f, 0.39f), new Vector2(0.42f, 0.12f),
            new Color32(194, 112, 49, 255), 21);

        Rect(fuelCanister.transform, "Canister Neck",
            new Vector2(0.08f, 0.49f), new Vector2(0.22f, 0.14f),
            new Color32(115, 83, 53, 255), 22);

        Rect(fuelCanister.transform, "Canister Cap",
            new Vector2(0.08f, 0.58f), new Vector2(0.29f, 0.08f),
            new Color32(54, 61, 56, 255), 23);

        Rect(fuelCanister.transform, "Canister Label Stripe",
            new Vector2(0f, -0.03f), new Vector2(0.61f, 0.16f),
            new Color32(224, 174, 77, 255), 22);

        Rect(fuelCanister.transform, "Canister Handle Left",
            new Vector2(-0.12f, 0.47f), new Vector2(0.07f, 0.25f),
            new Color32(49, 55, 51, 255), 23);

        Rect(fuelCanister.transform, "Canister Handle Right",
            new Vector2(0.12f, 0.47f), new Vector2(0.07f, 0.25f),
            new Color32(49, 55, 51, 255), 23);

        Label(fuelCanister.transform, "Canister Mark", "F",
            new Vector2(0f, -0.03f), 0.13f,
            new Color32(52, 43, 31, 255));

        // The pickup behaviour is added after all the visual children exist; no collider is
        // created here for the canister or its parts.
        fuelCanister.AddComponent<FuelPickup>();
    }

    /// <summary>
    /// Optional clutter along the main tunnel walls and floor; the trolley and both concrete debris
    /// pieces carry colliders, so disabling decorations also opens up those spots.
    /// </summary>
    private static void BuildScatteredDetails(Transform root)
    {
        Rect(root, "Main North Pipe Long", new Vector2(-3f, 6.85f), new Vector2(23f, 0.16f), new Color32(104, 87, 67, 255), 7);
        Rect(root, "Main South Cable Run", new Vector2(2f, -6.85f), new Vector2(24f, 0.09f), new Color32(18, 23, 25, 255), 7);

        // Nine clamps 8 apart from x -35 to 29 sit on the north pipe, and each has a damp streak
        // 2.1 units to its east whose tilt alternates between 4 and -5 degrees.
        for (int index = 0; index < 9; index++)
        {
            float x = -35f + index * 8f;
            Rect(root, "Pipe Clamp " + index,
                new Vector2(x, 6.83f), new Vector2(0.14f, 0.34f),
                new Color32(57, 65, 63, 255), 8);

            Rect(root, "Wall Damp Streak " + index,
                new Vector2(x + 2.1f, 6.25f), new Vector2(0.18f, 0.85f),
                new Color(0.11f, 0.18f, 0.18f, 0.65f), 6, index % 2 == 0 ? 4f : -5f);
        }

        // These crates and barrels sit near both tunnel ends, close to the west passage and the
        // east spur.
        Crate(root, "Main Crate Cluster A", new Vector2(-36f, 4.35f), new Vector2(1.15f, 1.05f));
        Crate(root, "Main Crate Cluster B", new Vector2(-34.8f, 3.95f), new Vector2(0.85f, 0.78f));
        Crate(root, "Main Crate Cluster C", new Vector2(37.8f, -3.9f), new Vector2(1.35f, 1.1f));

        Barrel(root, "Main Rust Barrel A", new Vector2(34.8f, 4.2f), 0.82f);
        Barrel(root, "Main Rust Barrel B", new Vector2(-37.5f, -3.9f), 0.72f);

        Rect(root, "Abandoned Hand Trolley", new Vector2(-29f, -4.4f), new Vector2(1.9f, 0.62f), new Color32(68, 77, 74, 255), 8, -16f, true);
        Rect(root, "Trolley Handle", new Vector2(-30f, -3.9f), new Vector2(0.95f, 0.09f), new Color32(103, 111, 105, 255), 9, 32f);

        Rect(root, "Broken Lantern A", new Vector2(12.5f, 5.1f), new Vector2(0.55f, 0.34f), new Color32(63, 70, 66, 255), 9, 17f);
        Rect(root, "Broken Lantern Glass A", new Vector2(12.5f, 4.9f), new Vector2(0.3f, 0.1f), new Color32(92, 119, 121, 160), 10);

        Rect(root, "Cable Coil A", new Vector2(-7.5f, -5.1f), new Vector2(1.3f, 0.18f), new Color32(18, 24, 25, 255), 8, 12f);
        Rect(root, "Cable Coil B", new Vector2(8.4f, 4.9f), new Vector2(1.05f, 0.16f), new Color32(18, 24, 25, 255), 8, -18f);

        Rect(root, "Concrete Debris A", new Vector2(-11.5f, -5.3f), new Vector2(1.7f, 0.65f), new Color32(79, 78, 69, 255), 7, 18f, true);
        Rect(root, "Concrete Debris B", new Vector2(39f, 3.4f), new Vector2(1.8f, 0.7f), new Color32(78, 75, 68, 255), 7, -12f, true);
    }

    /// <summary>
    /// Builds a fan from stacked circles and rotated bars around one centre; the sizes are
    /// fractions of the diameter, and none of the parts collide.
    /// </summary>
    private static void Fan(Transform root, string name, Vector2 position, float diameter, Color bladeColor)
    {
        Glow(root, name + " Shadow", position, new Vector2(diameter * 1.45f, diameter * 1.45f), new Color(0.10f, 0.15f, 0.16f, 0.35f), 4);
        Shape(root, name + " Outer Ring", position, new Vector2(diameter, diameter), new Color32(32, 41, 42, 255), 8, 0f, false, true);
        Shape(root, name + " Inner Ring", position, new Vector2(diameter * 0.82f, diameter * 0.82f), new Color32(94, 105, 101, 255), 9, 0f, false, true);
        Shape(root, name + " Hub", position, new Vector2(diameter * 0.22f, diameter * 0.22f), new Color32(39, 48, 48, 255), 12, 0f, false, true);

        // Each blade is a bar centred on the hub, so it sticks out on both sides; five bars 72
        // degrees apart therefore show as ten evenly spaced spokes.
        for (int index = 0; index < 5; index++)
        {
            float rotation = index * 72f;
            Rect(root, name + " Blade " + index, position, new Vector2(diameter * 0.62f, diameter * 0.11f), bladeColor, 10, rotation);
        }

        // For diameter 2.25 at y 15.1 the mount sits at y 16.495 and is 2.7 units wide, just above
        // the 1.125 outer radius.
        Rect(root, name + " Mount Top", new Vector2(position.x, position.y + diameter * 0.62f),
            new Vector2(diameter * 1.2f, 0.16f), new Color32(54, 63, 62, 255), 7);
    }

    /// <summary>
    /// The collidable crate body is sized by the caller; the plank, brace and band are overlays
    /// placed and sized as fractions of it, so they stay in proportion at any crate size.
    /// </summary>
    private static void Crate(Transform root, string name, Vector2 position, Vector2 size)
    {
        Color wood = new Color32(91, 68, 48, 255);
        Rect(root, name, position, size, wood, 8, 0f, true);
        Rect(root, name + " Top Plank", new Vector2(position.x, position.y + size.y * 0.28f),
            new Vector2(size.x * 0.9f, 0.09f), new Color32(119, 91, 63, 255), 9);
        // The brace is stretched to 1.05 of the height and rotated 35 degrees, so its ends reach
        // past the crate's top and bottom edges.
        Rect(root, name + " Diagonal Brace", position, new Vector2(size.x * 0.12f, size.y * 1.05f),
            new Color32(58, 48, 39, 255), 10, 35f);
        Rect(root, name + " Metal Band", new Vector2(position.x - size.x * 0.28f, position.y),
            new Vector2(0.07f, size.y * 0.9f), new Color32(105, 108, 99, 255), 10);
    }

    /// <summary>
    /// The body is 0.78 as wide as it is tall and is the only collidable part; the rims sit at
    /// ±0.32 of the height, 0.64 of the height apart.
    /// </summary>
    private static void Barrel(Transform root, string name, Vector2 position, float size)
    {
        Rect(root, name, position, new Vector2(size * 0.78f, size), new Color32(82, 75, 62, 255), 8, 0f, true);
        Rect(root, name + " Upper Rim", new Vector2(position.x, position.y + size * 0.32f),
            new Vector2(size * 0.82f, 0.09f), new Color32(122, 124, 111, 255), 9);
        Rect(root, name + " Lower Rim", new Vector2(position.x, position.y - size * 0.32f),
            new Vector2(size * 0.82f, 0.09f), new Color32(111, 113, 104, 255), 9);
        Rect(root, name + " Rust Streak", new Vector2(position.x + size * 0.12f, position.y),
            new Vector2(0.08f, size * 0.55f), new Color32(125, 72, 47, 255), 10);
    }

    /// <summary>
    /// Lays out remains horizontally, with the skull west and the leg east; every offset and size
    /// is multiplied by scale, so the figure keeps its proportions. Nothing in it collides.
    /// </summary>
    private static void Skeleton(Transform root, string name, Vector2 position, float scale)
    {
        Color bone = new Color32(157, 148, 124, 255);
        Glow(root, name + " Dust Shadow", position, new Vector2(2.1f * scale, 0.8f * scale), new Color(0.02f, 0.03f, 0.03f, 0.42f), 3);
        Shape(root, name + " Skull", new Vector2(position.x - 0.62f * scale, position.y + 0.12f * scale),
            new Vector2(0.34f * scale, 0.34f * scale), bone, 10, 0f, false, true);
        Rect(root, name + " Spine", new Vector2(position.x - 0.10f * scale, position.y), new Vector2(0.85f * scale, 0.11f * scale), bone, 10, -8f);

        for (int index = 0; index < 4; index++)
        {
            // For scale 0.95 at x 26 the ribs fall at about 25.905, 26.057, 26.209 and 26.361,
            // alternating 0.171 above and below the spine with a tilt of ±28 degrees.
            float x = position.x - 0.10f * scale + index * 0.16f * scale;
            Rect(root, name + " Rib " + index, new Vector2(x, position.y + (index % 2 == 0 ? 0.18f : -0.18f) * scale),
                new Vector2(0.42f * scale, 0.055f * scale), bone, 10, index % 2 == 0 ? 28f : -28f);
        }

        Rect(root, name + " Leg", new Vector2(position.x + 0.65f * scale, position.y - 0.10f * scale),
            new Vector2(0.78f * scale, 0.09f * scale), bone, 10, 13f);
    }

    /// <summary>
    /// Only the frame collides; the panel is inset to 82% of the width and 90% of the height, and
    /// the handle sits a quarter of the width right of centre.
    /// </summary>
    private static void Door(Transform root, string name, Vector2 position, float width, float height)
    {
        Rect(root, name + " Frame", position, new Vector2(width, height), new Color32(32, 39, 39, 255), 7, 0f, true);
        Rect(root, name + " Panel", position, new Vector2(width * 0.82f, height * 0.9f), new Color32(76, 82, 76, 255), 8);
        Rect(root, name + " Handle", new Vector2(position.x + width * 0.25f, position.y),
            new Vector2(0.08f, 0.42f), new Color32(154, 132, 96, 255), 9);
    }

    /// <summary>
    /// A marker is an empty transform with no components, found later by its name; its only data is
    /// the local position.
    /// </summary>
    private static void Marker(Transform parent, string name, Vector2 position)
    {
        GameObject marker = new GameObject(name);
        marker.transform.SetParent(parent, false);
        marker.transform.localPosition = new Vector3(position.x, position.y, 0f);
    }

    /// <summary>
    /// Places the named spawn and return points and the nine fuel markers; CreateFuelCanister finds
    /// the fuel markers by these exact names, so renaming one breaks its canister.
    /// </summary>
    private static void BuildMarkers(Transform root)
    {
        // The spawn sits just inside the west outer wall gap, and the return point at the centre
        // of the vestibule floor.
        Marker(root, "TunnelPlayerSpawn", new Vector2(-42.54f, 0.12f));
        Marker(root, "TunnelReturnPoint", new Vector2(-52.5f, 0f));

        // The fuel markers spread across the main tunnel, the ventilation room, the north-west
        // room and the south-east room.
        Marker(root, "FuelSpawn_01", new Vector2(-7.5f, 3.1f));
        Marker(root, "FuelSpawn_02", new Vector2(17.2f, -3.3f));
        Marker(root, "FuelSpawn_03", new Vector2(20f, 13.6f));
        Marker(root, "FuelSpawn_04", new Vector2(-33.5f, -3.2f));
        Marker(root, "FuelSpawn_05", new Vector2(-20.5f, 12.3f));
        Marker(root, "FuelSpawn_06", new Vector2(24.8f, -14.6f));
        Marker(root, "FuelSpawn_07", new Vector2(4f, -4.2f));
        Marker(root, "FuelSpawn_08", new Vector2(-13.5f, -3.8f));
        Marker(root, "FuelSpawn_09", new Vector2(32f, 3.1f));
    }
}
