using Microsoft.Xna.Framework.Input;

namespace CaldaTra.Engine.Input
{
    /// <summary>
    /// An implementer calculating the output of <see cref="SInput.GetInput(out bool, out bool)"/>.
    /// </summary>
    public class CharacterKeyboardImplementerStandard : ICharacterKeyboardImplementer
    {
        /// <summary>
        /// An implementer calculating the output of <see cref="SInput.GetInput(out bool, out bool)"/>.
        /// </summary>
        public CharacterKeyboardImplementerStandard()
        {
        }

        private SInput input;
        public void Initialize(SInput input)
        {
            this.input = input;
        }

        /// <summary>
        /// Explicit implementation, so KeyboardInput is reachable only through the interface.
        /// </summary>
        string ICharacterKeyboardImplementer.KeyboardInput(out bool backspace, out bool enter)
        {
            return input.RawKeyboard.CalculateKeyboardInput(out backspace, out enter);
        }
    }
}
