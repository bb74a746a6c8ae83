/*
 * Spawns this client's networked player when a room is joined, at this object's position and
 * rotation. It then hands the player the scene's table, default map and interaction manager. The
 * spawned object is kept so it can be destroyed when the room is left.
 */
using UnityEngine;
using Photon.Pun;
using UnityEngine.XR.Interaction.Toolkit;

public class PlayerSpawn : MonoBehaviourPunCallbacks
{
    public GameObject playerPrefab;
    public Transform table;
    public Transform defaultMap;
    public XRInteractionManager interactManager;
    
    private GameObject localPlayer;

    public override void OnJoinedRoom()
    {
        base.OnJoinedRoom();
        
        if (playerPrefab == null)
        { 
            Debug.LogError("<Color=Red><a>Missing</a></Color> playerPrefab Reference. Please set it up in GameObject 'Game Manager'", this);
        }

        else
        {
            Debug.Log("We are Instantiating LocalPlayer");
            // Photon instantiates by prefab name, so the prefab must be loadable under that name.
            localPlayer = PhotonNetwork.Instantiate(playerPrefab.name, transform.position, transform.rotation, 0);
            NetworkXRPlayer networkXRPlayer = localPlayer.GetComponent<NetworkXRPlayer>();
            // Assigned right after spawning, before the player's Start runs on a later frame.
            networkXRPlayer.defaultMap = defaultMap;
            networkXRPlayer.table = table;
            networkXRPlayer.interactManager = interactManager;
        }
    }

    public override void OnLeftRoom()
    {
        base.OnLeftRoom();
        if (localPlayer != null) Destroy(localPlayer);
    }
}
