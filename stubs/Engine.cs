// Stand-in for Unity's small engine types (Time, attributes, yield instructions, Debug, Gizmos,
// Camera, Animator, AudioClip, Resources): plain code written from what the game calls; no part of
// the game.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; }
        public static float timeScale { get; set; }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = 0f;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        public DefaultExecutionOrder(int order) { this.order = order; }
        public int order { get; }
    }

    /// <summary>
    /// This stub drops the type, so it cannot add the required component the way Unity does when
    /// the attribute's class is added to an object.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute { public RequireComponent(Type type) { } }

    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad, AfterAssembliesLoaded, BeforeSplashScreen, SubsystemRegistration }

    /// <summary>The stand-in runs these at its start and at every StandIn.Reset.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { }
    }

    public class YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class WaitForSecondsRealtime
    {
        public WaitForSecondsRealtime(float time) { seconds = time; }
        public float seconds { get; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public static class Resources
    {
        /// <summary>
        /// This stub returns an operation that is already done, unlike Unity, where unloading runs
        /// over later frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true };
    }

    public static class Debug
    {
        /// <summary>
        /// Both write only the message to standard error, unlike Unity, which logs them to its
        /// console with their log type and a stack trace.
        /// </summary>
        public static void LogWarning(object message) => Console.Error.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    /// <summary>Gizmos draw nothing: there is no editor view.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
    }

    public sealed class Camera : Behaviour
    {
        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main => StandIn.Find<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera");
    }

    public sealed class AudioClip : Object { }

    /// <summary>Holds only the parameter names of an animator controller.</summary>
    public sealed class RuntimeAnimatorController : Object
    {
        public RuntimeAnimatorController(params string[] parameterNames) { this.parameterNames = parameterNames; }
        internal readonly string[] parameterNames;
    }

    public sealed class AnimatorControllerParameter
    {
        public string name { get; internal set; }
    }

    /// <summary>Plays nothing; it records the triggers set on it.</summary>
    public sealed class Animator : Behaviour
    {
        List<string> triggers = new List<string>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public IReadOnlyList<string> Triggers => triggers;

        public AnimatorControllerParameter[] parameters =>
            (runtimeAnimatorController?.parameterNames ?? Array.Empty<string>())
            .Select(n => new AnimatorControllerParameter { name = n }).ToArray();

        public void SetTrigger(string name) => triggers.Add(name);

        internal override Component CloneComponent()
        {
            var copy = (Animator)base.CloneComponent();
            copy.triggers = new List<string>();
            return copy;
        }
    }
}
