using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using SystemMath = System.Math;

namespace CaldaTra.TEMP_POCKET_STUFF.UIModules
{
    /// <summary>
    /// On-screen joystick that follows one touch, turns its position into -1..1 axes, applies
    /// deadzone, axis and shape rules, and writes the result into virtual axis implementers on the
    /// input mapping.
    /// </summary>
    public class InputJoystickWidget : UIControl
    {
        public enum DeadzoneType
        {
            None,
            Circular,
            Square,
        }

        public enum DeadzoneRemappingType
        {
            /// <summary>
            /// Values beyond the deadzone pass through unchanged, so output jumps from 0 straight
            /// to the deadzone edge value.
            /// </summary>
            Raw,            // the deadzone is strictly based on the raw joystick. 
            /// <summary>
            /// Output is rescaled so it starts at 0 at the deadzone edge and reaches 1 at full
            /// deflection.
            /// </summary>
            RemappedForFullRange,   // When the joystick comes out of the deadzone, it immediately matches the position when it was at the edge of the deadzone.
                                    // this helps to remap the range of the analogue stick so it has a better smoothness to it.
        }

        public enum JoystickOuterShapeLimits
        {
            /// <summary>
            /// No outer clamp, so diagonals can reach a length of about 1.41.
            /// </summary>
            Square,
            /// <summary>
            /// Vectors longer than 1 are normalized back onto the unit circle.
            /// </summary>
            UnitCircle
        }

        // NAMES AND NAMING
        public const string Joystick1Name = "Joystick 1";
        public const string Joystick2Name = "Joystick 2";


        // deadzone mode
        public const string PropertyNameDeadzoneMode = "InputJoystickWidget_DeadzoneMode";
        PropertyMetadata<DeadzoneType> DeadzoneModeMetadata;
        Property<DeadzoneType> DeadzoneModeProperty;
        public DeadzoneType DeadzoneMode { get => DeadzoneModeProperty.Value; set => DeadzoneModeProperty.Value = value; }

        // deadzone remapping
        public const string PropertyNameDeadzoneRemappingMode = "InputJoystickWidget_DeadzoneRemappingMode";
        PropertyMetadata<DeadzoneRemappingType> DeadzoneRemappingModeMetadata;
        Property<DeadzoneRemappingType> DeadzoneRemappingModeProperty;
        public DeadzoneRemappingType DeadzoneRemappingMode { get => DeadzoneRemappingModeProperty.Value; set => DeadzoneRemappingModeProperty.Value = value; }

        // joystick shape
        public const string PropertyNameJoystickShape = "InputJoystickWidget_JoystickShape";
        PropertyMetadata<JoystickOuterShapeLimits> JoystickShapeMetadata;
        Property<JoystickOuterShapeLimits> JoystickShapeProperty;
        public JoystickOuterShapeLimits JoystickShape { get => JoystickShapeProperty.Value; set => JoystickShapeProperty.Value = value; }

        // deadzone size
        public const string PropertyNameDeadzoneSize = "InputJoystickWidget_DeadzoneSize";
        // vector2.x = width, vector2.y = height relative to the width and height of the joystick widget. i.e. vector2.y of 1 is a deadzone the size of the widget in the y!
        PropertyMetadata<Vector2> DeadzoneSizeMetadata;
        Property<Vector2> DeadzoneSizeProperty;
        public Vector2 DeadzoneSize { get => DeadzoneSizeProperty.Value; set => DeadzoneSizeProperty.Value = value; }

        // enable x axis
        public const string PropertyNameXAxisEnabled = "InputJoystickWidget_XAxisEnabled";
        PropertyMetadata<bool> XAxisEnabledMetadata;
        Property<bool> XAxisEnabledProperty;
        public bool XAxisEnabled { get => XAxisEnabledProperty.Value; set => XAxisEnabledProperty.Value = value; }

        // name the x axis
        public const string PropertyNameXAxisName = "InputJoystickWidget_XAxisName";
        PropertyMetadata<string> XAxisNameMetadata;
        Property<string> XAxisNameProperty;
        public string XAxisName { get => XAxisNameProperty.Value; set => XAxisNameProperty.Value = value; }

