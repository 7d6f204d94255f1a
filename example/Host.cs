// The example host: plays Unity's part. It loads the scene, runs frames and carries out the
// user's actions, one a line, printing the screen on `show` and whenever the top panel changes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using LordaRia.UINavigation;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.XR;

/// <summary>
/// Drives the scene from a script of text actions. `Main` feeds each line to `Do`, which acts on an
/// object and then runs frames. `Frame` advances the engine and prints the screen once a new top
/// panel has held for two frames. `Find`, `Screen` and `Describe` turn slash paths into objects and
/// objects back into readable lines.
/// </summary>
public class Host
{
    /// <summary>
    /// `_lastTop` is the top panel name last printed. `_seenTop` is the name seen on the previous
    /// frame, and `_settled` counts the consecutive frames it has stayed the same.
    /// </summary>
    string _lastTop, _seenTop;
    int _settled;
    /// <summary>
    /// Set from `Application.quitRequested` in `Frame`. It ends both the script loop in `Main` and
    /// any running `Wait`.
    /// </summary>
    public bool quit;

    /// <summary>
    /// Every static `Application`, `Screen` and XR value is assigned before `Scene.Load`, so
    /// components reading them while the scene wakes see a portrait Android phone that is online
    /// unless `offline` is given.
    /// </summary>
    public Host(string dataFolder, bool offline = false)
    {
        // The trailing slash is trimmed, so the stored path has one form whether or not the
        // argument ended in '/'.
        Application.persistentDataPath = Path.GetFullPath(dataFolder).TrimEnd('/');
        Directory.CreateDirectory(Application.persistentDataPath);
        Application.internetReachability = offline ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
        Application.quitRequested = false;
        Application.platform = RuntimePlatform.Android;
        UnityEngine.Screen.width = 1080;
        UnityEngine.Screen.height = 1920;
        UnityEngine.Screen.dpi = 420;
        UnityEngine.Screen.orientation = ScreenOrientation.Portrait;
        InputTracking.headRotation = Quaternion.identity;
        XRSettings.enabled = false;
        Scene.Load();
    }

