/*
 * Shows a timed full-screen story introduction with optional music, then loads the station scene
 * and removes itself. Begin creates an object that is kept across loads. It builds a black overlay
 * with four text pages, a fixed title and footer, starts the soundtrack at the requested sample
 * and launches RunIntro. RunIntro shows one page at a time based on real elapsed time, fades the
 * music in the last half second and loads the station scene after 40 seconds. The sceneLoaded
 * handler, registered in OnEnable, reacts once to the station scene and destroys the overlay at
 * the end of that frame.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[DisallowMultipleComponent]
public sealed class StoryIntroController : MonoBehaviour
{
    private const string StationSceneName = "SampleScene";
    /// <summary>
    /// 40 s total at 10 s per page gives each of the four pages one slot. With 30 s the last page
    /// would never show.
    /// </summary>
    private const float IntroDuration = 40.0f;
    private const float PageDuration = 10.0f;

    private AudioSource introMusic;
    /// <summary>
    /// Kept so the final fade scales down from the clamped starting volume.
    /// </summary>
    private float introMusicBaseVolume;
    private CanvasGroup[] pageGroups;
    /// <summary>
    /// Makes OnSceneLoaded react only to the first station load.
    /// </summary>
    private bool sceneLoaded;

    /// <summary>
    /// Static entry point that builds and starts the whole intro. reducedVolume is clamped to 0..1.
    /// </summary>
    public static void Begin(AudioClip soundtrack, int startSample, float reducedVolume)
    {
        GameObject introObject = new GameObject("Metro 2050 Story Introduction");
        // Keeps the overlay alive through the LoadScene at the end until CleanupAfterLoad removes
        // it.
        DontDestroyOnLoad(introObject);

        // AddComponent calls OnEnable at once, so the sceneLoaded subscription exists before
        // RunIntro starts.
        StoryIntroController intro = introObject.AddComponent<StoryIntroController>();
        intro.BuildInterface();

        if (soundtrack != null)
        {
            intro.introMusic = introObject.AddComponent<AudioSource>();
            intro.introMusic.playOnAwake = false;
            intro.introMusic.loop = true;
            intro.introMusic.spatialBlend = 0.0f;
            intro.introMusic.volume = Mathf.Clamp01(reducedVolume);
            intro.introMusicBaseVolume = intro.introMusic.volume;
            intro.introMusic.clip = soundtrack;
            // The start sample is clamped to 0..samples-1: a 1000-sample clip asked for 5000
            // starts at 999, and a negative value starts at 0. Max(0, ...) keeps the range valid
            // for an empty clip.
            intro.introMusic.timeSamples = Mathf.Clamp(startSample, 0, Mathf.Max(0, soundtrack.samples - 1));
            intro.introMusic.Play();
        }

        // The coroutine runs on this component, whose object persists, so it survives its own
        // LoadScene call.
        intro.StartCoroutine(intro.RunIntro());
    }

    private void OnEnable()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDisable()
    {
        // Also runs when the object is destroyed, which removes the handler after cleanup.
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void BuildInterface()
    {
        GameObject canvasObject = new GameObject("Story Intro Canvas");
        canvasObject.transform.SetParent(transform, false);

        Canvas canvas = canvasObject.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.overrideSorting = true;
        canvas.sortingOrder = short.MaxValue;

        CanvasScaler scaler = canvasObject.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920.0f, 1080.0f);
        scaler.matchWidthOrHeight = 0.5f;

        // The background is created at 1920 by 1080, then re-anchored to stretch, so it covers the
        // screen at any aspect ratio.
        Image background = CreateImage(
            canvasObject.transform,
            "Pure Black Background",
            Vector2.zero,
            new Vector2(1920.0f, 1080.0f),
            Color.black);
        RectTransform backgroundRect = background.rectTransform;
        backgroundRect.anchorMin = Vector2.zero;
        backgroundRect.anchorMax = Vector2.one;
        backgroundRect.offsetMin = Vector2.zero;
        backgroundRect.offsetMax = Vector2.zero;

        // CreatePage must fill every index before RunIntro reads the array, because RunIntro sets
        // the alpha of each slot.
        pageGroups = new CanvasGroup[4];
        CreatePage(canvasObject.transform, 0, "МОСКВА. 2050 ГОД.",
            "После катастрофы последние выжившие укрылись под землёй. Твоя станция — один из последних островков жизни в разрушенной Москве.\n\nНо убежище постепенно угасает. Генератору постоянно нужно топливо, а без электричества станция погрузится во тьму.\n\nВ тёмных тоннелях скрываются мутанты. Они могут заметить тебя, преследовать и напасть. Выходить за пределы станции опасно, но без топлива долго не продержаться.");
        CreatePage(canvasObject.transform, 1, "ТВОЯ ЗАДАЧА:",
            "• Исследуй тоннели и ищи спрятанные канистры с топливом.\n\n• Подбирай канистры клавишей E и возвращай топливо на станцию.\n\n• Заправляй генератор, чтобы поддерживать электричество и жизнь убежища.\n\n• Следи за запасом воздуха и используй противогаз.");
        CreatePage(canvasObject.transform, 2, "ПРАВИЛА ВЫЖИВАНИЯ",
            "• Остерегайся мутантов в тоннелях: они обнаруживают игрока и нападают.\n\n• Используй оружие, чтобы защищаться от противников.\n\n• Защищай станцию от ночных волн мутантов.\n\n• Следи за временем: каждую игровую ночь в 21:00 начинается нападение на станцию.\n\n• Предупреждение о приближающейся волне появится за два игровых часа до нападения — в 19:00.");
        CreatePage(canvasObject.transform, 3, "ЦЕЛЬ ВЫЖИВАНИЯ",
            "Тебе предстоит продержаться 15 минут, пережить пять игровых дней и сохранить станцию.");

        // The title is drawn twice. The darker copy is 4 units lower and created first, so the
        // later sibling draws over it and the dark copy shows as a shadow.
        CreateText(canvasObject.transform, "НЕ ДАЙ ПОГАСНУТЬ", 54, FontStyle.Bold,
            new Color(0.24f, 0.025f, 0.025f, 1.0f), new Vector2(0.0f, -405.0f),
            new Vector2(1100.0f, 78.0f), TextAnchor.MiddleCenter);
        CreateText(canvasObject.transform, "НЕ ДАЙ ПОГАСНУТЬ", 54, FontStyle.Bold,
            new Color(0.47f, 0.075f, 0.065f, 1.0f), new Vector2(0.0f, -401.0f),
            new Vector2(1100.0f, 78.0f), TextAnchor.MiddleCenter);

        // Small blood-red paint drips under the main title.
        float[] dripX = new float[] { -345.0f, -214.0f, -68.0f, 122.0f, 286.0f, 354.0f };
        float[] dripHeight = new float[] { 15.0f, 23.0f, 12.0f, 20.0f, 17.0f, 11.0f };
        // Each drip is centred half its height below -445, so its top edge sits at -445. For i = 1
        // (height 23) the centre is -456.5 and it spans down to -468. Even indices are 5 wide, odd
        // ones 7.
        for (int i = 0; i < dripX.Length; i++)
        {
            CreateImage(canvasObject.transform, "Red Paint Drip " + i, new Vector2(dripX[i], -445.0f - dripHeight[i] * 0.5f),
                new Vector2(i % 2 == 0 ? 5.0f : 7.0f, dripHeight[i]), new Color(0.35f, 0.025f, 0.02f, 0.90f));
        }

        CreateText(canvasObject.transform, "ПРИГОТОВЬСЯ К ВЫХОДУ В ТОННЕЛЬ...", 23, FontStyle.Italic,
            new Color(0.48f, 0.49f, 0.46f, 1.0f), new Vector2(0.0f, -482.0f),
            new Vector2(1100.0f, 38.0f), TextAnchor.MiddleCenter);
    }

    private void CreatePage(Transform parent, int index, string heading, string body)
    {
        // A centred 1740 by 760 container holds the heading and body. Its CanvasGroup starts at
        // alpha 0 so RunIntro can fade both together.
        GameObject pageObject = new GameObject("Story Text Page " + (index + 1));
        pageObject.transform.SetParent(parent, false);

        RectTransform pageRect = pageObject.AddComponent<RectTransform>();
        pageRect.anchorMin = new Vector2(0.5f, 0.5f);
        pageRect.anchorMax = new Vector2(0.5f, 0.5f);
        pageRect.pivot = new Vector2(0.5f, 0.5f);
        pageRect.anchoredPosition = Vector2.zero;
        pageRect.sizeDelta = new Vector2(1740.0f, 760.0f);

        CanvasGroup group = pageObject.AddComponent<CanvasGroup>();
        group.alpha = 0.0f;
        pageGroups[index] = group;

        CreateText(pageObject.transform, heading, 38, FontStyle.Bold,
            new Color(0.72f, 0.66f, 0.53f, 1.0f), new Vector2(0.0f, 270.0f),
            new Vector2(1640.0f, 68.0f), TextAnchor.MiddleLeft);

        // Best fit lets longer bodies shrink from 28 to as low as 23 points to fit the 490-high
        // box.
        Text bodyText = CreateText(pageObject.transform, body, 28, FontStyle.Normal,
            new Color(0.78f, 0.78f, 0.73f, 1.0f), new Vector2(0.0f, -5.0f),
            new Vector2(1640.0f, 490.0f), TextAnchor.UpperLeft);
        bodyText.lineSpacing = 1.12f;
        bodyText.resizeTextForBestFit = true;
        bodyText.resizeTextMinSize = 23;
        bodyText.resizeTextMaxSize = 28;
    }

    private static Text CreateText(Transform parent, string value, int size, FontStyle style, Color color,
        Vector2 position, Vector2 dimensions, TextAnchor alignment)
    {
        // Object names use at most the first 28 characters of the text.
        string objectSuffix = value.Length > 28 ? value.Substring(0, 28) : value;
        GameObject textObject = new GameObject("Text - " + objectSuffix);
        textObject.transform.SetParent(parent, false);

        RectTransform rect = textObject.AddComponent<RectTransform>();
        rect.anchorMin = new Vector2(0.5f, 0.5f);
        rect.anchorMax = new Vector2(0.5f, 0.5f);
        rect.pivot = new Vector2(0.5f, 0.5f);
        // Anchors and pivot are centred, so position is an offset from the parent's centre.
        rect.anchoredPosition = position;
        rect.sizeDelta = dimensions;

        Text text = textObject.AddComponent<Text>();
        text.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        text.fontSize = size;
        text.fontStyle = style;
        text.alignment = alignment;
        text.color = color;
        text.text = value;
        text.horizontalOverflow = HorizontalWrapMode.Wrap;
        // Text wraps at the box width and may run past its bottom edge.
        text.verticalOverflow = VerticalWrapMode.Overflow;
        text.raycastTarget = false;
        return text;
    }

    private static Image CreateImage(Transform parent, string objectName, Vector2 position, Vector2 dimensions, Color color)
    {
        GameObject imageObject = new GameObject(objectName);
        imageObject.transform.SetParent(parent, false);

        RectTransform rect = imageObject.AddComponent<RectTransform>();
        rect.anchorMin = new Vector2(0.5f, 0.5f);
        rect.anchorMax = new Vector2(0.5f, 0.5f);
        rect.pivot = new Vector2(0.5f, 0.5f);
        rect.anchoredPosition = position;
        rect.sizeDelta = dimensions;

        Image image = imageObject.AddComponent<Image>();
        image.color = color;
        image.raycastTarget = false;
        return image;
    }

    /// <summary>
    /// realtimeSinceStartup keeps page timing independent of timeScale.
    /// </summary>
    private IEnumerator RunIntro()
    {
        float startTime = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup - startTime < IntroDuration)
        {
            float elapsed = Time.realtimeSinceStartup - startTime;
            // Page index is floor(elapsed / 10), clamped to 0..3; at 23.7 s page 2 is shown.
            int visiblePage = Mathf.Clamp(Mathf.FloorToInt(elapsed / PageDuration), 0, pageGroups.Length - 1);

            for (int i = 0; i < pageGroups.Length; i++)
            {
                float alpha = 0.0f;
                if (i == visiblePage)
                {
                    // Page-local time drives a 0.35 s fade at each end. At 0.1 s alpha is 0.1 /
                    // 0.35 ≈ 0.29, at 9.9 s it is the same, and every other page is set to 0 each
                    // frame.
                    float pageElapsed = elapsed - i * PageDuration;
                    float fadeIn = Mathf.Clamp01(pageElapsed / 0.35f);
                    float fadeOut = Mathf.Clamp01((PageDuration - pageElapsed) / 0.35f);
                    alpha = Mathf.Min(fadeIn, fadeOut);
                }
                pageGroups[i].alpha = alpha;
            }

            if (introMusic != null && elapsed > IntroDuration - 0.5f)
            {
                // In the last 0.5 s the volume falls linearly to 0; at 39.75 s it is half the base
                // volume.
                introMusic.volume = introMusicBaseVolume * (1.0f - Mathf.Clamp01((elapsed - (IntroDuration - 0.5f)) / 0.5f));
            }

            yield return null;
        }

        if (introMusic != null)
        {
            introMusic.Stop();
        }

        // Single mode unloads the current scenes, but this object survives through
        // DontDestroyOnLoad, so OnSceneLoaded still receives the station scene.
        SceneManager.LoadScene(StationSceneName, LoadSceneMode.Single);
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name != StationSceneName || sceneLoaded)
        {
            return;
        }

        sceneLoaded = true;
        // Destroying on a later frame rather than inside the callback lets the overlay cover the
        // load frame.
        StartCoroutine(CleanupAfterLoad());
    }

    private IEnumerator CleanupAfterLoad()
    {
        // The persistent overlay and its music source must disappear immediately after the story.
        yield return new WaitForEndOfFrame();
        // Destroys the canvas and AudioSource with the object, and OnDisable unsubscribes the
        // handler.
        Destroy(gameObject);
    }
}
