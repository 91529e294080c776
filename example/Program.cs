// The start: plays Unity's part for the game's scenes. It loads a scene (built in code by Scenes, as Unity would load it
// from a scene file), then reads commands from standard input, one a line, and runs the player loop for them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Runs Start once, then treats each line of standard input as one command until ReadLine
    /// returns null at end of input. A failing command prints a message and the loop moves on to
    /// the next line.
    /// </summary>
    public static void Main(string[] args)
    {
        Start(args);
        for (string line; (line = Console.ReadLine()) != null;)
        {
            // GetBaseException walks down to the innermost exception, so an error thrown inside a
            // method run through reflection (the `as` command) prints its own message rather than
            // the TargetInvocationException that wraps it.
            try { Run(line); }
            catch (Exception e) { Console.WriteLine($"cannot {line}: {e.GetBaseException().Message}"); }
        }
    }

    /// <summary>Loads the scene named by --scene (the arena by default), as Unity does at start.</summary>
    public static void Start(params string[] args)
    {
        Engine.Args = args;
        int at = Array.IndexOf(args, "--scene");
        Engine.SceneBuilder = Scenes.Build;
        // With "--scene TestCamera" the word after the flag is loaded. When the flag is absent or
        // is the last argument, "Arena" loads instead.
        SceneManager.LoadScene(at >= 0 && at + 1 < args.Length ? args[at + 1] : "Arena");
    }

    public static void Run(string line)
    {
        // RemoveEmptyEntries makes runs of spaces act as one separator. Blank lines and lines
        // whose first word starts with # do nothing.
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0 || w[0].StartsWith("#")) return;
        // The words from index from onward, joined again with single spaces, so names and texts
        // may contain spaces: "click Join Button" finds the object "Join Button".
        string Rest(int from) => string.Join(" ", w.Skip(from));
        switch (w[0])
        {
            // A missing or non-numeric word throws here, and Main reports it as a failed command.
            case "frames": Engine.Frames(int.Parse(w[1])); break;
            case "move": UnityEngine.InputSystem.Keyboard.Move(F(w[1]), F(w[2])); break;
            case "press": UnityEngine.InputSystem.Keyboard.Press(w[1]); break;
            case "release": UnityEngine.InputSystem.Keyboard.Release(w[1]); break;
            // The key name is matched case-insensitively, so "key space" and "key Space" both give
            // KeyCode.Space.
            case "key": Input.PressKey(Enum.TryParse<KeyCode>(w[1], true, out var key) ? key : throw new ArgumentException("no script reads key " + w[1])); break;
            // The when guard sends "mouse move X Y" here first. Any other mouse line is "mouse
            // WORD BUTTON", where only the word "down" presses and every other word releases.
            case "mouse" when w[1] == "move": Input.MoveMouse(F(w[2]), F(w[3])); break;
            case "mouse": Input.SetMouseButton(int.Parse(w[2]), w[1] == "down"); break;
            case "type": Get<TMP_InputField>(Find(w[1])).text = Rest(2); break;
            case "click": Get<Button>(Find(Rest(1))).onClick.Invoke(); break;
            case "connect":
                ulong id = Network.ConnectRemoteClient();
                // Whether the new id appears in ConnectedClients decides between "connected" and
                // "refused".
                Console.WriteLine((Network.ConnectedClients.ContainsKey(id) ? "connected client " : "refused client ") + id);
                break;
            case "disconnect": Network.DisconnectClient(ulong.Parse(w[1])); break;
            // as CLIENT OBJECT COMPONENT METHOD ARGS… calls the method while acting as that
            // client.
            case "as": Network.RunAsClient(ulong.Parse(w[1]), () => CallMethod(Find(w[2]), w[3], w[4], w.Skip(5).ToArray())); break;
            // write CLIENT OBJECT COMPONENT FIELD VALUE… sets the Value of the variable held in
            // that field while acting as that client.
            case "write": Network.RunAsClient(ulong.Parse(w[1]), () => WriteVariable(Find(w[2]), w[3], w[4], w.Skip(5).ToArray())); break;
            case "set": SetField(Find(w[1]), w[2], w[3], Rest(4)); break;
            case "gizmos": foreach (var gizmo in Gizmos.Recorded) Console.WriteLine(gizmo); break;
            // Only roots without HideInHierarchy are printed; Show skips hidden children in the
            // same way.
            case "show": foreach (var root in SceneRoots().Where(r => (r.hideFlags & HideFlags.HideInHierarchy) == 0)) Show(root.transform, ""); break;
            case "inspect": Inspect(Find(Rest(1))); break;
            default:
                // Words this switch does not know go to TileMapScene.Command, and its false return
                // means nothing handled them.
                if (!TileMapScene.Command(w)) Console.WriteLine("unknown command: " + line);
                break;
        }
    }

    /// <summary>
    /// InvariantCulture makes "0.5" parse the same whatever the machine's locale.
    /// </summary>
    private static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>
    /// Includes inactive objects, because the true argument searches them too. When several objects
    /// share a name, the first in hierarchy order wins.
    /// </summary>
    private static GameObject Find(string name) =>
        SceneRoots().SelectMany(r => r.GetComponentsInChildren<Transform>(true)).Select(t => t.gameObject).FirstOrDefault(g => g.name == name)
        ?? throw new ArgumentException("no object named " + name);

    // The hierarchy's roots, inactive ones too.
    private static GameObject[] SceneRoots() => SceneManager.GetActiveScene().GetRootGameObjects();

    private static NetworkManager Network => NetworkManager.Singleton ?? throw new InvalidOperationException("no NetworkManager in this scene");

    private static T Get<T>(GameObject go) where T : Component => go.GetComponent<T>() ?? throw new ArgumentException($"{go.name} has no {typeof(T).Name}");

    // go's component of the type named.
    private static Component Part(GameObject go, string component) =>
        go.GetComponents<Component>().FirstOrDefault(x => x.GetType().Name == component) ?? throw new ArgumentException($"{go.name} has no {component}");

    // A field of o's type or of a base type, private ones included.
    internal static FieldInfo FieldOf(object o, string field)
    {
        // Each level is searched with DeclaredOnly while the loop climbs through base types. This
        // finds private fields declared on a base class, which a single lookup on the derived type
        // would miss. The most derived match wins.
        for (var t = o.GetType(); t != null; t = t.BaseType)
            if (t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is FieldInfo f) return f;
        throw new ArgumentException($"{o.GetType().Name} has no field {field}");
    }

    // Runs a component's method with arguments parsed to its parameter types (a ServerRpc, as the client given to `as`).
    private static void CallMethod(GameObject go, string component, string method, string[] args)
    {
        var c = Part(go, component);
        // Overloads are not told apart: the first method with that name is used. First throws when
        // the component has no such method.
        var m = c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).First(x => x.Name == method);
        var ps = m.GetParameters();
        // Missing trailing arguments take the parameter's default value, and words beyond the
        // parameter count are ignored.
        m.Invoke(c, ps.Select((p, i) => i < args.Length ? Parse(args[i], p.ParameterType) : p.DefaultValue).ToArray());
    }

    private static void WriteVariable(GameObject go, string component, string field, string[] args)
    {
        var c = Part(go, component);
        object variable = FieldOf(c, field).GetValue(c);
        var value = variable.GetType().GetProperty("Value");
        // The argument words are joined again, so a Vector3 value can be given as three words.
        value.SetValue(variable, Parse(string.Join(" ", args), value.PropertyType));
    }

    // The Inspector's edit in play: a field of a component set to value.
    private static void SetField(GameObject go, string component, string field, string value)
    {
        var c = Part(go, component);
        var f = FieldOf(c, field);
        f.SetValue(c, Parse(value, f.FieldType));
    }

    /// <summary>
    /// The checks run in order: enum, string, Vector3 as three floats, a type with an implicit
    /// conversion from string, a struct written as FIELD=VALUE pairs, and last Convert.ChangeType.
    /// </summary>
    private static object Parse(string s, Type t)
    {
        if (t.IsEnum) return Enum.Parse(t, s);
        if (t == typeof(string)) return s;
        if (t == typeof(Vector3)) { var v = s.Split(' ').Select(F).ToArray(); return new Vector3(v[0], v[1], v[2]); }
        if (t.GetMethod("op_Implicit", new[] { typeof(string) }) is MethodInfo fromString) return fromString.Invoke(null, new object[] { s });
        if (s.Contains('=')) // a struct, as FIELD=VALUE pairs
        {
            // The struct is boxed here, so the SetValue calls below change this same box, which is
            // then returned. Example: "x=1 y=2" fills public fields x and y, each parsed by its
            // own type.
            object value = Activator.CreateInstance(t);
            // Split with a limit of 2 keeps any later '=' inside the value. A value cannot hold a
            // space, because spaces separate the pairs.
            foreach (var pair in s.Split(' ').Select(p => p.Split('=', 2)))
                t.GetField(pair[0]).SetValue(value, Parse(pair[1], t.GetField(pair[0]).FieldType));
            return value;
        }
        return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
    }

    // The hierarchy: names, tags, positions, active state, UI texts and highlights.
    private static void Show(Transform t, string indent)
    {
        var go = t.gameObject;
        string extra = string.Concat(go.GetComponents<Component>().Select(c => c switch
        {
            TMP_InputField f => $" input=\"{f.text}\"",
            TMP_Text x => $" text=\"{x.text}\"",
            Text x => $" text=\"{x.text}\"",
            Outline o => o.enabled ? " outline=on" : "",
            _ => ""
        }));
        // Prints a line such as "Crate [Untagged] (position) (inactive) text="…"", with children
        // indented two spaces per level.
        Console.WriteLine($"{indent}{go.name} [{go.tag}] {t.position}{(go.activeSelf ? "" : " (inactive)")}{extra}");
        foreach (Transform child in t)
            if ((child.gameObject.hideFlags & HideFlags.HideInHierarchy) == 0) Show(child, indent + "  ");
    }

    // The Inspector: each component's serialized fields, or an engine component's public state (the header is the Transform's).
    private static void Inspect(GameObject go)
    {
        Console.WriteLine($"{go.name} [{go.tag}] position {go.transform.position} euler {go.transform.eulerAngles}");
        foreach (var c in go.GetComponents<Component>())
        {
            Console.WriteLine("  " + c.GetType().Name + (c is Behaviour b && !b.enabled ? " (disabled)" : ""));
            // The Transform's fields are skipped because the header line already shows its
            // position and rotation.
            if (!(c is Transform))
                foreach (var (name, value) in State(c)) Console.WriteLine($"    {name}: {Describe(value)}");
        }
    }

    /// <summary>
    /// Types from this assembly are treated as engine types, and all other types as game scripts.
    /// </summary>
    private static readonly Assembly engine = typeof(Component).Assembly;

    // A script's serialized fields; an engine type's public fields and properties, less those every object has.
    private static IEnumerable<(string, object)> State(object o)
    {
        const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        if (o.GetType().Assembly == engine)
            return o.GetType().GetMembers(BindingFlags.Instance | BindingFlags.Public)
                .Where(m => !m.DeclaringType.IsAssignableFrom(typeof(MonoBehaviour)) && (m is FieldInfo || m is PropertyInfo p && p.GetIndexParameters().Length == 0))
                .Select(m => (m.Name, m is FieldInfo f ? f.GetValue(o) : ((PropertyInfo)m).GetValue(o))).Where(p => !(p.Item2 is Delegate));
        var fields = new List<(string, object)>();
        // The walk stops at the first engine base type, so fields inherited from MonoBehaviour and
        // above never show.
        for (var t = o.GetType(); t != null && t.Assembly != engine; t = t.BaseType)
            foreach (var f in t.GetFields(all))
                if ((f.IsPublic && !f.IsNotSerialized || f.GetCustomAttribute<SerializeField>() != null || f.FieldType.Name.StartsWith("NetworkVariable")) && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                    fields.Add((f.Name, f.GetValue(o)));
        return fields;
    }

    /// <summary>
    /// The order of the cases matters. string is caught before IEnumerable, which would otherwise
    /// print it as a list of characters. Destroyed Unity objects test false and print "null".
    /// </summary>
    private static string Describe(object v) => v switch
    {
        null => "null",
        Sprite s => s ? $"{s.texture.name} {s.rect}" : "null", // the frame: its sheet and its rect in it
        ScriptableObject o when o && o.GetType().Assembly == engine => o.GetType().Name + " " + Braced(o), // an engine asset the Inspector shows inline (a volume's profile)
        UnityEngine.Object o => o ? o.name : "null",
        string s => s,
        IEnumerable e => "[" + string.Join(", ", e.Cast<object>().Select(Describe)) + "]",
        _ when v.GetType().Name.StartsWith("NetworkVariable") => Describe(v.GetType().GetProperty("Value").GetValue(v)),
        _ when v.GetType().Assembly == engine && v.GetType().IsClass => Braced(v), // an engine value holder (a volume parameter)
        _ => v.ToString()
    };

    /// <summary>
    /// Recurses through State and Describe, so nested engine holders print as nested braces.
    /// </summary>
    private static string Braced(object o) => "{" + string.Join(", ", State(o).Select(p => $"{p.Item1}: {Describe(p.Item2)}")) + "}";
}
