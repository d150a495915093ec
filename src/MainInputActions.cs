// The project's own input actions, in the shape that Unity's input-actions code generator gives the class
// (neither the .inputactions asset nor its generated class is in the first commit). The asset is built
// in code: the maps Global, UI, Options, Building and Debug, and on them every action that src names, each
// with one default binding (Move Camera: one WASD composite). The binding ids are fixed, so that overrides
// saved as JSON (LoadingManager's "rebinds" PlayerPrefs key) load back into any new instance.
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem;

/// <summary>
/// Wraps one InputActionAsset built in the constructor; the enumeration and lookup members only
/// forward to it, and the per-map structs below hand out the actions kept in readonly fields.
/// </summary>
public class MainInputActions : IInputActionCollection2
{
    /// <summary>
    /// Set once in the constructor and never replaced, so every struct view and every lookup sees
    /// the same actions and any overrides applied to them.
    /// </summary>
    public InputActionAsset asset { get; }

    /// <summary>
    /// Maps and actions are added in a fixed order, which is also the order GetEnumerator yields
    /// them. Every binding id string is parsed by System.Guid, so a malformed one throws here, and
    /// the ids are the same on every run. Action names must be unique within a map, since the Input
    /// System refuses a second action of the same name.
    /// </summary>
    public MainInputActions()
    {
        asset = new InputActionAsset { name = "MainInputActions" };

        // Global
        m_Global = asset.AddActionMap("Global");
        m_Global_Pause = AddButton(m_Global, "Pause", "7b0b2f61-eb0b-4315-98ee-909838822939", "<Keyboard>/space");
        // The five speed levels are five separate button actions on number keys 1 to 5, not one
        // axis, so each can be rebound on its own.
        m_Global_SpeedI = AddButton(m_Global, "Speed I", "0657acd7-3d11-47d5-879b-ed0ba6a00998", "<Keyboard>/1");
        m_Global_SpeedII = AddButton(m_Global, "Speed II", "d79dd3c1-3db0-4d5f-a68c-8cc58d8fca7d", "<Keyboard>/2");
        m_Global_SpeedIII = AddButton(m_Global, "Speed III", "45ffe6fe-b3f2-4f59-9374-cd60f11ab611", "<Keyboard>/3");
        m_Global_SpeedIV = AddButton(m_Global, "Speed IV", "42cf82af-090d-4cd6-a0bb-69239827752d", "<Keyboard>/4");
        m_Global_SpeedV = AddButton(m_Global, "Speed V", "63254345-ea1a-40f3-8169-f1a489b1db14", "<Keyboard>/5");
        m_Global_Quicksave = AddButton(m_Global, "Quicksave", "ac297924-bc4c-438e-90f4-62ca1487e493", "<Keyboard>/f5");
        m_Global_Quickload = AddButton(m_Global, "Quickload", "b3b34f06-7b31-40a4-a02c-dc5c721d5544", "<Keyboard>/f9");
        // The ids come in the order composite, up, down, left, right, each part id directly before
        // its key path, matching the parameter order of AddVector2Composite.
        m_Global_MoveCamera = AddVector2Composite(m_Global, "Move Camera", "11e65196-825e-43b6-9fa9-c237195c3f00",
            "a6e0d2ac-2d69-418d-9e58-4c21c9ceabc9", "<Keyboard>/w", "d46655c7-9fc5-48b4-b5fb-eed1861a6626", "<Keyboard>/s",
            "268c2de8-8a59-41e1-8398-65ed092aa068", "<Keyboard>/a", "6a8a11a8-5706-4690-8c25-cd4d7f5bac66", "<Keyboard>/d");
        // Left Shift and Left Ctrl also drive Building's Brush Mode and Delete Mode, so with both
        // maps enabled one key press reaches both actions.
        m_Global_MoveCameraBoost = AddButton(m_Global, "Move Camera Boost", "2cf19991-d7d9-4e4e-862a-0585238be586", "<Keyboard>/leftShift");
        m_Global_MoveCameraSlow = AddButton(m_Global, "Move Camera Slow", "b40f478c-5dfb-4e72-800e-0657189df70e", "<Keyboard>/leftCtrl");
        // Zoom reads only the vertical scroll as an Axis value; Building's Change Brush Size is
        // bound to the same control.
        m_Global_Zoom = AddValue(m_Global, "Zoom", "Axis", "57ee0da0-1036-432e-b164-441e0b7bca2f", "<Mouse>/scroll/y");
        // Mouse Position is a Value action of layout Vector2, so it carries the pointer position
        // as its value rather than acting as a press.
        m_Global_MousePosition = AddValue(m_Global, "Mouse Position", "Vector2", "01c562b8-c67b-406a-8564-9e7a6db2e1f2", "<Mouse>/position");
        // Select, Copy Select and Cancel Selection take the left, middle and right mouse buttons;
        // Building's Place and Paint share the left one.
        m_Global_Select = AddButton(m_Global, "Select", "dd70a7f0-244e-4bbd-9e8a-2f9751f39588", "<Mouse>/leftButton");
        m_Global_CopySelect = AddButton(m_Global, "Copy Select", "76d7eb57-b298-448b-ba42-38b4a1961a9a", "<Mouse>/middleButton");
        m_Global_CancelSelection = AddButton(m_Global, "Cancel Selection", "7ea8bfc0-7e75-4a2c-ac96-60e4e1228a0f", "<Mouse>/rightButton");
        m_Global_HighlightMode = AddButton(m_Global, "Highlight Mode", "61d1fd76-a3f6-4adb-8f43-3c3a1df99bb8", "<Keyboard>/leftAlt");
        m_Global_ToggleZoneOverlay = AddButton(m_Global, "Toggle Zone Overlay", "143c35be-e9f8-43c2-a47e-4bbbe247a1fb", "<Keyboard>/z");
        m_Global_ToggleRoof = AddButton(m_Global, "Toggle Roof", "e1725fbb-7203-4eed-9ac9-8e2ba38819e9", "<Keyboard>/x");
        m_Global_ToggleUI = AddButton(m_Global, "Toggle UI", "fb9ae832-6ae5-4742-899b-fd82f21d273a", "<Keyboard>/f1");
        // Overlay toggles use letter keys while the display modes use function keys; F5 and F9
        // belong to quicksave and quickload, F11 and F12 to the Debug map, and no action here is
        // bound to F4.
        m_Global_DisplayZones = AddButton(m_Global, "Display Zones", "4f6359b7-d071-4940-9a1c-737410a12606", "<Keyboard>/f2");
        m_Global_DisplayRoofs = AddButton(m_Global, "Display Roofs", "40fd28f0-bb93-4e97-8879-7bf988d12d78", "<Keyboard>/f3");
        m_Global_DisplayTemperature = AddButton(m_Global, "Display Temperature", "f543a41f-795d-422f-aa5c-19deb78dc0c0", "<Keyboard>/f6");
        m_Global_DisplayBeauty = AddButton(m_Global, "Display Beauty", "e3f5933d-5304-444e-ae0f-5170893fbc9f", "<Keyboard>/f7");
        m_Global_DisplaySoilQuality = AddButton(m_Global, "Display Soil Quality", "3c0da16b-8106-4e7c-9581-c2c9e7da3f43", "<Keyboard>/f8");
        m_Global_DisplayUndergroundResources = AddButton(m_Global, "Display Underground Resources", "bfd9ce74-1c14-424c-8712-57dded252665", "<Keyboard>/f10");

        // UI
        m_UI = asset.AddActionMap("UI");
        // The UI map uses keyboard keys only: Escape, Enter, Tab and the four arrows, each a plain
        // button.
        m_UI_Cancel = AddButton(m_UI, "Cancel", "ddc420ef-9fe6-4217-b6a9-6e5a3f8ea86f", "<Keyboard>/escape");
        m_UI_Confirm = AddButton(m_UI, "Confirm", "5ff9d9d3-4f27-4b0c-b6de-0ae061a1b86a", "<Keyboard>/enter");
        m_UI_Next = AddButton(m_UI, "Next", "eff60b80-6053-43eb-aa86-be53ac908f64", "<Keyboard>/tab");
        m_UI_Up = AddButton(m_UI, "Up", "f058dc6b-9cbc-4608-83f0-68a484923403", "<Keyboard>/upArrow");
        m_UI_Down = AddButton(m_UI, "Down", "ec732281-06b0-445d-b010-09c49314063f", "<Keyboard>/downArrow");
        m_UI_Left = AddButton(m_UI, "Left", "d676d29f-a29f-493b-96be-fed5d3f9be6d", "<Keyboard>/leftArrow");
        m_UI_Right = AddButton(m_UI, "Right", "555bc5be-2956-43eb-bc5a-0bfc5c02e12b", "<Keyboard>/rightArrow");

        // Options
        m_Options = asset.AddActionMap("Options");
        // Options holds a single action, so enabling or disabling this map affects Mute alone.
        m_Options_Mute = AddButton(m_Options, "Mute", "40ce3f93-6441-4d88-948d-ef40b057c1ad", "<Keyboard>/m");

        // Building
        m_Building = asset.AddActionMap("Building");
        // Place and Paint are bound to the same left mouse button, so with the map enabled one
        // click triggers both.
        m_Building_Place = AddButton(m_Building, "Place", "c351d9f6-bdb1-4ea3-86bf-13c03a1b3961", "<Mouse>/leftButton");
        m_Building_Paint = AddButton(m_Building, "Paint", "1256c4de-68be-4d43-bb87-7103d25f34a4", "<Mouse>/leftButton");
        m_Building_BrushMode = AddButton(m_Building, "Brush Mode", "5dd75eb6-baaa-4a8b-8efc-1a52ffa7f079", "<Keyboard>/leftShift");
        m_Building_DeleteMode = AddButton(m_Building, "Delete Mode", "3d9373db-e65a-4859-b98e-f05a125a96a6", "<Keyboard>/leftCtrl");
        m_Building_ChangeBrushSize = AddValue(m_Building, "Change Brush Size", "Axis", "63508675-cdd9-4909-87b6-9fda70463841", "<Mouse>/scroll/y");
        // Rotating is two buttons, Q and E, rather than one axis, with Flip and Change Visual on F
        // and V.
        m_Building_RotateLeft = AddButton(m_Building, "Rotate Left", "9bccfc40-e7c4-4a86-85a0-40db4efac691", "<Keyboard>/q");
        m_Building_RotateRight = AddButton(m_Building, "Rotate Right", "73d1b4e8-5acf-48f0-bc30-5e3554f8928f", "<Keyboard>/e");
        m_Building_Flip = AddButton(m_Building, "Flip", "92f05076-53a7-467b-b911-965a20546d94", "<Keyboard>/f");
        m_Building_ChangeVisual = AddButton(m_Building, "Change Visual", "bd220fdf-1284-4ddd-93d8-66588d4702bb", "<Keyboard>/v");

        // Debug
        m_Debug = asset.AddActionMap("Debug");
        // The Debug map holds the two actions on F11 and F12; as a map of its own it can be
        // enabled apart from Global.
        m_Debug_DebugSpeed = AddButton(m_Debug, "Debug Speed", "53081f93-c22f-45ad-9b68-486cb3f1a3b6", "<Keyboard>/f11");
        m_Debug_ToggleDebugTilemap = AddButton(m_Debug, "Toggle Debug Tilemap", "18fbddf6-251f-492d-89ce-2f72363960cd", "<Keyboard>/f12");
    }

