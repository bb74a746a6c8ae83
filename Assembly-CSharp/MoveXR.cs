/*
 * Moves a rig on the ground plane from a two-axis stick action. The callback stores the stick
 * vector, or zero on release, and Update adds it each frame, scaled by moveSpeed and deltaTime.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.XR.Interaction.Toolkit.Inputs;

public class MoveXR : MonoBehaviour
{
    [SerializeField] private InputActionReference move;
    public Transform rig;
    public float moveSpeed;

    private Vector2 _moveDir;

    private void Awake()
    {
        move.action.performed += Move;
        move.action.canceled += Move;
    }
    
    private void OnEnable()
    {
        move.action.Enable();
    }

    private void OnDisable()
    {
        move.action.Disable();
    }

    private void OnDestroy()
    {
        move.action.performed -= Move;
        move.action.canceled -= Move;
    }

    void Start()
    {
    }

    void Update()
    {
        // Stick x maps to world x and stick y to world z, so the movement ignores which way the
        // rig faces.
        rig.position += new Vector3(_moveDir.x, 0, _moveDir.y) * moveSpeed *  Time.deltaTime;
    }

    private void Move(InputAction.CallbackContext context)
    {
        if (context.performed)
            _moveDir = context.ReadValue<Vector2>();

        if (context.canceled)
            _moveDir = Vector2.zero;
    }
}
