/*
 * Shows each assigned teleport ray controller only while its activation button is pressed past the
 * threshold. Both are checked every frame, and a ray whose button is released is hidden.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.Inputs;

public class Ray : MonoBehaviour
{
    public XRController leftTeleportRay;
    public XRController rightTeleportRay;
    
    public InputHelpers.Button teleportActivationButton;
    public float activationThreshold = 0.001f;

    void Start()
    {
    }

    void Update()
    {
        if (leftTeleportRay)
        {
            leftTeleportRay.gameObject.SetActive(CheckIfActivated(leftTeleportRay));
        }
        if (rightTeleportRay)
        {
            rightTeleportRay.gameObject.SetActive(CheckIfActivated(rightTeleportRay));
        }
    }

    private bool CheckIfActivated(XRController controller)
    {
        // Only the out flag is used as the result; with the default threshold of 0.001, almost any
        // press counts.
        InputHelpers.IsPressed(controller.inputDevice, teleportActivationButton, out bool activated, activationThreshold);
        return activated;
    }
}
