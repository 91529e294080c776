/*
 * INetworkService adds Initialize and IsConnected to the IGameService marker.
 */
using UnityEngine;

public interface INetworkService : IGameService
{
    void Initialize();
	bool IsConnected();
}
