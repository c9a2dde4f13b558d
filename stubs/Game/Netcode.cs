// Stand-in for the networking base the game's behaviours sit on (NetworkBehaviour: who owns this
// copy) and the game's NetworkSingleton<T>. Stand-in only: LocalClientId is this machine's client.
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkBehaviour : MonoBehaviour
    {
        /// <summary>Stand-in only: the client id of this machine (the owner of its own wizard).</summary>
        public static ulong LocalClientId;

        public ulong OwnerClientId;
        public bool IsOwner => OwnerClientId == LocalClientId;
    }
}

public class NetworkSingleton<T> : Unity.Netcode.NetworkBehaviour where T : NetworkSingleton<T>
{
    private static T _instance;

    public static T Instance => _instance != null ? _instance : _instance = FindObjectOfType<T>(true);
}
