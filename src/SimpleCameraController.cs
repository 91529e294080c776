/*
 * Follows the player along the world X axis only and aims the camera at it with a fixed angular
 * offset. It looks for the player by the LocalPlayer tag each frame until one is found. Until
 * then, and on the frame it is found, the camera does not move.
 */
using UnityEngine;

public class SimpleCameraController : MonoBehaviour
{
    [SerializeField] private Vector2 screenOffset = new Vector2(0f, 10f);

    private Camera cam;
    private Transform target;

    private void Awake()
    {
        // Prefers a Camera on this object and falls back to the main camera.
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
            }
            return;
        }

        // Only x is copied, so the camera slides sideways with the player while its height and
        // depth stay where they were placed.
        Vector3 newCamPosition = transform.position;
        newCamPosition.x = target.position.x;
        transform.position = newCamPosition;

        RotateCameraTowardTarget();
    }

    private void RotateCameraTowardTarget()
    {
        // Offsets under 0.01 degrees are skipped. The horizontal offset turns the aim around the
        // camera's up axis, and the vertical offset turns it around its negative right axis.
        Vector3 directionVector = target.position - transform.position;

        // Horizontal Rotation
        if (Mathf.Abs(screenOffset.x) > 0.01f)
        {
            directionVector = Quaternion.AngleAxis(screenOffset.x, transform.up) * directionVector;
        }
        // Vertical Rotation
        if (Mathf.Abs(screenOffset.y) > 0.01f)
        {
            directionVector = Quaternion.AngleAxis(screenOffset.y, -transform.right) * directionVector;
        }

        Quaternion targetRotation = Quaternion.LookRotation(directionVector);
        transform.rotation = targetRotation;

    }
}
