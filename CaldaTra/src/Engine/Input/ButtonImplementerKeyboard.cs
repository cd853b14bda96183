using Microsoft.Xna.Framework.Input;

namespace CaldaTra.Engine.Input
{
    /// <summary>
    /// This implementer implementing the button interface by mapping a single key.
    /// </summary>
    public class ButtonImplementerKeyboard : IButtonImplementer
    {
        /// <summary>
        /// Null until Initialize, so reading any property earlier throws.
        /// </summary>
        private SInput input;
        private Keys key;

        #region Properties

        /// <summary>
        /// Whether the key is pressed
        /// </summary>
        public bool ButtonStatus
        {
            get
            {
                // Held state; Pressed and Released below only report the frame the change happens.
                return input.RawKeyboard.Check(key);
            }
        }

        /// <summary>
        /// Whether the key was pressed this frame
        /// </summary>
        public bool ButtonPressed
        {
            get
            {
                return input.RawKeyboard.Pressed(key);
            }
        }

        /// <summary>
        /// Whether the key was released this frame
        /// </summary>
        public bool ButtonReleased
        {
            get
            {
                return input.RawKeyboard.Released(key);
            }
        }

        #endregion

        /// <summary>Binds button to key <see cref="Keys"/>. </summary>
        public ButtonImplementerKeyboard(Keys Key)
        {
            this.key = Key;
        }

        public void Initialize(SInput input)
        {
            this.input = input;
        }
    }
}
