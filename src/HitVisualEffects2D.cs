/*
 * Shows hit feedback on a 2D sprite: a brief red flash on the target renderer, a round impact
 * mark, two downward streaks and seven short-lived flecks. The static entry points find or add one
 * component on the target and pass a size clamped to 0.6–1.8. PlayInternal swaps the renderer to a
 * runtime hit-flash material when that shader loads, or tints the renderer colour otherwise, then
 * places the effects at the given point or inside the sprite towards the attacker. The mark and
 * streaks are parented to the body, while the flecks live in world space, and each spawned object
 * also has its own destroy timer. The procedural sprites are built once and shared, and the
 * original material is put back when the renderer changes or the component is destroyed.
 */
using System.Collections;
using UnityEngine;

[DisallowMultipleComponent]
public sealed class HitVisualEffects2D : MonoBehaviour
{
    /// <summary>
    /// Built lazily by the Get…Sprite methods and then shared by every instance.
    /// </summary>
    private static Sprite impactSprite;
    private static Sprite dripSprite;
    private static Sprite fleckSprite;
    /// <summary>
    /// Cached shader property IDs avoid string lookups each time the flash values are set.
    /// </summary>
    private static readonly int HitAmountId = Shader.PropertyToID("_HitAmount");
    private static readonly int HitColorId = Shader.PropertyToID("_HitColor");

    /// <summary>
    /// Renderer currently wired to the hit material, with its original colour and material stored
    /// so RestorePreviousRenderer can put them back.
    /// </summary>
    private SpriteRenderer hitRenderer;
    private Color originalRendererColor = Color.white;
    private Material originalMaterial;
    private Material runtimeHitMaterial;
    /// <summary>
    /// Carries _HitAmount for this one renderer, so the flash strength changes without editing the
    /// material itself.
    /// </summary>
    private MaterialPropertyBlock propertyBlock;
    /// <summary>
    /// The running flash, stopped before a new one starts so two flashes never tint the same
    /// renderer at once.
    /// </summary>
    private Coroutine flashRoutine;

    // Places the effect at the given world position.
    public static void Play(
        Transform target,
        SpriteRenderer targetRenderer,
        Vector2 hitPoint,
        float size = 1f)
    {
        // Passing false makes PlayInternal convert the hit point into the renderer's local space.
        PlayInternalForTarget(target, targetRenderer, hitPoint, size, false);
    }

    // Places the effect inside the current sprite silhouette, on the side facing the
    // attacker. No RaycastHit is required for this inexpensive, deterministic placement.
    public static void PlayOnBody(
        Transform target,
        SpriteRenderer targetRenderer,
        Vector2 attackerPosition,
        float size = 1f)
    {
        // Here the point is the attacker position, used only for its direction from the target.
        PlayInternalForTarget(target, targetRenderer, attackerPosition, size, true);
    }

    private static void PlayInternalForTarget(
        Transform target,
        SpriteRenderer targetRenderer,
        Vector2 point,
        float size,
        bool anchorInsideSprite)
    {
        // A null target produces nothing. A null renderer still allows marks parented to the
        // target itself.
        if (target == null) return;

        // Reuses one component per target, so repeated hits share the flash state and the swapped
        // material.
        HitVisualEffects2D effects = target.GetComponent<HitVisualEffects2D>();
        if (effects == null) effects = target.gameObject.AddComponent<HitVisualEffects2D>();

        // Size is clamped to 0.6–1.8, so 3 becomes 1.8 and 0.2 becomes 0.6.
        effects.PlayInternal(
            target,
            targetRenderer,
            point,
            Mathf.Clamp(size, 0.6f, 1.8f),
            anchorInsideSprite);
    }

