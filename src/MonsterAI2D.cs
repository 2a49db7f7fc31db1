/*
 * Runs a physics-driven 2D enemy that patrols a route, chases the object tagged "Player" once it
 * is in range and unobstructed, strikes it on a cooldown, and dies once its health reaches zero.
 * FixedUpdate picks between attacking, chasing and patrolling each physics step. Both chasing and
 * patrolling go through MoveSafely, which circle-casts ahead and swaps in a detour direction when
 * blocked. Kills are counted in a static total shared by every instance. The body's image is a
 * pixel-art sprite painted in code once, cached statically and reused by all monsters.
 */
using UnityEngine;

/// <summary>
/// Simple 2D monster AI.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(Rigidbody2D), typeof(CircleCollider2D))]
public sealed class MonsterAI2D : MonoBehaviour
{
    /// <summary>
    /// Inspector defaults; Configure overwrites all of these except attackRadius, clamping to the
    /// same minimums the Min attributes enforce.
    /// </summary>
    [Header("Combat")]
    [SerializeField, Min(1f)] private float maximumHealth = 3f;
    [SerializeField, Min(0.1f)] private float movementSpeed = 1.85f;
    [SerializeField, Min(0.5f)] private float detectionRadius = 9f;
    [SerializeField, Min(0.3f)] private float attackRadius = 0.9f;
    [SerializeField, Min(0.1f)] private float attackDamage = 10f;
    [SerializeField, Min(0.1f)] private float attackInterval = 1.15f;
    private Rigidbody2D body;
    private PlayerCombat2D player;
    /// <summary>
    /// World-space route visited in order and wrapping back to the first point; null or empty makes
    /// Patrol stand still. Configure stores the caller's array reference.
    /// </summary>
    private Vector2[] patrolPoints;
    private int patrolIndex;
    private float currentHealth;
    /// <summary>
    /// Time.time before which no new strike lands; it starts at zero, so the first strike in range
    /// happens at once.
    /// </summary>
    private float nextAttackTime;
    private bool isDead;
    private bool isStationWaveEnemy;
    private int stationWaveDay;
    private SpriteRenderer spriteRenderer;
    private Transform visualTransform;
    /// <summary>
    /// Shared by all instances and built on the first call to GetMonsterSprite.
    /// </summary>
    private static Sprite monsterSprite;
    private static int totalKills;

    public static int TotalKills => totalKills;
    public bool IsDead => isDead;

    /// <summary>
    /// Runs before scene load at the start of each play session, so the static counter starts at
    /// zero even if statics survive between sessions.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetKillCounterForSession() => totalKills = 0;

    public static void ResetKillCount() => totalKills = 0;
    /// <summary>
    /// Negative input is clamped, e.g. RestoreKillCount(-3) leaves the total at 0.
    /// </summary>
    public static void RestoreKillCount(int count) => totalKills = Mathf.Max(0, count);

    /// <summary>
    /// Can run before or after Awake: Awake only fills health when it is still unset, and the
    /// sprite colour is touched here only if Awake already created the renderer.
    /// </summary>
    public void Configure(float health, float speed, float detection, float damage,
        float attackCooldown, Vector2[] route, Color tint,
        bool stationWaveEnemy = false, int waveDay = 0)
    {
        maximumHealth = Mathf.Max(1f, health);
        movementSpeed = Mathf.Max(0.1f, speed);
        detectionRadius = Mathf.Max(0.5f, detection);
        // Damage is doubled after clamping, e.g. 5 becomes 10 and 0.05 becomes 0.1 * 2 = 0.2.
        attackDamage = Mathf.Max(0.1f, damage) * 2f;
        attackInterval = Mathf.Max(0.1f, attackCooldown);
        patrolPoints = route;
        isStationWaveEnemy = stationWaveEnemy;
        stationWaveDay = waveDay;
        // Reconfiguring always restores full health.
        currentHealth = maximumHealth;
        if (spriteRenderer != null) spriteRenderer.color = Color.white;
    }

