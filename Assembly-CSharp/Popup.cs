/*
 * Places itself half a unit above the configured display, then turns to face the main camera every
 * frame.
 */
using UnityEngine;

public class Popup : MonoBehaviour
{
    public Transform attach;
    public Display target;
    public void Configure(Display display)
    {
        target = display;
        attach = display.transform;
        transform.position = attach.transform.position + new Vector3(0.0f,0.5f,0.0f);
    }

    private void Update()
    {
        transform.LookAt(Camera.main.transform);
    }
}
