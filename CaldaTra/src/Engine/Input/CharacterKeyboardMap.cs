using System.Collections.Generic;
using System.Text;

namespace CaldaTra.Engine.Input
{
    /// <summary>
    /// This class represents one Input mapping. 
    /// It manages one or multiple implementers, each emitting a string and calculates an overall string from those.
    /// </summary>
    public class CharacterKeyboardMap
    {
        public string Name { get; private set; }

        private List<ICharacterKeyboardImplementer> mappedInputs;
        private SInput input;
        /// <summary>
        /// Reused across calls; the returned string is a copy, so it stays valid.
        /// </summary>
        private StringBuilder responseBuilder;

        /// <summary>
        /// Creates the character keyboard map.
        /// </summary>
        public CharacterKeyboardMap(string Name, params ICharacterKeyboardImplementer[] implementers)
        {
            this.Name = Name;
            mappedInputs = new List<ICharacterKeyboardImplementer>();
            mappedInputs.AddRange(implementers);
            responseBuilder = new StringBuilder();
        }

        /// <summary>
        /// Intializes the map and all mapped inputs.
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
        /// Adds a mapped input after intialization.
        /// </summary>
        public void AddCharacterKeyboardMapImplementation(ICharacterKeyboardImplementer implementer)
        {
            mappedInputs.Add(implementer);
            implementer.Initialize(input);
        }

        /// <summary>
        /// Removes a mapped input.
        /// </summary>
        public void RemoveCharacterKeyboardImplementation(ICharacterKeyboardImplementer implementer)
        {
            mappedInputs.Remove(implementer);
        }

        /// <summary>
        /// Queries all mapped inputs for their current string emition and merges them. <br />
        /// <paramref name="backspace"/> turns true, whenever any mapped input wants to emit a backspace. <br />
        /// <paramref name="enter"/> turns true, whenever any mapped input wants to emit an enter.
        /// </summary>
        public string KeyboardInput(out bool backspace, out bool enter)
        {
            // Both flags are reset every call, so they reflect only this query.
            responseBuilder.Clear();
            backspace = false;
            enter = false;
            for (int i = 0; i < mappedInputs.Count; i++)
            {
                ICharacterKeyboardImplementer input = mappedInputs[i];
                bool thisBackspace;
                bool thisEnter;
                // Text is concatenated in implementer order; two implementers typing the same key
                // both contribute it.
                responseBuilder.Append(input.KeyboardInput(out thisBackspace, out thisEnter));
                backspace = backspace || thisBackspace;
                enter = enter || thisEnter;
            }
            return responseBuilder.ToString();
        }
    }
}
