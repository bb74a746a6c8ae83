using DG.Tweening;
using UnityEngine;

public class LevitationTween : MonoBehaviour
{
    [SerializeField] private float duration = 1f;
    [SerializeField] private float height = 1f;
    [SerializeField] private Ease ease;

    /// <summary>
    /// Start position is local but DOMove works in world space, so the bob is around the world
    /// point of the local coordinates when the object has a moved parent.
    /// </summary>
    private void Start()
    {
        var target = transform.localPosition;
        target.y += height;
        
        // -1 loops with Yoyo makes the tween go up and back forever.
        transform.DOMove(target, duration)
            .SetEase(ease)
            .SetLoops(-1, LoopType.Yoyo);
    }
}
