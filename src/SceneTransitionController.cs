/*
 * Moves the player between the station and tunnel scenes when the player enters an exit area, and
 * fades the screen to black around each scene load. The component on the player checks its own
 * position in Update. On a hit it disables movement and hands the work to a second instance, which
 * is created at runtime on its own object and survives scene loads. That persistent instance fades
 * out, loads the target scene, places the player at the spawn marker whose name it kept in a
 * static field, saves, and fades back in. The static transitionInProgress flag blocks new
 * transitions from the handoff until the final fade ends.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[DisallowMultipleComponent]
public sealed class SceneTransitionController : MonoBehaviour
{
    private const string StationSceneName = "SampleScene";
    private const string TunnelSceneName = "TunnelScene";
    private const string TunnelSpawnMarkerName = "TunnelPlayerSpawn";
    private const string TunnelReturnMarkerName = "TunnelReturnPoint";
    private const string StationSpawnMarkerName = "StationReturnPoint";

    /// <summary>
    /// The station exit fires when y is above 7.9 and |x| is at most 2.4, a strip 4.8 units wide.
    /// For example (1.0, 8.0) triggers it and (3.0, 8.0) does not.
    /// </summary>
    private const float StationExitY = 7.9f;
    private const float StationExitHalfWidth = 2.4f;

    // The return area is a 16 x 6 box centred on the return marker.
    private const float TunnelReturnHalfWidth = 8.0f;
    private const float TunnelReturnHalfHeight = 3.0f;
    /// <summary>
    /// Durations are in real seconds. The fades advance with unscaled time, so a zero timeScale
    /// does not stall them.
    /// </summary>
    private const float FadeDuration = 0.45f;
    private const float BlackHoldDuration = 0.14f;

    /// <summary>
    /// This one fader serves every controller. It is created lazily by GetOrCreateFader and cleared
    /// in OnDestroy.
    /// </summary>
    private static SceneTransitionController faderInstance;
    /// <summary>
    /// The flag is static, so the player's controller in the newly loaded scene sees it as well as
    /// the fader.
    /// </summary>
    private static bool transitionInProgress;

    /// <summary>
    /// Set only on the runtime-created fader. It makes Update skip position checks and lets
    /// OnSceneLoaded act.
    /// </summary>
    private bool isPersistentFader;
    /// <summary>
    /// Set just before LoadScene, so sceneLoaded events that are not part of a transition are
    /// ignored.
    /// </summary>
    private bool faderIsWaitingForScene;
    private RawImage fadeImage;
    private Transform tunnelReturnMarker;
    /// <summary>
    /// The flag is static so the marker name outlives the load. It is cleared once placement has
    /// been tried.
    /// </summary>
    private static string pendingSpawnMarker;

    private void Update()
    {
        // The fader returns here every frame because it has no player position to test.
        if (isPersistentFader || transitionInProgress || OxygenSystem.IsRunEnded)
        {
            return;
        }

        string sceneName = SceneManager.GetActiveScene().name;
        Vector3 position = transform.position;

        if (sceneName == StationSceneName)
        {
            if (position.y > StationExitY && Mathf.Abs(position.x) <= StationExitHalfWidth)
            {
                BeginTransition(TunnelSceneName, TunnelSpawnMarkerName);
            }
        }
        else if (sceneName == TunnelSceneName)
        {
            // The return marker is cached after the first successful GameObject.Find, so the
            // search only repeats until the marker exists.
            if (tunnelReturnMarker == null)
            {
                GameObject marker = GameObject.Find(TunnelReturnMarkerName);
                if (marker != null)
                {
                    tunnelReturnMarker = marker.transform;
                }
            }

            if (tunnelReturnMarker != null)
            {
                // Only x and y are compared. An offset of (7.5, -2.0) is inside the 8 by 3 half
                // extents and returns to the station; (8.5, 0) is not.
                Vector2 offset = (Vector2)transform.position - (Vector2)tunnelReturnMarker.position;
                if (Mathf.Abs(offset.x) <= TunnelReturnHalfWidth &&
                    Mathf.Abs(offset.y) <= TunnelReturnHalfHeight)
                {
                    BeginTransition(StationSceneName, StationSpawnMarkerName);
                }
            }
        }
    }

    private void BeginTransition(string targetScene, string spawnMarker)
    {
        if (transitionInProgress || OxygenSystem.IsRunEnded)
        {
            return;
        }

        // The scene is checked before anything is locked. If it cannot be loaded, the method logs
        // and leaves transitionInProgress false.
        if (!Application.CanStreamedLevelBeLoaded(targetScene))
        {
            Debug.LogError("Scene '" + targetScene + "' is not enabled in Build Settings.", this);
            return;
        }

        // Setting the flag here makes the next frame's Update return early, so the transition
        // cannot start twice.
        transitionInProgress = true;

        PlayerMovement2D movement = GetComponent<PlayerMovement2D>();
        if (movement != null)
        {
            movement.enabled = false;
        }

        SceneTransitionController controller = GetOrCreateFader();
        // The routine runs on the fader, whose object DontDestroyOnLoad keeps across the load, so
        // the later reveal can continue in the new scene.
        controller.StartCoroutine(controller.TransitionRoutine(targetScene, spawnMarker));
    }

    private static SceneTransitionController GetOrCreateFader()
    {
        if (faderInstance != null)
        {
            return faderInstance;
        }

        // InitializePersistentFader runs right after AddComponent, before the new object's first
        // Update, so that Update already sees isPersistentFader.
        GameObject faderObject = new GameObject("Scene Transition Fader");
        faderInstance = faderObject.AddComponent<SceneTransitionController>();
        faderInstance.InitializePersistentFader();
        return faderInstance;
    }

    private void InitializePersistentFader()
    {
        isPersistentFader = true;
        DontDestroyOnLoad(gameObject);
        CreateFadeCanvas();
        // Only the persistent instance subscribes to sceneLoaded; controllers on the player never
        // do.
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void CreateFadeCanvas()
    {
        GameObject canvasObject = new GameObject("Screen Fade Canvas");
        canvasObject.transform.SetParent(transform, false);

        Canvas canvas = canvasObject.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.overrideSorting = true;
        // The highest short sorting order draws the black panel above other overlay canvases.
        canvas.sortingOrder = short.MaxValue;

        CanvasScaler scaler = canvasObject.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920.0f, 1080.0f);
        scaler.matchWidthOrHeight = 0.5f;

        GameObject imageObject = new GameObject("Black Fade Panel");
        imageObject.transform.SetParent(canvasObject.transform, false);

        RectTransform rect = imageObject.AddComponent<RectTransform>();
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;

        fadeImage = imageObject.AddComponent<RawImage>();
        fadeImage.texture = Texture2D.whiteTexture;
        // The panel is a white texture tinted black with alpha 0, so it starts invisible.
        // raycastTarget is off so it never blocks UI input.
        fadeImage.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        fadeImage.raycastTarget = false;
    }

    private IEnumerator TransitionRoutine(string targetScene, string spawnMarker)
    {
        yield return FadeTo(1.0f);
        yield return new WaitForSecondsRealtime(BlackHoldDuration);

        // Waiting for end of frame lets a fully black frame render before the load.
        yield return new WaitForEndOfFrame();

        faderIsWaitingForScene = true;
        pendingSpawnMarker = spawnMarker;
        // sceneLoaded fires during this load and reaches OnSceneLoaded on this instance, because
        // faderIsWaitingForScene is now true.
        SceneManager.LoadScene(targetScene, LoadSceneMode.Single);
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (!isPersistentFader || !faderIsWaitingForScene)
        {
            return;
        }

        StartCoroutine(PlacePlayerAndReveal());
    }

    private IEnumerator PlacePlayerAndReveal()
    {
        // Waiting one frame plus end of frame gives the new scene's objects time to initialise
        // before Player and the marker are looked up.
        yield return null;
        yield return new WaitForEndOfFrame();

        GameObject player = GameObject.FindGameObjectWithTag("Player");
        GameObject spawnMarker = string.IsNullOrEmpty(pendingSpawnMarker)
            ? null
            : GameObject.Find(pendingSpawnMarker);

        if (player != null && spawnMarker != null)
        {
            Vector3 target = spawnMarker.transform.position;

            // The Rigidbody2D position is set and its velocity zeroed. SyncTransforms then pushes
            // the transform change to physics at once, so the old body state does not pull the
            // player back.
            Rigidbody2D body = player.GetComponent<Rigidbody2D>();
            if (body != null)
            {
                body.linearVelocity = Vector2.zero;
                body.position = new Vector2(target.x, target.y);
            }

            player.transform.position = new Vector3(
                target.x,
                target.y,
                player.transform.position.z);

            Physics2D.SyncTransforms();
        }
        else
        {
            // Even on failure the routine goes on to save, fade in and clear both flags, so
            // transitions are not blocked afterwards.
            Debug.LogError("Scene transition could not find Player or spawn marker '" + pendingSpawnMarker + "'.");
        }

        pendingSpawnMarker = null;

        // Save after the player has truly been moved into the new scene.
        MetroSaveSystem.SaveNow();

        yield return FadeTo(0.0f);

        // The flags clear only after the fade-in. A spawn point inside the return box therefore
        // cannot trigger while the screen is still dark.
        faderIsWaitingForScene = false;
        transitionInProgress = false;
    }

    private IEnumerator FadeTo(float targetAlpha)
    {
        if (fadeImage == null)
        {
            yield break;
        }

        // The fade starts from the current alpha. Going from 0 to 1, alpha is 0.5 after 0.225 s,
        // and Clamp01 stops overshoot on the frame that passes 0.45 s.
        float startAlpha = fadeImage.color.a;
        float elapsed = 0.0f;
        fadeImage.color = new Color(0.0f, 0.0f, 0.0f, startAlpha);

        while (elapsed < FadeDuration)
        {
            elapsed += Time.unscaledDeltaTime;
            float alpha = Mathf.Lerp(startAlpha, targetAlpha, Mathf.Clamp01(elapsed / FadeDuration));
            fadeImage.color = new Color(0.0f, 0.0f, 0.0f, alpha);
            yield return null;
        }

        // Sets the exact target, even when the loop never ran.
        fadeImage.color = new Color(0.0f, 0.0f, 0.0f, targetAlpha);
    }

    private void OnDestroy()
    {
        if (isPersistentFader)
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            // Clears the static only if it still points to this instance.
            if (faderInstance == this)
            {
                faderInstance = null;
            }
        }
    }
}
