/*
 * Keeps one snapshot of a run as JSON in PlayerPrefs under a single key. The snapshot is built
 * from the static state of several gameplay systems plus the position of the object tagged Player.
 * It is written at Start in a fresh scene, every 30 seconds of unscaled time, on pause and on
 * quit, and only while a run is active in one of the two accepted scenes. To continue,
 * ContinueFromMenu parks the parsed data in a static field and loads its scene. The new scene's
 * instance applies that data in Start instead of saving. DeleteSave clears both the stored key and
 * the parked data.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

[DisallowMultipleComponent]
public sealed class MetroSaveSystem : MonoBehaviour
{
    /// <summary>
    /// Changing this key makes existing saves unreachable.
    /// </summary>
    private const string SaveKey = "METRO2050_RUN_SAVE_V1";
    private const float AutosaveInterval = 30f;

    [System.Serializable]
    private sealed class SaveData
    {
        public string sceneName;
        public float playerX;
        public float playerY;
        public float oxygen;
        public float remainingSeconds;
        public float health;
        public int mutantKills;
        public int fuelCount;
        public int totalFuelCollected;
        public float generatorFuel;
        public float generatorMaximumFuel;
        public int warnedWaveDay;
        public int scheduledWaveDay;
        public int completedWaveDay;
        public int activeWaveDay;
        public int activeWaveRemaining;
    }

    /// <summary>
    /// This field is static so it outlives the scene load that destroys the component instance
    /// which set it.
    /// </summary>
    private static SaveData pendingRestore;
    private float nextAutosaveTime;

    public static bool HasSave
    {
        get
        {
            if (!PlayerPrefs.HasKey(SaveKey))
            {
                return false;
            }

            // The stored JSON is parsed on every access, and a save counts only if it names one of
            // the two accepted scenes.
            SaveData save = JsonUtility.FromJson<SaveData>(PlayerPrefs.GetString(SaveKey, ""));
            return save != null && (save.sceneName == "SampleScene" || save.sceneName == "TunnelScene");
        }
    }

    private void Start()
    {
        if (pendingRestore != null)
        {
            ApplyPendingRestore();
            nextAutosaveTime = Time.unscaledTime + AutosaveInterval;
            return;
        }

        // A fresh scene writes a snapshot at once, while the restore path above waits a full
        // interval before its first autosave.
        nextAutosaveTime = Time.unscaledTime + AutosaveInterval;
        SaveNow();
    }

    private void Update()
    {
        // Unscaled time keeps autosaves going while timeScale is zero.
        if (Time.unscaledTime >= nextAutosaveTime)
        {
            SaveNow();
            nextAutosaveTime = Time.unscaledTime + AutosaveInterval;
        }
    }

    private void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            SaveNow();
        }
    }

    private void OnApplicationQuit()
    {
        SaveNow();
    }

    public static void SaveNow()
    {
        if (!OxygenSystem.HasActiveRun)
        {
            return;
        }

        // The saved position comes from the tagged Player object, not from this component's own
        // transform.
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        if (player == null)
        {
            return;
        }

        SaveData data = new SaveData
        {
            sceneName = SceneManager.GetActiveScene().name,
            playerX = player.transform.position.x,
            playerY = player.transform.position.y,
            oxygen = OxygenSystem.CurrentOxygenAmount,
            remainingSeconds = OxygenSystem.RemainingSurvivalSeconds,
            health = PlayerCombat2D.CurrentHealth,
            mutantKills = MonsterAI2D.TotalKills,
            fuelCount = FuelInventory.Count,
            totalFuelCollected = FuelInventory.TotalCollected,
            generatorFuel = GeneratorRefueling.CurrentFuelAmount,
            generatorMaximumFuel = GeneratorRefueling.CurrentMaximumFuel,
            warnedWaveDay = NightWaveManager.WarnedWaveDay,
            scheduledWaveDay = NightWaveManager.ScheduledWaveDay,
            completedWaveDay = NightWaveManager.CompletedWaveDay,
            activeWaveDay = NightWaveManager.ActiveWaveDay,
            activeWaveRemaining = NightWaveManager.ActiveWaveRemaining
        };

        // Any other active scene leaves the earlier save untouched.
        if (data.sceneName != "SampleScene" && data.sceneName != "TunnelScene")
        {
            return;
        }

        PlayerPrefs.SetString(SaveKey, JsonUtility.ToJson(data));
        PlayerPrefs.Save();
    }

    public static void ContinueFromMenu()
    {
        if (!PlayerPrefs.HasKey(SaveKey))
        {
            return;
        }

        SaveData save = JsonUtility.FromJson<SaveData>(PlayerPrefs.GetString(SaveKey, ""));
        if (save == null || (save.sceneName != "SampleScene" && save.sceneName != "TunnelScene"))
        {
            return;
        }

        pendingRestore = save;
        // Time is reset to normal speed so the loaded scene does not start frozen if it was
        // stopped before.
        Time.timeScale = 1f;
        SceneManager.LoadScene(save.sceneName);
    }

    public static void DeleteSave()
    {
        PlayerPrefs.DeleteKey(SaveKey);
        PlayerPrefs.Save();
        pendingRestore = null;
    }

    private void ApplyPendingRestore()
    {
        SaveData save = pendingRestore;
        if (save == null)
        {
            return;
        }

        // Clearing the field before applying means the data is restored only once, even if another
        // instance starts later.
        pendingRestore = null;

        OxygenSystem.RestoreSaveState(save.oxygen, save.remainingSeconds);
        FuelInventory.Restore(save.fuelCount, save.totalFuelCollected);
        GeneratorRefueling.RestoreFuel(save.generatorFuel, save.generatorMaximumFuel);
        PlayerCombat2D.RestoreHealth(save.health);
        MonsterAI2D.RestoreKillCount(save.mutantKills);
        NightWaveManager.RestoreState(
            save.warnedWaveDay,
            save.scheduledWaveDay,
            save.completedWaveDay,
            save.activeWaveDay,
            save.activeWaveRemaining);

        // The body's velocity and position are set together with the transform. SyncTransforms
        // then pushes the moved transform into physics immediately, before the next simulation
        // step.
        Rigidbody2D body = GetComponent<Rigidbody2D>();
        Vector2 savedPosition = new Vector2(save.playerX, save.playerY);
        if (body != null)
        {
            body.linearVelocity = Vector2.zero;
            body.position = savedPosition;
        }

        // Only x and y are saved, so the current z is kept.
        transform.position = new Vector3(save.playerX, save.playerY, transform.position.z);
        Physics2D.SyncTransforms();

        Debug.Log("METRO 2050: сохранение загружено (" + save.sceneName + ").");
    }
}
