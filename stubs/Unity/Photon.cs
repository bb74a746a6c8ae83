// Plain stand-in for the Photon PUN package (Photon.Pun, Photon.Realtime), offline on one machine, for running the scripts outside the engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Realtime
{
    public class RoomOptions
    {
        public bool IsOpen, IsVisible, CleanupCacheOnLeave, BroadcastPropsChangeToAll;
    }

    public class TypedLobby
    {
        public static readonly TypedLobby Default = new();
    }
}

namespace Photon.Pun
{
    public class PunRPC : Attribute { }

    public enum RpcTarget { All }

    public struct PhotonMessageInfo
    {
        public PhotonView photonView;
    }

    public class PhotonView : MonoBehaviour
    {
        public int ViewID;
        /// <summary>
        /// Always true here, whereas PUN gives true only for views the local player owns.
        /// </summary>
        public bool IsMine => true;

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            foreach (var b in gameObject.comps.OfType<MonoBehaviour>().ToArray())
                foreach (var m in b.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    var ps = m.GetParameters();
                    if (m.Name != methodName || !m.IsDefined(typeof(PunRPC))) continue;
                    var args = ps.Length == parameters.Length + 1 && ps[^1].ParameterType == typeof(PhotonMessageInfo)
                        ? parameters.Append(new PhotonMessageInfo { photonView = this }).ToArray() : parameters;
                    if (args.Length == ps.Length) m.Invoke(b, args);
                }
        }
    }

    public class MonoBehaviourPunCallbacks : MonoBehaviour
    {
        public PhotonView photonView => GetComponentInParent<PhotonView>();
        public virtual void OnConnected() { }
        public virtual void OnConnectedToMaster() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnLeftRoom() { }
    }

    public static class PhotonNetwork
    {
        static readonly Dictionary<string, GameObject> prefabs = new();
        internal static readonly List<GameObject> mine = new();
        internal static bool connected, inRoom;
        static int lastViewId;

        public static void RegisterPrefab(string name, GameObject prefab) => prefabs[name] = prefab;

        static void Later(Action<MonoBehaviourPunCallbacks> callback) => Engine.Post(() =>
        {
            foreach (var b in Engine.all.SelectMany(g => g.comps).OfType<MonoBehaviourPunCallbacks>().Where(b => b.live).ToArray()) callback(b);
        });

        public static bool ConnectUsingSettings()
        {
            connected = true;
            Later(b => b.OnConnected());
            Later(b => b.OnConnectedToMaster());
            return true;
        }

        public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
        {
            // The room name, options and lobby are ignored, so no other client ever joins, and
            // OnCreatedRoom is never called, whereas PUN calls it before OnJoinedRoom when it
            // creates the room.
            if (!connected || inRoom) return false;
            inRoom = true;
            Later(b => b.OnJoinedRoom());
            return true;
        }

        public static bool LeaveRoom(bool becomeInactive = true)
        {
            if (!inRoom) return false;
            inRoom = false;
            Engine.Post(() =>
            {
                foreach (var g in mine) UnityEngine.Object.Destroy(g);
                mine.Clear();
            });
            Later(b => b.OnLeftRoom());
            Later(b => b.OnConnectedToMaster());
            return true;
        }

        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            // Prefabs come only from RegisterPrefab here, whereas PUN loads them by name from a
            // Resources folder or a custom pool.
            if (!inRoom || !prefabs.TryGetValue(prefabName, out var prefab))
            {
                Debug.LogError("PhotonNetwork.Instantiate: not in a room or no prefab named " + prefabName);
                return null;
            }
            var g = UnityEngine.Object.Instantiate(prefab, position, rotation);
            foreach (var v in g.transform.GetComponentsInChildren<PhotonView>(true)) v.ViewID = ++lastViewId;
            mine.Add(g);
            return g;
        }
    }
}
