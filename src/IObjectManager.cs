/*
 * IObjectManager spawns players by name and sprite sheet, and despawns them by client id.
 */
using Unity.Netcode;
using UnityEngine;

public interface IObjectManager : IGameService
{
    void SpawnPlayer(string playerName, string spriteSheetName);
    void DespawnPlayer(ulong clientId);
}
