/*
 * Keeps one generator fuel level in static fields that every instance shares and that survive
 * scene loads, and drives the station's global 2D light and a sprite fuel bar from that level.
 * Awake copies this component's maximum and consumption rate into the shared state, but it sets
 * the starting fuel only when nothing has initialised it yet, so a level from RestoreFuel or an
 * earlier scene is kept. Outside code drains fuel through AdvanceFuel. Update finds the tagged
 * player, shows the HUD prompt in range and refuels on an E press by spending one inventory
 * canister. ResetForNewRun clears the shared state, so the next Awake applies startingFuel again.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;

[DisallowMultipleComponent]
public sealed class GeneratorRefueling : MonoBehaviour
{
    [Header("Fuel Settings")]
    [SerializeField, Min(1f)] private float maximumFuel = 100f;
    [SerializeField, Min(1f)] private float fuelPerCanister = 10f;
    [SerializeField, Min(0f)] private float consumptionPerSecond = 0.155f;
    [SerializeField, Range(0f, 100f)] private float startingFuel = 50f;

    [Header("Interaction")]
    [SerializeField, Min(0.1f)] private float interactionDistance = 2.5f;

    // Fuel state is static so it persists between scenes until the game resets it.
    private static bool fuelInitialized;
    private static float currentFuel;
    private static float currentMaximumFuel = 100f;
    private static float activeConsumptionPerSecond;

    /// <summary>
    /// Before any initialisation the generator counts as running, so the lights stay on until Awake
    /// or RestoreFuel sets a level. After that, anything at or below 0.01 counts as empty.
    /// </summary>
    public static bool IsGeneratorRunning => !fuelInitialized || currentFuel > 0.01f;

    public static void AdvanceFuel(float deltaTime)
    {
        // Nothing drains until initialised, once empty, or when the rate is zero. For example, a
        // rate of 0.155 over a 0.5 s step removes 0.0775, and the result is floored at zero.
        if (!fuelInitialized || !IsGeneratorRunning || activeConsumptionPerSecond <= 0f) return;

        currentFuel = Mathf.Max(0f, currentFuel - activeConsumptionPerSecond * deltaTime);
    }

    public static float CurrentFuelPercent
    {
        // Returns 0 for a non-positive maximum, otherwise the fuel as a clamped 0–100 percentage,
        // so 25 of 100 gives 25.
        get => currentMaximumFuel <= 0f
            ? 0f
            : Mathf.Clamp01(currentFuel / currentMaximumFuel) * 100f;
    }
    public static float CurrentFuelAmount => fuelInitialized ? currentFuel : 0f;
    public static float CurrentMaximumFuel => currentMaximumFuel;

    public static void RestoreFuel(float amount, float maximum)
    {
        // The maximum becomes at least 1 and the amount is clamped into range, so (150, 100)
        // stores 100. Marking the state initialised stops a later Awake from overwriting it with
        // startingFuel, and the consumption rate is left unchanged.
        currentMaximumFuel = Mathf.Max(1f, maximum);
        currentFuel = Mathf.Clamp(amount, 0f, currentMaximumFuel);
        fuelInitialized = true;
    }

    public static void ResetForNewRun()
    {
        // Uninitialised state makes IsGeneratorRunning read true, and consumption stays zero until
        // some Awake sets a rate again.
        fuelInitialized = false;
        currentFuel = 0f;
        currentMaximumFuel = 100f;
        activeConsumptionPerSecond = 0f;
    }
    /// <summary>
    /// Divides the shared fuel by this instance's serialized maximumFuel rather than by
    /// currentMaximumFuel.
    /// </summary>
    public float FuelPercent => maximumFuel <= 0f
        ? 0f
        : currentFuel / maximumFuel * 100f;
    public bool IsRunning => IsGeneratorRunning;

    private Transform player;
    private Light2D stationGlobalLight;
    /// <summary>
    /// Intensity the global light had when it was found, used whenever the generator runs and again
    /// on destroy.
    /// </summary>
    private float normalLightIntensity = 1f;
    /// <summary>
    /// Whether the player was in range on the previous frame.
    /// </summary>
    private bool wasInRange;
    private Transform fuelBarRoot;
    private SpriteRenderer fuelBarBackground;
    private SpriteRenderer fuelBarFill;
    /// <summary>
    /// A single 1x1 white sprite, created once and shared by every instance, which both bar parts
    /// stretch through their scale.
    /// </summary>
    private static Sprite whiteSprite;

    private void Awake()
    {
        // Every Awake overwrites the shared maximum and rate with this instance's settings, even
        // when the fuel amount is already initialised.
        currentMaximumFuel = maximumFuel;
        activeConsumptionPerSecond = consumptionPerSecond;
        if (!fuelInitialized)
        {
            currentFuel = Mathf.Clamp(startingFuel, 0f, maximumFuel);
            fuelInitialized = true;
        }

        // The light must be cached before the first lighting update, and the bar must exist before
        // UpdateFuelBar can size it.
        CacheStationLight();
        CreateFuelBar();
        UpdateFuelBar();
        UpdateStationLighting();
    }

    // Fuel depletion happens elsewhere through AdvanceFuel. This script handles the
    // station's visual state, the prompt, the fuel bar and explicit refuelling.
    private void Update()
    {
        if (player == null)
        {
            // The player is searched by tag each frame until found, so a player spawned later is
            // still picked up.
            GameObject playerObject = GameObject.FindGameObjectWithTag("Player");
            if (playerObject != null) player = playerObject.transform;
        }

        UpdateFuelBar();

        // Range is measured in 2D and ignores z.
        bool playerInRange = player != null &&
            Vector2.Distance(player.position, transform.position) <= interactionDistance;
        FuelHud hud = FuelHud.Instance;

        if (hud != null) hud.SetGeneratorPrompt(playerInRange);
        if (playerInRange && !wasInRange && hud != null) hud.SetGeneratorPrompt(true);
        wasInRange = playerInRange;

        // Keyboard.current is null when no keyboard is present, so it is checked before reading
        // the E key.
        if (playerInRange && Keyboard.current != null && Keyboard.current.eKey.wasPressedThisFrame)
            TryRefuel(hud);

        UpdateFuelBar();
        UpdateStationLighting();
    }

    // Each spent canister adds fuelPerCanister, never exceeding the maximum.
    // A canister is not spent when the generator is already full.
    private void TryRefuel(FuelHud hud)
    {
        // The 0.01 margin treats a level just under this instance's maximumFuel as full.
        if (currentFuel >= maximumFuel - 0.01f)
        {
            if (hud != null) hud.ShowMessage("Генератор уже заправлен", 1.8f);
            return;
        }

        // One canister must be spent successfully before any fuel is added.
        if (!FuelInventory.TrySpend(1))
        {
            if (hud != null) hud.ShowMessage("Недостаточно топлива", 1.8f);
            return;
        }

        // Writes the shared static level, so every instance sees it. For example, 95 plus a
        // 10-unit canister with a maximum of 100 becomes 100.
        currentFuel = Mathf.Min(maximumFuel, currentFuel + fuelPerCanister);
        if (hud != null) hud.ShowMessage("Генератор заправлен", 1.8f);
        UpdateFuelBar();
        UpdateStationLighting();
    }

    private void CreateFuelBar()
    {
        if (whiteSprite == null)
        {
            Texture2D texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            texture.SetPixel(0, 0, Color.white);
            texture.Apply();
            whiteSprite = Sprite.Create(texture, new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
        }

        // The bar is a child placed 0.43 units above the generator, so it follows the generator's
        // position and scale.
        GameObject root = new GameObject("Generator Fuel Bar");
        fuelBarRoot = root.transform;
        fuelBarRoot.SetParent(transform, false);
        fuelBarRoot.localPosition = new Vector3(0f, 0.43f, 0f);
        fuelBarRoot.localRotation = Quaternion.identity;
        fuelBarRoot.localScale = Vector3.one;

        // Sorting orders 100 and 101 draw the fill in front of the background. The background's
        // 1.55 width leaves 0.03 showing on each side of the 1.49 fill.
        fuelBarBackground = CreateBarPart(
            "Background", fuelBarRoot, 1.55f, 0.09f,
            new Color(0.08f, 0.09f, 0.07f, 0.95f), 100);
        fuelBarFill = CreateBarPart(
            "Fill", fuelBarRoot, 1.49f, 0.045f,
            new Color(0.69f, 0.75f, 0.48f, 1f), 101);
    }

    private static SpriteRenderer CreateBarPart(
        string objectName,
        Transform parent,
        float width,
        float height,
        Color color,
        int sortingOrder)
    {
        GameObject part = new GameObject(objectName);
        part.transform.SetParent(parent, false);
        part.transform.localScale = new Vector3(width, height, 1f);

        SpriteRenderer renderer = part.AddComponent<SpriteRenderer>();
        renderer.sprite = whiteSprite;
        renderer.color = color;
        renderer.sortingOrder = sortingOrder;
        return renderer;
    }

    private void UpdateFuelBar()
    {
        if (fuelBarFill == null) return;

        // The fill stays anchored at its left edge. With a fraction of 0.5, scale x is 0.745 and x
        // is −0.745 + 0.3725 = −0.3725, so the left edge remains at −0.745. A z of −0.01 puts it
        // slightly in front of the background.
        float fraction = Mathf.Clamp01(CurrentFuelPercent / 100f);
        float fullWidth = 1.49f;
        fuelBarFill.transform.localScale = new Vector3(fullWidth * fraction, 0.045f, 1f);
        fuelBarFill.transform.localPosition = new Vector3(
            -fullWidth * 0.5f + fullWidth * fraction * 0.5f,
            0f,
            -0.01f);
        // Hidden when nearly empty, so no sliver is drawn.
        fuelBarFill.enabled = fraction > 0.001f;
    }

    private void CacheStationLight()
    {
        // Takes the first non-null global Light2D found. With FindObjectsSortMode.None, which one
        // is picked among several is not in a set order.
        Light2D[] lights = FindObjectsByType<Light2D>(FindObjectsSortMode.None);
        for (int i = 0; i < lights.Length; i++)
        {
            if (lights[i] == null || lights[i].lightType != Light2D.LightType.Global)
                continue;

            stationGlobalLight = lights[i];
            normalLightIntensity = stationGlobalLight.intensity;
            return;
        }
    }

    private void UpdateStationLighting()
    {
        // Switches the light fully off when the generator is empty and back to its cached
        // intensity while it runs.
        if (stationGlobalLight != null)
            stationGlobalLight.intensity = IsRunning ? normalLightIntensity : 0f;
    }

    // Restore the global light so the next scene never inherits a dark state.
    private void OnDestroy()
    {
        if (stationGlobalLight != null)
            stationGlobalLight.intensity = normalLightIntensity;
    }
}
