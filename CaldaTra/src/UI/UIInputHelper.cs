/*
 * Turns the input system's touch state into UI event arguments for one control. Each static Try
 * method checks one gesture for the current frame: press, release, click, long press, move, or
 * simply touches lying over the control. When the gesture applies, the method returns true with a
 * filled args object; otherwise it returns false with e set to null. Single-touch methods read the
 * primary touch, while multi-touch methods walk a caller-supplied list of ScreenPressIdLocation
 * entries and look up each id's live TouchLocation. Gesture memory such as press flags, durations,
 * pressed ids and last positions lives in ref parameters, so the caller must pass the same
 * variables every frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using CaldaTra.Engine;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;

namespace CaldaTra.UI
{
    /// <summary>
    /// Holds no gesture state of its own beyond the scratch lists below; everything that must
    /// survive between frames is owned by the caller and passed in by ref.
    /// </summary>
    public static class UIInputHelper
    {
        /// <summary>
        /// Scratch list reused by the pressed, released and over-control methods. Each clears it
        /// before filling and hands results out through ToArray, so its contents only mean
        /// something during a single call.
        /// </summary>
        private static List<ScreenPressIdLocation> locationListCache = new List<ScreenPressIdLocation>();
        /// <summary>
        /// Scratch list for TryGetMultiScreenLocationMoved, cleared at the start of each call and
        /// copied into the args array before returning.
        /// </summary>
        private static List<AllMovedPreviousCurrentPair> moveListCache = new List<AllMovedPreviousCurrentPair>();
        private static HashSet<int> allIdsHoldingCache = new HashSet<int>();

        /// <summary>
        /// Collects every input whose id the control reports as over it and whose root-relative
        /// location lies in clippedInputRegion. Touch state is not checked, so pressed, moved and
        /// held touches all qualify. Returns false with e null when none pass, including when
        /// allInputs is empty.
        /// </summary>
        public static bool TryGetAllTouchesOverControl(UIControl control, IInputSystem input, List<ScreenPressIdLocation> allInputs, RectangleFloat clippedInputRegion, out ScreenLocationAllOverControlArgs e)
        {
            //create-only-event-args memory allocation optimization
            locationListCache.Clear();
            var allTouches = input.Mapping.DefaultAllScreen.AllTouches();
            for (int touchesCheck = 0; touchesCheck < allInputs.Count; touchesCheck++)
            {
                var curInput = allInputs[touchesCheck];
                // Each PressId in allInputs must have a touch with the same Id in AllTouches,
                // because First throws InvalidOperationException when nothing matches.
                var matchingTouch = allTouches.First(a => a.Id == curInput.PressId);

                if (control.IsTouchOverById(curInput.PressId) && clippedInputRegion.Contains(curInput.RelativeToRootUIPressLocation))
                {
                    locationListCache.Add(new ScreenPressIdLocation()
                    {
                        PressId = curInput.PressId,
                        ScreenPressLocation = curInput.ScreenPressLocation,
                        RelativeToUIPressLocation = curInput.RelativeToUIPressLocation,
                        RelativeToRootUIPressLocation = curInput.RelativeToRootUIPressLocation
                    });
                }
            }

            if (locationListCache.Count > 0)
            {
                // ToArray copies the shared cache, so the args keep this frame's list after a
                // later call clears it.
                e = new ScreenLocationAllOverControlArgs(input, locationListCache.ToArray());
                return true;
            }

            e = null;
            return false;
        }

        /// <summary>
        /// Reports a press of the primary touch only on the frame its state is Pressed. The caller
        /// supplies both relative locations, and only the root-relative one is tested against
        /// clippedInputRegion.
        /// </summary>
        public static bool TryGetScreenLocationPressed(UIControl control, bool requireOver, IInputSystem input, Vector2 touchRelativeLocationToControl, Vector2 touchRelativeLocationToRootControl, RectangleFloat clippedInputRegion, out ScreenLocationPressedArgs e)
        {
            // Equivalent to !requireOver || control.IsMouseOver: the over test applies only when
            // the caller asks for it.
            if (!requireOver || (requireOver && control.IsMouseOver))
            {
                var primary = input.Mapping.DefaultAllScreen.PrimaryTouch();
                if (primary.State == TouchLocationState.Pressed && clippedInputRegion.Contains(touchRelativeLocationToRootControl))
                {
                    // The id and screen position come from the live primary touch, while the two
                    // relative positions are passed through from the caller unchanged.
                    e = new ScreenLocationPressedArgs(input, primary.Id, primary.Position, touchRelativeLocationToControl, touchRelativeLocationToRootControl);
                    return true;
                }
            }

            e = null;
            return false;
        }

        /// <summary>
        /// Multi-touch version of the press check. Every input whose touch is Pressed this frame,
        /// lies inside clippedInputRegion and, when requireOver is set, is over the control is
        /// reported together. Each reported id is also added to pressedIds, so the caller can pass
        /// that set to TryGetMultiScreenLocationReleased and count only releases of touches that
        /// began here.
        /// </summary>
        public static bool TryGetMultiScreenLocationPressed(UIControl control, bool requireOver, IInputSystem input, List<ScreenPressIdLocation> allInputs, RectangleFloat clippedInputRegion, ref HashSet<int> pressedIds, out ScreenLocationAllPressedArgs e)
        {
            // With requireOver set, the control as a whole must be under the mouse before any
            // single touch is tested, and each touch must then also pass IsTouchOverById.
            if (!requireOver || (requireOver && control.IsMouseOver))
            {
                locationListCache.Clear();
                var allTouches = input.Mapping.DefaultAllScreen.AllTouches();
                for (int touchesCheck = 0; touchesCheck < allInputs.Count; touchesCheck++)
                {
                    var curInput = allInputs[touchesCheck];
                    var matchingTouch = allTouches.First(a => a.Id == curInput.PressId);

                    if (!requireOver || control.IsTouchOverById(curInput.PressId))
                    {
                        if (matchingTouch.State == TouchLocationState.Pressed && clippedInputRegion.Contains(curInput.RelativeToRootUIPressLocation))
                        {
                            locationListCache.Add(new ScreenPressIdLocation()
                            {
                                PressId = curInput.PressId,
                                ScreenPressLocation = curInput.ScreenPressLocation,
                                RelativeToUIPressLocation = curInput.RelativeToUIPressLocation
                            });

                            //add to keep track of who to look for in released
                            pressedIds?.Add(curInput.PressId);
                        }
                    }
                }

                if (locationListCache.Count > 0)
                {
                    e = new ScreenLocationAllPressedArgs(input, locationListCache.ToArray());
                    return true;
                }
            }

            e = null;
            return false;
        }

        /// <summary>
        /// Mirrors TryGetScreenLocationPressed for the frame the primary touch reports Released. No
        /// press history is consulted, so a release counts even when the press began somewhere
        /// else.
        /// </summary>
        public static bool TryGetScreenLocationReleased(UIControl control, bool requireOver, IInputSystem input, Vector2 touchRelativeLocationToControl, Vector2 touchRelativeLocationToRootControl, RectangleFloat clippedInputRegion, out ScreenLocationReleasedArgs e)
        {
            if (!requireOver || (requireOver && control.IsMouseOver))
            {
                var primary = input.Mapping.DefaultAllScreen.PrimaryTouch();
                if (primary.State == TouchLocationState.Released && clippedInputRegion.Contains(touchRelativeLocationToRootControl))
                {
                    e = new ScreenLocationReleasedArgs(input, primary.Id, primary.Position, touchRelativeLocationToControl, touchRelativeLocationToRootControl);
                    return true;
                }
            }

            e = null;
            return false;
        }

        /// <summary>
        /// Reports every input whose touch is Released this frame inside clippedInputRegion and,
        /// when requireOver is set, over the control. idsToMatch narrows the result to ids recorded
        /// at press time, and null accepts any id. Matched ids are not removed from idsToMatch
        /// here, so clearing them is up to the caller.
        /// </summary>
        public static bool TryGetMultiScreenLocationReleased(UIControl control, bool requireOver, IInputSystem input, List<ScreenPressIdLocation> allInputs, RectangleFloat clippedInputRegion, HashSet<int> idsToMatch, out ScreenLocationAllReleasedArgs e)
        {
            if (!requireOver || (requireOver && control.IsMouseOver))
            {
                locationListCache.Clear();
                var allTouches = input.Mapping.DefaultAllScreen.AllTouches();
                for (int touchesCheck = 0; touchesCheck < allInputs.Count; touchesCheck++)
                {
                    var curInput = allInputs[touchesCheck];
                    var matchingTouch = allTouches.First(a => a.Id == curInput.PressId);

                    if (!requireOver || control.IsTouchOverById(curInput.PressId))
                    {
                        // For example, with idsToMatch holding {3}, a release of touch 5 over the
                        // control is ignored while touch 3 is reported.
                        if (idsToMatch == null || idsToMatch.Contains(curInput.PressId))
                        {
                            if (matchingTouch.State == TouchLocationState.Released && clippedInputRegion.Contains(curInput.RelativeToRootUIPressLocation))
                            {
                                locationListCache.Add(new ScreenPressIdLocation()
                                {
                                    PressId = curInput.PressId,
                                    ScreenPressLocation = curInput.ScreenPressLocation,
                                    RelativeToUIPressLocation = curInput.RelativeToUIPressLocation
                                });
                            }
                        }
                    }
                }

                if (locationListCache.Count > 0)
                {
                    e = new ScreenLocationAllReleasedArgs(input, locationListCache.ToArray());
                    return true;
                }
            }

            e = null;
            return false;
        }

        /// <summary>
        /// Detects a click as a Pressed frame followed by a Released frame while the control is
        /// under the mouse. lastPressWasInControl carries the press across frames, so it must be
        /// the same caller variable on every call. Only the release, not the press, is checked
        /// against clippedInputRegion.
        /// </summary>
        public static bool TryGetScreenLocationClicked(UIControl control, IInputSystem input, Vector2 touchRelativeLocationToControl, Vector2 touchRelativeLocationToRootControl, RectangleFloat clippedInputRegion, ref bool lastPressWasInControl, out ScreenLocationClickedArgs e)
        {
            var primary = input.Mapping.DefaultAllScreen.PrimaryTouch();
            // When the control is not under the mouse, a release clears the flag, so pressing
            // inside, sliding off and releasing outside cancels the click.
            if (control.IsMouseOver)
            {
                bool is_pressed = (primary.State == TouchLocationState.Pressed);
                bool is_release = (primary.State == TouchLocationState.Released);

                // A press while over the control sets the flag. Frames in any other state leave it
                // unchanged, so a held or moving touch keeps it.
                if (is_pressed)
                    lastPressWasInControl = true;
                else if (is_release)
                {
                    // Trace: a press over the control sets the flag, and a later release over the
                    // control inside the region yields a click and clears the flag. A release over
                    // the control but outside the region clears the flag without a click.
                    if (lastPressWasInControl && clippedInputRegion.Contains(touchRelativeLocationToRootControl))
                    {
                        e = new ScreenLocationClickedArgs(input, primary.Position, touchRelativeLocationToControl);
                        lastPressWasInControl = false;
                        return true;
                    }
                    else
                        lastPressWasInControl = false;
                }

            }
            else if (primary.State == TouchLocationState.Released)
                lastPressWasInControl = false;


            e = null;
            return false;

        }

        /// <summary>
        /// Tracks a long press of the primary touch and reports progress on every active frame, not
        /// just on completion. pressedDuration accumulates deltaTime while the press continues
        /// inside the region, and it is compared with minimumTriggerDuration to choose the state
        /// before or after the minimum. lastPressWasInControl and pressedDuration are caller-owned
        /// and must persist between calls.
        /// </summary>
        public static bool TryGetScreenLocationLongPress(UIControl control, IInputSystem input, Vector2 touchRelativeLocationToControl, Vector2 touchRelativeLocationToRootControl, float deltaTime, float minimumAnimationDuration, float minimumTriggerDuration, RectangleFloat clippedInputRegion, ref bool lastPressWasInControl, ref float pressedDuration, out ScreenLocationLongPressArgs e)
        {
            var log = control.OriginSystemProvider.GetSystem<ILogSystem>();
            var primary = input.Mapping.DefaultAllScreen.PrimaryTouch();
            if (control.IsMouseOver)
            {
                // Stays true unless this frame starts or continues a press inside the region; a
                // skipped frame falls through to the release check below.
                bool choose_to_skip = true;
                if (primary.State == TouchLocationState.Pressed && clippedInputRegion.Contains(touchRelativeLocationToRootControl))
                {
                    lastPressWasInControl = true;
                    // Reset on each new press so that time from an earlier press is not carried
                    // into this one.
                    pressedDuration = 0;//for the first pulse
                    choose_to_skip = false;
                }
                else if (primary.State == TouchLocationState.Moved && clippedInputRegion.Contains(touchRelativeLocationToRootControl))
                {
                    // Only moves that follow a press begun over the control add time; a touch that
                    // slides in from outside never accumulates any.
                    if (lastPressWasInControl)
                    {
                        pressedDuration += deltaTime;
                        choose_to_skip = false;
                    }
                }

                if (choose_to_skip == false)
                {

                    bool isPastMinimum = pressedDuration >= minimumTriggerDuration;

                    if (isPastMinimum)
                    {
                        // After the minimum, CurrentDuration is the time beyond the threshold:
                        // pressedDuration 0.7 with minimumTriggerDuration 0.5 gives 0.2.
                        e = new ScreenLocationLongPressArgs(input, primary.Position, touchRelativeLocationToControl,
                            pressedDuration - minimumTriggerDuration,
                            LongPressState.HoldingAfterMinimum);
                        return true;
                    }
                    else
                    {
                        // Before the minimum, CurrentDuration subtracts the animation delay and
                        // divides by the trigger time: pressedDuration 0.3,
                        // minimumAnimationDuration 0.1 and minimumTriggerDuration 0.5 give 0.4. It
                        // stays negative until pressedDuration passes minimumAnimationDuration;
                        // with those values the first Pressed frame gives -0.2.
                        e = new ScreenLocationLongPressArgs(input, primary.Position, touchRelativeLocationToControl,
                            (pressedDuration - minimumAnimationDuration) / minimumTriggerDuration,
                            LongPressState.HoldingBeforeMinimum);
                        return true;
                    }

                }

                else if (primary.State == TouchLocationState.Released)
                {
                    // A release inside the region ends the press and picks success or failure by
                    // the same threshold. pressedDuration is left as it is here, and the next
                    // Pressed frame resets it.
                    if (lastPressWasInControl && clippedInputRegion.Contains(touchRelativeLocationToRootControl))
                    {
                        lastPressWasInControl = false;
                        if (pressedDuration >= minimumTriggerDuration)
                        {
                            e = new ScreenLocationLongPressArgs(input, primary.Position, touchRelativeLocationToControl,
                                pressedDuration - minimumTriggerDuration,
                                LongPressState.ReleaseSuccessful);
                            return true;
                        }
                        else
                        {
                            e = new ScreenLocationLongPressArgs(input, primary.Position, touchRelativeLocationToControl,
                            (pressedDuration - minimumAnimationDuration) / minimumTriggerDuration,
                                LongPressState.ReleaseFail);
                            return true;
                        }
                    }
                }
            }
            else //is mouse not over
            {
                // Leaving the control while a press is active, with the touch still inside the
                // region, ends the press as ReleaseFail using the same progress formula. Both
                // state values are then reset, so this is reported once and the next press starts
                // from zero.
                if (lastPressWasInControl && clippedInputRegion.Contains(touchRelativeLocationToRootControl))
                {
                    e = new ScreenLocationLongPressArgs(input, primary.Position, touchRelativeLocationToControl,
                        (pressedDuration - minimumAnimationDuration) / minimumTriggerDuration,
                        LongPressState.ReleaseFail);
                    pressedDuration = 0;
                    lastPressWasInControl = false;
                    return true;
                }
                else
                {
                    // Otherwise the state is simply reset, so every frame in which the control is
                    // not under the mouse zeroes the accumulated time.
                    pressedDuration = 0;
                    lastPressWasInControl = false;
                }
            }


            e = null;
            return false;

        }

        /// <summary>
        /// Reports a move of the primary touch within the region, pairing this frame's location
        /// with the one stored by the previous successful call. When the stored value is null, the
        /// current location is paired with itself, giving zero movement. The method never clears
        /// the stored value, so a caller starting a new gesture must reset it to null.
        /// </summary>
        public static bool TryGetScreenLocationMoved(UIControl control, bool requireOver, IInputSystem input, Vector2 touchRelativeLocationToControl, Vector2 touchRelativeLocationToRootControl, RectangleFloat clippedInputRegion, ref ScreenPressIdLocation? previousRelativeToUIPosition, out ScreenLocationMovedArgs e)
        {
            if (!requireOver || (requireOver && control.IsMouseOver))
            {
                var primary = input.Mapping.DefaultAllScreen.PrimaryTouch();
                // TryGetPreviousLocation must also succeed, so a touch without a previous sample
                // produces no move event.
                if (primary.State == TouchLocationState.Moved && clippedInputRegion.Contains(touchRelativeLocationToRootControl) && primary.TryGetPreviousLocation(out TouchLocation prev))
                {
                    var current = new ScreenPressIdLocation()
                    {
                        PressId = primary.Id,
                        ScreenPressLocation = primary.Position,
                        RelativeToUIPressLocation = touchRelativeLocationToControl,
                        RelativeToRootUIPressLocation = touchRelativeLocationToRootControl
                    };

                    var prevToUse = current;
                    if (previousRelativeToUIPosition.HasValue)
                    {
                        prevToUse = previousRelativeToUIPosition.Value;
                    }

                    e = new ScreenLocationMovedArgs(input, prevToUse, current);
                    // Stored after the args are built, so the next call uses this frame as its
                    // previous point.
                    previousRelativeToUIPosition = current;
                    return true;
                }
            }

            e = null;
            return false;
        }

        /// <summary>
        /// Multi-touch move tracking. Each input that passes idsToMatch, the over test and the
        /// region, and is Moved with a previous sample, becomes a previous/current pair.
        /// previousMoveLocations maps each press id to its last reported location, is updated per
        /// reported touch and must not be null. Entries are never removed here, so the caller
        /// decides when an id's history ends.
        /// </summary>
        public static bool TryGetMultiScreenLocationMoved(UIControl control, bool requireOver, IInputSystem input, List<ScreenPressIdLocation> allInputs, RectangleFloat clippedInputRegion, HashSet<int> idsToMatch, ref Dictionary<int, ScreenPressIdLocation> previousMoveLocations, out ScreenLocationAllMovedArgs e)
        {
            if (!requireOver || (requireOver && control.IsMouseOver))
            {
                moveListCache.Clear();
                allIdsHoldingCache.Clear();
                var allTouches = input.Mapping.DefaultAllScreen.AllTouches();
                for (int touchesCheck = 0; touchesCheck < allInputs.Count; touchesCheck++)
                {
                    var curInput = allInputs[touchesCheck];

                    if (idsToMatch == null || idsToMatch.Contains(curInput.PressId))
                    {
                        if (!requireOver || control.IsTouchOverById(curInput.PressId))
                        {
                            var matchingTouch = allTouches.First(a => a.Id == curInput.PressId);

                            if (matchingTouch.State == TouchLocationState.Moved && clippedInputRegion.Contains(curInput.RelativeToRootUIPressLocation) && matchingTouch.TryGetPreviousLocation(out TouchLocation prev))
                            {
                                var current = new ScreenPressIdLocation()
                                {
                                    PressId = curInput.PressId,
                                    ScreenPressLocation = curInput.ScreenPressLocation,
                                    RelativeToUIPressLocation = curInput.RelativeToUIPressLocation,
                                    RelativeToRootUIPressLocation = curInput.RelativeToRootUIPressLocation
                                };

                                ScreenPressIdLocation prevToUse = current;
                                // An id with no entry yet is paired with itself. For example,
                                // touch 2 first moving to (10,5) reports (10,5)->(10,5), and a
                                // later move to (12,5) reports (10,5)->(12,5).
                                if (!previousMoveLocations.TryGetValue(curInput.PressId, out prevToUse))
                                {
                                    prevToUse = current;
                                }

                                moveListCache.Add(new AllMovedPreviousCurrentPair()
                                {
                                    PreviousPosition = prevToUse,
                                    CurrentPosition = current
                                });
                                // Written after the pair is built, so this frame's location
                                // becomes the next call's previous one.
                                previousMoveLocations[curInput.PressId] = current;
                            }
                        }
                    }
                }

                if (moveListCache.Count > 0)
                {
                    e = new ScreenLocationAllMovedArgs(input, moveListCache.ToArray());
                    return true;
                }
            }

            e = null;
            return false;
        }
    }

    /// <summary>
    /// A single press of one touch; the id and all three locations are bundled into one
    /// ScreenPressIdLocation.
    /// </summary>
    public class ScreenLocationPressedArgs : EventArgs
    {
        public IInputSystem InputSystem { get; set; }
        public ScreenPressIdLocation ScreenPress { get; set; }

        public ScreenLocationPressedArgs(IInputSystem inputSystem, int id, Vector2 screenPressLocation, Vector2 relativeToUIPressLocation, Vector2 relativeToRootUIPressLocation)
        {
            this.InputSystem = inputSystem;
            this.ScreenPress = new ScreenPressIdLocation()
            {
                PressId = id,
                ScreenPressLocation = screenPressLocation,
                RelativeToUIPressLocation = relativeToUIPressLocation,
                RelativeToRootUIPressLocation = relativeToRootUIPressLocation
            };
        }
    }

    /// <summary>
    /// Holds the array copied out of the helper's shared cache, with one entry per touch pressed
    /// this frame.
    /// </summary>
    public class ScreenLocationAllPressedArgs : EventArgs
    {
        public IInputSystem InputSystem { get; set; }
        public ScreenPressIdLocation[] AllScreenPresses { get; set; }

        public ScreenLocationAllPressedArgs(IInputSystem inputSystem, ScreenPressIdLocation[] allScreenPresses)
        {
            this.InputSystem = inputSystem;
            this.AllScreenPresses = allScreenPresses;
        }

        

    }

    /// <summary>
    /// The release locations are stored in the press-named fields of ScreenPressIdLocation.
    /// </summary>
    public class ScreenLocationReleasedArgs : EventArgs
    {
        public IInputSystem InputSystem { get; set; }
        public ScreenPressIdLocation ScreenRelease { get; set; }

        public ScreenLocationReleasedArgs(IInputSystem inputSystem, int pressId, Vector2 screenReleaseLocation, Vector2 relativeToUIReleaseLocation, Vector2 relativeToRootUIReleaseLocation)
        {
            this.InputSystem = inputSystem;
            this.ScreenRelease = new ScreenPressIdLocation()
            {
                PressId = pressId,
                ScreenPressLocation = screenReleaseLocation,
                RelativeToUIPressLocation = relativeToUIReleaseLocation,
                RelativeToRootUIPressLocation = relativeToRootUIReleaseLocation
            };
        }
    }

    /// <summary>
    /// One entry per touch released this frame, already filtered by the ids the caller was
    /// tracking.
    /// </summary>
    public class ScreenLocationAllReleasedArgs : EventArgs
    {
        public IInputSystem InputSystem { get; set; }
        public ScreenPressIdLocation[] AllScreenReleases { get; set; }

        public ScreenLocationAllReleasedArgs(IInputSystem inputSystem, ScreenPressIdLocation[] allScreenReleases)
        {
            this.InputSystem = inputSystem;
            this.AllScreenReleases = allScreenReleases;
        }

        

    }

    /// <summary>
    /// PreviousPosition equals CurrentPosition on the first move of a gesture, because
    /// TryGetScreenLocationMoved substitutes the current point when nothing is stored.
    /// </summary>
    public class ScreenLocationMovedArgs : EventArgs
    {
        public IInputSystem InputSystem { get; set; }
        public ScreenPressIdLocation PreviousPosition { get; set; }
        public ScreenPressIdLocation CurrentPosition { get; set; }

        public ScreenLocationMovedArgs(IInputSystem inputSystem, ScreenPressIdLocation previousPosition, ScreenPressIdLocation currentPosition)
        {
            this.InputSystem = inputSystem;
            this.PreviousPosition = previousPosition;
            this.CurrentPosition = currentPosition;
        }

    }

    /// <summary>
    /// One previous/current pair per touch that moved this frame, in the order the inputs were
    /// listed.
    /// </summary>
    public class ScreenLocationAllMovedArgs : EventArgs
    {
        public IInputSystem InputSystem { get; set; }
        public AllMovedPreviousCurrentPair[] AllScreenMoves { get; set; }

        public ScreenLocationAllMovedArgs(IInputSystem inputSystem, AllMovedPreviousCurrentPair[] allMoves)
        {
            InputSystem = inputSystem;
            AllScreenMoves = allMoves;
        }

        

    }
    /// <summary>
    /// Because this is a struct holding ScreenPressIdLocation values, each array element carries
    /// its own copy of both locations.
    /// </summary>
    public struct AllMovedPreviousCurrentPair
    {
        public ScreenPressIdLocation PreviousPosition { get; set; }
        public ScreenPressIdLocation CurrentPosition { get; set; }
    }

    /// <summary>
    /// Built by TryGetAllTouchesOverControl; its entries carry all four location fields, including
    /// the root-relative one.
    /// </summary>
    public class ScreenLocationAllOverControlArgs : EventArgs
    {
        public IInputSystem InputSystem { get; set; }
        public ScreenPressIdLocation[] AllOver { get; set; }

        public ScreenLocationAllOverControlArgs(IInputSystem inputSystem, ScreenPressIdLocation[] allOver)
        {
            InputSystem = inputSystem;
            AllOver = allOver;
        }

        

    }

    /// <summary>
    /// Carries only the primary touch's release position, in screen and control-relative terms,
    /// with no press id.
    /// </summary>
    public class ScreenLocationClickedArgs : EventArgs
    {
        public IInputSystem InputSystem { get; set; }
        public Vector2 ScreenReleaseLocation { get; set; }
        public Vector2 RelativeToUIReleaseLocation { get; set; }

        public ScreenLocationClickedArgs(IInputSystem inputSystem, Vector2 screenReleaseLocation, Vector2 relativeToUIReleaseLocation)
        {
            InputSystem = inputSystem;
            ScreenReleaseLocation = screenReleaseLocation;
            RelativeToUIReleaseLocation = relativeToUIReleaseLocation;
        }
    }


    /// <summary>
    /// ReleaseState tells which formula produced CurrentDuration. It is time past the trigger
    /// threshold for HoldingAfterMinimum and ReleaseSuccessful, or scaled progress toward the
    /// threshold for HoldingBeforeMinimum and ReleaseFail, in the same units as the deltaTime given
    /// to the helper.
    /// </summary>
    public class ScreenLocationLongPressArgs : EventArgs
    {
        public IInputSystem InputSystem { get; set; }
        public Vector2 ScreenCurrentLocation { get; set; }
        public Vector2 RelativeToUICurrentLocation { get; set; }
        public float CurrentDuration { get; set; }
        public LongPressState ReleaseState { get; set; }

        public ScreenLocationLongPressArgs(IInputSystem inputSystem, Vector2 screenCurrentLocation, Vector2 relativeToUICurrentLocation, float currentDuration, LongPressState releaseState)
        {
            InputSystem = inputSystem;
            ScreenCurrentLocation = screenCurrentLocation;
            RelativeToUICurrentLocation = relativeToUICurrentLocation;
            CurrentDuration = currentDuration;
            ReleaseState = releaseState;
        }



    }
}
