/*
 * Drives the Photon connection flow. It connects shortly after start, then shows the connect panel
 * and marks itself connected once the master server answers. ConnectToRoom acts only while
 * connected: it saves the chosen host and joins or creates the room. Joining swaps to the in-game
 * panel and calls RioManager's DefaultStart. DisconnectFromRoom swaps the panels back and leaves
 * the room.
 */
using System.Collections;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class NetworkManager : MonoBehaviourPunCallbacks
{
    private const string PLAYER_PREF_HOST = "HOST_KEY";
    private const string DEFAULT_RIO_HOST = "riosuite";
    private const string ROOM_ID = "room-";
    public GameObject panelHide;
    public GameObject panelConnect;
    public InputField inputHost;
    public GameObject panelInGame;
    
    private bool isConnected;
    private string finalRoomID;

    private void Awake()
    {
        panelHide.SetActive(true);
    }

    private IEnumerator Start()
    {
        yield return new WaitForSeconds(.1f);
        PhotonNetwork.ConnectUsingSettings();
    }

    public void ConnectToRoom()
    {
        if (isConnected)
        {
            string host = inputHost.text;
            // A blank or whitespace-only entry falls back to the default host, and that value is
            // the one saved to PlayerPrefs.
            if (string.IsNullOrWhiteSpace(host)) host = DEFAULT_RIO_HOST;
            // The room name does not depend on the host, so every client joins the same room,
            // room-rio.
            finalRoomID = $"{ROOM_ID}rio";
            RioManager.Instance.SetHostAdress(host);
            PlayerPrefs.SetString(PLAYER_PREF_HOST, host);
            
            // IsVisible false keeps the room out of lobby listings, so it can be reached only by
            // its exact name, as done here.
            RoomOptions roomOptions = new RoomOptions() 
                { IsOpen = true, IsVisible = false, CleanupCacheOnLeave = true, BroadcastPropsChangeToAll = true };
        
            PhotonNetwork.JoinOrCreateRoom(finalRoomID, roomOptions, TypedLobby.Default);
        }
        else
        {
            Debug.LogError("Can't join room, you are not connected to Photon servers");
        }
    }

    public void DisconnectFromRoom()
    {
        panelConnect.SetActive(true);
        panelInGame.SetActive(false);
        PhotonNetwork.LeaveRoom(true);
        RioManager.Instance.Disconnect();
    }

    #region PHOTON_CALLBACK
    public override void OnConnectedToMaster()
    {
        // Restores the last saved host into the field, or the default when none was saved.
        inputHost.text = PlayerPrefs.GetString(PLAYER_PREF_HOST, DEFAULT_RIO_HOST);
        panelHide.SetActive(false);
        panelConnect.SetActive(true);
        isConnected = true;
        Debug.Log("Connected to Photon Server");
    }
    
    public override void OnJoinedRoom()
    {
        base.OnJoinedRoom();
        Debug.Log($"Joined Room: {finalRoomID}");
        panelInGame.SetActive(true);
        panelConnect.SetActive(false);
        RioManager.Instance.DefaultStart();
    }
    #endregion

    public void ExitGame()
    {
        Application.Quit();
    }
}
