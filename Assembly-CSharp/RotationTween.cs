/*
 * Loops a local rotation tween forever on one chosen axis, with the set ease and loop type.
 */
using DG.Tweening;
using UnityEngine;

public class RotationTween : MonoBehaviour
{
    private enum Axis { X, Y, Z }
    
    [SerializeField] private float duration = 1f;
    [SerializeField] private float rotation = 180f;
    [SerializeField] private Ease ease;
    [SerializeField] private Axis axis;
    [SerializeField] private LoopType loopType;

    private void Start()
    {
        // Only the chosen axis gets the angle; with Y and 180, the target is (0, 180, 0) in local
        // Euler angles.
        float x = axis == Axis.X ? rotation : 0f;
        float y = axis == Axis.Y ? rotation : 0f;
        float z = axis == Axis.Z ? rotation : 0f;
        
        transform.DOLocalRotate(new Vector3(x, y, z), duration)
            .SetEase(ease)
            .SetLoops(-1, loopType);
    }
}
