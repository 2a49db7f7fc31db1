/*
 * Moves the player's Rigidbody2D from a Vector2 input action. Update reads the input, clamps it to
 * length 1, and records the last non-zero direction as FacingDirection, which combat reads for
 * aiming. FixedUpdate eases velocity toward input times moveSpeed. A missing asset or action logs
 * an error and disables the component.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[DisallowMultipleComponent]
[RequireComponent(typeof(Rigidbody2D))]
public sealed class PlayerMovement2D : MonoBehaviour
{
    [Header("Movement")]
    [SerializeField, Min(0.1f)] private float moveSpeed = 4.5f;
    [SerializeField, Min(0.1f)] private float acceleration = 28f;
    [SerializeField, Min(0.1f)] private float deceleration = 36f;

    [Header("Input")]
    [SerializeField] private InputActionAsset inputActions;
    [SerializeField] private string moveActionName = "Player/Move";

    private Rigidbody2D body;
    private SpriteRenderer playerRenderer;
    private InputAction moveAction;
    private Vector2 moveInput;
    /// <summary>
    /// Starts facing right and keeps the last direction when input stops, so FacingDirection
    /// doesn't drop to zero when the player stands still.
    /// </summary>
    private Vector2 facingDirection = Vector2.right;

    public Vector2 FacingDirection => facingDirection;

    private void Awake()
    {
        body = GetComponent<Rigidbody2D>();
        playerRenderer = GetComponent<SpriteRenderer>();

        if (inputActions == null)
        {
            DisableWithError("PlayerMovement2D requires the existing InputActionAsset reference.");
            return;
        }

        moveAction = inputActions.FindAction(moveActionName, false);
        if (moveAction == null)
        {
            DisableWithError($"Input action '{moveActionName}' was not found in the assigned asset.");
        }
    }

    private void OnEnable()
    {
        moveAction?.Enable();
    }

    private void OnDisable()
    {
        // Clearing input and velocity stops the player sliding while the component is off.
        moveInput = Vector2.zero;
        moveAction?.Disable();

        if (body != null)
        {
            body.linearVelocity = Vector2.zero;
        }
    }

    private void Update()
    {
        if (moveAction == null)
        {
            return;
        }

        moveInput = moveAction.ReadValue<Vector2>();
        moveInput = Vector2.ClampMagnitude(moveInput, 1f);

        if (moveInput.sqrMagnitude > 0.0001f)
        {
            facingDirection = moveInput.normalized;
            // The sprite flips only on horizontal input above 0.1, so mostly vertical movement
            // keeps the last flip.
            if (playerRenderer != null && Mathf.Abs(moveInput.x) > 0.1f)
            {
                playerRenderer.flipX = moveInput.x < 0f;
            }
        }
    }

    private void FixedUpdate()
    {
        if (body == null)
        {
            return;
        }

        Vector2 targetVelocity = moveInput * moveSpeed;
        // Accelerates at 28 while input is held and brakes at 36 once it is released. With a 0.02
        // s fixed step, speed from rest rises by 0.56 per step and reaches 4.5 on the ninth step.
        float rate = moveInput.sqrMagnitude > 0.0001f ? acceleration : deceleration;
        body.linearVelocity = Vector2.MoveTowards(
            body.linearVelocity,
            targetVelocity,
            rate * Time.fixedDeltaTime);
    }

    private void DisableWithError(string message)
    {
        Debug.LogError(message, this);
        enabled = false;
    }
}
