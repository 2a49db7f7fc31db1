/*
 * Runs the defeat screen as its own object that survives scene loads. Begin stops every
 * AudioSource it finds, then creates the runner. Awake runs inside AddComponent: it builds an
 * opaque black overlay, adds an EventSystem if none exists and starts looped defeat music, so the
 * music is created after the stop pass. Play waits a frame, builds the terminal panel with story,
 * reason, kill count and two buttons, and fades it in while the overlay fades out. Either button
 * stops the music, deactivates the current EventSystem, leaves and destroys the runner.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[DisallowMultipleComponent]
public sealed class GameOverEndingSequence : MonoBehaviour
{
    private CanvasGroup panelGroup;
    private Image blackOverlay;
    private AudioSource defeatMusic;
    private bool leavingScreen;

    /// <summary>
    /// actualReason is shown verbatim under the reason heading. A call made while any instance of
    /// this component exists, including one kept across a scene load, does nothing.
    /// </summary>
    public static void Begin(string actualReason)
    {
        if (FindFirstObjectByType<GameOverEndingSequence>() != null)
        {
            return;
        }

        AudioSource[] sources = FindObjectsByType<AudioSource>(FindObjectsSortMode.None);

        for (int index = 0; index < sources.Length; index++)
        {
            if (sources[index] != null)
            {
                sources[index].Stop();
            }
        }

        GameObject runnerObject = new GameObject("Metro 2050 Game Over Ending");
        GameOverEndingSequence runner = runnerObject.AddComponent<GameOverEndingSequence>();
        // The coroutine runs on the new runner, so destroying the runner also ends any fade in
        // progress.
        runner.StartCoroutine(runner.Play(actualReason));
    }

    private void Awake()
    {
        // Keeps the screen and its music alive across a scene load; the button handlers destroy
        // the object themselves.
        DontDestroyOnLoad(gameObject);

        GameObject canvasObject = new GameObject("Game Over Ending Canvas");
        canvasObject.transform.SetParent(transform, false);

        Canvas canvas = canvasObject.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.overrideSorting = true;
        // The highest 16-bit sorting order, together with overrideSorting, draws this canvas above
        // other overlay canvases such as the fuel HUD at 100.
        canvas.sortingOrder = short.MaxValue;

        CanvasScaler scaler = canvasObject.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920f, 1080f);
        scaler.matchWidthOrHeight = 0.5f;

        canvasObject.AddComponent<GraphicRaycaster>();

        GameObject fadeObject = new GameObject("Game Over Black Fade");
        fadeObject.transform.SetParent(canvasObject.transform, false);

        RectTransform fadeRect = fadeObject.AddComponent<RectTransform>();
        Stretch(fadeRect);

        blackOverlay = fadeObject.AddComponent<Image>();
        // The overlay starts fully opaque, so the screen is black during the frame Play waits
        // before building the panel.
        blackOverlay.color = Color.black;
        blackOverlay.raycastTarget = false;

        // Buttons need an EventSystem to receive clicks. One is created as a child only when none
        // is current, so it is destroyed together with this object.
        if (UnityEngine.EventSystems.EventSystem.current == null)
        {
            GameObject eventSystemObject = new GameObject("Game Over Event System");
            eventSystemObject.transform.SetParent(transform, false);
            eventSystemObject.AddComponent<UnityEngine.EventSystems.EventSystem>();
            eventSystemObject.AddComponent<UnityEngine.InputSystem.UI.InputSystemUIInputModule>();
        }

        AudioClip defeatMusicClip = Resources.Load<AudioClip>("MobiusBonusTrack");

        if (defeatMusicClip != null)
        {
            defeatMusic = gameObject.AddComponent<AudioSource>();
            defeatMusic.playOnAwake = false;
            defeatMusic.loop = true;
            defeatMusic.spatialBlend = 0f;
            defeatMusic.dopplerLevel = 0f;
            // The stored music volume is clamped to 0..1 and scaled by 0.36; with the default of
            // 0.8 the track plays at 0.288.
            defeatMusic.volume =
                0.36f * Mathf.Clamp01(PlayerPrefs.GetFloat("METRO2050_MUSIC_VOLUME", 0.8f));
            defeatMusic.clip = defeatMusicClip;
            defeatMusic.timeSamples = 0;
            defeatMusic.Play();
        }
        else
        {
            // Without the clip the screen still works, only without music.
            Debug.LogWarning("Game over music missing: Resources/MobiusBonusTrack.");
        }
    }

    private IEnumerator Play(string actualReason)
    {
        // Yields one frame, so the panel is built on the frame after Begin, with the black overlay
        // already showing.
        yield return null;

        GameObject terminalObject = new GameObject("Metro 2050 Defeat Terminal");
        // The first Canvas in the children is the one Awake created. The terminal is added after
        // the black overlay, so it draws above it.
        terminalObject.transform.SetParent(GetComponentInChildren<Canvas>().transform, false);

        RectTransform terminalRect = terminalObject.AddComponent<RectTransform>();
        Stretch(terminalRect);

        Image terminal = terminalObject.AddComponent<Image>();
        terminal.color = new Color(0.012f, 0.014f, 0.014f, 0.98f);
        terminal.raycastTarget = false;

        panelGroup = terminalObject.AddComponent<CanvasGroup>();
        panelGroup.alpha = 0f;

        CreateImage(terminalObject.transform, "Upper Red Signal Haze", new Vector2(0f, 455f),
            new Vector2(1920f, 130f), new Color(0.28f, 0.018f, 0.022f, 0.17f));

        CreateImage(terminalObject.transform, "Lower Red Signal Haze", new Vector2(0f, -455f),
            new Vector2(1920f, 130f), new Color(0.25f, 0.015f, 0.02f, 0.16f));

        GameObject frameObject = new GameObject("Worn Soviet Terminal Frame");
        frameObject.transform.SetParent(terminalObject.transform, false);

        RectTransform frameRect = frameObject.AddComponent<RectTransform>();
        // Center places the 1640x900 frame in the middle of the canvas. Child offsets below are
        // measured from the frame's centre, so the rails at ±805 sit just inside its 820-unit half
        // width.
        Center(frameRect, new Vector2(1640f, 900f), Vector2.zero);

        Image frame = frameObject.AddComponent<Image>();
        frame.color = new Color(0.035f, 0.039f, 0.038f, 0.98f);
        frame.raycastTarget = false;

        CreateImage(frameObject.transform, "Left Dark Red Rail", new Vector2(-805f, 0f),
            new Vector2(5f, 820f), new Color(0.48f, 0.055f, 0.05f, 0.9f));

        CreateImage(frameObject.transform, "Right Dark Red Rail", new Vector2(805f, 0f),
            new Vector2(5f, 820f), new Color(0.48f, 0.055f, 0.05f, 0.9f));

        CreateImage(frameObject.transform, "Top Worn Brass Divider", new Vector2(0f, 365f),
            new Vector2(1420f, 2f), new Color(0.42f, 0.34f, 0.25f, 0.65f));

        CreateImage(frameObject.transform, "Bottom Worn Brass Divider", new Vector2(0f, -345f),
            new Vector2(1420f, 2f), new Color(0.42f, 0.34f, 0.25f, 0.55f));

        string eventCode = "METRO 2050  //  АВАРИЙНЫЙ ПРОТОКОЛ";
        string title = "СТАНЦИЯ ПОГАСЛА";
        string story =
            "Ты пытался сохранить последний островок жизни под землёй.\n\n" +
            "Но в этот раз станция не выстояла.\n\n" +
            "Москва продолжает ждать своих следующих выживших...";

        CreateText(frameObject.transform, eventCode, 18, FontStyle.Bold,
            new Color(0.59f, 0.57f, 0.52f, 1f), new Vector2(0f, 405f), new Vector2(1400f, 40f));

        CreateText(frameObject.transform, title, 76, FontStyle.Bold,
            new Color(0.88f, 0.84f, 0.76f, 1f), new Vector2(0f, 275f), new Vector2(1450f, 120f));

        Text storyText = CreateText(frameObject.transform, story, 27, FontStyle.Normal,
            new Color(0.76f, 0.77f, 0.74f, 1f), new Vector2(0f, 85f), new Vector2(1320f, 250f));

        storyText.lineSpacing = 1.16f;

        CreateText(frameObject.transform, "ПРИЧИНА ПОРАЖЕНИЯ", 18, FontStyle.Bold,
            new Color(0.58f, 0.13f, 0.12f, 1f), new Vector2(0f, -95f), new Vector2(1100f, 32f));

        CreateText(frameObject.transform, actualReason, 28, FontStyle.Bold,
            new Color(0.85f, 0.78f, 0.72f, 1f), new Vector2(0f, -140f), new Vector2(1320f, 54f));

        // The kill count is read once, when the panel is built, and is not refreshed afterwards.
        CreateText(frameObject.transform,
            "УБИТО МУТАНТОВ:  " + MonsterAI2D.TotalKills,
            34, FontStyle.Bold, new Color(0.79f, 0.8f, 0.77f, 1f),
            new Vector2(0f, -220f), new Vector2(1000f, 58f));

        CreateButton(frameObject.transform, "В ГЛАВНОЕ МЕНЮ", new Vector2(-255f, -395f),
            GoToMainMenu);

        CreateButton(frameObject.transform, "ИГРАТЬ СНОВА", new Vector2(255f, -395f),
            RestartGame);

        float elapsed = 0f;

        // The fade uses unscaled time, so it runs even when time scale is zero. At 0.725 seconds,
        // progress is 0.5, giving both the panel and the overlay an alpha of 0.5.
        while (elapsed < 1.45f)
        {
            elapsed += Time.unscaledDeltaTime;
            float progress = Mathf.Clamp01(elapsed / 1.45f);
            panelGroup.alpha = progress;
            blackOverlay.color = new Color(0f, 0f, 0f, 1f - progress);
            yield return null;
        }

        panelGroup.alpha = 1f;
        blackOverlay.color = new Color(0f, 0f, 0f, 0f);
    }

    private Button CreateButton(Transform parent, string label, Vector2 position,
        UnityEngine.Events.UnityAction action)
    {
        GameObject buttonObject = new GameObject(label + " Button");
        buttonObject.transform.SetParent(parent, false);

        RectTransform rect = buttonObject.AddComponent<RectTransform>();
        Center(rect, new Vector2(450f, 72f), position);

        Image image = buttonObject.AddComponent<Image>();
        image.color = new Color(0.22f, 0.038f, 0.04f, 0.98f);

        Button button = buttonObject.AddComponent<Button>();
        button.targetGraphic = image;

        ColorBlock colors = button.colors;
        colors.normalColor = new Color(0.9f, 0.84f, 0.76f, 1f);
        colors.highlightedColor = new Color(1f, 0.92f, 0.84f, 1f);
        colors.pressedColor = new Color(0.62f, 0.5f, 0.46f, 1f);
        // The selected state uses the highlighted tint, so a button left selected by keyboard or
        // pad looks the same as one hovered.
        colors.selectedColor = colors.highlightedColor;
        button.colors = colors;
        button.onClick.AddListener(action);

        CreateImage(buttonObject.transform, "Button Metal Top Edge", new Vector2(0f, 31f),
            new Vector2(420f, 2f), new Color(0.64f, 0.43f, 0.32f, 0.75f));

        CreateText(buttonObject.transform, label, 22, FontStyle.Bold,
            new Color(0.93f, 0.89f, 0.82f, 1f), Vector2.zero, new Vector2(430f, 66f));

        return button;
    }

    private static Text CreateText(
        Transform parent,
        string value,
        int size,
        FontStyle style,
        Color color,
        Vector2 position,
        Vector2 dimensions)
    {
        GameObject textObject = new GameObject("Text - " + value);
        textObject.transform.SetParent(parent, false);

        RectTransform rect = textObject.AddComponent<RectTransform>();
        Center(rect, dimensions, position);

        Text text = textObject.AddComponent<Text>();
        text.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        text.fontSize = size;
        text.fontStyle = style;
        text.alignment = TextAnchor.MiddleCenter;
        text.color = color;
        text.text = value;
        // Text wraps within the given width and lets extra lines spill vertically, so a long
        // reason grows past its box instead of being cut.
        text.horizontalOverflow = HorizontalWrapMode.Wrap;
        text.verticalOverflow = VerticalWrapMode.Overflow;
        text.raycastTarget = false;

        return text;
    }

    private static Image CreateImage(Transform parent, string name, Vector2 position,
        Vector2 dimensions, Color color)
    {
        GameObject imageObject = new GameObject(name);
        imageObject.transform.SetParent(parent, false);

        RectTransform rect = imageObject.AddComponent<RectTransform>();
        Center(rect, dimensions, position);

        Image image = imageObject.AddComponent<Image>();
        image.color = color;
        image.raycastTarget = false;

        return image;
    }

    /// <summary>
    /// Anchors and pivot sit at the parent centre, so position is the offset of this rect's centre
    /// from the parent's centre, in reference units.
    /// </summary>
    private static void Center(RectTransform rect, Vector2 dimensions, Vector2 position)
    {
        rect.anchorMin = new Vector2(0.5f, 0.5f);
        rect.anchorMax = new Vector2(0.5f, 0.5f);
        rect.pivot = new Vector2(0.5f, 0.5f);
        rect.sizeDelta = dimensions;
        rect.anchoredPosition = position;
    }

    /// <summary>
    /// Fills the parent exactly at any screen size.
    /// </summary>
    private static void Stretch(RectTransform rect)
    {
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
    }

    private void GoToMainMenu()
    {
        // leavingScreen ignores further clicks once either button has started leaving, because
        // Destroy takes effect only at the end of the frame.
        if (leavingScreen)
        {
            return;
        }

        leavingScreen = true;
        StopMusic();
        // Deactivates whichever EventSystem is current, which may be the scene's own rather than
        // the one this object created.
        ReleaseEventSystem();
        Time.timeScale = 1f;
        SceneManager.LoadScene("MainMenu");
        Destroy(gameObject);
    }

    private void RestartGame()
    {
        if (leavingScreen)
        {
            return;
        }

        leavingScreen = true;
        StopMusic();
        ReleaseEventSystem();
        MainMenuController.BeginNewGameAfterGameOver();
        Destroy(gameObject);
    }

    private void ReleaseEventSystem()
    {
        UnityEngine.EventSystems.EventSystem eventSystem =
            UnityEngine.EventSystems.EventSystem.current;

        if (eventSystem != null)
        {
            eventSystem.gameObject.SetActive(false);
        }
    }

    private void StopMusic()
    {
        if (defeatMusic != null)
        {
            defeatMusic.Stop();
        }
    }

    /// <summary>
    /// Stopping here also covers destruction that does not go through the buttons.
    /// </summary>
    private void OnDestroy()
    {
        StopMusic();
    }
}