        // enable y axis
        public const string PropertyNameYAxisEnabled = "InputJoystickWidget_YAxisEnabled";
        PropertyMetadata<bool> YAxisEnabledMetadata;
        Property<bool> YAxisEnabledProperty;
        public bool YAxisEnabled { get => YAxisEnabledProperty.Value; set => YAxisEnabledProperty.Value = value; }

        // name the y axis
        public const string PropertyNameYAxisName = "InputJoystickWidget_YAxisName";
        PropertyMetadata<string> YAxisNameMetadata;
        Property<string> YAxisNameProperty;
        public string YAxisName { get => YAxisNameProperty.Value; set => YAxisNameProperty.Value = value; }

        // enable restricting the joystick to only report either on the X or Y axis, but not both.
        public const string PropertyNameSnapToSingleAxis = "InputJoystickWidget_SnapToSingleAxis";
        PropertyMetadata<bool> SnapToSingleAxisMetadata;
        Property<bool> SnapToSingleAxisProperty;
        public bool SnapToSingleAxis { get => SnapToSingleAxisProperty.Value; set => SnapToSingleAxisProperty.Value = value; }

        // private variables for tracking the axis values so that they can be changed at once.
        private VirtualAxisImplementer JoystickXImplementor = null;
        private VirtualAxisImplementer JoystickYImplementor = null;

        // private variables for tracking the joystick movement press. If the primary press ID is no longer active, a new one is chosen.
        private int? trackedInputId;
        private HashSet<int> pressedIds;
        private ScreenPressIdLocation? previousMovePressRelativeToUILocation;

        // widget renderer things
        private UIControl joyStickBackground;
        private UIControl joyStickForeground;

        // reset input if we toggle
        private bool resetInput = false;

        /// <summary>
        /// This constructor builds no child controls; HandleInput then takes the background from
        /// Children[0] and the foreground from that background's Children[1], so such a widget must
        /// get that child layout some other way.
        /// </summary>
        public InputJoystickWidget(ISystemProvider systemProvider) : base(systemProvider)
        {
            pressedIds = new HashSet<int>();
        }

        /// <summary>
        /// Builds the background and knob controls in code, so HandleInput's fallback lookup of
        /// children is skipped.
        /// </summary>
        public InputJoystickWidget(string xaxisname, string yaxisname, ISystemProvider systemProvider) : base(systemProvider)
        {
            Width = .1f; Height = .15f;
            X = .1f; Y = .8f;
            pressedIds = new HashSet<int>();
            XAxisName = xaxisname;
            YAxisName = yaxisname;
            
            // We're going to hard code this for now but in the future it would be good to allow it to be constructed from a template
            //  and only have it be a constructing function.
            joyStickBackground = new UIControl(systemProvider)
            {
                UIStyleVariant = 4
            };
            AddChild(joyStickBackground);

            SpriteAnimationAnimatedImagePanel joyStickBackgroundAnimations = SpriteAnimationAnimatedImagePanel.ConstructPanel(systemProvider);
            joyStickBackground.AddChild(joyStickBackgroundAnimations);

            joyStickForeground = new UIControl(systemProvider)
            {
                UIStyleVariant = 3,
                X = 0.2f,
                Y = 0.2f,
                Width = .6f,
                Height = .6f,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };
            joyStickBackground.AddChild(joyStickForeground);

            SpriteAnimationAnimatedImagePanel joyStickForegroundAnimations = SpriteAnimationAnimatedImagePanel.ConstructPanel(systemProvider);
            joyStickForeground.AddChild(joyStickForegroundAnimations);
        }

