/*
 * Presents a mouse implementer and a touch implementer as one screen input, with touch taking
 * priority. Initialize hands the shared SInput to both and turns the mouse off when the raw touch
 * source reports touch support. The collection methods list mouse entries ahead of touch entries.
 * Single lookups ask the touch side first and fall back to the mouse only while MouseEnabled is
 * true. Each touch getter is guarded by a count or ID check, so the touch implementer's warnings
 * fire only when a touch is really missing.
 */
using System.Collections.Generic;
using CaldaTra.Engine.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Input
{
    /// <summary>
    /// This implementer will merge 2 inputs in a sensible manner. The system assumes the Mouse is less important and therefore will only use it if the touchscreen is unsupported or unused.
    /// </summary>
    public class ScreenInputImplementerJoint : IScreenInputImplementer
    {
        private ScreenInputImplementerMouse mouse;
        private ScreenInputImplementerTouch touch;
        private ISystemProvider systemProvider;
        private ILogSystem logSystem;

        //temporary list used for merging touch collections.
        private List<TouchLocation> touchCollectionBuilder;

        /// <summary>
        /// Starts true and is overwritten by Initialize on touch-capable hardware, so a value set
        /// before Initialize may not survive. Setting it afterwards, for example through
        /// ScreenInputMap.MouseEnabled, takes effect on the next query.
        /// </summary>
        public bool MouseEnabled { get; set; }

        /// <summary>
        /// Creates the joint implementer
        /// </summary>
        public ScreenInputImplementerJoint(ScreenInputImplementerMouse mouse, ScreenInputImplementerTouch touch, ISystemProvider systemProvider)
        {
            this.mouse = mouse;
            this.touch = touch;
            this.systemProvider = systemProvider;

            this.logSystem = systemProvider.GetSystem<ILogSystem>();
            touchCollectionBuilder = new List<TouchLocation>();
            MouseEnabled = true;
        }

        public void Initialize(SInput input)
        {
            mouse.Initialize(input);
            touch.Initialize(input);

            // Runs after both inner implementers are initialized; when support is absent,
            // MouseEnabled keeps whatever value it had.
            if (input.RawTouch.TouchSupported)
            {
                MouseEnabled = false;//diable mouse since we have a touch screen
            }
        }

        public TouchCollection AllPressedTouches()
        {
            // The shared builder is cleared at the start of each call and copied into a new array,
            // so a returned collection does not change when the next call reuses the list.
            touchCollectionBuilder.Clear();

            TouchCollection mouseTouches = mouse.AllPressedTouches();
            TouchCollection touchTouches = touch.AllPressedTouches();

            if (MouseEnabled)
            {
                for (int i = 0; i < mouseTouches.Count; i++)
                {
                    touchCollectionBuilder.Add(mouseTouches[i]);
                }
            }
            for (int i = 0; i < touchTouches.Count; i++)
            {
                touchCollectionBuilder.Add(touchTouches[i]);
            }
            return new TouchCollection(touchCollectionBuilder.ToArray());
        }

        public TouchCollection AllReleasedTouches()
        {
            touchCollectionBuilder.Clear();

            TouchCollection mouseTouches = mouse.AllReleasedTouches();
            TouchCollection touchTouches = touch.AllReleasedTouches();

            if (MouseEnabled)
            {
                for (int i = 0; i < mouseTouches.Count; i++)
                {
                    touchCollectionBuilder.Add(mouseTouches[i]);
                }
            }
            for (int i = 0; i < touchTouches.Count; i++)
            {
                touchCollectionBuilder.Add(touchTouches[i]);
            }
            return new TouchCollection(touchCollectionBuilder.ToArray());
        }

        public TouchCollection AllTouches()
        {
            TouchCollection mouseTouches = mouse.AllTouches();
            TouchCollection touchTouches = touch.AllTouches();

            touchCollectionBuilder.Clear();

            if (MouseEnabled)
            {
                for (int i = 0; i < mouseTouches.Count; i++)
                {
                    touchCollectionBuilder.Add(mouseTouches[i]);
                }
            }
            for (int i = 0; i < touchTouches.Count; i++)
            {
                touchCollectionBuilder.Add(touchTouches[i]);
            }

            return new TouchCollection(touchCollectionBuilder.ToArray());
        }

        public TouchLocation PrimaryTouch()
        {
            // Counting first avoids calling touch.PrimaryTouch with no touches, which would log a
            // warning and return an empty touch.
            if (touch.AllTouches().Count > 0)
            {
                return touch.PrimaryTouch();
            }
            if (MouseEnabled)
            {
                return mouse.PrimaryTouch();
            }
            else
            {
                // With the mouse off and no touch, the result is ID 0 in the Invalid state at the
                // origin.
                return new TouchLocation(0, TouchLocationState.Invalid, new Vector2(0, 0));
            }
        }

        public float ScrollAmount()
        {
            // The touch implementer always returns 0, so this yields the mouse scroll delta; a
            // nonzero touch value would win.
            if (touch.ScrollAmount() == 0)
            {
                return mouse.ScrollAmount();
            }
            return touch.ScrollAmount();
        }

        public TouchLocation SecondaryTouch()
        {
            // Needs two touches because the touch implementer reads the second entry. With one
            // finger down and the mouse enabled, the mouse's second button is reported instead.
            if (touch.AllTouches().Count > 1)
            {
                return touch.SecondaryTouch();
            }
            if (MouseEnabled)
            {
                return mouse.SecondaryTouch();
            }
            else
            {
                return new TouchLocation(0, TouchLocationState.Invalid, Vector2.Zero);
            }
        }

        public TouchLocation TouchByID(int ID)
        {
            // Example: if no current touch has ID -10, that ID goes to the mouse's first button
            // while the mouse is enabled. An ID neither side knows, such as 3, still goes to the
            // mouse, which logs a warning and reports its first button under ID 3.
            if (touch.HasTouchID(ID))
            {
                return touch.TouchByID(ID);
            }
            if (MouseEnabled)
            {
                return mouse.TouchByID(ID);
            }
            return new TouchLocation(0, TouchLocationState.Invalid, Vector2.Zero);
        }

        public bool HasTouchID(int ID)
        {
            if (touch.HasTouchID(ID))
            {
                return true;
            }
            // Mouse IDs run from -10 to -6, one per mapped mouse button.
            if (MouseEnabled)
            {
                return mouse.HasTouchID(ID);
            }
            return false;
        }
    }
}
