/*
 * Constructs the whole game scene in code and returns a Scene holding what a driver needs: the
 * roots, buttons and toggles by name, the overlays and the key components. SceneBuilder.Build
 * first clears the game's static fields by reflection. A fresh Builder then creates every object
 * and wires the game's components to each other and to the UI, and only after that does the Engine
 * load the scene. The geometry helpers Axes, Octant and InGroup fix how a sphere's eight segments
 * map onto six rotation groups, and MakeSphere and SetupTutorial both rely on them. Creation order
 * matters, because each new child follows its earlier siblings and Commands.Cover reads that order
 * as draw order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Object = UnityEngine.Object;

/// <summary>
/// The built scene: its root objects, the buttons and toggles by name, and the parts tests drive.
/// </summary>
public class Scene {
    /// <summary>
    /// Objects created without a parent, in creation order; Find and the command tree walks start
    /// from here.
    /// </summary>
    public readonly List<GameObject> Roots = new List<GameObject>();
    /// <summary>
    /// Btn and Tog fill these under each control's object name; a second control with the same name
    /// would make Dictionary.Add throw, so names must be unique.
    /// </summary>
    public readonly Dictionary<string, Button> Buttons = new Dictionary<string, Button>();
    public readonly Dictionary<string, Toggle> Toggles = new Dictionary<string, Toggle>();
    /// <summary>
    /// Screens that, while shown, cover everything drawn before them (pop-ups, pause menu, help, welcome).
    /// </summary>
    public readonly List<GameObject> Overlays = new List<GameObject>();

    /// <summary>
    /// Component references stored while building, so a driver can reach them without searching the
    /// tree.
    /// </summary>
    public SphereSwitcher SphereSwitcher;
    public Sphere Sphere2Colors, Sphere4Colors, Sphere8Colors;
    public GameAnimator GameAnimator;
    public CameraBehaviour CameraBehaviour;
    public Camera Camera;
    public PauseController PauseController;
    public UIMainMenu UIMainMenu;
    public Tutorial Tutorial2Colors, Tutorial4Colors;
    public StatisticsController StatisticsController;
    public UISoundToggle UISoundToggle;
    public UIProModeToggle UIProModeToggle;
    public UIHelpButton UIHelpButton;
    public UICancelButton UICancelButton;
    public AudioSource MusicSource;
    public GameObject HUD, PauseMenu, StatsPanel, CameraHint;

    /// <summary>
    /// The first object of that name under the roots, active or not.
    /// </summary>
    public GameObject Find(string name) {
        // Roots are searched in order and each one depth-first, so the first match in pre-order
        // wins; inactive objects are found too.
        foreach (GameObject root in Roots) {
            Transform t = Find(root.transform, name);
            if (t != null)
                return t.gameObject;
        }
        return null;
    }

    static Transform Find(Transform t, string name) {
        if (t.name == name)
            return t;
        for (int i = 0; i < t.childCount; i++) {
            Transform found = Find(t.GetChild(i), name);
            if (found != null)
                return found;
        }
        return null;
    }
}

/// <summary>
/// Builds in code the one scene the scripts expect, as Unity would load it from the scene file.
/// </summary>
public static class SceneBuilder {

    /// <summary>
    /// Group IDs: 0 X+, 1 X-, 2 Y+, 3 Y-, 4 Z+, 5 Z- (the two halves on each axis share it).
    /// </summary>
    public static readonly Vector3[] Axes = { Vector3.right, Vector3.right, Vector3.up, Vector3.up, Vector3.forward, Vector3.forward };

    /// <summary>
    /// The named palette: ColourName matches against it, Colour looks names up in it, and the
    /// 8-colour sphere takes its first eight entries in order.
    /// </summary>
    public static readonly (string Name, Color Color)[] Colours = {
        ("red", new Color(1, 0, 0, 1)), ("green", new Color(0, 1, 0, 1)), ("blue", new Color(0, 0, 1, 1)),
        ("yellow", new Color(1, 0.92f, 0.016f, 1)), ("cyan", new Color(0, 1, 1, 1)), ("magenta", new Color(1, 0, 1, 1)),
        ("orange", new Color(1, 0.5f, 0, 1)), ("white", new Color(1, 1, 1, 1)), ("black", new Color(0, 0, 0, 1)),
        ("grey", new Color(0.5f, 0.5f, 0.5f, 1))
    };

    /// <summary>
    /// Statics are cleared before building so that nothing set while building gets wiped;
    /// Engine.LoadScene runs only after every object and reference exists.
    /// </summary>
    public static Scene Build() {
        ResetStatics();
        Engine.BeginScene();
        Scene scene = new Builder().Build();
        Engine.LoadScene();
        return scene;
    }

    /// <summary>
    /// Centre of octant i in sphere space: bit 0 is x, bit 1 y, bit 2 z (set means +).
    /// </summary>
    public static Vector3 Octant(int i) {
        // E.g. i = 5 (bits 0 and 2) gives (0.5, -0.5, 0.5), and i = 3 gives (0.5, 0.5, -0.5).
        return new Vector3((i & 1) != 0 ? 0.5f : -0.5f, (i & 2) != 0 ? 0.5f : -0.5f, (i & 4) != 0 ? 0.5f : -0.5f);
    }

    /// <summary>
    /// IDs 0-1 test x, 2-3 test y and 4-5 test z; an even ID takes the positive half and an odd one
    /// the negative half, and 0 is in neither. E.g. (0.5, -0.5, 0.5) is in groups 0, 3 and 4.
    /// </summary>
    public static bool InGroup(int id, Vector3 p) {
        float v = id < 2 ? p.x : id < 4 ? p.y : p.z;
        return id % 2 == 0 ? v > 0 : v < 0;
    }

    /// <summary>
    /// An octant centre has no zero coordinate, so it always gets exactly three IDs, one per axis,
    /// in ascending order.
    /// </summary>
    static List<int> IdsAt(Vector3 p) {
        return Enumerable.Range(0, 6).Where(id => InGroup(id, p)).ToList();
    }

    /// <summary>
    /// For each ID, the drag direction that raises that group's angle at this place.
    /// </summary>
    static List<SphereSegment.ListWrapper> VectorsAt(Vector3 p) {
        // The cross product of the group's axis and the position is tangent to that group's turn;
        // e.g. ID 0 at (0.5, 0.5, -0.5) gives (0, 0.5, 0.5), normalised to about (0, 0.71, 0.71).
        // Each ID gets a one-entry list.
        return IdsAt(p).Select(id => new SphereSegment.ListWrapper { Vectors = new List<Vector3> { Vector3.Cross(Axes[id], p).normalized } }).ToList();
    }

    static Vector3 Round(Vector3 v) {
        // Snaps each component to the nearest 0.5, clearing float drift after rotations so
        // positions compare equal to Octant results; e.g. 0.4999 becomes 0.5.
        return new Vector3((float) Math.Round(v.x * 2) / 2, (float) Math.Round(v.y * 2) / 2, (float) Math.Round(v.z * 2) / 2);
    }

    /// <summary>
    /// A fresh player starts with fresh statics: the game's static references and lists are
    /// emptied and its flags cleared (InMenu starts true), so a scene built again starts clean.
    /// </summary>
    static void ResetStatics() {
        // DeclaredOnly reads each type's own statics once, not a second time through derived
        // types.
        const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        // Only types from the assembly holding Sphere are reset; names containing < and open
        // generic types are left out, since static fields of an open generic type can't be read.
        foreach (Type type in typeof(Sphere).Assembly.GetTypes().Where(t => !t.Name.Contains('<') && !t.ContainsGenericParameters)) {
            // Constants can't be assigned, so they are skipped.
            foreach (FieldInfo f in type.GetFields(flags).Where(f => !f.IsLiteral)) {
                object value = f.GetValue(null);
                // Lists and dictionaries are emptied in place, which works even on readonly
                // fields; any other field is reset only if it is assignable, with Unity object
                // references set to null and bools set to false, while numbers, strings and other
                // types keep their values.
                if (value is IList list)
                    list.Clear();
                else if (value is IDictionary dictionary)
                    dictionary.Clear();
                else if (!f.IsInitOnly && (typeof(Object).IsAssignableFrom(f.FieldType) || f.FieldType == typeof(bool)))
                    f.SetValue(null, f.FieldType == typeof(bool) ? (object) false : null);
            }
        }
        UIMainMenu.InMenu = true;
    }

    sealed class Builder {
        /// <summary>
        /// The scene being filled; every helper registers what it creates here.
        /// </summary>
        readonly Scene S = new Scene();
        /// <summary>
        /// Each button's click listener reads this when the button is clicked, not when it is made.
        /// </summary>
        UISounds uiSounds;

        /// <summary>
        /// worldPositionStays false makes local positions set later relative to the parent; objects
        /// without a parent become roots, and deactivation comes after parenting.
        /// </summary>
        GameObject Go(string name, Transform parent = null, bool active = true, bool ui = false) {
            GameObject go = new GameObject(name);
            if (ui)
                go.AddComponent<RectTransform>();
            if (parent != null)
                go.transform.SetParent(parent, false);
            else
                S.Roots.Add(go);
            if (!active)
                go.SetActive(false);
            return go;
        }

        GameObject Ui(string name, Transform parent, bool active = true) {
            return Go(name, parent, active, true);
        }

        Text Label(string name, Transform parent, string text, bool active = true) {
            Text t = Ui(name, parent, active).AddComponent<Text>();
            t.text = text;
            return t;
        }

        /// <summary>
        /// A button that plays the click sound and then runs its action; back buttons answer Escape.
        /// </summary>
        Button Btn(string name, Transform parent, UnityAction action, bool active = true, bool back = false) {
            GameObject go = Ui(name, parent, active);
            Button b = go.AddComponent<Button>();
            // The click sound is added first, so it plays before the action on every click.
            b.onClick.AddListener(() => uiSounds.PlayClick());
            if (action != null)
                b.onClick.AddListener(action);
            if (back)
                go.AddComponent<UIBackButton>();
            S.Buttons.Add(name, b);
            return b;
        }

        Toggle Tog(string name, Transform parent, UnityAction<bool> action) {
            Toggle t = Ui(name, parent).AddComponent<Toggle>();
            t.onValueChanged.AddListener(action);
            S.Toggles.Add(name, t);
            return t;
        }

        /// <summary>
        /// A closed tween at its start position; openOnEnable opens it whenever its object shows.
        /// </summary>
        EasyTween Tween(GameObject go, Vector3 from, Vector3 to, bool openOnEnable = false) {
            // The object is placed at its start position, so it begins in the closed state until
            // the tween opens it.
            go.transform.localPosition = from;
            EasyTween t = go.AddComponent<EasyTween>();
            t.StartPosition = from;
            t.EndPosition = to;
            t.Duration = 0.3f;
            if (openOnEnable)
                go.AddComponent<ActivateOnEnable>().EasyTweenStart = t;
            return t;
        }

        /// <summary>
        /// A hidden pop-up whose panel slides in when it opens; yes and no run their action and close it.
        /// </summary>
        UISettings PopUp(string name, Transform parent, string question, string yes, UnityAction yesAction, string no, UnityAction noAction) {
            // Starts hidden and is registered as an overlay, so while shown it covers the controls
            // created before it.
            GameObject go = Ui(name, parent, false);
            UISettings popUp = go.AddComponent<UISettings>();
            S.Overlays.Add(go);
            GameObject panel = Ui(name + "Panel", go.transform);
            // The panel slides up from 1400 below to the centre each time the pop-up is shown.
            popUp.Tweens = new[] { Tween(panel, new Vector3(0, -1400, 0), Vector3.zero, true) };
            Label(name + "Text", panel.transform, question);
            Btn(yes, panel.transform, () => { yesAction?.Invoke(); popUp.Close(); });
            // Only the no button answers Escape, so backing out of a pop-up takes the no path;
            // either action may be null.
            Btn(no, panel.transform, () => { noAction?.Invoke(); popUp.Close(); }, back: true);
            return popUp;
        }

        AudioSource Source(string name, Transform parent) {
            return Go(name, parent).AddComponent<AudioSource>();
        }

        static AudioClip Clip(string name) {
            return new AudioClip { name = name };
        }

        static Color Colour(string name) {
            // First throws if the name isn't in the palette.
            return Colours.First(c => c.Name == name).Color;
        }

        Sphere MakeSphere(string name, int colours, out SphereSegment[] segments) {
            // Built inactive, so no sphere is shown until something enables it.
            GameObject go = Go(name, null, false);
            Sphere sphere = go.AddComponent<Sphere>();
            segments = new SphereSegment[8];
            for (int i = 0; i < 8; i++) {
                Vector3 c = Octant(i);
                GameObject s = Go("Segment" + i, go.transform);
                SphereCollider collider = s.AddComponent<SphereCollider>();
                collider.center = c;
                collider.radius = 0.6f;
                // Two colours give red on top and blue below; four colours split by y and x, e.g.
                // segment 5 at (0.5, -0.5, 0.5) is yellow; eight colours give segment i the i-th
                // palette entry.
                string colour = colours == 2 ? (c.y > 0 ? "red" : "blue")
                    : colours == 4 ? (c.y > 0 ? (c.x > 0 ? "red" : "green") : (c.x > 0 ? "yellow" : "blue"))
                    : Colours[i].Name;
                s.AddComponent<MeshRenderer>().material.color = Colour(colour);
                segments[i] = s.AddComponent<SphereSegment>();
                // IDs and drag vectors describe the segment's starting octant.
                segments[i].SetIDs(IdsAt(c));
                segments[i].SetVectors(VectorsAt(c));
            }
            // An out parameter can't be used inside a lambda, so the array reference is copied to
            // a local first.
            SphereSegment[] all = segments;
            // Six groups, one per ID, each holding the four segments whose octant lies in that
            // half; e.g. group 0 has segments 1, 3, 5 and 7.
            sphere.SegmentGroups = Enumerable.Range(0, 6).Select(id => new SphereSegmentGroup {
                ID = id, RotationAxis = Axes[id], Segments = Enumerable.Range(0, 8).Where(i => InGroup(id, Octant(i))).Select(i => all[i]).ToList()
            }).ToList();
            // Side helpers: two at y ±1.5 for 2 colours and four at (±1.5, ±1.5, 0) for 4 colours;
            // the 8-colour sphere gets a black inner sphere instead.
            if (colours == 2) {
                Go("SideTop", go.transform).AddComponent<SideHelper>().transform.localPosition = new Vector3(0, 1.5f, 0);
                Go("SideBottom", go.transform).AddComponent<SideHelper>().transform.localPosition = new Vector3(0, -1.5f, 0);
            } else if (colours == 4) {
                for (int q = 0; q < 4; q++) {
                    Vector3 p = new Vector3(q % 2 == 0 ? 1.5f : -1.5f, q < 2 ? 1.5f : -1.5f, 0);
                    Go("Side" + q, go.transform).AddComponent<SideHelper>().transform.localPosition = p;
                }
            } else {
                GameObject inner = Go("InnerSphere", go.transform);
                inner.AddComponent<MeshRenderer>().material.color = Colour("black");
                inner.AddComponent<SphereInnerColorController>();
            }
            return sphere;
        }

        /// <summary>
        /// Turns the solved layout by the given (group, angle) turns, stores the result as the
        /// sphere's TutorialState, and gives the tutorial a camera step and then one step undoing
        /// each turn, newest first, on the segment at the top right front. IDs, vectors and groups
        /// belong to the place a segment ends in.
        /// </summary>
        static void SetupTutorial(Tutorial tutorial, Sphere sphere, SphereSegment[] segments, GameObject hint, params (int Id, float Angle)[] turns) {
            // Index i follows segment i: pos is where it now sits and rot is its accumulated
            // rotation, while angles keeps each group's running angle.
            Vector3[] pos = Enumerable.Range(0, 8).Select(Octant).ToArray();
            Quaternion[] rot = Enumerable.Repeat(Quaternion.identity, 8).ToArray();
            float[] angles = new float[6];
            List<Tutorial.Step> undo = new List<Tutorial.Step>();
            foreach ((int id, float angle) in turns) {
                Quaternion q = Quaternion.AngleAxis(angle, Axes[id]);
                // Membership uses the current positions, so a later turn moves whichever segments
                // an earlier turn brought into that half.
                List<int> members = Enumerable.Range(0, 8).Where(i => InGroup(id, pos[i])).ToList();
                foreach (int i in members) {
                    rot[i] = q * rot[i];
                    // The new rotation is applied on the left so it composes with earlier turns,
                    // and positions are snapped back to exact ±0.5 values.
                    pos[i] = Round(q * pos[i]);
                }
                // Inserting at the front gives newest-first order. Undoing turns the opposite way
                // (PositiveRotation when the turn was negative) back to the angle the group had
                // before this turn. pos is the layout just after this turn, which is what the
                // player faces at this step because later turns are undone first, and the unlocked
                // segment is whichever one now sits at octant 3 in this group.
                undo.Insert(0, new Tutorial.Step {
                    GroupID = id, PositiveRotation = angle < 0, TargetAngle = angles[id],
                    UnlockedSegments = Enumerable.Range(0, 8).Where(i => InGroup(id, pos[i]) && pos[i] == Octant(3)).Select(i => segments[i]).ToList()
                });
                // Updated after the step is built, so TargetAngle keeps the earlier value.
                angles[id] += angle;
            }
            // Each segment's IDs, vectors and group IDs are recomputed for its end position; the
            // move and time counters start at zero.
            sphere.TutorialState = JsonUtility.ToJson(new SphereState {
                SegmentStates = Enumerable.Range(0, 8).Select(i => new SphereSegmentState {
                    SegmentName = segments[i].name, LocalRotation = rot[i], IDs = IdsAt(pos[i]), Vectors = VectorsAt(pos[i]), GroupIDs = IdsAt(pos[i])
                }).ToList(),
                GroupStates = Enumerable.Range(0, 6).Select(id => new SegmentGroupState { ID = id, Angle = angles[id] }).ToList(),
                Rotations = 0,
                TimeElapsed = 0
            });
            tutorial.Sphere = sphere;
            // The camera step with the hint always comes first.
            tutorial.Steps = new List<Tutorial.Step> { new Tutorial.Step { Camera = true, Hint = hint } };
            tutorial.Steps.AddRange(undo);
        }

        public Scene Build() {
            // Camera: anchor (spun by the intro and the win) > rig (orbited by drags) > camera.
            GameObject anchor = Go("CameraRotationAnchor");
            GameObject rig = Go("CameraRig", anchor.transform);
            GameObject cameraGo = Go("Main Camera", rig.transform);
            cameraGo.tag = "MainCamera";
            // Four units back along local z, the same as CameraBehaviour.Distance below.
            cameraGo.transform.localPosition = new Vector3(0, 0, -4);
            S.Camera = cameraGo.AddComponent<Camera>();
            BloomOptimized bloom = cameraGo.AddComponent<BloomOptimized>();
            // A second bloom, also off, becomes the pause menu's camera effect; the first one goes
            // to CameraBehaviour.
            BloomOptimized pauseEffect = cameraGo.AddComponent<BloomOptimized>();
            bloom.enabled = false;
            pauseEffect.enabled = false;
            CameraBehaviour cameraBehaviour = S.CameraBehaviour = rig.AddComponent<CameraBehaviour>();

            // All three spheres are roots created before the canvas; only the 2- and 4-colour
            // segment arrays are kept, for the tutorials.
            S.Sphere2Colors = MakeSphere("Sphere2Colors", 2, out SphereSegment[] segments2);
            S.Sphere4Colors = MakeSphere("Sphere4Colors", 4, out SphereSegment[] segments4);
            S.Sphere8Colors = MakeSphere("Sphere8Colors", 8, out _);
            cameraBehaviour.Target = S.Sphere8Colors.transform;
            cameraBehaviour.Distance = 4;
            // A degree a pixel would turn the view past the tutorial's halves in its camera step.
            cameraBehaviour.HorizontalSpeed = cameraBehaviour.VerticalSpeed = 0.25f;
            cameraBehaviour.Bloom = bloom;
            // The light effect and the help spheres start hidden.
            GameObject lightFX = Go("LightFX", null, false);
            GameObject[] helpSpheres = { Go("HelpSphere2Colors", null, false), Go("HelpSphere4Colors", null, false), Go("HelpSphere8Colors", null, false) };

            Go("App42").AddComponent<App42>();
            StatisticsController statistics = S.StatisticsController = Go("Statistics").AddComponent<StatisticsController>();
            Go("Ads").AddComponent<Ads>();
            Share share = Go("Share").AddComponent<Share>();

            GameObject sound = Go("Sound");
            // Each sound component sits on its own AudioSource object under Sound, the object
            // later handed to the sound toggle.
            GameSounds gameSounds = Source("GameSounds", sound.transform).gameObject.AddComponent<GameSounds>();
            gameSounds.RotationClip = Clip("Rotation");
            gameSounds.RotationStoppedClip = Clip("RotationStopped");
            gameSounds.RotationCanceledClip = Clip("RotationCanceled");
            Source("WinSound", sound.transform).gameObject.AddComponent<WinSound>()._winSound = Clip("Win");
            uiSounds = Source("UISounds", sound.transform).gameObject.AddComponent<UISounds>();
            uiSounds.ClickClip = Clip("Click");
            GameObject music = Go("Music");
            S.MusicSource = Source("MusicPlayer", music.transform);
            S.MusicSource.gameObject.AddComponent<MusicBehaviour>().MusicSource = S.MusicSource;

            // The intro: the sphere shows, the camera spins, eight random turns, then the spin ends.
            GameObject animatorGo = Go("GameAnimator");
            // Two events at 0 s, eight turns 0.2 s apart at 0.3, 0.5 ... 1.7 s, and the stop at 2
            // s.
            List<AnimationEvent> events = new List<AnimationEvent> {
                new AnimationEvent { time = 0, functionName = "ActivateSphere" }, new AnimationEvent { time = 0, functionName = "StartAnimation" }
            };
            for (int i = 0; i < 8; i++)
                events.Add(new AnimationEvent { time = 0.3f + 0.2f * i, functionName = "RotateRandomSphereGroup" });
            events.Add(new AnimationEvent { time = 2, functionName = "StopAnimations" });
            animatorGo.AddComponent<Animator>().AddClip("Disassemble", events.ToArray());
            GameAnimator gameAnimator = S.GameAnimator = animatorGo.AddComponent<GameAnimator>();

            GameObject switcherGo = Go("SphereSwitcher");
            SphereSwitcher switcher = S.SphereSwitcher = switcherGo.AddComponent<SphereSwitcher>();
            // The save controller shares the switcher's object and is given the switcher reference
            // directly.
            SaveLoadController saveLoad = switcherGo.AddComponent<SaveLoadController>();
            saveLoad.SphereSwitcher = switcher;
            S.Tutorial2Colors = Go("Tutorial2Colors").AddComponent<Tutorial>();
            S.Tutorial4Colors = Go("Tutorial4Colors").AddComponent<Tutorial>();

            Transform canvas = Ui("Canvas", null).transform;
            // The settings stay loaded so saved mute and pro mode apply from the start; their toggles sit in the pause menu.
            GameObject settings = Ui("Settings", canvas);
            UISoundToggle soundToggle = S.UISoundToggle = settings.AddComponent<UISoundToggle>();
            UIProModeToggle proModeToggle = S.UIProModeToggle = settings.AddComponent<UIProModeToggle>();
            // Declared here and assigned near the end; the RemoveAds lambdas capture the variable,
            // so they see the window once it exists.
            UISettings removeAdsWindow = null;

            GameObject menuGo = Ui("MainMenu", canvas);
            UIMainMenu menu = S.UIMainMenu = menuGo.AddComponent<UIMainMenu>();
            // The HUD and pause menu start hidden; the pause menu is an overlay and, because it is
            // created after MainMenu and HUD, it covers them while shown.
            GameObject hud = S.HUD = Ui("HUD", canvas, false);
            GameObject pauseGo = S.PauseMenu = Ui("PauseMenu", canvas, false);
            S.Overlays.Add(pauseGo);
            PauseController pause = S.PauseController = pauseGo.AddComponent<PauseController>();

            // Main menu.
            UnityAction[] selectLevel = { menu.SelectLevel1, menu.SelectLevel2, menu.SelectLevel3 };
            GameObject[] selected = new GameObject[3], unlocked = new GameObject[3], won = new GameObject[3];
            for (int i = 0; i < 3; i++) {
                // Each level button holds three hidden markers, which are passed to the menu as
                // its sprite arrays.
                Transform level = Btn("Level" + (i + 1), menuGo.transform, selectLevel[i]).transform;
                selected[i] = Ui("Level" + (i + 1) + "Selected", level, false);
                unlocked[i] = Ui("Level" + (i + 1) + "Unlocked", level, false);
                won[i] = Ui("Level" + (i + 1) + "Won", level, false);
            }
            // Play starts hidden, and its tween places it at y -900, below its open spot at -400.
            Button play = Btn("Play", menuGo.transform, menu.SelectAndPlay, false);
            Btn("RemoveAds", menuGo.transform, () => removeAdsWindow.Open());
            // Welcome is created after the level, Play and RemoveAds buttons, so while shown it
            // covers them, while its own Start button stays reachable.
            GameObject welcome = Ui("Welcome", menuGo.transform, false);
            S.Overlays.Add(welcome);
            Label("WelcomeText", welcome.transform, "Welcome!");
            Btn("Start", welcome.transform, menu.Init);
            menu.LevelSelectedSprites = selected;
            menu.LevelUnlockedSprites = unlocked;
            menu.LevelWonSprites = won;
            menu.SkipPopUp = PopUp("MenuSkipPopUp", menuGo.transform, "This level is locked. Play it anyway?", "MenuSkipYes", menu.SelectLevel, "MenuSkipNo", null);
            menu.PlayTween = Tween(play.gameObject, new Vector3(0, -900, 0), new Vector3(0, -400, 0));
            menu.WelcomeGOs = new[] { welcome };
            menu.HUD = hud;
            menu.SphereSwitcher = switcher;
            menu.PauseController = pause;

            // HUD.
            Btn("Pause", hud.transform, pause.Pause, back: true);
            Text timeText = Label("Time", hud.transform, "00:00", false);
            Text movesText = Label("ProMoves", hud.transform, "Moves: 0", false);
            Ui("FPS", hud.transform).AddComponent<Text>().gameObject.AddComponent<FPSDisplay>();
            GameObject proModeLabel = Label("ProModeLabel", hud.transform, "Pro mode", false).gameObject;
            GameObject congratulations = Label("Congratulations", hud.transform, "Congratulations!", false).gameObject;
            Text unlockLabel = Label("UnlockLabel", hud.transform, "", false);
            Button continueButton = Btn("Continue", hud.transform, switcher.Continue, false);
            Button retryButton = Btn("Retry", hud.transform, switcher.RetryInProMode, false);
            Button shareButton = Btn("Share", hud.transform, share.ShareScore, false);
            Btn("SimulateWin", hud.transform, switcher.SimulateWin);
            GameObject bottomBar = Ui("BottomBar", hud.transform);
            bottomBar.AddComponent<UIBannerOffset>().Offset = 100;
            // Help and Undo are created with no action so their component can be added first; the
            // listener is added afterwards, still after the click sound.
            Button help = Btn("Help", bottomBar.transform, null);
            UIHelpButton helpButton = S.UIHelpButton = help.gameObject.AddComponent<UIHelpButton>();
            helpButton.HelpButtonTween = Tween(help.gameObject, new Vector3(300, -800, 0), new Vector3(300, -560, 0));
            help.onClick.AddListener(helpButton.ShowHelp);
            Button undo = Btn("Undo", bottomBar.transform, null);
            UICancelButton cancel = S.UICancelButton = undo.gameObject.AddComponent<UICancelButton>();
            cancel.Tween = Tween(undo.gameObject, new Vector3(-300, -800, 0), new Vector3(-300, -560, 0));
            undo.onClick.AddListener(cancel.Cancel);
            // A hidden help overlay created after the HUD's other controls, so it covers them
            // while shown; its content slides down from above each time it shows.
            GameObject helpPanel = Ui("HelpPanel", hud.transform, false);
            S.Overlays.Add(helpPanel);
            GameObject helpContent = Ui("HelpContent", helpPanel.transform);
            Tween(helpContent, new Vector3(0, 1400, 0), Vector3.zero, true);
            Label("HelpText", helpContent.transform, "Drag a segment to turn its half of the sphere; drag beside it to turn the camera.");
            Btn("CloseHelp", helpContent.transform, helpButton.HideHelp, back: true);
            helpButton.Help = helpPanel;
            helpButton.HelpSpheres = helpSpheres;

            // Pause menu: its two panels slide in whenever it shows.
            GameObject pausePanel = Ui("PausePanel", pauseGo.transform);
            EasyTween pauseTween = Tween(pausePanel, new Vector3(0, 1400, 0), Vector3.zero, true);
            Btn("Resume", pausePanel.transform, pause.Unpause, back: true);
            Btn("Restart", pausePanel.transform, pause.Restart);
            UnityAction[] playLevel = { pause.PlayLevel1, pause.PlayLevel2, pause.PlayLevel3 };
            Image[] levelBGs = new Image[3], levelSprites = new Image[3];
            Button[] levelButtons = new Button[3];
            for (int i = 0; i < 3; i++) {
                levelButtons[i] = Btn("PauseLevel" + (i + 1), pausePanel.transform, playLevel[i]);
                // The background Image sits on the button object itself, and the icon on a child.
                levelBGs[i] = levelButtons[i].gameObject.AddComponent<Image>();
                levelSprites[i] = Ui("PauseLevel" + (i + 1) + "Icon", levelButtons[i].transform).AddComponent<Image>();
            }
            Btn("PauseRemoveAds", pausePanel.transform, () => removeAdsWindow.Open());
            GameObject settingsPanel = Ui("SettingsPanel", pauseGo.transform);
            // Slides up from below to y -500, beneath the pause panel.
            EasyTween settingsTween = Tween(settingsPanel, new Vector3(0, -1400, 0), new Vector3(0, -500, 0), true);
            Toggle soundOff = Tog("SoundToggle", settingsPanel.transform, soundToggle.ToggleSound);
            Toggle musicOff = Tog("MusicToggle", settingsPanel.transform, soundToggle.ToggleMusic);
            Toggle proMode = Tog("ProModeToggle", settingsPanel.transform, proModeToggle.ToggleProMode);
            pause.CameraEffect = pauseEffect;
            pause.SphereSwitcher = switcher;
            // The three pop-ups are created after both panels, so any of them, while shown, covers
            // the pause buttons and toggles.
            pause.SkipPopUp = PopUp("PauseSkipPopUp", pauseGo.transform, "This level is locked. Play it anyway?", "PauseSkipYes", pause.Play, "PauseSkipNo", null);
            pause.RestartPopUp = PopUp("RestartPopUp", pauseGo.transform, "Start again?", "RestartYes", pause.ConfirmRestart, "RestartNo", pause.CancelRestart);
            pause.SwitchPopUp = PopUp("SwitchPopUp", pauseGo.transform, "Leave this sphere?", "SwitchYes", pause.ConfirmRestart, "SwitchNo", null);
            pause.Tweens = new[] { pauseTween, settingsTween };
            pause.LevelButtonBGs = levelBGs;
            pause.LevelButtonSprites = levelSprites;
            pause.LevelButtons = levelButtons;

            soundToggle.MusicGO = music;
            soundToggle.SoundGO = sound;
            soundToggle.SoundToggles = new[] { soundOff };
            soundToggle.MusicToggles = new[] { musicOff };
            proModeToggle.ProModeGO = proModeLabel;
            proModeToggle.Toggles = new[] { proMode };
            // The pro-mode toggle's image lives on the toggle's own object.
            proModeToggle.ProModeToggleImages = new[] { proMode.gameObject.AddComponent<Image>() };

            // Captured like removeAdsWindow: the confirm lambda reads removeAds when clicked,
            // after the component below has been added to the window's confirm button.
            UIRemoveAdsButton removeAds = null;
            // Created under the canvas after the pause menu, so while shown it covers the main
            // menu, HUD and pause controls.
            removeAdsWindow = PopUp("RemoveAdsWindow", canvas, "Remove the ads?", "ConfirmRemoveAds", () => removeAds.OnRemoveAdsConfirmed(), "CancelRemoveAds", null);
            removeAds = S.Buttons["ConfirmRemoveAds"].gameObject.AddComponent<UIRemoveAdsButton>();

            // Statistics panel, shown after the 8-colour win.
            GameObject statsPanel = S.StatsPanel = Ui("StatsPanel", canvas, false);
            statsPanel.AddComponent<StatsMusicBehaviour>().MusicSource = S.MusicSource;
            statistics.Panel = statsPanel;
            statistics.PlayersText = Label("StatsPlayers", statsPanel.transform, "");
            statistics.WinnersText = Label("StatsWinners", statsPanel.transform, "");
            statistics.WorldBestTimeText = Label("StatsWorldBest", statsPanel.transform, "");
            statistics.TimePlaceText = Label("StatsPlace", statsPanel.transform, "");
            statistics.MovesPlaceText = Label("StatsMovesPlace", statsPanel.transform, "");
            Text loading = Label("StatsLoadingText", statsPanel.transform, "Loading");
            loading.gameObject.AddComponent<UIStatsLoadingText>().Delay = 0.3f;
            GameObject spinner = Ui("StatsSpinner", statsPanel.transform);
            spinner.AddComponent<UILoading>();
            statistics.LoadingGOs = new[] { loading.gameObject, spinner };

            // The camera hint is shared by both tutorials, whose first step shows it.
            GameObject hint = S.CameraHint = Ui("CameraHint", canvas, false);
            Ui("CameraHintArrow", hint.transform);
            hint.AddComponent<UITutorialCrossArrow>();

            gameAnimator.Sphere = S.Sphere8Colors;
            gameAnimator.CameraBehaviour = cameraBehaviour;
            gameAnimator.UIMainMenu = menu;
            gameAnimator.UIProModeToggle = proModeToggle;
            gameAnimator.CameraRotationAnchor = anchor.transform;
            gameAnimator.RotationSpeed = 180;
            gameAnimator.LastRotationMinSpeed = 180;
            gameAnimator.LastRotationSnapAngle = 5;
            gameAnimator.AssembledRotationSpeed = 1;
            gameAnimator.LightFX = lightFX;
            gameAnimator.AssembledGOsDelay = 1;
            gameAnimator.StatisticsDelay = 2;
            gameAnimator.AssembledSecondRotationSpeed = 1;
            gameAnimator.TimeText = timeText;
            gameAnimator.ProMovesText = movesText;
            gameAnimator.CongratulationsLabel = congratulations;
            gameAnimator.ContinueButton = continueButton.gameObject;
            gameAnimator.UnlockLabel = unlockLabel;
            gameAnimator.UnlockLabelDelay = 2.5f;
            gameAnimator.RetryButton = retryButton.gameObject;
            gameAnimator.ShareButton = shareButton.gameObject;
            gameAnimator.TwoColorSphereUnlockText = "The 4-colour sphere is unlocked!";
            gameAnimator.FourColorSphereUnlockText = "The 8-colour sphere is unlocked!";

            // Scrambling is on, and the time and move labels are handed to the switcher as the
            // objects to hide while it scrambles.
            switcher.Scramble = true;
            switcher.Sphere2Colors = S.Sphere2Colors;
            switcher.Sphere4Colors = S.Sphere4Colors;
            switcher.Sphere8Colors = S.Sphere8Colors;
            switcher.Tutorial2Colors = S.Tutorial2Colors;
            switcher.Tutorial4Colors = S.Tutorial4Colors;
            switcher.HideWhileScrambling = new[] { timeText.gameObject, movesText.gameObject };
            switcher.GameAnimator = gameAnimator;
            switcher.CameraBehaviour = cameraBehaviour;
            switcher.PauseController = pause;
            switcher.SaveLoadController = saveLoad;
            switcher.UIProModeToggle = proModeToggle;
            switcher.UIMainMenu = menu;

            // One turn of group 0 by 90°, so the 2-colour tutorial has the camera step and then
            // one step undoing group 0 back to 0°.
            SetupTutorial(S.Tutorial2Colors, S.Sphere2Colors, segments2, hint, (0, 90));
            // Two turns give the steps camera, undo group 2 to 0°, then undo group 0 to 0°; the
            // stored state has groups 0 and 2 at 90°.
            SetupTutorial(S.Tutorial4Colors, S.Sphere4Colors, segments4, hint, (0, 90), (2, 90));
            return S;
        }
    }
}
