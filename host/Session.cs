// One run of the game as the Unity player would start it, driven by the host's commands (DESIGN.md "The host's input").
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    public class Session
    {
        readonly string saveDir;
        TextWriter output = Console.Out;
        bool started;

        public Session(string saveDir)
        {
            this.saveDir = Path.GetFullPath(saveDir ?? "save");
            reset();
        }

        // Resets the engine and the game's static state (singletons' Instance, SystemManager.initialized, TextManager.language ...)
        // to what a fresh process holds: the values right after the classes' static initialisers, taken once.
        static System.Collections.Generic.Dictionary<FieldInfo, object> initial;
        static void reset()
        {
            Engine.reset();
            Debug.unityLogger.logEnabled = true;
            Joystick.hostPosition = Vector2.zero;
            if (initial == null)
            {
                initial = new System.Collections.Generic.Dictionary<FieldInfo, object>();
                foreach (var t in Scenes.game.GetTypes().Where(t => !t.ContainsGenericParameters && !t.IsDefined(typeof(CompilerGeneratedAttribute)))
                             .SelectMany(t => closedBases(t).Prepend(t)).Distinct())
                {
                    try { RuntimeHelpers.RunClassConstructor(t.TypeHandle); } catch (TypeInitializationException) { continue; }
                    foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsInitOnly && !f.IsLiteral) initial[f] = f.GetValue(null) is Array a ? a.Clone() : f.GetValue(null);
                }
            }
            foreach (var (f, v) in initial) f.SetValue(null, v is Array a ? a.Clone() : v);
        }

        // Constructed generic base classes of the game (Singleton<SystemManager> ...), whose statics are their own.
        static System.Collections.Generic.IEnumerable<Type> closedBases(Type t)
        {
            for (var b = t.BaseType; b != null; b = b.BaseType)
                if (b.IsConstructedGenericType && b.Assembly == t.Assembly) yield return b;
        }

        // The player's start: RuntimeInitializeOnLoadMethods before the first scene, the Title scene, those after.
        public void start()
        {
            if (started) return;
            started = true;
            Directory.CreateDirectory(saveDir);
            Application.setPersistentDataPath(saveDir);
            Engine.sceneLoader = Scenes.load;
            Scenes.setExecutionOrder();
            Scenes.report = m => { Console.Error.WriteLine(m); if (output != Console.Out) output.WriteLine(m); };
            var inits = Scenes.game.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(x => x.a != null && !x.m.ContainsGenericParameters).ToList();
            bool after(RuntimeInitializeOnLoadMethodAttribute a) => a.loadType == RuntimeInitializeLoadType.AfterSceneLoad;
            foreach (var x in inits.Where(x => !after(x.a))) guard(() => x.m.Invoke(null, null));
            guard(() => SceneManager.LoadScene("Title"));
            foreach (var x in inits.Where(x => after(x.a))) guard(() => x.m.Invoke(null, null));
            reportErrors();
            frame();
        }

        // Runs the commands (one a line) and returns what `show` printed and the error lines.
        public string run(string commands)
        {
            var sw = new StringWriter();
            var old = output;
            output = sw;
            try
            {
                start();
                foreach (var line in commands.Split('\n'))
                    if (!exec(line)) break;
            }
            finally { output = old; }
            return sw.ToString();
        }

        // One command, then one frame. False on `quit`.
        public bool exec(string line)
        {
            var w = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0 || w[0].StartsWith("#")) return true;
            string arg(int i) => w.Length > i ? w[i] : null;
            switch (w[0])
            {
                case "quit": return false;
                case "wait":
                    for (int n = int.TryParse(arg(1), out var k) ? k : 1; n > 1; n--) frame();
                    break;
                case "click": click(arg(1)); break;
                case "text":
                    if (find(arg(1)) is GameObject field && !use<InputField>(field, f => { f.text = arg(2) ?? ""; f.onEndEdit.Invoke(f.text); }))
                        error($"text {arg(1)}: no InputField that takes input");
                    break;
                case "select":
                    if (!float.TryParse(arg(2), NumberStyles.Float, CultureInfo.InvariantCulture, out var v)) { error($"select {arg(1)}: no number"); break; }
                    if (find(arg(1)) is GameObject go && !(use<Dropdown>(go, d => d.value = (int)v) || use<Slider>(go, sl => sl.value = v)))
                        error($"select {arg(1)}: no Dropdown or Slider that takes input");
                    break;
                case "key":
                    var down = arg(2) == "down";
                    if (Enum.TryParse<KeyCode>(arg(1), out var key)) Input.setKey(key, down);
                    else if (arg(1) != null) Input.setButton(arg(1), down);
                    break;
                case "stick":
                    var xy = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1)
                        .Select(a => float.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : 0f).ToArray();
                    Joystick.hostPosition = new Vector2(xy.ElementAtOrDefault(0), xy.ElementAtOrDefault(1));
                    break;
                case "mouse":   // mouse X Y: the left button held at (X, Y) in screen pixels; mouse up: released
                    if (arg(1) == "up") { Input.setMouseButton(0, false); break; }
                    var m = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1)
                        .Select(a => float.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : 0f).ToArray();
                    Input.setMouse(new Vector3(m.ElementAtOrDefault(0), m.ElementAtOrDefault(1), 0));
                    Input.setMouseButton(0, true);
                    break;
                case "show": show(arg(1)); break;
                default: error($"unknown command: {w[0]}"); break;
            }
            frame();
            return true;
        }

        void click(string path)
        {
            if (find(path) is GameObject go && !use<Button>(go, b => b.onClick.Invoke()) && !use<Toggle>(go, t => t.isOn = !t.isOn))
                error($"click {path}: not clickable");
        }

        // Acts on the control T of `go` when a user could reach it (active, interactable); false when there is none.
        bool use<T>(GameObject go, Action<T> act) where T : Selectable
        {
            var c = go.GetComponent<T>();
            if (!c || !c.interactable || !go.activeInHierarchy) return false;
            guard(() => act(c));
            return true;
        }

        // "Root/Child/Grandchild" among the live roots; an active object wins over an inactive one of the same name;
        // "Name#N" picks the N-th child of that name (list items made from one prefab).
        GameObject find(string path)
        {
            var parts = (path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);
            var level = Engine.roots().Where(g => g).ToList();
            GameObject found = null;
            foreach (var p in parts)
            {
                var (name, nth) = p.LastIndexOf('#') is int h && h > 0 && int.TryParse(p.Substring(h + 1), out var n) ? (p.Substring(0, h), n) : (p, 0);
                found = nth > 0 ? level.Where(g => g.name == name).ElementAtOrDefault(nth - 1)   // "Name#2": the second child of that name
                    : level.Where(g => g.name == p).OrderBy(g => g.activeSelf ? 0 : 1).FirstOrDefault();
                if (found == null) { error($"unknown path: {path}"); return null; }
                level = children(found).ToList();
            }
            if (found == null) error($"unknown path: {path}");
            return found;
        }

        static System.Collections.Generic.IEnumerable<GameObject> children(GameObject go)
        {
            var t = go.transform;
            for (int i = 0; i < t.childCount; i++) yield return t.GetChild(i).gameObject;
        }

        // The look at the screen: active objects as an indented tree with their texts and values.
        void show(string path)
        {
            var sb = new StringBuilder();
            if (path == null) foreach (var r in Engine.roots().Where(g => g)) tree(r, 0, sb);
            else if (find(path) is GameObject go) tree(go, 0, sb);
            output.Write(sb.Length > 0 ? sb.ToString() : "(nothing on the screen)\n");
        }

        static void tree(GameObject go, int depth, StringBuilder sb)
        {
            if (!go.activeSelf) return;
            sb.Append(' ', depth * 2).Append(go.name);
            if (go.GetComponent<InputField>() is InputField f && f) sb.Append(" [").Append(f.text).Append(']');
            else if (go.GetComponent<Text>() is Text t && t && !string.IsNullOrEmpty(t.text)) sb.Append(" \"").Append((t.text ?? "").Replace("\n", "\\n")).Append('"');
            if (go.GetComponent<Text>() is Text tx && tx && !string.IsNullOrEmpty(tx.text) && tx.color.a == 0) sb.Append(" (transparent)");
            if (go.GetComponent<Toggle>() is Toggle tg && tg) sb.Append(tg.isOn ? " (on)" : " (off)");
            if (go.GetComponent<Slider>() is Slider s && s) sb.Append(" =").Append(s.value.ToString(CultureInfo.InvariantCulture));
            if (go.GetComponent<Dropdown>() is Dropdown d && d) sb.Append(" =").Append(d.value);
            if (go.GetComponent<Button>() is Button b && b && !b.interactable) sb.Append(" (disabled)");
            sb.Append('\n');
            foreach (var c in children(go)) tree(c, depth + 1, sb);
        }

        void frame()
        {
            bool logging = Debug.unityLogger.logEnabled;
            guard(Engine.step);
            reportErrors(logging);
        }

        // Exceptions that the engine caught in life-cycle calls; it logs them itself unless the game turned logging off.
        int seenErrors;
        void reportErrors(bool logging = true)
        {
            bool printed = logging && Debug.unityLogger.logEnabled;
            while (seenErrors < Engine.errors.Count) print(Engine.errors[seenErrors++], !printed);
        }

        void error(string message) => output.WriteLine(message);

        // Like Unity's console: an exception from game code is printed and the player goes on.
        // run() also returns the first line of it.
        void guard(Action act)
        {
            try { act(); }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                print(e, true);
            }
        }

        void print(Exception e, bool toStderr)
        {
            if (toStderr)
            {
                Console.Error.WriteLine($"{e.GetType().Name}: {e.Message}");
                foreach (var l in (e.StackTrace ?? "").Split('\n').Take(4)) Console.Error.WriteLine(l.TrimEnd());
            }
            if (output != Console.Out) output.WriteLine($"exception {e.GetType().Name}: {e.Message}");
        }
    }
}
