using UnityEngine;

public class MouseLook : MonoBehaviour
{ 
    public float mouseSensitivity;
    public Transform playerBody;

    private float _xRotation = 0f; 

    // Start is called before the first frame update
    void Start()
    {
        Cursor.lockState = CursorLockMode.Locked;
    }

    // Update is called once per frame
    void Update()
    {
        float mouseX = Input.GetAxis("Mouse X") * mouseSensitivity * Time.deltaTime; 
        float mouseY = Input.GetAxis("Mouse Y") * mouseSensitivity * Time.deltaTime;

        // Subtracting makes pushing the mouse up look up; the clamp stops the view from going past
        // straight up or down.
        _xRotation -= mouseY; 
        _xRotation = Mathf.Clamp(_xRotation, -90f, 90f); 
        transform.localRotation = Quaternion.Euler(_xRotation, 0f, 0f);

        // Sideways mouse motion turns the whole body, and only the camera tilts up and down.
        playerBody.Rotate(Vector3.up * mouseX);
    }
}
