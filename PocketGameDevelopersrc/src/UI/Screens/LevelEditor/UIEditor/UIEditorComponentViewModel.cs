/*
 * Wraps one in-game UI control being edited in the level editor's UI editor, exposing its
 * position, size, colour, text, images, joystick axes, button action and style as change-notifying
 * properties. The constructor reads the control's current state into these properties and creates
 * any missing custom editor properties on it. Most setters write straight back to the control
 * before raising a change notification, and many act only when the control's exact runtime type
 * matches. Image setters resolve a fresh handle through the loaded engine's asset cache. The click
 * handlers open a sprite-animation picker popup. PropertiesTextConverter turns bound string, float
 * or int values into display text.
 */
using System;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Systems;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens;
using CaldaTra.TEMP_POCKET_STUFF.UIModules;
using CaldaTra.TEMP_POCKET_STUFF;
using CaldaTra.Engine.EditorTools;

namespace PocketGameDeveloper.src.UI.Screens.LevelEditor.UIEditor
{
    /// <summary>
    /// Converts bound values to text in both directions; anything other than a string, float or int
    /// becomes an empty string.
    /// </summary>
    public class PropertiesTextConverter : IDataConverter
    {
        /// <summary>
        /// Exact type checks are used, so a double such as 2.5 or a long falls through to the empty
        /// string. A float 1.5f yields "1.5" through float.ToString, which follows the current
        /// culture.
        /// </summary>
        public object ConvertFromSourceToTarget(object source)
        {
            // A null source shows as empty text instead of reaching the GetType calls below.
            if (source == null)
            {
                return "";
            }

            if (source.GetType() == typeof(string))
            {
                return source.ToString();
            }

            else if (source.GetType() == typeof(float))
            {
                return ((float)source).ToString();
            }

            else if (source.GetType() == typeof(int))
            {
                return ((int)source).ToString();
            }

            return "";
        }

        /// <summary>
        /// Every branch returns a string, so the source side always receives text (an int 7 comes
        /// back as "7"). Any other type also gives "".
        /// </summary>
        public object ConvertFromTargetBackToSource(object target)
        {
            if (target.GetType() == typeof(string))
            {
                return target.ToString();
            }

            else if (target.GetType() == typeof(float))
            {
                return target.ToString();
            }

            else if (target.GetType() == typeof(int))
            {
                return target.ToString();
            }

            return "";
        }


    }
    /// <summary>
    /// Holds the editor-facing state for a single in-game control. The fields mirror values already
    /// on the control, so the editor panel can bind to them and push edits back.
    /// </summary>
    public class UIEditorComponentViewModel : BasePropertyChangeNotifier
    {
        /// <summary>
        /// The control being edited. Almost every setter reads or writes it, so it must be assigned
        /// before any property is set, as the constructor does.
        /// </summary>
        public UIControl InGameUIControl;
        public GenericUIButtonOverlayModel genericInGameModel;
        private string controlName;

        public string ControlName
        {
            get { return controlName; }
            set { controlName = value; NotifyPropertyChange("ControlName"); }
        }
        private string inputroutingAction;

        /// <summary>
        /// Mirrors InputRoutingButton.ButtonName. Other control types only store the value.
        /// </summary>
        public string InputroutingAction
        {
            get { return inputroutingAction; }
            set { inputroutingAction = value;
                if (InGameUIControl.GetType() == typeof(InputRoutingButton))
                {
                    var i = (InputRoutingButton)InGameUIControl;
                    i.ButtonName = value;
                }

                NotifyPropertyChange("InputroutingAction");
            }
        }
        private string buttonAction;

