/*
 * Lets two XR controller triggers pan, turn and zoom a map. The trigger callbacks only set flags
 * and store starting hand positions; Update compares each frame's hand positions with the stored
 * ones and applies the difference. Both triggers zoom by the change in distance between the hands,
 * the left alone pans and the right alone turns the map around the left hand.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class ManipXR : MonoBehaviour
{
    [SerializeField] private InputActionReference left;
    [SerializeField] private InputActionReference right;
    public Transform map;
    public Transform leftHand;
    public Transform rightHand;
    public float zoomSpeed;
    public float moveSpeed;
    public float rotateSpeed;
    bool _leftTrigger;
    bool _rightTrigger;
    private float _oldDistance;
    private float _currentDistance;
    Vector3 _oldPosition;
    Vector3 _currentPosition;
    Vector3 _oldRotation;
    Vector3 _currentRotation;
    
    /// <summary>
    /// Handlers are hooked once in Awake and removed at destroy, while enable and disable only
    /// switch the actions on and off.
    /// </summary>
    private void Awake()
    {
        left.action.performed += Left;
        left.action.canceled += Left;
        
        right.action.performed += Right;
        right.action.canceled += Right;
    }
    
    private void OnEnable()
    {
        left.action.Enable();
        right.action.Enable();
    }

    private void OnDisable()
    {
        left.action.Disable();
        right.action.Disable();
    }

    private void OnDestroy()
    {
        left.action.performed -= Left;
        left.action.canceled -= Left;

        right.action.performed -= Right;
        right.action.canceled -= Right;
    }

    void Start()
    {
    }

    void Update()
    {
        if (_leftTrigger && _rightTrigger)
        {
            _currentDistance = Vector3.Distance(rightHand.position, leftHand.position);
            float diff = _currentDistance - _oldDistance;
            
            // Shrinking is allowed only while the x scale is above 0.3 and growing only while it
            // is below 10. If the hands move 0.1 apart in a frame with zoomSpeed 5 and deltaTime
            // 0.02, each axis grows by 0.01.
            if ((map.localScale.x > 0.3 && diff < 0) || (map.localScale.x < 10 && diff > 0))
            {
                Vector3 newScale = map.localScale + Vector3.one * (diff * zoomSpeed * Time.deltaTime);

                // The pivot is the midpoint of the hands, moved to the map's own height, so the
                // scaling does not shift the map vertically.
                Vector3 pivot = (rightHand.position + leftHand.position) / 2;
                pivot.y = map.position.y;
                    
                ScaleAround(map.gameObject, pivot, newScale);
            }

            // Stored every frame so the next difference covers only the movement since this frame.
            _oldDistance = _currentDistance;
        }
        else if (_leftTrigger)
        {
            _currentPosition = leftHand.position;
            Vector3 offset = _currentPosition - _oldPosition;
            
            // Only the horizontal part of the hand's movement is used, so the map keeps its
            // height.
            map.position += new Vector3(offset.x, 0, offset.z) * moveSpeed *  Time.deltaTime;
            
            _oldPosition = _currentPosition;
        }
        else if (_rightTrigger)
        {
            _currentRotation = rightHand.position;
            Vector3 offset = _currentRotation - _oldRotation;
            
            // Only the right hand's movement along world x drives the turn, about the world up
            // axis through the left hand.
            map.RotateAround(leftHand.position, Vector3.up, offset.x * rotateSpeed * Time.deltaTime);
            
            _oldRotation = _currentRotation;
        }
    }
    
    private void Left(InputAction.CallbackContext context)
    {
        // Storing the current hand position and distance here makes the first frame's difference
        // zero, so pressing the trigger does not make the map jump.
        if (context.performed)
        {
            _leftTrigger = true;
            _oldPosition = leftHand.position;
            _oldDistance = Vector3.Distance(rightHand.position, leftHand.position);
        }

        // Releasing either trigger clears both flags and baselines, so a hand still held does
        // nothing until its trigger is pressed again.
        if (context.canceled)
        {
            _leftTrigger = false;
            _rightTrigger = false;
            _oldPosition = Vector3.zero;
            _oldDistance = 0f;
        }
    }

    private void Right(InputAction.CallbackContext context)
    {
        if (context.performed)
        {
            _rightTrigger = true;
            _oldRotation = rightHand.position;
            _oldDistance = Vector3.Distance(rightHand.position, leftHand.position);
        }

        if (context.canceled)
        {
            _leftTrigger = false;
            _rightTrigger = false;
            _oldRotation = Vector3.zero;
            _oldDistance = 0f;
        }
    }
    
    private void ScaleAround(GameObject target, Vector3 pivot, Vector3 newScale)
    {
        Vector3 targetPos = target.transform.position;
 
        Vector3 pivotDelta = targetPos - pivot;
        // The ratio of new to current x scale stretches the map's offset from the pivot, which
        // keeps the pivot point fixed on the map. With the map at (2,0,0), the pivot at the origin
        // and the scale going from 1 to 2, the factor is 2 and the map moves to (4,0,0).
        float scaleFactor = newScale.x / target.transform.localScale.x;
        Vector3 newPosition = pivot + pivotDelta * scaleFactor;
 
        target.transform.localScale = newScale;
        target.transform.position = newPosition;
    }
}
