/*
 * Turns the pointer presses gathered for this control into pressed, click and long-press events,
 * and redraws its own pressed, pulsing, selected or disabled look through scale and background
 * color. Each input pass HandleInput runs long-press detection, then press detection, then click
 * detection; a click plays the click sound and goes to HandleClickTriggered, which may change
 * IsSelected, starts the click pulse and fires ButtonClicked now or holds it back. Update counts
 * the pulse down, fires any held click when it ends, and calls ApplyVisualState, which derives
 * scale and color from a cached baseline. While a long press is being tracked, the long-press
 * handler owns position and color and ApplyVisualState stands aside.
 */
using System;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine;
using CaldaTra.Structures;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Properties;
using Microsoft.Xna.Framework.Input.Touch;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Audio;
using CaldaTra.UI.UIRendering;




namespace CaldaTra.UI.Widgets
{
    public class Button : UIControl
    {
        /// <summary>
        /// Clickable only raises clicks; Selectable also changes IsSelected on each click, as
        /// SelectionBehavior says, and gives the Selected look while IsSelected is true.
        /// </summary>
        public enum ButtonInteractionMode
        {
            Clickable,
            Selectable
        }

        /// <summary>
        /// Toggle flips IsSelected on every click; SetTrueOnly sets it to true, so clicking never
        /// clears it and only code that writes IsSelected can.
        /// </summary>
        public enum ButtonSelectionBehavior
        {
            Toggle,
            SetTrueOnly
        }

        /// <summary>
        /// FireActionImmediately raises ButtonClicked in the same input pass; CompleteBeforeAction
        /// keeps the click args until Update has counted the pulse down to zero, or fires at once
        /// when the duration is 0 or less.
        /// </summary>
        public enum ButtonClickAnimationPolicy
        {
            FireActionImmediately,
            CompleteBeforeAction
        }

        /// <summary>
        /// ResolveVisualState picks one of these per pass, checking in the order Disabled,
        /// ClickAnimating, Pressed, Selected, then Idle.
        /// </summary>
        private enum ButtonVisualState
        {
            Idle,
            Pressed,
            ClickAnimating,
            Selected,
            Disabled
        }

        #region Button Properties
        /// <summary>
        /// Each accessor in this region reads and writes through the Property object that
        /// InitializeProperties creates for it.
        /// </summary>
        public ButtonInteractionMode InteractionMode { get { return InteractionModeProperty.Value; } set { InteractionModeProperty.Value = value; } }
        public const string PropertyNameInteractionMode = "Button_InteractionMode";
        private PropertyMetadata<ButtonInteractionMode> InteractionModeMetadata;
        private Property<ButtonInteractionMode> InteractionModeProperty;

        public ButtonSelectionBehavior SelectionBehavior { get { return SelectionBehaviorProperty.Value; } set { SelectionBehaviorProperty.Value = value; } }
        public const string PropertyNameSelectionBehavior = "Button_SelectionBehavior";
        private PropertyMetadata<ButtonSelectionBehavior> SelectionBehaviorMetadata;
        private Property<ButtonSelectionBehavior> SelectionBehaviorProperty;

        public bool IsSelected { get { return IsSelectedProperty.Value; } set { IsSelectedProperty.Value = value; } }
        public const string PropertyNameIsSelected = "Button_IsSelected";
        private PropertyMetadata<bool> IsSelectedMetadata;
        private Property<bool> IsSelectedProperty;

        /// <summary>
        /// Defaults to 100; a negative value starts no pulse, and the pulse math floors the divisor
        /// at 1 so a zero never divides.
        /// </summary>
        public int ClickAnimationDurationMs { get { return ClickAnimationDurationMsProperty.Value; } set { ClickAnimationDurationMsProperty.Value = value; } }
        public const string PropertyNameClickAnimationDurationMs = "Button_ClickAnimationDurationMs";
        private PropertyMetadata<int> ClickAnimationDurationMsMetadata;
        private Property<int> ClickAnimationDurationMsProperty;

