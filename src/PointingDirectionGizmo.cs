using UnityEngine;

// This script visualizes the forward-facing direction of the GameObject in the scene view using Gizmos.
[ExecuteAlways]
public class PointingDirectionGizmo : MonoBehaviour
{
    // Gizmo settings exposed to the inspector.
    [Header("Gizmo Settings")]
    public Color arrowColor = Color.cyan;        // Color of the forward arrow gizmo.
    public float arrowLength = 1f;               // Length of the arrow.
    public float arrowHeadAngle = 20f;           // Angle of the arrowhead in degrees.
    public float arrowHeadLength = 0.3f;         // Length of the arrowhead lines.
    public float yOffset = 1f;                   // Offset in the Y-axis to position the gizmo above the GameObject.

    // Draws the gizmo in the scene view.
    private void OnDrawGizmos()
    {
        DrawDirectionGizmo();
    }

    // Helper method to draw the forward direction gizmo.
    private void DrawDirectionGizmo()
    {
        // Set the gizmo color.
        Gizmos.color = arrowColor;

        // Calculate the start point of the arrow with a Y-axis offset.
        Vector3 start = transform.position + Vector3.up * yOffset;

        // Calculate the direction vector (forward direction of the GameObject).
        Vector3 direction = transform.forward * arrowLength;

        // Draw the main line of the arrow.
        Gizmos.DrawLine(start, start + direction);

        // Calculate and draw the arrowhead lines.
        Vector3 arrowHeadLeft = Quaternion.Euler(0, arrowHeadAngle, 0) * -direction.normalized;
        // Both head lines start from the reversed direction rotated ±angle about world Y, so the
        // head stays flat whatever the object's tilt.
        Vector3 arrowHeadRight = Quaternion.Euler(0, -arrowHeadAngle, 0) * -direction.normalized;

        Gizmos.DrawLine(start + direction, start + direction + arrowHeadLeft * arrowHeadLength);
        Gizmos.DrawLine(start + direction, start + direction + arrowHeadRight * arrowHeadLength);
    }
}
