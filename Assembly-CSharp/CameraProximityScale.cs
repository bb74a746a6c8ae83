/*
 * Scales the object in proportion to its distance from a camera, once per frame after movement,
 * using the scale it had at Start as the base. With a unit start scale, distance 20 and multiplier
 * 0.1, the scale becomes 2. Optional limits swap the result for a fixed vector.
 */
using UnityEngine;

public class CameraProximityScale : MonoBehaviour
{
    [SerializeField] private Camera camera;
    
    [SerializeField] private bool useScaleLimits = false;
    [SerializeField] private Vector3 maxScale = Vector3.zero;
    [SerializeField] private Vector3 minScale = Vector3.zero;

    [SerializeField] private float distanceMultiplier = 0.1f;

    private Vector3 initialScale;

    private void Start()
    {
        if (camera == null)
        {
            camera = Camera.main;
        }

        initialScale = transform.localScale;
    }

    private void LateUpdate()
    {
        // Calculate distance between camera and target
        var distance = Vector3.Distance(camera.transform.position, transform.position);

        // Calculate new scale
        var newScale = initialScale * distance * distanceMultiplier;

        // Use scale limits if enabled and apply new scale if valid
        if (useScaleLimits && newScale.IsGreaterOrEqual(maxScale))
            newScale = maxScale;

        // The minimum check runs after the maximum, so minScale wins if both match; each limit
        // applies only when all three axes cross it.
        if (useScaleLimits && newScale.IsLesserOrEqual(minScale))
            newScale = minScale;

        transform.localScale = newScale;
    }
}