        /// <summary>
        /// Defaults: circular deadzone of 0.1 with full-range remapping, both axes on, unit-circle
        /// outer limit, snapping off.
        /// </summary>
        public override void InitializeProperties()
        {
            base.InitializeProperties();

            DeadzoneModeMetadata = this.CreateProperty(PropertyNameDeadzoneMode, "category", "description", true, DeadzoneType.Circular);
            DeadzoneModeProperty = this.GetProperty(DeadzoneModeMetadata);

            DeadzoneRemappingModeMetadata = this.CreateProperty(PropertyNameDeadzoneRemappingMode, "category", "description", true, DeadzoneRemappingType.RemappedForFullRange);
            DeadzoneRemappingModeProperty = this.GetProperty(DeadzoneRemappingModeMetadata);

            DeadzoneSizeMetadata = this.CreateProperty(PropertyNameDeadzoneSize, "category", "description", true, new Vector2(0.1f, 0.1f));
            DeadzoneSizeProperty = this.GetProperty(DeadzoneSizeMetadata);

            XAxisEnabledMetadata = this.CreateProperty(PropertyNameXAxisEnabled, "category", "description", true, true);
            XAxisEnabledProperty = this.GetProperty(XAxisEnabledMetadata);

            XAxisNameMetadata = this.CreateProperty(PropertyNameXAxisName, "category", "description", true, "Joystick X");
            XAxisNameProperty = this.GetProperty(XAxisNameMetadata);

            YAxisEnabledMetadata = this.CreateProperty(PropertyNameYAxisEnabled, "category", "description", true, true);
            YAxisEnabledProperty = this.GetProperty(YAxisEnabledMetadata);

            YAxisNameMetadata = this.CreateProperty(PropertyNameYAxisName, "category", "description", true, "Joystick Y");
            YAxisNameProperty = this.GetProperty(YAxisNameMetadata);

            SnapToSingleAxisMetadata = this.CreateProperty(PropertyNameSnapToSingleAxis, "category", "description", true, false);
            SnapToSingleAxisProperty = this.GetProperty(SnapToSingleAxisMetadata);

            JoystickShapeMetadata = this.CreateProperty(PropertyNameJoystickShape, "category", "description", true, JoystickOuterShapeLimits.UnitCircle);
            JoystickShapeProperty = this.GetProperty(JoystickShapeMetadata);
        }

        /// <summary>
        /// Order matters: the implementers must exist and any pending reset must run before this
        /// frame's values are written to them.
        /// </summary>
        public override void HandleInput(IInputSystem input, List<ScreenPressIdLocation> gatheredPresses, float deltaSeconds, RectangleFloat clippedInputRegion, ref Dictionary<int, bool> directlyOverFound)
        {
            // gather 
            base.HandleInput(input, gatheredPresses, deltaSeconds, clippedInputRegion, ref directlyOverFound);

            if (joyStickBackground == null)
            {
                // Fallback for a widget built without its children: the layout is taken from the
                // existing child tree, and the background is forced to fill the widget.
                joyStickBackground = Children[0];
                joyStickBackground.Width = 1f;
                joyStickBackground.Height = 1f;
                joyStickBackground.X = 0f;
                joyStickBackground.Y = 0f;
            }
            if (joyStickForeground == null)
            {
                joyStickForeground = joyStickBackground.Children[1];
                joyStickForeground.HorizontalAlignment = HorizontalAlignment.Center;
                joyStickForeground.VerticalAlignment = VerticalAlignment.Center;
            }

            InitializeJoystickImplementors(input);

            Vector2 raw = CalculateRawJoystickInput(input, gatheredPresses, clippedInputRegion);
            Vector2 processed = ProcessRawJoystickInput(raw);

            // now we update the axis values for the virtual implementers. This allows a properly mapped input to trigger the as a unit.
            // I also dumped in the raw stick position here, in case that's important for something.
            if (JoystickXImplementor != null)
            {
                JoystickXImplementor.AxisValue = processed.X;
                JoystickXImplementor.AxisValueRaw = raw.X;
            }
            if (JoystickYImplementor != null)
            {
                JoystickYImplementor.AxisValue = processed.Y;
                JoystickYImplementor.AxisValueRaw = raw.Y;
            }

            // update the UI elements
            UpdateWidgetsToCorrespondToJoystickInput(processed);
        }

        public override void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenmanager)
        {
            base.TransitionedToWithIntent(intent, screenmanager);

            // to prevent double-triggering
            resetInput = true;
        }

