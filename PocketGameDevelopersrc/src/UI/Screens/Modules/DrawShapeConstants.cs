using System;
using System.Collections.Generic;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    /// <summary>
    /// The brush and eraser tips, as pixel offsets around the touched pixel. The tool box tells
    /// them apart by their point counts (1, 9, 5 and 13), so each count must stay unique.
    /// </summary>
    public static class DrawShapeConstants
    {
        /// <summary>
        /// The touched pixel only.
        /// </summary>
        public static readonly List<Tuple<int, int>> Square = new List<Tuple<int, int>>()
        {
            new Tuple<int, int>(0, 0)
        };

        /// <summary>
        /// 3x3 pixels centred on the touched pixel.
        /// </summary>
        public static readonly List<Tuple<int, int>> LargeSquare = new List<Tuple<int, int>>()
        {
            new Tuple<int, int>(-1, -1), new Tuple<int, int>(0, -1), new Tuple<int, int>(1, -1),
            new Tuple<int, int>(-1, 0), new Tuple<int, int>(0, 0), new Tuple<int, int>(1, 0),
            new Tuple<int, int>(-1, 1), new Tuple<int, int>(0, 1), new Tuple<int, int>(1, 1)
        };

        /// <summary>
        /// The touched pixel and its four neighbours.
        /// </summary>
        public static readonly List<Tuple<int, int>> Cross = new List<Tuple<int, int>>()
        {
            new Tuple<int, int>(0, -1),
            new Tuple<int, int>(-1, 0), new Tuple<int, int>(0, 0), new Tuple<int, int>(1, 0),
            new Tuple<int, int>(0, 1)
        };

        /// <summary>
        /// Every pixel at most two steps (up, down, left, right) from the touched pixel.
        /// </summary>
        public static readonly List<Tuple<int, int>> LargeCross = new List<Tuple<int, int>>()
        {
            new Tuple<int, int>(0, -2),
            new Tuple<int, int>(-1, -1), new Tuple<int, int>(0, -1), new Tuple<int, int>(1, -1),
            new Tuple<int, int>(-2, 0), new Tuple<int, int>(-1, 0), new Tuple<int, int>(0, 0), new Tuple<int, int>(1, 0), new Tuple<int, int>(2, 0),
            new Tuple<int, int>(-1, 1), new Tuple<int, int>(0, 1), new Tuple<int, int>(1, 1),
            new Tuple<int, int>(0, 2)
        };
    }
}
