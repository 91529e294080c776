using UnityEngine;
using UnityEngine.Rendering;

public class InvisibleOnStart : MonoBehaviour
{
    /// <summary>
    /// The object is deactivated on its first frame, so it can be visible in the editor but never
    /// at runtime.
    /// </summary>
    void Start()
    {
        // Make the GameObject invisible by deactivating it.
        gameObject.SetActive(false);
    }
}
