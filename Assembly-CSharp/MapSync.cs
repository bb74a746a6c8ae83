using System;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

public class MapSync : MonoBehaviour
{
    [Serializable]
    public struct SyncPos
    {
        public float x;
        public float y;
    }

    public float sendCooldown = 0.3f;
    private float nextPossibleSend;

    private Vector3 lastPosition;
    private Vector3 scale;

    void Start()
    {
        // Sends the test RPC once, 6 seconds after Start.
        Invoke("SendRpcTest", 6f);
    }

    public void SendRpcTest()
    {
        PhotonView photonView = GetComponent<PhotonView>();
        photonView.RPC("UpdateMapPosition", RpcTarget.All, "jup", "and jup.");
    }

    [PunRPC]
    public void UpdateMapPosition(string s1, string s2, PhotonMessageInfo info)
    {
        Debug.Log("Receive RPC " + s1 + " " + s2);
    }

    void LateUpdate()
    {
        // Real time is used so the cooldown still runs when timeScale is zero.
        if (nextPossibleSend > Time.realtimeSinceStartup)
        {
            // We need to wait more before we can send a new update because we are still in cooldown period
            return;
        }

        nextPossibleSend = Time.realtimeSinceStartup + sendCooldown;


        if (NeedUpdatePosition())
        {
            SendPosition();
        }
    }

    /// <summary>
    /// Movements of 0.5 units or less do not count as a change.
    /// </summary>
    private bool NeedUpdatePosition()
    {
        // We always have to make sure that both positions are calculated against the same actual position (local or map)
        return Vector3.Distance(transform.position, lastPosition) > 0.5f;
    }

    private void SendPosition()
    {
        // Put all the "last" memorisation here
        lastPosition = transform.position;
    }

    private bool NeedUpdateRotation()
    {
        return true;
    }

    private void SendRotation()
    {
    }
}
