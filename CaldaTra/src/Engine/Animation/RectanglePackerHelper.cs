using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CaldaTra.Engine.Animation {
    public class RectanglePackerHelper {
        public int MaxDimensios {
            get;
            private set;
        }

        public int CurrentDimensions {
            get;
            set;
        }

        public List<Rectangle> Containers { get; set; }

        public RectanglePackerHelper(int startingDimensions, int largestDimensions) {
            CurrentDimensions = startingDimensions;
            MaxDimensios = largestDimensions;
            rectanglesToAddCache = new List<Rectangle>();

            Containers = new List<Rectangle>();
            Containers.Add(new Rectangle(0, 0, startingDimensions, startingDimensions));
        }

        private List<Rectangle> rectanglesToAddCache;

        /// <summary>
        /// Returns true with dest set to the placed area. Otherwise it returns false with dest set
        /// to Rectangle.Empty. A first-fit scan picks the earliest free container large enough.
        /// </summary>
        public bool PlaceRectangle(int width, int height, out Rectangle dest) {
            //First, iterate over our containers and figure out if any can fit our content
            //It is assumed that as we progress through the list, the nodes will get larger

            bool placedRectangle = false;
            Rectangle rectanglePlaced = Rectangle.Empty;

            for (int i = 0; i < Containers.Count; i++) {
                Rectangle cR = Containers[i];
                // A container fits only if both sides are at least as large. An exact fit consumes
                // the container and leaves no remainder.
                if (width <= cR.Width && height <= cR.Height) {
                    placedRectangle = true;
                    rectanglePlaced = new Rectangle(cR.X, cR.Y, width, height);

                    //Let's create two new containers:
                    //1. the new rectangle to the right of our content will get a width of the current width minus our image width, with a height of our current content
                    //2. the new rectangle to the bottom of our content will get a width of the current witdh, with a height of the current height minus our content
                    rectanglesToAddCache.Clear();

                    // The right strip is only as tall as the content. The bottom strip spans the
                    // full width, so the two never overlap.
                    if (width < cR.Width) {
                        int newRectWidth = cR.Width - width;
                        int newRectHeight = height;
                        rectanglesToAddCache.Add(new Rectangle(cR.X + width, cR.Y, newRectWidth, newRectHeight));
                    }

                    // For example, placing 16x8 in (0,0,64,64) leaves right (16,0,48,8) and bottom
                    // (0,8,64,56).
                    if (height < cR.Height) {
                        int newRectWidth = cR.Width;
                        int newRectHeight = cR.Height - height;
                        rectanglesToAddCache.Add(new Rectangle(cR.X, cR.Y + height, newRectWidth, newRectHeight));
                    }

                    //I would use a double-ended queue, but deque's do not exist in .NET. When we do this ordering of events, it results in the rectangle to
                    //our right being placed into a location earlier on in the list; smaller containers rather than larger ones.

                    //First we'll remove this container from the list
                    Containers.RemoveAt(i);

                    // Inserting in reverse at index i puts the right strip first and the bottom
                    // strip after it, exactly where the used container was.
                    for (int z = (rectanglesToAddCache.Count - 1); z >= 0; z--) {
                        Rectangle rToAdd = rectanglesToAddCache[z];
                        Containers.Insert(i, rToAdd);
                    }

                    dest = rectanglePlaced;
                    return true;
                }
            }

            if (placedRectangle == false) {
                // Growth is recursive. Each Grow doubles CurrentDimensions, so the retry repeats
                // until the content fits or the limit test fails.
                if (CurrentDimensions * 2 <= MaxDimensios) {
                    Grow();
                    return PlaceRectangle(width, height, out dest);
                }
                else {
                    dest = Rectangle.Empty;
                    return false;
                }
            }
            else {
                throw new NotSupportedException("What?!");
            }
        }

        /// <summary>
        /// Doubling keeps existing placements and free containers valid, because they all lie in
        /// the original top-left square.
        /// </summary>
        public void Grow() {
            int origin = CurrentDimensions;
            CurrentDimensions *= 2;
            // For example, 64 becomes 128, adding (64,0,64,64) to the right and (0,64,128,64)
            // across the bottom.
            Containers.Add(new Rectangle(origin, 0, origin, origin));
            Containers.Add(new Rectangle(0, origin, CurrentDimensions, origin));
        }
    }
}