    /// <summary>
    /// Arguments: `--data folder` sets the data folder, `--offline` starts with no network, and any
    /// other argument is opened as the script. A later script argument replaces an earlier one, and
    /// with none the script is read from standard input.
    /// </summary>
    static void Main(string[] args)
    {
        string data = Path.Combine(Path.GetTempPath(), "dealer-app-data");
        TextReader input = Console.In;
        bool offline = false;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
            else if (args[i] == "--offline") offline = true;
            else input = new StreamReader(args[i]);
        }
        var host = new Host(data, offline);
        // Lets startup settle for about six frames before the first action is read.
        host.Wait(0.1f);
        string line;
        while (!host.quit && (line = input.ReadLine()) != null)
        {
            // A failing action is printed with a leading "! " and the script goes on with the next
            // line.
            try
            {
                host.Do(line);
            }
            catch (Exception e)
            {
                Console.WriteLine("! " + e);
            }
        }
    }

    /// <summary>One frame of game time; while a request is out the frames keep pace with real time.</summary>
    public void Frame()
    {
        // While a web request is pending, each frame sleeps about one 60 Hz frame of real time, so
        // network replies arrive after a realistic number of frames.
        if (UnityWebRequest.pending > 0)
            Thread.Sleep(16);
        // With XR on, every camera takes the centre-eye rotation each frame, which is how the
        // `head` action reaches the view.
        if (XRSettings.enabled)
            foreach (Camera cam in Camera.allCameras)
                cam.transform.localRotation = InputTracking.GetLocalRotation(XRNode.CenterEye);
        EngineLoop.Frame(1f / 60f);
        // The `|=` keeps `quit` set once any frame has requested it.
        quit |= Application.quitRequested;
        // Printed once the new top panel has settled (its appear callbacks wait a frame).
        string top = TopName();
        // Trace: the top changes on frame N, so `_settled` is 0; it is 1 on N+1 and 2 on N+2,
        // which prints it. A top that changes back within two frames is never printed, and setting
        // `_lastTop` stops a second print.
        _settled = top == _seenTop ? _settled + 1 : 0;
        _seenTop = top;
        if (top != _lastTop && _settled == 2)
        {
            _lastTop = top;
            Console.WriteLine(Screen());
        }
    }

    /// <summary>
    /// Runs one frame per 1/60 s of requested time and stops early on quit. A time of zero or less
    /// runs no frame.
    /// </summary>
    public void Wait(float seconds)
    {
        for (float t = 0; t < seconds && !quit; t += 1f / 60f)
            Frame();
    }

    /// <summary>
    /// Actions are written "verb target rest". Actions that `break` get one trailing `Frame`. Those
    /// that `return` either only print or run their own frames.
    /// </summary>
    public void Do(string line)
    {
        line = line.Trim();
        if (line.Length == 0 || line.StartsWith("#"))
            return;
        Console.WriteLine("> " + line);
        // The limit of three keeps spaces inside the rest. For example, "type
        // Login/emailInputField a b" gives a `rest` of "a b".
        string[] parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        string verb = parts[0];
        string rest = parts.Length > 2 ? parts[2] : string.Empty;
        switch (verb)
        {
            case "show": Console.WriteLine(Screen()); return;
            case "wait": Wait(float.Parse(parts[1], CultureInfo.InvariantCulture)); return;
            case "offline": Application.internetReachability = NetworkReachability.NotReachable; break;
            case "online": Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork; break;
            // "Cancel" maps to Escape. Any other word must match a `KeyCode` member name exactly,
            // since the parse is case-sensitive.
            case "key": Input.PressKey(parts[1] == "Cancel" ? KeyCode.Escape : (KeyCode)Enum.Parse(typeof(KeyCode), parts[1])); break;
            case "head":
                // Expects three numbers, in degrees, for the x, y and z rotation. With fewer, the
                // indexing throws and `Main` prints the error.
                float[] angles = line.Split(' ').Skip(1).Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                InputTracking.headRotation = Quaternion.Euler(angles[0], angles[1], angles[2]);
                break;
            // Expects four numbers: from x, from y, to x, to y.
            case "touch": Touch(line.Split(' ').Skip(1).Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray()); return;
            case "click":
                Button button = Find(parts[1]).GetComponent<Button>();
                // A hidden button is checked before a disabled one, so an inactive, disabled
                // button reports "(not visible)".
                if (!button.gameObject.activeInHierarchy) Console.WriteLine("(not visible)");
                else if (button.interactable) button.onClick.Invoke();
                else Console.WriteLine("(not interactable)");
                break;
            // Any `rest` other than "on", including none, turns the toggle off.
            case "toggle": Find(parts[1]).GetComponent<Toggle>().isOn = rest == "on"; break;
            // Empty entries are dropped by the split, so a literal `""` is the only way to type
            // empty text.
            case "type": Type(Find(parts[1]).GetComponent<InputField>(), rest == "\"\"" ? string.Empty : rest); return;
            case "pick": Pick(Find(parts[1]).GetComponent<Dropdown_OBDAREX>(), rest); break;
            case "tap": Tap(Find(parts[1]), rest); break;
            default: Console.WriteLine("! unknown action " + verb); return;
        }
        Frame();
    }

    /// <summary>
    /// Focuses the field, sets its text, puts the caret at the end, holds 0.3 s, then unfocuses and
    /// fires `onEndEdit`. Both value-changed and end-edit listeners therefore run, as when a user
    /// types and leaves the field.
    /// </summary>
    void Type(InputField field, string text)
    {
        field.isFocused = true;
        field.text = text;
        field.caretPosition = field.text.Length;
        Wait(0.3f);
        field.isFocused = false;
        field.onEndEdit.Invoke(field.text);
        Frame();
    }

    void Pick(Dropdown_OBDAREX dropdown, string text)
    {
        dropdown.ToggleOptions();
        // Matches the option's title text exactly, and only among options that are active
        // themselves.
        DD_Option option = dropdown.content.GetComponentsInChildren<DD_Option>().FirstOrDefault(o => o.title.text == text && o.gameObject.activeSelf && o != null);
        if (option == null)
            throw new Exception("no option " + text);
        option.GetComponent<Button>().onClick.Invoke();
    }

    /// <summary>
    /// Sends six samples, one frame each. For "0 0 100 0" these are Began at x 0, Moved at 20, 40,
    /// 60 and 80, and Ended at 100.
    /// </summary>
    void Touch(float[] v)
    {
        var from = new Vector2(v[0], v[1]);
        var to = new Vector2(v[2], v[3]);
        for (int i = 0; i <= 5; i++)
        {
            TouchPhase phase = i == 0 ? TouchPhase.Began : i == 5 ? TouchPhase.Ended : TouchPhase.Moved;
            Input.SetTouches(new Touch { position = from + (to - from) * (i / 5f), phase = phase });
            Frame();
        }
    }

    /// <summary>Calls a public method of a component on the object, fitting the arguments to its parameters.</summary>
    void Tap(GameObject target, string argText)
    {
        string[] words = argText.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        string method = words[0];
        string[] args = words.Length > 1 ? words[1].Split(' ') : new string[0];
        foreach (Component c in target.GetComponentsInChildren<Component>().Where(c => c.gameObject == target))
        {
            // A method fits by exact parameter count, or by having more parameters where the first
            // unsupplied one is optional. Unsupplied parameters then take their declared defaults.
            MethodInfo m = c.GetType().GetMethods().FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length
                || x.Name == method && x.GetParameters().Length > args.Length && x.GetParameters()[args.Length].IsOptional);
            if (m == null)
                continue;
            ParameterInfo[] ps = m.GetParameters();
            object[] values = ps.Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
            object result = m.Invoke(c, values);
            if (m.ReturnType != typeof(void))
                Console.WriteLine("= " + result);
            return;
        }
        throw new Exception("no method " + method + " on " + target.name);
    }

    /// <summary>
    /// "null" gives null for any type. Enum names are matched case-insensitively. Numbers use the
    /// invariant culture, so "0.5" parses alike in every locale.
    /// </summary>
    static object Convert(string text, System.Type type)
    {
        if (text == "null") return null;
        if (type == typeof(string)) return text;
        if (type.IsEnum) return Enum.Parse(type, text, true);
        return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    /// <summary>A path from a panel or a top-level object; each later step is a child or descendant name, or #n for the n-th child.</summary>
    public GameObject Find(string path)
    {
        string[] steps = path.Split('/');
        Transform current = UIManager.INSTANCE.transform.Find(steps[0]);
        if (current == null)
            current = GameObject.Find(steps[0])?.transform;
        foreach (string step in steps.Skip(1))
        {
            if (current == null)
                break;
            current = step.StartsWith("#") ? current.GetChild(int.Parse(step.Substring(1))) : Descendant(current, step);
        }
        if (current == null)
            throw new Exception("no object " + path);
        return current.gameObject;
    }

    /// <summary>
    /// Breadth-first and starting from the children, so the parent never matches itself. The
    /// shallowest match wins, and among equal depths the earlier sibling wins.
    /// </summary>
    static Transform Descendant(Transform parent, string name)
    {
        var queue = new Queue<Transform>(parent.Cast<Transform>());
        while (queue.Count > 0)
        {
            Transform t = queue.Dequeue();
            if (t.name == name)
                return t;
            foreach (Transform child in t)
                queue.Enqueue(child);
        }
        return null;
    }

    /// <summary>
    /// Gives empty text for an empty stack. An overlay reads as "top over below", for example
    /// "Warning over Login". An overlay alone on the stack gives just its own name.
    /// </summary>
    string TopName()
    {
        List<GameObject> stack = UIManager.INSTANCE.stack;
        if (stack.Count == 0)
            return string.Empty;
        GameObject top = stack.Last();
        bool overlay = top.GetComponent<UIManagerPanel>().isOverlay && stack.Count > 1;
        return overlay ? top.name + " over " + stack[stack.Count - 2].name : top.name;
    }

    /// <summary>The top panel and every active text, input, toggle, button and GUI label on it.</summary>
    public string Screen()
    {
        // `Last()` throws on an empty panel stack, so `Screen` needs at least one panel shown.
        var sb = new StringBuilder("== " + TopName() + " ==\n");
        GameObject top = UIManager.INSTANCE.stack.Last();
        Describe(top.transform, string.Empty, sb);
        GameObject nav = UIManager.INSTANCE.uiNavigationBar.gameObject;
        if (nav.activeSelf)
            sb.Append("  [nav] " + string.Join(" ", nav.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf && t.GetComponent<Button>() != null).Select(t => t.name)) + "\n");
        foreach (string label in GUILayout.labels)
            sb.Append("  [gui] " + label + "\n");
        // The trailing newline is trimmed because `Console.WriteLine` adds one.
        return sb.ToString().TrimEnd('\n');
    }

    /// <summary>
    /// Walks the active children depth-first. Text children of a button are skipped, since their
    /// text is printed on the button's own line.
    /// </summary>
    static void Describe(Transform t, string path, StringBuilder sb)
    {
        foreach (Transform child in t)
        {
            GameObject go = child.gameObject;
            if (!go.activeSelf || go.name == "OVERLAY_COVER" || (t.GetComponent<Button>() != null && (go.GetComponent<Text>() != null || go.GetComponent<TextMeshProUGUI>() != null)))
                continue;
            // A leading "Content" step is dropped. A child of a panel's Content prints as
            // "emailInputField", and a deeper one as "row/description".
            string p = path.Length == 0 || path == "Content" ? go.name : path + "/" + go.name;
            if (go.GetComponent<InputField>() is InputField field)
            {
                // An empty input shows its placeholder in parentheses. Inputs and toggles
                // `continue`, so their children are never described.
                sb.Append("  [input] " + p + " = \"" + field.text + "\"" + (field.text.Length == 0 ? " (" + ((Text)field.placeholder).text + ")" : "") + Alert(go) + "\n");
                continue;
            }
            if (go.GetComponent<Toggle>() is Toggle toggle)
            {
                sb.Append("  [toggle] " + p + " " + (toggle.isOn ? "on" : "off") + " \"" + go.GetComponentInChildren<Text>()?.text + "\"\n");
                continue;
            }
            if (go.GetComponent<Button>() is Button button && go.GetComponent<Dropdown_OBDAREX>() == null)
            {
                Image image = go.GetComponent<Image>();
                // The label is the first child carrying text. A translucent image adds "(dimmed)",
                // a sprite other than "blank" is named, and an opaque non-white colour is printed.
                sb.Append("  [button] " + p + " \"" + go.transform.Cast<Transform>().Select(x => x.GetComponent<Text>()?.text ?? x.GetComponent<TextMeshProUGUI>()?.text).FirstOrDefault(x => x != null) + "\""
                    + (button.interactable ? "" : " (disabled)") + (image != null && image.color.a < 1 ? " (dimmed)" : "")
                    + (image?.sprite?.texture?.name is string sprite && sprite != "blank" ? " [" + sprite + "]" : "")
                    + (image != null && image.color.a == 1 && image.color != Color.white ? " " + image.color : "") + "\n");
            }
            else if (go.GetComponent<Text>() is Text text && text.text.Length > 0)
                sb.Append("  [text] " + p + ": " + text.text.Replace("\n", "\\n") + "\n");
            else if (go.GetComponent<TextMeshProUGUI>() is TextMeshProUGUI tmp && tmp.text.Length > 0)
                sb.Append("  [text] " + p + ": " + tmp.text.Replace("\n", "\\n") + (tmp.alpha < 1 ? " (alpha " + tmp.alpha.ToString("0.##", CultureInfo.InvariantCulture) + ")" : "") + "\n");
            else if (go.GetComponent<Image>() is Image image)
            {
                // A fill below 1, or a name starting with "progress", makes a percentage bar, so a
                // full progress bar still prints "100%". Other images print only when their
                // texture has bytes.
                if (image.fillAmount < 1 || go.name.StartsWith("progress"))
                    sb.Append("  [bar] " + p + " " + (image.fillAmount * 100).ToString("F0") + "%\n");
                else if (image.sprite?.texture?.bytes != null)
                    sb.Append("  [image] " + p + " " + image.sprite.texture.width + "x" + image.sprite.texture.height + "\n");
            }
            // Dropdowns are not recursed into, so their option objects never print as children.
            // Their option list is shown only while the options container is active.
            if (go.GetComponent<Dropdown_OBDAREX>() is Dropdown_OBDAREX dropdown)
                sb.Append("  [dropdown] " + p + " = \"" + dropdown.selected.text + "\"" + Alert(go) + (dropdown.options.activeSelf ? " options: " + string.Join(", ", dropdown.mDropdownOptions) : "") + "\n");
            else
                Describe(child, p, sb);
        }
    }

    /// <summary>
    /// An input or dropdown whose image uses the sprite named "alert" is marked "(alert)".
    /// </summary>
    static string Alert(GameObject go) { return go.GetComponent<Image>()?.sprite?.texture?.name == "alert" ? " (alert)" : ""; }
}
