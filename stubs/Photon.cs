// Stand-in for Photon PUN and its server: one room in this process. The host joins the local
// player and lets others join; copies of a PhotonView that share its ViewID stand for that object
// on the other players' clients. Not Photon's code; written from the game's calls.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Photon.Realtime;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
    }
}

namespace Photon.Realtime
{
    public class Player
    {
        public string NickName;
        public ExitGames.Client.Photon.Hashtable CustomProperties = new ExitGames.Client.Photon.Hashtable();

        public Player(string nickName)
        {
            NickName = nickName;
        }

        public void SetCustomProperties(ExitGames.Client.Photon.Hashtable properties)
        {
            foreach (var property in properties)
                CustomProperties[property.Key] = property.Value;
        }
    }
}

namespace Photon.Pun
{
    public enum RpcTarget
    {
        AllBuffered,
        Others
    }

    public class PunRPC : System.Attribute
    {
    }

    public static class PhotonNetwork
    {
        public static bool InRoom;
        public static Player LocalPlayer = new Player("");
        public static Player[] PlayerList = new Player[0];

        /// <summary>
        /// The host's part: a player joins the room, the local one first; the others are announced.
        /// </summary>
        public static void JoinRoom(Player player)
        {
            InRoom = true;
            PlayerList = PlayerList.Append(player).ToArray();
            if (player != LocalPlayer)
                foreach (var callbacks in Object.FindObjectsOfType<MonoBehaviourPunCallbacks>())
                    callbacks.OnPlayerEnteredRoom(player);
        }

        public static void LeaveRoom()
        {
            InRoom = false;
            PlayerList = new Player[0];
            PhotonView.buffered.Clear();
        }
    }

    public class MonoBehaviourPunCallbacks : MonoBehaviour
    {
        public virtual void OnPlayerEnteredRoom(Player newPlayer)
        {
        }
    }

    public class PhotonView : MonoBehaviour
    {
        internal static readonly List<(int view, string method, object[] parameters)> buffered = new List<(int, string, object[])>();
        public int ViewID;

        /// <summary>
        /// The player on whose client this copy stands; the local player's when null.
        /// </summary>
        public Player client;

        void Awake()
        {
            foreach (var call in buffered.Where(c => c.view == ViewID).ToArray())
                Deliver(call.method, call.parameters);
        }

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            if (target == RpcTarget.AllBuffered)
                buffered.Add((ViewID, methodName, parameters));
            foreach (var copy in Copies().Where(c => target == RpcTarget.AllBuffered || c != this))
                copy.Deliver(methodName, parameters);
        }

        public void RPC(string methodName, Player targetPlayer, params object[] parameters)
        {
            foreach (var copy in Copies().Where(c => c.client == targetPlayer))
                copy.Deliver(methodName, parameters);
        }

        IEnumerable<PhotonView> Copies() => FindObjectsOfType<PhotonView>().Where(v => v.ViewID == ViewID && v.awoken);

        /// <summary>
        /// Calls the [PunRPC] method on this object's components, disabled ones too, and runs it as
        /// a coroutine when it returns one.
        /// </summary>
        void Deliver(string methodName, object[] parameters)
        {
            foreach (var behaviour in gameObject.components.OfType<MonoBehaviour>().ToArray())
            {
                var method = behaviour.GetType().GetMethod(methodName);
                if (method != null && method.IsDefined(typeof(PunRPC), false) && method.Invoke(behaviour, parameters) is IEnumerator routine)
                    behaviour.StartCoroutine(routine);
            }
        }
    }
}