        public ButtonClickAnimationPolicy ClickAnimationPolicy { get { return ClickAnimationPolicyProperty.Value; } set { ClickAnimationPolicyProperty.Value = value; } }
        public const string PropertyNameClickAnimationPolicy = "Button_ClickAnimationPolicy";
        private PropertyMetadata<ButtonClickAnimationPolicy> ClickAnimationPolicyMetadata;
        private Property<ButtonClickAnimationPolicy> ClickAnimationPolicyProperty;

        public bool LongPressEnabled { get { return LongPressEnabledProperty.Value; } set { LongPressEnabledProperty.Value = value; } }
        public const string PropertyNameLongPressEnabled = "Button_LongPressEnabled";
        private PropertyMetadata<bool> LongPressEnabledMetadata;
        private Property<bool> LongPressEnabledProperty;
        
        /// <summary>
        /// Passed as-is to UIInputHelper.TryGetScreenLocationLongPress with LongPressTriggerStart;
        /// defaults are 0 and 0.7.
        /// </summary>
        public float LongPressAnimationStart { get { return LongPressAnimationStartProperty.Value; } set { LongPressAnimationStartProperty.Value = value; } }
        public const string PropertyNameLongPressAnimationStart = "Button_LongPressAnimationStart";
        private PropertyMetadata<float> LongPressAnimationStartMetadata;
        private Property<float> LongPressAnimationStartProperty;

        public float LongPressTriggerStart { get { return LongPressTriggerStartProperty.Value; } set { LongPressTriggerStartProperty.Value = value; } }
        public const string PropertyNameLongPressTriggerStart = "Button_LongPressTriggerStart";
        private PropertyMetadata<float> LongPressTriggerStartMetadata;
        private Property<float> LongPressTriggerStartProperty;

        public bool UseDefaultLongPressColors { get { return UseDefaultLongPressColorsProperty.Value; } set { UseDefaultLongPressColorsProperty.Value = value; } }
        public const string PropertyNameUseDefaultLongPressColors = "Button_UserDefaultLongPressColors";
        private PropertyMetadata<bool> UseDefaultLongPressColorsMetadata;
        private Property<bool> UseDefaultLongPressColorsProperty;

        /// <summary>
        /// The two ends of the color lerp driven by the long press's CurrentDuration while it is
        /// held before the minimum.
        /// </summary>
        public Color LongPressColorStart { get { return LongPressColorStartProperty.Value; } set { LongPressColorStartProperty.Value = value; } }
        public const string PropertyNameLongPressColorStart = "Button_LongPressColorStart";
        private PropertyMetadata<Color> LongPressColorStartMetadata;
        private Property<Color> LongPressColorStartProperty;

        public Color LongPressColorEnd { get { return LongPressColorEndProperty.Value; } set { LongPressColorEndProperty.Value = value; } }
        public const string PropertyNameLongPressColorEnd = "Button_LongPressColorEnd";
        private PropertyMetadata<Color> LongPressColorEndMetadata;
        private Property<Color> LongPressColorEndProperty;

        public Color LongPressTriggeredColor { get { return LongPressTriggeredColorProperty.Value; } set { LongPressTriggeredColorProperty.Value = value; } }
        public const string PropertyNameLongPressTriggeredColor = "Button_LongPressTriggeredColor";
        private PropertyMetadata<Color> LongPressTriggeredColorMetadata;
        private Property<Color> LongPressTriggeredColorProperty;

        /// <summary>
        /// Played on a click only if PlayClickSound is true, the handle is not null and
        /// ReferenceIsValid is true; its BaseRef is cast to IAudioClip.
        /// </summary>
        public ObjectHandle ButtonClickSound { get { return ButtonClickSoundProperty.Value; } set { ButtonClickSoundProperty.Value = value; } }
        public const string PropertyNameButtonClickSound = "Button_ButtonClickSound";
        private PropertyMetadata<ObjectHandle> ButtonClickSoundMetadata;
        private Property<ObjectHandle> ButtonClickSoundProperty;

