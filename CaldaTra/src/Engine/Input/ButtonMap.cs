using System.Collections.Generic;

namespace CaldaTra.Engine.Input
{
    /// <summary>
    /// This class represents one Input mapping. 
    /// It manages one or multiple implementers, each mapping a single button and merges them into a single button.
    /// </summary>
    public class ButtonMap
    {
        /// <summary>The name of the map.</summary>
        public string Name { get; private set; }

        /// <summary>The list of all mapped inputs.</summary>
        public List<IButtonImplementer> MappedInputs
        {
            get
            {
                // The live list is returned, so adding through it skips Initialize on the new
                // implementer.
                return mappedInputs;
            }
        }

        private List<IButtonImplementer> mappedInputs;
        private SInput input;

        /// <summary>
        /// Creates the button map
        /// </summary>
        public ButtonMap(string Name, params IButtonImplementer[] implementers)
        {
            this.Name = Name;
            mappedInputs = new List<IButtonImplementer>();
            mappedInputs.AddRange(implementers);
        }

        /// <summary>
        /// Initializes the map and all mapped inputs.
        /// </summary>
        public void Initialize(SInput input)
        {
            this.input = input;
            for (int i = 0; i < mappedInputs.Count; i++)
            {
                mappedInputs[i].Initialize(input);
            }
        }

        /// <summary>
        /// Adds a button map implementer after initialization.
        /// </summary>
        public void AddButtonMapImplementation(IButtonImplementer implementer)
        {
            mappedInputs.Add(implementer);
            // Uses the input from Initialize; adding before Initialize passes null.
            implementer.Initialize(input);
        }

        /// <summary>
        /// Removes a map implementer.
        /// </summary>
        public void RemoveButtonMapImplementation(IButtonImplementer implementer)
        {
            mappedInputs.Remove(implementer);
        }

        /// <summary>
        /// Checks if one of the mapped inputs is pressed this frame.
        /// </summary>
        public bool Pressed()
        {
            // Any one implementer is enough; an empty map always reports false.
            for (int i = 0; i < mappedInputs.Count; i++)
            {
                IButtonImplementer input = mappedInputs[i];
                if (input.ButtonPressed)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Checks if one of the mapped inputs was released during this frame
        /// </summary>
        public bool Released()
        {
            for (int i = 0; i < mappedInputs.Count; i++)
            {
                IButtonImplementer input = mappedInputs[i];
                if (input.ButtonReleased)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Checks if one of the mapped inputs is currently pressed.
        /// </summary>
        public bool Status()
        {
            bool totalStatus = false;
            for (int i = 0; i < mappedInputs.Count; i++)
            {
                IButtonImplementer input = mappedInputs[i];
                // Unlike Pressed and Released this does not stop early, so every implementer is
                // read each call.
                totalStatus |= input.ButtonStatus;
            }
            return totalStatus;
        }
    }
}
