/*
 * Runs nightly mutant attacks on the station, a patrol of tunnel mutants that lasts across scene
 * loads, and the on-screen announcements for both. Wave progress lives in static fields, shared by
 * every instance and kept across scene loads. Update reads the game day and hour from
 * OxygenSystem, warns at hour 19, schedules an attack at 21, then activates the next unfinished
 * day and spawns its mutants in the station scene. NotifyWaveEnemyKilled counts kills until the
 * day is completed, which LateUpdate then announces. In the tunnel scene, Start builds or reuses a
 * group of ten patrolling mutants that is shown only while the tunnel is the active scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[DisallowMultipleComponent]
public sealed class NightWaveManager : MonoBehaviour
{
    /// <summary>
    /// Scene names are compared with the active scene's name: waves spawn and completions are
    /// announced only in the station scene, and the patrol exists only in the tunnel scene.
    /// </summary>
    private const string StationSceneName = "SampleScene";
    private const string TunnelSceneName = "TunnelScene";

    [Header("Station Waves")]
    [SerializeField] private Vector2 stationEntranceSpawn = new Vector2(0f, 5.75f);
    /// <summary>
    /// Horizontal gap between station mutants, which are spread symmetrically around
    /// stationEntranceSpawn.
    /// </summary>
    [SerializeField, Min(0.1f)] private float spawnSpacing = 0.62f;
    [SerializeField, Min(0.1f)] private float enemyBaseHealth = 2.5f;
    [SerializeField, Min(0.1f)] private float enemyBaseSpeed = 1.55f;
    [SerializeField, Min(0.1f)] private float enemyBaseDamage = 8f;

    /// <summary>
    /// A value of 0 means no day. completedWaveDay is the last day whose wave was cleared,
    /// activeWaveDay is the day being fought, and activeWaveRemaining is the kills still needed for
    /// it. warnedWaveDay and scheduledWaveDay are the last days whose 19:00 warning and 21:00
    /// attack fired.
    /// </summary>
    private static int completedWaveDay;
    private static int activeWaveDay;
    private static int activeWaveRemaining;
    private static int warnedWaveDay;
    private static int scheduledWaveDay;
    /// <summary>
    /// Positions of the most recent tunnel patrol; the next patrol tries to keep away from them.
    /// </summary>
    private static Vector2[] lastTunnelSpawnPositions;
    /// <summary>
    /// Root object of the tunnel patrol, kept alive with DontDestroyOnLoad.
    /// </summary>
    private static GameObject persistentTunnelGroup;

    private Text waveMessage;
    private float messageStartTime;
    private float messageDuration;
    private Color messageBaseColor;
    /// <summary>
    /// Highest completed day this instance has already announced; LateUpdate shows a message when
    /// completedWaveDay passes it.
    /// </summary>
    private int lastShownCompletedDay;
    /// <summary>
    /// Stops this instance from spawning the current wave twice. A fresh instance starts false, so
    /// coming back to the station respawns only the mutants still owed.
    /// </summary>
    private bool waveSpawnedInThisScene;

    public static int WarnedWaveDay => warnedWaveDay;
    public static int ScheduledWaveDay => scheduledWaveDay;
    public static int CompletedWaveDay => completedWaveDay;
    public static int ActiveWaveDay => activeWaveDay;
    public static int ActiveWaveRemaining => activeWaveRemaining;

    /// <summary>
    /// Clamps saved values to days 0..5 and keeps scheduled at or above completed. An active day is
    /// kept only if it is 1..5 and after the completed day. Remaining is capped at that day's
    /// quota, so active day 3 with 9 remaining restores as 4.
    /// </summary>
    public static void RestoreState(int warnedDay, int scheduledDay, int completedDay, int activeDay, int remaining)
    {
        completedWaveDay = Mathf.Clamp(completedDay, 0, 5);
        scheduledWaveDay = Mathf.Max(completedWaveDay, Mathf.Clamp(scheduledDay, 0, 5));
        warnedWaveDay = Mathf.Clamp(warnedDay, 0, 5);
        activeWaveDay = activeDay >= 1 && activeDay <= 5 && activeDay > completedWaveDay ? activeDay : 0;
        activeWaveRemaining = activeWaveDay == 0 ? 0 : Mathf.Clamp(remaining, 0, Mathf.Clamp(activeWaveDay + 1, 2, 6));

        // Syncing each existing manager stops a load from announcing waves that were finished
        // before the save.
        foreach (var manager in FindObjectsByType<NightWaveManager>(FindObjectsSortMode.None))
            manager.lastShownCompletedDay = completedWaveDay;
    }

    /// <summary>
    /// Runs before any scene loads, so static state starts clear each play session even when domain
    /// reload is skipped.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetStatics()
    {
        completedWaveDay = 0;
        activeWaveDay = 0;
        activeWaveRemaining = 0;
        warnedWaveDay = 0;
        scheduledWaveDay = 0;
        lastTunnelSpawnPositions = null;
    }

    /// <summary>
    /// Same reset as at startup, and it also destroys the tunnel patrol and detaches its
    /// scene-change handler.
    /// </summary>
    public static void ResetForNewRun()
    {
        completedWaveDay = 0;
        activeWaveDay = 0;
        activeWaveRemaining = 0;
        warnedWaveDay = 0;
        scheduledWaveDay = 0;
        lastTunnelSpawnPositions = null;
        ResetTunnelMutantGroup();
    }

    /// <summary>
    /// Kills count only for the active day, so late or stray reports from other days do nothing.
    /// Example: with day 2 active and 3 remaining, three calls mark day 2 completed and clear the
    /// active day, so Update can activate the next scheduled day.
    /// </summary>
    public static void NotifyWaveEnemyKilled(int day)
    {
        if (day <= 0 || day != activeWaveDay || activeWaveRemaining <= 0) return;

        activeWaveRemaining--;
        if (activeWaveRemaining <= 0)
        {
            activeWaveRemaining = 0;
            completedWaveDay = day;
            activeWaveDay = 0;
        }
    }

    private void Awake()
    {
        // Seeding from the current state keeps completions from before this instance existed from
        // being announced.
        lastShownCompletedDay = completedWaveDay;
        CreateWaveMessage();
    }

    private void Start()
    {
        if (SceneManager.GetActiveScene().name == TunnelSceneName)
            StartCoroutine(SpawnTunnelPatrolAfterSceneBuild());
    }

    private IEnumerator SpawnTunnelPatrolAfterSceneBuild()
    {
        // Wait a few frames so the tunnel is laid out before choosing safe positions.
        yield return null;
        yield return new WaitForEndOfFrame();
        yield return null;
        SpawnTunnelPatrol();
    }

    private void Update()
    {
        // Once the run has ended, nothing runs here, not even the message fade.
        if (OxygenSystem.IsRunEnded) return;

        UpdateMessageAnimation();

        int day = OxygenSystem.CurrentGameDay;
        int hour = OxygenSystem.CurrentGameHour24;
        if (day < 1 || day > 5) return;

        // The warning fires once per day from hour 19; its text says two game hours remain,
        // matching the attack at hour 21.
        if (hour >= 19 && warnedWaveDay < day)
        {
            warnedWaveDay = day;
            ShowMessage(
                "ВНИМАНИЕ!\nДо нападения мутантов осталось два игровых часа!\n" +
                "ВОЗВРАЩАЙСЯ НА БАЗУ!",
                new Color(0.78f, 0.20f, 0.16f, 1f),
                5f);
        }

        // A day that is already completed, for example after loading a save, is never scheduled
        // again.
        if (hour >= 21 && scheduledWaveDay < day && completedWaveDay < day)
        {
            scheduledWaveDay = day;
            ShowMessage("ВНИМАНИЕ! НА СТАНЦИЮ НАПАДАЮТ!", new Color(0.94f, 0.24f, 0.16f, 1f), 4f);
        }

        // Days are fought in order starting from completed + 1. With day 1 completed and day 3
        // scheduled, day 2 runs first, and day 3 activates once day 2 completes. The quota is day
        // + 1, clamped to 2..6. This runs in any scene, but spawning waits for the station.
        if (activeWaveDay == 0 && completedWaveDay < scheduledWaveDay)
        {
            activeWaveDay = completedWaveDay + 1;
            activeWaveRemaining = Mathf.Clamp(activeWaveDay + 1, 2, 6);
            waveSpawnedInThisScene = false;
        }

        if (SceneManager.GetActiveScene().name != StationSceneName ||
            activeWaveDay <= 0 || activeWaveRemaining <= 0 || waveSpawnedInThisScene)
            return;

        // The wave spawns only when no mutant is active. By default this search skips inactive
        // objects, so hidden tunnel mutants do not block it.
        if (FindObjectsByType<MonsterAI2D>(FindObjectsSortMode.None).Length == 0)
            SpawnStationWave(activeWaveDay);
    }

    private void SpawnStationWave(int day)
    {
        if (activeWaveRemaining <= 0) return;

        // Campaign days 1-5 require 2, 3, 4, 5 and 6 kills across the evening
        // waves.
        activeWaveDay = day;
        // Spawns only the kills still owed, so a wave interrupted by leaving the station comes
        // back smaller.
        int count = activeWaveRemaining;
        waveSpawnedInThisScene = true;
        for (int i = 0; i < count; i++)
        {
            // Centres the line on the entrance: count 3 with spacing 0.62 gives offsets -0.62, 0
            // and 0.62. Odd-numbered mutants sit 0.28 higher.
            float xOffset = (i - (count - 1) * 0.5f) * spawnSpacing;
            Vector2 spawn = stationEntranceSpawn + new Vector2(xOffset, (i % 2) * 0.28f);
            // The route heads toward the middle, then to a side point at ±1.2 that follows the
            // spawn's side (x = 0 counts as positive), and ends at (0, 3.1).
            Vector2[] route =
            {
                spawn,
                new Vector2(spawn.x * 0.55f, 4.75f),
                new Vector2(Mathf.Sign(spawn.x == 0f ? 1f : spawn.x) * 1.2f, 3.9f),
                new Vector2(0f, 3.1f)
            };

            GameObject mutant = new GameObject($"Station Mutant - Day {day} - {i + 1}");
            mutant.transform.position = spawn;
            var body = mutant.AddComponent<Rigidbody2D>();
            body.gravityScale = 0f;
            body.freezeRotation = true;
            mutant.AddComponent<CircleCollider2D>().radius = 0.31f;
            var ai = mutant.AddComponent<MonsterAI2D>();
            // Stats grow with the day. With the defaults, day 3 gives health 3.6, speed 1.73 and
            // damage 10.2.
            float health = enemyBaseHealth + (day - 1) * 0.55f;
            float speed = enemyBaseSpeed + (day - 1) * 0.09f;
            float damage = enemyBaseDamage + (day - 1) * 1.1f;
            ai.Configure(health, speed, 9f, damage, 1.15f, route,
                new Color(0.62f + day * 0.025f, 0.39f, 0.28f, 1f), true, day);
        }
    }

    private void SpawnTunnelPatrol()
    {
        // The name lookup recovers the surviving group when the static reference is lost.
        if (persistentTunnelGroup == null)
        {
            persistentTunnelGroup = GameObject.Find("Persistent Tunnel Mutant Group");
        }

        // A group with anyone still alive is reused as it is; only an empty or fully dead group is
        // replaced.
        if (persistentTunnelGroup != null && CountAliveTunnelMutants() > 0)
        {
            SetTunnelGroupVisibility(true);
            return;
        }

        if (persistentTunnelGroup != null)
            Destroy(persistentTunnelGroup);
        persistentTunnelGroup = null;

        GameObject player = GameObject.FindGameObjectWithTag("Player");
        Transform playerTransform = player != null ? player.transform : null;

        var spawnCandidates = new List<Vector2>();
        // Twenty corridor points (x from -36 to 36 in steps of 8, on two rows) plus eight branch
        // points give 28 candidates.
        for (int x = -36; x <= 36; x += 8)
        {
            spawnCandidates.Add(new Vector2(x, -4.35f));
            spawnCandidates.Add(new Vector2(x, 4.35f));
        }

        var branchPoints = new[]
        {
            new Vector2(-22f, 10.8f),
            new Vector2(-17f, 13.2f),
            new Vector2(17f, 12f),
            new Vector2(23f, 13.5f),
            new Vector2(-22f, -11f),
            new Vector2(-17f, -14f),
            new Vector2(25f, -11f),
            new Vector2(33f, -13f)
        };
        spawnCandidates.AddRange(branchPoints);

        // The first pass keeps away from the previous patrol's spots. If that leaves fewer than
        // ten, the second pass drops that rule. If still short, no patrol is made and the group
        // stays null.
        var spawns = SelectTunnelSpawnPoints(spawnCandidates.ToArray(), playerTransform, true);
        if (spawns.Count < 10)
            spawns = SelectTunnelSpawnPoints(spawnCandidates.ToArray(), playerTransform, false);

        if (spawns.Count < 10)
        {
            Debug.LogWarning("Tunnel mutant spawn skipped: only " + spawns.Count + " of 10 safe positions were available.");
            return;
        }

        lastTunnelSpawnPositions = spawns.ToArray();

        persistentTunnelGroup = new GameObject("Persistent Tunnel Mutant Group");
        DontDestroyOnLoad(persistentTunnelGroup);

        // Removing before adding keeps exactly one subscription, however many times a patrol is
        // built.
        SceneManager.activeSceneChanged -= HandleTunnelSceneChanged;
        SceneManager.activeSceneChanged += HandleTunnelSceneChanged;

        for (int i = 0; i < lastTunnelSpawnPositions.Length; i++)
        {
            Vector2 spawn = lastTunnelSpawnPositions[i];
            // Each mutant paces 1.8 units to either side of its spawn point.
            Vector2[] route =
            {
                spawn,
                spawn + new Vector2(-1.8f, 0f),
                spawn + new Vector2(1.8f, 0f)
            };
            GameObject mutant = new GameObject($"Tunnel Mutant - Patrol {i + 1}");
            mutant.transform.position = spawn;
            mutant.transform.SetParent(persistentTunnelGroup.transform, true);
            var body = mutant.AddComponent<Rigidbody2D>();
            body.gravityScale = 0f;
            body.freezeRotation = true;
            mutant.AddComponent<CircleCollider2D>().radius = 0.465f;
            var ai = mutant.AddComponent<MonsterAI2D>();
            ai.Configure(3.5f, 1.85f, 9f, 10f, 1.1f, route, Color.white, false, 0);
        }

        SetTunnelGroupVisibility(true);
    }

    private static int CountAliveTunnelMutants()
    {
        if (persistentTunnelGroup == null) return 0;
        // Inactive children are included because hidden mutants are deactivated, not removed.
        MonsterAI2D[] mutants = persistentTunnelGroup.GetComponentsInChildren<MonsterAI2D>(true);
        int count = 0;
        for (int i = 0; i < mutants.Length; i++)
        {
            if (mutants[i] != null && !mutants[i].IsDead) count++;
        }
        return count;
    }

    private static void SetTunnelGroupVisibility(bool visible)
    {
        if (persistentTunnelGroup == null) return;
        MonsterAI2D[] mutants = persistentTunnelGroup.GetComponentsInChildren<MonsterAI2D>(true);
        for (int i = 0; i < mutants.Length; i++)
        {
            // Dead mutants are left alone, so hiding and showing the group never brings them back.
            if (mutants[i] != null && !mutants[i].IsDead && mutants[i].gameObject.activeSelf != visible)
                mutants[i].gameObject.SetActive(visible);
        }
    }

    /// <summary>
    /// Static so the handler still works after the manager that subscribed it is destroyed with its
    /// scene.
    /// </summary>
    private static void HandleTunnelSceneChanged(Scene previous, Scene next)
    {
        SetTunnelGroupVisibility(next.name == TunnelSceneName);
    }

    private static void ResetTunnelMutantGroup()
    {
        if (persistentTunnelGroup == null)
        {
            persistentTunnelGroup = GameObject.Find("Persistent Tunnel Mutant Group");
        }

        if (persistentTunnelGroup != null)
            Destroy(persistentTunnelGroup);
        persistentTunnelGroup = null;
        SceneManager.activeSceneChanged -= HandleTunnelSceneChanged;
    }

    /// <summary>
    /// Shuffles the candidates with Fisher–Yates, then keeps points in order that are at least 12
    /// from the player, free of solid colliders, at least 6.5 from points already chosen and,
    /// optionally, at least 4.5 from every previous spot. It stops at ten, or returns fewer if the
    /// candidates run out.
    /// </summary>
    private List<Vector2> SelectTunnelSpawnPoints(Vector2[] candidates, Transform playerTransform, bool avoidPreviousVisit)
    {
        const int targetCount = 10;
        var shuffled = new List<Vector2>(candidates);
        for (int i = shuffled.Count - 1; i > 0; i--)
        {
            int swapIndex = Random.Range(0, i + 1);
            Vector2 value = shuffled[i];
            shuffled[i] = shuffled[swapIndex];
            shuffled[swapIndex] = value;
        }

        var selected = new List<Vector2>(targetCount);
        for (int i = 0; i < shuffled.Count && selected.Count < targetCount; i++)
        {
            Vector2 candidate = shuffled[i];
            if (playerTransform != null &&
                Vector2.Distance(candidate, playerTransform.position) < 12f)
                continue;

            if (!IsTunnelSpawnPositionClear(candidate, playerTransform))
                continue;

            bool tooCloseToSelected = false;
            for (int j = 0; j < selected.Count; j++)
            {
                if (Vector2.Distance(candidate, selected[j]) < 6.5f)
                {
                    tooCloseToSelected = true;
                    break;
                }
            }
            if (tooCloseToSelected) continue;

            if (avoidPreviousVisit && lastTunnelSpawnPositions != null)
            {
                bool tooCloseToPreviousVisit = false;
                for (int j = 0; j < lastTunnelSpawnPositions.Length; j++)
                {
                    if (Vector2.Distance(candidate, lastTunnelSpawnPositions[j]) < 4.5f)
                    {
                        tooCloseToPreviousVisit = true;
                        break;
                    }
                }

                if (tooCloseToPreviousVisit) continue;
            }

            selected.Add(candidate);
        }

        return selected;
    }

    private bool IsTunnelSpawnPositionClear(Vector2 position, Transform playerTransform)
    {
        // Triggers and the player's own colliders are ignored; any other collider within 0.82
        // makes the point unusable.
        Collider2D[] overlaps = Physics2D.OverlapCircleAll(position, 0.82f);
        for (int i = 0; i < overlaps.Length; i++)
        {
            Collider2D other = overlaps[i];
            if (other == null || other.isTrigger) continue;
            if (playerTransform != null && other.transform.IsChildOf(playerTransform)) continue;
            return false;
        }

        return true;
    }

    private void CreateWaveMessage()
    {
        var canvasGo = new GameObject("Night Wave Announcement");
        // Parented to this manager, so the overlay is created and destroyed with it; the text
        // stays hidden until ShowMessage.
        canvasGo.transform.SetParent(transform, false);
        var canvas = canvasGo.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.overrideSorting = true;
        canvas.sortingOrder = 112;

        var scaler = canvasGo.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920f, 1080f);
        scaler.matchWidthOrHeight = 0.5f;

        var textGo = new GameObject("Wave Announcement Text");
        textGo.transform.SetParent(canvasGo.transform, false);
        var rect = textGo.AddComponent<RectTransform>();
        rect.anchorMin = new Vector2(0.5f, 0.5f);
        rect.anchorMax = new Vector2(0.5f, 0.5f);
        rect.pivot = new Vector2(0.5f, 0.5f);
        rect.anchoredPosition = Vector2.zero;
        rect.sizeDelta = new Vector2(1600f, 190f);

        waveMessage = textGo.AddComponent<Text>();
        waveMessage.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        waveMessage.fontSize = 38;
        waveMessage.fontStyle = FontStyle.Bold;
        waveMessage.alignment = TextAnchor.MiddleCenter;
        waveMessage.color = Color.white;
        waveMessage.raycastTarget = false;
        waveMessage.enabled = false;
    }

    /// <summary>
    /// A new message replaces the current one and restarts its fade from fully transparent.
    /// Unscaled time keeps it fading while the game is paused.
    /// </summary>
    private void ShowMessage(string message, Color color, float duration)
    {
        if (waveMessage == null) return;
        waveMessage.text = message;
        messageBaseColor = color;
        messageStartTime = Time.unscaledTime;
        messageDuration = Mathf.Max(0.1f, duration);
        waveMessage.color = new Color(color.r, color.g, color.b, 0f);
        waveMessage.enabled = true;
    }

    private void UpdateMessageAnimation()
    {
        if (waveMessage == null || !waveMessage.enabled) return;
        float age = Time.unscaledTime - messageStartTime;
        if (age >= messageDuration)
        {
            waveMessage.enabled = false;
            return;
        }

        // Fades in over 0.35 s and out over the last 0.8 s. For a 4 s message, alpha is 0.29 at
        // 0.1 s and 0.5 at 3.6 s.
        float fadeIn = Mathf.Clamp01(age / 0.35f);
        float fadeOut = Mathf.Clamp01((messageDuration - age) / 0.80f);
        float alpha = Mathf.Min(fadeIn, fadeOut);
        waveMessage.color = new Color(messageBaseColor.r, messageBaseColor.g, messageBaseColor.b, messageBaseColor.a * alpha);
    }

    /// <summary>
    /// Only a station manager that is alive when a wave completes announces it; a manager created
    /// afterwards has already recorded that day in Awake.
    /// </summary>
    private void LateUpdate()
    {
        if (SceneManager.GetActiveScene().name != StationSceneName) return;
        if (completedWaveDay <= lastShownCompletedDay) return;

        lastShownCompletedDay = completedWaveDay;
        ShowMessage("ВОЛНА ОТБИТА", new Color(0.72f, 0.83f, 0.56f, 1f), 3.5f);
    }
}