        public bool PlayClickSound { get { return PlayClickSoundProperty.Value; } set { PlayClickSoundProperty.Value = value; } }
        public const string PropertyNamePlayClickSound = "Button_PlayClickSound";
        private PropertyMetadata<bool> PlayClickSoundMetadata;
        private Property<bool> PlayClickSoundProperty;
        #endregion

        /// <summary>
        /// A plain field, not a Property. When false, no click is detected and the Disabled look is
        /// shown, but pressed and long-press events still fire.
        /// </summary>
        public bool clickedEnabled = true;

        /// <summary>
        /// Handed by ref to TryGetScreenLocationClicked to follow a press across passes;
        /// ResetInputState clears it so a press that leaves the control does not complete as a
        /// click.
        /// </summary>
        private bool lastPressWasInControl = false;
        /// <summary>
        /// These two are updated by ref by TryGetScreenLocationLongPress; while either shows an
        /// active long press, ApplyVisualState leaves the visuals alone.
        /// </summary>
        private bool lastLongPressInControl = false;
        private float longPressDuration = 0;
        /// <summary>
        /// Snapshot taken when a long press reports a duration of exactly 0, and written back on
        /// release or reset.
        /// </summary>
        private Color oldColor;
        private float oldXpos;
        private float oldYpos;
        private bool isPointerPressed = false;
        /// <summary>
        /// Counts down in Update; while above 0 the ClickAnimating look wins over Pressed and
        /// Selected.
        /// </summary>
        private float clickAnimationRemainingMs = 0;
        /// <summary>
        /// A click held back under CompleteBeforeAction, fired by Update when the countdown ends.
        /// </summary>
        private bool pendingClickDispatch = false;
        private ScreenLocationClickedArgs pendingClickArgs = null;
        /// <summary>
        /// The baseline that every visual state is derived from; appliedBackgroundSkinColor holds
        /// the last color written, so a color changed from outside can be told apart.
        /// </summary>
        private bool hasCachedVisualDefaults = false;
        private Color cachedBaseBackgroundSkinColor;
        private Color appliedBackgroundSkinColor;
        private Vector3 cachedBaseScale;

        public event EventHandler<ScreenLocationPressedArgs> ButtonPressed;

        public event EventHandler<ScreenLocationClickedArgs> ButtonClicked;
        public event EventHandler<ScreenLocationLongPressArgs> ButtonLongPress;

        /// <summary>
        /// Subscribes its own handler so the default long-press visuals run next to any outside
        /// subscribers; HandleAssetUnloaded removes it.
        /// </summary>
        public Button(ISystemProvider systemProvider) : base(systemProvider)
        {
            UIStyleType = 11;
            ButtonLongPress += Button_ButtonLongPress;
        }

        public override void HandleAssetUnloaded()
        {
            base.HandleAssetUnloaded();

            ButtonLongPress -= Button_ButtonLongPress;
        }

        /// <summary>
        /// Maps perc through BounceEaseOut and scales the result onto the start to end span; with
        /// start 2 and end 4, an eased value e gives 2 + 2e.
        /// </summary>
        private float easeFloat(float start, float end, float perc) 
        {
            var easeValue = CaldaTra.Engine.Properties.Animation.EasingFunctions.BounceEaseOut(perc);
            var difference = end - start;
            var amount = difference * (float)easeValue;
            var easedMotion = start + amount;

            return easedMotion;
        }