    private void PlayInternal(
        Transform target,
        SpriteRenderer targetRenderer,
        Vector2 point,
        float size,
        bool anchorInsideSprite)
    {
        // The material swap comes before the flash starts, because Flash checks whether a runtime
        // material exists.
        PrepareHitShader(targetRenderer);

        // A new hit cancels a flash midway, and the new flash begins again from full strength.
        if (flashRoutine != null) StopCoroutine(flashRoutine);
        if (targetRenderer != null) flashRoutine = StartCoroutine(Flash());

        // Marks follow the renderer's transform when there is one, so they move with the drawn
        // body.
        Transform parent = targetRenderer != null ? targetRenderer.transform : target;
        Vector3 localPoint;

        if (anchorInsideSprite && targetRenderer != null && targetRenderer.sprite != null)
        {
            // The mark sits on the facing side but slightly inside the body. This visibly
            // belongs to the character sprite instead of drawing above the head.
            Bounds localBounds = targetRenderer.sprite.bounds;
            // This vector points from the target towards the given point. If the two coincide, it
            // falls back to up.
            Vector2 towardAttacker = point - (Vector2)target.position;
            if (towardAttacker.sqrMagnitude < 0.0001f) towardAttacker = Vector2.up;

            // Converting into the parent's local space accounts for its rotation, so the extents
            // below apply along the sprite's own axes.
            Vector3 localDirection = parent.InverseTransformDirection(towardAttacker.normalized);
            // flipX and flipY mirror only the drawn sprite, not the transform or the mark parented
            // to it, so the sprite's centre is mirrored on the same axis and the direction is not.
            Vector3 drawnCentre = localBounds.center;
            if (targetRenderer.flipX) drawnCentre.x = -drawnCentre.x;
            if (targetRenderer.flipY) drawnCentre.y = -drawnCentre.y;

            // The offset is 28% of the sprite's half-extents. A half-extent of 0.5 and a direction
            // of (1, 0) give 0.14 along x from the drawn centre.
            localPoint = drawnCentre + new Vector3(
                localDirection.x * localBounds.extents.x * 0.28f,
                localDirection.y * localBounds.extents.y * 0.28f,
                0f);
        }
        else
        {
            // The plain Play path places the mark exactly at the given world point.
            localPoint = parent.InverseTransformPoint(point);
        }

        // Flecks are unparented, so they need the mark's world position rather than its local one.
        Vector2 markWorldPoint = parent.TransformPoint(localPoint);
        CreateImpactMark(parent, localPoint, size);
        CreateDrips(parent, localPoint, size);
        CreateFlecks(targetRenderer, markWorldPoint, size);
    }

    private void PrepareHitShader(SpriteRenderer renderer)
    {
        // Nothing happens without a renderer or when this renderer is already prepared, so
        // repeated hits keep the existing material.
        if (renderer == null || hitRenderer == renderer) return;

        // The previous renderer gets its material back before a different one is taken over.
        RestorePreviousRenderer();
        hitRenderer = renderer;
        originalRendererColor = renderer.color;
        originalMaterial = renderer.sharedMaterial;

        // Resources is tried first, then a lookup by shader name. If neither is found, no material
        // is made and Flash falls back to tinting the colour.
        Shader hitShader = Resources.Load<Shader>("MetroHitFlash");
        if (hitShader == null) hitShader = Shader.Find("Metro2050/2D/Hit Flash");

        if (hitShader != null)
        {
            // HideAndDontSave keeps this material out of the hierarchy and scene saving, so it has
            // to be destroyed explicitly, which RestorePreviousRenderer does.
            runtimeHitMaterial = new Material(hitShader)
            {
                name = "Runtime Metro Hit Flash",
                hideFlags = HideFlags.HideAndDontSave
            };
            runtimeHitMaterial.SetColor(HitColorId, new Color(0.78f, 0.025f, 0.045f, 1f));
            // The renderer now uses a material owned by this component, which is why the original
            // was stored first.
            renderer.sharedMaterial = runtimeHitMaterial;
            propertyBlock = new MaterialPropertyBlock();
            SetHitAmount(0f);
        }
    }

    private void RestorePreviousRenderer()
    {
        if (hitRenderer != null)
        {
            // Clearing the property block removes any leftover _HitAmount from the renderer.
            hitRenderer.SetPropertyBlock(null);
            // The material is only put back when one was actually swapped in.
            if (runtimeHitMaterial != null) hitRenderer.sharedMaterial = originalMaterial;
        }

        if (runtimeHitMaterial != null) Destroy(runtimeHitMaterial);
        runtimeHitMaterial = null;
        originalMaterial = null;
        hitRenderer = null;
        propertyBlock = null;
    }

    private void SetHitAmount(float amount)
    {
        // Without the shader path this does nothing, so Flash can call it on either path.
        if (hitRenderer == null || runtimeHitMaterial == null) return;

        if (propertyBlock == null) propertyBlock = new MaterialPropertyBlock();
        // Reading the current block first keeps any other values already set on it.
        hitRenderer.GetPropertyBlock(propertyBlock);
        propertyBlock.SetFloat(HitAmountId, Mathf.Clamp01(amount));
        hitRenderer.SetPropertyBlock(propertyBlock);
    }

