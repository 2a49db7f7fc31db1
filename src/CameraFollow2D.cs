/*
 * Keeps a 2D camera centred on an object found by tag, while its own depth stays fixed. Awake adds
 * an AudioListener here only when no enabled listener sits on an active object. LateUpdate
 * searches for the target whenever it has none, snaps to it on first acquisition and eases toward
 * it after that.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

[DisallowMultipleComponent]
public sealed class CameraFollow2D : MonoBehaviour
{
    [SerializeField]
    private string targetTag = "Player";

    [SerializeField]
    [Min(0f)]
    private float smoothTime = 0.18f;

    private Transform target;
    private Vector3 smoothVelocity;
    private bool hasAcquiredTarget;

    private void Awake()
    {
        AudioListener[] listeners = FindObjectsByType<AudioListener>(FindObjectsSortMode.None);
        bool hasActiveListener = false;

        for (int index = 0; index < listeners.Length; index++)
        {
            if (listeners[index] != null && listeners[index].enabled && listeners[index].gameObject.activeInHierarchy)
            {
                hasActiveListener = true;
                break;
            }
        }

        if (!hasActiveListener)
        {
            gameObject.AddComponent<AudioListener>();
        }
    }

    private void LateUpdate()
    {
        // In the scene with this exact name, an orthographic camera on this object has its size
        // forced every frame, overriding any other value.
        if (SceneManager.GetActiveScene().name == "SampleScene")
        {
            Camera tacticalCamera = GetComponent<Camera>();
            if (tacticalCamera != null && tacticalCamera.orthographic)
            {
                tacticalCamera.orthographicSize = 3.35f;
            }
        }

        if (target == null)
        {
            GameObject taggedTarget = GameObject.FindGameObjectWithTag(targetTag);
            if (taggedTarget == null)
            {
                hasAcquiredTarget = false;
                return;
            }

            target = taggedTarget.transform;
            smoothVelocity = Vector3.zero;

            // The flag is cleared only when a search finds nothing. A target replaced within the
            // same frame is therefore eased toward from the current position, with velocity reset,
            // rather than snapped to.
            if (!hasAcquiredTarget)
            {
                transform.position = new Vector3(target.position.x, target.position.y, transform.position.z);
                hasAcquiredTarget = true;
                return;
            }
        }

        Vector3 desiredPosition = new Vector3(target.position.x, target.position.y, transform.position.z);

        transform.position = Vector3.SmoothDamp(
            transform.position,
            desiredPosition,
            ref smoothVelocity,
            smoothTime);
    }
}