        /// <summary>
        /// Returns the tracked touch as -1..1 per axis with y up, or zero when nothing is tracked;
        /// any path that loses the touch clears both the id and pressedIds so the next press starts
        /// clean.
        /// </summary>
        private Vector2 CalculateRawJoystickInput(IInputSystem input, List<ScreenPressIdLocation> gatheredPresses, RectangleFloat clippedInputRegion)
        {
            // No presses at all this frame ends tracking, though pressedIds is left as it is here.
            if (gatheredPresses.Count == 0)
            {
                trackedInputId = null;
                return Vector2.Zero;
            }

            // check to start tracking if we aren't
            if (!trackedInputId.HasValue && UIInputHelper.TryGetMultiScreenLocationPressed(this, true, input, gatheredPresses, clippedInputRegion, ref pressedIds, out ScreenLocationAllPressedArgs touchArgs))
            {

                // choose the first pressid we can find and track it
                ScreenPressIdLocation pressLocation = touchArgs.AllScreenPresses[0];
                trackedInputId = pressLocation.PressId;
            }
            if (trackedInputId.HasValue)
            {
                // if the input released, the .TryGet funcitons will decline so we can set the trackedInput to null
                if (UIInputHelper.TryGetMultiScreenLocationReleased(this, false, input, gatheredPresses, clippedInputRegion, pressedIds, out ScreenLocationAllReleasedArgs releaseArgs))
                {
                    pressedIds.Clear();
                    trackedInputId = null;
                }
            }

            if (trackedInputId.HasValue)
            {
                int id = trackedInputId.Value;
                bool _foundInputId = false;
                ScreenPressIdLocation pressLocation = default(ScreenPressIdLocation);
                // Keeps the last match if the same id shows up more than once.
                for(int i = 0; i < gatheredPresses.Count; i++)
                {
                    if (gatheredPresses[i].PressId == id)
                    {
                        _foundInputId = true;
                        pressLocation = gatheredPresses[i];
                    }
                }

                // handle when our id can't be found any more, because the UIInputHelper doesn't seem to.
                if (!_foundInputId)
                {
                    pressedIds.Clear();
                    trackedInputId = null;
                    return Vector2.Zero;
                }

                Vector2 absoluteLocation = pressLocation.RelativeToUIPressLocation;
                Vector2 joystickPosition = absoluteLocation;

                // Press location is relative to the widget, so dividing by its actual size gives
                // 0..1 inside it; a touch dragged outside gives values past that range, which the
                // outer shape limit handles later.
                Vector2 zeroToOneValues = joystickPosition / new Vector2(ActualWidth, ActualHeight);

                // Example: 0.75 across the widget gives (0.75 - 0.5) * 2 = 0.5.
                Vector2 negativeOneToPositiveOneValues = (zeroToOneValues - new Vector2(0.5f, 0.5f)) * 2;

                Vector2 joystickValues = negativeOneToPositiveOneValues * new Vector2(1f, -1f); // y is down in the screen but the rest of the game has y up.

                return joystickValues;
            }

            // if we didn't already return, something went wrong and we'll just re-initialize.
            pressedIds.Clear();
            trackedInputId = null;
            return Vector2.Zero;
        }

        /// <summary>
        /// Order: deadzone, then axis disabling, then snapping, then outer limit. Because the limit
        /// runs last, the final length never goes above 1 in UnitCircle mode.
        /// </summary>
        private Vector2 ProcessRawJoystickInput(Vector2 rawJoystick)
        {
            Vector2 modified = rawJoystick;

            // deadzone processing
            if(!CheckInputIsOutOfDeadzone(rawJoystick, out modified))
            {
                return Vector2.Zero;
            }

            // single axis modifier
            if (!XAxisEnabled) modified.X = 0f;
            if (!YAxisEnabled) modified.Y = 0f;

            // snap to a single axis modifier
            // note: this modifier is run after the single axis modifiers because it will override them in some cases
            if (SnapToSingleAxis)
            {
                // Ties go to X, so an exact diagonal is reported as horizontal only.
                if (SystemMath.Abs(modified.X) >= SystemMath.Abs(modified.Y))
                {
                    modified.Y = 0;
                }
                else
                {
                    modified.X = 0;
                }
            }

            // outer shell limits
            switch (JoystickShape)
            {
                case JoystickOuterShapeLimits.Square:
                    break;
                case JoystickOuterShapeLimits.UnitCircle:
                    if(modified.Length() > 1f) modified.Normalize();
                    break;
                default:
                    throw new NotImplementedException($"Shape of {JoystickShape}");
            }
            return modified;
        }