    private void Awake()
    {
        body = GetComponent<Rigidbody2D>();
        // Zero gravity keeps the body from falling in a top-down view, and frozen rotation stops
        // collisions from spinning it, since facing is shown by rotating the child visual instead.
        body.bodyType = RigidbodyType2D.Dynamic;
        body.gravityScale = 0f;
        body.freezeRotation = true;
        body.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
        body.interpolation = RigidbodyInterpolation2D.Interpolate;
        CircleCollider2D collider = GetComponent<CircleCollider2D>();
        // The 0.52 ray offset in HasLineOfSight and the 0.48 cast radius in MoveSafely are both
        // just larger than this radius.
        collider.radius = 0.465f;
        collider.isTrigger = false;

        // Any renderer on the root is switched off so only the rotatable child visual shows.
        SpriteRenderer hiddenLegacyRenderer = GetComponent<SpriteRenderer>();
        if (hiddenLegacyRenderer != null) hiddenLegacyRenderer.enabled = false;

        // A separate child carries the sprite so UpdateVisualFacing can rotate the image without
        // rotating the physics body.
        GameObject visual = new GameObject("Mutant Visual");
        visualTransform = visual.transform;
        visualTransform.SetParent(transform, false);
        spriteRenderer = visual.AddComponent<SpriteRenderer>();
        spriteRenderer.sprite = GetMonsterSprite();
        spriteRenderer.sortingOrder = 16;
        spriteRenderer.color = Color.white;
        // The 80×48 px sprite at 40 pixels per unit is 2 × 1.2 units, so this scale draws it at
        // 3.9 × 2.34 units.
        visualTransform.localScale = Vector3.one * 1.95f;
        // Keeps health already set by Configure; otherwise starts at maximumHealth.
        if (currentHealth <= 0f) currentHealth = maximumHealth;
    }

    private void Start()
    {
        // The player is looked up once here; FixedUpdate retries while it is still missing.
        GameObject playerObject = GameObject.FindGameObjectWithTag("Player");
        if (playerObject != null) player = playerObject.GetComponent<PlayerCombat2D>();
    }

    private void FixedUpdate()
    {
        // A dead monster or an ended run skips all behaviour, including movement.
        if (isDead || OxygenSystem.IsRunEnded) return;

        // The lookup repeats every physics step until an object with the tag and a PlayerCombat2D
        // is found.
        if (player == null)
        {
            GameObject playerObject = GameObject.FindGameObjectWithTag("Player");
            if (playerObject != null) player = playerObject.GetComponent<PlayerCombat2D>();
        }

        if (player == null)
        {
            Patrol();
            return;
        }

        Vector2 toPlayer = (Vector2)player.transform.position - body.position;
        float distance = toPlayer.magnitude;
        // The && short-circuits, so the line-of-sight raycast runs only when the player is within
        // detectionRadius.
        bool canSeePlayer = distance <= detectionRadius && HasLineOfSight(toPlayer, distance);
        if (canSeePlayer)
        {
            // In reach the monster halts and strikes at most once per attackInterval, e.g. a
            // strike at t = 3 with a 1.15 s interval allows the next at t = 4.15.
            if (distance <= attackRadius)
            {
                body.linearVelocity = Vector2.zero;
                if (Time.time >= nextAttackTime)
                {
                    player.TakeDamage(attackDamage, body.position);
                    nextAttackTime = Time.time + attackInterval;
                }
            }
            else
            {
                MoveSafely(toPlayer.normalized);
            }
        }
        else
        {
            // Losing sight drops straight back to the route, with no memory of where the player
            // was.
            Patrol();
        }
    }

    /// <summary>
    /// Casts a ray from just outside the monster's own collider toward the player. The path counts
    /// as clear if nothing is hit or the first hit belongs to the player. Within 0.4 units sight is
    /// assumed. Example: at distance 5 the ray starts 0.52 out and runs 4.48, ending at the
    /// player's centre.
    /// </summary>
    private bool HasLineOfSight(Vector2 toPlayer, float distance)
    {
        if (distance <= 0.4f) return true;
        Vector2 direction = toPlayer.normalized;
        // Between 0.4 and 0.52 units this is zero, so only colliders at the ray's start point can
        // block.
        float castDistance = Mathf.Max(0f, distance - 0.52f);
        RaycastHit2D hit = Physics2D.Raycast(body.position + direction * 0.52f, direction, castDistance);
        if (hit.collider == null) return true;
        // Anything other than the current player, such as a wall or another monster, blocks sight.
        return hit.collider.GetComponentInParent<PlayerCombat2D>() == player;
    }

