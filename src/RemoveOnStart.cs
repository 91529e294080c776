/*
 * Destroys the GameObject it is attached to when Start runs, removing it once play begins.
 */
using UnityEngine;

public class RemoveOnStart : MonoBehaviour
{
    void Start()
    {
        Destroy(gameObject);
    }
}