        /// <summary>
        /// Returns false while inside the deadzone; when it returns true, modifiedInput holds the
        /// value after remapping.
        /// </summary>
        private bool CheckInputIsOutOfDeadzone(Vector2 rawInput, out Vector2 modifiedInput)
        {
            modifiedInput = rawInput;

            if (DeadzoneMode == DeadzoneType.None)
            {
                return true;
            }

            if (DeadzoneMode == DeadzoneType.Circular)
            {
                // get the distance from the center of the joystick to the edge of the round deadzone (allowing for ovals given the combined average in case the deadzone was set to non-uniform values)
                float deadzoneDistance = (DeadzoneSize.X + DeadzoneSize.Y) / 2;
                float inputDistance = rawInput.Length();
                if (inputDistance < deadzoneDistance)
                {
                    modifiedInput = Vector2.Zero;
                    return false;
                }

                switch (DeadzoneRemappingMode)
                {
                    case DeadzoneRemappingType.Raw:
                        modifiedInput = rawInput;
                        return true;
                    case DeadzoneRemappingType.RemappedForFullRange:
                        // note: this system is a bit wonky in that if you squeeze the deadzone, the noise is amplified.
                        // eg: 0.99 -> 1.99 increase would be kept, but 0.1 -> 0.2 increase would now be scaled to be more than thre raw input, causing the joystick
                        // to sometimes jump in speed or state when the raw position doesn't change.

                        float distanceAfterDeadzoneCut = inputDistance - deadzoneDistance;
                        // Example with deadzone 0.2: a length of 0.6 maps to (0.6 - 0.2) / 0.8 =
                        // 0.5 along the same direction. A deadzone of 1 divides by zero here.
                        float maximumPossibleDistanceAfterBeingScaled = 1f - deadzoneDistance;

                        float ratio = distanceAfterDeadzoneCut / maximumPossibleDistanceAfterBeingScaled;

                        // Length is at least the deadzone here; with a deadzone of 0 and no input,
                        // the zero vector is left as it is.
                        Vector2 normal = rawInput;
                        if (inputDistance > 0f) normal.Normalize();

                        modifiedInput = normal * ratio;
                        return true;
                    default:
                        throw new NotImplementedException();
                }
            }

            // Each axis is judged on its own, so one axis can be zeroed while the other passes
            // through.
            if (DeadzoneMode == DeadzoneType.Square)
            {
                bool foundOutsideOfDeadzone = false;
                Vector2 mod = Vector2.Zero;
                // X position deadzone checking
                if(SystemMath.Abs(rawInput.X) > DeadzoneSize.X)
                {
                    foundOutsideOfDeadzone = true;
                    switch (DeadzoneRemappingMode)
                    {
                        case DeadzoneRemappingType.Raw:
                            mod.X = rawInput.X;
                            break;
                        case DeadzoneRemappingType.RemappedForFullRange:
                            // Example with deadzone 0.1: x = -0.55 gives -(0.45 / 0.9) = -0.5.
                            float distanceAfterDeadzoneCut = SystemMath.Abs(rawInput.X) - DeadzoneSize.X;
                            float maximumPossibleDistanceAfterBeingScaled = 1f - DeadzoneSize.X;

                            float ratio = distanceAfterDeadzoneCut / maximumPossibleDistanceAfterBeingScaled;

                            mod.X = ratio * SystemMath.Sign(rawInput.X);
                            break;
                    }
                }

                // Y position deadzone checking
                if (SystemMath.Abs(rawInput.Y) > DeadzoneSize.Y)
                {
                    foundOutsideOfDeadzone = true;
                    switch (DeadzoneRemappingMode)
                    {
                        case DeadzoneRemappingType.Raw:
                            mod.Y = rawInput.Y;
                            break;
                        case DeadzoneRemappingType.RemappedForFullRange:
                            float distanceAfterDeadzoneCut = SystemMath.Abs(rawInput.Y) - DeadzoneSize.Y;
                            float maximumPossibleDistanceAfterBeingScaled = 1f - DeadzoneSize.Y;

                            float ratio = distanceAfterDeadzoneCut / maximumPossibleDistanceAfterBeingScaled;

                            mod.Y = ratio * SystemMath.Sign(rawInput.Y);
                            break;
                    }
                }

                if (foundOutsideOfDeadzone)
                {
                    modifiedInput = mod;
                    return true;
                }

                return false;
            }

            return false;
        }

