/*
 * Configure records a DisplayPopup and moves the object one unit above it; every frame the object
 * then faces the main camera.
 */
using UnityEngine;

public class PopupSphere : MonoBehaviour
{
    public Transform attach;
    public DisplayPopup target;
    public void Configure(DisplayPopup display)
    {
        target = display;
        attach = display.transform;
        transform.position = attach.transform.position + new Vector3(0, 1, 0);
    }
    void Update()
    {
        transform.LookAt(Camera.main.transform);
    }
}
