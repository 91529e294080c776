using UnityEngine;

public class PanningFollowCameraController : MonoBehaviour
{
    [SerializeField] private Transform target; // The player or object to follow
    [SerializeField] float distance = 5.0f; // Distance from the target
    [SerializeField] float height = 2.0f; // Height offset
    [SerializeField] float rotationSpeed = 3.0f; // Mouse sensitivity
    [SerializeField] float smoothTime = 0.2f; // Smooth camera movement

    private Vector3 currentRotation;
    private Vector3 rotationVelocity = Vector3.zero;
    private Vector3 positionVelocity = Vector3.zero;



    /// <summary>
    /// Starting from the camera's own angles keeps the first frame from jumping to a default orbit.
    /// </summary>
    void Start()
    {
        currentRotation = new Vector3(transform.eulerAngles.x, transform.eulerAngles.y, 0);
    }

    void LateUpdate()
    {
        // The tag lookup is tried first, then an object named "LocalPlayer"; nothing moves until
        // either exists.
        if (target == null)
        {
            // Find the target by name if it is null
            target = GameObject.FindGameObjectWithTag("LocalPlayer")?.transform;
            if (target == null)
            {
                target = GameObject.Find("LocalPlayer")?.transform;
            }
            if (target == null) return; // Exit if target is still null
        }

        if (Input.GetMouseButton(1)) // Right mouse button for orbit
        {
            HandleOrbit();
        }

        // Calculate target position
        Vector3 targetPosition = CalculateTargetPosition();
        
        transform.position = Vector3.SmoothDamp(transform.position, targetPosition, ref positionVelocity, smoothTime);
        // Euler angles are damped per component, so a yaw crossing 0/360 can swing the long way
        // round.
        Vector3 smoothedRotation = Vector3.SmoothDamp(transform.eulerAngles, currentRotation, ref rotationVelocity, smoothTime);
        transform.eulerAngles = smoothedRotation;       

        // LookAt runs last and overrides the damped rotation, so the camera always ends aimed at
        // the target.
        transform.LookAt(target.position + Vector3.up * (height / 2)); // Look slightly above player
    }

    void HandleOrbit()
    {
        float horizontal = Input.GetAxis("Mouse X") * rotationSpeed;
        float vertical = Input.GetAxis("Mouse Y") * rotationSpeed;

        currentRotation.y += horizontal;
        currentRotation.x -= vertical;
        // Pitch stays within ±80 degrees so the camera never passes over the poles and flips.
        currentRotation.x = Mathf.Clamp(currentRotation.x, -80f, 80f); // Limit vertical rotation
    }

    /// <summary>
    /// Pitch splits the distance into horizontal and vertical parts; e.g. distance 5, pitch 30°
    /// gives about 4.33 across and 2.5 up, plus height.
    /// </summary>
    Vector3 CalculateTargetPosition()
    {
        float x = distance * Mathf.Cos(currentRotation.x * Mathf.Deg2Rad);
        float y = distance * Mathf.Sin(currentRotation.x * Mathf.Deg2Rad);

        return target.position - new Vector3(
            x * Mathf.Sin(currentRotation.y * Mathf.Deg2Rad),
            -y-height,
            x * Mathf.Cos(currentRotation.y * Mathf.Deg2Rad)
        );
    }

    public void SetTarget(Transform newTarget)
    {
        target = newTarget;
    }
}