    /// <summary>
    /// Yields every action of every map in the order the constructor added them, by way of the
    /// asset.
    /// </summary>
    public IEnumerator<InputAction> GetEnumerator()
    {
        return asset.GetEnumerator();
    }

    /// <summary>
    /// Non-generic form required by IEnumerable, returning the same enumerator.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <summary>
    /// Forwards to the asset's lookup, which in the Input System accepts an action name, a
    /// "Map/Action" name or an id; with throwIfNotFound false an unknown name gives null.
    /// </summary>
    public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
    {
        return asset.FindAction(actionNameOrId, throwIfNotFound);
    }

    /// <summary>
    /// A Button-type action expecting a Button control, with exactly one binding whose id is the
    /// parsed GUID string.
    /// </summary>
    private static InputAction AddButton(InputActionMap map, string name, string bindingId, string path)
    {
        InputAction action = map.AddAction(name, InputActionType.Button, expectedControlLayout: "Button");
        action.AddBinding(new InputBinding { path = path, id = new System.Guid(bindingId) });
        return action;
    }

    /// <summary>
    /// Value actions pass on their control's current value rather than press and release;
    /// controlType names the expected layout, "Axis" for the scroll component or "Vector2" for a
    /// position.
    /// </summary>
    private static InputAction AddValue(InputActionMap map, string name, string controlType, string bindingId, string path)
    {
        InputAction action = map.AddAction(name, InputActionType.Value, expectedControlLayout: controlType);
        action.AddBinding(new InputBinding { path = path, id = new System.Guid(bindingId) });
        return action;
    }