    /// <summary>
    /// Steps toward the current route point and advances the index once within 0.35 units, wrapping
    /// to the start, e.g. reaching index 2 of a 3-point route moves on to index 0.
    /// </summary>
    private void Patrol()
    {
        if (patrolPoints == null || patrolPoints.Length == 0)
        {
            body.linearVelocity = Vector2.zero;
            return;
        }

        Vector2 target = patrolPoints[patrolIndex] - body.position;
        // Compares squared lengths to avoid a square root: 0.35² = 0.1225.
        if (target.sqrMagnitude < 0.35f * 0.35f)
        {
            patrolIndex = (patrolIndex + 1) % patrolPoints.Length;
            target = patrolPoints[patrolIndex] - body.position;
        }

        // If the next point also lies almost exactly here (within about 0.03 units), the monster
        // stops instead of normalizing a near-zero vector.
        if (target.sqrMagnitude > 0.001f)
        {
            MoveSafely(target.normalized);
        }
        else
        {
            body.linearVelocity = Vector2.zero;
        }
    }

    /// <summary>
    /// Casts a circle of roughly body size 0.65 units along the wanted direction. If an obstacle is
    /// hit, it tests ±45°, ±90° and straight back with slightly longer casts. It keeps the free
    /// candidate with the highest dot product against the wanted direction. Ties keep the earlier
    /// candidate, so when both 45° turns are free (dot 0.707), +45° (counter-clockwise) wins. Side
    /// turns score 0 and reversing scores -1.
    /// </summary>
    private void MoveSafely(Vector2 desired)
    {
        Vector2 selected = desired;
        RaycastHit2D hit = Physics2D.CircleCast(body.position, 0.48f, selected, 0.65f);
        if (IsBlockingHit(hit))
        {
            Vector2[] directions = { Rotate(desired, 45f), Rotate(desired, -45f), Rotate(desired, 90f), Rotate(desired, -90f), -desired };
            float best = float.NegativeInfinity;
            bool found = false;
            foreach (Vector2 direction in directions)
            {
                RaycastHit2D candidateHit = Physics2D.CircleCast(body.position, 0.48f, direction, 0.7f);
                if (IsBlockingHit(candidateHit)) continue;
                float alignment = Vector2.Dot(direction, desired);
                if (alignment > best) { best = alignment; selected = direction; found = true; }
            }

            // With all six directions blocked, the monster stands still this step.
            if (!found)
            {
                body.linearVelocity = Vector2.zero;
                return;
            }
        }

        // Facing follows the chosen detour, not the originally wanted direction.
        UpdateVisualFacing(selected);
        // Moves by speed × step length, e.g. 1.85 units/s over a 0.02 s fixed step moves 0.037
        // units.
        body.MovePosition(body.position + selected * movementSpeed * Time.fixedDeltaTime);
    }

    /// <summary>
    /// Only the first hit of a cast is judged; colliders belonging to the current player or to this
    /// monster are not obstacles.
    /// </summary>
    private bool IsBlockingHit(RaycastHit2D hit)
    {
        if (hit.collider == null) return false;
        if (player != null && hit.collider.GetComponentInParent<PlayerCombat2D>() == player) return false;
        if (hit.collider.GetComponentInParent<MonsterAI2D>() == this) return false;
        return true;
    }

    /// <summary>
    /// Applies the 2D rotation matrix, counter-clockwise for positive degrees, and normalizes the
    /// result, e.g. (1, 0) by 90° gives (0, 1).
    /// </summary>
    private static Vector2 Rotate(Vector2 value, float degrees)
    {
        float radians = degrees * Mathf.Deg2Rad;
        float sine = Mathf.Sin(radians);
        float cosine = Mathf.Cos(radians);
        return new Vector2(value.x * cosine - value.y * sine, value.x * sine + value.y * cosine).normalized;
    }

