/*
 * Builds a screen-overlay HUD in code and updates it each frame: a carried-fuel count, a generator
 * fuel percentage and one bottom prompt line. Pickups and the generator each set their own flag
 * for that line, and RefreshPrompt turns the flags into text. ShowMessage takes over the same line
 * until its timer ends, and then Update hands it back to RefreshPrompt. Other components reach the
 * HUD through the static Instance.
 */
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public sealed class FuelHud : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so when several exist the last one awakened wins. OnDestroy clears it
    /// only if it still points at this one.
    /// </summary>
    public static FuelHud Instance { get; private set; }

    private Text countText;
    private Text promptText;
    private Text generatorStatusText;
    private bool pickupPromptVisible;
    private bool generatorPromptVisible;
    private bool messageVisible;
    private float messageEndTime;

    private void Awake()
    {
        Instance = this;
        CreateHud();
    }

    private void Update()
    {
        if (countText != null)
        {
            countText.text = "КАНИСТРЫ: " + FuelInventory.Count + "/" +
                             FuelInventory.MaximumCarryCapacity;
        }

        if (generatorStatusText != null)
        {
            generatorStatusText.enabled = true;
            generatorStatusText.text = "ГЕНЕРАТОР: " +
                                       Mathf.RoundToInt(GeneratorRefueling.CurrentFuelPercent) + "%";
        }

        // Unscaled time lets a message expire even while the game's time scale is zero.
        if (messageVisible && Time.unscaledTime >= messageEndTime)
        {
            messageVisible = false;
            RefreshPrompt();
        }
    }

    public void SetPickupPrompt(bool visible)
    {
        pickupPromptVisible = visible;
        RefreshPrompt();
    }

    public void SetGeneratorPrompt(bool visible)
    {
        generatorPromptVisible = visible;
        RefreshPrompt();
    }

    public void ShowMessage(string message, float duration = 1.8f)
    {
        if (promptText == null)
        {
            return;
        }

        messageVisible = true;
        // Durations below 0.1 seconds are raised to 0.1, so a zero or negative value still shows
        // the message briefly.
        messageEndTime = Time.unscaledTime + Mathf.Max(0.1f, duration);
        promptText.text = message;
        promptText.enabled = true;
    }

    private void RefreshPrompt()
    {
        // While a message is showing, the flags are stored but not applied; the expiry branch in
        // Update calls back here to apply them.
        if (promptText == null || messageVisible)
        {
            return;
        }

        bool visible = pickupPromptVisible || generatorPromptVisible;

        promptText.enabled = visible;

        if (visible)
        {
            // When both flags are set, the generator text wins.
            promptText.text = generatorPromptVisible
                ? "E — заправить генератор"
                : "E — подобрать";
        }
    }

    private void CreateHud()
    {
        GameObject canvasObject = new GameObject("Fuel HUD");
        canvasObject.transform.SetParent(transform, false);

        Canvas canvas = canvasObject.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 100;

        CanvasScaler scaler = canvasObject.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920f, 1080f);
        // A match value of 0.5 blends width and height scaling equally against the 1920x1080
        // reference.
        scaler.matchWidthOrHeight = 0.5f;

        canvasObject.AddComponent<GraphicRaycaster>();

        Font font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");

        countText = CreateText(
            canvasObject.transform, "Fuel Count", font, 28,
            TextAnchor.MiddleLeft, new Vector2(0f, 1f),
            new Vector2(0f, 1f), new Vector2(28f, -24f),
            new Vector2(300f, 54f));
        countText.color = new Color(1f, 0.88f, 0.62f, 1f);
        countText.text = "КАНИСТРЫ: " + FuelInventory.Count + "/" +
                         FuelInventory.MaximumCarryCapacity;

        generatorStatusText = CreateText(
            canvasObject.transform, "Generator Fuel Status", font, 23,
            TextAnchor.MiddleLeft, new Vector2(0f, 1f),
            new Vector2(0f, 1f), new Vector2(28f, -66f),
            new Vector2(520f, 44f));
        generatorStatusText.enabled = true;
        generatorStatusText.text = "ГЕНЕРАТОР: " +
                                   Mathf.RoundToInt(GeneratorRefueling.CurrentFuelPercent) + "%";

        promptText = CreateText(
            canvasObject.transform, "Interaction Prompt", font, 30,
            TextAnchor.MiddleCenter, new Vector2(0.5f, 0f),
            new Vector2(0.5f, 0f), new Vector2(0f, 38f),
            new Vector2(520f, 64f));
        promptText.color = Color.white;
        promptText.enabled = false;
    }

    private static Text CreateText(
        Transform parent,
        string name,
        Font font,
        int fontSize,
        TextAnchor alignment,
        Vector2 anchorMin,
        Vector2 anchorMax,
        Vector2 anchoredPosition,
        Vector2 size)
    {
        GameObject textObject = new GameObject(name);
        textObject.transform.SetParent(parent, false);

        RectTransform rectTransform = textObject.AddComponent<RectTransform>();
        rectTransform.anchorMin = anchorMin;
        rectTransform.anchorMax = anchorMax;
        // Using the anchor as pivot makes anchoredPosition an offset from that anchor point. For
        // the count text, anchor (0,1) and position (28,-24) put its top-left corner 28 units
        // right of and 24 below the screen's top-left, in reference units.
        rectTransform.pivot = anchorMin;
        rectTransform.anchoredPosition = anchoredPosition;
        rectTransform.sizeDelta = size;

        Text text = textObject.AddComponent<Text>();
        text.font = font;
        text.fontSize = fontSize;
        text.alignment = alignment;
        // Labels are not raycast targets, so they do not block clicks meant for UI underneath.
        text.raycastTarget = false;
        text.horizontalOverflow = HorizontalWrapMode.Overflow;
        text.verticalOverflow = VerticalWrapMode.Overflow;

        return text;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
