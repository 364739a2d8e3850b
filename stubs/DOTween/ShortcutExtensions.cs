// Stands in for DOTween (DG.Tweening): the shortcut tweens on transforms, materials and audio
// sources that the game calls; each has its object as target.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        /// <summary>
        /// snapping is ignored by every shortcut in this stub, so values are never rounded to whole
        /// numbers as DOTween does when it is true.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            DOTween.V3(target, () => target.position, x => target.position = x, endValue, duration);

        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false) =>
            DOTween.F(target, () => target.position.x, x =>
            {
                var p = target.position;
                p.x = x;
                target.position = p;
            }, endValue, duration);

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            DOTween.F(target, () => target.position.y, y =>
            {
                var p = target.position;
                p.y = y;
                target.position = p;
            }, endValue, duration);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            DOTween.V3(target, () => target.localPosition, x => target.localPosition = x, endValue, duration);

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            DOTween.Q(target, () => target.rotation, x => target.rotation = x, endValue, duration);

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            DOTween.Q(target, () => target.localRotation, x => target.localRotation = x, endValue, duration);

        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            DOTween.V3(target, () => target.localScale, x => target.localScale = x, new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOScaleY(this Transform target, float endValue, float duration) =>
            DOTween.F(target, () => target.localScale.y, y =>
            {
                var s = target.localScale;
                s.y = y;
                target.localScale = s;
            }, endValue, duration);

        /// <summary>Turns to face towards (read when the tween starts); AxisConstraint.Y turns about the Y axis only.</summary>
        public static Tweener DOLookAt(this Transform target, Vector3 towards, float duration, AxisConstraint axisConstraint = AxisConstraint.None, Vector3? up = null)
        {
            Quaternion from = default, to = default;
            return new Tweener
            {
                target = target,
                duration = duration,
                startup = () =>
                {
                    from = to = target.rotation;
                    Vector3 dir = towards - target.position;
                    if (axisConstraint == AxisConstraint.Y)
                    {
                        dir.y = 0;
                    }
                    if (dir.sqrMagnitude > 0)
                    {
                        to = Quaternion.LookRotation(dir, up ?? Vector3.up);
                    }
                },
                apply = k => target.rotation = Quaternion.Slerp(from, to, k)
            };
        }

        /// <summary>
        /// randomness and fadeOut are ignored in this stub: the offsets always fade out and may
        /// point any way, whereas DOTween lets fadeOut be turned off and uses randomness to shape
        /// the directions.
        /// </summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true) =>
            DOTween.Shake(target, () => target.localPosition, x => target.localPosition = x, duration, new Vector3(strength, strength, strength), vibrato, false);

        public static Tweener DOColor(this Material target, Color endValue, float duration) =>
            DOTween.C(target, () => target.color, x => target.color = x, endValue, duration);

        public static Tweener DOFloat(this Material target, float endValue, string property, float duration) =>
            DOTween.F(target, () => target.GetFloat(property), x => target.SetFloat(property, x), endValue, duration);

        public static Tweener DOVector(this Material target, Vector4 endValue, string property, float duration) =>
            DOTween.V4(target, () => target.GetVector(property), x => target.SetVector(property, x), endValue, duration);

        public static Tweener DOFade(this AudioSource target, float endValue, float duration) =>
            DOTween.F(target, () => target.volume, x => target.volume = x, endValue, duration);
    }
}
