/*
 * Starts a Netcode server through the NetworkManager singleton when no graphics device exists, as
 * in headless or batch-mode runs.
 */
using Unity.Netcode;
using UnityEngine;

public class HeadlessStart : MonoBehaviour
{
    private void Start()
    {
        if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null)
        {
            Debug.Log("[HeadlessStart] Starting as Server because headless mode is on...");
            NetworkManager.Singleton.StartServer();
        }
    }
}
