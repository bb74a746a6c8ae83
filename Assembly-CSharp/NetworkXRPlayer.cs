/*
 * Sets up one networked XR player instance. On start it finds the child camera and audio listener
 * and refreshes its script list, then enables them only on the copy this client owns. Copies owned
 * by others get their activateOnCopy objects switched on instead, and joining a room repeats the
 * switch.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine;

public partial class NetworkXRPlayer : MonoBehaviourPunCallbacks
{
    [HideInInspector] public List<MonoBehaviour> behaviours;
    [HideInInspector] public Transform table;
    [HideInInspector] public Transform defaultMap;
    [HideInInspector] public XRInteractionManager interactManager;

    private Camera localCamera;
    private AudioListener audioListener;

    public GameObject[] activateOnCopy;

    private void Start()
    {
        audioListener = GetComponentInChildren<AudioListener>();
        localCamera = GetComponentInChildren<Camera>();

        RefreshAllScripts();
        SetScriptsActive(photonView.IsMine);
    }

    // Lock les scripts de sync distants
    public void SetScriptsActive(bool value)
    {
        foreach (MonoBehaviour behaviour in behaviours)
        {
            behaviour.enabled = value;
        }

        // Disabling these on remote copies leaves the owned player's camera and listener as the
        // ones rendering and hearing locally.
        if (localCamera != null) localCamera.enabled = value;
        if (audioListener != null) audioListener.enabled = value;

        foreach (GameObject toggle in activateOnCopy)
        {
            toggle.SetActive(!value);
        }
    }

    public override void OnJoinedRoom()
    {
        base.OnJoinedRoom();
        Debug.Log("Player join room");
        SetScriptsActive(photonView.IsMine);
    }
}