    /// <summary>
    /// A three-step pulse lasting 0.26 s: full strength, then 0.28 after 0.11 s, then 0.82 after
    /// another 0.08 s, then clear after 0.07 s more. The shader path varies _HitAmount, while the
    /// fallback sets matching reddish colours and ends by restoring the original colour.
    /// </summary>
    private IEnumerator Flash()
    {
        bool useShader = runtimeHitMaterial != null;
        if (!useShader && hitRenderer != null)
            hitRenderer.color = new Color(1f, 0.22f, 0.19f, 1f);
        SetHitAmount(1f);

        yield return new WaitForSeconds(0.11f);
        SetHitAmount(0.28f);
        if (!useShader && hitRenderer != null)
            hitRenderer.color = new Color(0.82f, 0.34f, 0.3f, 1f);

        yield return new WaitForSeconds(0.08f);
        SetHitAmount(0.82f);
        if (!useShader && hitRenderer != null)
            hitRenderer.color = new Color(1f, 0.43f, 0.36f, 1f);

        yield return new WaitForSeconds(0.07f);
        SetHitAmount(0f);
        if (!useShader && hitRenderer != null) hitRenderer.color = originalRendererColor;
        // Cleared so OnDestroy and the next hit see no running flash.
        flashRoutine = null;
    }

    // A round red 32-by-32 pixel-art impact reads from every top-down angle,
    // unlike directional streaks that may point in the wrong world direction.
    private void CreateImpactMark(Transform parent, Vector3 localPoint, float size)
    {
        GameObject mark = new GameObject("Pixel Impact Mark");
        mark.transform.SetParent(parent, false);
        mark.transform.localPosition = localPoint;
        mark.transform.localRotation = Quaternion.identity;

        // Dividing by the parent's world scale keeps the mark at 0.43 × size world units on any
        // body, and the 0.01 floor avoids division by zero. The sprite is one unit wide, so size 1
        // under a parent scale of 2 gives a local scale of 0.215.
        float parentX = Mathf.Max(0.01f, Mathf.Abs(parent.lossyScale.x));
        float parentY = Mathf.Max(0.01f, Mathf.Abs(parent.lossyScale.y));
        float markDiameter = 0.43f * size;
        mark.transform.localScale = new Vector3(markDiameter / parentX, markDiameter / parentY, 1f);

        SpriteRenderer renderer = mark.AddComponent<SpriteRenderer>();
        renderer.sprite = GetImpactSprite();
        renderer.color = Color.white;
        // Offset 3 draws the mark just in front of the body.
        CopySorting(renderer, hitRenderer, 3);
        // The mark stays fully visible for 5.2 s and then fades over 2.4 s.
        StartCoroutine(HoldAndFade(mark, renderer, 5.2f, 2.4f));
    }

    // Staggered downward streaks suggest a wound drifting down while keeping the event
    // legible from the camera's top-down perspective.
    private void CreateDrips(Transform parent, Vector3 localPoint, float size)
    {
        float parentX = Mathf.Max(0.01f, Mathf.Abs(parent.lossyScale.x));
        float parentY = Mathf.Max(0.01f, Mathf.Abs(parent.lossyScale.y));
        // Two streaks: index 0 goes left of the mark and index 1 goes right.
        int dripCount = 2;

        for (int index = 0; index < dripCount; index++)
        {
            GameObject drip = new GameObject("Short Red Impact Streak");
            drip.transform.SetParent(parent, false);

            float horizontalSide = index == 0 ? -1f : 1f;
            // Offsets are chosen in world units and divided by the parent scale, so they look the
            // same on any body size.
            Vector3 worldOffset = new Vector3(
                horizontalSide * Random.Range(0.075f, 0.15f) * size,
                -Random.Range(0.075f, 0.13f) * size,
                0f);
            drip.transform.localPosition = localPoint +
                new Vector3(worldOffset.x / parentX, worldOffset.y / parentY, 0f);

            float dripWorldWidth = Random.Range(0.075f, 0.105f) * size;
            float dripWorldHeight = Random.Range(0.22f, 0.34f) * size;
            // The drip sprite is 10 by 28 pixels at 32 per unit, which is 0.3125 by 0.875 units,
            // so dividing by those sizes turns the wanted world size into a scale. A height of 0.3
            // gives about 0.343 before the parent-scale division.
            drip.transform.localScale = new Vector3(
                dripWorldWidth / 0.3125f / parentX,
                dripWorldHeight / 0.875f / parentY,
                1f);

            SpriteRenderer renderer = drip.AddComponent<SpriteRenderer>();
            renderer.sprite = GetDripSprite();
            renderer.color = Color.white;
            CopySorting(renderer, hitRenderer, 4);

            // Each streak slides 0.12–0.19 × size world units down, with a sideways drift of at
            // most 0.025 that size does not scale.
            Vector3 movement = new Vector3(
                Random.Range(-0.025f, 0.025f) / parentX,
                -Random.Range(0.12f, 0.19f) * size / parentY,
                0f);
            StartCoroutine(AnimateDrip(drip, renderer, movement, 2.2f));
        }
    }

