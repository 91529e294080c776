// Stand-in for the Unity engine's small services (Unity is not available here): Time, Debug, Gizmos, Application,
// SystemInfo, attributes, scenes and the low-level player loop.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// Both are a fixed 0.02 seconds, unlike Unity, where deltaTime is the measured time of the
        /// last frame and fixedDeltaTime can be set.
        /// </summary>
        public static float deltaTime => 0.02f;
        public static float fixedDeltaTime => 0.02f;
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        private static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            Console.WriteLine($"[{type}] {text}");
            // Subscribers get an empty stack trace here, while Unity passes the real one.
            Application.Raise(text, type);
        }
        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception e) => Write(LogType.Exception, e);
        /// <summary>
        /// The duration is ignored and nothing is drawn; the line is only appended to
        /// Gizmos.Recorded.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0) => Gizmos.Recorded.Add($"DebugLine {start} {end} {color}");
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0) => DrawLine(start, start + dir, color, duration);
    }

    /// <summary>Records what it is asked to draw in <see cref="Recorded"/>; nothing is drawn.</summary>
    public static class Gizmos
    {
        public static readonly List<string> Recorded = new List<string>();
        public static Color color = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) => Recorded.Add($"Line {from} {to} {color}");
        public static void DrawRay(Vector3 from, Vector3 direction) => Recorded.Add($"Ray {from} {direction} {color}");
        public static void DrawSphere(Vector3 center, float radius) => Recorded.Add($"Sphere {center} {radius} {color}");
        public static void DrawWireSphere(Vector3 center, float radius) => Recorded.Add($"WireSphere {center} {radius} {color}");
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void Raise(string text, LogType type) => logMessageReceived?.Invoke(text, "", type);
        /// <summary>
        /// Fixed values here; Unity reports the real play and editor state.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isEditor => false;
    }

    public static class SystemInfo
    {
        public static Rendering.GraphicsDeviceType graphicsDeviceType =>
            Engine.Args.Contains("-batchmode") || Engine.Args.Contains("-nographics") ? Rendering.GraphicsDeviceType.Null : Rendering.GraphicsDeviceType.Vulkan;
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeReference : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute(int minLines, int maxLines) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteAlways : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string fileName, menuName; }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type type) { m_Type0 = type; }
        public RequireComponent(Type type, Type type2) { m_Type0 = type; m_Type1 = type2; }
        public RequireComponent(Type type, Type type2, Type type3) { m_Type0 = type; m_Type1 = type2; m_Type2 = type3; }
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Null = 4, Vulkan = 21 }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public GameObject[] GetRootGameObjects() => Engine.objects.Where(g => !g.isAsset && g.transform.parent is null).ToArray();
    }

    public static class SceneManager
    {
        private static Scene active = new Scene { name = "Arena" };
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static Scene GetActiveScene() => active;

        /// <summary>Unloads the scene's objects, builds the named scene through the start's scene builder and raises sceneLoaded.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // The whole load runs within this call, whereas Unity finishes a LoadScene in the next
            // frame.
            if (mode == LoadSceneMode.Single)
                foreach (var go in active.GetRootGameObjects()) Engine.DestroyNow(go);
            active = new Scene { name = sceneName };
            Engine.SceneBuilder?.Invoke(sceneName);
            sceneLoaded?.Invoke(active, mode);
        }
    }
}

namespace UnityEngine.LowLevel
{
    public struct PlayerLoopSystem
    {
        public delegate void UpdateFunction();
        public Type type;
        public PlayerLoopSystem[] subSystemList;
        public UpdateFunction updateDelegate;
    }

    public static class PlayerLoop
    {
        internal static PlayerLoopSystem current;
        /// <summary>
        /// Gives an empty system with no subsystems, unlike Unity, which returns its full default
        /// loop.
        /// </summary>
        public static PlayerLoopSystem GetDefaultPlayerLoop() => new PlayerLoopSystem();
        public static void SetPlayerLoop(PlayerLoopSystem loop) => current = loop;
    }
}

// Namespaces the files import and take nothing from.
namespace UnityEngine.AI { public sealed class NavMeshStandIn { } }
namespace UnityEngine.Serialization { public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } } }
namespace UnityEngine.Rendering.VirtualTexturing { public sealed class VirtualTexturingStandIn { } }
