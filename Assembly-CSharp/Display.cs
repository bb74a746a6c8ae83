/*
 * Spawns a popup on select enter, hands it this display so it positions itself above it, and
 * destroys it on select exit.
 */
using UnityEngine;

public class Display : MonoBehaviour
{
    public GameObject popupPrefab;
    GameObject _myPref;
    Popup _popup;

    public void OnSelectEnter()
    {
        _myPref = Instantiate(popupPrefab, new Vector3(0, 0, 0), Quaternion.identity);
        _popup = _myPref.GetComponent<Popup>();
        _popup.enabled = true;
        _popup.Configure(this);
    }

    public void OnSelectExit()
    {
        _myPref.SetActive(false);
        Destroy(_myPref);
    }
}
