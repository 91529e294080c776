/*
 * Draws a colored sphere at the object's world position in the Scene view, so its pivot can be
 * seen.
 */
using UnityEngine;

public class OriginVisualizer : MonoBehaviour
{
    [SerializeField]
    private Color dotColor = Color.red;

    [SerializeField]
    private float dotSize = 0.1f;

    private void OnDrawGizmos()
    {
        // Restoring the previous gizmo color keeps it from affecting other gizmo drawing.
        Color originalColor = Gizmos.color;
        Gizmos.color = dotColor;
        Gizmos.DrawSphere(transform.position, dotSize);
        Gizmos.color = originalColor;
    }
}