        /// <summary>
        /// Chooses what a Button does when clicked and records the choice in its
        /// "PocketUIButton_ButtonAction" property. That property must already exist on the control;
        /// the constructor creates it only when the control's data context is a
        /// GenericInGameUIButtonModel.
        /// </summary>
        public string ButtonAction
        {
            get { return buttonAction; }
            set { buttonAction = value;
                if (InGameUIControl.GetType() == typeof(Button))
                {
                    var i = (Button)InGameUIControl;
                    var ScreenToGoToProperty = i.GetProperty<string>("PocketUIButton_ButtonAction");
                    ScreenToGoToProperty.Value = value;

                    // Old bindings are cleared first so exactly one click handler remains. Any
                    // value other than the three named actions leaves the button with no event
                    // binding.
                    i.RemoveAllEventBindings();
                    if (value == "Load Level")
                    {
                        i.AddEventBinding(new SimpleEventBinding("loadScene", "ButtonClicked", systemProvider));
                    }
                    else if (value == "Open UI Screen")
                    {
                        i.AddEventBinding(new SimpleEventBinding("transitionToScreen", "ButtonClicked", systemProvider));
                    }
                    else if (value == "Close UI Screen")
                    {
                        i.AddEventBinding(new SimpleEventBinding("transitionBack", "ButtonClicked", systemProvider));
                    }
                }

                NotifyPropertyChange("ButtonAction");
            }
        }
        private string imageFillOption;

        public string ImageFillOption
        {
            get { return imageFillOption; }
            set { imageFillOption = value; NotifyPropertyChange("ImageFillOption"); }
        }

        private string styleVariant;

        public string StyleVariant
        {
            get { return styleVariant; }
            set { styleVariant = value; NotifyPropertyChange("StyleVariant"); }
        }

        private string textJustificationOption;

        /// <summary>
        /// For a TextBlock the getter ignores the stored field and rebuilds the text from the
        /// control: vertical justification, then a comma and space, then horizontal. The setter
        /// only stores the value and does not change the control.
        /// </summary>
        public string TextJustificationOption
        {
            get {
                string result = textJustificationOption;

                if (InGameUIControl.GetType() == typeof(TextBlock))
                {
                    var i = (TextBlock)InGameUIControl;

                    result = i.TextVerticalJustfication.ToString() + ", " + i.TextHorizontalJustification.ToString();
                }

                return result;
            }
            set { textJustificationOption = value; NotifyPropertyChange("TextJustificationOption"); }
        }

        private bool joystickRestricted;

        /// <summary>
        /// Mirrors SnapToSingleAxis on an InputJoystickWidget. Other control types only store the
        /// flag.
        /// </summary>
        public bool JoyStickRestricted
        {
            get { return joystickRestricted; }
            set { joystickRestricted = value;

                if (InGameUIControl.GetType() == typeof(InputJoystickWidget))
                {
                    var i = (InputJoystickWidget)InGameUIControl;
                    i.SnapToSingleAxis = value;
                }

                NotifyPropertyChange("JoyStickRestricted"); }
        }

        private string joystickName;

        /// <summary>
        /// Maps between a display name and the widget's axis names. The getter derives it from
        /// XAxisName: "Joystick 2X" gives "Joystick 2" and any other axis name gives "Joystick 1".
        /// </summary>
        public string JoystickName
        {
            get {
                var result = joystickName;

                if (InGameUIControl.GetType() == typeof(InputJoystickWidget))
                {
                    var i = (InputJoystickWidget)InGameUIControl;

                    if (i.XAxisName == "Joystick 2X")
                    {
                        result = "Joystick 2";
                    }
                    else
                    {
                        result = "Joystick 1";
                    }
                }

                return result;
            }
            set { joystickName = value;

                if (InGameUIControl.GetType() == typeof(InputJoystickWidget))
                {
                    var i = (InputJoystickWidget)InGameUIControl;

                    // Only the two known names rewrite both axis names. Any other value is stored
                    // in the field, but the axes stay unchanged.
                    if (value == "Joystick 1")
                    {
                        i.XAxisName = "Joystick X";
                        i.YAxisName = "Joystick Y";
                    }
                    else if (value == "Joystick 2")
                    {
                        i.XAxisName = "Joystick 2X";
                        i.YAxisName = "Joystick 2Y";
                    }
                }

                NotifyPropertyChange("JoystickName"); }
        }

