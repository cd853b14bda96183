/*
 * Builds the UI editor's collapsible "add widget" menu and creates a preset instance of whichever
 * widget kind the user picks. The panel uses a ComponentButtonVM as its data context. A horizontal
 * FlowPanel binds its items to the view model's UITypes list and asks this class, through
 * ConstructForData, for one button per TypesModel. SimpleEventBinding links a method name to a
 * button event: the top button's press and click go to the view model's toggle handlers, which
 * slide the flow panel with a timeline and flip On. Each item button's click goes to
 * TypesModel.AddControl, which builds the widget and passes it to UIEditorModel.addUIComponent.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using CaldaTra.Engine;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Services;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.TEMP_POCKET_STUFF.UIModules;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.LevelEditor.UIEditor
{
    class UIComponentButtonPanel : UIControl, IUITemplateSelector
    {
        /// <summary>
        /// View model for the menu: On is the toggle state, ArrowImage is the arrow sprite bound to
        /// the top button, and UITypes is the fixed list of widget kinds shown as item buttons.
        /// </summary>
        public class ComponentButtonVM : BasePropertyChangeNotifier
        {
            private ISystemProvider systemProvider;

            /// <summary>
            /// Must be assigned before animateComponentButtons is called, because that method reads
            /// this control's render transform; the panel constructor sets it to the flow panel.
            /// </summary>
            public UIControl controlToAnimation { get; set; }
            private bool on;
            public bool On
            {
                get
                {
                    return on;
                }
                private set
                {
                    this.on = value;
                    NotifyPropertyChange("On");
                }
            }

            private ObjectHandle<SpriteImage> arrowImage;
            public ObjectHandle<SpriteImage> ArrowImage
            {
                get
                {
                    return arrowImage;
                }
                private set
                {
                    this.arrowImage = value;
                    NotifyPropertyChange("ArrowImage");
                }
            }

            private NotifyingList<TypesModel> uITypes;
            public NotifyingList<TypesModel> UITypes
            {
                get
                {
                    return uITypes;
                }
                private set
                {
                    this.uITypes = value;
                    NotifyPropertyChange("UITypes");
                }
            }

            private ObjectHandle<SpriteImage> plus;
            private ObjectHandle<SpriteImage> plusDown;

            /// <summary>
            /// On starts false, and the six TypesModel entries are added in the order the flow
            /// panel lays them out.
            /// </summary>
            public ComponentButtonVM(UIEditorModel uimodel, ISystemProvider systemProvider)
            {
                this.systemProvider = systemProvider;
                On = false;
                UITypes = new NotifyingList<TypesModel>();
                TypesModel button = new TypesModel(typeof(Button), "Button", uimodel);
                TypesModel text = new TypesModel(typeof(TextBlock), "Text", uimodel);
                TypesModel image = new TypesModel(typeof(SpriteAnimationAnimatedImagePanel), "Image", uimodel);
                TypesModel basicpanel = new TypesModel(typeof(UIControl), "Box", uimodel);
                TypesModel gameinputbutton = new TypesModel(typeof(InputRoutingButton), "Game Input Button", uimodel);
                TypesModel inputJoy = new TypesModel(typeof(InputJoystickWidget), "Joystick", uimodel);
                UITypes.Add(button);
                UITypes.Add(text);
                UITypes.Add(image);
                UITypes.Add(basicpanel);
                UITypes.Add(gameinputbutton);
                UITypes.Add(inputJoy);

                // Both arrow sprites are looked up once by special name in the asset cache; they
                // are then swapped into ArrowImage instead of being reloaded on each press.
                plus = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("sprTool_tri_up");
                plusDown = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("sprTool_tri");

                ArrowImage = plus;
            }

            /// <summary>
            /// Marks input handled without first checking Handled, unlike the TypesModel handlers.
            /// The arrow is chosen from On before the click flips it, so an On of true shows
            /// plusDown.
            /// </summary>
            public void ToggleOnPressed(object sender, ScreenLocationPressedArgs e)
            {
                e.InputSystem.Handled = true;
                // The cast means this handler only works when attached to a Button; any other
                // sender throws InvalidCastException.
                Button thisbutton = (Button)sender;
                // Variant 1 is the pressed look; the click handler sets it back to 3, the variant
                // the top button is created with.
                thisbutton.UIStyleVariant = 1;
                if (On)
                {
                    ArrowImage = plusDown;
                }
                else
                {
                    ArrowImage = plus;
                }
            }
            public void ToggleOnClicked(object sender, ScreenLocationClickedArgs e)
            {
                e.InputSystem.Handled = true;
                Button thisbutton = (Button)sender;
                thisbutton.UIStyleVariant = 3;
                animateComponentButtons();
            }

            /// <summary>
            /// Builds a new half-second timeline on every call, registers it with the
            /// TimelineService and plays it, then flips On. Only the Y animator differs between
            /// branches: its first two values are 1,0 when On is true and 0,1 when it is false, so
            /// the two branches play the same slide in opposite directions. X stays at 0, and Z is
            /// 0,0 with a sine easing.
            /// </summary>
            public void animateComponentButtons()
            {
                if (On)
                {
                    ITimeline animateComponentButtonsCloseTimeline = new PropertyAnimator<Vector3>(controlToAnimation.UIRenderTransform.GetProperty<Vector3>("RenderTransformPositionOffset"),
                        new Vector3Animator(new FloatAnimator(CaldaTra.Engine.Properties.Animation.EasingFunctionTypes.Linear, 0, 0, 0, 0),
                        new FloatAnimator(CaldaTra.Engine.Properties.Animation.EasingFunctionTypes.Linear, 1, 0, 0.5f, 0),
                        new FloatAnimator(CaldaTra.Engine.Properties.Animation.EasingFunctionTypes.SingleOsciallatingSine, 0, 0, 0, 0),
                        0.5f));
                    systemProvider.GetSystem<IServiceManagerSystem>().GetService<TimelineService>().Register(animateComponentButtonsCloseTimeline);
                    animateComponentButtonsCloseTimeline.Play();
                }
                else
                {
                    ITimeline animateComponentButtonsCloseTimeline = new PropertyAnimator<Vector3>(controlToAnimation.UIRenderTransform.GetProperty<Vector3>("RenderTransformPositionOffset"),
                        new Vector3Animator(new FloatAnimator(CaldaTra.Engine.Properties.Animation.EasingFunctionTypes.Linear, 0, 0, 0, 0),
                        new FloatAnimator(CaldaTra.Engine.Properties.Animation.EasingFunctionTypes.Linear, 0, 1, 0.5f, 0),
                        new FloatAnimator(CaldaTra.Engine.Properties.Animation.EasingFunctionTypes.SingleOsciallatingSine, 0, 0, 0, 0),
                        0.5f));
                    systemProvider.GetSystem<IServiceManagerSystem>().GetService<TimelineService>().Register(animateComponentButtonsCloseTimeline);
                    animateComponentButtonsCloseTimeline.Play();
                }

                // The flip happens after the timeline starts, so On always names the state the
                // next call will animate away from.
                On = !On;
            }
        }

        /// <summary>
        /// One entry in the menu: the widget Type to create, its display name, and the "Add ..."
        /// label shown on its item button.
        /// </summary>
        public class TypesModel : BasePropertyChangeNotifier
        {
            private Type uIType;
            public Type UIType
            {
                get
                {
                    return uIType;
                }
                private set
                {
                    this.uIType = value;
                    NotifyPropertyChange("UIType");
                }
            }

            private string uiname;
            public string Uiname
            {
                get
                {
                    return uiname;
                }
                private set
                {
                    this.uiname = value;
                    // Setting the name also updates the button label, so "Joystick" gives "Add
                    // Joystick".
                    Adduiname = "Add " + value;
                    NotifyPropertyChange("Uiname");
                }
            }

            private string adduiname;
            public string Adduiname
            {
                get
                {
                    return adduiname;
                }
                private set
                {
                    this.adduiname = value;
                    NotifyPropertyChange("Adduiname");
                }
            }

            private UIEditorModel uimodel;

            public TypesModel(Type type, string name, UIEditorModel uimodel)
            {
                this.uimodel = uimodel;
                UIType = type;
                Uiname = name;
            }

            /// <summary>
            /// Returns early if another handler already took this input; otherwise it shows the
            /// pressed variant 1 and claims the input.
            /// </summary>
            public void AddControlForType_ButtonPressed(object sender, ScreenLocationPressedArgs e)
            {
                if (e.InputSystem.Handled)
                    return;
                Button button = ((Button)sender);
                button.UIStyleVariant = 1;
                e.InputSystem.Handled = true;
            }
            /// <summary>
            /// Uses the same guard as the press handler, then restores variant 3 and creates the
            /// widget for this entry.
            /// </summary>
            public void AddControl(object sender, ScreenLocationClickedArgs e)
            {
                if (e.InputSystem.Handled)
                    return;
                e.InputSystem.Handled = true;
                Button button = ((Button)sender);
                button.UIStyleVariant = 3;
                // The model is read from the button's DataContext, which ConstructForData sets to
                // the TypesModel the button was built for.
                TypesModel model = (TypesModel)((Button)sender).DataContext;

                // Dispatch uses exact Type equality, so a subclass of a listed type matches no
                // branch and a Type outside these six creates nothing.
                if (model.UIType == typeof(Button))
                {
                    Button b = new Button(uimodel.levelEditorModel.LoadedGameEngine);
                    // With X and Y at 0.4 and a size of 0.2, the widget's middle sits at 0.5 on
                    // each axis (0.4 + 0.2 / 2).
                    b.X = 0.4f;
                    b.Y = 0.4f;
                    b.Width = 0.2f;
                    b.Height = 0.2f;
                    b.UIStyleVariant = 1;
                    // Attaches named properties with initial values 0, "Load Level" and false to
                    // the new button before it is handed to the editor model.
                    b.CreateProperty<ulong>("PocketUIButton_ScreenToGoTo", "", "", true, string.Empty, (ulong)0);
                    b.CreateProperty<string>("PocketUIButton_ButtonAction", "", "", true, string.Empty, "Load Level");
                    b.CreateProperty<bool>("PocketUI_VisibleBound", "", "", true, string.Empty, false);
                    // The name passed to the editor model matches the entry's Uiname for this
                    // branch.
                    uimodel.addUIComponent("Button", b);
                }
                else if (model.UIType == typeof(TextBlock))
                {
                    TextBlock b = new TextBlock(uimodel.levelEditorModel.LoadedGameEngine);
                    b.Text = "hello";
                    b.X = 0.4f;
                    b.Y = 0.4f;
                    b.Width = 0.2f;
                    b.TextHorizontalJustification = HorizontalAlignment.Center;
                    b.TextVerticalJustfication = VerticalAlignment.Center;
                    b.Height = 0.2f;
                    b.AllowWordWrap = true;
                    b.TextColor = Color.Black;
                    b.CreateProperty<bool>("PocketUIText_TextBound", "", "", true, string.Empty, false);
                    b.CreateProperty<bool>("PocketUI_VisibleBound", "", "", true, string.Empty, false);
                    uimodel.addUIComponent("Text", b);
                }
                else if (model.UIType == typeof(SpriteAnimationAnimatedImagePanel))
                {
                    // The image panel is built through its static ConstructPanel factory instead
                    // of a constructor.
                    SpriteAnimationAnimatedImagePanel b = SpriteAnimationAnimatedImagePanel.ConstructPanel(uimodel.levelEditorModel.LoadedGameEngine);
                    b.X = 0.4f;
                    b.Y = 0.4f;
                    b.Width = 0.2f;
                    b.Height = 0.2f;
                    b.CreateProperty<bool>("PocketUI_VisibleBound", "", "", true, string.Empty, false);
                    b.CreateProperty<bool>("PocketUI_ImageBound", "", "", true, string.Empty, false);
                    uimodel.addUIComponent("Image", b);
                }
                else if (model.UIType == typeof(UIControl))
                {
                    UIControl b = new UIControl(uimodel.levelEditorModel.LoadedGameEngine);
                    b.X = 0.4f;
                    b.Y = 0.4f;
                    b.Width = 0.2f;
                    b.Height = 0.2f;
                    b.UIStyleVariant = 1;
                    b.CreateProperty<bool>("PocketUI_VisibleBound", "", "", true, string.Empty, false);
                    uimodel.addUIComponent("Box", b);
                }
                else if (model.UIType == typeof(InputRoutingButton))
                {
                    InputRoutingButton b = new InputRoutingButton(uimodel.levelEditorModel.LoadedGameEngine);
                    b.X = 0.4f;
                    b.Y = 0.4f;
                    b.Width = 0.2f;
                    b.Height = 0.2f;
                    b.CreateProperty<bool>("PocketUI_VisibleBound", "", "", true, string.Empty, false);
                    uimodel.addUIComponent("Game Input Button", b);
                }
                else if (model.UIType == typeof(InputJoystickWidget))
                {
                    // The joystick is given the axis names "Joystick X" and "Joystick Y", and
                    // unlike the other branches it gets no position or size here.
                    InputJoystickWidget b = new InputJoystickWidget("Joystick X", "Joystick Y", uimodel.levelEditorModel.LoadedGameEngine);
                    b.CreateProperty<bool>("PocketUI_VisibleBound", "", "", true, string.Empty, false);
                    uimodel.addUIComponent("Joystick", b);
                }
            }
        }

        public UIEditorModel uimodel;

        /// <summary>
        /// Order matters: DataContext is set before any binding is added, so the "UITypes", "On"
        /// and "ArrowImage" bindings below resolve against this view model.
        /// </summary>
        public UIComponentButtonPanel(UIEditorModel uimodel, ISystemProvider systemProvider) : base(systemProvider)
        {
            ComponentButtonVM vM = new ComponentButtonVM(uimodel, systemProvider);
            DataContext = vM;
            FlowPanel flowPanel = new FlowPanel(systemProvider);
            flowPanel.Direction = StackPanelDirection.Horizontal;
            flowPanel.AddBinding(new DataBinding("ItemsSource", "UITypes", systemProvider));
            // Setting this panel as the template makes the flow panel call ConstructForData for
            // each TypesModel in UITypes.
            flowPanel.ItemsSourceTemplate = this;
            flowPanel.HorizontalFlowSpacing = 0.01f;
            flowPanel.VerticalFlowSpacing = 0.01f;
            // With Y at -3 and Height at 3, the flow panel's bottom edge sits at 0, directly above
            // the panel's own area, before any offset animation moves it.
            flowPanel.Y = -3f;
            flowPanel.X = 0.01f;
            flowPanel.UIStyleVariant = 1;
            flowPanel.Height = 3f;
            flowPanel.Width = 0.4f;
            this.AddChild(flowPanel);
            // Runs one toggle at startup. On starts false, so the 0-to-1 Y offset plays and On is
            // left true.
            vM.controlToAnimation = flowPanel;
            vM.animateComponentButtons();

            UIControl bottomPanel = new UIControl(systemProvider);
            bottomPanel.UIStyleVariant = 1;
            bottomPanel.Width = 0.66f;
            AddChild(bottomPanel);

            Button topButton = new Button(systemProvider);
            topButton.Y = 0.05f;
            topButton.Width = 0.325f;
            // The event bindings name the view model's ToggleOnClicked and ToggleOnPressed methods
            // as the handlers for the top button's click and press.
            topButton.AddEventBinding(new SimpleEventBinding("ToggleOnClicked", "ButtonClicked", systemProvider));
            topButton.AddEventBinding(new SimpleEventBinding("ToggleOnPressed", "ButtonPressed", systemProvider));
            topButton.UIStyleVariant = 3;
            AddChild(topButton);

            TextBlock toptext = new TextBlock(systemProvider);
            toptext.AddBinding(new DataBinding("UITextBlockText", "On", systemProvider));
            toptext.TextHorizontalJustification = HorizontalAlignment.Center;
            toptext.TextVerticalJustfication = VerticalAlignment.Bottom;
            toptext.Y = -0.1f;
            // DataBindings[0] is the "On" binding added just above, so the converter turns the
            // boolean into one of the two labels.
            toptext.DataBindings[0].DataConverter = new BoolToStringConverter("Add UI", "Close Menu");
            topButton.AddChild(toptext);

            SpriteImagePanel spriteImagePanel = new SpriteImagePanel(systemProvider);
            spriteImagePanel.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "ArrowImage", systemProvider));
            spriteImagePanel.X = 0.4f;
            spriteImagePanel.Y = -0.1f;
            spriteImagePanel.Width = 0.2f;
            topButton.AddChild(spriteImagePanel);
        }

        /// <summary>
        /// Called once per UITypes item; dataContext must be a TypesModel, or the cast throws.
        /// </summary>
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            TypesModel model = (TypesModel)dataContext;

            Button control = new Button(systemProvider);
            control.Y = 0.05f;
            control.Width = 0.3f;
            control.Height = 0.25f;
            control.AddEventBinding(new SimpleEventBinding("AddControl", "ButtonClicked", systemProvider));
            control.AddEventBinding(new SimpleEventBinding("AddControlForType_ButtonPressed", "ButtonPressed", systemProvider));
            control.UIStyleVariant = 3;
            // The button's DataContext becomes the TypesModel, so the "AddControl" and
            // "AddControlForType_ButtonPressed" bindings and the "Adduiname" text binding resolve
            // against that entry.
            control.DataContext = dataContext;


            TextBlock nametext = new TextBlock(systemProvider);
            nametext.AddBinding(new DataBinding("UITextBlockText", "Adduiname", systemProvider));
            nametext.TextHorizontalJustification = HorizontalAlignment.Center;
            nametext.TextVerticalJustfication = VerticalAlignment.Center;
            nametext.Width = 0.8f;
            nametext.X = 0.05f;
            nametext.AllowWordWrap = true;
            control.AddChild(nametext);

            return control;
        }
    }
}
