// Stand-in for DOTween (DG.Tweening): tweens of fade, colour, move, scale and shake that run each
// frame on Time.deltaTime, driven by a behaviour of their own kept across scene loads. DOTween
// can't be had here. A tween whose target is destroyed stops quietly.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// Only two eases exist here, while DOTween's Ease has many more, such as Linear and InOutSine.
    /// </summary>
    public enum Ease
    {
        OutQuad,
        OutCubic
    }

    public class Tweener
    {
        public System.Action onComplete;
        readonly Object target;
        readonly float duration;
        readonly System.Action<float> apply;
        Ease ease = Ease.OutQuad;
        bool autoKill = true;
        bool backwards;
        bool killed;
        float elapsed;

        /// <summary>
        /// apply sets the target at an eased share of the way, 0 at the start and 1 at the end.
        /// </summary>
        internal Tweener(Object target, float duration, System.Action<float> apply)
        {
            this.target = target;
            this.duration = duration;
            this.apply = apply;
            TweenRunner.Play(this);
        }

        public Tweener SetEase(Ease ease)
        {
            this.ease = ease;
            return this;
        }

        public Tweener SetAutoKill(bool autoKill)
        {
            this.autoKill = autoKill;
            return this;
        }

        public void PlayBackwards()
        {
            backwards = true;
            TweenRunner.Play(this);
        }

        public void Kill()
        {
            killed = true;
        }

        /// <summary>
        /// One step; false once the tween is over, killed or its target gone.
        /// </summary>
        internal bool Step(float deltaTime)
        {
            if (killed || target == null)
            {
                return false;
            }
            elapsed = System.Math.Clamp(elapsed + (backwards ? -deltaTime : deltaTime), 0f, duration);
            float rest = 1f - (duration > 0f ? elapsed / duration : 1f);
            apply(1f - rest * rest * (ease == Ease.OutCubic ? rest : 1f));
            if (backwards ? elapsed > 0f : elapsed < duration)
            {
                return true;
            }
            killed = autoKill;
            if (!backwards)
            {
                onComplete?.Invoke();
            }
            return false;
        }
    }

    sealed class TweenRunner : MonoBehaviour
    {
        static TweenRunner instance;
        static readonly List<Tweener> tweens = new List<Tweener>();

        internal static void Play(Tweener tweener)
        {
            if (instance == null)
            {
                GameObject go = new GameObject("[DOTween]");
                instance = go.AddComponent<TweenRunner>();
                DontDestroyOnLoad(go);
            }
            if (!tweens.Contains(tweener))
            {
                tweens.Add(tweener);
            }
        }

        void Update()
        {
            foreach (Tweener tweener in tweens.ToArray())
            {
                if (!tweener.Step(Time.deltaTime))
                {
                    tweens.Remove(tweener);
                }
            }
        }
    }

    public static class TweenShortcuts
    {
        public static Tweener DOFade(this Image target, float endValue, float duration)
        {
            float from = target.color.a;
            return new Tweener(target, duration, t =>
            {
                Color c = target.color;
                c.a = from + (endValue - from) * t;
                target.color = c;
            });
        }

        public static Tweener DOColor(this Image target, Color endValue, float duration)
        {
            Color from = target.color;
            return new Tweener(target, duration, t => target.color = Lerp(from, endValue, t));
        }

        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
        {
            Color from = target.color;
            return new Tweener(target, duration, t => target.color = Lerp(from, endValue, t));
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = target.position;
            return new Tweener(target, duration, t => target.position = from + (endValue - from) * t);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = target.localScale;
            return new Tweener(target, duration, t => target.localScale = from + (endValue - from) * t);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        /// <summary>
        /// Jumps to a new random offset within strength vibrato times over the duration (smaller as
        /// it goes with fadeOut) and ends where it began.
        /// </summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength, int vibrato, float randomness, bool snapping, bool fadeOut)
        {
            Vector3 from = target.localPosition;
            int shake = -1;
            return new Tweener(target, duration, t =>
            {
                // randomness and snapping are never read, unlike DOTween, where randomness limits
                // how far each new shake direction may turn and snapping rounds the values to
                // whole numbers.
                if ((int)(t * vibrato) != shake && t < 1f)
                {
                    shake = (int)(t * vibrato);
                    float s = fadeOut ? strength * (1f - t) : strength;
                    target.localPosition = from + new Vector3(Random.Range(-s, s), Random.Range(-s, s));
                }
                else if (t >= 1f)
                {
                    target.localPosition = from;
                }
            });
        }

        static Color Lerp(Color a, Color b, float t)
        {
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
    }
}