        private float tickAmount;
        /// <summary>
        /// Step size for the editor's nudge controls. The constructor sets it to 0.01 and nothing
        /// here applies it to the control.
        /// </summary>
        public float TickAmount
        {
            get { return tickAmount; }
            set { tickAmount = value; NotifyPropertyChange("TickAmount"); }
        }

        private float xposition;
        /// <summary>
        /// Position and size setters are private, so only this class can set them (the constructor
        /// copies them from the control). Each one writes the control and then raises
        /// UpdateSelectedInGameUIEvent with null args before the property notification, so
        /// listeners can redraw the selection.
        /// </summary>
        public float XPosition
        {
            get { return xposition; }
            private set { xposition = value; InGameUIControl.X = value; if (UpdateSelectedInGameUIEvent != null) UpdateSelectedInGameUIEvent(this, null); NotifyPropertyChange("XPosition"); }
        }

        private float yposition;
        public float YPosition
        {
            get { return yposition; }
            private set { yposition = value; InGameUIControl.Y = value; if (UpdateSelectedInGameUIEvent != null) UpdateSelectedInGameUIEvent(this, null); NotifyPropertyChange("YPosition"); }
        }

        private float widthPosition;
        public float WidthPosition
        {
            get { return widthPosition; }
            private set { widthPosition = value; InGameUIControl.Width = value; if (UpdateSelectedInGameUIEvent != null) UpdateSelectedInGameUIEvent(this, null); NotifyPropertyChange("WidthPosition"); }
        }

        private float heightPosition;
        public float HeightPosition
        {
            get { return heightPosition; }
            private set { heightPosition = value; InGameUIControl.Height = value; if (UpdateSelectedInGameUIEvent != null) UpdateSelectedInGameUIEvent(this, null); NotifyPropertyChange("HeightPosition"); }
        }


        private string textBoundToPropertyName;
        /// <summary>
        /// Name of the source property the text is bound to. The constructor fills it from the
        /// DataBinding whose target path is "UITextBlockText", and setBound also sets it.
        /// </summary>
        public string TextBoundToPropertyName
        {
            get { return textBoundToPropertyName; }
            private set { textBoundToPropertyName = value; NotifyPropertyChange("TextBoundToPropertyName"); }
        }

        private string textPropertyValue;
        /// <summary>
        /// Pushes the text onto a TextBlock. For other controls the constructor sets it to "", and
        /// the control is left untouched.
        /// </summary>
        public string TextPropertyValue
        {
            get { return textPropertyValue; }
            private set
            {
                textPropertyValue = value;

                if (InGameUIControl.GetType() == typeof(TextBlock))
                {
                    var i = (TextBlock)InGameUIControl;
                    i.Text = value;
                }

                NotifyPropertyChange("TextPropertyValue");
            }
        }

        private bool textPropertyBound;
        /// <summary>
        /// Only a TextBlock accepts the value. For any other control the field stays unchanged and
        /// no notification is raised. The flag is also stored in the control's
        /// "PocketUIText_TextBound" property, which must exist first.
        /// </summary>
        public bool TextPropertyBound
        {
            get { return textPropertyBound; }
            private set { if (InGameUIControl.GetType() == typeof(TextBlock)) { textPropertyBound = value; NotifyPropertyChange("TextPropertyBound");
                    TextBlock b = (TextBlock)InGameUIControl;
                    var bound = b.GetProperty<bool>("PocketUIText_TextBound");
                    bound.Value = value;
                } 
            }
        }

        private bool visiblePropertyBound;
        /// <summary>
        /// Stored both here and in the control's "PocketUI_VisibleBound" property. The constructor
        /// creates that property before first setting this.
        /// </summary>
        public bool VisiblePropertyBound
        {
            get { return visiblePropertyBound; }
            private set { visiblePropertyBound = value;
                UIControl i = InGameUIControl;
                var bound = i.GetProperty<bool>("PocketUI_VisibleBound");
                bound.Value = value;
                NotifyPropertyChange("VisiblePropertyBound"); }
        }

