/*
 * Keeps an object turned so it faces back along the camera's view direction, in edit mode as well
 * as play, and pins its local position to a fixed offset each frame after other updates have run.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BillboardEffect : MonoBehaviour
{
    [SerializeField] private bool lockYAxis = true;
    [SerializeField] private Vector3 offsetAlongPlane = Vector3.zero;

    [System.NonSerialized]
    public Camera targetCamera;

    private void OnEnable()
    {
        // Outside play mode no camera is chosen automatically, so the object does not turn until
        // targetCamera is assigned.
        if (targetCamera == null && Application.isPlaying)
        {
            targetCamera = Camera.main;
        }
    }

    private void LateUpdate()
    {
        if (targetCamera == null)
        {
            return;
        }
        transform.forward = targetCamera.transform.forward * -1f;
        if (lockYAxis)
        {
            // Zeroing pitch and roll leaves only the yaw, so the object stays upright however the
            // camera tilts.
            Vector3 eulerAngle = transform.eulerAngles;
            eulerAngle.x = 0f;
            eulerAngle.z = 0f;
            transform.eulerAngles = eulerAngle;
        }
        // The local position is overwritten every frame, so any other movement of this transform
        // is undone.
        transform.localPosition = offsetAlongPlane;
    }
}
