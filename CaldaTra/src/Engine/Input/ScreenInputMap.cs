using System.Collections.Generic;
using CaldaTra.Engine.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace CaldaTra.Engine.Input
{
    /// <summary>
    /// This type collects one or several screen input implementers and combines their functions.
    /// </summary>
    public class ScreenInputMap
    {
        public string Name { get; private set; }
        private bool mouseEnabled;
        /// <summary>
        /// Order matters: queries only go to the first entry.
        /// </summary>
        private List<IScreenInputImplementer> mappedInputs;

        /// <summary>
        /// Toggles support for mouse input on all mapped implementers. <br />
        /// The mouse is not always supported even if this is true(e.g. Touchscreen related implementations).
        /// </summary>
        public bool MouseEnabled
        {
            get
            {
                return mouseEnabled;
            }
            set
            {
                mouseEnabled = value;
                for (int i = 0; i < mappedInputs.Count; i++)
                {
                    // Pushed to every implementer, so one added later keeps its own value until
                    // this is set again.
                    mappedInputs[i].MouseEnabled = mouseEnabled;
                }
            }
        }

        /// <summary>
        /// Creates a screen input mapping from the given implementers.
        /// </summary>
        public ScreenInputMap(string Name, params IScreenInputImplementer[] implementers)
        {
            this.Name = Name;
            mappedInputs = new List<IScreenInputImplementer>();
            mappedInputs.AddRange(implementers);
        }

        /// <summary>
        /// Captured so implementers added later get the same input; adding before Initialize passes
        /// null.
        /// </summary>
        private SInput input;

        /// <summary>
        /// Initializes the mapping and all mapped input implementers.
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
        /// Adds another screen input implementer after intialization.
        /// </summary>
        public void AddScreenInputMapImplementation(IScreenInputImplementer implementer)
        {
            mappedInputs.Add(implementer);
            implementer.Initialize(input);
        }

        /// <summary>
        /// removes a screen input implementer.
        /// </summary>
        public void RemoveScreenInputMapImplementation(IScreenInputImplementer implementer)
        {
            // Removal does not reset the removed implementer; removing the first changes which one
            // answers queries.
            mappedInputs.Remove(implementer);
        }

        /// <summary>
        /// Returns the primary touch of the first mapped input. See <see cref="IScreenInputImplementer.PrimaryTouch"/>
        /// </summary>
        public TouchLocation PrimaryTouch()
        {
            // Index 0 only; a map with no implementers, such as the empty fallback map, throws
            // here.
            return mappedInputs[0].PrimaryTouch();
        }

        /// <summary>
        /// Returns all current touches from the first mapped input. 
        /// </summary>
        public TouchCollection AllTouches()
        {
            return mappedInputs[0].AllTouches();
        }
    }
}
