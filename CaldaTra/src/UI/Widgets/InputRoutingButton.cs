using System.Collections.Generic;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;

namespace CaldaTra.UI.Widgets
{
    /// <summary>
    /// On-screen game button: while a touch is over it, the input mapping's button of ButtonName
    /// reads as held, so game code checks it like any other mapped button (e.g. "PGDA"). The
    /// look comes from the children added to it.
    /// </summary>
    public class InputRoutingButton : UIControl
    {
        public const string PropertyNameButtonName = "InputRoutingButton_ButtonName";
        PropertyMetadata<string> ButtonNameMetadata;
        Property<string> ButtonNameProperty;
        public string ButtonName { get => ButtonNameProperty.Value; set => ButtonNameProperty.Value = value; }

        // the virtual implementer this button drives, the map and the button name it was bound under.
        private VirtualButtonImplementer buttonImplementer = null;
        private ButtonMap boundButtonMap = null;
        private string boundButtonName = null;

        // release the button if we toggle
        private bool resetInput = false;

        public InputRoutingButton(ISystemProvider systemProvider) : base(systemProvider)
        {
        }

        public InputRoutingButton(string buttonName, ISystemProvider systemProvider) : base(systemProvider)
        {
            ButtonName = buttonName;
        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();

            ButtonNameMetadata = this.CreateProperty(PropertyNameButtonName, "category", "description", true, (string)null);
            ButtonNameProperty = this.GetProperty(ButtonNameMetadata);
        }

        /// <summary>
        /// Pressed is true only on the frame the first touch comes over the button and Released
        /// only on the frame the last one leaves; Status is true for as long as one stays.
        /// </summary>
        public override void HandleInput(IInputSystem input, List<ScreenPressIdLocation> gatheredPresses, float deltaSeconds, RectangleFloat clippedInputRegion, ref Dictionary<int, bool> directlyOverFound)
        {
            base.HandleInput(input, gatheredPresses, deltaSeconds, clippedInputRegion, ref directlyOverFound);

            InitializeButtonImplementer(input);
            if (buttonImplementer == null)
            {
                return;
            }

            bool held = UIInputHelper.TryGetAllTouchesOverControl(this, input, gatheredPresses, clippedInputRegion, out ScreenLocationAllOverControlArgs overArgs);
            bool wasHeld = buttonImplementer.ButtonStatus;

            buttonImplementer.ButtonPressed = held && !wasHeld;
            buttonImplementer.ButtonReleased = !held && wasHeld;
            buttonImplementer.ButtonStatus = held;
        }

        public override void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenmanager)
        {
            base.TransitionedToWithIntent(intent, screenmanager);

            // to prevent a touch held across the change from carrying over
            resetInput = true;
        }

        /// <summary>
        /// Adds this button's own VirtualButtonImplementer to the button map named ButtonName,
        /// creating the map if the mapping has none; the map merges it with the keyboard and any
        /// other button of the same name. When ButtonName changes, the implementer is taken off
        /// the old map and bound again.
        /// </summary>
        private void InitializeButtonImplementer(IInputSystem input)
        {
            if (buttonImplementer != null && boundButtonName != ButtonName)
            {
                boundButtonMap.RemoveButtonMapImplementation(buttonImplementer);
                buttonImplementer = null;
                boundButtonMap = null;
                boundButtonName = null;
            }

            if (buttonImplementer == null && !string.IsNullOrEmpty(ButtonName))
            {
                buttonImplementer = new VirtualButtonImplementer();
                if (!input.Mapping.TryGetButton(ButtonName, out ButtonMap mapping))
                {
                    mapping = new ButtonMap(ButtonName, buttonImplementer);
                    input.Mapping.AddButtonMapping(mapping);
                }
                else
                {
                    mapping.AddButtonMapImplementation(buttonImplementer);
                }
                boundButtonMap = mapping;
                boundButtonName = ButtonName;
            }

            if (resetInput && buttonImplementer != null)
            {
                buttonImplementer.ButtonStatus = false;
                buttonImplementer.ButtonPressed = false;
                buttonImplementer.ButtonReleased = false;
                resetInput = false;
            }
        }
    }
}