        /// <summary>
        /// Runs only when both LongPressEnabled and UseDefaultLongPressColors are true, and drives
        /// position offset and color by release state.
        /// </summary>
        private void Button_ButtonLongPress(object sender, ScreenLocationLongPressArgs e)
        {
            if (LongPressEnabled == true && UseDefaultLongPressColors == true)
            {
                if (e.ReleaseState == LongPressState.HoldingBeforeMinimum)
                {
                    var currLongPressAmount = e.CurrentDuration;

                    // Exact zero marks the first held event, so the resting position and color are
                    // saved once, before any are changed.
                    if (currLongPressAmount.Equals(0))
                    {
                        oldXpos = X;
                        oldYpos = Y;
                        oldColor = BackgroundSkinColor;
                    }

                    // The nudge target is 0.1 past the saved X; the first half eases out toward it
                    // and the second half eases from it back toward the saved X, both fed the full
                    // duration.
                    var newXpos = oldXpos + 0.1f;

                    if (currLongPressAmount <= 0.5f)
                    {
                        var newXbounce = easeFloat(oldXpos, newXpos, currLongPressAmount);
                        UIRenderTransform.PositionOffset = new Vector3(newXbounce, oldYpos, 1);
                    }
                    if (currLongPressAmount > 0.5f)
                    {
                        var newXBounce = easeFloat(newXpos, oldXpos, currLongPressAmount);
                        UIRenderTransform.PositionOffset = new Vector3( newXBounce, oldYpos, 1);
                    }

                    // Color follows the held duration, so a duration of 0.25 is a quarter of the
                    // way from the start color to the end color.
                    var currColor = Color.Lerp(LongPressColorStart, LongPressColorEnd, currLongPressAmount);
                    BackgroundSkinColor = currColor;
                }
                else if (e.ReleaseState == LongPressState.PassedMinimum)
                {
                    // Once the minimum is passed the color jumps to the triggered color and the
                    // nudge stops being updated.
                    BackgroundSkinColor = LongPressTriggeredColor;
                }
                else if (e.ReleaseState == LongPressState.ReleaseSuccessful || e.ReleaseState == LongPressState.ReleaseFail)
                {
                    // Both release outcomes put back the saved color and position.
                    BackgroundSkinColor = oldColor;
                    UIRenderTransform.PositionOffset = new Vector3(oldXpos, oldYpos, 1);
                }

            }
        }

