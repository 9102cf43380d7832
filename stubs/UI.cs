// Stand-ins for uGUI (UnityEngine.UI, UnityEngine.Events), TextMeshPro (TMPro) and DOTween
// (DG.Tweening): the members the game's scripts call. Tweens run over the frames the host steps.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private Action _calls;
        public void AddListener(Action call) => _calls += call;
        public void Invoke() => _calls?.Invoke();
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public UnityEvent onClick { get; } = new();
    }
}

namespace TMPro
{
    /// <summary>
    /// Concrete here; in TextMeshPro TMP_Text is abstract, so adding it directly works only in this
    /// stub.
    /// </summary>
    public class TMP_Text : MonoBehaviour
    {
        public string text;
    }

    public class TMP_InputField : MonoBehaviour
    {
        public string text = "";
    }
}

namespace DG.Tweening
{
    public enum Ease
    {
        Linear,
        OutBack
    }

    public class Tweener
    {
        private static readonly List<Tweener> _running = new();
        private readonly Transform _target;
        private readonly Vector3 _from, _to;
        private readonly float _duration;
        private float _elapsed;
        /// <summary>
        /// With no SetEase a tween runs linearly here, whereas DOTween's default ease is OutQuad.
        /// </summary>
        private Ease _ease;

        internal Tweener(Transform target, Vector3 to, float duration)
        {
            _target = target;
            _from = target.localScale;
            _to = to;
            _duration = duration;
            _running.Add(this);
        }

        public Tweener SetEase(Ease ease)
        {
            _ease = ease;
            return this;
        }

        internal static void Tick()
        {
            foreach (var tween in _running.ToList())
            {
                tween._elapsed += Time.deltaTime;
                float p = Math.Min(tween._elapsed / tween._duration, 1);
                if (tween._ease == Ease.OutBack)
                {
                    p = 1 + 2.70158f * MathF.Pow(p - 1, 3) + 1.70158f * MathF.Pow(p - 1, 2);
                }
                tween._target.localScale = tween._from + (tween._to - tween._from) * p;
                if (tween._elapsed >= tween._duration)
                {
                    _running.Remove(tween);
                }
            }
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) => new(target, endValue, duration);
    }
}
