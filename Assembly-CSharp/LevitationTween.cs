using DG.Tweening;
using UnityEngine;

public class LevitationTween : MonoBehaviour
{
    [SerializeField] private float duration = 1f;
    [SerializeField] private float height = 1f;
    [SerializeField] private Ease ease;

    /// <summary>
    /// Bobs around the local start position, so the object follows its parent.
    /// </summary>
    private void Start()
    {
        var target = transform.localPosition;
        target.y += height;
        
        // -1 loops with Yoyo makes the tween go up and back forever.
        transform.DOLocalMove(target, duration)
            .SetEase(ease)
            .SetLoops(-1, LoopType.Yoyo);
    }
}
