/*
 * Eases a button frame's scale and a tinted overlay's opacity toward hover or rest targets.
 * Nothing animates until Initialize supplies the frame, since Update returns while frameRect is
 * null. Pointer enter and exit only change targets, and Update moves the shown values toward them
 * each frame on unscaled time, so the effect keeps running when the game is paused. Disabling the
 * component snaps everything back to rest.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public sealed class MenuButtonHoverEffect : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private RectTransform frameRect;
    private Image overlay;
    private CanvasGroup frameGroup;
    private Button button;
    private Vector3 baseScale;
    private float targetScale = RestScale;
    private float targetAlpha;
    private float currentAlpha;

    private const float RestScale = 0.94f;
    private const float HoverScale = 1.10f;
    private const float AnimationSpeed = 16f;

    public void Initialize(Image overlayImage, RectTransform animatedFrame, CanvasGroup animatedFrameGroup, Button targetButton, bool primary)
    {
        frameRect = animatedFrame;
        overlay = overlayImage;
        frameGroup = animatedFrameGroup;
        button = targetButton;
        // The unscaled frame size is kept here, and every later scale is this value times a
        // factor, either RestScale, HoverScale or a blend of the two.
        baseScale = frameRect.localScale;
        frameRect.localScale = baseScale * RestScale;
        targetScale = RestScale;
        currentAlpha = 0f;
        targetAlpha = 0f;

        if (overlay != null)
        {
            overlay.color = new Color(0.52f, 0.045f, 0.025f, 0f);
        }

        if (frameGroup != null)
        {
            frameGroup.alpha = 0f;
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // A null or non-interactable button ignores hover, but exit below has no such guard, so
        // leaving always returns the button to rest.
        if (button == null || !button.interactable)
        {
            return;
        }

        targetScale = HoverScale;
        targetAlpha = 0.13f;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        targetScale = RestScale;
        targetAlpha = 0f;
    }

    /// <summary>
    /// Snapping straight to rest means a button that is re-enabled shows no leftover hover state
    /// and does not animate in from it.
    /// </summary>
    private void OnDisable()
    {
        targetScale = RestScale;
        targetAlpha = 0f;
        currentAlpha = 0f;

        if (frameRect != null)
        {
            frameRect.localScale = baseScale * RestScale;
        }

        if (frameGroup != null)
        {
            frameGroup.alpha = 0f;
        }

        if (overlay != null)
        {
            overlay.color = new Color(0.52f, 0.045f, 0.025f, 0f);
        }
    }

    private void Update()
    {
        if (frameRect == null)
        {
            return;
        }

        // Exponential smoothing makes the speed independent of frame rate: at 60 fps dt is about
        // 0.0167, so the factor is 1 - e^-0.267, about 0.23, and each frame covers roughly 23% of
        // the remaining gap.
        float smoothingFactor = 1f - Mathf.Exp(-AnimationSpeed * Time.unscaledDeltaTime);
        // The current factor is read back from the x scale divided by the base x, and Max keeps a
        // zero base from dividing by zero.
        float currentScaleFactor = Mathf.Lerp(
            frameRect.localScale.x / Mathf.Max(0.0001f, baseScale.x),
            targetScale,
            smoothingFactor);

        frameRect.localScale = baseScale * currentScaleFactor;
        currentAlpha = Mathf.Lerp(currentAlpha, targetAlpha, smoothingFactor);
        // The frame's opacity is the overlay alpha scaled so that the hover alpha of 0.13 maps to
        // 1. For example, 0.065 gives a half-visible frame.
        if (frameGroup != null) frameGroup.alpha = Mathf.Clamp01(currentAlpha / 0.13f);
        if (overlay != null) overlay.color = new Color(0.52f, 0.045f, 0.025f, currentAlpha);
    }
}