        private void UpdateWidgetsToCorrespondToJoystickInput(Vector2 joystickValues)
        {
            // Half of a -1..1 value moves the knob by up to half the widget; y is negated back
            // into screen space, where y points down.
            joyStickForeground.X = joystickValues.X / 2f;
            joyStickForeground.Y = -joystickValues.Y / 2f;
        }

        /// <summary>
        /// Finds or creates a VirtualAxisImplementer on each named axis the first time through. A
        /// widget with the same axis name reuses the first virtual implementer it finds, so both
        /// share one value. The implementers are not re-resolved if XAxisName or YAxisName change
        /// later.
        /// </summary>
        private void InitializeJoystickImplementors(IInputSystem input)
        {
            if (XAxisEnabled && JoystickXImplementor == null)
            {
                if (!input.Mapping.TryGetAxis(XAxisName, out AxisMap mapping))
                {
                    JoystickXImplementor = new VirtualAxisImplementer();
                    input.Mapping.AddAxisMapping(new AxisMap(XAxisName, JoystickXImplementor));
                }
                else
                {
                    var implementers = mapping.MappedInputs;
                    for (int i = 0; i < implementers.Count; i++)
                    {
                        if (implementers[i] is VirtualAxisImplementer vai)
                        {
                            JoystickXImplementor = vai;
                            break;
                        }
                    }
                    if (JoystickXImplementor == null)
                    {
                        JoystickXImplementor = new VirtualAxisImplementer();
                        mapping.AddAxisMapImplementation(JoystickXImplementor);
                    }
                }
                // A newly bound implementer may hold stale values, so it is zeroed below on the
                // same call.
                resetInput = true;
            }

            if (YAxisEnabled && JoystickYImplementor == null)
            {
                if (!input.Mapping.TryGetAxis(YAxisName, out AxisMap mapping))
                {
                    JoystickYImplementor = new VirtualAxisImplementer();
                    input.Mapping.AddAxisMapping(new AxisMap(YAxisName, JoystickYImplementor));
                }
                else
                {
                    var implementers = mapping.MappedInputs;
                    for (int i = 0; i < implementers.Count; i++)
                    {
                        if (implementers[i] is VirtualAxisImplementer vai)
                        {
                            JoystickYImplementor = vai;
                            break;
                        }
                    }
                    if (JoystickYImplementor == null)
                    {
                        JoystickYImplementor = new VirtualAxisImplementer();
                        mapping.AddAxisMapImplementation(JoystickYImplementor);
                    }

                }
                resetInput = true;
            }

            // Also runs after a screen transition, so a touch held across the change does not
            // carry over as movement.
            if (resetInput)
            {
                if (JoystickXImplementor != null)
                {
                    JoystickXImplementor.AxisValue = 0;
                    JoystickXImplementor.AxisValueRaw = 0;
                }
                if (JoystickYImplementor != null)
                {
                    JoystickYImplementor.AxisValue = 0;
                    JoystickYImplementor.AxisValueRaw = 0;
                }

                trackedInputId = null;
                pressedIds.Clear();
                resetInput = false;
            }
        }
    }
}
