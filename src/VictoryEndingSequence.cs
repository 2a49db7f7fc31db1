/*
 * Plays a one-time victory ending and keeps it alive across a scene change. Begin stops every
 * audio source it finds and creates a single host object; Awake then builds an overlay canvas and
 * starts looping music before the coroutine runs. The coroutine fades the black overlay in,
 * reloads the station scene only when it is not already active, builds the final screen and
 * cross-fades it in. The two buttons either reset run state and reload the station, or go to the
 * main menu. The static instance blocks a second ending until the host is destroyed or a button
 * releases it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Cinematic victory ending for Metro 2050.
///
/// Flow:
/// 1. Gameplay audio stops and the victory music starts.
/// 2. The screen fades to black.
/// 3. SampleScene is loaded under the black frame.
/// 4. The final victory screen appears with large readable Russian text.
///
/// The ending object survives the scene load, so the black-to-black transition
/// stays stable and no gameplay world can flash through.
/// </summary>
[DisallowMultipleComponent]
public sealed class VictoryEndingSequence : MonoBehaviour
{
    /// <summary>
    /// This scene is loaded under the black frame and is also reloaded by the replay button.
    /// </summary>
    private const string StationSceneName = "SampleScene";
    private const string MainMenuSceneName = "MainMenu";
    /// <summary>
    /// This is a path inside a Resources folder, given without a file extension.
    /// </summary>
    private const string VictoryMusicResource = "MobiusBonusTrack";
    /// <summary>
    /// This is the live ending, if any. Begin refuses to start while it is set. OnDestroy and both
    /// button handlers clear it, but only when it still points at this object.
    /// </summary>
    private static VictoryEndingSequence instance;

    /// <summary>
    /// The canvas is parented under this object, so it survives the scene load together with
    /// everything built on it.
    /// </summary>
    private Canvas endingCanvas;
    private RawImage blackOverlay;
    private CanvasGroup finalGroup;
    private AudioSource victoryMusic;
    /// <summary>
    /// Update pulses the alpha of this image once the final screen is shown; it stays null until
    /// BuildFinalScreen runs.
    /// </summary>
    private Image accentGlow;
    /// <summary>
    /// This flag latches on the first button press, so a double click or a second button cannot
    /// start two scene loads.
    /// </summary>
    private bool leavingEnding;

    /// <summary>
    /// Starts the ending once and moves it to a scene-independent object.
    /// </summary>
    public static void Begin(
        float survivedSeconds,
        int collectedCanisters,
        float remainingFuel,
        float maximumFuel,
        bool generatorRunning)
    {
        // A second victory during the same ending is ignored, so the sequence cannot stack.
        if (instance != null)
        {
            return;
        }

        // Gameplay audio is stopped before the host exists, so the music source that Awake is
        // about to add is not caught by this sweep.
        StopCurrentGameplayAudio();

        GameObject endingObject = new GameObject("Cinematic Victory Ending");
        // AddComponent runs Awake at once, so the canvas and overlay exist before PlayEnding first
        // reads blackOverlay.
        instance = endingObject.AddComponent<VictoryEndingSequence>();
        instance.StartCoroutine(instance.PlayEnding());
    }

    private static void StopCurrentGameplayAudio()
    {
        // The search only finds audio sources on active objects and returns them in no particular
        // order. Each one found is stopped, not destroyed.
        AudioSource[] sources = FindObjectsByType<AudioSource>(FindObjectsSortMode.None);

        for (int index = 0; index < sources.Length; index++)
        {
            if (sources[index] != null)
            {
                sources[index].Stop();
            }
        }
    }

    private void Awake()
    {
        // The host survives the LoadScene call in PlayEnding, so the overlay stays black while the
        // world underneath is replaced.
        DontDestroyOnLoad(gameObject);
        CreateCanvas();
        StartVictoryMusic();
    }

    private void StartVictoryMusic()
    {
        AudioClip victoryClip = Resources.Load<AudioClip>(VictoryMusicResource);

        if (victoryClip == null)
        {
            // A missing clip is not an error: the ending continues in silence, and victoryMusic
            // stays null, which every stop path checks.
            Debug.LogWarning("Victory music was not found at Resources/MobiusBonusTrack.");
            return;
        }

        victoryMusic = gameObject.AddComponent<AudioSource>();
        victoryMusic.playOnAwake = false;
        victoryMusic.loop = true;
        victoryMusic.spatialBlend = 0f;
        victoryMusic.dopplerLevel = 0f;
        // The stored music volume is clamped to 0..1 and scaled by 0.65. The default of 0.8 gives
        // 0.52, and a stored value of 1.5 is capped at 0.65.
        victoryMusic.volume = 0.65f * Mathf.Clamp01(PlayerPrefs.GetFloat("METRO2050_MUSIC_VOLUME", 0.8f));
        victoryMusic.clip = victoryClip;
        victoryMusic.Play();
    }

    private void CreateCanvas()
    {
        GameObject canvasObject = new GameObject("Victory Ending Canvas");
        canvasObject.transform.SetParent(transform, false);

        endingCanvas = canvasObject.AddComponent<Canvas>();
        endingCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Sorting order 32766 puts this canvas above canvases with lower orders, such as the
        // gameplay HUD, both before and after the scene load.
        endingCanvas.overrideSorting = true;
        endingCanvas.sortingOrder = short.MaxValue - 1;

        CanvasScaler scaler = canvasObject.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        // All sizes and positions below are in 1920x1080 reference units. A match of 0.5 blends
        // width and height scaling on other aspect ratios.
        scaler.referenceResolution = new Vector2(1920f, 1080f);
        scaler.matchWidthOrHeight = 0.5f;

        canvasObject.AddComponent<GraphicRaycaster>();

        GameObject overlayObject = new GameObject("Cinematic Black Fade");
        overlayObject.transform.SetParent(canvasObject.transform, false);
        RectTransform overlayRect = overlayObject.AddComponent<RectTransform>();
        Stretch(overlayRect);

        blackOverlay = overlayObject.AddComponent<RawImage>();
        // The white texture is tinted black through the color. Alpha alone then controls the fade,
        // starting fully transparent.
        blackOverlay.texture = Texture2D.whiteTexture;
        blackOverlay.color = new Color(0f, 0f, 0f, 0f);
        blackOverlay.raycastTarget = false;

        // The buttons need an EventSystem. One is created only when none is active, and it is
        // parented here so it survives the load and can be found again in
        // ReleaseVictoryEventSystemForMenu.
        if (EventSystem.current == null)
        {
            GameObject eventSystemObject = new GameObject("Victory UI Event System");
            eventSystemObject.transform.SetParent(transform, false);
            eventSystemObject.AddComponent<EventSystem>();
            eventSystemObject.AddComponent<InputSystemUIInputModule>();
        }
    }

    private void Update()
    {
        // The pulse waits until the reveal has nearly finished, so it never fights the fade-in.
        if (accentGlow == null || finalGroup == null || finalGroup.alpha < 0.99f)
        {
            return;
        }

        // A very soft red signal, almost invisible.
        Color glow = accentGlow.color;
        // The sine term runs from 0 to 2, so alpha swings between 0.035 and 0.071. Unscaled time
        // keeps the pulse moving even when timeScale is 0.
        glow.a = 0.035f + ((Mathf.Sin(Time.unscaledTime * 1.15f) + 1f) * 0.018f);
        accentGlow.color = glow;
    }

    private IEnumerator PlayEnding()
    {
        // Fade to fully black over 1.15 real seconds, then hold for 0.35 seconds before swapping
        // scenes.
        yield return FadeBlack(1f, 1.15f);
        yield return new WaitForSecondsRealtime(0.35f);

        // If the station scene is already active, it is not reloaded; the final screen is simply
        // built over the current world.
        if (SceneManager.GetActiveScene().name != StationSceneName)
        {
            SceneManager.LoadScene(StationSceneName, LoadSceneMode.Single);
        }

        // Let Unity finish the scene switch and report the correct screen size.
        yield return null;
        // Waiting for the end of the frame after the scene switch lets the layout use the new
        // screen size.
        yield return new WaitForEndOfFrame();

        BuildFinalScreen();
        yield return RevealFinalScreen(1.7f);
        // This repeats the final value of RevealFinalScreen, so the overlay ends fully transparent
        // either way.
        blackOverlay.color = new Color(0f, 0f, 0f, 0f);
    }

    /// <summary>
    /// The fade interpolates from the overlay's current alpha, not from zero. For a 1.15-second
    /// fade at 0.575 seconds elapsed, t is 0.5 and alpha is halfway to the target. With a duration
    /// of 0, the loop is skipped and the target is set at once.
    /// </summary>
    private IEnumerator FadeBlack(float targetAlpha, float duration)
    {
        float startAlpha = blackOverlay.color.a;
        float elapsed = 0f;

        while (elapsed < duration)
        {
            // Unscaled delta keeps the fade running even when gameplay has set timeScale to 0.
            elapsed += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(elapsed / duration);
            float alpha = Mathf.Lerp(startAlpha, targetAlpha, t);
            blackOverlay.color = new Color(0f, 0f, 0f, alpha);
            yield return null;
        }

        // The last frame may stop short of the target, so the exact value is set after the loop.
        blackOverlay.color = new Color(0f, 0f, 0f, targetAlpha);
    }

    /// <summary>
    /// The black overlay and the final group are cross-faded by the same t. At 0.85 of 1.7 seconds,
    /// both are at 0.5.
    /// </summary>
    private IEnumerator RevealFinalScreen(float duration)
    {
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(elapsed / duration);

            blackOverlay.color = new Color(0f, 0f, 0f, 1f - t);
            finalGroup.alpha = t;
            yield return null;
        }

        blackOverlay.color = new Color(0f, 0f, 0f, 0f);
        finalGroup.alpha = 1f;
    }

    private void BuildFinalScreen()
    {
        GameObject root = new GameObject("Victory Terminal Interface");
        // The root is added after the overlay, so it draws above it and becomes visible as its
        // group alpha rises.
        root.transform.SetParent(endingCanvas.transform, false);
        RectTransform rootRect = root.AddComponent<RectTransform>();
        Stretch(rootRect);

        Image backdrop = root.AddComponent<Image>();
        backdrop.color = new Color(0.012f, 0.016f, 0.016f, 0.96f);
        backdrop.raycastTarget = false;

        // The group starts at alpha 0. RevealFinalScreen raises it, and Update waits for it to
        // reach at least 0.99.
        finalGroup = root.AddComponent<CanvasGroup>();
        finalGroup.alpha = 0f;

        // Very subtle soviet bunker atmosphere around the screen edges.
        CreateImage(
            root.transform,
            "Upper Red Atmosphere",
            new Vector2(0f, 455f),
            new Vector2(1920f, 120f),
            new Color(0.28f, 0.025f, 0.025f, 0.13f));

        CreateImage(
            root.transform,
            "Lower Red Atmosphere",
            new Vector2(0f, -455f),
            new Vector2(1920f, 120f),
            new Color(0.24f, 0.025f, 0.025f, 0.12f));

        GameObject panelObject = new GameObject("Full Screen Metro Victory Panel");
        panelObject.transform.SetParent(root.transform, false);
        RectTransform panelRect = panelObject.AddComponent<RectTransform>();
        // The 1640x900 panel is centered. Child positions below are offsets from its center,
        // within ±820 horizontally and ±450 vertically.
        Center(panelRect, new Vector2(1640f, 900f), Vector2.zero);

        Image panel = panelObject.AddComponent<Image>();
        panel.color = new Color(0.035f, 0.043f, 0.041f, 0.97f);
        panel.raycastTarget = false;

        // The rails sit at ±805, with a width of 5, just inside the panel's 820-unit half width.
        CreateImage(
            panelObject.transform,
            "Left Worn Red Rail",
            new Vector2(-805f, 0f),
            new Vector2(5f, 820f),
            new Color(0.48f, 0.065f, 0.052f, 0.9f));

        CreateImage(
            panelObject.transform,
            "Right Worn Red Rail",
            new Vector2(805f, 0f),
            new Vector2(5f, 820f),
            new Color(0.48f, 0.065f, 0.052f, 0.9f));

        CreateImage(
            panelObject.transform,
            "Top Metal Divider",
            new Vector2(0f, 365f),
            new Vector2(1420f, 2f),
            new Color(0.47f, 0.39f, 0.27f, 0.7f));

        CreateImage(
            panelObject.transform,
            "Bottom Metal Divider",
            new Vector2(0f, -345f),
            new Vector2(1420f, 2f),
            new Color(0.47f, 0.39f, 0.27f, 0.55f));

        // The glow image is kept in a field so Update can pulse its alpha after the reveal.
        accentGlow = CreateImage(
            panelObject.transform,
            "Subtle Red Signal Glow",
            new Vector2(0f, 255f),
            new Vector2(1180f, 110f),
            new Color(0.55f, 0.035f, 0.025f, 0.045f));

        CreateText(
            panelObject.transform,
            "METRO 2050  //  МОСКОВСКИЙ МЕТРОПОЛИТЕН",
            19,
            FontStyle.Bold,
            new Color(0.62f, 0.59f, 0.51f, 1f),
            new Vector2(0f, 405f),
            new Vector2(1400f, 42f));

        CreateText(
            panelObject.transform,
            "СТАНЦИЯ ВЫСТОЯЛА",
            76,
            FontStyle.Bold,
            new Color(0.91f, 0.87f, 0.75f, 1f),
            new Vector2(0f, 260f),
            new Vector2(1450f, 125f));

        string story =
            "Пятнадцать минут борьбы остались позади.\n\n" +
            "Генератор продолжает работать. Последние выжившие получили ещё один шанс. Ты смог сохранить свет там, где надежда почти угасла.\n\n" +
            "Но Москва всё ещё скрывает свои тайны...";

        Text storyText = CreateText(
            panelObject.transform,
            story,
            29,
            FontStyle.Normal,
            new Color(0.79f, 0.79f, 0.74f, 1f),
            new Vector2(0f, -5f),
            new Vector2(1330f, 330f),
            TextAnchor.UpperLeft);
        // The story is top-left aligned and wraps inside 1330 units. Vertical overflow lets extra
        // lines run past the 330-unit box instead of being cut off.
        storyText.lineSpacing = 1.18f;

        CreateText(
            panelObject.transform,
            "УБИТО МУТАНТОВ:  " + MonsterAI2D.TotalKills,
            34,
            FontStyle.Bold,
            new Color(0.79f, 0.80f, 0.77f, 1f),
            new Vector2(0f, -220f),
            new Vector2(1000f, 58f));

        CreateText(
            panelObject.transform,
            "ТЫ НЕ ДАЛ ПОГАСНУТЬ.",
            42,
            FontStyle.Bold,
            new Color(0.69f, 0.13f, 0.105f, 1f),
            new Vector2(0f, -282f),
            new Vector2(1300f, 70f));

        CreateText(
            panelObject.transform,
            "METRO 2050 — КОНЕЦ ИСТОРИИ",
            18,
            FontStyle.Italic,
            new Color(0.55f, 0.56f, 0.52f, 1f),
            new Vector2(0f, -333f),
            new Vector2(1000f, 36f));

        // Both buttons sit at y -395 with a height of 72, so they span -431 to -359 inside the
        // panel's lower edge.
        CreateEndingButton(
            panelObject.transform,
            "ИГРАТЬ СНОВА",
            new Vector2(-255f, -395f),
            RestartGame);

        CreateEndingButton(
            panelObject.transform,
            "В ГЛАВНОЕ МЕНЮ",
            new Vector2(255f, -395f),
            GoToMainMenu);
    }

    private Button CreateEndingButton(Transform parent, string label, Vector2 position, UnityEngine.Events.UnityAction action)
    {
        GameObject buttonObject = new GameObject(label + " Button");
        buttonObject.transform.SetParent(parent, false);

        RectTransform rect = buttonObject.AddComponent<RectTransform>();
        Center(rect, new Vector2(450f, 72f), position);

        // This image is not marked as a non-raycast target, unlike every other graphic here, so it
        // is what receives clicks for the button.
        Image image = buttonObject.AddComponent<Image>();
        image.color = new Color(0.22f, 0.045f, 0.04f, 0.98f);

        Button button = buttonObject.AddComponent<Button>();
        button.targetGraphic = image;

        // The ColorBlock tints multiply the image's dark red. Selected uses the highlighted tint,
        // so keyboard or gamepad focus looks the same as hover.
        ColorBlock colors = button.colors;
        colors.normalColor = new Color(0.88f, 0.82f, 0.72f, 1f);
        colors.highlightedColor = new Color(1f, 0.92f, 0.81f, 1f);
        colors.pressedColor = new Color(0.62f, 0.52f, 0.45f, 1f);
        colors.selectedColor = colors.highlightedColor;
        colors.colorMultiplier = 1f;

        button.colors = colors;
        button.onClick.AddListener(action);

        CreateImage(
            buttonObject.transform,
            "Button Inner Metal Line",
            new Vector2(0f, 31f),
            new Vector2(420f, 2f),
            new Color(0.67f, 0.48f, 0.34f, 0.75f));

        // The label ignores raycasts, so clicks pass through it to the button image underneath.
        CreateText(
            buttonObject.transform,
            label,
            22,
            FontStyle.Bold,
            new Color(0.93f, 0.89f, 0.79f, 1f),
            Vector2.zero,
            new Vector2(430f, 66f));

        return button;
    }

    private static Text CreateText(
        Transform parent,
        string content,
        int fontSize,
        FontStyle style,
        Color color,
        Vector2 position,
        Vector2 size,
        TextAnchor alignment = TextAnchor.MiddleCenter)
    {
        // The object name includes the whole content string, so the story text produces a long,
        // multi-line name.
        GameObject textObject = new GameObject("Text - " + content);
        textObject.transform.SetParent(parent, false);

        RectTransform rect = textObject.AddComponent<RectTransform>();
        Center(rect, size, position);

        Text text = textObject.AddComponent<Text>();
        // Text uses Unity's built-in runtime font, so no font asset needs to be placed in
        // Resources.
        text.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        text.fontSize = fontSize;
        text.fontStyle = style;
        text.alignment = alignment;
        text.color = color;
        text.text = content;
        text.horizontalOverflow = HorizontalWrapMode.Wrap;
        text.verticalOverflow = VerticalWrapMode.Overflow;
        text.raycastTarget = false;

        return text;
    }

    private static Image CreateImage(Transform parent, string objectName, Vector2 position, Vector2 size, Color color)
    {
        GameObject imageObject = new GameObject(objectName);
        imageObject.transform.SetParent(parent, false);

        RectTransform rect = imageObject.AddComponent<RectTransform>();
        Center(rect, size, position);

        Image image = imageObject.AddComponent<Image>();
        image.color = color;
        image.raycastTarget = false;

        return image;
    }

    /// <summary>
    /// Anchors and pivot are both set to the parent's center, so position is an offset from that
    /// center. For example, (0, 260) is 260 units above it.
    /// </summary>
    private static void Center(RectTransform rect, Vector2 size, Vector2 position)
    {
        rect.anchorMin = new Vector2(0.5f, 0.5f);
        rect.anchorMax = new Vector2(0.5f, 0.5f);
        rect.pivot = new Vector2(0.5f, 0.5f);
        rect.sizeDelta = size;
        rect.anchoredPosition = position;
    }

    /// <summary>
    /// Anchoring to all four corners with zero offsets makes the rect fill its parent at any
    /// resolution.
    /// </summary>
    private static void Stretch(RectTransform rect)
    {
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
    }

    private void RestartGame()
    {
        // Only the first button press counts; later presses return here.
        if (leavingEnding)
        {
            return;
        }

        leavingEnding = true;
        StopVictoryMusic();
        // timeScale is reset, since gameplay may have paused time before the ending began.
        Time.timeScale = 1f;
        OxygenSystem.ResetForNewRun();
        FuelInventory.ResetForNewRun();
        // Run-wide static state is reset before the reload, so the new run does not carry over
        // oxygen, fuel or generator values.
        GeneratorRefueling.ResetForNewRun();

        // Clearing instance before loading lets a later victory call Begin again.
        if (instance == this)
        {
            instance = null;
        }

        SceneManager.LoadScene(StationSceneName, LoadSceneMode.Single);
        // The scene load completes on a later frame and Destroy is deferred to the end of this
        // one, so the handler finishes normally. OnDestroy then stops the music again, which is
        // harmless.
        Destroy(gameObject);
    }

    private void GoToMainMenu()
    {
        if (leavingEnding)
        {
            return;
        }

        leavingEnding = true;
        StopVictoryMusic();
        Time.timeScale = 1f;
        // The ending's own EventSystem is disabled before MainMenu loads, so only the menu's
        // EventSystem is active afterwards.
        ReleaseVictoryEventSystemForMenu();

        if (instance == this)
        {
            instance = null;
        }

        SceneManager.LoadScene(MainMenuSceneName, LoadSceneMode.Single);
        Destroy(gameObject);
    }

    private void ReleaseVictoryEventSystemForMenu()
    {
        // This ending may have created its own EventSystem. Disable that
        // temporary one before loading MainMenu so it is not active alongside
        // the menu's EventSystem.
        EventSystem currentEventSystem = EventSystem.current;

        // Only an EventSystem created under this object is touched; one that belongs to a scene is
        // left alone.
        if (currentEventSystem != null && currentEventSystem.transform.IsChildOf(transform))
        {
            currentEventSystem.gameObject.SetActive(false);
        }
    }

    private void StopVictoryMusic()
    {
        if (victoryMusic != null)
        {
            victoryMusic.Stop();
        }
    }

    private void OnDestroy()
    {
        // This covers destruction by any path, not only through the buttons, so the looping music
        // never outlives the host.
        if (victoryMusic != null)
        {
            victoryMusic.Stop();
        }

        // The identity check stops an old host from clearing a newer ending's reference.
        if (instance == this)
        {
            instance = null;
        }
    }
}
