/*
 * Turns keyboard and pointer input over the level view into editor actions on the shared
 * LevelEditorVM. Each HandleInput call first sends arrow-key and shift state to the camera. Then,
 * if any presses were gathered, it tracks press, click, drag and release through UIInputHelper.
 * Clicks go to HandleLevelInteractionPressed. Drags go to HandleLevelInteractionDrag, which either
 * pans the camera or repeats placement or erasing. The press timer, the start point and the drag
 * flags persist across frames from a press until its release.
 */
using PocketGameDeveloper.src.LevelPlacementHelpers;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;

using CaldaTra.Graphics;
using CaldaTra.Structures;
using CaldaTra.UI.Widgets;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Reflection.PortableExecutable;
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.LevelEditor.LevelEditorTools;
using CaldaTra.Engine.Binding;
using CaldaTra.UI;
using EXVector2 = Microsoft.Xna.Framework.Vector2;

namespace PocketGameDeveloper.src.UI.Screens.LevelEditor
{
    public class LevelEditorInteractionScreen : UIControl
    {
        private LevelEditorVM model;
        /// <summary>
        /// Set by a press inside this control and cleared on release; drag events are only acted on
        /// while it is set.
        /// </summary>
        private bool dragLastPressWasInThisControl;
        /// <summary>
        /// Passed by ref to TryGetScreenLocationMoved, starting at the press location, so each drag
        /// is measured from the previous position.
        /// </summary>
        private ScreenPressIdLocation? dragLastPosition;
        private bool mouseoverref;
        /// <summary>
        /// Seconds since the current press began, accumulated only while trackTime is set.
        /// </summary>
        private float secDelay = 0;
        private bool trackTime = false;
        private bool firstPress = false;
        /// <summary>
        /// Where the current press began; drag painting measures distance from this point.
        /// </summary>
        private Vector2 firstTouchLocation;


        public LevelEditorInteractionScreen(ISystemProvider systemProvider) : base(systemProvider)
        {

        }
        public LevelEditorInteractionScreen(LevelEditorVM model, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.model = model;
        }

       

        public override void HandleInput(IInputSystem input, List<ScreenPressIdLocation> gatheredPresses, float deltaSeconds, RectangleFloat clippedInputRegion, ref Dictionary<int, bool> directlyOverFound)
        {
            // The base runs first, and if it or a child marked the input handled, nothing here
            // acts, not even the keyboard camera move.
            base.HandleInput(input, gatheredPresses, deltaSeconds, clippedInputRegion, ref directlyOverFound);
 
            if (input.Handled)
            {
                return;
            }

            // Opposite keys are not cancelled: Right is checked after Left and Down after Up, so
            // holding Left and Right gives X = 1.
            EXVector2 movedir = new EXVector2(0, 0);
            bool shift = false;
            if (input.RawKeyboard.Check(Microsoft.Xna.Framework.Input.Keys.Left))
            {
                movedir.X = -1;
            }
            if (input.RawKeyboard.Check(Microsoft.Xna.Framework.Input.Keys.Right))
            {
                movedir.X = 1;
            }
            if (input.RawKeyboard.Check(Microsoft.Xna.Framework.Input.Keys.Up))
            {
                movedir.Y = 1;
            }
            if (input.RawKeyboard.Check(Microsoft.Xna.Framework.Input.Keys.Down))
            {
                movedir.Y = -1;
            }
            if (input.RawKeyboard.Check(Microsoft.Xna.Framework.Input.Keys.LeftShift))
            {
                shift = true;
            }
            // Runs every frame, even with a zero vector and before the press check, so keyboard
            // panning works without any touch or mouse press.
            model.EditorCameraKeyboardMove(movedir, shift);
            if (gatheredPresses.Count == 0)
            {
                return;
            }
           

            // Only the first gathered press is considered.
            var lastPress = gatheredPresses[0];
            var relPosition = lastPress.RelativeToUIPressLocation;
            var rootRelPosition = lastPress.RelativeToRootUIPressLocation;

            // The timer advances only between a press and its release, and secDelay is reset on
            // release.
            if (trackTime)
            {
                secDelay += deltaSeconds;
            }
            
            // Press, click and drag are only read while the pointer is directly over this control.
            // The release check below runs regardless, so the state still resets when the pointer
            // is released elsewhere.
            if (IsMouseDirectlyOver)
            {
                if (UIInputHelper.TryGetScreenLocationPressed(this, true, input, relPosition, rootRelPosition, clippedInputRegion, out var screenPressArgs))
                {
                    trackTime = true;
                    firstPress = true;
                    firstTouchLocation = screenPressArgs.ScreenPress.ScreenPressLocation;
                    dragLastPressWasInThisControl = true;
                    dragLastPosition = screenPressArgs.ScreenPress;
                }

                if (UIInputHelper.TryGetScreenLocationClicked(this, input, relPosition, rootRelPosition, clippedInputRegion, ref mouseoverref, out var screenClickArgs))
                {
                    HandleLevelInteractionPressed(screenClickArgs);
                    firstPress = false;
                }
                
                if(dragLastPressWasInThisControl)
                { 
                    if (UIInputHelper.TryGetScreenLocationMoved(this, false, input, relPosition, rootRelPosition, clippedInputRegion, ref dragLastPosition, out var screenDraggedArgs))
                    {
                        HandleLevelInteractionDrag(screenDraggedArgs);
                    }
                }
            }

            // Ends the press: the timer stops and resets, and drags are no longer handled until
            // the next press in this control.
            if (UIInputHelper.TryGetScreenLocationReleased(this, false, input, relPosition, rootRelPosition, clippedInputRegion, out var screenReleasedArgs))
            {
                secDelay = 0;
                trackTime = false;
                dragLastPressWasInThisControl = false;
            }
            
        }