        /// <summary>
        /// Base properties are created first; each property then gets its metadata and default from
        /// CreateProperty and its live Property from GetProperty, which the accessors need before
        /// first use.
        /// </summary>
        public override void InitializeProperties()
        {
            base.InitializeProperties();

            InteractionModeMetadata = this.CreateProperty(PropertyNameInteractionMode, "category", "description", true, string.Empty, ButtonInteractionMode.Clickable);
            InteractionModeProperty = this.GetProperty(InteractionModeMetadata, false);

            SelectionBehaviorMetadata = this.CreateProperty(PropertyNameSelectionBehavior, "category", "description", true, string.Empty, ButtonSelectionBehavior.Toggle);
            SelectionBehaviorProperty = this.GetProperty(SelectionBehaviorMetadata, false);

            IsSelectedMetadata = this.CreateProperty(PropertyNameIsSelected, "category", "description", true, string.Empty, false);
            IsSelectedProperty = this.GetProperty(IsSelectedMetadata, false);

            ClickAnimationDurationMsMetadata = this.CreateProperty(PropertyNameClickAnimationDurationMs, "category", "description", true, string.Empty, 100);
            ClickAnimationDurationMsProperty = this.GetProperty(ClickAnimationDurationMsMetadata, false);

            ClickAnimationPolicyMetadata = this.CreateProperty(PropertyNameClickAnimationPolicy, "category", "description", true, string.Empty, ButtonClickAnimationPolicy.FireActionImmediately);
            ClickAnimationPolicyProperty = this.GetProperty(ClickAnimationPolicyMetadata, false);

            LongPressEnabledMetadata = this.CreateProperty(PropertyNameLongPressEnabled, "category", "description", true, string.Empty, false);
            LongPressEnabledProperty = this.GetProperty(LongPressEnabledMetadata, false);

            LongPressAnimationStartMetadata = this.CreateProperty(PropertyNameLongPressAnimationStart, "category", "description", true, string.Empty, 0f);
            LongPressAnimationStartProperty = this.GetProperty(LongPressAnimationStartMetadata, false);

            LongPressTriggerStartMetadata = this.CreateProperty(PropertyNameLongPressTriggerStart, "category", "description", true, string.Empty, 0.7f);
            LongPressTriggerStartProperty = this.GetProperty(LongPressTriggerStartMetadata, false);

            UseDefaultLongPressColorsMetadata = this.CreateProperty(PropertyNameUseDefaultLongPressColors, "category", "description", true, string.Empty, true);
            UseDefaultLongPressColorsProperty = this.GetProperty(UseDefaultLongPressColorsMetadata, false);

            LongPressColorStartMetadata = this.CreateProperty(PropertyNameLongPressColorStart, "category", "description", true, string.Empty, Color.LightGreen);
            LongPressColorStartProperty = this.GetProperty(LongPressColorStartMetadata, false);

            LongPressColorEndMetadata = this.CreateProperty(PropertyNameLongPressColorEnd, "category", "description", true, string.Empty, Color.DarkBlue);
            LongPressColorEndProperty = this.GetProperty(LongPressColorEndMetadata, false);

            LongPressTriggeredColorMetadata = this.CreateProperty(PropertyNameLongPressTriggeredColor, "category", "description", true, string.Empty, Color.Green);
            LongPressTriggeredColorProperty = this.GetProperty(LongPressTriggeredColorMetadata, false);

            // The only property here given the "Template" value instead of an empty string; its
            // default is default(ObjectHandle).
            ButtonClickSoundMetadata = this.CreateProperty(PropertyNameButtonClickSound, "category", "description", true, "Template", default(ObjectHandle));
            ButtonClickSoundProperty = this.GetProperty(ButtonClickSoundMetadata, false);

            PlayClickSoundMetadata = this.CreateProperty(PropertyNamePlayClickSound, "category", "description", true, string.Empty, true);
            PlayClickSoundProperty = this.GetProperty(PlayClickSoundMetadata, false);
        }

        /// <summary>
        /// Advances the click animation and applies the current visual state
        /// </summary>
        public override void Update(GameTime time)
        {
            // The countdown uses elapsed game time, so with a 100 ms pulse and 16.7 ms frames it
            // reaches 100 - 6 × 16.7 = -0.2 on the sixth frame and is clamped to 0.
            base.Update(time);

            if (clickAnimationRemainingMs > 0)
            {
                clickAnimationRemainingMs -= (float)time.ElapsedGameTime.TotalMilliseconds;
                if (clickAnimationRemainingMs <= 0)
                {
                    clickAnimationRemainingMs = 0;
                    // A held click fires only if someone is still subscribed; the pending state is
                    // cleared either way so it cannot fire twice.
                    if (pendingClickDispatch == true && pendingClickArgs != null && ButtonClicked != null)
                    {
                        ButtonClicked.Invoke(this, pendingClickArgs);
                    }
                    pendingClickDispatch = false;
                    pendingClickArgs = null;
                }
            }

            // Runs every frame, not only on input, so the pulse keeps moving and outside color
            // changes are picked up.
            ApplyVisualState();
        }

        /// <summary>
        /// Captures color and scale only once; later color changes reach the baseline through
        /// UpdateStyle or ApplyVisualState.
        /// </summary>
        private void CacheVisualDefaultsIfNeeded()
        {
            if (hasCachedVisualDefaults == true)
            {
                return;
            }

            cachedBaseBackgroundSkinColor = BackgroundSkinColor;
            cachedBaseScale = UIRenderTransform.Scale;
            hasCachedVisualDefaults = true;
        }

        /// <summary>
        /// Drops the pressed look and stops the pulse; with cancelPendingClick true a held click is
        /// discarded too, which both shown callers ask for.
        /// </summary>
        private void ClearTransientInteractionState(bool cancelPendingClick)
        {
            isPointerPressed = false;
            clickAnimationRemainingMs = 0;

            if (cancelPendingClick == true)
            {
                pendingClickDispatch = false;
                pendingClickArgs = null;
            }
        }

