// The start: builds the scene, runs the frame loop in real time and turns the host commands read
// from standard input into the player's touches (see the README). Usage: Example.exe [address] [port]
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Holds the real-time clock and the command interpreter. The frame loop, the Wait command and
/// every command run on the main thread, so scene objects are only touched there.
/// </summary>
public static class Host
{
    /// <summary>
    /// Started when the class is first used. Frame and Wait both measure real time from it.
    /// </summary>
    static readonly Stopwatch clock = Stopwatch.StartNew();
    /// <summary>
    /// Clock time of the previous frame. It starts at 0, so the first Frame after Build steps by
    /// the time Build took, capped at 0.1 s.
    /// </summary>
    static double last;

    public static void Main(string[] args)
    {
        Scene.Build(args.Length > 0 ? args[0] : "127.0.0.1", args.Length > 1 ? int.Parse(args[1]) : 26810);
        // Runs one frame before any input is read.
        Frame();
        var lines = new BlockingCollection<string>();
        // Reads standard input on a background thread, so a blocked ReadLine never stalls the
        // frames and never keeps the process alive. At end of input it calls CompleteAdding, so
        // IsCompleted turns true once the queued lines are used up.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();
        // Handles at most one command per pass. TryTake waits up to 20 ms, so with no input the
        // game still steps about every 20 ms.
        while (!lines.IsCompleted)
        {
            if (lines.TryTake(out var command, 20)) Execute(command);
            Frame();
        }
        // Runs only after input has ended and every queued command has been handled.
        Engine.Reset();
    }

    // One frame of the length of the real time since the last one.
    static void Frame()
    {
        double now = clock.Elapsed.TotalSeconds;
        // Clamps the step to 0.001–0.1 s. A 0.5 s stall becomes one 0.1 s step, so game time falls
        // behind real time rather than jumping. Two frames in the same instant still advance 0.001
        // s.
        Engine.Step((float)Math.Min(Math.Max(now - last, 0.001), 0.1));
        last = now;
    }

    /// <summary>
    /// Steps frames about every 10 ms until the given real seconds pass. The main loop is blocked
    /// meanwhile, so later commands wait in the queue. A zero or negative time runs no frame.
    /// </summary>
    public static void Wait(float seconds)
    {
        double end = clock.Elapsed.TotalSeconds + seconds;
        while (clock.Elapsed.TotalSeconds < end)
        {
            Thread.Sleep(10);
            Frame();
        }
    }

    /// <summary>
    /// Searches each root in the order of Scene.Roots and returns the first match, or null.
    /// Inactive objects and prefabs are in Roots too, so a prefab can answer a name before a scene
    /// object.
    /// </summary>
    static GameObject Find(string name) =>
        Scene.Roots.Select(r => Find(r.transform, name)).FirstOrDefault(t => t != null)?.gameObject;

    /// <summary>
    /// Depth-first and pre-order: an object is checked before its children, and an earlier child's
    /// subtree before later siblings.
    /// </summary>
    static Transform Find(Transform t, string name)
    {
        if (t.name == name) return t;
        for (int i = 0; i < t.childCount; i++)
        {
            var found = Find(t.GetChild(i), name);
            if (found != null) return found;
        }
        return null;
    }

