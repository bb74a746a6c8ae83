using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Locks the cursor at start for keyboard-driven XR use.
/// </summary>
public class XRKeyboardMode : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        Cursor.lockState = CursorLockMode.Locked;
    }
}
