// Stand-in for DOTween: only the punch of a rotation, driven by the stand-in's frame loop; no part
// of the game.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public class Tween
    {
        internal Transform target;
        internal bool independentUpdate, killed;
        internal float duration, elapsed, elasticity;
        internal int vibrato;
        internal Quaternion start;
        internal Vector3 punch;

        /// <summary>A shake that decays to nothing; swings back are scaled by elasticity.</summary>
        internal void Apply(float progress)
        {
            float wave = Mathf.Sin(progress * vibrato * Mathf.PI) * (1f - progress);
            if (wave < 0f) wave *= elasticity;
            target.localRotation = start * Quaternion.Euler(punch * wave);
        }
    }

    public sealed class Tweener : Tween { }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();

        internal static void Reset() => tweens.Clear();
        internal static void Add(Tween tween) => tweens.Add(tween);

        internal static void Step(float deltaTime, float unscaledDeltaTime)
        {
            foreach (Tween t in tweens.ToList())
            {
                if (t.target == null) { t.killed = true; continue; }
                t.elapsed += t.independentUpdate ? unscaledDeltaTime : deltaTime;
                if (t.elapsed < t.duration) t.Apply(t.elapsed / t.duration);
                else { t.target.localRotation = t.start; t.killed = true; }
            }
            tweens.RemoveAll(t => t.killed);
        }

        /// <summary>Stops the target's tweens; complete jumps them to their end first.</summary>
        internal static int Kill(Transform target, bool complete)
        {
            var mine = tweens.Where(t => t.target == target).ToList();
            foreach (Tween t in mine)
            {
                if (complete) t.target.localRotation = t.start;
                t.killed = true;
            }
            tweens.RemoveAll(t => t.killed);
            return mine.Count;
        }
    }

    public static class ShortcutExtensions
    {
        /// <summary>
        /// This stub finds tweens by the component's Transform, so calling it on any component of
        /// an object kills that object's rotation punches. In DOTween the component itself is the
        /// id, so only tweens made on that same component are killed.
        /// </summary>
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target.transform, complete);

        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            var tween = new Tweener
            {
                target = target, start = target.localRotation, punch = punch,
                duration = duration, vibrato = vibrato, elasticity = elasticity
            };
            DOTween.Add(tween);
            return tween;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetUpdate<T>(this T tween, bool isIndependentUpdate) where T : Tween
        {
            tween.independentUpdate = isIndependentUpdate;
            return tween;
        }
    }
}