    private IEnumerator AnimateDrip(
        GameObject drip,
        SpriteRenderer renderer,
        Vector3 movement,
        float duration)
    {
        // As in HoldAndFade, the drip does not rely on this coroutine alone to be destroyed.
        Destroy(drip, duration);
        float elapsed = 0f;
        Vector3 start = drip.transform.localPosition;

        // The != null test uses Unity's destroyed-object check, so the loop ends if the destroy
        // timer fires first.
        while (elapsed < duration && drip != null)
        {
            elapsed += Time.deltaTime;
            float normalised = Mathf.Clamp01(elapsed / duration);
            // SmoothStep eases the slide in and out instead of moving at a constant speed.
            drip.transform.localPosition = start + movement * Mathf.SmoothStep(0f, 1f, normalised);

            // Opaque for the first 66% of the time, then a linear fade, so at 0.83 alpha is (0.83
            // − 0.66) / 0.34 = 0.5 below 1, that is 0.5.
            float alpha = normalised < 0.66f
                ? 1f
                : Mathf.Lerp(1f, 0f, (normalised - 0.66f) / 0.34f);
            if (renderer != null) renderer.color = new Color(1f, 1f, 1f, alpha);
            yield return null;
        }

        if (drip != null) Destroy(drip);
    }

    // Small rounded fragments give the impact depth and avoid the hard x marks.
    private void CreateFlecks(SpriteRenderer sourceRenderer, Vector2 hitPoint, float size)
    {
        // Seven flecks are spread within 0.06 × size of the mark's world position.
        int fleckCount = 7;

        for (int index = 0; index < fleckCount; index++)
        {
            GameObject fleck = new GameObject("Pixel Impact Fleck");
            // Set in world space because flecks have no parent, so they are not removed with the
            // target.
            fleck.transform.position =
                hitPoint + Random.insideUnitCircle * (0.06f * size);

            float diameter = Random.Range(0.07f, 0.115f) * size;
            // The 8-pixel fleck sprite is 0.25 units, so diameter / 0.25 is the scale, and 0.1
            // gives 0.4.
            fleck.transform.localScale = Vector3.one * (diameter / 0.25f);

            SpriteRenderer renderer = fleck.AddComponent<SpriteRenderer>();
            renderer.sprite = GetFleckSprite();
            // This tint multiplies the sprite's reds. AnimateFleck later changes only its alpha
            // and keeps these RGB values.
            renderer.color = new Color(0.9f, 0.72f, 0.68f, 1f);
            CopySorting(renderer, sourceRenderer, 5);

            // Particles scatter in random directions with a slight downward bias.
            Vector2 drift = Random.insideUnitCircle.normalized * Random.Range(0.55f, 1f);
            // Subtracting 0.18 from y biases every drift downward. The values are in world units
            // per second.
            drift.y -= 0.18f;
            StartCoroutine(AnimateFleck(fleck, renderer, drift, 0.48f));
        }
    }

    private IEnumerator HoldAndFade(
        GameObject item,
        SpriteRenderer renderer,
        float holdDuration,
        float fadeDuration)
    {
        // This coroutine stops when the target is destroyed or deactivated, so the item also has
        // a destroy timer of its own.
        Destroy(item, holdDuration + fadeDuration);
        yield return new WaitForSeconds(holdDuration);

        float elapsed = 0f;
        while (elapsed < fadeDuration && item != null)
        {
            elapsed += Time.deltaTime;
            // Alpha falls linearly from 1 to 0, and the white RGB matches the colour set on the
            // mark.
            float alpha = Mathf.Lerp(1f, 0f, elapsed / fadeDuration);
            if (renderer != null) renderer.color = new Color(1f, 1f, 1f, alpha);
            yield return null;
        }

        if (item != null) Destroy(item);
    }

