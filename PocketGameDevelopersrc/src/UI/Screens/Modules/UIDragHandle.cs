/*
 * A draggable handle that follows the pointer inside its parent control. Its position is stored as
 * an offset from the parent's center, in fractions of the parent's size. A press over the handle
 * starts tracking, a release anywhere ends it, and moves in between reposition the handle and mark
 * the input as handled.
 */
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using System.Collections.Generic;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    internal class UIDragHandle : UIControl
    {
        /// <summary>
        /// Set by a press over the handle and cleared by any release. Moves count only while it is
        /// set.
        /// </summary>
        private bool pressWasOver;
        private ScreenPressIdLocation? previousMouse;

        public UIDragHandle(ISystemProvider systemProvider) : base(systemProvider)
        {
        }

        public override void HandleInput(IInputSystem input, List<ScreenPressIdLocation> gatheredPresses, float deltaSeconds, RectangleFloat clippedInputRegion, ref Dictionary<int, bool> directlyOverFound)
        {
            base.HandleInput(input, gatheredPresses, deltaSeconds, clippedInputRegion, ref directlyOverFound);

            if(gatheredPresses.Count == 0)
            {
                return;
            }

            // Only the first gathered press is read.
            var root = gatheredPresses[0].RelativeToUIPressLocation;
            var local = gatheredPresses[0].RelativeToRootUIPressLocation;
            var screen = gatheredPresses[0].ScreenPressLocation;

            if (UIInputHelper.TryGetScreenLocationPressed(this, true, input, root, local, clippedInputRegion, out ScreenLocationPressedArgs clickEvent))
            {
                this.pressWasOver = true;
                this.previousMouse = clickEvent.ScreenPress;
            }

            if (UIInputHelper.TryGetScreenLocationReleased(this, false, input, root, local, clippedInputRegion, out ScreenLocationReleasedArgs movedArgs))
            {
                this.pressWasOver = false;
            }

            if (pressWasOver && UIInputHelper.TryGetScreenLocationMoved(this, false, input, root, local, clippedInputRegion, ref this.previousMouse, out ScreenLocationMovedArgs moveArgs))
            {
                Microsoft.Xna.Framework.Vector2 point = Microsoft.Xna.Framework.Vector2.Transform(screen,
                    ((UIControl)this.Parent.BaseRef).AbsoluteInvertedTransform);

                UIControl parent = this.Parent.BaseRef as UIControl;

                Microsoft.Xna.Framework.Vector2 parentSize = new Microsoft.Xna.Framework.Vector2(parent.ActualWidth, parent.ActualHeight);

                // Dividing by the parent size and subtracting 0.5 gives a center-relative
                // fraction. In a 200 by 100 parent, a point at (150, 25) becomes (0.75, 0.25) and
                // then (0.25, -0.25).
                Microsoft.Xna.Framework.Vector2 transformedCenteredMousePosition =  point / parentSize;
                transformedCenteredMousePosition -= new Microsoft.Xna.Framework.Vector2(0.5f, 0.5f);


                //limit drag handle to now parent's bounds
                if(point.X < parent.UIRenderTransform.PositionOffset.X + parent.ActualWidth &&
                    point.X > parent.UIRenderTransform.PositionOffset.X &&
                    point.Y > parent.UIRenderTransform.PositionOffset.Y &&
                    point.Y < parent.UIRenderTransform.PositionOffset.Y + parent.ActualHeight)
                {
                    this.UIRenderTransform.PositionOffset = new Microsoft.Xna.Framework.Vector3(transformedCenteredMousePosition.X, transformedCenteredMousePosition.Y, 0.0f);
                }

                // The drag is consumed even when the point lies outside the parent and the handle
                // stays where it is.
                input.Handled = true;
                input.isDragHandled = true;
            }
        }
    }
}