        private bool isVisbleProperty;
        /// <summary>
        /// Writes IsVisible on the control directly. This is separate from whether visibility is
        /// data-bound.
        /// </summary>
        public bool IsVisbleProperty
        {
            get { return isVisbleProperty; }
            private set { isVisbleProperty = value; InGameUIControl.IsVisible = value; NotifyPropertyChange("IsVisbleProperty"); }
        }

        private bool imagePropertyBound;
        /// <summary>
        /// Stored both here and in the control's "PocketUI_ImageBound" property, so that property
        /// must exist before this is set.
        /// </summary>
        public bool ImagePropertyBound
        {
            get { return imagePropertyBound; }
            private set { imagePropertyBound = value;
                UIControl i = InGameUIControl;
                var bound = i.GetProperty<bool>("PocketUI_ImageBound");
                bound.Value = value;
                NotifyPropertyChange("ImagePropertyBound"); }
        }

        private ObjectHandle<SpriteAnimation> imagePropertyValue;
        /// <summary>
        /// The incoming handle is used only for its Ref. A new handle is requested from the
        /// engine's asset cache, and that new handle is both stored and given to the panel. The
        /// control is cast to SpriteAnimationAnimatedImagePanel.
        /// </summary>
        public ObjectHandle<SpriteAnimation> ImagePropertyValue
        {
            get { return imagePropertyValue; }
            private set {
                ObjectHandle<SpriteAnimation> temp = this.uimodel.levelEditorModel.LoadedGameEngine.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAnimation>(value.Ref);

                imagePropertyValue = temp;

                var i = (SpriteAnimationAnimatedImagePanel)InGameUIControl;
                i.SpriteAnimationToPlay = temp;

                NotifyPropertyChange("ImagePropertyValue");
            }
        }

        private ObjectHandle<SpriteAnimation> frontJoyStickPropertyValue;
        /// <summary>
        /// Sets the joystick's front image. Setting it relies on the widget's child tree:
        /// Children[0] holds the back image at [0] and a container at [1] whose first child is the
        /// front image panel.
        /// </summary>
        public ObjectHandle<SpriteAnimation> FrontJoyStickPropertyValue
        {
            get { return frontJoyStickPropertyValue; }
            private set
            {
                ObjectHandle<SpriteAnimation> temp = this.uimodel.levelEditorModel.LoadedGameEngine.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAnimation>(value.Ref);

                frontJoyStickPropertyValue = temp;

                var i = (SpriteAnimationAnimatedImagePanel)InGameUIControl.Children[0].Children[1].Children[0];

                // Sets the front image's container to style variant 0 so the picked image is shown
                // on its own.
                InGameUIControl.Children[0].Children[1].UIStyleVariant = 0;
                i.SpriteAnimationToPlay = temp;

                NotifyPropertyChange("FrontJoyStickPropertyValue");
            }
        }

        private ObjectHandle<SpriteAnimation> backJoyStickPropertyValue;
        /// <summary>
        /// Sets the joystick's back image. The back image panel is Children[0].Children[0], and its
        /// parent's style variant is set to 0 in the same way.
        /// </summary>
        public ObjectHandle<SpriteAnimation> BackJoyStickPropertyValue
        {
            get { return backJoyStickPropertyValue; }
            private set
            {
                ObjectHandle<SpriteAnimation> temp = this.uimodel.levelEditorModel.LoadedGameEngine.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAnimation>(value.Ref);

                backJoyStickPropertyValue = temp;

                var i = (SpriteAnimationAnimatedImagePanel)InGameUIControl.Children[0].Children[0];

                InGameUIControl.Children[0].UIStyleVariant = 0;
                i.SpriteAnimationToPlay = temp;

                NotifyPropertyChange("BackJoyStickPropertyValue");
            }
        }

