/*
 * Holds free-form text on a GameObject, edited in the Inspector as a multi-line box.
 */
using UnityEngine;

public class Notes : MonoBehaviour
{
    [TextArea(10, 20)]
    public string notes = "Add your notes here...";
}
