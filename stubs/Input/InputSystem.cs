// Stand-in for the Input System package (Unity engine not available here): PlayerInput and its actions asset, whose actions raise started/performed/canceled from the start's keyboard.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        [SerializeField] private InputActionAsset asset;
        [NonSerialized] private InputActionAsset own;

        /// <summary>This player's own copy of the asset, every action enabled (players never share handlers).</summary>
        public InputActionAsset actions
        {
            get
            {
                if (own is null && asset is not null) own = asset.EnabledCopy();
                return own;
            }
            set { asset = value; own = null; }
        }
    }

    public class InputActionAsset : ScriptableObject
    {
        internal readonly List<InputAction> actionList = new List<InputAction>();

        public InputAction this[string actionNameOrId] =>
            actionList.Find(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase))
            ?? throw new KeyNotFoundException($"Cannot find action '{actionNameOrId}' in '{name}'");

        /// <summary>Reads the actions (name, type) of every map of an .inputactions file.</summary>
        internal static InputActionAsset FromJson(string json)
        {
            var asset = CreateInstance<InputActionAsset>();
            using var doc = JsonDocument.Parse(json);
            if (doc.RootElement.TryGetProperty("name", out var name)) asset.name = name.GetString();
            foreach (var map in doc.RootElement.GetProperty("maps").EnumerateArray())
                foreach (var a in map.GetProperty("actions").EnumerateArray())
                    asset.actionList.Add(new InputAction(a.GetProperty("name").GetString(),
                        a.TryGetProperty("type", out var type) && type.GetString() == "Value"));
            return asset;
        }

        internal InputActionAsset EnabledCopy()
        {
            var copy = CreateInstance<InputActionAsset>();
            copy.name = name;
            foreach (var a in actionList) copy.actionList.Add(new InputAction(a.name, a.isValue) { enabled = true });
            return copy;
        }
    }

    public class InputAction
    {
        public struct CallbackContext { }

        public readonly string name;
        internal readonly bool isValue;
        [NonSerialized] internal bool enabled;
        [NonSerialized] private Vector2 value;
        [field: NonSerialized] public event Action<CallbackContext> started, performed, canceled;

        internal InputAction(string name, bool isValue) { this.name = name; this.isValue = isValue; }

        public void Enable() => enabled = true;

        /// <summary>Vector2 for a 2D value, float (1 pressed, 0 not) for a button.</summary>
        public TValue ReadValue<TValue>() where TValue : struct =>
            (TValue)(typeof(TValue) == typeof(Vector2) ? (object)value : value.x);

        // A move from zero starts and performs, a change performs, back to zero cancels; a button is 0 or 1.
        internal void Set(Vector2 v)
        {
            if (v == value) return;
            bool wasZero = value == Vector2.zero;
            value = v;
            if (wasZero) { Raise(started); Raise(performed); }
            else if (v == Vector2.zero) Raise(canceled);
            else Raise(performed);
        }

        private void Raise(Action<CallbackContext> handlers)
        {
            if (handlers == null) return;
            foreach (Action<CallbackContext> h in handlers.GetInvocationList())
            {
                try { h(new CallbackContext()); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    /// <summary>
    /// The start's keyboard (driver, not a Unity API): actions moved, pressed and released by name reach every enabled
    /// action of that name of every enabled PlayerInput at the start of the next frame.
    /// </summary>
    public static class Keyboard
    {
        private static readonly List<(string action, Vector2 value)> queue = new List<(string, Vector2)>();
        private static readonly Dictionary<string, Vector2> state = new Dictionary<string, Vector2>(StringComparer.OrdinalIgnoreCase);

        public static void Move(float x, float y) => queue.Add(("Move", new Vector2(x, y)));
        public static void Press(string actionName) => queue.Add((actionName, new Vector2(1, 0)));
        public static void Release(string actionName) => queue.Add((actionName, Vector2.zero));

        internal static void Deliver()
        {
            var events = queue.ToArray();
            queue.Clear();
            foreach (var (action, value) in events)
            {
                state[action] = value;
                foreach (var a in LiveActions()) if (string.Equals(a.name, action, StringComparison.OrdinalIgnoreCase)) a.Set(value);
            }
            // Value actions take up a held control when they come alive (a player spawned while Move is held).
            foreach (var a in LiveActions())
                if (a.isValue && state.TryGetValue(a.name, out var held)) a.Set(held);
        }

        internal static void Reset() { queue.Clear(); state.Clear(); }

        private static List<InputAction> LiveActions()
        {
            var live = new List<InputAction>();
            foreach (var p in Object.FindObjectsByType<PlayerInput>(FindObjectsSortMode.None))
                if (p.enabled && p.actions != null) live.AddRange(p.actions.actionList.FindAll(a => a.enabled));
            return live;
        }
    }
}
