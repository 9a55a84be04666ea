/*
 * Runs the game from standard input. Main picks a data folder and platform, calls Game.Start, and
 * then passes each command line to Game.Command, printing the echoed command and the screen text
 * that comes back. Game.Command acts on the UI or on the remote players, then runs SettleSeconds
 * of game time before it reports. Find resolves the object paths the commands name, and Show and
 * PathOf turn the shown texts into output lines.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The start: does the engine's part (scenes, Inspector references, player loop) and reads the
/// player's commands from standard input, one a line.
/// </summary>
public static class Program
{
    public const string Usage = "commands: click PATH | toggle PATH | type PATH TEXT | slide PATH VALUE | drag PATH DX | key NAME | wait SECONDS | show | quit"
        + " | room TRACK CAR TIME LAPS PLAYERS [NAME PASSWORD] | player NICK | leave NICK | disconnect | resume";

    public static int Main(string[] args)
    {
        // The data folder is the first argument if one is given, then RACING_DATA, then a relative
        // "save"; Game.Start makes it absolute.
        string data = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("RACING_DATA") ?? "save";
        Debug.Out = Console.Error;
        // The platform changes only when RACING_PLATFORM parses as a RuntimePlatform name; an
        // unset variable leaves it as it is.
        if (Enum.TryParse(Environment.GetEnvironmentVariable("RACING_PLATFORM"), out RuntimePlatform platform)) Application.platform = platform;
        Game.Start(data);
        Console.WriteLine(Usage);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines starting with '#' are skipped, so command scripts can carry
            // notes; "quit" ends the loop before any echo.
            if (line.Length == 0 || line.StartsWith("#")) continue;
            if (line == "quit") break;
            Console.WriteLine("> " + line);
            // Argument, format and invalid-operation errors print as "error:" lines and the loop
            // goes on. Any other exception ends Main.
            try
            {
                Console.WriteLine(Game.Command(line));
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is InvalidOperationException)
            {
                Console.WriteLine("error: " + e.Message);
            }
        }
        EngineHost.Quit();
        EngineHost.Reset();   // as Unity does on quit, every object is destroyed (OnDestroy flushes pending saves)
        return 0;
    }
}

/// <summary>The game as a player drives it; the tests use the same calls.</summary>
public static class Game
{
    /// <summary>Game time run after each action, so later-frame callbacks land.</summary>
    public const float SettleSeconds = 0.5f;

    public static void Start(string dataFolder)
    {
        EngineHost.Reset();
        PhotonNetwork.Reset();
        // A relative folder resolves against the current directory; CreateDirectory does nothing
        // when the folder already exists.
        Application.persistentDataPath = Path.GetFullPath(dataFolder);
        Directory.CreateDirectory(Application.persistentDataPath);
        Resources.Root = Path.Combine(AppContext.BaseDirectory, "Resources");
        // No outside server is reached: web downloads fail at once; the log service is a local stand-in.
        WWW.Offline = true;
        Environment.SetEnvironmentVariable("FSG_WEB_SERVICE_URL", LogService.Start());
        Scenes.Register();
        // Scenes.Register must run first, so that the first scene's builder is known when it
        // loads.
        SceneManagerLoad(Scenes.First);
    }

    static void SceneManagerLoad(string scene)
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
        EngineHost.Step();
    }

    public static string Command(string line)
    {
        // The count of 3 keeps everything after the path whole. "type Form/Name hello world" gives
        // verb "type", path "Form/Name" and rest "hello world".
        var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        string verb = parts[0], path = parts.Length > 1 ? parts[1] : null, rest = parts.Length > 2 ? parts[2] : null;
        switch (verb)
        {
            case "click":
                var button = Find<Button>(path);
                // A button that is not interactable is reported through InvalidOperationException
                // rather than clicked.
                if (!button.interactable) throw new InvalidOperationException(path + " is not interactable");
                button.onClick.Invoke();
                break;
            case "toggle":
                var toggle = Find<Toggle>(path);
                if (!toggle.interactable) throw new InvalidOperationException(path + " is not interactable");
                toggle.isOn = !toggle.isOn;
                break;
            case "type":
                Find<InputField>(path).text = rest ?? "";
                break;
            case "slide":
                // InvariantCulture makes "0.5" parse the same under any locale. A missing value
                // throws ArgumentNullException, which Main reports as an argument error.
                Find<Slider>(path).value = float.Parse(rest, CultureInfo.InvariantCulture);
                break;
            case "drag":
                Drag(Find<Transform>(path).gameObject, float.Parse(rest, CultureInfo.InvariantCulture));
                break;
            case "key":
                // Key names ignore case, so "key escape" presses KeyCode.Escape.
                Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), path, true));
                break;
            case "wait":
                // "wait" and "show" return here and skip the settle run below.
                return Wait(float.Parse(path, CultureInfo.InvariantCulture));
            case "show":
                return Show();
            case "room":
                // The path and the rest are joined again, because AddRoom splits all its fields
                // itself.
                RemotePlayers.AddRoom(path + " " + rest);
                break;
            case "player":
                RemotePlayers.Join(path);
                break;
            case "leave":
                RemotePlayers.Leave(path);
                break;
            case "disconnect":
                PhotonNetwork.SimulateConnectionLoss();
                break;
            case "resume":
                // Pausing and then unpausing plays the app going to the background and coming
                // back.
                EngineHost.SendApplicationPause(true);
                EngineHost.SendApplicationPause(false);
                break;
            default:
                throw new ArgumentException("unknown command; " + Program.Usage);
        }
        EngineHost.Run(SettleSeconds);
        return Show();
    }

    /// <summary>The shown object at PATH, or the one shown object whose path ends with PATH; PATH#N is the Nth of several (rows, clones).</summary>
    public static T Find<T>(string path) where T : Component
    {
        var go = path == null ? null : GameObject.Find(path);
        if (go == null)
        {
            // "Row#2" keeps path "Row" and picks the second match. A '#' at the start, or a
            // non-number after it, leaves the path whole with nth at 0.
            int hash = path.LastIndexOf('#'), nth = 0;
            if (hash > 0 && int.TryParse(path.Substring(hash + 1), out nth)) path = path.Substring(0, hash);
            // The leading "/" makes a suffix match whole names: "Ok" matches "Canvas/Ok" but not
            // "Canvas/BackOk".
            var matches = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => ("/" + PathOf(t)).EndsWith("/" + path)).ToArray();
            // An nth greater than the number of matches leaves nothing, which becomes "no object".
            if (nth > 0) matches = matches.Skip(nth - 1).Take(1).ToArray();
            if (matches.Length > 1) throw new ArgumentException(path + " names " + matches.Length + " objects");
            go = matches.FirstOrDefault()?.gameObject;
        }
        if (go == null) throw new ArgumentException("no object " + path);
        var component = go.GetComponent<T>();
        if (component == null) throw new ArgumentException(path + " has no " + typeof(T).Name);
        // Activity is checked last, so a hidden object that does exist is reported as "not shown".
        if (!go.activeInHierarchy) throw new InvalidOperationException(path + " is not shown");
        return component;
    }

    static void Drag(GameObject target, float dx)
    {
        var data = new PointerEventData(EventSystem.current);
        // For dx 100, OnDrag gets five deltas of 20, and the host steps once after each one. Drop
        // follows end.
        foreach (var h in target.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(data);
        const int steps = 5;
        for (int i = 0; i < steps; i++)
        {
            data.delta = new Vector2(dx / steps, 0);
            foreach (var h in target.GetComponents<IDragHandler>()) h.OnDrag(data);
            EngineHost.Step();
        }
        foreach (var h in target.GetComponents<IEndDragHandler>()) h.OnEndDrag(data);
        foreach (var h in target.GetComponents<IDropHandler>()) h.OnDrop(data);
    }

    public static UIManager.UIScreen Screen => UIManager.Instance == null ? UIManager.UIScreen.None : UIManager.Instance.CurrentUIScreen;

    /// <summary>Runs the game; while a loading screen shows, its texts are printed each second as they change.</summary>
    static string Wait(float seconds)
    {
        var progress = new System.Text.StringBuilder();
        string last = null;
        // Time is run in whole seconds with a shorter last slice: 2.5 runs 1, 1 and 0.5. Snapshots
        // are taken only on no screen or the loading screen, and one equal to the last is dropped.
        for (float left = seconds; left > 0; left -= 1)
        {
            if (Screen == UIManager.UIScreen.None || Screen == UIManager.UIScreen.LoadingScreen)
            {
                string now = Show();
                if (now != last) progress.AppendLine(now);
                last = now;
            }
            EngineHost.Run(Math.Min(1, left));
        }
        return progress + Show();
    }

    /// <summary>The current screen and every text now shown, with its object's path.</summary>
    public static string Show()
    {
        // GetComponentsInParent includes the text's own object, so any CanvasGroup with alpha 0
        // above it, or on it, hides the text.
        var texts = UnityEngine.Object.FindObjectsOfType<Text>()
            .Where(t => t.enabled && t.gameObject.activeInHierarchy && !string.IsNullOrWhiteSpace(t.text) && t.GetComponentsInParent<CanvasGroup>().All(g => g.alpha > 0))
            .Select(t => "  " + PathOf(t.transform) + ": " + t.text.Replace("\n", " | "));
        return "[screen " + Screen + "]\n" + string.Join("\n", texts);
    }

    /// <summary>
    /// Names are joined from the root down, e.g. "Canvas/Menu/Title".
    /// </summary>
    public static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
}
