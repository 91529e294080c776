/*
 * When inProduction is set, Start switches the UnityTransport on the same GameObject to encrypted
 * WebSockets pointed at ip and port; otherwise the transport keeps its inspector settings.
 */
using Unity.Multiplayer.Playmode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;

public class ProductionDetails : MonoBehaviour
{
    [SerializeField] public bool inProduction = false; // set to true for production build
    [SerializeField] public string ip = "www.gameserver.example";
    [SerializeField] public ushort port = 3017;

    private void Start()
    {
        if (inProduction)
        {
            UnityTransport transport = GetComponent<UnityTransport>();
            transport.UseWebSockets = true;
            transport.UseEncryption = true;
            transport.SetConnectionData(ip, port);
        }
    }
}
