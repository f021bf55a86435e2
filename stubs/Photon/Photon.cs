// Stand-in for Photon PUN (Photon.Pun, Photon.Realtime, ExitGames.Client.Photon): one room in this process, no server.
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object> { }
}

namespace Photon.Realtime
{
    using ExitGames.Client.Photon;

    public class Player { }

    public interface IInRoomCallbacks
    {
        void OnPlayerEnteredRoom(Player newPlayer);
        void OnPlayerLeftRoom(Player otherPlayer);
        void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged);
        void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps);
        void OnMasterClientSwitched(Player newMasterClient);
    }

    public class Room
    {
        public Hashtable CustomProperties { get; } = new Hashtable();

        /// <summary>Merges the properties, then echoes the changed ones to every registered callback target, as the server does.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            foreach (var pair in propertiesToSet) CustomProperties[pair.Key] = pair.Value;
            foreach (var target in PhotonNetwork.CallbackTargets.OfType<IInRoomCallbacks>().ToList())
                target.OnRoomPropertiesUpdate(propertiesToSet);
            return true;
        }
    }
}

namespace Photon.Pun
{
    using Photon.Realtime;

    public static class PhotonNetwork
    {
        internal static readonly List<object> CallbackTargets = new List<object>();

        /// <summary>Null outside a room; the host's part sets it to join one.</summary>
        public static Room CurrentRoom { get; set; }
        public static bool InRoom => CurrentRoom != null;
        public static bool IsMasterClient { get; set; }

        public static void AddCallbackTarget(object target)
        {
            if (!CallbackTargets.Contains(target)) CallbackTargets.Add(target);
        }

        /// <summary>Instantiates the prefab found at the Resources path, for every player of the room.</summary>
        public static GameObject InstantiateRoomObject(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            var prefab = Resources.Load<GameObject>(prefabName);
            return prefab == null ? null : Object.Instantiate(prefab, position, rotation);
        }
    }
}