    /// <summary>
    /// A Vector2 action bound to one "2DVector" composite whose parts up, down, left and right are buttons.
    /// </summary>
    private static InputAction AddVector2Composite(InputActionMap map, string name, string compositeId,
        string upId, string up, string downId, string down, string leftId, string left, string rightId, string right)
    {
        InputAction action = map.AddAction(name, InputActionType.Value, expectedControlLayout: "Vector2");
        action.AddBinding(new InputBinding { name = "WASD", path = "2DVector", isComposite = true, id = new System.Guid(compositeId) });
        action.AddBinding(new InputBinding { name = "up", path = up, isPartOfComposite = true, id = new System.Guid(upId) });
        action.AddBinding(new InputBinding { name = "down", path = down, isPartOfComposite = true, id = new System.Guid(downId) });
        action.AddBinding(new InputBinding { name = "left", path = left, isPartOfComposite = true, id = new System.Guid(leftId) });
        action.AddBinding(new InputBinding { name = "right", path = right, isPartOfComposite = true, id = new System.Guid(rightId) });
        return action;
    }

    // Global
    private readonly InputActionMap m_Global;
    /// <summary>
    /// The action fields are readonly and assigned only in the constructor, one per action of the
    /// Global map.
    /// </summary>
    private readonly InputAction m_Global_Pause;
    private readonly InputAction m_Global_SpeedI;
    private readonly InputAction m_Global_SpeedII;
    private readonly InputAction m_Global_SpeedIII;
    private readonly InputAction m_Global_SpeedIV;
    private readonly InputAction m_Global_SpeedV;
    private readonly InputAction m_Global_Quicksave;
    private readonly InputAction m_Global_Quickload;
    private readonly InputAction m_Global_MoveCamera;
    private readonly InputAction m_Global_MoveCameraBoost;
    private readonly InputAction m_Global_MoveCameraSlow;
    private readonly InputAction m_Global_Zoom;
    private readonly InputAction m_Global_MousePosition;
    private readonly InputAction m_Global_Select;
    private readonly InputAction m_Global_CopySelect;
    private readonly InputAction m_Global_CancelSelection;
    private readonly InputAction m_Global_HighlightMode;
    private readonly InputAction m_Global_ToggleZoneOverlay;
    private readonly InputAction m_Global_ToggleRoof;
    private readonly InputAction m_Global_ToggleUI;
    private readonly InputAction m_Global_DisplayZones;
    private readonly InputAction m_Global_DisplayRoofs;
    private readonly InputAction m_Global_DisplayTemperature;
    private readonly InputAction m_Global_DisplayBeauty;
    private readonly InputAction m_Global_DisplaySoilQuality;
    private readonly InputAction m_Global_DisplayUndergroundResources;
    /// <summary>
    /// A struct view that stores only the wrapper reference, so reading Global creates no new
    /// actions: every copy reaches the same fields and the same map.
    /// </summary>
    public struct GlobalActions
    {
        private MainInputActions m_Wrapper;
        public GlobalActions(MainInputActions wrapper)
        {
            m_Wrapper = wrapper;
        }
        public InputAction Pause => m_Wrapper.m_Global_Pause;
        public InputAction SpeedI => m_Wrapper.m_Global_SpeedI;
        public InputAction SpeedII => m_Wrapper.m_Global_SpeedII;
        public InputAction SpeedIII => m_Wrapper.m_Global_SpeedIII;
        public InputAction SpeedIV => m_Wrapper.m_Global_SpeedIV;
        public InputAction SpeedV => m_Wrapper.m_Global_SpeedV;
        public InputAction Quicksave => m_Wrapper.m_Global_Quicksave;
        public InputAction Quickload => m_Wrapper.m_Global_Quickload;
        public InputAction MoveCamera => m_Wrapper.m_Global_MoveCamera;
        public InputAction MoveCameraBoost => m_Wrapper.m_Global_MoveCameraBoost;
        public InputAction MoveCameraSlow => m_Wrapper.m_Global_MoveCameraSlow;
        public InputAction Zoom => m_Wrapper.m_Global_Zoom;
        public InputAction MousePosition => m_Wrapper.m_Global_MousePosition;
        public InputAction Select => m_Wrapper.m_Global_Select;
        public InputAction CopySelect => m_Wrapper.m_Global_CopySelect;
        public InputAction CancelSelection => m_Wrapper.m_Global_CancelSelection;
        public InputAction HighlightMode => m_Wrapper.m_Global_HighlightMode;
        public InputAction ToggleZoneOverlay => m_Wrapper.m_Global_ToggleZoneOverlay;
        public InputAction ToggleRoof => m_Wrapper.m_Global_ToggleRoof;
        public InputAction ToggleUI => m_Wrapper.m_Global_ToggleUI;
        public InputAction DisplayZones => m_Wrapper.m_Global_DisplayZones;
        public InputAction DisplayRoofs => m_Wrapper.m_Global_DisplayRoofs;
        public InputAction DisplayTemperature => m_Wrapper.m_Global_DisplayTemperature;
        public InputAction DisplayBeauty => m_Wrapper.m_Global_DisplayBeauty;
        public InputAction DisplaySoilQuality => m_Wrapper.m_Global_DisplaySoilQuality;
        public InputAction DisplayUndergroundResources => m_Wrapper.m_Global_DisplayUndergroundResources;
        /// <summary>
        /// Get returns the map itself; Enable and Disable switch all of its actions at once.
        /// </summary>
        public InputActionMap Get()
        {
            return m_Wrapper.m_Global;
        }
        public void Enable()
        {
            Get().Enable();
        }
        public void Disable()
        {
            Get().Disable();
        }
        /// <summary>
        /// Reads the map's own enabled flag, so it reflects changes made through any view or
        /// straight on the map.
        /// </summary>
        public bool enabled => Get().enabled;
        /// <summary>
        /// Lets a GlobalActions value be passed wherever an InputActionMap is expected.
        /// </summary>
        public static implicit operator InputActionMap(GlobalActions set)
        {
            return set.Get();
        }
    }
    /// <summary>
    /// A fresh view on every read; views are cheap and all share this instance's map.
    /// </summary>
    public GlobalActions Global => new GlobalActions(this);