    /// <summary>
    /// Without a hit point, the monster's own position is used for the hit effect.
    /// </summary>
    public void TakeDamage(float amount) => TakeDamage(amount, transform.position);

    /// <summary>
    /// Non-positive damage and hits after death are ignored. Example: health 3 takes a 2 (left with
    /// 1), then another 2 (left with -1), which kills it.
    /// </summary>
    public void TakeDamage(float amount, Vector2 hitPoint)
    {
        if (isDead || amount <= 0f) return;
        currentHealth -= amount;
        // Hit effects play on every accepted hit, including the killing one.
        HitVisualEffects2D.Play(transform, spriteRenderer, hitPoint, 1.25f);
        if (currentHealth <= 0f)
        {
            // isDead is set first, so further hits during the 0.04 s before destruction are
            // ignored and the kill is counted only once.
            isDead = true;
            totalKills++;
            if (isStationWaveEnemy) NightWaveManager.NotifyWaveEnemyKilled(stationWaveDay);
            body.linearVelocity = Vector2.zero;
            // Turning simulation off takes the body and its colliders out of physics, so the
            // corpse no longer blocks or gets hit.
            body.simulated = false;
            Destroy(gameObject, 0.04f);
        }
    }

    /// <summary>
    /// Points the child's local +x axis along the direction, e.g. (0, 1) gives 90°. Near-zero
    /// vectors are skipped so the last facing is kept.
    /// </summary>
    private void UpdateVisualFacing(Vector2 direction)
    {
        if (visualTransform == null || direction.sqrMagnitude < 0.0001f) return;
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        visualTransform.localRotation = Quaternion.Euler(0f, 0f, angle);
    }

    /// <summary>
    /// Paints an 80×48 RGBA buffer once and caches the result. Later fills overwrite earlier ones,
    /// so shapes are layered back to front: dark outlines first, then lighter insets inside them.
    /// </summary>
    private static Sprite GetMonsterSprite()
    {
        if (monsterSprite != null) return monsterSprite;

        const int width = 80;
        const int height = 48;
        Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false)
        {
            filterMode = FilterMode.Point,
            wrapMode = TextureWrapMode.Clamp
        };

        Color32 transparent = new Color32(0, 0, 0, 0);
        Color32 ink = new Color32(31, 31, 29, 255);
        Color32 seam = new Color32(65, 66, 61, 255);
        Color32 cool = new Color32(145, 145, 134, 255);
        Color32 warm = new Color32(181, 177, 160, 255);
        Color32 shadowTan = new Color32(112, 113, 105, 255);
        Color32 shadowBrown = new Color32(91, 77, 72, 255);
        Color32 deep = new Color32(37, 27, 27, 255);
        Color32 sinew = new Color32(218, 207, 177, 255);
        Color32 black = new Color32(34, 32, 29, 255);
        Color32 orange = new Color32(208, 105, 66, 255);

        Color32[] pixels = new Color32[width * height];
        // New Color32 arrays are already zeroed; the explicit loop states the transparent
        // background.
        for (int i = 0; i < pixels.Length; i++) pixels[i] = transparent;

        // Dark side limbs and lower body volume.
        FillPolygon(pixels, width, height, new[] {
            new Vector2(17, 22), new Vector2(22, 20), new Vector2(27, 15), new Vector2(30, 15),
            new Vector2(30, 20), new Vector2(26, 27), new Vector2(25, 34), new Vector2(27, 39),
            new Vector2(24, 41), new Vector2(19, 39), new Vector2(18, 34), new Vector2(20, 27)
        }, seam);
        FillPolygon(pixels, width, height, new[] {
            new Vector2(43, 22), new Vector2(48, 19), new Vector2(53, 14), new Vector2(57, 15),
            new Vector2(56, 20), new Vector2(52, 27), new Vector2(52, 34), new Vector2(55, 39),
            new Vector2(51, 41), new Vector2(46, 39), new Vector2(45, 34), new Vector2(47, 27)
        }, seam);

