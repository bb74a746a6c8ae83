/*
 * Turns the stick on one input action into rig movement: up and down raise or lower the rig, and
 * left and right orbit it around the table. The callback stores a vertical or a turning value, and
 * Update applies both each frame, scaled by their speeds and deltaTime. Releasing the stick zeroes
 * both.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.XR.Interaction.Toolkit.Inputs;

public class RotateXR : MonoBehaviour
{
    [SerializeField] private InputActionReference rotate;
    public Transform rig;
    public Transform table;
    public float rotateSpeed;
    public float jumpSpeed;

    private float _rotateDir;
    private float _jumpDir;
    private Vector2 _input;
    
    private void Awake()
    {
        rotate.action.performed += Rotate;
        rotate.action.canceled += Rotate;
    }
    
    private void OnEnable()
    {
        rotate.action.Enable();
    }

    private void OnDisable()
    {
        rotate.action.Disable();
    }

    private void OnDestroy()
    {
        rotate.action.performed -= Rotate;
        rotate.action.canceled -= Rotate;
    }

    void Start()
    {
    }

    void Update()
    {
        rig.position += Vector3.up * (_jumpDir * jumpSpeed * Time.deltaTime);
        // The rig orbits the table's position about world up, so both its position and its facing
        // change.
        rig.RotateAround(table.position, Vector3.up, _rotateDir * rotateSpeed * Time.deltaTime);
    }

    private void Rotate(InputAction.CallbackContext context)
    {
        if (context.performed)
        {
            _input = context.ReadValue<Vector2>();
            // The cardinal the helper returns decides which value is updated: North or South
            // writes the stick's y to _jumpDir, West or East writes its x to _rotateDir, and the
            // other value is left as it was.
            switch (CardinalUtility.GetNearestCardinal(_input))
            {
                case Cardinal.North:
                case Cardinal.South:
                    _jumpDir = _input.y;
                    break;
                case Cardinal.West:
                case Cardinal.East:
                    _rotateDir = _input.x;
                    break;
            }
        }

        if (context.canceled)
        {
            _jumpDir = 0;
            _rotateDir = 0;
        }
    }
}
