/*
 * Runs the player's combat: a health pool in static fields that outlives scene loads, a health
 * HUD, a rifle sprite that turns with the movement facing, and a weapon that fires while the mouse
 * button is held. Awake takes the maximum from the inspector and fills health only if no earlier
 * value is kept. It then builds the HUD and weapon objects before the first HUD refresh. Each
 * Update aims the rifle. Unless the run has ended, it also regenerates health in one scene and
 * fires when the shot interval has passed. TakeDamage honours an invulnerability window and asks
 * the sibling OxygenSystem to end the run at zero health.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[DisallowMultipleComponent]
[RequireComponent(typeof(Rigidbody2D))]
public sealed class PlayerCombat2D : MonoBehaviour
{
    /// <summary>
    /// Static so health outlives this object being destroyed on a scene load. False means the next
    /// Awake fills health to the maximum.
    /// </summary>
    private static bool healthInitialized;
    private static float currentHealth;

    public static float CurrentHealth => currentHealth;
    /// <summary>
    /// Holds the inspector maximum of the most recently awakened instance. A value passed to
    /// RestoreHealth before any Awake is clamped against the default of 100.
    /// </summary>
    public static float MaximumHealth { get; private set; } = 100f;

    [Header("Health")]
    [SerializeField, Min(1f)] private float maximumHealth = 100f;
    /// <summary>
    /// Seconds after a counted hit during which further TakeDamage calls are ignored.
    /// </summary>
    [SerializeField, Min(0f)] private float damageInvulnerability = 0.65f;

    [Header("Weapon")]
    [SerializeField, Min(0.1f)] private float projectileSpeed = 15f;
    /// <summary>
    /// Seconds between shots while the button is held; 0.28 gives about 3.6 shots per second.
    /// </summary>
    [SerializeField, Min(0.05f)] private float shotInterval = 0.28f;
    [SerializeField, Min(0.1f)] private float projectileLifetime = 1.8f;
    [SerializeField, Min(0.1f)] private float projectileDamage = 1f;

    /// <summary>
    /// Time.time thresholds for the next shot and the next hit that counts. Both start at zero, so
    /// neither the first shot nor the first hit is blocked.
    /// </summary>
    private float nextShotTime;
    private float nextDamageTime;
    private PlayerMovement2D playerMovement;
    private Text healthText;
    private Image healthFill;
    private RectTransform healthFillRect;
    /// <summary>
    /// Width of the background in HUD units. The fill spans at most 216, leaving a 2-unit margin on
    /// each side.
    /// </summary>
    private const float HealthBarWidth = 220f;
    /// <summary>
    /// Generated once and shared by every instance until ResetStatics clears them.
    /// </summary>
    private static Sprite projectileSprite;
    private static Sprite muzzleFlashSprite;
    private static Material projectileTrailMaterial;
    private Transform weaponTransform;
    private SpriteRenderer weaponRenderer;
    private Transform muzzleTransform;
    private AudioSource shotAudioSource;
    private AudioClip shotAudioClip;

    /// <summary>
    /// Runs at subsystem registration, so a new play session without a domain reload starts with
    /// default health and rebuilds the textures.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetStatics()
    {
        healthInitialized = false;
        currentHealth = 0f;
        MaximumHealth = 100f;
        projectileSprite = null;
        muzzleFlashSprite = null;
        projectileTrailMaterial = null;
    }

    /// <summary>
    /// Sets health to a stored value clamped into 0..MaximumHealth and marks it initialized, so the
    /// next Awake keeps it instead of refilling. With a maximum of 100, 130 becomes 100 and -5
    /// becomes 0. The HUD of the first instance found is refreshed if one exists.
    /// </summary>
    public static void RestoreHealth(float health)
    {
        currentHealth = Mathf.Clamp(health, 0f, MaximumHealth);
        healthInitialized = true;
        PlayerCombat2D combat = FindFirstObjectByType<PlayerCombat2D>();
        if (combat != null)
        {
            combat.UpdateHealthHud();
        }
    }

    /// <summary>
    /// Returns the statics to their start values so the next Awake refills health from the
    /// inspector maximum. The HUD is not refreshed here.
    /// </summary>
    public static void ResetForNewRun()
    {
        healthInitialized = false;
        currentHealth = 0f;
        MaximumHealth = 100f;
    }

    private void Awake()
    {
        playerMovement = GetComponent<PlayerMovement2D>();
        // At least 1, so the ratio in UpdateHealthHud never divides by zero.
        MaximumHealth = Mathf.Max(1f, maximumHealth);

        if (!healthInitialized)
        {
            currentHealth = MaximumHealth;
            healthInitialized = true;
        }

        // Re-clamps a carried-over value in case this scene's maximum is lower. For example, 90
        // carried into a scene whose maximum is 60 becomes 60.
        currentHealth = Mathf.Clamp(currentHealth, 0f, MaximumHealth);
        // The HUD and weapon objects must exist before UpdateHealthHud, so its null checks pass
        // and the first label shows real values.
        CreateHealthHud();
        CreateWeaponVisuals();
        UpdateHealthHud();
    }

    private void Update()
    {
        // Placed before the run-ended check so the rifle keeps following the facing after the run
        // ends.
        UpdateWeaponVisuals();

        if (OxygenSystem.IsRunEnded)
        {
            return;
        }

        // Regenerates 0.2 health per second, only in the scene named SampleScene. The HUD
        // refreshes only when the whole-number part changes (41.9 to 42.02), so the label isn't
        // rebuilt every frame.
        if (SceneManager.GetActiveScene().name == "SampleScene" && currentHealth < MaximumHealth)
        {
            float previous = currentHealth;
            currentHealth = Mathf.Min(MaximumHealth, currentHealth + Time.deltaTime * 0.2f);
            if (Mathf.FloorToInt(currentHealth) != Mathf.FloorToInt(previous))
            {
                UpdateHealthHud();
            }
        }

        // Firing needs a connected mouse with the left button held and the interval elapsed.
        // Holding the button fires repeatedly.
        Mouse mouse = Mouse.current;
        if (mouse == null || !mouse.leftButton.isPressed || Time.time < nextShotTime)
        {
            return;
        }

        // Looks the component up again in case it was added after Awake.
        if (playerMovement == null)
        {
            playerMovement = GetComponent<PlayerMovement2D>();
        }

        if (playerMovement == null)
        {
            return;
        }

        Vector2 direction = playerMovement.FacingDirection;
        // A near-zero facing gives no direction to fire in. Normalizing keeps projectile speed
        // independent of the facing's length.
        if (direction.sqrMagnitude < 0.0001f)
        {
            return;
        }

        Fire(direction.normalized);
        // The timer is set only after a shot actually fires, so frames where firing was blocked
        // don't delay the next shot.
        nextShotTime = Time.time + shotInterval;
    }

    /// <summary>
    /// Builds the rifle child, a muzzle point at its tip, and a non-spatial AudioSource on the
    /// player. A missing resource only logs a warning: the rifle then has no sprite, or shots play
    /// no sound.
    /// </summary>
    private void CreateWeaponVisuals()
    {
        GameObject visual = new GameObject("Player Rifle Visual");
        weaponTransform = visual.transform;
        weaponTransform.SetParent(transform, false);
        weaponRenderer = visual.AddComponent<SpriteRenderer>();
        weaponRenderer.sprite = Resources.Load<Sprite>("PlayerRifle");
        weaponRenderer.sortingOrder = 12;
        weaponTransform.localScale = Vector3.one * 1.12f;

        if (weaponRenderer.sprite == null)
        {
            Debug.LogWarning("PlayerRifle sprite was not found in Assets/Resources.", this);
        }

        GameObject muzzle = new GameObject("Weapon Muzzle Point");
        muzzleTransform = muzzle.transform;
        muzzleTransform.SetParent(weaponTransform, false);
        // Local to the rifle, so the muzzle follows its rotation and Fire spawns shots at the tip.
        muzzleTransform.localPosition = new Vector3(0.49f, 0f, 0f);

        shotAudioSource = gameObject.AddComponent<AudioSource>();
        shotAudioSource.playOnAwake = false;
        shotAudioSource.loop = false;
        // Spatial blend 0 and no Doppler make the shot sound the same wherever the player stands.
        shotAudioSource.spatialBlend = 0f;
        shotAudioSource.volume = 0.28f;
        shotAudioSource.pitch = 1f;
        shotAudioSource.dopplerLevel = 0f;
        shotAudioSource.priority = 128;

        shotAudioClip = Resources.Load<AudioClip>("PlayerShot");
        if (shotAudioClip == null)
        {
            Debug.LogWarning("PlayerShot audio was not found in Assets/Resources.", this);
        }
    }

    /// <summary>
    /// Places the rifle 0.12 units out along the facing and rotates it to match. A zero facing
    /// falls back to pointing right.
    /// </summary>
    private void UpdateWeaponVisuals()
    {
        if (weaponTransform == null || playerMovement == null)
        {
            return;
        }

        Vector2 direction = playerMovement.FacingDirection;
        if (direction.sqrMagnitude < 0.0001f)
        {
            direction = Vector2.right;
        }

        direction.Normalize();
        weaponTransform.localPosition = direction * 0.12f;
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        weaponTransform.localRotation = Quaternion.Euler(0f, 0f, angle);

        if (weaponRenderer != null)
        {
            // Uses sorting order 12 when aiming upward (y above 0.25) and 9 otherwise. flipY keeps
            // the sprite upright once rotation passes 90 degrees toward the left.
            weaponRenderer.sortingOrder = direction.y > 0.25f ? 12 : 9;
            weaponRenderer.flipY = direction.x < -0.001f;
        }
    }

    /// <summary>
    /// Builds a projectile from scratch: a sprite, a gravity-free rigidbody moving at
    /// projectileSpeed, a trigger collider, a trail, and a MonsterProjectile2D set up with damage
    /// and lifetime. It spawns at the muzzle, or 0.48 units ahead when there is no muzzle, then
    /// moves 0.035 further out.
    /// </summary>
    private void Fire(Vector2 direction)
    {
        Vector3 spawn = muzzleTransform != null
            ? muzzleTransform.position
            : transform.position + (Vector3)(direction * 0.48f);
        GameObject shot = new GameObject("Player Projectile")
        {
            transform =
            {
                position = spawn + (Vector3)(direction * 0.035f),
                rotation = Quaternion.FromToRotation(Vector3.right, direction)
            }
        };

        SpriteRenderer renderer = shot.AddComponent<SpriteRenderer>();
        renderer.sprite = GetProjectileSprite();
        renderer.color = new Color(1f, 0.82f, 0.48f, 1f);
        renderer.sortingOrder = 25;

        Rigidbody2D body = shot.AddComponent<Rigidbody2D>();
        body.gravityScale = 0f;
        // Continuous detection keeps fast shots from skipping over thin colliders between physics
        // steps.
        body.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
        body.interpolation = RigidbodyInterpolation2D.Interpolate;
        body.linearVelocity = direction * projectileSpeed;

        CircleCollider2D collider = shot.AddComponent<CircleCollider2D>();
        collider.isTrigger = true;
        collider.radius = 0.12f;
        AddProjectileTrail(shot);

        MonsterProjectile2D projectile = shot.AddComponent<MonsterProjectile2D>();
        projectile.Configure(projectileDamage, projectileLifetime);

        CreateMuzzleFlash(spawn, direction);

        if (shotAudioSource != null && shotAudioClip != null)
        {
            shotAudioSource.PlayOneShot(shotAudioClip);
        }
    }

    /// <summary>
    /// Adds a short trail that fades in over the first 18 percent of its length and back out. The
    /// material is created once and shared; if neither shader is found, the trail keeps its default
    /// material.
    /// </summary>
    private static void AddProjectileTrail(GameObject shot)
    {
        TrailRenderer trail = shot.AddComponent<TrailRenderer>();
        trail.time = 0.075f;
        trail.minVertexDistance = 0.015f;
        trail.startWidth = 0.055f;
        trail.endWidth = 0.006f;
        trail.numCapVertices = 2;
        trail.numCornerVertices = 2;
        trail.alignment = LineAlignment.View;
        trail.textureMode = LineTextureMode.Stretch;
        trail.sortingOrder = 24;

        Gradient gradient = new Gradient();
        gradient.SetKeys(
            new[]
            {
                new GradientColorKey(new Color(1f, 0.68f, 0.28f), 0f),
                new GradientColorKey(new Color(1f, 0.9f, 0.62f), 1f)
            },
            new[]
            {
                new GradientAlphaKey(0f, 0f),
                new GradientAlphaKey(0.78f, 0.18f),
                new GradientAlphaKey(0f, 1f)
            });
        trail.colorGradient = gradient;

        if (projectileTrailMaterial == null)
        {
            // Tries the built-in sprite shader first, then the URP 2D one.
            Shader shader = Shader.Find("Sprites/Default");
            if (shader == null)
            {
                shader = Shader.Find("Universal Render Pipeline/2D/Sprite-Unlit-Default");
            }

            if (shader != null)
            {
                projectileTrailMaterial = new Material(shader);
            }
        }

        if (projectileTrailMaterial != null)
        {
            trail.material = projectileTrailMaterial;
        }
    }

    /// <summary>
    /// Spawns a flash sprite at the muzzle, pointing along the shot, and destroys it after 0.06
    /// seconds.
    /// </summary>
    private static void CreateMuzzleFlash(Vector3 position, Vector2 direction)
    {
        GameObject flash = new GameObject("Muzzle Flash")
        {
            transform =
            {
                position = position,
                rotation = Quaternion.FromToRotation(Vector3.right, direction),
                localScale = Vector3.one * 0.34f
            }
        };

        SpriteRenderer renderer = flash.AddComponent<SpriteRenderer>();
        renderer.sprite = GetMuzzleFlashSprite();
        renderer.color = new Color(1f, 0.72f, 0.28f, 0.96f);
        renderer.sortingOrder = 30;
        Destroy(flash, 0.06f);
    }

    /// <summary>
    /// Draws a 16x16 star once and caches it. Each pixel's distance from the centre is scaled to
    /// about 0..1.41. The cos(4·angle) term makes eight spikes that push the opaque radius from
    /// 0.28 up to 0.66, and the factor 5.5 softens the edge. The core is fully opaque within 0.22,
    /// pale within 0.34, and orange beyond.
    /// </summary>
    private static Sprite GetMuzzleFlashSprite()
    {
        if (muzzleFlashSprite != null)
        {
            return muzzleFlashSprite;
        }

        Texture2D texture = new Texture2D(16, 16, TextureFormat.RGBA32, false)
        {
            filterMode = FilterMode.Bilinear
        };
        Color32[] pixels = new Color32[16 * 16];

        for (int y = 0; y < 16; y++)
        {
            for (int x = 0; x < 16; x++)
            {
                float dx = (x - 7.5f) / 7.5f;
                float dy = (y - 7.5f) / 7.5f;
                float distance = Mathf.Sqrt(dx * dx + dy * dy);
                float angle = Mathf.Atan2(dy, dx);
                float spikes = Mathf.Abs(Mathf.Cos(angle * 4f));
                float alpha = Mathf.Clamp01((0.28f + spikes * 0.38f - distance) * 5.5f);
                if (distance < 0.22f)
                {
                    alpha = 1f;
                }

                Color color = distance < 0.34f
                    ? new Color(1f, 0.98f, 0.72f, alpha)
                    : new Color(1f, 0.48f, 0.12f, alpha);
                pixels[y * 16 + x] = color;
            }
        }

        texture.SetPixels32(pixels);
        texture.Apply();
        // At 32 pixels per unit the sprite is half a unit across before the 0.34 flash scale.
        muzzleFlashSprite = Sprite.Create(texture, new Rect(0f, 0f, 16f, 16f), new Vector2(0.5f, 0.5f), 32f);
        return muzzleFlashSprite;
    }

    /// <summary>
    /// Ignores non-positive amounts, hits inside the invulnerability window, and hits after the run
    /// has ended. A counted hit starts the window, lowers health but not below zero, and refreshes
    /// the HUD. At zero, OxygenSystem on the same object is asked to end the run; for example, 10
    /// health taking 25 goes to 0.
    /// </summary>
    public void TakeDamage(float amount)
    {
        if (OxygenSystem.IsRunEnded || amount <= 0f || Time.time < nextDamageTime)
        {
            return;
        }

        nextDamageTime = Time.time + damageInvulnerability;
        currentHealth = Mathf.Max(0f, currentHealth - amount);
        UpdateHealthHud();

        if (currentHealth <= 0f)
        {
            OxygenSystem oxygenSystem = GetComponent<OxygenSystem>();
            if (oxygenSystem != null)
            {
                oxygenSystem.TriggerCombatGameOver();
            }
        }
    }

    /// <summary>
    /// Compares health before and after, so the hit effect plays only when the hit counted and not
    /// when it was blocked.
    /// </summary>
    public void TakeDamage(float amount, Vector2 hitPoint)
    {
        float previous = currentHealth;
        TakeDamage(amount);
        if (currentHealth >= previous)
        {
            return;
        }

        SpriteRenderer renderer = GetComponent<SpriteRenderer>();
        HitVisualEffects2D.PlayOnBody(transform, renderer, hitPoint, 1f);
    }

    /// <summary>
    /// Builds an overlay canvas under the player, scaled from 1920x1080, with a label and a bar
    /// anchored to the top-left corner. The fill is a child of the background, matches its height,
    /// and sits 2 units in from its left edge.
    /// </summary>
    private void CreateHealthHud()
    {
        GameObject canvasObject = new GameObject("Player Health HUD");
        canvasObject.transform.SetParent(transform, false);
        Canvas canvas = canvasObject.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.overrideSorting = true;
        canvas.sortingOrder = 111;

        CanvasScaler scaler = canvasObject.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920f, 1080f);
        scaler.matchWidthOrHeight = 0.5f;

        Font font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");

        GameObject textObject = new GameObject("Health Label");
        textObject.transform.SetParent(canvasObject.transform, false);
        RectTransform textRect = textObject.AddComponent<RectTransform>();
        textRect.anchorMin = new Vector2(0f, 1f);
        textRect.anchorMax = new Vector2(0f, 1f);
        textRect.pivot = new Vector2(0f, 1f);
        textRect.anchoredPosition = new Vector2(28f, -174f);
        textRect.sizeDelta = new Vector2(320f, 34f);

        healthText = textObject.AddComponent<Text>();
        healthText.font = font;
        healthText.fontSize = 21;
        healthText.fontStyle = FontStyle.Bold;
        healthText.alignment = TextAnchor.MiddleLeft;
        healthText.color = new Color(0.86f, 0.78f, 0.67f, 1f);
        healthText.raycastTarget = false;

        GameObject barBack = new GameObject("Health Bar Background");
        barBack.transform.SetParent(canvasObject.transform, false);
        RectTransform backRect = barBack.AddComponent<RectTransform>();
        backRect.anchorMin = new Vector2(0f, 1f);
        backRect.anchorMax = new Vector2(0f, 1f);
        backRect.pivot = new Vector2(0f, 1f);
        backRect.anchoredPosition = new Vector2(28f, -210f);
        backRect.sizeDelta = new Vector2(HealthBarWidth, 13f);
        Image back = barBack.AddComponent<Image>();
        back.color = new Color(0.035f, 0.035f, 0.03f, 0.92f);
        back.raycastTarget = false;

        GameObject fillObject = new GameObject("Health Bar Fill");
        fillObject.transform.SetParent(barBack.transform, false);
        healthFillRect = fillObject.AddComponent<RectTransform>();
        healthFillRect.anchorMin = new Vector2(0f, 0f);
        healthFillRect.anchorMax = new Vector2(0f, 1f);
        healthFillRect.pivot = new Vector2(0f, 0.5f);
        healthFillRect.anchoredPosition = new Vector2(2f, 0f);
        healthFillRect.sizeDelta = new Vector2(216f, 0f);
        healthFill = fillObject.AddComponent<Image>();
        healthFill.color = new Color(0.65f, 0.27f, 0.19f, 1f);
        healthFill.raycastTarget = false;
    }

    /// <summary>
    /// Shows health rounded up, so 0.4 reads as 1 while still alive. The fill is 216 × ratio wide,
    /// so 30 of 100 gives 64.8. It turns red at 25 percent or less and orange at 50 percent or
    /// less.
    /// </summary>
    private void UpdateHealthHud()
    {
        float ratio = MaximumHealth <= 0f ? 0f : Mathf.Clamp01(currentHealth / MaximumHealth);
        if (healthText != null)
        {
            healthText.text = "ЗДОРОВЬЕ: " + Mathf.CeilToInt(currentHealth) + " / " + Mathf.CeilToInt(MaximumHealth);
        }

        if (healthFillRect != null)
        {
            healthFillRect.sizeDelta = new Vector2(216f * ratio, 0f);
        }

        if (healthFill != null)
        {
            healthFill.color = ratio <= 0.25f
                ? new Color(0.78f, 0.16f, 0.12f, 1f)
                : ratio <= 0.5f
                    ? new Color(0.78f, 0.48f, 0.18f, 1f)
                    : new Color(0.65f, 0.27f, 0.19f, 1f);
        }
    }

    /// <summary>
    /// Builds a 16x6 point-filtered bolt once. At 16 pixels per row, indices 32 and 48 start rows 2
    /// and 3; columns 0..14 are filled with a tinted left end, and everything else is transparent.
    /// At 64 pixels per unit the bolt is 0.25 by about 0.09 units.
    /// </summary>
    private static Sprite GetProjectileSprite()
    {
        if (projectileSprite != null)
        {
            return projectileSprite;
        }

        Texture2D texture = new Texture2D(16, 6, TextureFormat.RGBA32, false) { filterMode = FilterMode.Point };
        Color32[] pixels = new Color32[16 * 6];
        for (int x = 1; x < 15; x++)
        {
            pixels[32 + x] = new Color32(255, 190, 88, 255);
            pixels[48 + x] = new Color32(255, 238, 180, 255);
        }

        pixels[32] = new Color32(255, 140, 48, 220);
        pixels[48] = new Color32(255, 205, 115, 255);
        texture.SetPixels32(pixels);
        texture.Apply();
        projectileSprite = Sprite.Create(texture, new Rect(0, 0, 16, 6), new Vector2(0.5f, 0.5f), 64f);
        return projectileSprite;
    }
}