        private ObjectHandle<SpriteAnimation> routingButtonImage;
        /// <summary>
        /// Routing buttons may have no children yet. A panel is created and added on demand, so
        /// Children[0] exists before the cast below.
        /// </summary>
        public ObjectHandle<SpriteAnimation> RoutingButtonImage
        {
            get { return routingButtonImage; }
            private set
            {
                ObjectHandle<SpriteAnimation> temp = this.uimodel.levelEditorModel.LoadedGameEngine.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAnimation>(value.Ref);

                routingButtonImage = temp;

                if (InGameUIControl.Children.Count == 0)
                {
                    SpriteAnimationAnimatedImagePanel s = SpriteAnimationAnimatedImagePanel.ConstructPanel(this.uimodel.levelEditorModel.LoadedGameEngine);

                    InGameUIControl.AddChild(s);
                }

                var i = (SpriteAnimationAnimatedImagePanel)InGameUIControl.Children[0];

                i.SpriteAnimationToPlay = temp;

                NotifyPropertyChange("RoutingButtonImage");
            }
        }

        private ulong ulongPropertyOnModel;
        /// <summary>
        /// Asset id of the screen or scene a Button targets. It is kept in the control's
        /// "PocketUIButton_ScreenToGoTo" property, and other control types only store it.
        /// </summary>
        public ulong UlongPropertyOnModel
        {
            get { return ulongPropertyOnModel; }
            set
            {
                ulongPropertyOnModel = value;

                if (InGameUIControl.GetType() == typeof(Button))
                {
                    var i = (Button)InGameUIControl;
                    var ScreenToGoToProperty = i.GetProperty<ulong>("PocketUIButton_ScreenToGoTo");
                    ScreenToGoToProperty.Value = value;
                }

                NotifyPropertyChange("UlongPropertyOnModel");
            }
        }

        private string friendlySceneName;

        /// <summary>
        /// Display name of the target chosen by UlongPropertyOnModel. The constructor resolves it;
        /// nothing here keeps it in step when the id changes later.
        /// </summary>
        public string FriendlySceneName
        {
            get { return friendlySceneName; }
            set { friendlySceneName = value; NotifyPropertyChange("FriendlySceneName"); }
        }


        private Microsoft.Xna.Framework.Color colorProperty;

        /// <summary>
        /// Which colour it sets depends on the exact control type. Button, plain UIControl and
        /// InputRoutingButton get BackgroundSkinColor, and TextBlock gets TextColor. Any other type
        /// only stores the value.
        /// </summary>
        public Microsoft.Xna.Framework.Color ColorProperty
        {
            get { return colorProperty; }
            set {
                colorProperty = value;

                if (InGameUIControl.GetType() == typeof(Button) ||InGameUIControl.GetType() == typeof(UIControl) || InGameUIControl.GetType() == typeof(InputRoutingButton))
                {
                    InGameUIControl.BackgroundSkinColor = value;
                }

                if (InGameUIControl.GetType() == typeof(TextBlock))
                {
                    var i = (TextBlock)InGameUIControl;
                    i.TextColor = value;
                }

                NotifyPropertyChange("ColorProperty"); }
        }
        /// <summary>
        /// Raised by the position and size setters. It carries this view model as sender.
        /// </summary>
        public event EventHandler UpdateSelectedInGameUIEvent;
        public event EventHandler OnIWasSelected;

        /// <summary>
        /// Relays a selection event to OnIWasSelected listeners, keeping the original sender and
        /// args.
        /// </summary>
        public void selectMe(object sender, EventArgs e) {
            if (OnIWasSelected != null)
            {
                OnIWasSelected(sender, e);
            }
        }
        private int isSelected;

