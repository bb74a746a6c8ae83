// Plain stand-in for the DOTween package (DG.Tweening), for running the scripts outside the engine.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease { Unassigned, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad }

    public enum LoopType { Restart, Yoyo, Incremental }

    public class Tween
    {
        internal Transform target;
        internal Func<Vector3> get;
        internal Action<Vector3> set;
        internal Vector3 from, to;
        internal float duration, elapsed = -1;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease;

        public Tween SetEase(Ease ease) { this.ease = ease; return this; }
        public Tween SetLoops(int loops, LoopType loopType = LoopType.Restart) { this.loops = loops; this.loopType = loopType; return this; }

        internal bool Step()
        {
            if (target == null) return false;
            if (elapsed < 0) { from = get(); elapsed = 0; }
            elapsed += Time.deltaTime;
            int cycle = duration > 0 ? (int)(elapsed / duration) : loops;
            bool end = loops >= 0 && cycle >= loops;
            if (end) cycle = loops - 1;
            float p = end ? 1 : duration > 0 ? elapsed / duration - cycle : 1;
            if (loopType == LoopType.Yoyo && cycle % 2 == 1) p = 1 - p;
            p = ease switch
            {
                Ease.Linear => p,
                Ease.InSine => 1 - MathF.Cos(p * MathF.PI / 2),
                Ease.OutSine => MathF.Sin(p * MathF.PI / 2),
                Ease.InOutSine => (1 - MathF.Cos(p * MathF.PI)) / 2,
                Ease.InQuad => p * p,
                Ease.InOutQuad => p < 0.5f ? 2 * p * p : 1 - 2 * (1 - p) * (1 - p),
                _ => p * (2 - p)
            };
            var shift = loopType == LoopType.Incremental ? (to - from) * cycle : Vector3.zero;
            set(from + shift + (to - from) * p);
            return !end;
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new();

        internal static void Step()
        {
            foreach (var t in tweens.ToArray()) if (!t.Step()) tweens.Remove(t);
        }

        internal static Tween To(Transform target, Func<Vector3> get, Action<Vector3> set, Vector3 to, float duration)
        {
            var t = new Tween { target = target, get = get, set = set, to = to, duration = duration };
            tweens.Add(t);
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tween DOLocalMove(this Transform target, Vector3 endValue, float duration) =>
            DOTween.To(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);

        /// <summary>
        /// Interpolates the three Euler angles one by one, so a turn from 350 to 10 degrees sweeps
        /// 340 degrees backwards, whereas DOTween's default RotateMode.Fast takes the shortest way;
        /// DOTween's optional rotate-mode argument is also absent here.
        /// </summary>
        public static Tween DOLocalRotate(this Transform target, Vector3 endValue, float duration) =>
            DOTween.To(target, () => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration);
    }
}