    // UI
    private readonly InputActionMap m_UI;
    /// <summary>
    /// Fields of the UI map, one per action, set in the constructor.
    /// </summary>
    private readonly InputAction m_UI_Cancel;
    private readonly InputAction m_UI_Confirm;
    private readonly InputAction m_UI_Next;
    private readonly InputAction m_UI_Up;
    private readonly InputAction m_UI_Down;
    private readonly InputAction m_UI_Left;
    private readonly InputAction m_UI_Right;
    /// <summary>
    /// Same shape as GlobalActions, over the UI map.
    /// </summary>
    public struct UIActions
    {
        private MainInputActions m_Wrapper;
        public UIActions(MainInputActions wrapper)
        {
            m_Wrapper = wrapper;
        }
        public InputAction Cancel => m_Wrapper.m_UI_Cancel;
        public InputAction Confirm => m_Wrapper.m_UI_Confirm;
        public InputAction Next => m_Wrapper.m_UI_Next;
        public InputAction Up => m_Wrapper.m_UI_Up;
        public InputAction Down => m_Wrapper.m_UI_Down;
        public InputAction Left => m_Wrapper.m_UI_Left;
        public InputAction Right => m_Wrapper.m_UI_Right;
        public InputActionMap Get()
        {
            return m_Wrapper.m_UI;
        }
        public void Enable()
        {
            Get().Enable();
        }
        public void Disable()
        {
            Get().Disable();
        }
        public bool enabled => Get().enabled;
        public static implicit operator InputActionMap(UIActions set)
        {
            return set.Get();
        }
    }
    /// <summary>
    /// Each read builds a new view over the same UI map.
    /// </summary>
    public UIActions UI => new UIActions(this);

