/*
 * Connects the Interact action of the object's PlayerInput to the inherited interaction attempt,
 * and ignores presses when baseEntity is not marked as a player.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerInteraction : BaseInteraction
{
    // Input
    protected InputAction interactAction;

    // Entry function. Points to the input.
    protected override void Awake()
    {
        base.Awake();
        PlayerInput playerInput = GetComponent<PlayerInput>();
        if (playerInput != null)
        {
            interactAction = playerInput.actions["Interact"];
        }
        // The action is resolved and enabled in Awake, which Unity runs before OnEnable, so the
        // handler below can attach to it.
        interactAction?.Enable();
        if (playerInput == null)
        {
            Debug.LogError("PlayerInput component not found. Make sure to add it to the GameObject for object " + gameObject.name);
        }
        if (interactAction == null)
        {
            Debug.LogError("Interact action not found. Make sure to set it up in the Input Action Asset for object " + gameObject.name);
        }
    }

    // Activate/Deactivate.
    protected void OnEnable()
    {
        if (interactAction != null) interactAction.performed += PressedInteract;
    }

    protected void OnDisable()
    {
        // Paired with OnEnable, so each enable adds exactly one handler and each disable removes
        // it, and a disabled component gets no presses.
        if (interactAction != null) interactAction.performed -= PressedInteract;
    }

    // Callbacks.
    private void PressedInteract(InputAction.CallbackContext context)
    {
        Debug.Log($"[PlayerInteraction] Interact action performed");

        if (!baseEntity.isPlayer) return;

        Debug.Log($"[PlayerInteraction] Attempting to interact");
        AttemptInteraction();
    }
}
