/*
 * Moves the camera by a scaled copy of each frame's player movement, then aims it at the player
 * with a fixed angular offset. Each frame it looks for the player by the LocalPlayer tag until one
 * is found. On the frame the player is found, the camera only records the player's position, so
 * the first movement is measured from that point.
 */
using UnityEngine;

public class ProportionalTrackingCamera : MonoBehaviour
{
    [SerializeField] private Vector2 screenOffset = new Vector2(0f, 10f);
    [SerializeField] private Vector3 movementMultiplier = Vector3.one;

    private Camera cam;
    private Transform target;
    private Vector3 lastTargetPosition;

    private void Awake()
    {
        // Uses a Camera on this object if there is one, otherwise the main camera.
        cam = GetComponent<Camera>() == null ? (cam = Camera.main) : GetComponent<Camera>(); 
    }
    
    private void Update()
    {
        if (target == null)
        {
            GameObject player = GameObject.FindWithTag("LocalPlayer");
            if (player != null)
            {
                target = player.transform;
                lastTargetPosition = target.position;
            }
            return;
        }

        Vector3 delta = target.position - lastTargetPosition;
        // Scaling is per component: a multiplier of (1, 0, 0.5) turns a player step of (2, 1, 4)
        // into a camera move of (2, 0, 2).
        Vector3 worldOffset = new Vector3(delta.x * movementMultiplier.x, delta.y * movementMultiplier.y, delta.z * movementMultiplier.z);
        transform.position += worldOffset;

        lastTargetPosition = target.position;

        RotateCameraTowardTarget();
    }

    private void RotateCameraTowardTarget()
    {
        // The aim starts as the straight line from the camera to the player. Offsets under 0.01
        // degrees are treated as zero.
        Vector3 directionVector = target.position - transform.position;

        // Horizontal Rotation
        if (Mathf.Abs(screenOffset.x) > 0.01f)
        {
            directionVector = Quaternion.AngleAxis(screenOffset.x, transform.up) * directionVector;
        }
        // Vertical Rotation
        if (Mathf.Abs(screenOffset.y) > 0.01f)
        {
            // Rotating around the camera's negative right axis tilts the aim vertically. The
            // default of 10 degrees applies even when the horizontal offset is zero.
            directionVector = Quaternion.AngleAxis(screenOffset.y, -transform.right) * directionVector;
        }

        // LookRotation uses world up as its reference, so the camera never rolls.
        Quaternion targetRotation = Quaternion.LookRotation(directionVector);

        transform.rotation = targetRotation;

    }
}
