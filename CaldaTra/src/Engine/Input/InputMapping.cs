using System.Collections.Generic;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Input
{
    /// <summary>
    /// This class manages the mapping of all inputs. Custom mapped inputs are defined here!
    /// </summary>
    public class InputMapping
    {
        /// <summary>Name of the character keyboard map that returns the same as <see cref="GetCharacterKeyboard(string)"/> with <see cref="DEFAULT_CHARACTER_KEYBOARD"/></summary>
        public const string DEFAULT_CHARACTER_KEYBOARD = "Default_Character_Keyboard";
        /// <summary>Name of the button map that returns the same as <see cref="GetButton(string)"/> with <see cref="DEFAULT_CONSOLE_BUTTON"/></summary>
        public const string DEFAULT_CONSOLE_BUTTON = "Default_Console_Button";
        /// <summary>Name of the screen input map that returns the same as <see cref="GetScreenInput(string)"/> with <see cref="DEFAULT_MOUSE_SCREEN_INPUT"/></summary>
        public const string DEFAULT_MOUSE_SCREEN_INPUT = "Default_Mouse_Screen";
        /// <summary>Name of the screen input map that returns the same as <see cref="GetScreenInput(string)"/> with <see cref="DEFAULT_TOUCH_SCREEN_INPUT"/></summary>
        public const string DEFAULT_TOUCH_SCREEN_INPUT = "Default_Touch_Screen";
        /// <summary>Name of the screen input map that returns the same as <see cref="GetScreenInput(string)"/> with <see cref="DEFAULT_ALL_SCREEN_INPUT"/></summary>
        public const string DEFAULT_ALL_SCREEN_INPUT = "Default_All_Screen";
        /// <summary>
        /// Names of the fallback maps; they are never added to the dictionaries.
        /// </summary>
        private const string EMPTY_CHARACTER_KEYBOARD = "Empty_Character_Keyboard";
        private const string EMPTY_BUTTON = "Empty_Button";
        private const string EMPTY_SCREEN_INPUT = "Empty_Screen_Input";
        private const string EMPTY_AXIS_INPUT = "Empty_Axis_Input";

        /// <summary>Name of the premade forward axis.</summary>
        public const string ThirdPersonFreeformForward = "ThirdPersonFreeformForward";
        /// <summary>Name of the premade horizontal axis.</summary>
        public const string ThirdPersonFreeformHorizontal = "ThirdPersonFreeformHorizontal";
        /// <summary>Name of the premade vertical axis.</summary>
        public const string ThirdPersonFreeformVertical = "ThirdPersonFreeformVertical";
        /// <summary>Name of the premade pitch axis.</summary>
        public const string ThirdPersonFreeformPitch = "ThirdPersonFreeformPitch";
        /// <summary>Name of the premade yaw axis.</summary>
        public const string ThirdPersonFreeformYaw = "ThirdPersonFreeformYaw";

        private Dictionary<string, CharacterKeyboardMap> characterKeyboardMaps;
        private Dictionary<string, ButtonMap> buttonMaps;
        private Dictionary<string, ScreenInputMap> screenInputMaps;
        private Dictionary<string, AxisMap> axisMaps;
        /// <summary>
        /// Fallbacks are shared instances, so changes to them affect every later miss.
        /// </summary>
        private CharacterKeyboardMap emptyKeyboardMap;
        private ButtonMap emptyButtonMap;
        private ScreenInputMap emptyScreenInputMap;
        private AxisMap emptyAxisMap;
        private SInput input;

        private ILogSystem Log;

        #region Default Maps

        /// <summary>
        /// The map related to <see cref="DEFAULT_CHARACTER_KEYBOARD"/>.
        /// </summary>
        public CharacterKeyboardMap DefaultCharacterKeyboard
        {
            get
            {
                return GetCharacterKeyboard(DEFAULT_CHARACTER_KEYBOARD);
            }
        }

        /// <summary>
        /// The map related to <see cref="DEFAULT_CONSOLE_BUTTON"/>.
        /// </summary>
        public ButtonMap DefaultConsoleButton
        {
            get
            {
                return GetButton(DEFAULT_CONSOLE_BUTTON);
            }
        }

        /// <summary>
        /// The map related to <see cref="DEFAULT_MOUSE_SCREEN_INPUT"/>.
        /// </summary>
        public ScreenInputMap DefaultMouse
        {
            get
            {
                return GetScreenInput(DEFAULT_MOUSE_SCREEN_INPUT);
            }
        }

        /// <summary>
        /// The map related to <see cref="DEFAULT_TOUCH_SCREEN_INPUT"/>.
        /// </summary>
        public ScreenInputMap DefaultTouch
        {
            get
            {
                return GetScreenInput(DEFAULT_TOUCH_SCREEN_INPUT);
            }
        }

        /// <summary>
        /// The map related to <see cref="DEFAULT_ALL_SCREEN_INPUT"/>.
        /// </summary>
        public ScreenInputMap DefaultAllScreen
        {
            get
            {
                return GetScreenInput(DEFAULT_ALL_SCREEN_INPUT);
            }
        }

        #endregion

        /// <summary>
        /// Built with premade axis and button maps registered right away; the default maps need
        /// InitializeDefaultMappings called separately.
        /// </summary>
        internal InputMapping(SInput Input, ISystemProvider systemProvider)
        {
            this.Log = systemProvider.GetSystem<ILogSystem>();
            characterKeyboardMaps = new Dictionary<string, CharacterKeyboardMap>();
            buttonMaps = new Dictionary<string, ButtonMap>();
            screenInputMaps = new Dictionary<string, ScreenInputMap>();
            axisMaps = new Dictionary<string, AxisMap>();
            emptyKeyboardMap = new CharacterKeyboardMap(EMPTY_CHARACTER_KEYBOARD);
            emptyButtonMap = new ButtonMap(EMPTY_BUTTON);
            emptyScreenInputMap = new ScreenInputMap(EMPTY_SCREEN_INPUT);
            emptyAxisMap = new AxisMap(EMPTY_AXIS_INPUT);
            input = Input;

            GeneratePremadeMappings();
        }

        /// <summary>
        /// Adds and initializes a character keyboard map.
        /// </summary>
        public void AddCharacterKeyboardMapping(CharacterKeyboardMap map)
        {
            // Dictionary.Add throws on a duplicate name, so a map name can be registered only
            // once, including the premade and default names.
            characterKeyboardMaps.Add(map.Name, map);
            map.Initialize(input);
        }

        /// <summary>
        /// Adds and initializes a button map. 
        /// </summary>
        public void AddButtonMapping(ButtonMap map)
        {
            buttonMaps.Add(map.Name, map);
            map.Initialize(input);
        }

        /// <summary>
        /// Adds an initializes a screen input map.
        /// </summary>
        public void AddScreenInputMapping(ScreenInputMap map)
        {
            screenInputMaps.Add(map.Name, map);
            map.Initialize(input);
        }

        /// <summary>
        /// Clears all screen input maps.
        /// </summary>
        public void ClearScreenInputMappings()
        {
            // This removes the default screen maps too; afterwards the default screen properties
            // return the empty map and log an error.
            screenInputMaps.Clear();
        }

        /// <summary>
        /// Adds and initializes an axis map.
        /// </summary>
        public void AddAxisMapping(AxisMap map)
        {
            axisMaps.Add(map.Name, map);
            map.Initialize(input);
        }

        /// <summary>
        /// Returns a list of all keys in the button map.
        /// </summary>
        public List<string> GetAllButtonNames()
        {
            return new List<string>(buttonMaps.Keys);
        }

        /// <summary>
        /// Gets a chracter keyboard map by name or returns an empty one if none are registered with that name and logs a warning.
        /// </summary>
        public CharacterKeyboardMap GetCharacterKeyboard(string name)
        {
            CharacterKeyboardMap result;
            if (!characterKeyboardMaps.TryGetValue(name, out result))
            {
                Log.LogErrorSource("No Character Keyboard with name {0} found, using empty Keyboard Map", "Input", name);
                result = emptyKeyboardMap;
            }
            return result;
        }

        /// <summary>
        /// Gets a button map by name or returns an empty one if none are resgistered with that name.
        /// </summary>
        public ButtonMap GetButton(string name)
        {
            ButtonMap result;
            if (!buttonMaps.TryGetValue(name, out result))
            {
                // Unlike the other getters this logs nothing on a miss.
                result = emptyButtonMap;
            }
            return result;
        }

        /// <summary>
        /// Tries to get a button map by name returns <see langword="true"/> upon success.
        /// </summary>
        public bool TryGetButton(string name, out ButtonMap buttonMap)
        {
            return buttonMaps.TryGetValue(name, out buttonMap);
        }

        /// <summary>
        /// Tries to get an axis map by name returns <see langword="true"/> upon success.
        /// </summary>
        public bool TryGetAxis(string name, out AxisMap buttonMap)
        {
            return axisMaps.TryGetValue(name, out buttonMap);
        }

        /// <summary>
        /// Gets a screen input map by name or returns an empty one if none are registered with that name and logs a warning.
        /// </summary>
        public ScreenInputMap GetScreenInput(string name)
        {
            ScreenInputMap result;
            if (!screenInputMaps.TryGetValue(name, out result))
            {
                Log.LogErrorSource("No Screen Input with name {0} found, using empty Screen Input", "Input", name);
                result = emptyScreenInputMap;
            }
            return result;
        }

        /// <summary>
        /// Gets an axis map by name or returns an empty one if none are registered with that name.
        /// </summary>
        public AxisMap GetAxisMap(string name)
        {
            AxisMap result;
            if (!axisMaps.TryGetValue(name, out result))
            {
                Log.LogErrorSource("No Axis with name {0} found, using empty Axis", "Input", name);
                result = emptyAxisMap;
            }
            return result;
        }

        /// <summary>
        /// Registers a definition, which consists of several custom input mappings 
        /// </summary>
        public void RegisterInputMappingDefinition(InputMappingDefinition definition)
        {
            // Counts are taken before the loops, so lists growing during registration are not
            // picked up.
            int buttonmapCount = definition.ButtonMappings.Count;
            int keyboardmapCount = definition.KeyboardMappings.Count;
            int screenInputCount = definition.ScreenInputMappings.Count;
            int axisMapCount = definition.AxisMappings.Count;
            // A duplicate name throws part way through, leaving the earlier maps of the definition
            // registered.
            for (int i = 0; i < buttonmapCount; i++)
            {
                AddButtonMapping(definition.ButtonMappings[i]);
            }
            for (int i = 0; i < keyboardmapCount; i++)
            {
                AddCharacterKeyboardMapping(definition.KeyboardMappings[i]);
            }
            for (int i = 0; i < screenInputCount; i++)
            {
                AddScreenInputMapping(definition.ScreenInputMappings[i]);
            }
            for (int i = 0; i < axisMapCount; i++)
            {
                AddAxisMapping(definition.AxisMappings[i]);
            }
        }

        #region Prebuild Maps

        private void GeneratePremadeMappings()
        {
            InputMappingDefinition premadeInputDef = new InputMappingDefinition();
            premadeInputDef.AxisMappings.Add(new AxisMap(ThirdPersonFreeformForward, new AxisImplementerKeyboard(Microsoft.Xna.Framework.Input.Keys.W, Microsoft.Xna.Framework.Input.Keys.S)));
            premadeInputDef.AxisMappings.Add(new AxisMap(ThirdPersonFreeformHorizontal, new AxisImplementerKeyboard(Microsoft.Xna.Framework.Input.Keys.D, Microsoft.Xna.Framework.Input.Keys.A)));
            premadeInputDef.AxisMappings.Add(new AxisMap(ThirdPersonFreeformVertical, new AxisImplementerKeyboard(Microsoft.Xna.Framework.Input.Keys.R, Microsoft.Xna.Framework.Input.Keys.F)));
            premadeInputDef.AxisMappings.Add(new AxisMap(ThirdPersonFreeformPitch, new AxisImplementerKeyboard(Microsoft.Xna.Framework.Input.Keys.T, Microsoft.Xna.Framework.Input.Keys.G)));
            premadeInputDef.AxisMappings.Add(new AxisMap(ThirdPersonFreeformYaw, new AxisImplementerKeyboard(Microsoft.Xna.Framework.Input.Keys.Q, Microsoft.Xna.Framework.Input.Keys.E)));
            // "Joystick X" and "Joystick Y" share keys with the horizontal and forward axes, so
            // both read the same keys.
            premadeInputDef.AxisMappings.Add(new AxisMap("Joystick X", new AxisImplementerKeyboard(Microsoft.Xna.Framework.Input.Keys.D, Microsoft.Xna.Framework.Input.Keys.A)));
            premadeInputDef.AxisMappings.Add(new AxisMap("Joystick Y", new AxisImplementerKeyboard(Microsoft.Xna.Framework.Input.Keys.W, Microsoft.Xna.Framework.Input.Keys.S)));
            premadeInputDef.AxisMappings.Add(new AxisMap("Joystick 2X", new AxisImplementerKeyboard(Microsoft.Xna.Framework.Input.Keys.Right, Microsoft.Xna.Framework.Input.Keys.Left)));
            premadeInputDef.AxisMappings.Add(new AxisMap("Joystick 2Y", new AxisImplementerKeyboard(Microsoft.Xna.Framework.Input.Keys.Up, Microsoft.Xna.Framework.Input.Keys.Down)));
            premadeInputDef.ButtonMappings.Add(new ButtonMap("PGDA", new ButtonImplementerKeyboard(Microsoft.Xna.Framework.Input.Keys.Space)));
            premadeInputDef.ButtonMappings.Add(new ButtonMap("PGDB", new ButtonImplementerKeyboard(Microsoft.Xna.Framework.Input.Keys.J)));
            premadeInputDef.ButtonMappings.Add(new ButtonMap("PGDX", new ButtonImplementerKeyboard(Microsoft.Xna.Framework.Input.Keys.K)));
            premadeInputDef.ButtonMappings.Add(new ButtonMap("PGDY", new ButtonImplementerKeyboard(Microsoft.Xna.Framework.Input.Keys.L)));
            RegisterInputMappingDefinition(premadeInputDef);
        }

        #endregion

        internal void InitializeDefaultMappings(ISystemProvider systemProvider)
        {
            // Each call adds fresh maps, so calling this twice throws on the duplicate names.
            AddCharacterKeyboardMapping(new CharacterKeyboardMap(DEFAULT_CHARACTER_KEYBOARD, new CharacterKeyboardImplementerStandard()));
            AddButtonMapping(new ButtonMap(DEFAULT_CONSOLE_BUTTON, new ButtonImplementerKeyboard(Microsoft.Xna.Framework.Input.Keys.OemTilde)));
            AddScreenInputMapping(new ScreenInputMap(DEFAULT_MOUSE_SCREEN_INPUT, new ScreenInputImplementerMouse(this.Log)));
            AddScreenInputMapping(new ScreenInputMap(DEFAULT_TOUCH_SCREEN_INPUT, new ScreenInputImplementerTouch(this.Log)));
            // The joint map gets its own mouse and touch implementers, separate from those in the
            // mouse and touch maps.
            AddScreenInputMapping(new ScreenInputMap(DEFAULT_ALL_SCREEN_INPUT, new ScreenInputImplementerJoint(new ScreenInputImplementerMouse(this.Log), new ScreenInputImplementerTouch(this.Log), systemProvider)));
        }
    }
}
