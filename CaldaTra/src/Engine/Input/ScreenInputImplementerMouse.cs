using System;
using System.Collections.Generic;
using CaldaTra.Engine.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Graphics;

namespace CaldaTra.Engine.Input
{
    /// <summary>
    /// This implementer implementsthe screeninput interface for a mouse.
    /// </summary>
    public class ScreenInputImplementerMouse : IScreenInputImplementer
    {
        /// <summary>The touch id for the first mouse button. This will be used as the touch ID for the primary touch and <see cref="TouchByID(int)"/></summary>
        public const int FirstButtonID = -10;
        /// <summary>The touch id for the Second mouse button. This will be used as the touch ID for the secondary touch and <see cref="TouchByID(int)"/></summary>
        public const int SecondButtonID = FirstButtonID + 1;
        /// <summary>The touch id for the third mouse button. This will be used as the touch ID for <see cref="TouchByID(int)"/></summary>
        public const int ThirdButtonID = FirstButtonID + 2;
        /// <summary>The touch id for the fourth mouse button. This will be used as the touch ID for <see cref="TouchByID(int)"/></summary>
        public const int FourthButtonID = FirstButtonID + 3;
        /// <summary>The touch id for the fifth mouse button. This will be used as the touch ID for <see cref="TouchByID(int)"/></summary>
        public const int FifthButtonID = FirstButtonID + 4;

        /// <summary>
        /// Set only in Initialize; every query reads through it, so calling before Initialize
        /// throws.
        /// </summary>
        private SInput input;
        private ILogSystem Log;

        /// <summary>The mouse button used for <see cref="FirstButtonID"/></summary>
        public MouseObject.MouseButton FirstButton { get; set; }
        /// <summary>The mouse button used for <see cref="SecondButtonID"/></summary>
        public MouseObject.MouseButton SecondButton { get; set; }
        /// <summary>The mouse button used for <see cref="ThirdButtonID"/></summary>
        public MouseObject.MouseButton ThirdButton { get; set; }
        /// <summary>The mouse button used for <see cref="FourthButtonID"/></summary>
        public MouseObject.MouseButton FourthButton { get; set; }
        /// <summary>The mouse button used for <see cref="FifthButtonID"/></summary>
        public MouseObject.MouseButton FifthButton { get; set; }
        /// <summary>
        /// Not read by this class; the joint implementer gates mouse use itself.
        /// </summary>
        public bool MouseEnabled { get; set; }

        private int[] buttonIDs;

        //temporary list for returning touch collection.
        private List<TouchLocation> touchCollectionBuilder;

        /// <summary>
        /// Creates the mouse implementer
        /// </summary>
        public ScreenInputImplementerMouse(ILogSystem log)
        {
            this.Log = log;
            // Order defines the order of entries in the pressed and released collections and makes
            // index 0 the first button.
            buttonIDs = new int[5] { FirstButtonID, SecondButtonID, ThirdButtonID, FourthButtonID, FifthButtonID };
            touchCollectionBuilder = new List<TouchLocation>();
        }

        public void Initialize(SInput input)
        {
            this.input = input;
        }

        public TouchCollection AllPressedTouches()
        {
            touchCollectionBuilder.Clear();
            for (int i = 0; i < buttonIDs.Length; i++)
            {
                TouchLocation buttonLocation = TouchByID(buttonIDs[i]);
                if (buttonLocation.State == TouchLocationState.Pressed)
                {
                    touchCollectionBuilder.Add(buttonLocation);
                }
            }
            return new TouchCollection(touchCollectionBuilder.ToArray());
        }

        public TouchCollection AllReleasedTouches()
        {
            touchCollectionBuilder.Clear();
            for (int i = 0; i < buttonIDs.Length; i++)
            {
                TouchLocation buttonLocation = TouchByID(buttonIDs[i]);
                if (buttonLocation.State == TouchLocationState.Released)
                {
                    touchCollectionBuilder.Add(buttonLocation);
                }
            }
            return new TouchCollection(touchCollectionBuilder.ToArray());
        }

        public TouchCollection AllTouches()
        {
            touchCollectionBuilder.Clear();
            // Only the first button is reported, always as one entry whatever its state, so the
            // collection never is empty.
            touchCollectionBuilder.Add(TouchByID(buttonIDs[0]));
            return new TouchCollection(touchCollectionBuilder.ToArray());
        }

        public TouchLocation PrimaryTouch()
        {
            return TouchByID(FirstButtonID);
        }

        public TouchLocation SecondaryTouch()
        {
            return TouchByID(SecondButtonID);
        }

        public TouchLocation TouchByID(int ID)
        {
            // Moved is the default state for a button that was neither pressed nor released this
            // frame, including a button that is not held at all.
            TouchLocationState state = TouchLocationState.Moved;
            if (input.RawMouse.MouseButtonPressed(getButtonForID(ID)))
            {
                state = TouchLocationState.Pressed;
            }
            // Checked after pressed, so if both report true in one frame Released wins.
            if (input.RawMouse.MouseButtonReleased(getButtonForID(ID)))
            {
                state = TouchLocationState.Released;
            }
            // The previous state is always Moved; it is not tracked per button.
            TouchLocationState pressState = TouchLocationState.Moved;
            return new TouchLocation(ID, state, input.RawMouse.MousePosition(), pressState, input.RawMouse.PreviousMousePosition());
        }

        public float ScrollAmount()
        {
            return input.RawMouse.ScrollDelta();
        }

        private MouseObject.MouseButton getButtonForID(int ID)
        {
            switch (ID)
            {
                case FirstButtonID:
                    return FirstButton;
                case SecondButtonID:
                    return SecondButton;
                case ThirdButtonID:
                    return ThirdButton;
                case FourthButtonID:
                    return FourthButton;
                case FifthButtonID:
                    return FifthButton;
                default:
                    // An unknown id logs a warning and maps to the first button rather than
                    // failing, so TouchByID answers for any id.
                    Log.LogWarningSource("No mouse button found for ID {0} returning primary button", "Input", ID);
                    return FirstButton;
            }
        }

        public bool HasTouchID(int ID)
        {
            // Only the five fixed ids count, regardless of which physical buttons they are bound
            // to.
            return Array.Exists(buttonIDs, (i) => { return i == ID; });
        }
    }
}
