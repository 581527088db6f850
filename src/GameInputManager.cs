/*
 * Turns keyboard, mouse and gamepad input into named game controls and movement axes.
 * RefreshControlMapping rebuilds everything in a fixed order: first the keyboard defaults, then
 * the gamepad bindings read from SaveData.settings.gamepadSettings, then Link, which copies
 * entries between controls so that combined controls pick up both. Each control holds a list of
 * entries, each either a KeyCode or an axis predicate, and GetKey, GetKeyDown and GetKeyUp OR the
 * results across that list. Stick, D-pad and trigger values come from Unity's "Axis N" input names
 * through gamepadAxisMapping. A persistent GamePadChecker polls every frame and switches
 * usingGamepad and the cursor lock between gamepad use and keyboard/mouse use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.SceneManagement;
using TMPro;
using ExtensionMethods = Mivoza.ExtensionMethods;
using UnityEngine.UI;
using System.Runtime.InteropServices.ComTypes;
using Mivoza;
using Debug = UnityEngine.Debug;

public static class GameInputManager
{
    /// <summary>
    /// Logical controls that callers query. JumpNoForward and SelectOrLeftMouse get entries only
    /// through Link, and AnyKeyboardMouse gets all but Mouse0 that way.
    /// </summary>
    public enum Control
    {
        None,
        Select,
        Forward, Back, Left, Right,
        Cancel,
        LeftMouse, RightMouse,
        Jump,
        Skip,
        GiveUp,
        AnyKeyboardMouse,
        JumpNoForward,
        SelectOrLeftMouse,
        Shoot,
        Thrust,
        Dive,
        Menu,
		Pause,
		Quit,
		Inventory,
        ZoomIn,
        ZoomOut,
        Build,
        ResetCamera
    }
    /// <summary>
    /// Physical gamepad axes; each one maps to a zero-based Unity axis index and an inverted flag
    /// in gamepadAxisMapping.
    /// </summary>
    public enum GamepadAxis
    {
        None,
        LeftStickHorizontal, LeftStickVertical, RightStickHorizontal, RightStickVertical,
        DPadHorizontal, DPadVertical,
        LeftTrigger,
        RightTrigger
    }

    /// <summary>
    /// Per control, the bindings that trigger it. An entry with a KeyCode is read with
    /// Input.GetKey*, and its Func is then ignored. An entry without a KeyCode calls its Func
    /// instead. An entry with neither never fires.
    /// </summary>
    static Dictionary<Control, List<(KeyCode?, Func<bool>)>> keyActionMapping;
    /// <summary>
    /// JoystickButton0 to JoystickButton19, scanned in this order by AnyGamePadPress; the first one
    /// pressed wins.
    /// </summary>
    static List<KeyCode> gamepadButtons;
    /// <summary>
    /// Maps each axis to (zero-based Unity axis index, inverted). HorizontalMain and the similar
    /// methods index it directly, so every axis they read must be present; ResetControllerMapping's
    /// defaults add all six stick and D-pad axes.
    /// </summary>
    static Dictionary<GamepadAxis, (int, bool)> gamepadAxisMapping;
    /// <summary>
    /// Baseline reading per axis index, taken by ResetBaseStoredAxisValue. AnyAxisDown measures
    /// movement against it. Until the first reset every baseline is zero.
    /// </summary>
    static float[] storedAxisValue;
    /// <summary>
    /// Per axis predicate: frame sampled, value on the previous frame, value on that frame.
    /// </summary>
    static Dictionary<Func<bool>, (int, bool, bool)> axisPredicateStates = new Dictionary<Func<bool>, (int, bool, bool)>();
    /// <summary>
    /// Number of axes scanned by AnyAxisDown and ResetBaseStoredAxisValue, which means the names
    /// "Axis 1" to "Axis 28". Each must exist in the Input Manager, because Input.GetAxis throws
    /// for an unknown name.
    /// </summary>
    const int axisCount = 28;
    /// <summary>
    /// Pending delayed mode switch. It is stopped before a new one is scheduled, so the input seen
    /// last within a frame decides the mode.
    /// </summary>
    static Mivoza.Co.Routine gamepadChecker;

    /// <summary>
    /// Set to true after gamepad input and false after mouse or keyboard input, inside a callback
    /// scheduled through Co.WaitOneFrame rather than at once.
    /// </summary>
    public static bool usingGamepad { get; private set; }

    public class DestroyLoader : MonoBehaviour
    {
        /// <summary>
        /// RuntimeInitializeOnLoadMethod makes Unity call this once at game start. The checker
        /// object is marked DontDestroyOnLoad, so it keeps polling across scene loads.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        public static void Init()
        {
            DontDestroyOnLoad(new GameObject("GamepadChecker").AddComponent<GamePadChecker>());
        }
    }

    public class GamePadChecker : MonoBehaviour
    {
        private void Awake()
        {
            StartCoroutine(UpdateGamepadChecker());
        }

        private static IEnumerator UpdateGamepadChecker()
        {
            while (true)
            {
                // A joystick button pressed this frame, or a D-pad held past 0.5, selects gamepad
                // mode; sticks and triggers are not checked because includeAxis is false.
                if (AnyGamePadPress(false, out _, out _))
                {
                    if (gamepadChecker != null && gamepadChecker.running)
                    {
                        gamepadChecker.Stop();
                    }
                    
                    gamepadChecker = Mivoza.Co.WaitOneFrame().Then(() =>
                    {
                        CursorLockState(true);
                        usingGamepad = true;
                    });
                }
                // && binds tighter than ||, so the gamepad exclusion guards only Input.anyKeyDown.
                // A held mouse button still selects keyboard mode on a frame that also has a
                // gamepad press, and because this block runs second, its routine replaces the
                // gamepad one.
                if (GetKey(Control.LeftMouse) || GetKey(Control.RightMouse) || Input.anyKeyDown && !AnyGamePadPress(false, out _, out _))
                {
                    if (gamepadChecker != null && gamepadChecker.running)
                    {
                        gamepadChecker.Stop();
                    }
                    
                    gamepadChecker = Mivoza.Co.WaitOneFrame().Then(() =>
                    {
                        CursorLockState(false);
                        usingGamepad = false;
                    });
                }

                // Yielding null resumes on the next frame, so the check runs once per frame for as
                // long as the object lives.
                yield return null;
            }
        }
    }

    /// <summary>
    /// The static constructor runs before the class is first used, so the first GetKey call already
    /// has full mappings built from SaveData.
    /// </summary>
    static GameInputManager()
    {
        gamepadButtons = new List<KeyCode>
        {
            KeyCode.JoystickButton0,
            KeyCode.JoystickButton1,
            KeyCode.JoystickButton2,
            KeyCode.JoystickButton3,
            KeyCode.JoystickButton4,
            KeyCode.JoystickButton5,
            KeyCode.JoystickButton6,
            KeyCode.JoystickButton7,
            KeyCode.JoystickButton8,
            KeyCode.JoystickButton9,
            KeyCode.JoystickButton10,
            KeyCode.JoystickButton11,
            KeyCode.JoystickButton12,
            KeyCode.JoystickButton13,
            KeyCode.JoystickButton14,
            KeyCode.JoystickButton15,
            KeyCode.JoystickButton16,
            KeyCode.JoystickButton17,
            KeyCode.JoystickButton18,
            KeyCode.JoystickButton19,
        };
        storedAxisValue = new float[axisCount];

        RefreshControlMapping();
    }

    /// <summary>
    /// The order matters. InitializeDictionary replaces both dictionaries and adds the keyboard
    /// keys, CreateGamepadMap adds the saved gamepad bindings, and Link runs last so that copied
    /// controls include gamepad entries too; for example, Jump receives Select's JoystickButton1.
    /// Call this after changing any gamepad setting.
    /// </summary>
    public static void RefreshControlMapping()
    {
        InitializeDictionary();
        CreateGamepadMap();
        Link();
    }

    static void InitializeDictionary()
    {
        keyActionMapping = new Dictionary<Control, List<(KeyCode?, Func<bool>)>>();
        gamepadAxisMapping = new Dictionary<GamepadAxis, (int, bool)>();
        CreateMap();
    }

    static void CreateGamepadMap()
    {
        // ResetControllerMapping writes exactly 12 defaults, six buttons and six axes. Any other
        // count, including an empty list, therefore discards the saved list and restores the
        // defaults.
        if (SaveData.settings.gamepadSettings.Count != 12)
        {
            ResetControllerMapping();
        }

        // The ZoomIn and ZoomOut defaults set both a control and an axis, so each of them
        // registers a button entry as well as a trigger axis mapping.
        foreach (SaveData.Settings.GamepadSetting setting in SaveData.settings.gamepadSettings)
        {
            if (setting.control != Control.None)
            {
                AddButton(setting);
            }

            if (setting.axisControl != GamepadAxis.None)
            {
                AddAxis(setting);
            }
        }
    }

    static void AddButton(SaveData.Settings.GamepadSetting setting)
    {
        // A gamepad Shoot binding also gives Thrust an entry, but only with its key; an axis-bound
        // Shoot adds no predicate to Thrust.
        if (setting.control == Control.Shoot)
        {
            AddKeyMapping(Control.Thrust, setting.key);
        }
        // For an axis binding the key is null and the predicate carries the binding; for a button
        // binding the axis is -1 and the predicate is null.
        AddKeyMapping(setting.control, setting.key, MapAxisControlToFunc(setting.axis));
    }
    static void AddAxis(SaveData.Settings.GamepadSetting setting)
    {
        AddAxisMapping(setting.axisControl, setting.axis, setting.inverted);
    }

    /// <summary>
    /// Returns null for -1, meaning no axis. Otherwise it returns a predicate that is true while
    /// the axis reads above 0.5, so only the positive direction counts, and the inverted flag is
    /// not applied.
    /// </summary>
    public static Func<bool> MapAxisControlToFunc(int axis)
    {
        if (axis == -1)
        {
            return null;
        }
        
        return () => Input.GetAxis(GetAxisName(axis)) > 0.5f;
    }
    /// <summary>
    /// Replaces the saved list with six button defaults and six axis defaults, the 12 entries that
    /// CreateGamepadMap checks for.
    /// </summary>
    public static void ResetControllerMapping()
    {
        SaveData.settings.gamepadSettings = new List<SaveData.Settings.GamepadSetting>();

        AddDefaultSetting(Control.Select);
        AddDefaultSetting(Control.Cancel);
        AddDefaultSetting(Control.Menu);
        AddDefaultSetting(Control.ZoomIn);
        AddDefaultSetting(Control.ZoomOut);
        AddDefaultSetting(Control.Build);
        
        AddDefaultSetting(GamepadAxis.DPadHorizontal);
        AddDefaultSetting(GamepadAxis.LeftStickHorizontal);
        AddDefaultSetting(GamepadAxis.DPadVertical);
        AddDefaultSetting(GamepadAxis.LeftStickVertical);
        AddDefaultSetting(GamepadAxis.RightStickHorizontal);
        AddDefaultSetting(GamepadAxis.RightStickVertical);
    }

    /// <summary>
    /// Builds the default binding for a control, appends it to the saved list and returns it. The
    /// arguments are control, axis, key, axis index and inverted. A control without a gamepad
    /// default logs an error and returns null without adding anything.
    /// </summary>
    public static SaveData.Settings.GamepadSetting AddDefaultSetting(Control control)
    {
        var setting = control switch
        {
            Control.Select => new SaveData.Settings.GamepadSetting(control, GamepadAxis.None, (KeyCode?) KeyCode.JoystickButton1, -1, false),
            Control.Cancel => new SaveData.Settings.GamepadSetting(control, GamepadAxis.None, (KeyCode?) KeyCode.JoystickButton2, -1, false),
            Control.Menu => new SaveData.Settings.GamepadSetting(control, GamepadAxis.None, (KeyCode?) KeyCode.JoystickButton12, -1, false),
            Control.ZoomIn => new SaveData.Settings.GamepadSetting(control, GamepadAxis.LeftTrigger, null, 5, false),
            Control.ZoomOut => new SaveData.Settings.GamepadSetting(control, GamepadAxis.RightTrigger, null, 4, false),
            Control.Build => new SaveData.Settings.GamepadSetting(control, GamepadAxis.None, (KeyCode?)KeyCode.JoystickButton4, -1, false),
            _ => null
        };

        if (setting == null)
        {
            Debug.LogError($"Control not supported by gamepad {control}");
            return null;
        }
        SaveData.settings.gamepadSettings.Add(setting);
        return setting;
    }

    /// <summary>
    /// The vertical axes default to inverted, so GetAxisValue negates them. LeftTrigger and
    /// RightTrigger are not handled here; their mappings come from the ZoomIn and ZoomOut defaults.
    /// </summary>
    public static SaveData.Settings.GamepadSetting AddDefaultSetting(GamepadAxis gamepadAxis)
    {
        var setting = gamepadAxis switch
        {
            GamepadAxis.DPadHorizontal => new SaveData.Settings.GamepadSetting(Control.None, gamepadAxis, null, 6, false),
            GamepadAxis.LeftStickHorizontal => new SaveData.Settings.GamepadSetting(Control.None, gamepadAxis, null, 0, false),        GamepadAxis.RightStickHorizontal => new SaveData.Settings.GamepadSetting(Control.None, gamepadAxis, null, 2, false),
            GamepadAxis.DPadVertical => new SaveData.Settings.GamepadSetting(Control.None, gamepadAxis, null, 7, true),
            GamepadAxis.LeftStickVertical => new SaveData.Settings.GamepadSetting(Control.None, gamepadAxis, null, 1, true),
            GamepadAxis.RightStickVertical => new SaveData.Settings.GamepadSetting(Control.None, gamepadAxis, null, 3, true),
            _ => null
        };

        if (setting == null)
        {
            Debug.LogError($"Axis not supported by gamepad {gamepadAxis}");
            return null;
        }
        SaveData.settings.gamepadSettings.Add(setting);
        return setting;
    }

    /// <summary>
    /// Converts a zero-based index into a Unity input axis name, so index 0 reads "Axis 1".
    /// </summary>
    public static string GetAxisName(int axisNumber)
    {
        //Axis numbers have one less than the actual display names.
        return $"Axis {axisNumber + 1}";
    }

   

	/// <summary>
	/// Combines the main horizontal and vertical input and shortens only vectors longer than 1. For
	/// example, (1,1) has magnitude about 1.414 and becomes about (0.707,0.707), while (0.5,0.5) is
	/// returned unchanged.
	/// </summary>
	public static Vector2 vector
	{
        get
        {
            Vector2 vector = new Vector2(HorizontalMain(), VerticalMain());
            
            //Make sure not going faster than 1
            if (vector.magnitude > 1)
            {
                return vector.normalized;
            }
            
            return vector;
        }
    }
        
        

    /// <summary>
    /// Locked hides the pointer and holds it at the centre of the game view; unlocked shows it and
    /// frees it.
    /// </summary>
    static void CursorLockState(bool locked)
    {
        Cursor.visible = !locked;
        Cursor.lockState = locked ? CursorLockMode.Locked : CursorLockMode.None;
    }

    /// <summary>
    /// Keyboard and mouse defaults. One key can feed several controls: Space drives Select, Jump,
    /// Skip, Shoot, Thrust and Dive, and Q drives both Quit and ZoomOut.
    /// </summary>
    static void CreateMap()
    {
        AddKeyMapping(Control.Select, KeyCode.Return);
        AddKeyMapping(Control.Select, KeyCode.KeypadEnter);
        AddKeyMapping(Control.Select, KeyCode.Space);

        AddKeyMapping(Control.Forward, KeyCode.W);
        AddKeyMapping(Control.Forward, KeyCode.UpArrow);
        AddKeyMapping(Control.Back, KeyCode.S);
        AddKeyMapping(Control.Back, KeyCode.DownArrow);
        AddKeyMapping(Control.Left, KeyCode.A);
        AddKeyMapping(Control.Left, KeyCode.LeftArrow);
        AddKeyMapping(Control.Right, KeyCode.D);
        AddKeyMapping(Control.Right, KeyCode.RightArrow);
        AddKeyMapping(Control.Cancel, KeyCode.Escape);
        AddKeyMapping(Control.Cancel, KeyCode.Backspace);

        AddKeyMapping(Control.LeftMouse, KeyCode.Mouse0);
        AddKeyMapping(Control.RightMouse, KeyCode.Mouse1);

        AddKeyMapping(Control.Jump, KeyCode.Space);
        AddKeyMapping(Control.Skip, KeyCode.Mouse0);
        AddKeyMapping(Control.Skip, KeyCode.KeypadEnter);
        AddKeyMapping(Control.Skip, KeyCode.Space);

        AddKeyMapping(Control.GiveUp, KeyCode.Escape);
        AddKeyMapping(Control.GiveUp, KeyCode.M);
        AddKeyMapping(Control.GiveUp, KeyCode.Backspace);

        AddKeyMapping(Control.AnyKeyboardMouse, KeyCode.Mouse0);
        
        //Mecha Flight keys
        AddKeyMapping(Control.Shoot, KeyCode.Space);
        AddKeyMapping(Control.Thrust, KeyCode.Space);
        AddKeyMapping(Control.Thrust, KeyCode.UpArrow);
        AddKeyMapping(Control.Thrust, KeyCode.W);
        AddKeyMapping(Control.Dive, KeyCode.Space);
        
        AddKeyMapping(Control.Menu, KeyCode.M);
        AddKeyMapping(Control.Pause, KeyCode.P);
        AddKeyMapping(Control.Quit, KeyCode.Q);
        AddKeyMapping(Control.Inventory, KeyCode.I);
        AddKeyMapping(Control.ZoomIn, KeyCode.Equals);
        AddKeyMapping(Control.ZoomIn, KeyCode.KeypadPlus);
        AddKeyMapping(Control.ZoomIn, KeyCode.E);

        AddKeyMapping(Control.ZoomOut, KeyCode.Minus);
        AddKeyMapping(Control.ZoomOut, KeyCode.KeypadMinus);
        AddKeyMapping(Control.ZoomOut, KeyCode.Q);
        
        AddKeyMapping(Control.Build, KeyCode.B);
    }

    /// <summary>
    /// Each call copies the secondary control's current entries into the main control, so the order
    /// matters. Jump takes Select's entries before JumpNoForward takes Jump's, so JumpNoForward
    /// ends up with the Select, Jump and Forward bindings. GiveUp and Skip also receive Menu's M
    /// key and its gamepad button.
    /// </summary>
    static void Link()
    {
        LinkMaps(Control.AnyKeyboardMouse, Control.Left);
        LinkMaps(Control.AnyKeyboardMouse, Control.Right);
        LinkMaps(Control.AnyKeyboardMouse, Control.Forward);
        LinkMaps(Control.AnyKeyboardMouse, Control.Back);

        LinkMaps(Control.Jump, Control.Select);
        LinkMaps(Control.Shoot, Control.Select);
        LinkMaps(Control.Thrust, Control.Select);
        LinkMaps(Control.Dive, Control.Select);

        LinkMaps(Control.JumpNoForward, Control.Jump);
        LinkMaps(Control.JumpNoForward, Control.Forward);

        LinkMaps(Control.SelectOrLeftMouse, Control.LeftMouse);
        LinkMaps(Control.SelectOrLeftMouse, Control.Select);

        LinkMaps(Control.GiveUp, Control.Menu);
        LinkMaps(Control.Skip, Control.Menu);
	}

    /// <summary>
    /// The main list is created even when the secondary control has no entries, so later queries on
    /// main find a list. Entries already present are skipped: tuple equality compares the key and
    /// the delegate instance, so Space, shared by Jump and Select, is added only once.
    /// </summary>
    static void LinkMaps(Control main, Control secondary)
    {
        if (!keyActionMapping.ContainsKey(main))
        {
            keyActionMapping.Add(main, new List<(KeyCode?, Func<bool>)>());
        }
        
        if (!keyActionMapping.ContainsKey(main) || !keyActionMapping.ContainsKey(secondary))
        {
	        return;
        }

        foreach (var action in keyActionMapping[secondary])
        {
	        if (!keyActionMapping[main].Contains(action))
	        {
		        keyActionMapping[main].Add(action);
	        }
        }
    }

    /// <summary>
    /// Appends without checking for duplicates; the first binding for a control creates its list.
    /// </summary>
    public static void AddKeyMapping(Control control, KeyCode? code, Func<bool> action = null)
    {
        if (keyActionMapping.ContainsKey(control))
        {
            keyActionMapping[control].Add((code, action));
        }
        else
        {
            keyActionMapping.Add(control, new List<(KeyCode?, Func<bool>)> { (code, action) });
        }
    }

    /// <summary>
    /// When an axis is already mapped, the first mapping is kept and an error is logged.
    /// </summary>
    public static void AddAxisMapping(GamepadAxis gamepadAxis, int inputNumber, bool inverted)
    {
        if (!gamepadAxisMapping.TryAdd(gamepadAxis, (inputNumber, inverted)))
        {
            Debug.LogError($"Gamepad axis already contains key {gamepadAxis} | {inputNumber}");
        }
    }

    /// <summary>
    /// While LoadingTutorial.instance is set, every query returns false. The control must have an
    /// entry, because the dictionary indexer throws KeyNotFoundException otherwise, as it does for
    /// None. The result is true if any entry is held.
    /// </summary>
    public static bool GetKey(Control control)
    {
        if (LoadingTutorial.instance)
        {
			return false;
		}
        
        bool ret = false;
        foreach ((KeyCode?, Func<bool>) action in keyActionMapping[control])
        {
            if (action.Item1.HasValue)
            {
                 ret |= Input.GetKey(action.Item1.Value);
            }
            else if (action.Item2 != null)
            {
                ret |= action.Item2();
            }
        }
        return ret;
    }

    public static bool GetKeyDown(Control control)
    {
        if (LoadingTutorial.instance)
        {
			return false;
		}
		
        bool ret = false;
        foreach ((KeyCode?, Func<bool>) action in keyActionMapping[control])
        {
            if (action.Item1.HasValue)
            {
	            ret |= Input.GetKeyDown(action.Item1.Value);
            }
            else if (action.Item2 != null)
            {
	            // Axis predicates have no edge state, so GetKeyDown stays true for as
	            // long as the axis is held past 0.5.
	            ret |= action.Item2();
            }
        }
        return ret;
    }
    
    public static bool GetKeyUp(Control control)
    {
        if (LoadingTutorial.instance)
        {
			return false;
		}
		
        bool ret = false;
        foreach ((KeyCode?, Func<bool>) action in keyActionMapping[control])
        {
            if (action.Item1.HasValue)
            {
	            ret |= Input.GetKeyUp(action.Item1.Value);
            }
            else if (action.Item2 != null)
            {
	            // Axis entries have no built-in release event, so the release is derived from
	            // frame-to-frame samples.
	            ret |= AxisPredicateReleased(action.Item2);
            }
        }
        return ret;
    }

    /// <summary>
    /// Samples each predicate at most once per frame and caches the result. The previous value
    /// counts only if the last sample was taken on the immediately preceding frame. For example,
    /// held at frame 10 and released at frame 11 gives (11, true, false), which returns true; with
    /// no call on frame 10, the release is missed. A missing entry defaults to (0, false, false).
    /// State is keyed by delegate instance, so predicates rebuilt by RefreshControlMapping start
    /// with no history.
    /// </summary>
    private static bool AxisPredicateReleased(Func<bool> predicate)
    {
        int frame = Time.frameCount;
        axisPredicateStates.TryGetValue(predicate, out var state);
        if (state.Item1 != frame)
        {
            bool wasHeld = state.Item1 == frame - 1 && state.Item3;
            state = (frame, wasHeld, predicate());
            axisPredicateStates[predicate] = state;
        }
        return state.Item2 && !state.Item3;
    }

    /// <summary>
    /// Applies the inverted flag to the reading; a raw 0.8 on an inverted axis returns -0.8.
    /// </summary>
    static float GetAxisValue((int, bool) axisMapping)
    {
        return Input.GetAxis(GetAxisName(axisMapping.Item1)) * (axisMapping.Item2 ? -1 : 1);
    }

    /// <summary>
    /// The Left and Right keys add -1 and +1, so holding both gives 0. The stick and D-pad values
    /// are added, and the sum is passed through Clamp(-1, 1).
    /// </summary>
    public static float HorizontalMain()
    {
        var axis = 0f;
        
        if (GetKey(Control.Left)) axis--;
        if (GetKey(Control.Right)) axis++;

        axis += GetAxisValue(gamepadAxisMapping[GamepadAxis.LeftStickHorizontal]);
        axis += GetAxisValue(gamepadAxisMapping[GamepadAxis.DPadHorizontal]);
        
        return axis.Clamp(-1,1);
    }

    /// <summary>
    /// Forward counts as positive and Back as negative, the same way as HorizontalMain.
    /// </summary>
    public static float VerticalMain()
    {
        var axis = 0f;

        if (GetKey(Control.Forward)) axis++;
        if (GetKey(Control.Back)) axis--;

        axis += GetAxisValue(gamepadAxisMapping[GamepadAxis.LeftStickVertical]);
        axis += GetAxisValue(gamepadAxisMapping[GamepadAxis.DPadVertical]);
        
        return axis.Clamp(-1,1);
    }
    public static Vector2 GetNormalizedAxisMain() => GetNormalizedAxis(HorizontalMain(), VerticalMain());

    /// <summary>
    /// Puts the 2D input on the XZ ground plane with y set to 0.
    /// </summary>
    public static Vector3 GetNormalizedAxisMainXZ()
    {
        var axis = GetNormalizedAxis(HorizontalMain(), VerticalMain());
        return new Vector3(axis.x, 0, axis.y);
    }
    public static Vector2 GetNormalizedAxisSecondary() => GetNormalizedAxis(HorizontalSecondary(), VerticalSecondary());

    /// <summary>
    /// Scales the direction by the larger component's magnitude instead of by the vector's length.
    /// (1,1) gives about (0.707,0.707), and (0.5,0) stays (0.5,0). Zero input gives a zero vector,
    /// because Unity's normalized returns zero for a zero vector.
    /// </summary>
    public static Vector2 GetNormalizedAxis(float xAxis, float yAxis)
    {
        var axis = new Vector2(xAxis, yAxis);
        var strength = Mathf.Max(xAxis.Abs(), yAxis.Abs());

        return axis.normalized * strength;
    }
    
    /// <summary>
    /// Reads only the right stick; no keyboard key maps to the secondary axes.
    /// </summary>
    public static float VerticalSecondary()
    {
        var axis = 0f;

        axis += GetAxisValue(gamepadAxisMapping[GamepadAxis.RightStickVertical]);
        
        return axis.Clamp(-1, 1);
    }
    
    public static float HorizontalSecondary()
    {
        var axis = 0f;

        axis += GetAxisValue(gamepadAxisMapping[GamepadAxis.RightStickHorizontal]);
        
        return axis.Clamp(-1, 1);
    }

    /// <summary>
    /// The result is not clamped, so ZoomIn held plus a scroll of 1 gives 2. The right stick's
    /// vertical value is added as well, and the trigger predicates feed ZoomIn and ZoomOut.
    /// </summary>
    public static float Zoom()
    {
        var scroll = 0f;

        if (GetKey(Control.ZoomIn)) scroll++;
        if (GetKey(Control.ZoomOut)) scroll--;

        scroll += UnityEngine.Input.mouseScrollDelta.y;
        scroll += VerticalSecondary();
        return scroll;
    }
    public static Vector3 GetMouseDelta()
    {
        return UnityEngine.Input.mousePositionDelta;
    }

    /// <summary>
    /// Checks in three steps and returns at the first hit. A joystick button pressed this frame is
    /// returned in keyPressed. A D-pad past 0.5 returns true with keyPressed null and axisPressed
    /// -1. Only if includeAxis is true, an axis moved more than 0.5 from its baseline returns its
    /// index.
    /// </summary>
    public static bool AnyGamePadPress(bool includeAxis, out KeyCode? keyPressed, out int axisPressed)
    {
        keyPressed = null;
        axisPressed = -1;
        
        foreach (KeyCode button in gamepadButtons)
        {
            if (Input.GetKeyDown(button))
            {
                keyPressed = button;
                return true;
            }
        }
        
        //Buttons should register as well
        if (GetAxisValue(gamepadAxisMapping[GamepadAxis.DPadVertical]) > 0.5f || GetAxisValue(gamepadAxisMapping[GamepadAxis.DPadHorizontal]) > 0.5f)
        {
	        return true;
        }

        if (includeAxis && AnyAxisDown(out axisPressed))
        {
	        return true;   
        }

        return false;
    }

    /// <summary>
    /// Records each axis's current reading as its baseline. Call it before AnyGamePadPress(true,
    /// ...) so that axes resting away from zero are not reported just for their resting value.
    /// </summary>
    public static void ResetBaseStoredAxisValue()
    {
        for (int i = 0; i < axisCount; i++)
        {
            float axisValue = Input.GetAxis(GetAxisName(i));
            storedAxisValue[i] = axisValue;
        }
    }

    /// <summary>
    /// Uses the absolute difference, so movement in either direction counts; the lowest matching
    /// index is returned.
    /// </summary>
    static bool AnyAxisDown(out int axisPressed)
    {
	    axisPressed = -1;
	    for (int i = 0; i < axisCount; i++)
	    {
		    if ((Input.GetAxis(GetAxisName(i)) - storedAxisValue[i]).Abs() > 0.5f)
		    {
			    axisPressed = i;
			    return true;
		    }
	    }

	    return false;
    }
}