        /// <summary>
        /// Ignores the click if it was already handled. It also ignores the click if a pinch set
        /// TwoFingerGuestureHappened, and consumes that flag, so the first click after a pinch
        /// never edits the level.
        /// </summary>
        private void HandleLevelInteractionPressed(ScreenLocationClickedArgs e)
        {
            if (e.InputSystem.Handled)
            {
                return;
            }

            // was a two finger gesture, reset this flag and do not interact with the level
            if(model.TwoFingerGuestureHappened)
            {
                model.TwoFingerGuestureHappened = false;
                return;
            }
            // Marked handled before the model acts, so later handlers in this frame skip the
            // click.
            e.InputSystem.Handled = true;

            EXVector2 screenReleaseLocation = e.ScreenReleaseLocation;

            model.LevelInteractionClick(screenReleaseLocation);
        }

        /// <summary>
        /// With the Move brush, the camera pans from the previous to the current position. With an
        /// entity selected or the Erase brush, a click repeats at the current point once the press
        /// has lasted over 0.1 s and the pointer is more than 10 units from the first touch. For
        /// example, a press at (100,100) dragged to (106,108) is exactly 10 away and does nothing,
        /// while (106,109) is about 10.8 away and clicks.
        /// </summary>
        private void HandleLevelInteractionDrag(ScreenLocationMovedArgs e)
        {
            if (e.InputSystem.Handled)
            {
                return;
            }

            e.InputSystem.Handled = true;

            if (model.BrushType == LevelEditorBrushType.Move)
            {
                EXVector2 screenCurrentLocation = e.CurrentPosition.ScreenPressLocation;
                EXVector2 screenPreviousLocation = e.PreviousPosition.ScreenPressLocation;
                model.EditorCameraDragged(screenPreviousLocation, screenCurrentLocation);
            }
            else if (model.SelectedAvailableEntity != null || model.BrushType == LevelEditorBrushType.Erase)
            {
                Vector2 diff = new Vector2(firstTouchLocation.X - e.CurrentPosition.ScreenPressLocation.X, firstTouchLocation.Y - e.CurrentPosition.ScreenPressLocation.Y);
                float diffdist = (float)Math.Sqrt(diff.X*diff.X + diff.Y*diff.Y);
                if (secDelay > 0.1f && diffdist > 10)
                {
                    EXVector2 draggedPosition = e.CurrentPosition.ScreenPressLocation;
                    model.LevelInteractionClick(draggedPosition);
                }
            }

        }

    }
}