    private IEnumerator AnimateFleck(
        GameObject item,
        SpriteRenderer renderer,
        Vector2 velocity,
        float duration)
    {
        // Flecks have no parent, so this timer removes them even when the target is destroyed or
        // deactivated first and the coroutine stops with it.
        Destroy(item, duration);
        float elapsed = 0f;
        // The scale shrinks from its starting size to zero while alpha fades over the same
        // duration.
        Vector3 initialScale = item.transform.localScale;

        while (elapsed < duration && item != null)
        {
            float delta = Time.deltaTime;
            elapsed += delta;

            // Velocity times frame time moves the fleck in world space.
            item.transform.position += (Vector3)(velocity * delta);
            item.transform.localScale = Vector3.Lerp(
                initialScale,
                Vector3.zero,
                Mathf.Clamp01(elapsed / duration));

            if (renderer != null)
            {
                Color colour = renderer.color;
                colour.a = Mathf.Lerp(1f, 0f, elapsed / duration);
                renderer.color = colour;
            }

            yield return null;
        }

        if (item != null) Destroy(item);
    }

    private static void CopySorting(SpriteRenderer destination, SpriteRenderer source, int orderOffset)
    {
        if (source == null)
        {
            // Without a source, the sorting layer stays at the default and order 20 is used.
            destination.sortingOrder = 20;
            return;
        }

        // Same layer with a raised order keeps the effects above the body: mark +3, streaks +4,
        // flecks +5.
        destination.sortingLayerID = source.sortingLayerID;
        destination.sortingOrder = source.sortingOrder + orderOffset;
    }

    private static Sprite GetImpactSprite()
    {
        if (impactSprite != null) return impactSprite;

        Texture2D texture = new Texture2D(32, 32, TextureFormat.RGBA32, false);
        // Point filtering and clamping keep hard pixel edges without bleeding at the borders.
        texture.filterMode = FilterMode.Point;
        texture.wrapMode = TextureWrapMode.Clamp;

        Color32 clear = new Color32(0, 0, 0, 0);
        Color32 outline = new Color32(65, 8, 18, 245);
        Color32 shadow = new Color32(112, 13, 27, 255);
        Color32 basePaint = new Color32(145, 20, 34, 255);
        Color32 crest = new Color32(183, 42, 48, 235);

        Color32[] pixels = new Color32[32 * 32];
        for (int i = 0; i < pixels.Length; i++) pixels[i] = clear;

        // A wide ellipse with a cleanly indented crest reads as an elegant wet splash.
        for (int y = 0; y < 32; y++)
        {
            for (int x = 0; x < 32; x++)
            {
                // Coordinates are centred on 15.5, with x divided by 14 and y by 12.5, so the
                // shape comes out wider than tall.
                float xNormal = (x - 15.5f) / 14f;
                float yNormal = (y - 15.5f) / 12.5f;
                float angle = Mathf.Atan2(yNormal, xNormal);

                // The edge radius varies with angle through three sine terms around 0.72, which
                // gives an irregular rim.
                float wobble = 0.72f +
                    0.12f * Mathf.Sin(angle * 5f) +
                    0.075f * Mathf.Sin(angle * 9f + 0.8f) +
                    0.045f * Mathf.Sin(angle * 13f);
                float unit = Mathf.Sqrt(xNormal * xNormal + yNormal * yNormal);

                // Pixels outside the rim stay clear. A band 0.13 wide inside the rim gets the
                // outline, the core within 0.32 gets basePaint, and the rest gets shadow.
                if (unit >= wobble) continue;

                if (unit > wobble - 0.13f) pixels[y * 32 + x] = outline;
                else if (unit < 0.32f) pixels[y * 32 + x] = basePaint;
                else pixels[y * 32 + x] = shadow;
            }
        }

        // Four asymmetrical bright specks break up the symmetrical silhouette.
        pixels[23 * 32 + 9] = crest;
        pixels[22 * 32 + 10] = crest;
        pixels[10 * 32 + 22] = crest;
        pixels[9 * 32 + 21] = crest;
        // Overwrites the centre pixel at x 15, y 15 with a darker tone.
        pixels[15 * 32 + 15] = new Color32(91, 7, 19, 255);

        texture.SetPixels32(pixels);
        // Passing true for makeNoLongerReadable uploads the pixels and frees the CPU-side copy, so
        // the texture cannot be edited afterwards.
        texture.Apply(false, true);

        // At 32 pixels per unit the sprite is one world unit across, which CreateImpactMark's
        // diameter relies on.
        impactSprite = Sprite.Create(
            texture,
            new Rect(0f, 0f, 32f, 32f),
            new Vector2(0.5f, 0.5f),
            32f);
        return impactSprite;
    }