        /// <summary>
        /// An int rather than a bool; this class only stores it and raises a notification.
        /// </summary>
        public int IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                NotifyPropertyChange("IsSelected");
            }
        }


        private ISystemProvider systemProvider;
        private IAssetCacheSystem loadedAssetCache;
        private UIEditorModel uimodel;
        /// <summary>
        /// Builds the view model from the control's current state. uimodel and systemProvider are
        /// stored first, because later setters use them: the image setters call the asset cache,
        /// and ButtonAction builds event bindings. Each custom property is created if missing
        /// before it is read. Type-specific sections then run by exact runtime type, and the style
        /// variant is mapped last.
        /// </summary>
        public UIEditorComponentViewModel(string friendlyName, UIControl inGameUIControl, UIEditorModel uimodel, ISystemProvider systemProvider)
        {
            this.uimodel = uimodel;
            this.systemProvider = systemProvider;
            this.loadedAssetCache = uimodel.levelEditorModel.LoadedGameEngine.GetSystem<IAssetCacheSystem>();

            InGameUIControl = inGameUIControl;

            // Ensures button controls carry the target id and action properties. A newly created
            // action property starts from the arguments given here, including "Load Level".
            if (inGameUIControl.DataContext != null && inGameUIControl.DataContext.GetType() == typeof(GenericInGameUIButtonModel))
            {
                if (!inGameUIControl.HasPropertyWithName("PocketUIButton_ScreenToGoTo"))
                {
                    inGameUIControl.CreateProperty<ulong>("PocketUIButton_ScreenToGoTo");
                }

                if (!inGameUIControl.HasPropertyWithName("PocketUIButton_ButtonAction"))
                {
                    inGameUIControl.CreateProperty<string>("PocketUIButton_ButtonAction", string.Empty, "", true, String.Empty, "Load Level");
                }
            }

            // These private setters also write the same values back to the control and fire
            // UpdateSelectedInGameUIEvent during construction.
            XPosition = InGameUIControl.X;
            YPosition = InGameUIControl.Y;
            WidthPosition = InGameUIControl.Width;
            HeightPosition = InGameUIControl.Height;
            ControlName = friendlyName;
            TickAmount = .01f;
            IsVisbleProperty = InGameUIControl.IsVisible;

            if(!inGameUIControl.HasPropertyWithName("PocketUI_VisibleBound"))
            {
                inGameUIControl.CreateProperty<bool>("PocketUI_VisibleBound");
            }

            var bound = InGameUIControl.GetProperty<bool>("PocketUI_VisibleBound");

            VisiblePropertyBound = bound.Value;

            if (this.InGameUIControl.GetType() == typeof(TextBlock))
            {
                var i = (TextBlock)this.InGameUIControl;

                TextPropertyValue = i.Text;
                ColorProperty = i.TextColor;
                TextJustificationOption = i.TextVerticalJustfication.ToString() + ", " + i.TextHorizontalJustification.ToString();

                if (!inGameUIControl.HasPropertyWithName("PocketUIText_TextBound"))
                {
                    inGameUIControl.CreateProperty<bool>("PocketUIText_TextBound");
                }

                var bound2 = i.GetProperty<bool>("PocketUIText_TextBound");

                // The bound source name is read only when the text is marked bound. If several
                // bindings target "UITextBlockText", the last one wins.
                if (bound2.Value == true)
                {
                    TextPropertyBound = true;

                    foreach (DataBinding d in this.InGameUIControl.DataBindings)
                    {
                        if (d.TargetValuePath == "UITextBlockText")
                        {
                            TextBoundToPropertyName = d.SourceValuePath;
                        }
                    }
                }
            }
            else
            {
                // Non-text controls show their background colour. Their text value is reset to ""
                // so bindings show nothing.
                ColorProperty = InGameUIControl.BackgroundSkinColor;
                TextPropertyValue = "";
            }

            if (inGameUIControl.GetType() == typeof(SpriteAnimationAnimatedImagePanel))
            {
                SpriteAnimationAnimatedImagePanel i = (SpriteAnimationAnimatedImagePanel)this.InGameUIControl;

                // A null animation is skipped, so the image setter's asset lookup is never given a
                // null handle here.
                if (i.SpriteAnimationToPlay != null)
                {
                    ImagePropertyValue = i.SpriteAnimationToPlay;
                }

                // The panel's first child is a SpriteImagePanel. Its fill option is written to the
                // backing field directly, skipping the notification.
                var k = (SpriteImagePanel)i.Children[0];
                this.imageFillOption = k.ImageFillOptions.ToString();

                if (!inGameUIControl.HasPropertyWithName("PocketUI_ImageBound"))
                {
                    inGameUIControl.CreateProperty<bool>("PocketUI_ImageBound");
                }

                var bound3 = i.GetProperty<bool>("PocketUI_ImageBound");

                ImagePropertyBound = bound3.Value;
            }

            if (InGameUIControl.GetType() == typeof(InputJoystickWidget ))
            {
                // Same child layout as the joystick image setters: front image at
                // Children[0].Children[1].Children[0] and back image at Children[0].Children[0].
                var i = (SpriteAnimationAnimatedImagePanel)this.InGameUIControl.Children[0].Children[1].Children[0];

                if (i.SpriteAnimationToPlay != null)
                {
                    FrontJoyStickPropertyValue = i.SpriteAnimationToPlay;
                }

                var j = (SpriteAnimationAnimatedImagePanel)InGameUIControl.Children[0].Children[0];
                if (j.SpriteAnimationToPlay != null)
                {
                    BackJoyStickPropertyValue = j.SpriteAnimationToPlay;
                }

                InputJoystickWidget w = (InputJoystickWidget)inGameUIControl;
                JoyStickRestricted = w.SnapToSingleAxis;

                // Uses the same axis-name rule as the JoystickName getter, so "Joystick 2X" gives
                // "Joystick 2" and anything else "Joystick 1".
                if (w.XAxisName == "Joystick 2X")
                {
                    JoystickName = "Joystick 2";
                }
                else
                {
                    JoystickName = "Joystick 1";
                }
            }

            if (InGameUIControl.GetType() == typeof(InputRoutingButton))
            {
                var i = (InputRoutingButton)this.InGameUIControl;

                if (i.ButtonName != null)
                {
                    InputroutingAction = i.ButtonName;
                }

                // Creates the image child before it is read, just as RoutingButtonImage does. This
                // means opening a routing button in the editor adds a panel to it.
                if (InGameUIControl.Children.Count == 0)
                {
                    SpriteAnimationAnimatedImagePanel s = SpriteAnimationAnimatedImagePanel.ConstructPanel(this.uimodel.levelEditorModel.LoadedGameEngine);

                    InGameUIControl.AddChild(s);
                }

                var j = (SpriteAnimationAnimatedImagePanel)InGameUIControl.Children[0];

                if (j.SpriteAnimationToPlay != null)
                {
                    RoutingButtonImage = j.SpriteAnimationToPlay;
                }
            }

            if (InGameUIControl.GetType() == typeof(Button))
            {
                var b = (Button)inGameUIControl;
                var ScreenToGoToProperty = b.GetProperty<ulong>("PocketUIButton_ScreenToGoTo");
                var ButtonActionProperty = b.GetProperty<string>("PocketUIButton_ButtonAction");
                // Setting ButtonAction here also rebuilds the button's click binding from the
                // stored action.
                this.ButtonAction = ButtonActionProperty.Value;

                this.UlongPropertyOnModel = ScreenToGoToProperty.Value;

                // Both a scene tool and a UI screen tool are opened for the same id, because it
                // may refer to either.
                SceneTool st = uimodel.levelEditorModel.LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<SceneTool>(this.UlongPropertyOnModel);
                UIScreenTool ss = uimodel.levelEditorModel.LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<UIScreenTool>(this.UlongPropertyOnModel);

                if (st.SceneHasName())
                {
                    this.FriendlySceneName = st.GetSceneName();
                }

                // Checked after the scene, so if both have names the screen name is the one kept.
                if (ss.ScreenHasName())
                {
                    this.FriendlySceneName = ss.GetSceneName();
                }

                // Both tools are disposed once their names are read.
                st.DisposeTool();
                ss.DisposeTool();
            }


            // Maps the numeric style: 1 Square, 2 Soft Corners, 3 Rounded, 4 Outline. Any other
            // value, including 0, shows as "Invisible".
            if (InGameUIControl.UIStyleVariant == 1)
            {
                StyleVariant = "Square";
            }
            else if (InGameUIControl.UIStyleVariant == 2)
            {
                StyleVariant = "Soft Corners";
            }
            else if (InGameUIControl.UIStyleVariant == 3)
            {
                StyleVariant = "Rounded";
            }
            else if (InGameUIControl.UIStyleVariant == 4)
            {
                StyleVariant = "Outline";
            }
            else
            {
                StyleVariant = "Invisible";
            }
        }

        public void Set_This_As_Selected(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Routes a binding change to the flag for the bound value's type: string to text, bool to
        /// visibility, SpriteAnimationAnimatedImagePanel to image. TextBoundToPropertyName is set
        /// whatever the type, so an unlisted type changes only the name.
        /// </summary>
        public void setBound(bool bound, Type propType, string propname = "unavailable name") {
            TextBoundToPropertyName = propname;

            if (propType == typeof(string))
            {
                TextPropertyBound = bound;
            }

            if (propType == typeof(bool))
            {
                VisiblePropertyBound = bound;
            }

            if (propType == typeof(SpriteAnimationAnimatedImagePanel))
            {
                ImagePropertyBound = bound;
            }
        }

        /// <summary>
        /// The four image setters below only forward to the private property setters, so the
        /// asset-cache lookup and control updates happen there.
        /// </summary>
        public void setImageProperty(ObjectHandle<SpriteAnimation> newImage)
        {
            ImagePropertyValue = newImage;
        }

        public void setFrontStickImageProperty(ObjectHandle<SpriteAnimation> newImage)
        {
            FrontJoyStickPropertyValue = newImage;
        }

        public void setBackStickImageProperty(ObjectHandle<SpriteAnimation> newImage)
        {
            BackJoyStickPropertyValue = newImage;
        }

        public void setRoutingImageProperty(ObjectHandle<SpriteAnimation> newImage)
        {
            RoutingButtonImage = newImage;
        }

        /// <summary>
        /// Each click handler passes its own fixed code to GoToAllAnimationsPopup. The code travels
        /// in the TransitionIntent along with the clicked control's data context.
        /// </summary>
        public void backgroundStickClick(object sender, EventArgs e)
        {
            var tempTransitionId = 40;

            GoToAllAnimationsPopup(sender, tempTransitionId);
        }

        public void foregroundstickclick(object sender, EventArgs e)
        {
            var tempTransitionId = 39;

            GoToAllAnimationsPopup(sender, tempTransitionId);
        }

        public void routingButtonImageClick(object sender, EventArgs e)
        {
            var tempTransitionId = 38;

            GoToAllAnimationsPopup(sender, tempTransitionId);
        }

        public void normalImageClick(object sender, EventArgs e)
        {
            var tempTransitionId = 83;

            GoToAllAnimationsPopup(sender, tempTransitionId);
        }

        /// <summary>
        /// Opens the "UI Image" sprite-animation picker over the current screen. The sender must be
        /// a UIControl with a screen manager, because both the data context for the intent and the
        /// transition come from it.
        /// </summary>
        public void GoToAllAnimationsPopup(object sender, int intcode)
        {
            AllEntitySpriteAnimationsPopupVM popupvm = new AllEntitySpriteAnimationsPopupVM("UI Image", uimodel.levelEditorModel.LoadedGameEngine, systemProvider);
            AllEntitySpriteAnimationsPopup popup = new AllEntitySpriteAnimationsPopup(systemProvider);
            popup.DataContext = popupvm;

            CaldaTra.UI.TransitionIntent t = new CaldaTra.UI.TransitionIntent(intcode, ((UIControl)sender).DataContext);
            ((UIControl)sender).ScreenManager.Ref.TransitionToNewScreenForControl(popup, null, null, t);
        }
    }

}
