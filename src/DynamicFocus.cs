using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class DynamicFocus : MonoBehaviour
{
    // Reference to the player's transform
    public Transform player;

    // Reference to the Volume component
    private Volume volume;

    // Reference to the DepthOfField override
    private DepthOfField depthOfField;

    /// <summary>
    /// Only the first Volume found is used; if it lacks a Depth Of Field override, focus is never
    /// updated.
    /// </summary>
    void Start()
    {
        // Find the Volume component in the scene
        volume = FindAnyObjectByType<Volume>();

        if (volume == null)
        {
            Debug.LogError("No Volume found in the scene.");
            return;
        }

        // Retrieve the DepthOfField override from the Volume
        if (!volume.profile.TryGet(out depthOfField))
        {
            Debug.LogError("No Depth Of Field override found in the Volume.");
        }
    }

    void Update()
    {
        // The player is looked up by the "LocalPlayer" tag every frame until one exists, so a
        // player spawned later is picked up.
        if (player == null)
        {
            // Try to find by tag
            GameObject playerObj = GameObject.FindWithTag("LocalPlayer");
            
            if (playerObj != null)
            {
                player = playerObj.transform;
            }
        }
        // Focus distance follows the camera-to-player distance each frame, e.g. a player 5 units
        // from the camera keeps 5 units sharp.
        if (depthOfField != null && player != null)
        {
            // Calculate the distance from the camera to the player
            float distance = Vector3.Distance(Camera.main.transform.position, player.position);

            // Set the focus distance of the DepthOfField effect
            depthOfField.focusDistance.value = distance;
        }
    }
}
