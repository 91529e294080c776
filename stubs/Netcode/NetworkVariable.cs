// Stand-in for Netcode for GameObjects' network variables, serialization and RPC types (Unity engine not available here): values stay in the one process.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode
{
    public enum NetworkVariableReadPermission { Everyone }

    public enum NetworkVariableWritePermission { Server, Owner }

    public class NetworkVariable<T>
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);

        [NonSerialized] public OnValueChangedDelegate OnValueChanged;
        private T current;

        public NetworkVariable(T value = default, NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server)
        {
            current = value;
        }

        public T Value
        {
            get => current;
            set
            {
                if (EqualityComparer<T>.Default.Equals(current, value)) return;
                T previous = current;
                current = value;
                OnValueChanged?.Invoke(previous, value);
            }
        }
    }

    public interface IReaderWriter { }

    public interface INetworkSerializable
    {
        void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter;
    }

    public struct ForFixedStrings { }

    // Nothing leaves the process, so serializing a value keeps it as it is.
    public struct BufferSerializer<TReaderWriter> where TReaderWriter : IReaderWriter
    {
        public void SerializeValue(ref Color32 value) { }

        public void SerializeValue<T>(ref T value, ForFixedStrings unused = default) { }
    }

    // RPCs are plain calls: in this one process the call runs where it is made.
    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }

    public struct ServerRpcParams
    {
        public ServerRpcReceiveParams Receive;
    }

    public struct ServerRpcReceiveParams
    {
        public ulong SenderClientId => NetworkManager.Singleton != null ? NetworkManager.Singleton.CurrentSender : 0;
    }
}

namespace Unity.Collections
{
    public struct FixedString64Bytes
    {
        private string text;

        public static implicit operator FixedString64Bytes(string text) => new FixedString64Bytes { text = text };

        public override string ToString() => text ?? "";
    }
}
