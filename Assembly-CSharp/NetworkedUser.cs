/*
 * Holds an XR prefab reference; its connect callback only calls the base.
 */
using Photon.Pun;
using UnityEngine;

public class NetworkedUser : MonoBehaviourPunCallbacks
{
    public GameObject prefabXR;
    
    public override void OnConnected()
    {
        base.OnConnected();
    }
}
