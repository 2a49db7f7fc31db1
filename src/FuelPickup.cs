/*
 * Lets the player collect this fuel canister by pressing E within pickupDistance, measured in the
 * XY plane. It finds the tagged player lazily and drives the HUD pickup prompt. On a successful
 * inventory add it hides the prompt and destroys itself.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[DisallowMultipleComponent]
public sealed class FuelPickup : MonoBehaviour
{
    [SerializeField]
    [Min(0.1f)]
    private float pickupDistance = 1.35f;

    private Transform player;
    private bool wasInRange;

    private void Update()
    {
        if (player == null)
        {
            GameObject playerObject = GameObject.FindGameObjectWithTag("Player");

            if (playerObject != null)
            {
                player = playerObject.transform;
            }
        }

        if (player == null)
        {
            return;
        }

        bool playerIsNear =
            Vector2.Distance(player.position, transform.position) <= pickupDistance;

        FuelHud hud = FuelHud.Instance;

        // The HUD is told every frame while this pickup is in range, and once when it leaves, so
        // the shared prompt comes back after another pickup in range hid it.
        if (hud != null && (playerIsNear || wasInRange))
        {
            hud.SetPickupPrompt(playerIsNear);
        }

        wasInRange = playerIsNear;

        if (!playerIsNear ||
            Keyboard.current == null ||
            !Keyboard.current.eKey.wasPressedThisFrame)
        {
            return;
        }

        // When the inventory is full, the canister stays in the world and the HUD shows a capacity
        // message for 1.8 seconds instead.
        if (!FuelInventory.TryAdd(1))
        {
            if (hud != null)
            {
                hud.ShowMessage(
                    "ХРАНИЛИЩЕ ЗАПОЛНЕНО (МАКС. " +
                    FuelInventory.MaximumCarryCapacity + " КАНИСТРЫ)",
                    1.8f);
            }

            return;
        }

        if (hud != null)
        {
            // The prompt is hidden here because this object is about to be destroyed and will not
            // send the out-of-range update.
            hud.SetPickupPrompt(false);
        }

        wasInRange = false;

        Destroy(gameObject);
    }
}
