/*
 * Start must run before any command: it resets the player loop, seeds Unity's random generator
 * when a seed is given, and registers the fonts and the scene builder. Execute parses one line at
 * a time, feeds input through InputDriver and advances PlayerLoop by whole steps. Aim and Walk
 * steer the way a player would, and Screen and World read back the on-screen and in-world text as
 * plain lines.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

// Does Unity's part for the game: loads the scene, runs the player loop at 60 frames a second, turns typed
// commands into input and prints what the screen shows. The tests drive the game through the same commands.
public static class ForgeHost
{
    public static ForgeRoom Room => UnityEngine.Object.FindFirstObjectByType<ForgeRoom>();

    public static void Start(int? seed)
    {
        PlayerLoop.Reset();
        if (seed.HasValue) UnityEngine.Random.InitState(seed.Value);
        foreach (string font in new[] { "ko", "en", "universal" }) Resources.Register("Forge/Fonts/" + font, new Font(font));
        SceneManager.RegisterScene(() => ForgeScene.Build());
    }

    // Runs one command line and returns what it prints.
    public static string Execute(string line)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines starting with # print nothing and do not advance the loop.
        if (words.Length == 0 || words[0].StartsWith("#")) return "";
        // Rejoins the arguments with single spaces, so names with spaces work: "walk Anvil board"
        // looks for "Anvil board".
        string rest = string.Join(" ", words.Skip(1));
        // Arguments are read by index, so a command that lacks one throws instead of returning a
        // message.
        switch (words[0])
        {
            case "wait": PlayerLoop.Run(Number(words[1])); break;
            case "key": InputDriver.Press(KeyNamed(words[1])); PlayerLoop.Step(); break;
            case "hold":
                InputDriver.Hold(KeyNamed(words[1]), true); PlayerLoop.Run(Number(words[2]));
                // The key is released before the last step, so the game also gets a frame that
                // sees the release.
                InputDriver.Hold(KeyNamed(words[1]), false); PlayerLoop.Step(); break;
            // Coordinates are used only when both are given; otherwise the click passes null for
            // its position.
            case "click": InputDriver.Click(0, words.Length >= 3 ? new Vector2(Number(words[1]), Number(words[2])) : (Vector2?)null); PlayerLoop.Step(); break;
            case "rclick": InputDriver.Click(1, null); PlayerLoop.Step(); break;
            case "look": InputDriver.Look(new Vector2(Number(words[1]), Number(words[2]))); PlayerLoop.Step(); break;
            case "aim": return Aim(rest);
            case "walk": return Walk(rest);
            case "screen": return Screen();
            case "world": return World();
            case "quit": Application.Quit(); for (int i = 0; i < 10 && PlayerLoop.Running; i++) PlayerLoop.Step(); break;
            default: return "unknown command: " + words[0] + "\n";
        }
        return "";
    }

    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    static Key KeyNamed(string name) => (Key)Enum.Parse(typeof(Key), name, true);

    /// <summary>
    /// Only active objects are matched, by exact name; the search is unsorted, so with duplicate
    /// names any one of them may be returned.
    /// </summary>
    static GameObject Find(string name) =>
        UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Select(t => t.gameObject).FirstOrDefault(g => g.activeInHierarchy && g.name == name);

    static Vector3 Centre(GameObject target)
    {
        var collider = target.GetComponentInChildren<Collider>();
        // A disabled collider is skipped, as on the anvil board panel, and the renderer's centre
        // is used instead; with neither, the pivot is used.
        if (collider && collider.enabled) return collider.bounds.center;
        var renderer = target.GetComponentInChildren<Renderer>();
        return renderer ? renderer.bounds.center : target.transform.position;
    }

    // Turns the view with mouse movement, as a player would, until the screen centre points at the target.
    static string Aim(string name)
    {
        var target = Find(name);
        if (!target) return "no object named " + name + "\n";
        Transform eye = Room.view.transform;
        // Starting guess of degrees turned per unit of look input, for yaw (x) and pitch (y); each
        // step measures and corrects it.
        Vector2 gain = new Vector2(.1f, .1f);
        for (int step = 0; step < 40; step++)
        {
            Vector3 direction = Centre(target) - eye.position;
            var wanted = Quaternion.LookRotation(direction).eulerAngles;
            var now = eye.eulerAngles;
            // DeltaAngle gives the shortest signed turn: now.y 350 and wanted.y 10 give an error
            // of 20, not -340.
            var error = new Vector2(Mathf.DeltaAngle(now.y, wanted.y), Mathf.DeltaAngle(now.x, wanted.x));
            if (Mathf.Abs(error.x) < .2f && Mathf.Abs(error.y) < .2f) return "";
            // Pitch is negated because a positive x Euler angle tilts the view down; with error
            // (20, 0) and gain 0.1 the look input is (200, 0).
            var delta = new Vector2(error.x / gain.x, -error.y / gain.y);
            InputDriver.Look(delta);
            PlayerLoop.Step();
            var moved = new Vector2(Mathf.DeltaAngle(now.y, eye.eulerAngles.y), -Mathf.DeltaAngle(now.x, eye.eulerAngles.x));
            // Gain is learnt only from inputs over 1 unit that turned the view over 0.01 degrees;
            // for example, input 200 turning 10 degrees sets gain 0.05, so the next input is
            // doubled.
            if (Mathf.Abs(delta.x) > 1 && Mathf.Abs(moved.x) > .01f) gain.x = moved.x / delta.x;
            if (Mathf.Abs(delta.y) > 1 && Mathf.Abs(moved.y) > .01f) gain.y = moved.y / delta.y;
        }
        return "could not aim at " + name + "\n";
    }

    // Brings the player to standing distance of the target, facing it, then aims at it.
    static string Walk(string name)
    {
        var target = Find(name);
        if (!target) return "no object named " + name + "\n";
        Vector3 centre = Centre(target), from = Room.player.transform.position;
        Vector3 away = new Vector3(from.x - centre.x, 0, from.z - centre.z);
        // When the player is less than 0.1 units from the target horizontally, the direction is
        // undefined, so the player stands on the target's -z side.
        if (away.sqrMagnitude < .01f) away = Vector3.back;
        // Centre (0,1,0) and player (3,0.9,4) give away (3,0,4), normalized to (0.6,0,0.8), so the
        // player stands at (0.78,0.9,1.04).
        Vector3 stand = new Vector3(centre.x, from.y, centre.z) + away.normalized * 1.3f;
        Room.player.Place(stand, Quaternion.LookRotation(-away).eulerAngles.y);
        PlayerLoop.Step();
        return Aim(name);
    }

    // GUI rich-text tags such as <color=#91D9CF> style the text; the screen shows only what they enclose.
    static readonly System.Text.RegularExpressions.Regex RichText = new System.Text.RegularExpressions.Regex("</?(color|b|i|size)(=[^>]*)?>");

    static string Screen()
    {
        var output = new StringBuilder();
        // Each line shows the rect rounded to whole pixels, then the text with its tags stripped
        // and its line breaks shown as " / ".
        foreach (var drawn in GUIDriver.Texts)
            if (!string.IsNullOrWhiteSpace(drawn.Text))
                output.AppendFormat(CultureInfo.InvariantCulture, "[{0:0},{1:0} {2:0}x{3:0}] {4}\n", drawn.Rect.x, drawn.Rect.y, drawn.Rect.width, drawn.Rect.height, RichText.Replace(drawn.Text, "").Replace("\n", " / "));
        return output.ToString();
    }

    static string World()
    {
        var output = new StringBuilder();
        foreach (var text in UnityEngine.Object.FindObjectsByType<TextMesh>(FindObjectsSortMode.None))
            if (text.gameObject.activeInHierarchy && !string.IsNullOrWhiteSpace(text.text))
                output.Append(text.gameObject.name).Append(": ").Append(text.text.Replace("\n", " / ")).Append('\n');
        // The warning marks are drawn by their material, not as text.
        foreach (var marks in UnityEngine.Object.FindObjectsByType<ForgeDragonWarningMarks>(FindObjectsSortMode.None))
            output.Append("Warning marks: ").Append(marks.WarningCount).Append(" of 3 crossed\n");
        return output.ToString();
    }
}
