/*
 * Holds a player's name, sprite id and colour for Netcode. The single NetworkSerialize method both
 * writes and reads, so its field order is the wire format.
 */
using UnityEngine;
using Unity.Netcode;
using Unity.Collections;    // for FixedString64Bytes


public struct PlayerData : INetworkSerializable
{
    public FixedString64Bytes PlayerName;
    public FixedString64Bytes SpriteSheetId;
    public Color32 PlayerColor;

    public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
    {
        serializer.SerializeValue(ref PlayerName);
        serializer.SerializeValue(ref SpriteSheetId);
        serializer.SerializeValue(ref PlayerColor);
    }
}
