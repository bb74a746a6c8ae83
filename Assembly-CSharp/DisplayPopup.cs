/*
 * Shows a cube popup while this object is hovered and a sphere popup while it is selected,
 * removing each on the matching exit. Each enter keeps its instance in a field that the matching
 * exit reads, so an exit needs a prior enter or that field is still unset.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.XR.Interaction.Toolkit;

public class DisplayPopup : MonoBehaviour
{
    public GameObject popupCubePrefab;
    public GameObject popupSpherePrefab;
    GameObject myPrefCube;
    GameObject myPrefSphere;
    private PopupCube popupCube;
    private PopupSphere popupSphere;
    
    void Start()
    {

    }

    void Update()
    {

    }
    public void OnHoverEnter()
    {
        // The origin is only a starting point, because Configure moves the popup one unit above
        // this object.
        myPrefCube = Instantiate(popupCubePrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);

        popupCube = myPrefCube.GetComponent<PopupCube>();
        popupCube.enabled = true;
        popupCube.Configure(this);
    }
    public void OnHoverExit()
    {
        // Destroy only acts at the end of the frame, so the object is hidden first to remove it
        // from view at once.
        myPrefCube.SetActive(false);
        Destroy(myPrefCube);
    }
    public void OnSelectEnter()
    {
        myPrefSphere = Instantiate(popupSpherePrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);

        popupSphere = myPrefSphere.GetComponent<PopupSphere>();
        popupSphere.enabled = true;
        popupSphere.Configure(this);
    }
    public void OnSelectExit()
    {
        myPrefSphere.SetActive(false);
        Destroy(myPrefSphere);
    }
}