        // Head/torso continuum: broad angular skull at top, folded shoulders, narrow waist.
        FillPolygon(pixels, width, height, new[] {
            new Vector2(10, 20), new Vector2(14, 25), new Vector2(20, 29), new Vector2(29, 31),
            new Vector2(39, 30), new Vector2(48, 29), new Vector2(56, 27), new Vector2(62, 23),
            new Vector2(61, 19), new Vector2(56, 17), new Vector2(49, 17), new Vector2(42, 19),
            new Vector2(34, 19), new Vector2(27, 17), new Vector2(19, 17), new Vector2(13, 17)
        }, ink);
        // Each cool fill sits a pixel or two inside the preceding ink shape, leaving the ink as a
        // visible outline.
        FillPolygon(pixels, width, height, new[] {
            new Vector2(12, 21), new Vector2(17, 25), new Vector2(23, 27), new Vector2(30, 29),
            new Vector2(39, 28), new Vector2(48, 27), new Vector2(56, 25), new Vector2(59, 22),
            new Vector2(56, 19), new Vector2(49, 19), new Vector2(42, 21), new Vector2(34, 21),
            new Vector2(27, 19), new Vector2(19, 19), new Vector2(14, 19)
        }, cool);
        FillPolygon(pixels, width, height, new[] {
            new Vector2(15, 22), new Vector2(22, 25), new Vector2(30, 26), new Vector2(39, 26),
            new Vector2(47, 25), new Vector2(55, 23), new Vector2(51, 21), new Vector2(43, 22),
            new Vector2(34, 23), new Vector2(26, 21), new Vector2(19, 21)
        }, warm);

        // Raised dark shoulders pad, back leg, and belly lobe.
        FillPolygon(pixels, width, height, new[] {
            new Vector2(18, 23), new Vector2(24, 21), new Vector2(29, 23), new Vector2(31, 28),
            new Vector2(28, 33), new Vector2(26, 38), new Vector2(29, 42), new Vector2(27, 45),
            new Vector2(20, 45), new Vector2(17, 42), new Vector2(19, 37), new Vector2(20, 32),
            new Vector2(16, 28)
        }, ink);
        FillPolygon(pixels, width, height, new[] {
            new Vector2(20, 25), new Vector2(25, 24), new Vector2(28, 28), new Vector2(25, 33),
            new Vector2(23, 39), new Vector2(26, 42), new Vector2(21, 42), new Vector2(20, 39),
            new Vector2(22, 32), new Vector2(19, 28)
        }, shadowTan);
        FillPolygon(pixels, width, height, new[] {
            new Vector2(48, 20), new Vector2(55, 18), new Vector2(61, 20), new Vector2(63, 25),
            new Vector2(60, 31), new Vector2(59, 37), new Vector2(63, 42), new Vector2(61, 45),
            new Vector2(54, 45), new Vector2(51, 42), new Vector2(53, 37), new Vector2(53, 31),
            new Vector2(49, 27), new Vector2(45, 24)
        }, ink);
        FillPolygon(pixels, width, height, new[] {
            new Vector2(51, 22), new Vector2(56, 21), new Vector2(59, 25), new Vector2(57, 31),
            new Vector2(56, 38), new Vector2(60, 42), new Vector2(55, 42), new Vector2(54, 38),
            new Vector2(55, 31), new Vector2(51, 27)
        }, warm);

