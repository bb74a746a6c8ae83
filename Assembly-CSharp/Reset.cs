/*
 * Resets the map and rig to local origin, zero rotation and unit scale for as long as the menu
 * action is held. The action's callbacks only flip flags, and Update applies the reset every frame
 * while they are set, so moving either object during the hold has no lasting effect.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class Reset : MonoBehaviour
{
    [SerializeField] private InputActionReference menu;
    public Transform map;
    public Transform rig;

    private bool _leftMenu;
    private bool _rightMenu;

    private void Awake()
    {
        menu.action.performed += Menu;
        menu.action.canceled += Menu;
    }
    
    private void OnEnable()
    {
        menu.action.Enable();
    }

    private void OnDisable()
    {
        menu.action.Disable();
    }

    private void OnDestroy()
    {
        menu.action.performed -= Menu;
        menu.action.canceled -= Menu;
    }

    void Start()
    {
    }

    void Update()
    {
        if (_leftMenu || _rightMenu)
        {
            InitMap();
            InitRig();
        }
    }

    private void InitMap()
    {
        map.localPosition = new Vector3(0, 0, 0);
        map.localEulerAngles = Vector3.zero;
        map.localScale = Vector3.one;
    }

    private void InitRig()
    {
        rig.localPosition = new Vector3(0, 0, 0);
        rig.localEulerAngles = new Vector3(0, 0, 0);
        rig.localScale = Vector3.one;
    }

    private void Menu(InputAction.CallbackContext context)
    {
        if (context.performed)
        {
            // Both flags come from the single menu action, so either one being true means the
            // button is held.
            _leftMenu = true;
            _rightMenu = true;
        }

        if (context.canceled)
        {
            _leftMenu = false;
            _rightMenu = false;
        }
    }
}
