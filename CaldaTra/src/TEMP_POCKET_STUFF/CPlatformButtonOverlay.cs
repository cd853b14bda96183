/*
 * Builds an on-screen control overlay and the model object it binds to. PlatformButtonOverlayModel
 * exposes health, NPC text, panel visibility, an NPC icon texture and its source rectangle as
 * named properties, with setter methods that game code can call. PlatformButtonOverlay lays out a
 * health readout, input buttons and a hidden NPC panel. It connects them to those property names
 * through DataBindings on its DataContext. Its Update adopts or creates a model when none was
 * passed in, forwards Update to that model, and rebinds the health text once.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Properties;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using System;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.TEMP_POCKET_STUFF.UIModules;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    public class PlatformButtonOverlayModel : BaseObject
    {
        public EventHandler<PlatformerButtonPressEventArgs> OnButtonPressed;
        public ObjectHandle<CShootingPlayer_V2> PlayerForInput { get; set; }
        public ObjectHandle<PlatformingPlayer> Player2ForInput { get; set; }

        /// <summary>
        /// The property name strings below are the source keys of PlatformButtonOverlay's
        /// DataBindings, and some bindings repeat them as literals, so renaming a constant means
        /// updating the matching literal too.
        /// </summary>
        public const string PropertyNameTopDownNPCText = "TopDownButtonOverlayModel_NPCText";
        private PropertyMetadata<string> TopDownNPCTextMetadata;
        private Property<string> npcTextProperty;
        public string NPCText { get { return npcTextProperty.Value; } set { npcTextProperty.Value = value; } }

        public const string PropertyNameTopDownShowNPCPanel= "TopDownButtonOverlayModel_ShowNPCPanel";
        private PropertyMetadata<bool> TopDownShowNPCPanelMetadata;
        private Property<bool> showNPCPanelProperty;
        public bool ShowNPCPanel { get { return showNPCPanelProperty.Value; } set { showNPCPanelProperty.Value = value; } }


        public const string PropertyNameCShooterBarNumber= "TopDownButtonOverlayModel_TopDownHealthBarNumber";
        private PropertyMetadata<float> CShooterhBarNumberMetadata;
        private Property<float> CShooterBarNumberProperty;
        public float CShooterHealthBarNumber { get { return CShooterBarNumberProperty.Value; } set { CShooterBarNumberProperty.Value = value; } }



        public const string PropertyNameNPCIconImage = "PlatformButtonOverlayModel_NPCIcon";
        private PropertyMetadata<ObjectHandle<STexture>> NPCIconImageMetaData;
        private Property<ObjectHandle<STexture>> NPCIconImageProperty;
        public ObjectHandle<STexture> NPCIconImage { get { return NPCIconImageProperty.Value; } set { NPCIconImageProperty.Value = value; } }

        public const string PropertyNameNPCIconRectangle = "TowerDefenseOverlayModelTowerImageSource";
        private PropertyMetadata<Rectangle> NPCIconImagePropertySourceMetaData;
        private Property<Rectangle> NPCIconImagePropertySourceProperty;
        public Rectangle NPCIconImagePropertySource { get { return NPCIconImagePropertySourceProperty.Value; } set { NPCIconImagePropertySourceProperty.Value = value; } }

        private int initializationAttemptCount = 0;

        public PlatformButtonOverlayModel(ISystemProvider systemProvider) : base(systemProvider)
        {
            // Reads the active scene at construction time, so a scene must be active. The as-cast
            // leaves PlayerForInput null when the found handle is not an
            // ObjectHandle<CShootingPlayer_V2>.
            var scene = systemProvider.GetSystem<IEngineSystem>().Engine.SceneManager.ActiveScene.Ref;
            PlayerForInput = scene.FindComponentOfBaseType<CShootingPlayer_V2>() as ObjectHandle<CShootingPlayer_V2>;
        }
        public override void InitializeProperties()
        {
            base.InitializeProperties();
            // Health starts at 0, the NPC text at "nothing", the panel hidden, with no icon and an
            // empty source rectangle.
            CShooterhBarNumberMetadata = CreateProperty<float>(PropertyNameCShooterBarNumber, "category", "description", true, string.Empty, 0);
            CShooterBarNumberProperty = GetProperty<float>(CShooterhBarNumberMetadata);

            TopDownNPCTextMetadata = CreateProperty<string>(PropertyNameTopDownNPCText, "category", "description", true, string.Empty, "nothing");
            npcTextProperty = GetProperty<string>(TopDownNPCTextMetadata);

            TopDownShowNPCPanelMetadata = CreateProperty<bool>(PropertyNameTopDownShowNPCPanel, "category", "description", true, string.Empty, false);
            showNPCPanelProperty = GetProperty<bool>(TopDownShowNPCPanelMetadata);

            NPCIconImageMetaData = CreateProperty<ObjectHandle<STexture>>(PropertyNameNPCIconImage, "category", "description", true, string.Empty, null);

            NPCIconImageProperty = GetProperty<ObjectHandle<STexture>>(NPCIconImageMetaData);

            NPCIconImagePropertySourceMetaData = CreateProperty<Rectangle>(PropertyNameNPCIconRectangle, "category", "description", true, string.Empty, new Rectangle(0, 0, 0, 0));
            NPCIconImagePropertySourceProperty = GetProperty<Rectangle>(NPCIconImagePropertySourceMetaData);
        }

        public void Update(GameTime time)
        {

        }
        /// <summary>
        /// Stores the int as the float property. For example, 75 becomes 75f, which the overlay's
        /// float converter shows as "75".
        /// </summary>
        public void setPlayerHealth(int newHealthValue)
        {
            CShooterHealthBarNumber = newHealthValue;
        }
        public void showNPCPanel()
        {
            ShowNPCPanel = true;
        }
        public void hideNPCPanel()
        {
            ShowNPCPanel = false;
        }

        /// <summary>
        /// Sets text, texture and source rectangle together so the bound panel shows one NPC's
        /// data. It does not touch ShowNPCPanel, so showNPCPanel must be called separately.
        /// </summary>
        public void setNPCInfo(ObjectHandle<STexture> NPCImage, Rectangle NPCRect, string NPCText)
        {
            this.NPCText = NPCText;
            NPCIconImage = NPCImage;
            NPCIconImagePropertySource = NPCRect;
        }


    }
    public class PlatformButtonOverlay : UIControl
    {
        /// <summary>
        /// Null when the overlay is built with the single-argument constructor; Update then takes
        /// it from DataContext.
        /// </summary>
        GenericUIButtonOverlayModel model;
        IAssetCacheSystem assetCache;
        /// <summary>
        /// Turns a boxed float from the model into its string for display, and null into an empty
        /// string. A boxed value of another type, such as an int, throws at the unboxing cast.
        /// </summary>
        public class TargetStringToFloatConverter : IDataConverter
        {
            public object ConvertFromSourceToTarget(object source)
            {
                if (source == null)
                {
                    return "";
                }
                return ((float)source).ToString();
            }

            /// <summary>
            /// Unboxes target as float, so only a boxed float is accepted, and then returns its
            /// string form rather than a float.
            /// </summary>
            public object ConvertFromTargetBackToSource(object target)
            {

                float temp = (float)target;

                return target?.ToString() ?? "";
            }
        }
        /// <summary>
        /// Same shape as the float converter, but for boxed ints: null gives an empty string, and
        /// any other boxed type throws at the cast.
        /// </summary>
        public class TargetStringToIntConverter : IDataConverter
        {
            public object ConvertFromSourceToTarget(object source)
            {
                if (source == null)
                {
                    return "";
                }
                return ((int)source).ToString();
            }

            public object ConvertFromTargetBackToSource(object target)
            {

                int temp = (int)target;

                return target?.ToString() ?? "";
            }
        }
        public TextBlock healthNumber;
        public TextBlock healthTitle;
        public InputRoutingButton rightButton;
        bool backgroundCirclePlaced = false;

        TextBlock NPCText;
        bool useJoystick = false;
        public PlatformButtonOverlay(ISystemProvider systemProvider) : base(systemProvider)
        {

        }
        /// <summary>
        /// Set once Update has rebuilt the health text binding, so the rebinding happens only once.
        /// </summary>
        bool rebound = false;

        /// <summary>
        /// Children are added in a fixed order: health circle at index 0, health title at 1, health
        /// number at 2. Update relies on index 2 being the number.
        /// </summary>
        public PlatformButtonOverlay(GenericUIButtonOverlayModel model, ObjectHandle<STexture> leftButtonTexture, ObjectHandle<STexture> rightButtonTexture, ObjectHandle<STexture> aButtonTexture, ObjectHandle<STexture> bButtonTexture, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.model = model;
            // Setting DataContext gives the bindings below their source; model is set too, so
            // Update skips its adoption step.
            DataContext = model;
            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            IFilePathSystem filePaths = systemProvider.GetSystem<IFilePathSystem>();

            UIControl healthCircle = new UIControl(systemProvider);
            healthCircle.Width = .2f;
            healthCircle.Height = .1f;
            healthCircle.Y = 0.0f;
            healthCircle.X = .83f;
            healthCircle.UIStyleVariant = UIStyles.Variant1;
            AddChild(healthCircle);

            healthTitle = new TextBlock(systemProvider);
            healthTitle.Width = .1f;
            healthTitle.Height = .1f;
            healthTitle.X = .85f;
            healthTitle.Y = .01f;
            healthTitle.TextColor = Color.Black;

            healthTitle.Text = "Health: ";
            healthTitle.TextColor = Color.Black;
            AddChild(healthTitle);

            healthNumber = new TextBlock(systemProvider);
            healthNumber.Width = .1f;
            healthNumber.Height = .1f;
            healthNumber.X = .95f;
            healthNumber.TextColor = Color.Black;
            healthNumber.Y = .01f;
            // Binds the text to the model's health float through TargetStringToFloatConverter, one
            // way from model to control only.
            DataBinding healthBind = new DataBinding("UITextBlockText", "TopDownButtonOverlayModel_TopDownHealthBarNumber", systemProvider);
            healthBind.BindMode = BindingMode.SourceToTarget;
            healthBind.DataConverter = new TargetStringToFloatConverter();
            healthNumber.AddBinding(healthBind);
            healthNumber.TextColor = Color.Black;
            AddChild(healthNumber);

            // useJoystick starts false and this constructor runs before anything else can change
            // it, so the left and right buttons are built instead of the joystick.
            if(useJoystick)
            {
                InputJoystickWidget joystick = new InputJoystickWidget("Joystick X", "Joystick Y", systemProvider);
                AddChild(joystick);
            }else
            {
                InputRoutingButton leftButton = new InputRoutingButton("PGDLeft", systemProvider);
                leftButton.Width = .1f; ;
                leftButton.X = 0.01f;
                leftButton.Height = .2f;
                leftButton.Y = .8f;
                AddChild(leftButton);
                ImagePanel xButtonPanel = new ImagePanel(leftButtonTexture, systemProvider);
                leftButton.AddChild(xButtonPanel);

                 rightButton = new InputRoutingButton("PGDRight", systemProvider);
                rightButton.Width = .1f; ;
                rightButton.X = 0.11f;
                rightButton.Height = .2f;
                rightButton.Y = .8f;
                AddChild(rightButton);
                ImagePanel aButtonPanel = new ImagePanel(rightButtonTexture, systemProvider);
                rightButton.AddChild(aButtonPanel);
            }
            

            InputRoutingButton bButton = new InputRoutingButton("PGDB", systemProvider);
            bButton.Width = .1f;
            bButton.X = .79f;
            bButton.Height = .2f;
            bButton.Y = .8f;
            AddChild(bButton);
            ImagePanel bButtonPanel = new ImagePanel(bButtonTexture, systemProvider);
            bButton.AddChild(bButtonPanel);

            InputRoutingButton aButton = new InputRoutingButton("PGDA", systemProvider);
            aButton.Width = .1f;
            aButton.X = .89f;
            aButton.Height = .2f;
            aButton.Y = .8f;
            AddChild(aButton);
            ImagePanel axButtonPanel = new ImagePanel(aButtonTexture, systemProvider);
            aButton.AddChild(axButtonPanel);

            UIControl NPCPanel = new UIControl(systemProvider);
            NPCPanel.Width = 1f;
            NPCPanel.Height = .4f;
            NPCPanel.Y = 0f;
            NPCPanel.X = 0f;
            NPCPanel.UIStyleVariant = UIStyles.Variant3;
            // Hidden at first; the visibility binding below shows it whenever the model's
            // ShowNPCPanel is true.
            NPCPanel.IsVisible = false;
            AddChild(NPCPanel);
            //binds
            DataBinding NPCPanelVisbility = new DataBinding(UIControl.PropertyNameIsVisible, "TopDownButtonOverlayModel_ShowNPCPanel", systemProvider);
            NPCPanelVisbility.BindMode = BindingMode.SourceToTarget;
            NPCPanel.AddBinding(NPCPanelVisbility);

            UIControl leftbox = new UIControl(systemProvider);
            leftbox.Width = .475f;
            leftbox.Height = .8f;
            leftbox.X = .3f;
            leftbox.Y = .1f;
            leftbox.UIStyleVariant = UIStyles.Variant4;
            NPCPanel.AddChild(leftbox);

            NPCText = new TextBlock(systemProvider);
            NPCText.Text = "1";
            NPCText.X = .05f;
            NPCText.Y = .05f;
            NPCText.AllowWordWrap = true;
            NPCText.TextColor = Color.Black;
            leftbox.AddChild(NPCText);

            DataBinding NPCPanelText = new DataBinding("UITextBlockText", "TopDownButtonOverlayModel_NPCText", systemProvider);
            NPCPanelText.BindMode = BindingMode.SourceToTarget;
            NPCText.AddBinding(NPCPanelText);

            UIControl rightbox = new UIControl(systemProvider);
            rightbox.Width = .8f;
            // RelativeToHeight measures this box's Width against height rather than width, the
            // same as the icon placed inside it.
            rightbox.WidthType = DimensionType.RelativeToHeight;
            rightbox.Height = .8f;
            rightbox.Y = .1f;
            rightbox.X = .075f;
            rightbox.UIStyleVariant = UIStyles.Variant4;
            NPCPanel.AddChild(rightbox);

            ImagePanel NPCPanelIcon = new ImagePanel(systemProvider);
            // The icon bindings take their keys from the model's constants and keep the default
            // BindMode.
            NPCPanelIcon.AddBinding(new DataBinding("UIImagePanelImage", PlatformButtonOverlayModel.PropertyNameNPCIconImage, systemProvider));
            NPCPanelIcon.AddBinding(new DataBinding("UIImageSource", PlatformButtonOverlayModel.PropertyNameNPCIconRectangle, systemProvider));
            NPCPanelIcon.Width = .8f;
            NPCPanelIcon.WidthType = DimensionType.RelativeToHeight;
            NPCPanelIcon.Height = .8f;
            NPCPanelIcon.Y = .1f;
            NPCPanelIcon.X = .1f;
            rightbox.AddChild(NPCPanelIcon);

        }

        /// <summary>
        /// Works in two stages: frames before a model is known only try to find one, and later
        /// frames update the model and rebuild the health binding once.
        /// </summary>
        public override void Update(GameTime time)
        {
            base.Update(time);

            // A null DataContext leaves model unset, and the lookup is tried again on the next
            // frame.
            if (model == null)
            {
                if (DataContext != null)
                {
                    // This is an exact type check: a derived model type is also replaced with a
                    // fresh GenericUIButtonOverlayModel. A PlatformButtonOverlayModel, which holds
                    // the keys the bindings read, stays the data context.
                    if (DataContext.GetType() != typeof(GenericUIButtonOverlayModel))
                    {
                        GenericUIButtonOverlayModel TempModel = new GenericUIButtonOverlayModel(systemProvider);
                        if (!(DataContext is PlatformButtonOverlayModel))
                            DataContext = TempModel;
                        // model becomes the new instance whichever branch ran, so later frames
                        // update that instance; returning here leaves its first Update for the
                        // next frame.
                        model = TempModel;
                        return;
                    }


                    // DataContext is exactly a GenericUIButtonOverlayModel, so it is used as the
                    // model directly.
                    model = (GenericUIButtonOverlayModel)DataContext;
                    return;
                }
                return;
            }

            model.Update(time);

            if (!(Children.Count < 2))
            {
                // Removes every binding on the child at index 2 and adds a fresh float-converted
                // health binding. It goes to index 2 when that child is a TextBlock, otherwise to
                // index 1, the health title in the constructor's order.
                if (!rebound)
                {
                    Children[2].RemoveAllBindings();
                    DataBinding healthBind1 = new DataBinding("UITextBlockText", "TopDownButtonOverlayModel_TopDownHealthBarNumber", systemProvider);
                    healthBind1.BindMode = BindingMode.SourceToTarget;
                    healthBind1.DataConverter = new TargetStringToFloatConverter();
					if(Children[2].GetType() != typeof(TextBlock))
					{
						Children[1].AddBinding(healthBind1);
					}else
					{
						Children[2].AddBinding(healthBind1);
					}
                    
                    rebound = true;
                }

            }
        }
    }
}
