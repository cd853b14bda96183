/*
 * Exposes the raw touch state from SInput through the screen input interface, so Initialize must
 * run before any query. Each call reads RawTouch.CurrentState afresh. The filters build new
 * collections, and lookups that find nothing log a warning and return one shared empty touch.
 */
using System.Collections.Generic;
using CaldaTra.Engine.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CaldaTra.Engine.Input
{
    /// <summary>
    /// This implementer implements the screeninput interface for a touchscreen.
    /// </summary>
    public class ScreenInputImplementerTouch : IScreenInputImplementer
    {
        /// <summary>
        /// ID 0, Invalid in both current and previous state, with zero positions. Because its Id is
        /// 0, a caller cannot tell a miss from a real touch with ID 0 by ID alone and should check
        /// State or HasTouchID.
        /// </summary>
        private TouchLocation emptyTouch;
        private SInput input;
        private ILogSystem Log;

        /// <summary>
        /// Creates the touch implementer.
        /// </summary>
        public ScreenInputImplementerTouch(ILogSystem log)
        {
            emptyTouch = new TouchLocation(0, TouchLocationState.Invalid, Vector2.Zero, TouchLocationState.Invalid, Vector2.Zero);
            this.Log = log;
        }

        /// <summary>
        /// does nothing!
        /// </summary>
        public bool MouseEnabled { get; set; }

        public void Initialize(SInput input)
        {
            this.input = input;
        }

        public TouchCollection AllPressedTouches()
        {
            TouchCollection touches = input.RawTouch.CurrentState;
            // A new list per call, so collections returned earlier stay intact.
            List<TouchLocation> response = new List<TouchLocation>();

            for (int i = 0; i < touches.Count; i++)
            {
                if (touches[i].State == TouchLocationState.Pressed)
                {
                    response.Add(touches[i]);
                }
            }

            return new TouchCollection(response.ToArray());
        }

        public TouchCollection AllReleasedTouches()
        {
            TouchCollection touches = input.RawTouch.CurrentState;
            List<TouchLocation> response = new List<TouchLocation>();

            for (int i = 0; i < touches.Count; i++)
            {
                if (touches[i].State == TouchLocationState.Released)
                {
                    response.Add(touches[i]);
                }
            }

            return new TouchCollection(response.ToArray());
        }

        public TouchCollection AllTouches()
        {
            // Returned unfiltered, so it can hold pressed, moved and released touches alike.
            return input.RawTouch.CurrentState;
        }

        public TouchLocation PrimaryTouch()
        {
            TouchCollection touches = input.RawTouch.CurrentState;
            // Primary means the first entry in the collection's order, not a touch tracked by ID.
            if (touches.Count > 0)
            {
                return touches[0];
            }
            else
            {
                Log.LogWarningSource("Failed to get touch info for primary touch, returning empty touch", "Input");
                return emptyTouch;
            }
        }

        public float ScrollAmount()
        {
            // Touch gives no scroll, and ScreenInputImplementerJoint relies on this 0 to fall back
            // to the mouse.
            return 0;
        }

        public TouchLocation SecondaryTouch()
        {
            TouchCollection touches = input.RawTouch.CurrentState;
            // Needs at least two entries; with one touch down, this logs a warning and returns the
            // empty touch.
            if (touches.Count > 1)
            {
                return touches[1];
            }
            else
            {
                Log.LogWarningSource("Failed to get touch info for secondary touch, returning empty touch", "Input");
                return emptyTouch;
            }
        }

        public TouchLocation TouchByID(int ID)
        {
            TouchCollection touches = input.RawTouch.CurrentState;
            for (int i = 0; i < touches.Count; i++)
            {
                if (touches[i].Id == ID)
                {
                    return touches[i];
                }
            }
            // Reached when no current touch matches, including when the collection is empty.
            Log.LogWarningSource("Failed to get touch info for touch with ID {0} returning empty touch", "Input", ID);
            return emptyTouch;
        }

        public bool HasTouchID(int ID)
        {
            // Same search as TouchByID but without logging, so callers can test first and avoid
            // the warning.
            TouchCollection touches = input.RawTouch.CurrentState;
            for (int i = 0; i < touches.Count; i++)
            {
                if (touches[i].Id == ID)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
