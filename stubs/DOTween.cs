// Stand-in for DOTween (DG.Tweening), the tween engine: the tweens the game starts, advanced every frame
// by a hidden runner object, in scaled time (a DelayedCall that ignores the time scale uses real time).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening {
    public delegate void DOSetter<T>(T value);
    public delegate void TweenCallback();

    public class Tween {
        internal object Id, Target;
        internal float Duration, Elapsed;
        internal bool Unscaled, Killed;
        internal int StartFrame;
        internal Action<float> Apply; // gets the normalized time 0..1 (1 when it completes)
        internal TweenCallback OnComplete;

        public Tween SetId(object id) {
            Id = id;
            return this;
        }

        internal static float OutQuad(float t) {
            return 1f - (1f - t) * (1f - t);
        }
    }

    public static class DOTween {
        static readonly List<Tween> tweens = new List<Tween>();
        static TweenRunner runner;

        public static Tween To(DOSetter<float> setter, float from, float to, float duration) {
            return Add(null, duration, false, t => setter(from + (to - from) * Tween.OutQuad(t)), null);
        }

        /// <summary>
        /// This matches only an id given through SetId; DOTween.Kill also kills tweens whose target
        /// is the given object.
        /// </summary>
        public static int Kill(object id) {
            return KillWhere(t => Equals(t.Id, id));
        }

        internal static int KillWhere(Predicate<Tween> match) {
            int n = 0;
            foreach (Tween t in tweens) {
                if (!t.Killed && match(t)) {
                    t.Killed = true;
                    n++;
                }
            }
            tweens.RemoveAll(t => t.Killed);
            return n;
        }

        internal static Tween Add(object target, float duration, bool unscaled, Action<float> apply, TweenCallback onComplete) {
            if (runner == null) {
                tweens.Clear(); // the old runner is gone (e.g. Engine.Reset): its tweens belonged to that world
                runner = new GameObject("[DOTween]").AddComponent<TweenRunner>();
            }
            Tween tween = new Tween { Target = target, Duration = duration, Unscaled = unscaled, Apply = apply,
                OnComplete = onComplete, StartFrame = Time.frameCount };
            tweens.Add(tween);
            return tween;
        }

        internal static void Advance() {
            foreach (Tween t in tweens.ToArray()) {
                if (t.Killed || t.StartFrame == Time.frameCount)
                    continue; // a tween starts advancing on the frame after it was made
                if (t.Target is UnityEngine.Object o && o == null) {
                    t.Killed = true; // its target was destroyed
                    continue;
                }
                t.Elapsed += t.Unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
                bool done = t.Elapsed >= t.Duration;
                if (t.Apply != null)
                    t.Apply(done ? 1f : t.Elapsed / t.Duration);
                if (done) {
                    t.Killed = true;
                    if (t.OnComplete != null)
                        t.OnComplete();
                }
            }
            tweens.RemoveAll(t => t.Killed);
        }
    }

    internal class TweenRunner : MonoBehaviour {
        void Update() {
            DOTween.Advance();
        }
    }

    public static class DOVirtual {
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true) {
            return DOTween.Add(null, delay, ignoreTimeScale, null, callback);
        }
    }

    public static class ShortcutExtensions {
        public static Tween DOColor(this Material material, Color endValue, string property, float duration) {
            Color a = material.GetColor(property);
            return DOTween.Add(material, duration, false, t => material.SetColor(property, Color.Lerp(a, endValue, Tween.OutQuad(t))), null);
        }

        public static int DOKill(this Material material) {
            return DOTween.KillWhere(t => ReferenceEquals(t.Target, material));
        }

        public static int DOKill(this Transform transform) {
            return DOTween.KillWhere(t => ReferenceEquals(t.Target, transform));
        }

        // Shakes the scale about its current value: out to +punch, then back and forth (each swing smaller,
        // the negative ones scaled by elasticity) over vibrato swings per second, ending where it started.
        public static Tween DOPunchScale(this Transform transform, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1) {
            Vector3 start = transform.localScale;
            int n = Math.Max(2, (int)(vibrato * duration));
            float[] w = new float[n];
            for (int i = 0; i < n - 1; i++)
                w[i] = (1f - (float)i / n) * (i % 2 == 0 ? 1f : -Mathf.Clamp01(elasticity));
            return DOTween.Add(transform, duration, false, t => {
                float s = t * n;
                int k = Math.Min((int)s, n - 1);
                float prev = k == 0 ? 0f : w[k - 1];
                transform.localScale = start + punch * (t >= 1f ? 0f : prev + (w[k] - prev) * (s - k));
            }, null);
        }

        public static Tween DORotateQuaternion(this Transform transform, Quaternion endValue, float duration) {
            Quaternion start = transform.rotation;
            return DOTween.Add(transform, duration, false,
                t => transform.rotation = Quaternion.Slerp(start, endValue, Tween.OutQuad(t)), null);
        }
    }
}