        // Forward furred leg wraps from the torso and ends in bone-handled blade.
        FillPolygon(pixels, width, height, new[] {
            new Vector2(42, 27), new Vector2(46, 32), new Vector2(53, 33), new Vector2(59, 30),
            new Vector2(64, 25), new Vector2(62, 19), new Vector2(57, 16), new Vector2(51, 16),
            new Vector2(46, 19)
        }, ink);
        FillPolygon(pixels, width, height, new[] {
            new Vector2(45, 26), new Vector2(49, 29), new Vector2(55, 29), new Vector2(60, 25),
            new Vector2(60, 20), new Vector2(56, 18), new Vector2(51, 19), new Vector2(47, 21)
        }, cool);
        FillPolygon(pixels, width, height, new[] {
            new Vector2(54, 27), new Vector2(56, 33), new Vector2(62, 35), new Vector2(68, 34),
            new Vector2(74, 30), new Vector2(78, 26), new Vector2(77, 22), new Vector2(72, 20),
            new Vector2(66, 21), new Vector2(61, 18), new Vector2(56, 20), new Vector2(53, 23)
        }, ink);
        FillPolygon(pixels, width, height, new[] {
            new Vector2(57, 26), new Vector2(59, 31), new Vector2(64, 32), new Vector2(70, 31),
            new Vector2(76, 26), new Vector2(74, 23), new Vector2(69, 23), new Vector2(65, 22),
            new Vector2(60, 21), new Vector2(57, 23)
        }, cool);
        FillPolygon(pixels, width, height, new[] {
            new Vector2(64, 26), new Vector2(70, 25), new Vector2(77, 25), new Vector2(74, 22),
            new Vector2(68, 22), new Vector2(64, 23)
        }, deep);
        FillPolygon(pixels, width, height, new[] {
            new Vector2(65, 27), new Vector2(70, 27), new Vector2(76, 26), new Vector2(73, 30),
            new Vector2(68, 31), new Vector2(65, 29)
        }, shadowTan);
        FillPolygon(pixels, width, height, new[] { new Vector2(67, 25), new Vector2(69, 25), new Vector2(68, 28) }, sinew);
        FillPolygon(pixels, width, height, new[] { new Vector2(71, 24), new Vector2(73, 24), new Vector2(72, 27) }, sinew);
        FillPolygon(pixels, width, height, new[] { new Vector2(70, 28), new Vector2(72, 28), new Vector2(71, 26) }, sinew);
        FillPolygon(pixels, width, height, new[] { new Vector2(74, 26), new Vector2(76, 25), new Vector2(75, 28) }, sinew);
        FillPolygon(pixels, width, height, new[] {
            new Vector2(56, 23), new Vector2(55, 13), new Vector2(62, 18), new Vector2(63, 23)
        }, ink);
        FillPolygon(pixels, width, height, new[] { new Vector2(58, 21), new Vector2(57, 16), new Vector2(61, 19) }, shadowBrown);
        // Thickness 2 stamps offsets -1 to 1, a 3-pixel-wide stroke, the same as thickness 3.
        DrawLine(pixels, width, height, 61, 23, 67, 23, 2, ink);
        SetPixel(pixels, width, height, 64, 24, orange);
        SetPixel(pixels, width, height, 78, 26, black);

        // Hooked rear foot and clustered cream spurs near the central back.
        FillPolygon(pixels, width, height, new[] {
            new Vector2(20, 25), new Vector2(24, 23), new Vector2(28, 25), new Vector2(25, 27), new Vector2(21, 27)
        }, shadowBrown);
        FillPolygon(pixels, width, height, new[] {
            new Vector2(32, 25), new Vector2(36, 22), new Vector2(40, 24), new Vector2(37, 26)
        }, shadowTan);
        FillPolygon(pixels, width, height, new[] {
            new Vector2(43, 25), new Vector2(47, 22), new Vector2(50, 24), new Vector2(47, 27)
        }, shadowBrown);
        // Thickness 1 stamps only offset 0, a single-pixel stroke.
        DrawLine(pixels, width, height, 28, 22, 30, 26, 1, ink);
        DrawLine(pixels, width, height, 34, 22, 35, 26, 1, ink);
        DrawLine(pixels, width, height, 40, 22, 41, 26, 1, ink);
        DrawLine(pixels, width, height, 20, 43, 18, 46, 1, black);
        DrawLine(pixels, width, height, 23, 43, 22, 46, 1, black);
        DrawLine(pixels, width, height, 26, 43, 26, 46, 1, black);
        DrawLine(pixels, width, height, 55, 43, 53, 46, 1, black);
        DrawLine(pixels, width, height, 58, 43, 57, 46, 1, black);
        DrawLine(pixels, width, height, 61, 43, 61, 46, 1, black);

