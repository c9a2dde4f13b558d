// Stand-in for the networking base the game's behaviours sit on (NetworkBehaviour: who owns this
// copy; client 0 is this machine) and the game's NetworkSingleton<T>.
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkBehaviour : MonoBehaviour
    {
        public ulong OwnerClientId;
        public bool IsOwner => OwnerClientId == 0;
    }
}

public class NetworkSingleton<T> : Unity.Netcode.NetworkBehaviour where T : NetworkSingleton<T>
{
    public static T Instance => FindObjectOfType<T>(true);
}
