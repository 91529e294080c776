using UnityEngine;

// This script allows overriding the position of a character during runtime.
#if UNITY_EDITOR
using UnityEditor;
#endif

[ExecuteInEditMode]
public class OverrideCharacterLocation : MonoBehaviour
{
    // Public fields representing the x, y, and z coordinates.
    public float x;
    public float y;
    public float z;

    // A boolean field to enable or disable the position override.
    public bool overridePosition=false;

    // Reference to the CharacterController component, used for setting the position.
    private CharacterController characterController;
    private MoveNonPlayer moveNonPlayer;

    // Called when the script instance is being loaded or enabled in the editor.
    private void OnEnable()
    {
        // Get the CharacterController and MoveNonPlayer components attached to this GameObject.
        characterController = GetComponent<CharacterController>();
        moveNonPlayer = GetComponent<MoveNonPlayer>();

        // Log warnings if the required components are not found.
        if (characterController == null)
        {
            Debug.LogWarning("CharacterController not found on GameObject.");
        }

        if (moveNonPlayer == null)
        {
            Debug.LogWarning("MoveNonPlayer not found on GameObject.");
        }
    }

    // Called every frame, used here to override the position if enabled.
    private void Update()
    {
        // If position override is not enabled, exit early.
        if (!overridePosition)
        {
            return;
        }

        // Disable the flag after performing the update to avoid repeated updates.
        overridePosition = false;

        // Create a Vector3 from the x, y, z fields.
        Vector3 position = new Vector3(x, y, z);

        // Disable the CharacterController temporarily while updating the position.
        if (characterController != null)
        {
            characterController.enabled = false;
        }

        // Set the new position to the GameObject's transform.
        transform.position = position;

        // Re-enable the CharacterController after updating the position.
        if (characterController != null)
        {
            characterController.enabled = true;
        }

        // Update the destination for the MoveNonPlayer component, if available.
        if (moveNonPlayer != null)
        {
            moveNonPlayer.SetDestination(position);
        }

        // Log the new position for debugging purposes.
        Debug.Log($"Overridden position to {position}");
    }
}
