/*
 * Bundles the keyboard, button, screen and axis mapping lists that make up one input setup. The
 * parameterless constructor starts all four lists empty; the other keeps the given list
 * references, so callers sharing those lists see each other's changes.
 */
using System.Collections.Generic;

namespace CaldaTra.Engine.Input
{
	public class InputMappingDefinition
	{
		public List<CharacterKeyboardMap> KeyboardMappings { get; private set; }
		public List<ButtonMap> ButtonMappings { get; private set; }
		public List<ScreenInputMap> ScreenInputMappings { get; private set; }

		public List<AxisMap> AxisMappings { get; private set; }

		public InputMappingDefinition()
		{
			ButtonMappings = new List<ButtonMap>();
			KeyboardMappings = new List<CharacterKeyboardMap>();
			ScreenInputMappings = new List<ScreenInputMap>();
			AxisMappings = new List<AxisMap>();
		}

		public InputMappingDefinition(List<ButtonMap> buttonMappings, List<CharacterKeyboardMap> keyboardMappings, List<ScreenInputMap> screenInputMappings, List<AxisMap> axisMappings)
		{
			ButtonMappings = buttonMappings;
			KeyboardMappings = keyboardMappings;
			ScreenInputMappings = screenInputMappings;
			AxisMappings = axisMappings;
		}
	}
}
