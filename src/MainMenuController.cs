/*
 * Builds the entire main menu in code at runtime. Awake first reads the saved volumes, because the
 * music source and the slider start values depend on them. It then builds a screen-space canvas
 * with a backdrop image, invisible hotspot buttons over labels painted into that backdrop, a
 * hidden settings overlay with three volume sliders, and a transparent fade layer. The static flag
 * beginNewGameAfterMenuLoads carries a request across a scene load: BeginNewGameAfterGameOver sets
 * it and reloads the menu, and Start in the new scene consumes it. The instance flag
 * transitionStarted lets only one new-game or continue transition begin per menu instance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Awake adds an AudioSource and UI children to this object, so a second controller on the same
/// object would duplicate the whole menu and its music.
/// </summary>
[DisallowMultipleComponent]
public sealed class MainMenuController : MonoBehaviour
{
    [Header("Optional soundtrack")]
    [SerializeField] private AudioClip menuMusic;
    /// <summary>
    /// Multiplied by the saved music volume wherever music volume is applied; with the default
    /// music setting, 0.65 * 0.8 = 0.52.
    /// </summary>
    [SerializeField, Range(0f, 1f)] private float soundtrackBaseVolume = 0.65f;

    private const string StationSceneName = "SampleScene";
    private const string ContinueSaveKey = "METRO2050_HAS_SAVE";
    private const string MasterKey = "METRO2050_MASTER_VOLUME";
    private const string MusicKey = "METRO2050_MUSIC_VOLUME";
    private const string SfxKey = "METRO2050_SFX_VOLUME";

    /// <summary>
    /// Static, so it survives LoadScene and can be read by the Start of the controller in the
    /// freshly loaded menu scene.
    /// </summary>
    private static bool beginNewGameAfterMenuLoads;

    private readonly Color background = new Color(0.025f, 0.032f, 0.029f, 1f);
    private readonly Color panel = new Color(0.055f, 0.065f, 0.057f, 0.96f);
    private readonly Color muted = new Color(0.63f, 0.63f, 0.55f, 1f);
    private readonly Color ivory = new Color(0.86f, 0.83f, 0.72f, 1f);
    private readonly Color warning = new Color(0.55f, 0.18f, 0.13f, 1f);
    private readonly Color brass = new Color(0.57f, 0.49f, 0.31f, 1f);

    private Canvas canvas;
    private Transform backdropRoot;
    private CanvasGroup fadeGroup;
    private AudioSource musicSource;
    private GameObject settingsPanel;
    private Slider masterSlider;
    private Slider musicSlider;
    private Slider sfxSlider;
    /// <summary>
    /// Cached 0..1 levels loaded in Awake, changed by the sliders and persisted together by
    /// SaveAudioSettings.
    /// </summary>
    private float masterVolume;
    private float musicVolume;
    private float sfxVolume;
    /// <summary>
    /// Set when a new game or continue begins and never cleared in this class, so later presses of
    /// those buttons on the same menu instance do nothing.
    /// </summary>
    private bool transitionStarted;
    /// <summary>
    /// Remembers each AudioSource's volume from the first time it was scaled, so repeated slider
    /// moves scale from that base instead of compounding. For example, base 0.5 at slider 0.8 gives
    /// 0.4, and moving the slider to 0.5 gives 0.25 rather than 0.4 * 0.5 = 0.2.
    /// </summary>
    private static readonly Dictionary<AudioSource, float> SfxBaseVolumes = new Dictionary<AudioSource, float>();

    public static void BeginNewGameAfterGameOver()
    {
        // The flag must be set before the load so that the next menu's Start sees it; timeScale is
        // reset in case gameplay left time paused.
        beginNewGameAfterMenuLoads = true;
        Time.timeScale = 1f;
        SceneManager.LoadScene("MainMenu", LoadSceneMode.Single);
    }

    private void Awake()
    {
        // Defaults apply when nothing has been saved yet: master 1, music 0.8, effects 0.8.
        masterVolume = PlayerPrefs.GetFloat(MasterKey, 1f);
        musicVolume = PlayerPrefs.GetFloat(MusicKey, 0.8f);
        sfxVolume = PlayerPrefs.GetFloat(SfxKey, 0.8f);

        // AudioListener.volume scales all audio globally, so the master level needs no per-source
        // work.
        AudioListener.volume = masterVolume;
        // CreateAudio reads musicVolume and CreateInterface seeds the sliders from the cached
        // levels, so both must run after the PlayerPrefs reads.
        CreateAudio();
        CreateInterface();
        ApplyMusicVolume();
        // The music source is excluded so it follows only the music slider; every other
        // AudioSource found at this point is scaled by the effects level.
        ApplySfxVolumes(sfxVolume, musicSource);
    }

    private void Start()
    {
        // Start runs after every Awake, so the interface and musicSource already exist when
        // StartNewGame reads them.
        if (!beginNewGameAfterMenuLoads)
        {
            return;
        }

        // Cleared before starting so that a later normal visit to the menu does not start a game
        // automatically.
        beginNewGameAfterMenuLoads = false;
        StartNewGame();
    }

    private void CreateAudio()
    {
        musicSource = gameObject.AddComponent<AudioSource>();
        // playOnAwake is off because the clip is assigned afterwards and playback is started
        // explicitly; spatialBlend 0 makes the music non-positional.
        musicSource.playOnAwake = false;
        musicSource.loop = true;
        musicSource.spatialBlend = 0f;
        musicSource.volume = soundtrackBaseVolume * musicVolume;
        musicSource.clip = menuMusic;
        // Without a clip the source stays silent, and StartNewGameRoutine later hands a null
        // soundtrack onward.
        if (menuMusic != null)
        {
            musicSource.Play();
        }
    }

    private void CreateInterface()
    {
        var canvasObject = new GameObject("Main Menu Canvas");
        canvasObject.transform.SetParent(transform, false);
        canvas = canvasObject.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Override sorting at order 50 draws this overlay canvas above overlay canvases with a
        // lower order.
        canvas.overrideSorting = true;
        canvas.sortingOrder = 50;

        var scaler = canvasObject.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        // Every position passed to the builders is in this 1920x1080 reference space; a match of
        // 0.5 blends width and height scaling on other aspect ratios.
        scaler.referenceResolution = new Vector2(1920, 1080);
        scaler.matchWidthOrHeight = 0.5f;

        canvasObject.AddComponent<GraphicRaycaster>();

        // An EventSystem is created only when none exists, driven by the Input System UI module
        // and parented here so it goes away with the menu.
        if (EventSystem.current == null)
        {
            var eventSystem = new GameObject("Main Menu Event System");
            eventSystem.transform.SetParent(transform, false);
            eventSystem.AddComponent<EventSystem>();
            eventSystem.AddComponent<InputSystemUIInputModule>();
        }

        // Sibling order is draw order: the backdrop goes behind, then the hotspots, then the
        // settings overlay, with the fade layer added last on top of all of them.
        BuildBackdrop();
        BuildMainPanel();
        BuildSettingsPanel();

        var fadeObject = CreateRect(canvas.transform, "Menu Fade Overlay", Vector2.zero, new Vector2(1920, 1080), new Color(0, 0, 0, 0));
        Stretch(fadeObject.GetComponent<RectTransform>());
        // The fade layer covers the whole screen, so it must not take raycasts or it would block
        // every button beneath it.
        fadeObject.GetComponent<Image>().raycastTarget = false;
        fadeGroup = fadeObject.AddComponent<CanvasGroup>();
        // Starts fully transparent.
        fadeGroup.alpha = 0f;
    }

    private void BuildBackdrop()
    {
        var backdrop = CreateRect(canvas.transform, "Abandoned Metro Backdrop", Vector2.zero, new Vector2(1920, 1080), Color.white);
        Stretch(backdrop.GetComponent<RectTransform>());
        backdropRoot = backdrop.transform;
        var backdropImage = backdrop.GetComponent<Image>();

        // Lookup order is the first sprite loaded from this path, then each single-sprite path in
        // turn; the first non-null result wins.
        var sprites = Resources.LoadAll<Sprite>("Metro2050_MainMenuBackground");
        Sprite backgroundSprite = sprites.Length > 0 ? sprites[0] : null;
        if (backgroundSprite == null)
        {
            backgroundSprite = Resources.Load<Sprite>("METRO2050");
            if (backgroundSprite == null)
            {
                backgroundSprite = Resources.Load<Sprite>("MainMenuBackground");
            }
        }

        if (backgroundSprite != null)
        {
            backdropImage.sprite = backgroundSprite;
            backdropImage.type = Image.Type.Simple;
            // With preserveAspect off, the image stretches to fill the screen, which keeps the
            // painted labels under the fixed hotspot coordinates.
            backdropImage.preserveAspect = false;
            backdropImage.color = Color.white;
        }
        else
        {
            // Without a sprite the backdrop falls back to a solid colour and logs an error; the
            // hotspots are still built.
            backdropImage.color = background;
            Debug.LogError("Menu background sprite was not found. Expected METRO2050 or MainMenuBackground in Assets/Resources.", this);
        }

        backdropImage.raycastTarget = false;
    }

    private void BuildHeader()
    {
        CreateText(canvas.transform, "МОСКОВСКИЙ МЕТРОПОЛИТЕН  /  ПОСЛЕ КАТАСТРОФЫ", 17, FontStyle.Bold, muted,
            new Vector2(520, 1010), new Vector2(800, 34), TextAnchor.MiddleLeft);
        CreateText(canvas.transform, "METRO", 92, FontStyle.Bold, ivory, new Vector2(520, 890), new Vector2(700, 112), TextAnchor.MiddleLeft);
        CreateText(canvas.transform, "2050", 92, FontStyle.Bold, warning, new Vector2(520, 800), new Vector2(700, 112), TextAnchor.MiddleLeft);
        CreateRect(canvas.transform, "Title Divider", new Vector2(520, 730), new Vector2(570, 3), brass);
        CreateText(canvas.transform, "ПОСЛЕДНЯЯ СТАНЦИЯ. ПОСЛЕДНИЙ СВЕТ.", 19, FontStyle.Bold, muted,
            new Vector2(520, 692), new Vector2(700, 40), TextAnchor.MiddleLeft);
    }

    private void BuildMainPanel()
    {
        // Transparent hit areas over the labels painted in the background.
        CreateHotspotButton("НОВАЯ ИГРА", new Vector2(414, 620), new Vector2(520, 92), true, StartNewGame);
        // HasSave is read once, when the menu is built; ContinueGame checks it again at click
        // time.
        var continueButton = CreateHotspotButton("ПРОДОЛЖИТЬ", new Vector2(414, 505), new Vector2(520, 92), false, ContinueGame);
        continueButton.interactable = MetroSaveSystem.HasSave;
        CreateHotspotButton("НАСТРОЙКИ", new Vector2(414, 400), new Vector2(520, 92), false, ToggleSettings);
        CreateHotspotButton("ВЫХОД", new Vector2(414, 292), new Vector2(520, 92), false, QuitGame);
    }

    /// <summary>
    /// Builds a fully transparent Image that still receives raycasts, so the button is clickable
    /// while invisible. Transition None keeps the Button from tinting it; hover visuals are handed
    /// to MenuButtonHoverEffect along with the highlight, the border rect and group, the button and
    /// the primary flag.
    /// </summary>
    private Button CreateHotspotButton(string label, Vector2 position, Vector2 size, bool primary, UnityEngine.Events.UnityAction action)
    {
        var buttonObject = CreateRect(canvas.transform, label + " Hit Area", position, size, new Color(1f, 1f, 1f, 0f));
        var image = buttonObject.GetComponent<Image>();
        image.raycastTarget = true;
        var button = buttonObject.AddComponent<Button>();
        button.targetGraphic = image;
        button.transition = Selectable.Transition.None;
        button.onClick.AddListener(action);

        // Same size as the hit area and centred on it, because children of a non-canvas parent get
        // centre anchors; it starts at alpha 0.
        var highlight = CreateRect(buttonObject.transform, "Original Button Hover Tint", Vector2.zero, size,
            new Color(0.52f, 0.045f, 0.025f, 0f)).GetComponent<Image>();
        highlight.raycastTarget = false;

        // 34 units larger in each dimension, which leaves 17 units per side for the metal pieces;
        // it is nudged 2.5 units down.
        var borderSize = new Vector2(size.x + 34f, size.y + 34f);
        var border = CreateRect(buttonObject.transform, "Hover Metal Edge Extensions", Vector2.zero,
            borderSize, new Color(1f, 1f, 1f, 0f));
        border.GetComponent<Image>().raycastTarget = false;
        border.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -2.5f);
        var borderGroup = border.AddComponent<CanvasGroup>();
        // A group alpha of 0 hides every border piece at once.
        borderGroup.alpha = 0f;

        // Brass and dark-metal pieces placed just outside each side of the button.
        var darkMetal = new Color(0.075f, 0.073f, 0.061f, 1f);
        var brassEdge = new Color(brass.r, brass.g, brass.b, 1f);
        const float sideThickness = 7f;
        const float accentThickness = 2f;
        const float edgeGap = 9f;
        // Worked for a 520x92 hotspot: halfHeight is 46, so the top lip is centred at 53 and spans
        // 49.5 to 56.5. The top brass line sits at 55 and spans 54 to 56, inside the lip band. The
        // side lips sit at ±267 and the side brass at ±269.
        float halfWidth = size.x * 0.5f;
        float halfHeight = size.y * 0.5f;

        CreateRect(border.transform, "Top Dark Metal Lip", new Vector2(0f, halfHeight + sideThickness),
            new Vector2(size.x + 30f, sideThickness), darkMetal);
        CreateRect(border.transform, "Bottom Dark Metal Lip", new Vector2(0f, -halfHeight - sideThickness),
            new Vector2(size.x + 30f, sideThickness), darkMetal);
        CreateRect(border.transform, "Left Dark Metal Lip", new Vector2(-halfWidth - sideThickness, 0f),
            new Vector2(sideThickness, size.y + 20f), darkMetal);
        CreateRect(border.transform, "Right Dark Metal Lip", new Vector2(halfWidth + sideThickness, 0f),
            new Vector2(sideThickness, size.y + 20f), darkMetal);

        CreateRect(border.transform, "Top Brass Edge", new Vector2(0f, halfHeight + edgeGap),
            new Vector2(size.x + 26f, accentThickness), brassEdge);
        CreateRect(border.transform, "Bottom Brass Edge", new Vector2(0f, -halfHeight - edgeGap),
            new Vector2(size.x + 26f, accentThickness), brassEdge);
        CreateRect(border.transform, "Left Brass Edge", new Vector2(-halfWidth - edgeGap, 0f),
            new Vector2(accentThickness, size.y + 16f), brassEdge);
        CreateRect(border.transform, "Right Brass Edge", new Vector2(halfWidth + edgeGap, 0f),
            new Vector2(accentThickness, size.y + 16f), brassEdge);

        var hoverEffect = buttonObject.AddComponent<MenuButtonHoverEffect>();
        hoverEffect.Initialize(highlight, border.GetComponent<RectTransform>(), borderGroup, button, primary);
        return button;
    }

    private void BuildDescription()
    {
        var panelObject = CreateRect(canvas.transform, "Story Panel", new Vector2(1420, 475),
            new Vector2(620, 520), new Color(0.025f, 0.032f, 0.029f, 0.82f));
        CreateRect(panelObject.transform, "Story Accent", new Vector2(-300, 0), new Vector2(3, 440), brass);

        CreateText(panelObject.transform, "МОСКВА. 2050 ГОД.", 23, FontStyle.Bold, brass,
            new Vector2(0, 205), new Vector2(540, 48), TextAnchor.MiddleCenter);

        const string text = "После катастрофы последние выжившие укрылись под землёй. " +
                            "Станция, которая ещё недавно была домом для десятков людей, постепенно угасает.\n\n" +
                            "Генератору нужно топливо. Воздух становится всё опаснее. " +
                            "А в тёмных тоннелях скрывается то, что больше не похоже на человека.\n\n" +
                            "Тебе предстоит исследовать тоннели, добывать ресурсы, поддерживать жизнь станции и защищать тех, кто ещё остался.\n\n" +
                            "Сможешь ли ты сохранить последний свет?";
        var story = CreateText(panelObject.transform, text, 21, FontStyle.Normal, ivory,
            new Vector2(0, -10), new Vector2(520, 390), TextAnchor.MiddleCenter);
        story.alignment = TextAnchor.UpperLeft;
        story.lineSpacing = 1.18f;
    }

    private void BuildFooter()
    {
        CreateRect(canvas.transform, "Footer Rule", new Vector2(960, 42), new Vector2(1800, 2), new Color(0.35f, 0.29f, 0.2f, 0.65f));
        CreateText(canvas.transform, "НЕ ДАЙ ПОГАСНУТЬ", 32, FontStyle.Bold, new Color(0.48f, 0.12f, 0.1f, 0.92f),
            new Vector2(960, 84), new Vector2(900, 54), TextAnchor.MiddleCenter);
        CreateText(canvas.transform, "METRO 2050  •  МОСКВА", 14, FontStyle.Bold, muted,
            new Vector2(1600, 42), new Vector2(430, 28), TextAnchor.MiddleRight);
    }

    private void BuildSettingsPanel()
    {
        // A full-screen 78% black layer; CreateRect leaves its raycastTarget on, so it stops
        // clicks reaching the hotspots while settings are open.
        settingsPanel = CreateRect(canvas.transform, "Settings Overlay", Vector2.zero, new Vector2(1920, 1080), new Color(0, 0, 0, 0.78f));
        Stretch(settingsPanel.GetComponent<RectTransform>());
        // Its parent is the overlay, so it gets centre anchors and (0,0) is the screen centre.
        var container = CreateRect(settingsPanel.transform, "Settings Terminal", Vector2.zero, new Vector2(860, 760), panel);
        CreateRect(container.transform, "Settings Accent", new Vector2(-424, 0), new Vector2(6, 760), warning);
        CreateText(container.transform, "НАСТРОЙКИ СТАНЦИИ", 40, FontStyle.Bold, ivory,
            new Vector2(0, 300), new Vector2(740, 82), TextAnchor.MiddleCenter);
        // Each callback updates its cached level, applies it and saves all three levels on every
        // change.
        masterSlider = CreateVolumeSlider(container.transform, "ОБЩАЯ ГРОМКОСТЬ", new Vector2(0, 155), masterVolume,
            value => { masterVolume = value; AudioListener.volume = value; SaveAudioSettings(); });
        musicSlider = CreateVolumeSlider(container.transform, "МУЗЫКА", new Vector2(0, 20), musicVolume,
            value => { musicVolume = value; ApplyMusicVolume(); SaveAudioSettings(); });
        sfxSlider = CreateVolumeSlider(container.transform, "ЗВУКИ", new Vector2(0, -115), sfxVolume,
            value => { sfxVolume = value; ApplySfxVolumes(value, musicSource); SaveAudioSettings(); });
        // The back button reuses ToggleSettings, which closes the panel because it is open
        // whenever this button is visible.
        CreateMenuButton(container.transform, "НАЗАД", new Vector2(0, -300), false, ToggleSettings, new Vector2(500, 78));
        // Deactivated only after it has been built, so the menu starts with settings hidden.
        settingsPanel.SetActive(false);
    }

    private Slider CreateVolumeSlider(Transform parent, string label, Vector2 position, float initialValue, UnityEngine.Events.UnityAction<float> changed)
    {
        // The label sits 43 units above the given position and the bar 7 units below it.
        CreateText(parent, label, 18, FontStyle.Bold, muted, position + new Vector2(0, 43), new Vector2(660, 38), TextAnchor.MiddleCenter);
        var sliderObject = CreateRect(parent, label + " Slider", position + new Vector2(0, -7), new Vector2(640, 24), new Color(0.12f, 0.13f, 0.11f, 1f));
        var slider = sliderObject.AddComponent<Slider>();
        slider.minValue = 0f;
        slider.maxValue = 1f;
        slider.wholeNumbers = false;
        // The value is set before the listener is added, so seeding the slider does not trigger a
        // save.
        slider.value = initialValue;
        slider.direction = Slider.Direction.LeftToRight;
        // The fill is stretched to the bar, and the Slider then resizes it along the bar according
        // to its value.
        var fill = CreateRect(sliderObject.transform, "Fill", Vector2.zero, Vector2.zero, brass).GetComponent<RectTransform>();
        fill.anchorMin = Vector2.zero;
        fill.anchorMax = Vector2.one;
        fill.offsetMin = Vector2.zero;
        fill.offsetMax = Vector2.zero;
        slider.fillRect = fill;
        var handle = CreateRect(sliderObject.transform, "Handle", Vector2.zero, new Vector2(34, 44), ivory);
        slider.handleRect = handle.GetComponent<RectTransform>();
        slider.targetGraphic = handle.GetComponent<Image>();
        slider.onValueChanged.AddListener(changed);
        return slider;
    }

    private Button CreateMenuButton(Transform parent, string label, Vector2 position, bool primary, UnityEngine.Events.UnityAction action, Vector2? customSize = null)
    {
        // Defaults to 540x76 when no size is given; primary buttons get a red tint and a larger
        // font.
        var size = customSize ?? new Vector2(540, 76);
        var buttonObject = CreateRect(parent, label + " Button", position, size,
            primary ? new Color(0.27f, 0.1f, 0.08f, 0.98f) : new Color(0.1f, 0.12f, 0.1f, 0.96f));
        var image = buttonObject.GetComponent<Image>();
        var button = buttonObject.AddComponent<Button>();
        button.targetGraphic = image;
        var colors = button.colors;
        colors.normalColor = Color.white;
        // Button colours multiply the image colour, so components above 1 brighten it on hover.
        colors.highlightedColor = new Color(1.15f, 1.08f, 0.92f, 1f);
        colors.pressedColor = new Color(0.72f, 0.72f, 0.66f, 1f);
        colors.disabledColor = new Color(0.55f, 0.55f, 0.55f, 0.5f);
        colors.colorMultiplier = 1f;
        button.colors = colors;
        button.onClick.AddListener(action);
        var textObject = CreateText(buttonObject.transform, label, primary ? 26 : 23, FontStyle.Bold, ivory,
            Vector2.zero, size, TextAnchor.MiddleCenter);
        // Turned off so clicks on the label reach the button's image.
        textObject.raycastTarget = false;
        return button;
    }

    private static void SetButtonTextColor(Button button, Color color)
    {
        var text = button.GetComponentInChildren<Text>();
        if (text != null)
        {
            text.color = color;
        }
    }

    private GameObject CreateRect(Transform parent, string objectName, Vector2 position, Vector2 size, Color color)
    {
        var gameObject = new GameObject(objectName);
        gameObject.transform.SetParent(parent, false);
        var rect = gameObject.AddComponent<RectTransform>();
        // Direct children of the canvas or backdrop are anchored at the bottom-left corner, so
        // (414, 620) means reference pixels from that corner. Any other parent gets centre
        // anchors, making the position an offset from the parent's centre. The centre pivot makes
        // position the rect's centre in both cases.
        bool isCanvasChild = parent == canvas.transform || parent == backdropRoot;
        rect.anchorMin = isCanvasChild ? Vector2.zero : new Vector2(0.5f, 0.5f);
        rect.anchorMax = isCanvasChild ? Vector2.zero : new Vector2(0.5f, 0.5f);
        rect.pivot = new Vector2(0.5f, 0.5f);
        rect.anchoredPosition = position;
        rect.sizeDelta = size;
        var image = gameObject.AddComponent<Image>();
        image.color = color;
        // Raycasts are on by default; callers switch them off for layers that must not block
        // input.
        image.raycastTarget = true;
        return gameObject;
    }

    private Text CreateText(Transform parent, string content, int fontSize, FontStyle style, Color color,
        Vector2 position, Vector2 size, TextAnchor alignment = TextAnchor.MiddleCenter)
    {
        var gameObject = new GameObject("Text - " + content);
        gameObject.transform.SetParent(parent, false);
        var rect = gameObject.AddComponent<RectTransform>();
        // The same anchor rule as CreateRect applies.
        bool isCanvasChild = parent == canvas.transform || parent == backdropRoot;
        rect.anchorMin = isCanvasChild ? Vector2.zero : new Vector2(0.5f, 0.5f);
        rect.anchorMax = isCanvasChild ? Vector2.zero : new Vector2(0.5f, 0.5f);
        rect.pivot = new Vector2(0.5f, 0.5f);
        rect.anchoredPosition = position;
        rect.sizeDelta = size;
        var text = gameObject.AddComponent<Text>();
        text.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        text.fontSize = fontSize;
        text.fontStyle = style;
        text.alignment = alignment;
        text.color = color;
        text.text = content;
        text.horizontalOverflow = HorizontalWrapMode.Wrap;
        // Text wraps horizontally but overflows vertically, so lines that need more height run
        // past the rect instead of being cut.
        text.verticalOverflow = VerticalWrapMode.Overflow;
        text.raycastTarget = false;
        return text;
    }

    private static void Stretch(RectTransform rect)
    {
        // A null rect is ignored.
        if (rect == null)
        {
            return;
        }

        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
    }

    private void StartNewGame()
    {
        // Clicks after a transition has begun are ignored.
        if (!transitionStarted)
        {
            StartCoroutine(StartNewGameRoutine());
        }
    }

    private System.Collections.IEnumerator StartNewGameRoutine()
    {
        // The flag is set first, and the old save and the run state of these systems are cleared
        // before the intro starts.
        transitionStarted = true;
        Time.timeScale = 1f;
        MetroSaveSystem.DeleteSave();
        OxygenSystem.ResetForNewRun();
        FuelInventory.ResetForNewRun();
        GeneratorRefueling.ResetForNewRun();

        // The currently playing clip and its sample position are handed on so that playback can
        // resume from the same point; if it is not playing, the position is 0.
        AudioClip soundtrack = musicSource != null && musicSource.clip != null ? musicSource.clip : menuMusic;
        int soundtrackPosition = musicSource != null && musicSource.clip != null && musicSource.isPlaying
            ? musicSource.timeSamples
            : 0;
        if (musicSource != null)
        {
            // The menu music stops here before the handoff, so the menu no longer plays it.
            musicSource.Stop();
        }

        // The handed-off volume is 28% of the menu music level; with the defaults, 0.65 * 0.8 *
        // 0.28 ≈ 0.146.
        StoryIntroController.Begin(
            soundtrack,
            soundtrackPosition,
            soundtrackBaseVolume * musicVolume * 0.28f);
        // StartCoroutine runs the body up to its first yield at once, so all of this work happens
        // during the click.
        yield break;
    }

    private void ContinueGame()
    {
        // HasSave is rechecked here because the save may have changed since the button was built.
        if (transitionStarted || !MetroSaveSystem.HasSave)
        {
            return;
        }

        transitionStarted = true;
        Time.timeScale = 1f;
        MetroSaveSystem.ContinueFromMenu();
    }

    private void ToggleSettings()
    {
        if (settingsPanel != null)
        {
            // The same method both opens and closes the panel.
            settingsPanel.SetActive(!settingsPanel.activeSelf);
        }
    }

    private void QuitGame()
    {
        // Application.Quit has no effect in the Unity editor.
        Application.Quit();
    }

    private void ApplyMusicVolume()
    {
        if (musicSource != null)
        {
            // This is the same formula CreateAudio uses, so the music level and the base volume
            // combine the same way.
            musicSource.volume = soundtrackBaseVolume * musicVolume;
        }
    }

    private static void ApplySfxVolumes(float volume, AudioSource excludedSource)
    {
        // Only sources present at the moment of the call are scaled; sources created later keep
        // their own volume until the slider moves again.
        var sources = FindObjectsByType<AudioSource>(FindObjectsSortMode.None);
        for (int i = 0; i < sources.Length; i++)
        {
            var source = sources[i];
            if (source == null || source == excludedSource)
            {
                continue;
            }

            float baseVolume;
            if (!SfxBaseVolumes.TryGetValue(source, out baseVolume))
            {
                baseVolume = source.volume;
                SfxBaseVolumes[source] = baseVolume;
            }

            source.volume = baseVolume * volume;
        }
    }

    private void SaveAudioSettings()
    {
        PlayerPrefs.SetFloat(MasterKey, masterVolume);
        PlayerPrefs.SetFloat(MusicKey, musicVolume);
        PlayerPrefs.SetFloat(SfxKey, sfxVolume);
        // All three levels are written together and flushed at once, so a crash does not lose a
        // change that has already been made.
        PlayerPrefs.Save();
    }

    private System.Collections.IEnumerator FadeToBlack(float duration)
    {
        if (fadeGroup == null)
        {
            yield break;
        }

        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            fadeGroup.alpha = Mathf.Clamp01(elapsed / duration);
            yield return null;
        }

        fadeGroup.alpha = 1f;
    }
}