    private static Sprite GetDripSprite()
    {
        if (dripSprite != null) return dripSprite;

        Texture2D texture = new Texture2D(10, 28, TextureFormat.RGBA32, false);
        texture.filterMode = FilterMode.Point;
        texture.wrapMode = TextureWrapMode.Clamp;

        Color32 clear = new Color32(0, 0, 0, 0);
        Color32 outline = new Color32(74, 8, 17, 255);
        Color32 red = new Color32(139, 18, 31, 255);
        Color32 highlight = new Color32(174, 36, 43, 255);
        Color32[] pixels = new Color32[10 * 28];
        for (int i = 0; i < pixels.Length; i++) pixels[i] = clear;

        // Rows widen from a narrow tip at the bottom towards the top.
        for (int y = 0; y < 28; y++)
        {
            float normalizedFromBottom = y / 27f;
            // Half-width grows from round(0.70) = 1 at the bottom row to round(3.7) = 4 at the
            // top, so the top row fills columns 1 to 9.
            int halfWidth = Mathf.RoundToInt(Mathf.Lerp(0.70f, 3.7f, normalizedFromBottom));

            for (int x = 0; x < 10; x++)
            {
                int distance = Mathf.Abs(x - 5);
                if (distance > halfWidth) continue;

                // Each row's outermost pixels become the outline, and column 4 above row 8 gets
                // the highlight stripe.
                Color32 colour = distance == halfWidth ? outline : red;
                if (x == 4 && y > 8) colour = highlight;
                pixels[y * 10 + x] = colour;
            }
        }

        texture.SetPixels32(pixels);
        texture.Apply(false, true);

        // The pivot is placed near the top so scaling lengthens its visible bottom end.
        dripSprite = Sprite.Create(
            texture,
            new Rect(0f, 0f, 10f, 28f),
            new Vector2(0.5f, 0.85f),
            32f);
        return dripSprite;
    }

    private static Sprite GetFleckSprite()
    {
        if (fleckSprite != null) return fleckSprite;

        Texture2D texture = new Texture2D(8, 8, TextureFormat.RGBA32, false);
        texture.filterMode = FilterMode.Point;

        Color32 clear = new Color32(0, 0, 0, 0);
        Color32 red = new Color32(165, 25, 39, 255);
        Color32 highlight = new Color32(205, 58, 61, 255);
        Color32[] pixels = new Color32[8 * 8];
        for (int i = 0; i < pixels.Length; i++) pixels[i] = clear;

        for (int y = 1; y <= 6; y++)
        {
            for (int x = 1; x <= 6; x++)
            {
                // Squared distance from the centre 3.5: above 8 stays clear and below 3 becomes
                // highlight, which forms a small disc inside the 6×6 interior.
                float distance = (x - 3.5f) * (x - 3.5f) + (y - 3.5f) * (y - 3.5f);
                if (distance > 8f) continue;
                pixels[y * 8 + x] = distance < 3f ? highlight : red;
            }
        }

        texture.SetPixels32(pixels);
        texture.Apply(false, true);

        // At 32 pixels per unit the fleck is 0.25 units across, the divisor used in CreateFlecks.
        fleckSprite = Sprite.Create(
            texture,
            new Rect(0f, 0f, 8f, 8f),
            new Vector2(0.5f, 0.5f),
            32f);
        return fleckSprite;
    }

    private void OnDestroy()
    {
        // Stops any flash, then puts back the renderer's original material and clears its property
        // block when this component goes away.
        if (flashRoutine != null) StopCoroutine(flashRoutine);
        RestorePreviousRenderer();
    }
}