    /// <summary>
    /// Strings pass unchanged and enums parse by name. Anything else goes through Convert with the
    /// invariant culture, so "1.5" gives 1.5 whatever the machine's locale.
    /// </summary>
    static object Parse(string text, Type type) =>
        type == typeof(string) ? text : type.IsEnum ? Enum.Parse(type, text) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);

    /// <summary>
    /// Only position and delta are filled; the stick and look handlers read nothing else from it.
    /// </summary>
    static PointerEventData Touch(Vector2 position, Vector2 delta) => new PointerEventData { position = position, delta = delta };

    public static void Execute(string line)
    {
        // Splits only at the first space. The rest keeps its inner spaces for keyboard text, set
        // values and method arguments.
        var words = line.Trim().Split(new[] { ' ' }, 2);
        var rest = words.Length > 1 ? words[1] : "";
        // A word that is not a number becomes 0 rather than an error: "stick 1 x" gives [1, 0].
        // Too few numbers throw IndexOutOfRangeException, which the general catch prints.
        var numbers = rest.Split(' ').Where(w => w != "").Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : 0f).ToArray();
        try
        {
            switch (words[0])
            {
                // A blank line does nothing, but the loop still runs a frame after it.
                case "":
                    break;
                case "show":
                    Console.Write(Show());
                    break;
                case "wait":
                    Wait(numbers[0]);
                    break;
                case "keyboard":
                    TouchScreenKeyboard.Finish(rest);
                    break;
                case "stick":
                    var stick = Scene.Main.JoyBack.GetComponent<JoyStick>();
                    // Exactly "0 0" releases the stick. Other values drag to the stick's position
                    // plus 110 units per unit: "stick 0.5 -1" drags 55 right and 110 down.
                    if (numbers[0] == 0 && numbers[1] == 0) stick.OnPointerUp(Touch(default, default));
                    else stick.OnDrag(Touch((Vector2)Scene.Main.JoyBack.transform.position + new Vector2(numbers[0], numbers[1]) * 110f, default));
                    break;
                case "look":
                    // The two numbers are sent as the drag delta, not a position.
                    Find("CameraArea").GetComponent<UIRotate>().OnDrag(Touch(default, new Vector2(numbers[0], numbers[1])));
                    break;
                case "set":
                    // Form: object, Component.member, value, e.g. "set Crate Rigidbody.isKinematic
                    // true". The object is found with Find, and the component by its short type
                    // name. A missing value becomes "", which only a string member accepts.
                    var parts = rest.Split(new[] { ' ' }, 3);
                    var names = parts[1].Split('.');
                    var target = Find(parts[0]) ?? throw new ArgumentException("no object " + parts[0]);
                    var component = target.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == names[0]) ?? throw new ArgumentException("no " + names[0] + " on " + parts[0]);
                    var member = component.GetType().GetMember(names[1]).FirstOrDefault() ?? throw new ArgumentException("no member " + parts[1]);
                    var value = parts.Length > 2 ? parts[2] : "";
                    if (member is FieldInfo f) f.SetValue(component, Parse(value, f.FieldType));
                    else ((PropertyInfo)member).SetValue(component, Parse(value, ((PropertyInfo)member).PropertyType));
                    break;
                default:
                    // Any other word must name a public method of Main, invoked on Scene.Main. A
                    // method with no parameters gets no argument; otherwise the whole rest is
                    // parsed to its first parameter's type.
                    var method = typeof(Main).GetMethod(words[0]) ?? throw new ArgumentException("no command " + words[0]);
                    var p = method.GetParameters();
                    method.Invoke(Scene.Main, p.Length == 0 ? null : new[] { Parse(rest, p[0].ParameterType) });
                    break;
            }
        }
        catch (TargetInvocationException e)
        {
            // Exceptions thrown inside an invoked method arrive wrapped. Only the inner type,
            // message and first stack line are printed.
            Console.WriteLine(e.InnerException.GetType().Name + ": " + e.InnerException.Message + "\n" + e.InnerException.StackTrace?.Split('\n')[0]);
        }
        catch (Exception e)
        {
            // Unknown commands, bad arguments and missing objects all end here. The line is echoed
            // and the loop goes on.
            Console.WriteLine("error in '" + line + "': " + e.Message);
        }
    }

    // The screen as text: the active interface and its texts, then what the cameras show.
    public static string Show()
    {
        // Time.time is the game's clock, which can lag real time because of the clamp in Frame.
        var s = new StringBuilder("--- screen at " + Time.time.ToString("F1") + " s ---\n");
        // Only the first object named Canvas is walked.
        Panels(Find("Canvas").transform, 0, s);
        var m = Scene.Main;
        s.Append("health " + global::Main.HP + ", money " + global::Main.MoneyLerp + "\n");
        // Lists each distinct sound once, then clears the list, so each report covers only what
        // was heard since the previous show.
        s.Append("sounds: " + string.Join(", ", AudioSource.Heard.Distinct()) + "\n");
        AudioSource.Heard.Clear();
        var cam = Camera.main;
        s.Append("camera: " + (cam == null ? "shop or scope" : cam.name + " at " + cam.transform.position) + "\n");
        var me = global::Main.mPlayer;
        if (me != null)
            s.Append("player: " + me.name + " at " + me.transform.position + (me.Dead ? " dead" : "") + (me.hasWeapon ? " holding " + me.Weapon.name : "") + "\n");
        if (m.mCar != null)
            s.Append("vehicle: " + m.mCar.name + " at " + m.mCar.transform.position + (m.inCar ? " (in it)" : "") + "\n");
        // Tags with empty text are left out.
        foreach (var n in UnityEngine.Object.FindObjectsOfType<Name>())
            if (n.mMesh != null && n.mMesh.text != "")
                s.Append("name tag \"" + n.mMesh.text + "\" over " + n.name + " at " + n.transform.position + "\n");
        if (me != null) s.Append("player turn " + me.transform.eulerAngles + "\n");
        if (m.mCar != null) s.Append("vehicle turn " + m.mCar.transform.eulerAngles + "\n");
        // Fallout objects are reported as held while their Rigidbody is kinematic, and as loose
        // otherwise.
        foreach (var c in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Where(c => c is BetterRotate || c is Mover || c is Rotor || c is Fallout))
            s.Append(c.GetType().Name + " " + c.name + " at " + c.transform.position + " turn " + c.transform.eulerAngles +
                     (c is Fallout ? (c.GetComponent<Rigidbody>().isKinematic ? " held" : " loose") : "") + "\n");
        if (me != null && me.hasWeapon) s.Append("muzzle flash " + (me.MuzzleFlash.activeSelf ? "lit" : "dark") + "\n");
        if (UIRotate.ScopedIn)
        {
            var aim = m.ScopeCam.transform;
            // The ray has no length limit. The name and point of the first collider hit are added
            // only when something is hit.
            s.Append("scope aims along " + aim.forward + (Physics.Raycast(new Ray(aim.position, aim.forward), out var hit) ? " at " + hit.transform.name + " " + hit.point : "") + "\n");
        }
        foreach (var e in UnityEngine.Object.FindObjectsOfType<DeadParticle>())
            s.Append("effect " + e.name + " at " + e.transform.position + "\n");
        foreach (var lod in UnityEngine.Object.FindObjectsOfType<FakeLOD>())
            s.Append("hidden by FakeLOD: " + string.Join(", ", lod.List.Where(t => !t.gameObject.activeSelf).Select(t => t.name)) + "\n");
        foreach (var fps in UnityEngine.Object.FindObjectsOfType<FPS>())
            s.Append("FPS text \"" + fps.mText.text + "\"\n");
        // Meshes with no vertices are skipped.
        foreach (var f in UnityEngine.Object.FindObjectsOfType<MeshFilter>().Where(f => f.sharedMesh != null && f.sharedMesh.vertices.Length > 0))
        {
            // Prefixes only the topmost ancestor's name, not the full path: Wheel0 under Car0
            // prints as "Car0/Wheel0", and a root mesh prints by its own name.
            var root = f.transform;
            while (root.parent != null) root = root.parent;
            s.Append("mesh " + (root != f.transform ? root.name + "/" : "") + f.name + ": " + f.sharedMesh.vertices.Length + " vertices, materials " +
                     string.Join(", ", f.GetComponent<Renderer>().sharedMaterials.Select(x => x?.name)) + (f.GetComponent<Collider>() != null ? ", with collider" : "") + "\n");
        }
        return s.ToString();
    }

    /// <summary>
    /// An inactive object is skipped together with its whole subtree, so a hidden panel's children
    /// never print, even if active themselves. Each level indents two more spaces.
    /// </summary>
    static void Panels(Transform t, int depth, StringBuilder s)
    {
        if (!t.gameObject.activeSelf) return;
        s.Append(new string(' ', depth * 2) + t.name);
        var text = t.GetComponent<Text>();
        // Line breaks become " | " so each object stays on one line. Only exact pure green and
        // pure red are named.
        if (text != null) s.Append(": " + text.text.Replace("\n", " | ") + (text.color == Color.green ? " (green)" : text.color == Color.red ? " (red)" : ""));
        var image = t.GetComponent<Image>();
        // A partly filled image shows as a percentage, e.g. a fill of 0.456 prints "(46%)". A full
        // image prints nothing.
        if (image != null && image.fillAmount < 1f) s.Append(" (" + Math.Round(image.fillAmount * 100f) + "%)");
        var slider = t.GetComponent<Slider>();
        if (slider != null) s.Append(" = " + slider.value);
        var field = t.GetComponent<InputField>();
        if (field != null) s.Append(" = \"" + field.text + "\"");
        s.Append("\n");
        for (int i = 0; i < t.childCount; i++) Panels(t.GetChild(i), depth + 1, s);
    }
}
