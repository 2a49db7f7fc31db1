/*
 * Runs a timed survival loop for the player object: each frame it counts down the run timer,
 * derives an in-game day and clock from it, advances generator fuel, and drains or refills oxygen
 * depending on the active scene and whether the generator runs. Run state lives in static fields,
 * so it carries across scene loads. Awake only seeds oxygen and the timer when their initialized
 * flags are false, and RestoreSaveState or ResetForNewRun set or clear those flags so the next
 * Awake keeps or reseeds them. Awake also builds the HUD, pause menu, gas mask sprite and station
 * flashlight in code, and Update keeps them in step. A run ends once, through TriggerGameOver,
 * TriggerCombatGameOver or TriggerVictory, each of which freezes time and starts an ending
 * sequence.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

[DisallowMultipleComponent]
public sealed class OxygenSystem : MonoBehaviour
{
    /// <summary>
    /// IsGameOver becomes true only after a death, while IsRunEnded becomes true after a death or a
    /// victory, so the pair tells the two endings apart.
    /// </summary>
    public static bool IsGameOver => gameOver;
    public static bool IsRunEnded => runEnded;
    /// <summary>
    /// Day, hour and minute are recomputed from the remaining seconds by UpdateGameClock; before
    /// that they read day 1, 00:00.
    /// </summary>
    public static int CurrentGameDay => currentGameDay;
    public static int CurrentGameHour24 => currentGameHour24;
    public static int CurrentGameMinute => currentGameMinute;

    /// <summary>
    /// Stored rather than derived: Update and UpdateVisualState set it, and the oxygen game over
    /// forces it to 0.
    /// </summary>
    public static float CurrentOxygenPercent { get; private set; } = 100f;
    public static float CurrentOxygenAmount => currentOxygen;
    public static float RemainingSurvivalSeconds => remainingSurvivalSeconds;
    /// <summary>
    /// False until Awake or a restore has started the timer, and false again after any ending.
    /// </summary>
    public static bool HasActiveRun => survivalTimerInitialized && !runEnded;

    /// <summary>
    /// Loads a saved run by setting both initialized flags, so Awake keeps these values instead of
    /// reseeding them; negative inputs become 0. Day and clock are not stored: Awake's
    /// UpdateGameClock rebuilds them from the remaining seconds, and currentDay = 0 makes the next
    /// Update announce the current day again. Time scale goes back to 1 because every ending sets
    /// it to 0.
    /// </summary>
    public static void RestoreSaveState(float oxygen, float remainingSeconds)
    {
        currentOxygen = Mathf.Max(0f, oxygen);
        oxygenInitialized = true;
        remainingSurvivalSeconds = Mathf.Max(0f, remainingSeconds);
        survivalTimerInitialized = true;
        gameOver = false;
        runEnded = false;
        currentDay = 0;
        dayAnnouncementRemaining = 0f;
        Time.timeScale = 1f;
    }

    /// <summary>
    /// Clears the initialized flags so the next Awake seeds a full tank and a fresh timer, and also
    /// resets the static state of the combat, kill count and night wave types.
    /// </summary>
    public static void ResetForNewRun()
    {
        // Safe to call from any context, including the start-menu scene.
        oxygenInitialized = false;
        currentOxygen = 0f;
        gameOver = false;
        runEnded = false;
        survivalTimerInitialized = false;
        remainingSurvivalSeconds = 0f;
        currentDay = 0;
        currentGameDay = 1;
        currentGameHour24 = 0;
        currentGameMinute = 0;
        dayAnnouncementRemaining = 0f;
        CurrentOxygenPercent = 100f;
        GeneratorFuelConsumptionMultiplier = 1f;
        PlayerCombat2D.ResetForNewRun();
        MonsterAI2D.ResetKillCount();
        NightWaveManager.ResetForNewRun();
        Time.timeScale = 1f;
    }

    /// <summary>
    /// maximumOxygen is both the starting amount for a fresh run and the ceiling every clamp uses.
    /// </summary>
    [Header("Air Settings")]
    [SerializeField, Min(1f)] private float maximumOxygen = 100f;
    /// <summary>
    /// With the default maximum of 100, 100 / 1.0526316 gives about 95 seconds from full to empty
    /// while the mask is required.
    /// </summary>
    [SerializeField, Min(0f)] private float tunnelConsumptionPerSecond = 1.0526316f;
    [SerializeField, Min(0f)] private float stationRecoveryPerSecond = 5f; // Full recovery after 20 seconds.
    [SerializeField, Min(1f)] private float survivalDurationSeconds = 900f; // 15 real minutes.
    /// <summary>
    /// The survival duration is split evenly into this many game days: 900 / 5 = 180 real seconds
    /// per day at defaults.
    /// </summary>
    [SerializeField, Min(1)] private int survivalDayCount = 5;
    /// <summary>
    /// Seconds the "Day N" banner stays visible after the day number changes.
    /// </summary>
    [SerializeField, Min(0.5f)] private float dayAnnouncementDuration = 3f;
    [Header("Developer Test Settings")]
    [SerializeField] private bool quickVictoryTestMode;
    [SerializeField, Min(1f)] private float quickVictoryDurationSeconds = 30f;
    /// <summary>
    /// Multiplies the drain rate; Update raises the multiplier to at least 1.
    /// </summary>
    [SerializeField] private bool quickAirDepletionTestMode;
    [SerializeField, Min(1f)] private float quickAirConsumptionMultiplier = 20f; // Very fast oxygen depletion for testing.
    /// <summary>
    /// When on, Awake publishes this multiplier (at least 1) through
    /// GeneratorFuelConsumptionMultiplier; otherwise the multiplier is 1.
    /// </summary>
    [SerializeField] private bool quickGeneratorShutdownTestMode;
    [SerializeField, Min(1f)] private float quickGeneratorFuelConsumptionMultiplier = 20f;
    /// <summary>
    /// Compared with the active scene name each frame: the tunnel scene always requires the mask,
    /// and only the station scene recovers air.
    /// </summary>
    private const string StationSceneName = "SampleScene";
    private const string TunnelSceneName = "TunnelScene";

    /// <summary>
    /// Static so the run survives scene loads; every OxygenSystem instance reads and writes the
    /// same values.
    /// </summary>
    private static bool oxygenInitialized;
    private static float currentOxygen;
    private static bool gameOver;
    private static bool runEnded;
    private static bool survivalTimerInitialized;
    private static float remainingSurvivalSeconds;
    /// <summary>
    /// Last day number announced; 0 means none yet, which forces a banner on the next Update.
    /// </summary>
    private static int currentDay;
    private static int currentGameDay = 1;
    private static int currentGameHour24;
    private static int currentGameMinute;
    /// <summary>
    /// Seconds left on the visible day banner; static so a banner in progress continues after a
    /// scene load.
    /// </summary>
    private static float dayAnnouncementRemaining;
    private float ActiveSurvivalDurationSeconds => quickVictoryTestMode ? quickVictoryDurationSeconds : survivalDurationSeconds;
    /// <summary>
    /// Update passes deltaTime times this value to GeneratorRefueling.AdvanceFuel.
    /// </summary>
    public static float GeneratorFuelConsumptionMultiplier { get; private set; } = 1f;

    /// <summary>
    /// Runs when play starts, before the first scene loads, so static values from an earlier play
    /// session in the same domain do not carry into the new one. It clears the same state as
    /// ResetForNewRun but does not call MonsterAI2D.ResetKillCount.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetRunState()
    {
        oxygenInitialized = false;
        currentOxygen = 0f;
        gameOver = false;
        runEnded = false;
        survivalTimerInitialized = false;
        remainingSurvivalSeconds = 0f;
        currentDay = 0;
        currentGameDay = 1;
        currentGameHour24 = 0;
        currentGameMinute = 0;
        dayAnnouncementRemaining = 0f;
        CurrentOxygenPercent = 100f;
        GeneratorFuelConsumptionMultiplier = 1f;
        PlayerCombat2D.ResetForNewRun();
        NightWaveManager.ResetForNewRun();
        Time.timeScale = 1f;
    }

    /// <summary>
    /// UI references built by CreateOxygenHud and its helpers; the update methods null-check them
    /// before use.
    /// </summary>
    private Image oxygenFill;
    private RectTransform oxygenFillRect;
    private Text oxygenText;
    private Text survivalTimerText;
    private Text killCounterText;
    private Text dayAnnouncementText;
    private Image gasMaskIcon;
    private Sprite gasMaskOnIconSprite;
    private Sprite gasMaskOffIconSprite;
    private Image lowOxygenTint;
    private Image lowOxygenVignette;
    private Text lowOxygenWarning;
    private GameObject gasMask;
    private SpriteRenderer playerRenderer;
    private Light2D stationEmergencyFlashlight;
    private GameObject pausePanel;
    /// <summary>
    /// Flipped by TogglePause and cleared by ResumeGame and ReturnToMainMenu; it tracks whether the
    /// pause menu set Time.timeScale to 0.
    /// </summary>
    private bool isPaused;

    /// <summary>
    /// Inner width of the 250-wide bar background after a 2-pixel inset on each side; the fill
    /// width is this times the oxygen fraction.
    /// </summary>
    private const float OxygenBarWidth = 246f;

    private void Awake()
    {
        // A full tank only when neither a previous Awake nor a restore has initialized oxygen.
        if (!oxygenInitialized)
        {
            currentOxygen = maximumOxygen;
            oxygenInitialized = true;
        }

        if (!survivalTimerInitialized)
        {
            // When quickVictoryTestMode is on, the timer is seeded with the shorter test duration.
            remainingSurvivalSeconds = ActiveSurvivalDurationSeconds;
            survivalTimerInitialized = true;
        }

        // Reassigned on every Awake, so the multiplier follows the settings of the player object
        // in the current scene.
        GeneratorFuelConsumptionMultiplier = quickGeneratorShutdownTestMode
            ? Mathf.Max(1f, quickGeneratorFuelConsumptionMultiplier)
            : 1f;

        // Clamps a restored amount into range, e.g. a saved 120 with a maximum of 100 becomes 100.
        currentOxygen = Mathf.Clamp(currentOxygen, 0f, maximumOxygen);
        // The clock is computed before the HUD is built, so the timer text shows the right time
        // immediately.
        UpdateGameClock();
        // The HUD must exist before UpdateVisualState runs; the helper components are added to
        // this object only when absent.
        CreateGasMask();
        CreateStationEmergencyFlashlight();
        CreateOxygenHud();
        if (GetComponent<PlayerCombat2D>() == null) gameObject.AddComponent<PlayerCombat2D>();
        if (GetComponent<NightWaveManager>() == null) gameObject.AddComponent<NightWaveManager>();
        if (GetComponent<MetroSaveSystem>() == null) gameObject.AddComponent<MetroSaveSystem>();
        // Syncs mask, flashlight, oxygen percent and HUD once without draining, so the first frame
        // already matches the state.
        UpdateVisualState();
    }

    private void Update()
    {
        // Escape is read before the runEnded check but TogglePause ignores it after an ending, so
        // time stays frozen on the end screen.
        if (!runEnded && Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame)
            TogglePause();

        // After an ending nothing below runs, so timer, oxygen and HUD stay where they stopped.
        if (runEnded) return;

        // While paused Time.timeScale is 0, so deltaTime is 0 and the timer, clock, fuel and
        // oxygen do not change, though the HUD still refreshes.
        float delta = Time.deltaTime;
        remainingSurvivalSeconds = Mathf.Max(0f, remainingSurvivalSeconds - delta);
        UpdateGameClock();
        UpdateDayAnnouncement(delta);
        // Fuel advances by scaled time; with the shutdown test multiplier of 20, one real second
        // counts as 20.
        GeneratorRefueling.AdvanceFuel(delta * GeneratorFuelConsumptionMultiplier);

        string sceneName = SceneManager.GetActiveScene().name;
        bool inTunnel = sceneName == TunnelSceneName;
        bool generatorRunning = GeneratorRefueling.IsGeneratorRunning;
        // The mask is needed anywhere in the tunnel, and anywhere else once the generator has
        // stopped.
        bool gasMaskRequired = inTunnel || !generatorRunning;

        // At defaults a 0.5 second frame drains about 0.53 units; in quick air test mode with
        // multiplier 20 it drains about 10.5. Outside the tunnel with the generator running, air
        // recovers only in the station scene, and any other scene neither drains nor recovers.
        if (gasMaskRequired)
        {
            float drainMultiplier = quickAirDepletionTestMode ? Mathf.Max(1f, quickAirConsumptionMultiplier) : 1f;
            currentOxygen -= tunnelConsumptionPerSecond * drainMultiplier * delta;
        }
        else if (sceneName == StationSceneName)
            currentOxygen += stationRecoveryPerSecond * delta;

        // Keeps oxygen within 0 to maximumOxygen so recovery cannot overshoot, e.g. 98 + 5 * 0.5 =
        // 100.5 becomes 100.
        currentOxygen = Mathf.Clamp(currentOxygen, 0f, maximumOxygen);
        // The percent drives the ending and warning checks; oxygen 0.9 of a maximum of 100 gives
        // 0.9%.
        CurrentOxygenPercent = maximumOxygen <= 0f ? 0f : currentOxygen / maximumOxygen * 100f;

        // Calls SetActive only when the state changes rather than every frame.
        if (gasMask != null && gasMask.activeSelf != gasMaskRequired) gasMask.SetActive(gasMaskRequired);
        UpdateStationEmergencyFlashlight(inTunnel, generatorRunning);
        UpdateOxygenHud(gasMaskRequired);
        UpdateLowOxygenEffect();
        UpdateSurvivalTimer();

        // Death is tested first, so if air runs out on the same frame the timer reaches 0, the run
        // ends as a game over. The threshold is 1%, not 0.
        if (CurrentOxygenPercent <= 1f)
        {
            TriggerGameOver();
        }
        else if (remainingSurvivalSeconds <= 0f)
        {
            TriggerVictory();
        }
    }

    /// <summary>
    /// Derives a 1-based day from elapsed time, shows the banner when it changes, then counts the
    /// banner down. Example: 900 s over 5 days is 180 s per day; with 500 s left, elapsed 400 gives
    /// floor(400 / 180) + 1 = 3. With 0 s left, floor(5) + 1 = 6 is clamped to 5, so the count
    /// never passes the last day.
    /// </summary>
    private void UpdateDayAnnouncement(float deltaTime)
    {
        float activeDuration = ActiveSurvivalDurationSeconds;
        float dayDuration = activeDuration / Mathf.Max(1, survivalDayCount);
        int day = Mathf.Clamp(Mathf.FloorToInt((activeDuration - remainingSurvivalSeconds) / dayDuration) + 1, 1,
            survivalDayCount);

        // Also true on the first frame after a reset or restore, since currentDay is 0 then.
        if (day != currentDay)
        {
            currentDay = day;
            dayAnnouncementRemaining = dayAnnouncementDuration;
            if (dayAnnouncementText != null)
            {
                dayAnnouncementText.text = "Day " + currentDay;
                dayAnnouncementText.enabled = true;
            }
        }
        else if (dayAnnouncementRemaining > 0f)
        {
            // Counts down by frame time and hides the banner when it reaches 0.
            dayAnnouncementRemaining = Mathf.Max(0f, dayAnnouncementRemaining - deltaTime);
            if (dayAnnouncementText != null) dayAnnouncementText.enabled = dayAnnouncementRemaining > 0f;
        }
        else if (dayAnnouncementText != null)
            dayAnnouncementText.enabled = false;
    }

    /// <summary>
    /// Maps each real-time day onto a 24-hour clock. With elapsed 400 of 180-second days, the day
    /// index is 2 with 40 s into it; 40 / 180 = 0.222 of a day is 320 minutes, so 05:20 on day 3.
    /// At the end, elapsed 900 gives index 5, clamped to 4, progress 1, and 1440 minutes clamped to
    /// 1439, so the clock stops at 23:59 on day 5.
    /// </summary>
    private void UpdateGameClock()
    {
        float activeDuration = ActiveSurvivalDurationSeconds;
        float dayDuration = activeDuration / Mathf.Max(1, survivalDayCount);
        float elapsedSeconds = activeDuration - remainingSurvivalSeconds;
        // The 0.01 floor keeps the division away from zero if a day had no length.
        int day = Mathf.Clamp(Mathf.FloorToInt(elapsedSeconds / Mathf.Max(0.01f, dayDuration)), 0, Mathf.Max(0, survivalDayCount - 1));
        float secondsIntoDay = elapsedSeconds - day * dayDuration;
        float dayProgress = Mathf.Clamp01(secondsIntoDay / Mathf.Max(0.01f, dayDuration));
        currentGameDay = day + 1;

        int totalMinutesIntoDay = Mathf.Clamp(Mathf.FloorToInt(dayProgress * 1440f), 0, 1439);
        currentGameHour24 = totalMinutesIntoDay / 60;
        currentGameMinute = totalMinutesIntoDay % 60;
    }

    /// <summary>
    /// Shows the in-game clock as HH:MM from UpdateGameClock, not the remaining real seconds.
    /// </summary>
    private void UpdateSurvivalTimer()
    {
        if (survivalTimerText == null) return;
        survivalTimerText.text = string.Format("{0:00}:{1:00}", currentGameHour24, currentGameMinute);
    }

    /// <summary>
    /// Builds the flashlight only in the station scene; elsewhere the field stays null and both
    /// UpdateStationEmergencyFlashlight and LateUpdate return early.
    /// </summary>
    private void CreateStationEmergencyFlashlight()
    {
        if (SceneManager.GetActiveScene().name != StationSceneName) return;

        var flashlightObject = new GameObject("Player Emergency Flashlight");
        flashlightObject.transform.SetParent(transform, false);
        // Offset from the player's pivot, slightly toward the camera on z.
        flashlightObject.transform.localPosition = new Vector3(0.18f, 0.08f, -0.1f);
        stationEmergencyFlashlight = flashlightObject.AddComponent<Light2D>();
        stationEmergencyFlashlight.lightType = Light2D.LightType.Point;
        stationEmergencyFlashlight.blendStyleIndex = 0;
        stationEmergencyFlashlight.color = new Color(1f, 0.91f, 0.72f);
        stationEmergencyFlashlight.intensity = 0.9f;
        stationEmergencyFlashlight.pointLightInnerRadius = 0.35f;
        stationEmergencyFlashlight.pointLightOuterRadius = 7.2f;
        // Inner and outer angles narrow the point light to a cone that LateUpdate aims along the
        // facing direction.
        stationEmergencyFlashlight.pointLightInnerAngle = 48f;
        stationEmergencyFlashlight.pointLightOuterAngle = 76f;
        // Starts off; UpdateStationEmergencyFlashlight switches it on when the generator stops.
        stationEmergencyFlashlight.enabled = false;
    }

    private void UpdateStationEmergencyFlashlight(bool inTunnel, bool generatorRunning)
    {
        if (stationEmergencyFlashlight == null) return;
        // Lit only in the station while the generator is off, the same case that requires the mask
        // outside the tunnel.
        stationEmergencyFlashlight.enabled = !inTunnel && !generatorRunning;
    }

    /// <summary>
    /// Aims the lit flashlight along the player's facing. Atan2 measures from +X and the cone
    /// points along the light's local up, so 90 degrees are subtracted: facing right (1, 0) gives 0
    /// - 90 = -90, turning local up toward +X. Without PlayerMovement2D it faces right.
    /// </summary>
    private void LateUpdate()
    {
        if (stationEmergencyFlashlight == null || !stationEmergencyFlashlight.enabled) return;

        var movement = GetComponent<PlayerMovement2D>();
        Vector2 facingDirection = movement != null ? movement.FacingDirection : Vector2.right;
        // A near-zero facing vector has no usable angle, so the previous rotation is kept.
        if (facingDirection.sqrMagnitude <= 0.001f) return;

        float rotation = Mathf.Atan2(facingDirection.y, facingDirection.x) * Mathf.Rad2Deg - 90f;
        stationEmergencyFlashlight.transform.localRotation = Quaternion.Euler(0f, 0f, rotation);
    }

    /// <summary>
    /// Paints a 24x16 pixel-art mask into a texture, layering frame, rubber, two lenses and a
    /// highlight, each loop overwriting the one before. Without a SpriteRenderer on the player no
    /// mask is made and gasMask stays null, which Update and UpdateVisualState check for.
    /// </summary>
    private void CreateGasMask()
    {
        playerRenderer = GetComponent<SpriteRenderer>();
        if (playerRenderer == null) return;

        const int w = 24; const int h = 16;
        var texture = new Texture2D(w, h, TextureFormat.RGBA32, false);
        texture.name = "Runtime Gas Mask Texture"; texture.filterMode = FilterMode.Point; texture.wrapMode = TextureWrapMode.Clamp;
        var clear = new Color32(0,0,0,0); var frame = new Color32(26,31,27,255); var rubber = new Color32(91,101,78,255);
        var glass = new Color32(44,68,67,255); var shine = new Color32(123,135,104,255); var pixels = new Color32[w*h];
        for (int i=0;i<pixels.Length;i++) pixels[i]=clear;
        // Pixel (x, y) is stored at y * w + x, with row 0 at the bottom of the texture.
        for (int y=3;y<=12;y++) for (int x=3;x<=20;x++) pixels[y*w+x]=frame;
        for (int y=4;y<=11;y++) for (int x=4;x<=19;x++) pixels[y*w+x]=rubber;
        for (int y=6;y<=10;y++) for (int x=5;x<=8;x++) pixels[y*w+x]=glass;
        for (int y=6;y<=10;y++) for (int x=15;x<=18;x++) pixels[y*w+x]=glass;
        for (int y=5;y<=9;y++) for (int x=10;x<=13;x++) pixels[y*w+x]=shine;
        texture.SetPixels32(pixels); texture.Apply();
        // At 24 pixels per unit the sprite is 1 by 0.67 units before the 0.42 by 0.28 local scale.
        Sprite maskSprite = Sprite.Create(texture,new Rect(0,0,w,h),new Vector2(0.5f,0.5f),24f); maskSprite.name="Runtime Gas Mask";
        gasMask = new GameObject("Gas Mask Visual"); gasMask.transform.SetParent(transform,false);
        gasMask.transform.localPosition = new Vector3(0f,0.27f,-0.02f); gasMask.transform.localScale = new Vector3(.42f,.28f,1f);
        SpriteRenderer renderer = gasMask.AddComponent<SpriteRenderer>(); renderer.sprite=maskSprite;
        // Same sorting layer and material as the player, one order higher, so the mask draws over
        // the player sprite.
        renderer.sortingLayerID = playerRenderer.sortingLayerID; renderer.sortingOrder = playerRenderer.sortingOrder + 1; renderer.sharedMaterial=playerRenderer.sharedMaterial;
    }


    /// <summary>
    /// Builds two overlay canvases under the player: the HUD at sorting order 110 and the
    /// low-oxygen effect layer at 105, so the HUD stays on top even when the effect layer turns the
    /// screen black. Both scale from a 1920x1080 reference, weighting width and height equally.
    /// </summary>
    private void CreateOxygenHud()
    {
        var canvasObject = new GameObject("Oxygen HUD");
        canvasObject.transform.SetParent(transform, false);
        var canvas = canvasObject.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.overrideSorting = true;
        canvas.sortingOrder = 110;

        var scaler = canvasObject.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920f, 1080f);
        scaler.matchWidthOrHeight = 0.5f;
        // The raycaster lets the pause button and menu on this canvas receive clicks.
        canvasObject.AddComponent<GraphicRaycaster>();

        var font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");

        // Primary HUD: text and bar only, positioned at the upper-left of the screen.
        var textObject = new GameObject("Oxygen Percentage");
        textObject.transform.SetParent(canvasObject.transform, false);
        var textRect = textObject.AddComponent<RectTransform>();
        textRect.anchorMin = new Vector2(0f, 1f);
        textRect.anchorMax = new Vector2(0f, 1f);
        textRect.pivot = new Vector2(0f, 1f);
        textRect.anchoredPosition = new Vector2(68f, -108f);
        textRect.sizeDelta = new Vector2(480f, 42f);
        oxygenText = textObject.AddComponent<Text>();
        oxygenText.font = font;
        oxygenText.fontSize = 23;
        oxygenText.alignment = TextAnchor.MiddleLeft;
        oxygenText.color = new Color(0.78f, 0.88f, 0.78f, 1f);
        // Display-only graphics opt out of raycasts so they never block the buttons.
        oxygenText.raycastTarget = false;

        var barBack = new GameObject("Oxygen Bar Background");
        barBack.transform.SetParent(canvasObject.transform, false);
        var barRect = barBack.AddComponent<RectTransform>();
        barRect.anchorMin = new Vector2(0f, 1f);
        barRect.anchorMax = new Vector2(0f, 1f);
        barRect.pivot = new Vector2(0f, 1f);
        barRect.anchoredPosition = new Vector2(28f, -151f);
        barRect.sizeDelta = new Vector2(250f, 16f);
        var background = barBack.AddComponent<Image>();
        background.color = new Color(0.035f, 0.045f, 0.04f, 0.92f);
        background.raycastTarget = false;

        var fill = new GameObject("Oxygen Bar Fill");
        fill.transform.SetParent(barBack.transform, false);
        var fillRect = fill.AddComponent<RectTransform>();
        fillRect.anchorMin = Vector2.zero;
        fillRect.anchorMax = Vector2.one;
        fillRect.offsetMin = new Vector2(2f, 2f);
        fillRect.offsetMax = new Vector2(-2f, -2f);
        oxygenFill = fill.AddComponent<Image>();
        oxygenFill.type = Image.Type.Simple;
        oxygenFill.color = new Color(0.54f, 0.72f, 0.48f, 1f);
        oxygenFill.raycastTarget = false;
        oxygenFillRect = fillRect;
        // The fill is re-anchored to the bar's left edge with a left pivot, so changing
        // sizeDelta.x grows it rightward from x = 2; at 40% the width is 246 * 0.4 = 98.4.
        oxygenFillRect.anchorMin = new Vector2(0f, 0f);
        oxygenFillRect.anchorMax = new Vector2(0f, 1f);
        oxygenFillRect.pivot = new Vector2(0f, 0.5f);
        oxygenFillRect.anchoredPosition = new Vector2(2f, 0f);
        oxygenFillRect.sizeDelta = new Vector2(OxygenBarWidth, 0f);

        // Creation order sets draw order within the canvas, with later siblings drawn over earlier
        // ones.
        CreateGasMaskIcon(canvasObject.transform);
        CreateSurvivalTimer(canvasObject.transform);
        CreateKillCounter(canvasObject.transform);
        CreateDayAnnouncement(canvasObject.transform);

        // A second canvas below the HUD holds the full-screen tint, the vignette and the warning
        // text.
        var effectObject = new GameObject("Low Oxygen Screen Effect");
        effectObject.transform.SetParent(transform, false);
        var effectCanvas = effectObject.AddComponent<Canvas>();
        effectCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        effectCanvas.overrideSorting = true;
        effectCanvas.sortingOrder = 105;
        var effectScaler = effectObject.AddComponent<CanvasScaler>();
        effectScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        effectScaler.referenceResolution = new Vector2(1920f, 1080f);
        effectScaler.matchWidthOrHeight = 0.5f;

        var tintObject = new GameObject("Low Oxygen Tint");
        tintObject.transform.SetParent(effectObject.transform, false);
        var tintRect = tintObject.AddComponent<RectTransform>();
        tintRect.anchorMin = Vector2.zero;
        tintRect.anchorMax = Vector2.one;
        tintRect.offsetMin = Vector2.zero;
        tintRect.offsetMax = Vector2.zero;
        // Starts fully transparent; UpdateLowOxygenEffect sets it to opaque black at 1% or below.
        lowOxygenTint = tintObject.AddComponent<Image>();
        lowOxygenTint.color = new Color(0.025f, 0.035f, 0.045f, 0f);
        lowOxygenTint.raycastTarget = false;

        var vignetteObject = new GameObject("Low Oxygen Vignette");
        vignetteObject.transform.SetParent(effectObject.transform, false);
        var vignetteRect = vignetteObject.AddComponent<RectTransform>();
        vignetteRect.anchorMin = Vector2.zero;
        vignetteRect.anchorMax = Vector2.one;
        vignetteRect.offsetMin = Vector2.zero;
        vignetteRect.offsetMax = Vector2.zero;
        lowOxygenVignette = vignetteObject.AddComponent<Image>();
        // Starts transparent; UpdateLowOxygenEffect sets its color every frame.
        lowOxygenVignette.sprite = CreateVignetteSprite();
        lowOxygenVignette.color = new Color(0.025f, 0.035f, 0.045f, 0f);
        lowOxygenVignette.raycastTarget = false;

        var warningObject = new GameObject("Low Oxygen Warning");
        warningObject.transform.SetParent(effectObject.transform, false);
        var warningRect = warningObject.AddComponent<RectTransform>();
        // Horizontally centered, at 82% of screen height.
        warningRect.anchorMin = new Vector2(0.5f, 0.82f);
        warningRect.anchorMax = new Vector2(0.5f, 0.82f);
        warningRect.pivot = new Vector2(0.5f, 0.5f);
        warningRect.sizeDelta = new Vector2(900f, 70f);
        lowOxygenWarning = warningObject.AddComponent<Text>();
        lowOxygenWarning.font = font;
        lowOxygenWarning.fontSize = 34;
        lowOxygenWarning.fontStyle = FontStyle.Bold;
        lowOxygenWarning.alignment = TextAnchor.MiddleCenter;
        lowOxygenWarning.color = new Color(0.9f, 0.16f, 0.12f, 1f);
        lowOxygenWarning.text = "КРИТИЧЕСКИ МАЛО ВОЗДУХА";
        // Hidden until oxygen enters the critical band checked by UpdateLowOxygenEffect.
        lowOxygenWarning.enabled = false;
        lowOxygenWarning.raycastTarget = false;
    }

    /// <summary>
    /// Places the clock text in the bottom-right corner, then builds the pause menu with the same
    /// built-in font, so the pause UI exists whenever the HUD does.
    /// </summary>
    private void CreateSurvivalTimer(Transform canvasTransform)
    {
        var timerObject = new GameObject("In-Game Clock");
        timerObject.transform.SetParent(canvasTransform, false);
        var rect = timerObject.AddComponent<RectTransform>();
        rect.anchorMin = new Vector2(1f, 0f); rect.anchorMax = new Vector2(1f, 0f); rect.pivot = new Vector2(1f, 0f);
        rect.anchoredPosition = new Vector2(-28f, 24); rect.sizeDelta = new Vector2(400f, 62f);
        survivalTimerText = timerObject.AddComponent<Text>();
        survivalTimerText.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf"); survivalTimerText.fontSize = 42;
        survivalTimerText.fontStyle = FontStyle.Bold; survivalTimerText.alignment = TextAnchor.MiddleRight;
        survivalTimerText.color = Color.white; survivalTimerText.raycastTarget = false;
        // Fills the text immediately with the clock computed in Awake.
        UpdateSurvivalTimer();
        CreatePauseMenu(canvasTransform, survivalTimerText.font);
    }

    /// <summary>
    /// UI clicks need an EventSystem, so one with the Input System UI module is created only when
    /// the scene has none. The menu panel starts hidden, and both the corner button and Escape go
    /// through TogglePause.
    /// </summary>
    private void CreatePauseMenu(Transform canvasRoot, Font font)
    {
        if (EventSystem.current == null)
        {
            var eventSystem = new GameObject("Gameplay Event System");
            eventSystem.AddComponent<EventSystem>();
            eventSystem.AddComponent<UnityEngine.InputSystem.UI.InputSystemUIInputModule>();
        }

        // Always-available pause button, independent of timer visibility.
        var pauseButton = new GameObject("Pause Button");
        pauseButton.transform.SetParent(canvasRoot, false);
        var pauseRect = pauseButton.AddComponent<RectTransform>();
        pauseRect.anchorMin = new Vector2(1f, 1f); pauseRect.anchorMax = new Vector2(1f, 1f); pauseRect.pivot = new Vector2(1f, 1f);
        pauseRect.anchoredPosition = new Vector2(-28f, -24f); pauseRect.sizeDelta = new Vector2(88f, 88f);
        var pauseBackground = pauseButton.AddComponent<Image>(); pauseBackground.color = new Color(0.08f, 0.10f, 0.09f, 0.94f);
        var pauseToggle = pauseButton.AddComponent<Button>(); pauseToggle.targetGraphic = pauseBackground;
        pauseToggle.onClick.AddListener(TogglePause);
        // The pause glyph is a label centered on the 88x88 button.
        CreatePauseText(pauseButton.transform, "Ⅱ", font, 50, FontStyle.Bold, Color.white, Vector2.zero, new Vector2(88f, 88f));

        pausePanel = new GameObject("Pause Menu"); pausePanel.transform.SetParent(canvasRoot, false);
        var panelRect = pausePanel.AddComponent<RectTransform>(); panelRect.anchorMin = new Vector2(.5f,.5f); panelRect.anchorMax = new Vector2(.5f,.5f);
        panelRect.pivot = new Vector2(.5f,.5f); panelRect.anchoredPosition = Vector2.zero; panelRect.sizeDelta = new Vector2(540f,390f);
        pausePanel.AddComponent<Image>().color = new Color(.035f,.045f,.043f,.97f);
        // Children are placed by vertical offset from the panel center: title at +125, buttons at
        // +35, -55 and -145, each 90 units apart.
        CreatePauseText(pausePanel.transform,"ПАУЗА",font,48,FontStyle.Bold,new Color(.86f,.81f,.69f),new Vector2(0,125),new Vector2(460,70));
        CreatePauseMenuButton(pausePanel.transform,"ПРОДОЛЖИТЬ",font,new Vector2(0,35),ResumeGame);
        CreatePauseMenuButton(pausePanel.transform,"В ГЛАВНОЕ МЕНЮ",font,new Vector2(0,-55),ReturnToMainMenu);
        CreatePauseMenuButton(pausePanel.transform,"ВЫХОД ИЗ ИГРЫ",font,new Vector2(0,-145),QuitApplication);
        pausePanel.SetActive(false);
    }

    /// <summary>
    /// Creates a centered, non-raycast Text child; the GameObject is named after the label text.
    /// </summary>
    private static Text CreatePauseText(Transform parent,string value,Font font,int fontSize,FontStyle style,Color color,Vector2 position,Vector2 size)
    {
        var textObject = new GameObject(value + " Label"); textObject.transform.SetParent(parent,false);
        var rect = textObject.AddComponent<RectTransform>(); rect.anchorMin = new Vector2(.5f,.5f); rect.anchorMax = new Vector2(.5f,.5f);
        rect.pivot = new Vector2(.5f,.5f); rect.anchoredPosition = position; rect.sizeDelta = size;
        var text = textObject.AddComponent<Text>(); text.font=font; text.text=value; text.fontSize=fontSize; text.fontStyle=style;
        text.alignment=TextAnchor.MiddleCenter; text.color=color; text.raycastTarget=false; return text;
    }

    /// <summary>
    /// Builds a 390x66 button with a centered label and wires its click to the given action.
    /// </summary>
    private void CreatePauseMenuButton(Transform parent,string label,Font font,Vector2 position,UnityEngine.Events.UnityAction action)
    {
        var buttonObject = new GameObject(label + " Button"); buttonObject.transform.SetParent(parent,false);
        var rect = buttonObject.AddComponent<RectTransform>(); rect.anchorMin=new Vector2(.5f,.5f); rect.anchorMax=new Vector2(.5f,.5f);
        rect.pivot=new Vector2(.5f,.5f); rect.anchoredPosition=position; rect.sizeDelta=new Vector2(390f,66f);
        var background = buttonObject.AddComponent<Image>(); background.color=new Color(.18f,.19f,.17f);
        var button = buttonObject.AddComponent<Button>(); button.targetGraphic=background; button.onClick.AddListener(action);
        CreatePauseText(buttonObject.transform,label,font,25,FontStyle.Bold,new Color(.91f,.88f,.78f),Vector2.zero,new Vector2(370,60));
    }

    /// <summary>
    /// Refused after an ending, because the endings already froze time and unpausing would set it
    /// back to 1.
    /// </summary>
    private void TogglePause()
    {
        if (runEnded || pausePanel == null) return;
        isPaused = !isPaused; pausePanel.SetActive(isPaused); Time.timeScale = isPaused ? 0f : 1f;
    }
    /// <summary>
    /// Used by the continue button; unlike TogglePause it always clears the pause instead of
    /// flipping it.
    /// </summary>
    private void ResumeGame() { isPaused=false; if(pausePanel != null) pausePanel.SetActive(false); Time.timeScale=1f; }
    /// <summary>
    /// Saves first, then restores time scale, because Time.timeScale is global and would otherwise
    /// keep the next scene frozen.
    /// </summary>
    private void ReturnToMainMenu()
    {
        MetroSaveSystem.SaveNow();
        isPaused = false;
        Time.timeScale = 1f;
        SceneManager.LoadScene("MainMenu");
    }
    /// <summary>
    /// Restores normal time before asking the application to quit.
    /// </summary>
    private void QuitApplication() { Time.timeScale=1f; Application.Quit(); }


    /// <summary>
    /// Shows the current day if one has been announced, otherwise day 1, and is enabled only while
    /// a banner countdown is still running, so a banner in progress resumes after a scene reload.
    /// </summary>
    private void CreateDayAnnouncement(Transform canvasTransform)
    {
        var announcementObject = new GameObject("Day Announcement");
        announcementObject.transform.SetParent(canvasTransform, false);
        var rect = announcementObject.AddComponent<RectTransform>();
        rect.anchorMin = new Vector2(0.5f, 0.5f);
        rect.anchorMax = new Vector2(0.5f, 0.5f);
        rect.pivot = new Vector2(0.5f, 0.5f);
        rect.anchoredPosition = Vector2.zero;
        rect.sizeDelta = new Vector2(600f, 130f);
        dayAnnouncementText = announcementObject.AddComponent<Text>();
        dayAnnouncementText.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        dayAnnouncementText.fontSize = 64;
        dayAnnouncementText.fontStyle = FontStyle.Bold;
        dayAnnouncementText.alignment = TextAnchor.MiddleCenter;
        dayAnnouncementText.color = new Color(0.9f, 0.86f, 0.72f, 1f);
        dayAnnouncementText.raycastTarget = false;
        dayAnnouncementText.text = currentDay > 0 ? "Day " + currentDay : "Day 1";
        dayAnnouncementText.enabled = dayAnnouncementRemaining > 0f;
    }

    /// <summary>
    /// Refreshes bar width, bar color, air text, mask icon and kill count each frame. Progress is
    /// recomputed and clamped here rather than read from CurrentOxygenPercent.
    /// </summary>
    private void UpdateOxygenHud(bool gasMaskRequired)
    {
        if (oxygenFill == null || oxygenText == null)
        {
            return;
        }

        float progress = maximumOxygen <= 0f ? 0f : Mathf.Clamp01(currentOxygen / maximumOxygen);
        // Rounded for display, e.g. progress 0.127 becomes 13%.
        int percentage = Mathf.RoundToInt(progress * 100f);

        if (oxygenFillRect != null)
        {
            oxygenFillRect.sizeDelta = new Vector2(OxygenBarWidth * progress, 0f);
        }

        // Thresholds are inclusive: 25% or less is red, above 25% up to 50% amber, above 50%
        // green.
        oxygenFill.color = progress <= 0.25f
            ? new Color(0.78f, 0.25f, 0.20f, 1f)
            : progress <= 0.5f
                ? new Color(0.82f, 0.61f, 0.25f, 1f)
                : new Color(0.54f, 0.72f, 0.48f, 1f);

        // The recovery suffix is added whenever the mask is not required.
        oxygenText.text = gasMaskRequired
            ? "ВОЗДУХ: " + percentage + "%"
            : "ВОЗДУХ: " + percentage + "%  —  ВОССТАНОВЛЕНИЕ";

        if (gasMaskIcon != null)
        {
            // The plain mask icon shows while the mask is required and the crossed-out icon when
            // it is not.
            gasMaskIcon.sprite = gasMaskRequired ? gasMaskOnIconSprite : gasMaskOffIconSprite;
        }

        if (killCounterText != null)
        {
            // Read every frame from MonsterAI2D.TotalKills, so no event is needed to update it.
            killCounterText.text = "УБИТО МУТАНТОВ: " + MonsterAI2D.TotalKills;
        }
    }

    /// <summary>
    /// Sits above the clock in the bottom-right corner: the clock spans y 24 to 86 and the counter
    /// starts at y 88.
    /// </summary>
    private void CreateKillCounter(Transform canvasTransform)
    {
        var counterObject = new GameObject("Mutant Kill Counter");
        counterObject.transform.SetParent(canvasTransform, false);
        var rect = counterObject.AddComponent<RectTransform>();
        rect.anchorMin = new Vector2(1f, 0f); rect.anchorMax = new Vector2(1f, 0f); rect.pivot = new Vector2(1f, 0f);
        rect.anchoredPosition = new Vector2(-28, 88); rect.sizeDelta = new Vector2(440, 48f);

        killCounterText = counterObject.AddComponent<Text>();
        killCounterText.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        killCounterText.fontSize = 25;
        killCounterText.fontStyle = FontStyle.Bold;
        killCounterText.alignment = TextAnchor.MiddleRight;
        killCounterText.color = new Color(0.86f, 0.82f, 0.72f, 1f);
        killCounterText.raycastTarget = false;
        killCounterText.text = "УБИТО МУТАНТОВ: " + MonsterAI2D.TotalKills;
    }

    /// <summary>
    /// The warning shows only above 1% and at or below 10%; at 1% or below the run ends and the
    /// screen goes black instead, so the two never show together.
    /// </summary>
    private void UpdateLowOxygenEffect()
    {
        if (lowOxygenTint == null || lowOxygenVignette == null)
        {
            return;
        }

        bool criticallyLowOxygen = CurrentOxygenPercent <= 10f && CurrentOxygenPercent > 1f;
        if (lowOxygenWarning != null)
        {
            lowOxygenWarning.enabled = criticallyLowOxygen;
            if (criticallyLowOxygen)
            {
                // Unscaled time keeps the pulse moving while time scale is 0. Alpha runs from 0.65
                // when the sine is 0 to 1.0 when its magnitude is 1, repeating about every 0.63
                // seconds.
                float pulse = 0.65f + Mathf.Abs(Mathf.Sin(Time.unscaledTime * 5f)) * 0.35f;
                lowOxygenWarning.color = new Color(1f, 0.12f, 0.08f, pulse);
            }
        }

        // Same 1% threshold as the death check in Update.
        bool oxygenDepleted = CurrentOxygenPercent <= 1f;

        // No gray screen overlays/filters. Only the terminal no-air state turns the
        // whole screen black to represent the player's death.
        lowOxygenTint.color = oxygenDepleted
            ? new Color(0f, 0f, 0f, 1f)
            : new Color(0f, 0f, 0f, 0f);
        lowOxygenVignette.color = new Color(0f, 0f, 0f, 0f);
    }

    /// <summary>
    /// Both icon sprites are built once and swapped by UpdateOxygenHud; the crossed-out one shows
    /// until the first update.
    /// </summary>
    private void CreateGasMaskIcon(Transform canvasTransform)
    {
        var iconObject = new GameObject("Gas Mask Status Icon");
        iconObject.transform.SetParent(canvasTransform, false);
        var iconRect = iconObject.AddComponent<RectTransform>();
        iconRect.anchorMin = new Vector2(0f, 1f);
        iconRect.anchorMax = new Vector2(0f, 1f);
        iconRect.pivot = new Vector2(0f, 1f);
        iconRect.anchoredPosition = new Vector2(28f, -108f);
        iconRect.sizeDelta = new Vector2(30f, 30f);
        gasMaskIcon = iconObject.AddComponent<Image>();
        gasMaskIcon.raycastTarget = false;
        gasMaskOnIconSprite = CreateMaskIconSprite(false);
        gasMaskOffIconSprite = CreateMaskIconSprite(true);
        gasMaskIcon.sprite = gasMaskOffIconSprite;
    }
    /// <summary>
    /// Draws layered ellipses into a 64x48 texture, each layer overwriting the previous, so the
    /// call order decides which shapes stay visible. crossedOut adds a red diagonal stroke with a
    /// dark edge.
    /// </summary>
    private Sprite CreateMaskIconSprite(bool crossedOut)
    {
        // Bold 64x48 HUD icon: respirator with two lenses.
        const int w = 64, h = 48;
        var texture = new Texture2D(w, h, TextureFormat.RGBA32, false);
        texture.filterMode = FilterMode.Bilinear; texture.wrapMode = TextureWrapMode.Clamp;
        var clear = new Color32(0,0,0,0);
        var frame = new Color32(18,23,22,255); var rubber = new Color32(78,91,70,255); var ribbing = new Color32(111,126,94,255);
        var outline = new Color32(48,57,53,255); var shadowGlass = new Color32(31,45,45,255);
        var glass = new Color32(42,91,101,255); var glassLight = new Color32(92,151,157,255); var reflection = new Color32(183,220,213,255);
        var pixels = new Color32[w*h];
        for(int i=0;i<pixels.Length;i++) pixels[i]=clear;
        FillEllipse(pixels,w,h,32,25,25,16,frame);
        FillEllipse(pixels,w,h,32,25,23,14,rubber);
        FillEllipse(pixels,w,h,32,22,18,9,ribbing);
        // Straps at the left and right edges, two pixels wide each.
        for(int y=20;y<=29;y++) { SetMaskPixel(pixels,w,h,4,y,frame); SetMaskPixel(pixels,w,h,5,y,outline); SetMaskPixel(pixels,w,h,58,y,outline); SetMaskPixel(pixels,w,h,59,y,frame); }
        DrawMaskLens(pixels,w,h,19,20,frame,shadowGlass,glass,glassLight,reflection);
        DrawMaskLens(pixels,w,h,45,20,frame,shadowGlass,glass,glassLight,reflection);
        FillEllipse(pixels,w,h,32,22,7,5,frame); FillEllipse(pixels,w,h,32,22,5,3,ribbing);
        FillEllipse(pixels,w,h,32,34,9,9,frame); FillEllipse(pixels,w,h,32,34,7,7,outline); FillEllipse(pixels,w,h,32,34,5,5,rubber);
        for(int x=27;x<=37;x+=2) { SetMaskPixel(pixels,w,h,x,32,ribbing); SetMaskPixel(pixels,w,h,x,36,frame); }
        for(int x=29;x<=35;x++) SetMaskPixel(pixels,w,h,x,39,outline);
        SetMaskPixel(pixels,w,h,7,23,ribbing); SetMaskPixel(pixels,w,h,56,23,ribbing); SetMaskPixel(pixels,w,h,12,34,frame); SetMaskPixel(pixels,w,h,52,34,frame);
        // The stroke runs 39 steps from (8, 5) to (46, 43): two red pixels per row with a
        // frame-colored pixel just to their right.
        if(crossedOut) for(int i=0;i<=38;i++) { int x=8+i; int y=5+i; SetMaskPixel(pixels,w,h,x,y,new Color32(205,58,48,255)); SetMaskPixel(pixels,w,h,x+1,y,new Color32(205,58,48,255)); SetMaskPixel(pixels,w,h,x+2,y,frame); }
        texture.SetPixels32(pixels); texture.Apply();
        // 48 pixels per unit, pivot at the center.
        Sprite sprite = Sprite.Create(texture,new Rect(0,0,w,h),new Vector2(0.5f,0.5f),48f);
        sprite.name = crossedOut ? "Gas Mask Off Icon" : "Gas Mask On Icon";
        return sprite;
    }

    /// <summary>
    /// Concentric ellipses from outline to glass, then a smaller highlight offset one pixel
    /// down-left and a few single reflection pixels; each step overwrites the center of the one
    /// before.
    /// </summary>
    private static void DrawMaskLens(Color32[] pixels,int width,int height,int centerX,int centerY,Color32 outline,Color32 rim,Color32 glass,Color32 glassLight,Color32 reflection)
    {
        FillEllipse(pixels,width,height,centerX,centerY,11,10,outline);
        FillEllipse(pixels,width,height,centerX,centerY,9,8,rim);
        FillEllipse(pixels,width,height,centerX,centerY,7,6,glass);
        FillEllipse(pixels,width,height,centerX-1,centerY-1,4,4,glassLight);
        SetMaskPixel(pixels,width,height,centerX-3,centerY+3,reflection);
        SetMaskPixel(pixels,width,height,centerX-2,centerY+3,reflection);
        SetMaskPixel(pixels,width,height,centerX-3,centerY+2,reflection);
        SetMaskPixel(pixels,width,height,centerX+3,centerY-3,rim);
    }
    /// <summary>
    /// Scans the bounding box and fills each pixel whose normalized distance from the center is at
    /// most 1. Radii divide, so they must be non-zero; every caller passes positive radii.
    /// Off-texture pixels are dropped by SetMaskPixel, so shapes may overhang the edges.
    /// </summary>
    private static void FillEllipse(Color32[] pixels,int width,int height,int centerX,int centerY,int radiusX,int radiusY,Color32 color)
    {
        for(int y=centerY-radiusY;y<=centerY+radiusY;y++)
            for(int x=centerX-radiusX;x<=centerX+radiusX;x++)
            {
                float dx=(x-centerX)/(float)radiusX,dy=(y-centerY)/(float)radiusY;
                if(dx*dx+dy*dy<=1f) SetMaskPixel(pixels,width,height,x,y,color);
            }
    }
    /// <summary>
    /// Coordinates outside the texture are skipped without error; pixels are stored row-major at y
    /// * width + x.
    /// </summary>
    private static void SetMaskPixel(Color32[] pixels,int width,int height,int x,int y,Color32 color)
    {
        if(x>=0&&x<width&&y>=0&&y<height) pixels[y*width+x]=color;
    }
    /// <summary>
    /// Builds a radial alpha gradient: coordinates are normalized to -1..1 around the center 31.5,
    /// and the distance is divided by the square root of 2 so the corners reach 1. Mathf.SmoothStep
    /// interpolates from 0.12 at the center to 0.95 at the corners; the middle of an edge, at
    /// distance 0.707, gets 0.12 + 0.83 * 0.793, about 0.78.
    /// </summary>
    private Sprite CreateVignetteSprite()
    {
        var texture = new Texture2D(64, 64, TextureFormat.RGBA32, false);
        texture.filterMode = FilterMode.Bilinear;

        var pixels = new Color32[64 * 64];
        for (int y = 0; y < 64; y++)
        {
            for (int x = 0; x < 64; x++)
            {
                float nx = (x - 31.5f) / 31.5f;
                float ny = (y - 31.5f) / 31.5f;
                float distance = Mathf.Sqrt(nx * nx + ny * ny) / 1.4142f;
                float alpha = Mathf.SmoothStep(0.12f, 0.95f, distance);
                pixels[y * 64 + x] = new Color(0.02f, 0.015f, 0.015f, alpha);
            }
        }

        texture.SetPixels32(pixels);
        texture.Apply();
        return Sprite.Create(texture, new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f), 64f);
    }

    /// <summary>
    /// Runs once from Awake with the same scene and generator test as Update, but with no drain,
    /// recovery or end checks.
    /// </summary>
    private void UpdateVisualState()
    {
        bool inTunnel = SceneManager.GetActiveScene().name == TunnelSceneName;
        bool generatorRunning = GeneratorRefueling.IsGeneratorRunning;
        bool gasMaskRequired = inTunnel || !generatorRunning;

        if (gasMask != null) gasMask.SetActive(gasMaskRequired);
        UpdateStationEmergencyFlashlight(inTunnel, generatorRunning);
        CurrentOxygenPercent = maximumOxygen <= 0f ? 0f : Mathf.Clamp01(currentOxygen / maximumOxygen) * 100f;
        UpdateOxygenHud(gasMaskRequired);
    }

    /// <summary>
    /// The runEnded guard makes it run once per run. It zeroes oxygen and the HUD, starts the
    /// ending sequence with the no-air message, stops the body and movement, blacks the screen and
    /// freezes time, after which Update returns early.
    /// </summary>
    private void TriggerGameOver()
    {
        if (runEnded) return;

        gameOver = true;
        runEnded = true;
        currentOxygen = 0f;
        CurrentOxygenPercent = 0f;

        if (oxygenFillRect != null) oxygenFillRect.sizeDelta = Vector2.zero;
        if (oxygenText != null) oxygenText.text = "ВОЗДУХ: 0%";
        GameOverEndingSequence.Begin("ЗАПАС ВОЗДУХА ЗАКОНЧИЛСЯ");

        var body = GetComponent<Rigidbody2D>();
        if (body != null)
        {
            body.linearVelocity = Vector2.zero;
            body.simulated = false;
        }

        if (lowOxygenTint != null) lowOxygenTint.color = new Color(0f, 0f, 0f, 1f);

        var movement = GetComponent<PlayerMovement2D>();
        if (movement != null) movement.enabled = false;

        Time.timeScale = 0f;
    }

    /// <summary>
    /// Public entry for death in combat: the same freeze as TriggerGameOver, but the oxygen values
    /// are left as they were.
    /// </summary>
    public void TriggerCombatGameOver()
    {
        if (runEnded) return;
        gameOver = true;
        runEnded = true;
        GameOverEndingSequence.Begin("ТЫ ПОГИБ В СТОЛКНОВЕНИИ С МУТАНТАМИ");

        var body = GetComponent<Rigidbody2D>();
        if (body != null) { body.linearVelocity = Vector2.zero; body.simulated = false; }
        if (lowOxygenTint != null) lowOxygenTint.color = new Color(0f, 0f, 0f, 1f);
        var movement = GetComponent<PlayerMovement2D>();
        if (movement != null) movement.enabled = false;
        Time.timeScale = 0f;
    }

    /// <summary>
    /// Victory leaves gameOver false. The summary values are read before time freezes and passed to
    /// the ending; elapsed is clamped to the active duration, e.g. 900 - 0 = 900 after a full
    /// default run.
    /// </summary>
    private void TriggerVictory()
    {
        if (runEnded) return;

        runEnded = true;
        float elapsedSeconds = Mathf.Clamp(ActiveSurvivalDurationSeconds - remainingSurvivalSeconds, 0f, ActiveSurvivalDurationSeconds);
        int fuelFound = FuelInventory.TotalCollected;
        float generatorFuel = GeneratorRefueling.CurrentFuelAmount;
        float maximumFuel = GeneratorRefueling.CurrentMaximumFuel;
        bool generatorRunning = GeneratorRefueling.IsGeneratorRunning;

        var body = GetComponent<Rigidbody2D>();
        if (body != null)
        {
            body.linearVelocity = Vector2.zero;
            body.simulated = false;
        }

        var movement = GetComponent<PlayerMovement2D>();
        if (movement != null) movement.enabled = false;

        Time.timeScale = 0f;
        VictoryEndingSequence.Begin(elapsedSeconds, fuelFound, generatorFuel, maximumFuel, generatorRunning);
    }
}