        /// <summary>
        /// Entering a screen starts with no pressed look, no pulse and no held click left from
        /// earlier.
        /// </summary>
        public override void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenmanager)
        {
            base.TransitionedToWithIntent(intent, screenmanager);
            ClearTransientInteractionState(true);
            ApplyVisualState();
        }

        /// <summary>
        /// Coming back to a screen clears the same state, so a click held before leaving never
        /// fires late.
        /// </summary>
        public override void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            base.TransitionReturnedWithIntentResult(intent);
            ClearTransientInteractionState(true);
            ApplyVisualState();
        }

        /// <summary>
        /// The new style's color always becomes the baseline, while the base scale is captured only
        /// if nothing was cached yet.
        /// </summary>
        public override void UpdateStyle(ObjectHandle<UITheme> currentTheme, bool applyToChildren)
        {
            base.UpdateStyle(currentTheme, applyToChildren);

            //Keep cached state-aware baselines synced after style updates.
            cachedBaseBackgroundSkinColor = BackgroundSkinColor;
            if (hasCachedVisualDefaults == false)
            {
                cachedBaseScale = UIRenderTransform.Scale;
                hasCachedVisualDefaults = true;
            }
        }

        /// <summary>
        /// Disabled is checked first, so a disabled button never shows the pulse, press or
        /// selection.
        /// </summary>
        private ButtonVisualState ResolveVisualState()
        {
            if (clickedEnabled == false)
            {
                return ButtonVisualState.Disabled;
            }

            if (clickAnimationRemainingMs > 0)
            {
                return ButtonVisualState.ClickAnimating;
            }

            if (isPointerPressed == true)
            {
                return ButtonVisualState.Pressed;
            }

            if (InteractionMode == ButtonInteractionMode.Selectable && IsSelected == true)
            {
                return ButtonVisualState.Selected;
            }

            return ButtonVisualState.Idle;
        }

        /// <summary>
        /// Builds the target look from the baseline each pass, never from the current values, so
        /// the state effects do not pile up.
        /// </summary>
        private void ApplyVisualState()
        {
            //Long-press visuals are driven by the long-press handler while a long press is active.
            if (LongPressEnabled == true)
            {
                if (lastLongPressInControl == true || longPressDuration > 0)
                {
                    return;
                }
            }

            CacheVisualDefaultsIfNeeded();
            // A color set from outside since the last pass (a binding or a handler) is the new
            // baseline, so the next state does not put the old one back.
            if (BackgroundSkinColor != appliedBackgroundSkinColor)
            {
                cachedBaseBackgroundSkinColor = BackgroundSkinColor;
            }

            var visualState = ResolveVisualState();
            // Idle and any state without a case keep the baseline color and scale.
            var targetBackgroundSkinColor = cachedBaseBackgroundSkinColor;
            var targetScale = cachedBaseScale;

            switch (visualState)
            {
                case ButtonVisualState.Pressed:
                    // Pressed shrinks X and Y to 96% and moves the color 8% toward white; Z is
                    // left as is.
                    targetScale = new Vector3(cachedBaseScale.X * 0.96f, cachedBaseScale.Y * 0.96f, cachedBaseScale.Z);
                    targetBackgroundSkinColor = Color.Lerp(cachedBaseBackgroundSkinColor, Color.White, 0.08f);
                    break;
                case ButtonVisualState.ClickAnimating:
                    // Progress runs 0 to 1 as the countdown falls; with 100 ms and 25 ms left,
                    // progress is 0.75, scale is Lerp(1.03, 1.0, 0.5) = 1.015 and the white blend
                    // is Lerp(0.20, 0.05, 0.5) = 0.125. At progress 0 both values match the
                    // Pressed look.
                    var totalMs = System.Math.Max(1, ClickAnimationDurationMs);
                    var progress = 1.0f - (clickAnimationRemainingMs / totalMs);
                    var pulseScale = progress < 0.5f
                        ? MathHelper.Lerp(0.96f, 1.03f, progress / 0.5f)
                        : MathHelper.Lerp(1.03f, 1.0f, (progress - 0.5f) / 0.5f);
                    var pulseBlend = progress < 0.5f
                        ? MathHelper.Lerp(0.08f, 0.20f, progress / 0.5f)
                        : MathHelper.Lerp(0.20f, 0.05f, (progress - 0.5f) / 0.5f);

                    targetScale = new Vector3(cachedBaseScale.X * pulseScale, cachedBaseScale.Y * pulseScale, cachedBaseScale.Z);
                    targetBackgroundSkinColor = Color.Lerp(cachedBaseBackgroundSkinColor, Color.White, pulseBlend);
                    break;
                case ButtonVisualState.Selected:
                    // Selected grows X and Y to 105% and moves the color 20% toward white.
                    targetScale = new Vector3(cachedBaseScale.X * 1.05f, cachedBaseScale.Y * 1.05f, cachedBaseScale.Z);
                    targetBackgroundSkinColor = Color.Lerp(cachedBaseBackgroundSkinColor, Color.White, 0.20f);
                    break;
                case ButtonVisualState.Disabled:
                    // Disabled greys the color by 45% and keeps the baseline scale.
                    targetBackgroundSkinColor = Color.Lerp(cachedBaseBackgroundSkinColor, Color.Gray, 0.45f);
                    break;
            }

            // Writes only on change, but records the target every pass so the next pass can spot a
            // color set from outside.
            if (BackgroundSkinColor != targetBackgroundSkinColor)
            {
                BackgroundSkinColor = targetBackgroundSkinColor;
            }
            appliedBackgroundSkinColor = targetBackgroundSkinColor;

            if (UIRenderTransform.Scale != targetScale)
            {
                UIRenderTransform.Scale = targetScale;
            }
        }

        /// <summary>
        /// Selection changes before the pulse starts, so the Selected look is ready once the pulse
        /// ends.
        /// </summary>
        private void HandleClickTriggered(ScreenLocationClickedArgs clickedArgs)
        {
            if (InteractionMode == ButtonInteractionMode.Selectable)
            {
                switch (SelectionBehavior)
                {
                    case ButtonSelectionBehavior.Toggle:
                        IsSelected = !IsSelected;
                        break;
                    case ButtonSelectionBehavior.SetTrueOnly:
                        IsSelected = true;
                        break;
                }
            }

            // The pulse starts even when nobody listens to ButtonClicked; a negative duration
            // gives no pulse.
            clickAnimationRemainingMs = System.Math.Max(0, ClickAnimationDurationMs);

            // With no subscriber nothing is held back, so subscribing during the pulse does not
            // receive this click.
            if (ButtonClicked == null)
            {
                return;
            }

            // Holds the click only when there is a pulse to wait for; a duration of 0 falls
            // through and fires now.
            if (ClickAnimationPolicy == ButtonClickAnimationPolicy.CompleteBeforeAction && clickAnimationRemainingMs > 0)
            {
                pendingClickDispatch = true;
                pendingClickArgs = clickedArgs;
                return;
            }

            ButtonClicked.Invoke(this, clickedArgs);
        }

        public override void HandleInput(IInputSystem input, List<ScreenPressIdLocation> gatheredPresses, float deltaSeconds, RectangleFloat clippedInputRegion, ref Dictionary<int, bool> directlyOverFound)
        {
            // The base handles input first; with no gathered presses this method changes no state,
            // so the pressed look stays until a reset.
            base.HandleInput(input, gatheredPresses, deltaSeconds, clippedInputRegion, ref directlyOverFound);

            // Set when a long press ends in a successful release, so that release is not also
            // treated as a click.
            bool gestureTriggeredSuccessfulRelease = false;

            if (gatheredPresses.Count == 0)
            {
                return;
            }

            // Only the first gathered press's locations feed the long-press, press and click
            // checks.
            Vector2 mouseData = gatheredPresses[0].RelativeToUIPressLocation;
            Vector2 mouseRootData = gatheredPresses[0].RelativeToRootUIPressLocation;

            //LONG PRESS
            if (LongPressEnabled == true)
            {
                ScreenLocationLongPressArgs lpArgs;
                // Updates lastLongPressInControl and longPressDuration by ref and raises
                // ButtonLongPress only when it returns true.
                if (UIInputHelper.TryGetScreenLocationLongPress(this, input, mouseData, mouseRootData, deltaSeconds, LongPressAnimationStart, LongPressTriggerStart, clippedInputRegion, ref lastLongPressInControl, ref longPressDuration, out lpArgs))
                {
                    if (lpArgs.ReleaseState == LongPressState.ReleaseSuccessful)
                    {
                        gestureTriggeredSuccessfulRelease = true;
                    }
                    if (ButtonLongPress != null)
                    {
                        ButtonLongPress.Invoke(this, lpArgs);
                    }
                }
            }

            ScreenLocationPressedArgs pressedArgs;
            // A detected press sets the pressed look; it is cleared on a released primary touch or
            // in ResetInputState.
            if (UIInputHelper.TryGetScreenLocationPressed(this, true, input, mouseData, mouseRootData, clippedInputRegion, out pressedArgs))
            {
                isPointerPressed = true;
                if (ButtonPressed != null)
                {
                    ButtonPressed.Invoke(this, pressedArgs);
                }
            }

            // Reads the primary touch from the DefaultAllScreen mapping, apart from the gathered
            // presses above.
            var primaryTouch = input.Mapping.DefaultAllScreen.PrimaryTouch();
            if (primaryTouch.State == TouchLocationState.Released)
            {
                isPointerPressed = false;
            }

            ScreenLocationClickedArgs clickedArgs;
            // clickedEnabled is checked first, so while disabled the click helper does not run and
            // its tracking is not updated.
            if (clickedEnabled == true && UIInputHelper.TryGetScreenLocationClicked(this, input, mouseData, mouseRootData, clippedInputRegion, ref lastPressWasInControl, out clickedArgs))
            {
                if (gestureTriggeredSuccessfulRelease == false)
                {
                    // The sound plays before any click handling and even when nobody listens to
                    // ButtonClicked.
                    if (PlayClickSound == true && ButtonClickSound != null && ButtonClickSound.ReferenceIsValid)
                    {
                        systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip((IAudioClip)(object)ButtonClickSound.BaseRef, false, false);
                    }

                    HandleClickTriggered(clickedArgs);
                }
            }
        }

        /// <summary>
        /// This happens when the mouse is not over the control
        /// </summary>
        public override void ResetInputState()
        {
            // Called when the pointer is no longer over the control; long-press visuals are undone
            // only if a long press was being tracked here.
            base.ResetInputState();

            if (LongPressEnabled == true)
            {
                if (lastLongPressInControl == true)
                {
                    lastLongPressInControl = false;
                    longPressDuration = 0;
                    // Puts back the position and color saved when the long press began.
                    UIRenderTransform.PositionOffset = new Vector3(oldXpos, oldYpos, 1);
                    if (BackgroundSkinColor != oldColor)
                    {
                        BackgroundSkinColor = oldColor;
                    }
                }
            }

            // Leaving the control clears the pressed look and resets click tracking, so a press
            // that leaves and comes back is not completed as a click; an already completed click
            // still finishes its pulse and dispatches.
            isPointerPressed = false;
            lastPressWasInControl = false;
            // The long-press trackers are cleared by this point, so ApplyVisualState no longer
            // stands aside and the resting look comes back.
            ApplyVisualState();
        }
    }
        
}
