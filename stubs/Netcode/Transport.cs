// Stand-in for Unity Transport, Netcode components and Multiplayer Play Mode (Unity engine not available here): stored settings and the start's tags.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode.Transports.UTP
{
    public class UnityTransport : MonoBehaviour
    {
        [SerializeField] private string address;
        [SerializeField] private ushort port;
        [SerializeField] private string listenAddress;
        public bool UseWebSockets { get; set; }
        public bool UseEncryption { get; set; }

        // Only stores the values: no host is ever contacted.
        public void SetConnectionData(string ipv4Address, ushort port, string listenAddress = null)
        {
            address = ipv4Address;
            this.port = port;
            this.listenAddress = listenAddress;
        }
    }
}

namespace Unity.Netcode.Components
{
    // Imported by the game but nothing is taken from it; here so that `using` compiles.
    public class NetworkTransform : NetworkBehaviour { }
}

namespace Unity.Multiplayer.Playmode
{
    public static class CurrentPlayer
    {
        // The editor's player tags: the values given with --tags (comma-separated or several) on the start's command line.
        public static string[] ReadOnlyTags()
        {
            var tags = new List<string>();
            string[] args = Engine.Args ?? Array.Empty<string>();
            for (int i = 0; i < args.Length; i++)
                if (args[i] == "--tags")
                    while (i + 1 < args.Length && !args[i + 1].StartsWith("-"))
                        tags.AddRange(args[++i].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
            return tags.ToArray();
        }
    }
}
