/*
 * Turns the stick on one input action into rig scaling and turning: up and down scale the rig, and
 * left and right spin it about its local up axis. The callback stores one of the two values,
 * Update applies both each frame, and releasing the stick zeroes both.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.XR.Interaction.Toolkit.Inputs;

public class ScaleXR : MonoBehaviour
{
    [SerializeField] private InputActionReference scale;
    public Transform rig;
    public float scaleSpeed;
    public float rotateSpeed;
    
    private float _scaleDir;
    private float _rotateDir;
    private Vector2 _input;
    
    private void Awake()
    {
        scale.action.performed += Scale;
        scale.action.canceled += Scale;
    }
    
    private void OnEnable()
    {
        scale.action.Enable();
    }

    private void OnDisable()
    {
        scale.action.Disable();
    }

    private void OnDestroy()
    {
        scale.action.performed -= Scale;
        scale.action.canceled -= Scale;
    }

    void Start()
    {
    }

    void Update()
    {
        // && binds tighter than ||, so the test reads as two cases: grow only below an x scale of
        // 10, shrink only above 1. With scaleSpeed 2, stick y 0.5 and deltaTime 0.02, each axis
        // grows by 0.02 per frame.
        if (rig.localScale.x < 10f && _scaleDir > 0f ||
            rig.localScale.x > 1f && _scaleDir < 0f)
            rig.localScale += Vector3.one * (_scaleDir * scaleSpeed * Time.deltaTime);

        // Adding to the local yaw spins the rig in place rather than around another point.
        rig.localEulerAngles += Vector3.up * (_rotateDir * rotateSpeed * Time.deltaTime);
    }

    private void Scale(InputAction.CallbackContext context)
    {
        if (context.performed)
        {
            _input = context.ReadValue<Vector2>();
            // North or South writes the stick's y to _scaleDir, West or East writes its x to
            // _rotateDir, and the other value keeps its last setting.
            switch (CardinalUtility.GetNearestCardinal(_input))
            {
                case Cardinal.North:
                case Cardinal.South:
                    _scaleDir = _input.y;
                    break;
                case Cardinal.West:
                case Cardinal.East:
                    _rotateDir = _input.x;
                    break;
            }
        }

        if (context.canceled)
        {
            _scaleDir = 0;
            _rotateDir = 0;
        }
    }
}