    // Options
    private readonly InputActionMap m_Options;
    /// <summary>
    /// The only action of the Options map.
    /// </summary>
    private readonly InputAction m_Options_Mute;
    /// <summary>
    /// View over the Options map, built like GlobalActions.
    /// </summary>
    public struct OptionsActions
    {
        private MainInputActions m_Wrapper;
        public OptionsActions(MainInputActions wrapper)
        {
            m_Wrapper = wrapper;
        }
        public InputAction Mute => m_Wrapper.m_Options_Mute;
        public InputActionMap Get()
        {
            return m_Wrapper.m_Options;
        }
        public void Enable()
        {
            Get().Enable();
        }
        public void Disable()
        {
            Get().Disable();
        }
        public bool enabled => Get().enabled;
        public static implicit operator InputActionMap(OptionsActions set)
        {
            return set.Get();
        }
    }
    public OptionsActions Options => new OptionsActions(this);

    // Building
    private readonly InputActionMap m_Building;
    /// <summary>
    /// Fields of the Building map, one per action, in the order the constructor adds them.
    /// </summary>
    private readonly InputAction m_Building_Place;
    private readonly InputAction m_Building_Paint;
    private readonly InputAction m_Building_BrushMode;
    private readonly InputAction m_Building_DeleteMode;
    private readonly InputAction m_Building_ChangeBrushSize;
    private readonly InputAction m_Building_RotateLeft;
    private readonly InputAction m_Building_RotateRight;
    private readonly InputAction m_Building_Flip;
    private readonly InputAction m_Building_ChangeVisual;
    /// <summary>
    /// View over the Building map; Enable turns on all nine actions, including those whose keys
    /// Global also uses.
    /// </summary>
    public struct BuildingActions
    {
        private MainInputActions m_Wrapper;
        public BuildingActions(MainInputActions wrapper)
        {
            m_Wrapper = wrapper;
        }
        public InputAction Place => m_Wrapper.m_Building_Place;
        public InputAction Paint => m_Wrapper.m_Building_Paint;
        public InputAction BrushMode => m_Wrapper.m_Building_BrushMode;
        public InputAction DeleteMode => m_Wrapper.m_Building_DeleteMode;
        public InputAction ChangeBrushSize => m_Wrapper.m_Building_ChangeBrushSize;
        public InputAction RotateLeft => m_Wrapper.m_Building_RotateLeft;
        public InputAction RotateRight => m_Wrapper.m_Building_RotateRight;
        public InputAction Flip => m_Wrapper.m_Building_Flip;
        public InputAction ChangeVisual => m_Wrapper.m_Building_ChangeVisual;
        public InputActionMap Get()
        {
            return m_Wrapper.m_Building;
        }
        public void Enable()
        {
            Get().Enable();
        }
        public void Disable()
        {
            Get().Disable();
        }
        public bool enabled => Get().enabled;
        public static implicit operator InputActionMap(BuildingActions set)
        {
            return set.Get();
        }
    }
    /// <summary>
    /// A new view per read, over the same Building map.
    /// </summary>
    public BuildingActions Building => new BuildingActions(this);

    // Debug
    private readonly InputActionMap m_Debug;
    /// <summary>
    /// Fields of the Debug map's two actions.
    /// </summary>
    private readonly InputAction m_Debug_DebugSpeed;
    private readonly InputAction m_Debug_ToggleDebugTilemap;
    /// <summary>
    /// View over the Debug map, built like the other map views.
    /// </summary>
    public struct DebugActions
    {
        private MainInputActions m_Wrapper;
        public DebugActions(MainInputActions wrapper)
        {
            m_Wrapper = wrapper;
        }
        public InputAction DebugSpeed => m_Wrapper.m_Debug_DebugSpeed;
        public InputAction ToggleDebugTilemap => m_Wrapper.m_Debug_ToggleDebugTilemap;
        public InputActionMap Get()
        {
            return m_Wrapper.m_Debug;
        }
        public void Enable()
        {
            Get().Enable();
        }
        public void Disable()
        {
            Get().Disable();
        }
        public bool enabled => Get().enabled;
        public static implicit operator InputActionMap(DebugActions set)
        {
            return set.Get();
        }
    }
    /// <summary>
    /// Each read builds a new view over the Debug map.
    /// </summary>
    public DebugActions Debug => new DebugActions(this);
}
