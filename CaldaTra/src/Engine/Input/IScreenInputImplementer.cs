/*
 * Contract for pointer and touch input initialized from SInput: it returns XNA TouchCollection
 * sets (all, pressed, released), primary and secondary touches, lookups by touch ID, a scroll
 * amount and a MouseEnabled switch.
 */
using Microsoft.Xna.Framework.Input.Touch;

namespace CaldaTra.Engine.Input
{
    public interface IScreenInputImplementer
    {
        public bool MouseEnabled { get; set; }

        public TouchCollection AllTouches();
        public TouchCollection AllPressedTouches();
        public TouchCollection AllReleasedTouches();
        public TouchLocation PrimaryTouch();
        public TouchLocation SecondaryTouch();

        /// <summary>
        /// TouchLocation is a struct and cannot be null, so callers can use HasTouchID to test for
        /// an ID before this lookup.
        /// </summary>
        public TouchLocation TouchByID(int ID);
        public bool HasTouchID(int ID);

        public float ScrollAmount();

        void Initialize(SInput input);
    }
}
