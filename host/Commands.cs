/*
 * Drives the game from text commands. Execute parses one line and turns it into engine input
 * (touches, keys, focus, button clicks or toggle changes), each followed by a fixed number of
 * 0.02-second engine steps, or it prints a text snapshot of the scene. Clicks and toggles first go
 * through Reachable, which refuses a control that is hidden, disabled, inside a closed tween or
 * covered by a later-drawn overlay from the Scene's Overlays list. Show walks the Scene's roots to
 * list the active objects, then describes the current sphere's segments using the main camera and
 * physics raycasts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// The host's commands, one a line: they feed input to the engine and run frames of FrameTime.
/// </summary>
public class Commands {

    /// <summary>
    /// At 0.02 s a frame, one simulated second is 50 engine steps; every command measures its waits
    /// in these steps.
    /// </summary>
    public const float FrameTime = 0.02f;
    public const string Usage = "commands: wait SECONDS | drag X Y DX DY SECONDS | click NAME | toggle NAME on|off | key Escape | focus off|on | show | quit";

    readonly Scene scene;

    public Commands(Scene scene) {
        this.scene = scene;
    }

    /// <summary>
    /// Advances the game synchronously by count fixed steps; a zero or negative count does nothing.
    /// </summary>
    public static void Frames(int count) {
        for (int i = 0; i < count; i++)
            Engine.Step(FrameTime);
    }

    /// <summary>
    /// Rounds to the nearest whole frame, e.g. 1.5 s gives 75 frames, while 0.005 s gives 0.25 and
    /// so 0.
    /// </summary>
    static int FramesIn(float seconds) {
        return (int) Math.Round(seconds / FrameTime);
    }

    /// <summary>
    /// Runs one command line; false once it has quit. Blank lines and # comments do nothing.
    /// </summary>
    public bool Execute(string line) {
        // Null separators split on any whitespace, and dropping empty entries keeps repeated
        // spaces from shifting argument positions.
        string[] a = line.Split((char[]) null, StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0 || a[0].StartsWith("#"))
            return true;
        // Every argument after the command word is parsed with the invariant culture, and words
        // that aren't numbers become NaN, so n[k] always lines up with a[k + 1] and the guards
        // below can reject bad numbers.
        float[] n = a.Skip(1).Select(s => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : float.NaN).ToArray();
        // Only the command word is case-insensitive; a case whose guard fails drops out of the
        // switch to the usage line instead of throwing.
        switch (a[0].ToLowerInvariant()) {
            // NaN fails the >= 0 test, so a non-numeric time is rejected as well as a negative
            // one.
            case "wait" when a.Length == 2 && n[0] >= 0:
                Frames(FramesIn(n[0]));
                return true;
            case "drag" when a.Length == 6 && !n.Any(float.IsNaN):
                Drag(new Vector2(n[0], n[1]), new Vector2(n[2], n[3]), n[4]);
                return true;
            case "click" when a.Length == 2:
                Click(a[1]);
                return true;
            // The on/off word is matched case-sensitively, unlike the command word.
            case "toggle" when a.Length == 3 && (a[2] == "on" || a[2] == "off"):
                SetToggle(a[1], a[2] == "on");
                return true;
            // Key names parse ignoring case; one frame follows so the game can see the press.
            case "key" when a.Length == 2 && Enum.TryParse(a[1], true, out KeyCode key):
                Engine.PressKey(key);
                Frames(1);
                return true;
            case "focus" when a.Length == 2 && (a[1] == "on" || a[1] == "off"):
                Engine.Focus(a[1] == "on");
                Frames(1);
                return true;
            case "show" when a.Length == 1:
                Console.Write(Show());
                return true;
            case "quit" when a.Length == 1:
                Engine.Quit();
                return false;
        }
        // Unknown commands and wrong argument counts end here and still return true, so the
        // session goes on.
        Console.WriteLine(Usage);
        return true;
    }

    /// <summary>
    /// One finger: down at start, moved along the line over the given time, then lifted; a few
    /// frames follow so the turn can snap.
    /// </summary>
    public void Drag(Vector2 start, Vector2 offset, float seconds) {
        // The press gets its own frame before any move, so the game sees the touch begin at start.
        Engine.TouchDown(start);
        Frames(1);
        // At least one move is sent, even for zero seconds; e.g. 0.1 s gives 5 steps at 20%, 40%
        // ... 100% of offset, so the last move lands exactly on start + offset.
        int steps = Math.Max(1, FramesIn(seconds));
        for (int i = 1; i <= steps; i++) {
            Engine.TouchMove(start + offset * ((float) i / steps));
            Frames(1);
        }
        Engine.TouchUp();
        Frames(5);
    }

    /// <summary>
    /// Clicks a button the player could press now, else prints why not.
    /// </summary>
    public bool Click(string name) {
        // Names are the keys the scene builder registered, and they must match exactly.
        if (!scene.Buttons.TryGetValue(name, out Button button)) {
            Console.WriteLine("no button named " + name);
            return false;
        }
        if (!Reachable(name, button))
            return false;
        // Invoking onClick runs every listener, the click sound included, without a pointer event,
        // so Reachable is what applies the checks a real press would meet.
        button.onClick.Invoke();
        Frames(1);
        return true;
    }

    /// <summary>
    /// Sets the toggle to the requested state instead of flipping it, so the command means the same
    /// thing whatever the toggle shows now.
    /// </summary>
    public bool SetToggle(string name, bool on) {
        if (!scene.Toggles.TryGetValue(name, out Toggle toggle)) {
            Console.WriteLine("no toggle named " + name);
            return false;
        }
        if (!Reachable(name, toggle))
            return false;
        toggle.isOn = on;
        Frames(1);
        return true;
    }

    /// <summary>
    /// Whether the player could use the control now; if not, prints why.
    /// </summary>
    bool Reachable(string name, Selectable control) {
        // Checks run in this order and the first failure is the reason reported; Cover runs only
        // once the control is shown, enabled, interactable and outside any closed tween, and it
        // returns null when nothing covers the control.
        string why = !control.gameObject.activeInHierarchy ? "is not shown"
            : !control.enabled ? "is disabled"
            : !control.interactable ? "is not interactable"
            : TweenClosed(control.transform) ? "is hidden (its tween is closed)" : Cover(control.transform);
        if (why != null)
            Console.WriteLine(name + " " + why);
        return why == null;
    }

    /// <summary>
    /// Why a control can't be reached: a shown overlay drawn after it (and not holding it) covers it,
    /// unless all its tweened panels have closed (they slide away before the overlay hides).
    /// </summary>
    string Cover(Transform control) {
        // Every transform under the roots, inactive ones included, in depth-first order; an entry
        // later in the list is treated as drawn over an earlier one.
        List<Transform> order = new List<Transform>();
        foreach (GameObject root in scene.Roots)
            Walk(root.transform, order);
        foreach (GameObject overlay in scene.Overlays) {
            // An overlay counts only if it is shown, hasn't slid away, comes after the control in
            // that order and isn't an ancestor of it; e.g. the pause menu covers HUD buttons but
            // not its own Resume button.
            if (overlay.activeInHierarchy && !SlidAway(overlay) && order.IndexOf(overlay.transform) > order.IndexOf(control) && !Within(control, overlay.transform))
                return "is behind " + overlay.name;
        }
        return null;
    }

    /// <summary>
    /// True only when the overlay has at least one tween at or below it and none of them is open;
    /// an overlay with no tweens found never counts as slid away.
    /// </summary>
    static bool SlidAway(GameObject overlay) {
        EasyTween[] panels = overlay.GetComponentsInChildren<EasyTween>();
        return panels.Length > 0 && panels.All(t => !t.IsObjectOpened());
    }

    /// <summary>
    /// Counts t itself, so a control is within itself.
    /// </summary>
    static bool Within(Transform t, Transform ancestor) {
        for (; t != null; t = t.parent) {
            if (t == ancestor)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Pre-order: a parent comes before its children, and siblings keep their child-index order.
    /// </summary>
    static void Walk(Transform t, List<Transform> order) {
        order.Add(t);
        for (int i = 0; i < t.childCount; i++)
            Walk(t.GetChild(i), order);
    }

    /// <summary>
    /// Walks from the control up to the root, so a closed tween on the control or on any ancestor
    /// hides it.
    /// </summary>
    static bool TweenClosed(Transform t) {
        for (; t != null; t = t.parent) {
            EasyTween tween = t.GetComponent<EasyTween>();
            if (tween != null && !tween.IsObjectOpened())
                return true;
        }
        return false;
    }

    /// <summary>
    /// The screen as text: the shown objects with what they display, then the current sphere's
    /// segments with their colour and screen point (pixels, origin bottom-left).
    /// </summary>
    public string Show() {
        StringBuilder sb = new StringBuilder();
        // Time and state flags are read from the game's static state; invariant formatting keeps
        // decimal points as dots.
        sb.AppendLine(Inv($"-- time {Time.time:0.00}s, timeScale {Time.timeScale}") + (UIMainMenu.InMenu ? ", menu" : "")
            + (PauseController.Paused ? ", paused" : "") + (UIHelpButton.HelpActive ? ", help" : "") + (Tutorial.Playing ? ", tutorial" : ""));
        foreach (GameObject root in scene.Roots)
            Tree(sb, root.transform, 0);
        Sphere sphere = scene.SphereSwitcher.CurrentSphere;
        Camera camera = Camera.main;
        // The segment list needs an active current sphere and a main camera; otherwise only the
        // header and the tree are printed.
        if (sphere != null && sphere.gameObject.activeInHierarchy && camera != null) {
            sb.AppendLine(Inv($"{sphere.name}: moves {sphere.Rotations}, time {sphere.TimeElapsed:0.0}s") + (sphere.Animating ? ", animating" : "")
                + (sphere.SphereAssembled() ? ", solved" : "")
                + "; segments at screen x y, and the drag direction that turns each of their groups forward (the opposite turns it back):");
            Vector3 eye = camera.transform.position;
            foreach (SphereSegment s in sphere.GetComponentsInChildren<SphereSegment>()) {
                Vector3 p = camera.WorldToScreenPoint(s.Center);
                // A segment counts as seen when a ray from the camera toward its centre, up to 100
                // units long, first hits that segment's own transform; otherwise something lies in
                // front and it is marked behind.
                bool seen = Physics.Raycast(eye, s.Center - eye, out RaycastHit hit, 100f) && hit.transform == s.transform;
                sb.Append(Inv($"  {s.name} {ColourName(s.GetComponent<MeshRenderer>().material.color)} {Math.Round(p.x)} {Math.Round(p.y)}") + (seen ? "" : " (behind)"));
                foreach (int id in s.GetIDs()) {
                    // Multiplying by the inverse camera rotation turns the group's world direction
                    // into camera space, whose x and y run along the screen.
                    Vector3 d = Quaternion.Inverse(camera.transform.rotation) * s.GetDirections(id)[0];
                    Vector2 dir = new Vector2(d.x, d.y).normalized; // as Sphere compares drags with it
                    sb.Append(Inv($", group {id} + along ({dir.x:0.00}, {dir.y:0.00})"));
                }
                sb.AppendLine();
            }
        }
        return sb.ToString();
    }

    static void Tree(StringBuilder sb, Transform t, int depth) {
        GameObject go = t.gameObject;
        // Returning here skips the whole branch, because the children are never visited; names
        // starting with [ are hidden in the same way.
        if (!go.activeSelf || go.name.StartsWith("["))
            return;
        List<string> parts = new List<string>();
        Button button = go.GetComponent<Button>();
        if (button != null)
            parts.Add("button" + (button.enabled ? "" : " disabled") + (button.interactable ? "" : " not interactable"));
        Toggle toggle = go.GetComponent<Toggle>();
        if (toggle != null)
            parts.Add("toggle " + (toggle.isOn ? "on" : "off") + (toggle.interactable ? "" : " locked"));
        Text text = go.GetComponent<Text>();
        if (text != null)
            parts.Add("\"" + text.text + "\"");
        Image image = go.GetComponent<Image>();
        if (image != null)
            parts.Add("image " + ColourName(image.color));
        AudioSource audio = go.GetComponent<AudioSource>();
        if (audio != null)
            parts.Add(Inv($"volume {audio.volume:0.00}"));
        EasyTween tween = go.GetComponent<EasyTween>();
        if (tween != null)
            parts.Add("tween " + (tween.IsObjectOpened() ? "opened" : "closed"));
        foreach (BloomOptimized bloom in go.GetComponents<BloomOptimized>())
            parts.Add(Inv($"bloom {(bloom.enabled ? "on" : "off")} {bloom.intensity:0.00}"));
        // Two spaces of indent per depth; an object with none of the listed components prints only
        // its name.
        sb.Append(' ', depth * 2).Append(go.name).AppendLine(parts.Count > 0 ? ": " + string.Join(", ", parts) : "");
        if (go.GetComponent<Sphere>() != null)
            return; // its segments are listed after the tree
        for (int i = 0; i < t.childCount; i++)
            Tree(sb, t.GetChild(i), depth + 1);
    }

    /// <summary>
    /// Returns the first palette entry whose r, g and b each lie within 0.01, adding the alpha when
    /// it isn't about 1, e.g. (1, 0.5, 0, 0.5) gives "orange alpha 0.50"; a colour matching no
    /// entry prints as rgba with two decimals.
    /// </summary>
    public static string ColourName(Color c) {
        foreach ((string name, Color k) in SceneBuilder.Colours) {
            if (Mathf.Abs(c.r - k.r) < 0.01f && Mathf.Abs(c.g - k.g) < 0.01f && Mathf.Abs(c.b - k.b) < 0.01f)
                return Mathf.Abs(c.a - 1) < 0.01f ? name : Inv($"{name} alpha {c.a:0.00}");
        }
        return Inv($"rgba({c.r:0.00}, {c.g:0.00}, {c.b:0.00}, {c.a:0.00})");
    }

    /// <summary>
    /// Formats with the invariant culture so the output doesn't depend on the machine's locale.
    /// </summary>
    static string Inv(FormattableString s) {
        return FormattableString.Invariant(s);
    }
}