        // Row 0 of the buffer is the bottom of the texture, so larger y values in these shapes sit
        // higher in the image.
        texture.SetPixels32(pixels);
        // No mipmaps are generated, and the CPU-side copy is released, so the texture can no
        // longer be read or edited from script.
        texture.Apply(false, true);
        // Centre pivot at 40 pixels per unit.
        monsterSprite = Sprite.Create(texture, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f), 40f);
        return monsterSprite;
    }

    /// <summary>
    /// Silently clips out-of-range coordinates; otherwise writes row-major, e.g. (64, 24) lands at
    /// index 24 * 80 + 64 = 1984.
    /// </summary>
    private static void SetPixel(Color32[] pixels, int width, int height, int x, int y, Color32 color)
    {
        if (x < 0 || x >= width || y < 0 || y >= height) return;
        pixels[y * width + x] = color;
    }

    /// <summary>
    /// Fills by an even-odd crossing test at each integer pixel coordinate. Only rows from the
    /// floor of the lowest vertex to the ceiling of the highest are scanned, clipped to the
    /// texture. Every column in such a row is tested against every edge.
    /// </summary>
    private static void FillPolygon(Color32[] pixels, int width, int height, Vector2[] points, Color32 color)
    {
        int minimumY = height - 1;
        int maximumY = 0;
        foreach (Vector2 point in points)
        {
            minimumY = Mathf.Min(minimumY, Mathf.FloorToInt(point.y));
            maximumY = Mathf.Max(maximumY, Mathf.CeilToInt(point.y));
        }

        for (int y = Mathf.Max(0, minimumY); y <= Mathf.Min(height - 1, maximumY); y++)
        {
            for (int x = 0; x < width; x++)
            {
                bool inside = false;
                int previous = points.Length - 1;
                for (int current = 0; current < points.Length; current++)
                {
                    Vector2 pointCurrent = points[current];
                    Vector2 pointPrevious = points[previous];
                    // An edge counts only when exactly one endpoint lies strictly above y, so a
                    // vertex shared by two edges is not double-counted. The pixel toggles when it
                    // lies left of where the edge crosses the row. Example: the triangle (67,25),
                    // (69,25), (68,28) on row 26 has crossings at 67.33 and 68.67. That leaves
                    // only x = 68 with one toggle, so only that pixel is filled.
                    if ((pointCurrent.y > y) != (pointPrevious.y > y) &&
                        x < (pointPrevious.x - pointCurrent.x) * (y - pointCurrent.y) /
                        (pointPrevious.y - pointCurrent.y == 0f ? 0.0001f : pointPrevious.y - pointCurrent.y) + pointCurrent.x)
                    {
                        inside = !inside;
                    }
                    previous = current;
                }
                if (inside) SetPixel(pixels, width, height, x, y, color);
            }
        }
    }

    /// <summary>
    /// Bresenham stepping from (x0, y0) to (x1, y1), stamping a square brush centred on each
    /// visited pixel, both endpoints included.
    /// </summary>
    private static void DrawLine(Color32[] pixels, int width, int height, int x0, int y0, int x1, int y1, int thickness, Color32 color)
    {
        int deltaX = Mathf.Abs(x1 - x0);
        int deltaY = Mathf.Abs(y1 - y0);
        int stepX = x0 < x1 ? 1 : -1;
        int stepY = y0 < y1 ? 1 : -1;
        int error = deltaX - deltaY;

        while (true)
        {
            for (int yy = -thickness / 2; yy <= thickness / 2; yy++)
            {
                for (int xx = -thickness / 2; xx <= thickness / 2; xx++)
                {
                    SetPixel(pixels, width, height, x0 + xx, y0 + yy, color);
                }
            }
            // The check comes after stamping, so the final endpoint is drawn.
            if (x0 == x1 && y0 == y1) break;
            int doubleError = error * 2;
            // Both branches can fire in one pass, producing a diagonal step.
            if (doubleError > -deltaY) { error -= deltaY; x0 += stepX; }
            if (doubleError < deltaX) { error += deltaX; y0 += stepY; }
        }
    }
}
