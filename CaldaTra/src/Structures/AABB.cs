/*
 * Stores a box as four public floats: X, Y, Width and Height. The fields carry no checks and no
 * derived edges, so negative or zero sizes are kept as given. The parameterless constructor gives
 * a zero-sized box at (0, 0). The second constructor copies its four arguments straight into the
 * backing fields.
 */
using Microsoft.Xna.Framework;

namespace CaldaTra.Structures
{
    public class AABB
    {

        private float _x;
        private float _y;
        private float _width;
        private float _height;

        public float X
        {
            get
            {
                return _x;
            }
            set
            {
                _x = value;
            }
        }
        public float Y
        {
            get
            {
                return _y;
            }
            set
            {
                _y = value;
            }
        }
        public float Width
        {
            get
            {
                return _width;
            }
            set
            {
                _width = value;
            }
        }
        public float Height
        {
            get
            {
                return _height;
            }
            set
            {
                _height = value;
            }
        }

        public AABB()
        {
            _x = 0;
            _y = 0;
            _width = 0;
            _height = 0;
        }

        public AABB(float X, float Y, float Width, float Height)
        {
            _x = X;
            _y = Y;
            _width = Width;
            _height = Height;
        }
    }
}
