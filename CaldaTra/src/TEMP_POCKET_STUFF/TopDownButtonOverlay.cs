/*
 * Builds an on-screen control overlay: a directional pad image with four input-routing buttons
 * (only when a pad texture is given), A and B buttons with images, a health readout and an NPC
 * dialogue panel that starts hidden. The displayed health value, NPC text and panel visibility
 * come from one-way data bindings resolved against the data context, which the full constructor
 * sets to the model passed in. Update adopts a model lazily when the short constructor was used,
 * and afterwards forwards each frame to the model's own Update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    public class TopDownButtonOverlay : UIControl
    {
        /// <summary>
        /// Null after the short constructor until Update takes it from DataContext; once set,
        /// Update forwards every frame to it.
        /// </summary>
        GenericUIButtonOverlayModel model;
        IAssetCacheSystem assetCache;

        private TextBlock healthNumber;
        /// <summary>
        /// Fixed label text; the value beside it lives in healthNumber.
        /// </summary>
        public TextBlock healthTitle;
        public TextBlock NPCText;

        /// <summary>
        /// Builds no child controls and leaves model null, so the model is picked up later in
        /// Update.
        /// </summary>
        public TopDownButtonOverlay(ISystemProvider systemProvider)
            : base(systemProvider)
        { }

        /// <summary>
        /// The pad texture may be null to skip the pad; the A and B textures are used
        /// unconditionally.
        /// </summary>
        public TopDownButtonOverlay(GenericUIButtonOverlayModel model, ObjectHandle<STexture> quadButtonTexture, ObjectHandle<STexture> aButtonTexture, ObjectHandle<STexture> bButtonTexture, ISystemProvider systemProvider)
            : base(systemProvider)
        {
            this.model = model;
            // Set before any bindings are added, so they all resolve against this model.
            this.DataContext = model;

            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            var filePathSystem = systemProvider.GetSystem<IFilePathSystem>();

            // Without a pad texture, neither the pad image nor its four direction buttons are
            // created.
            if(quadButtonTexture != null)
            {
                var quadButtonImage = new ImagePanel(quadButtonTexture, systemProvider);
                quadButtonImage.Width = 0.30f;
                quadButtonImage.X = 0.1f;
                quadButtonImage.Height = 0.25f;
                quadButtonImage.Y = 0.70f;
                AddChild(quadButtonImage);

                // The four direction buttons are children of the pad image. Up and down share the
                // column 0.35 to 0.65; left covers 0 to 0.4 and right 0.6 to 1.0, both spanning Y
                // 0.1 to 0.9, so the corners of the areas overlap.
                var playerModelUpButton = new InputRoutingButton("PGDUp", systemProvider);
                playerModelUpButton.Width = 0.3f;
                playerModelUpButton.X = 0.35f;
                playerModelUpButton.Height = 0.40f;
                // Up starts slightly above the pad image's top edge; down spans 0.65 to 1.05, just
                // past the bottom.
                playerModelUpButton.Y = -0.02f;
                quadButtonImage.AddChild(playerModelUpButton);

                var playerModelDownButton = new InputRoutingButton("PGDDown", systemProvider);
                playerModelDownButton.Width = 0.3f;
                playerModelDownButton.X = 0.35f;
                playerModelDownButton.Height = 0.40f;
                playerModelDownButton.Y = 0.65f;
                quadButtonImage.AddChild(playerModelDownButton);

                var playerModelLeftButton = new InputRoutingButton("PGDLeft", systemProvider);
                playerModelLeftButton.Width = 0.4f;
                playerModelLeftButton.X = 0f;
                playerModelLeftButton.Height = 0.80f;
                playerModelLeftButton.Y = 0.10f;
                quadButtonImage.AddChild(playerModelLeftButton);

                var playerModelRightButton = new InputRoutingButton("PGDRight", systemProvider);
                playerModelRightButton.Width = 0.4f;
                playerModelRightButton.X = 0.6f;
                playerModelRightButton.Height = 0.80f;
                playerModelRightButton.Y = 0.10f;
                quadButtonImage.AddChild(playerModelRightButton);
            }

            // player model b
            var playerModelBButton = new InputRoutingButton("PGDB", systemProvider);
            playerModelBButton.Width = 0.1f;
            // Works out to X 0.65, so the B button spans 0.65 to 0.75, on the same row (Y 0.8) as
            // the A button at 0.86 to 0.96.
            playerModelBButton.X = 0.9f - 0.25f;
            playerModelBButton.Height = 0.20f;
            playerModelBButton.Y = 0.8f;
            AddChild(playerModelBButton);

            // health panel
            var healthPanel = new UIControl(systemProvider);
            healthPanel.UIStyleVariant = 1;
            healthPanel.Width = 0.2f;
            healthPanel.Height = 0.1f;
            healthPanel.Y = 0.0f;
            // X 0.83 plus width 0.2 reaches 1.03, slightly past the right edge.
            healthPanel.X = 0.83f;
            AddChild(healthPanel);

            // The title and number are siblings of the health panel rather than its children, so
            // their positions are measured against this overlay: title at 0.85, number at 0.95.
            healthTitle = new TextBlock(systemProvider);
            healthTitle.Width = 0.1f;
            healthTitle.Height = 0.1f;
            healthTitle.X = 0.85f;
            healthTitle.Y = 0.01f;
            healthTitle.Text = "Health: ";
            AddChild(healthTitle);

            healthNumber = new TextBlock(systemProvider);
            healthNumber.Width = 0.1f;
            healthNumber.Height = 0.1f;
            healthNumber.X = 0.95f;
            healthNumber.Y = 0.01f;

            // Pushes the model's health number into the text block's text in one direction only;
            // the converter turns the float into a string, e.g. 12.5f becomes "12.5" in the
            // current culture, and null becomes "".
            var healthNumberBind = new DataBinding("UITextBlockText", "TopDownButtonOverlayModel_TopDownHealthBarNumber", systemProvider);
            healthNumberBind.BindMode = BindingMode.SourceToTarget;
            healthNumberBind.DataConverter = new TargetStringToFloatConverter();
            healthNumber.AddBinding(healthNumberBind);

            AddChild(healthNumber);

            // player model a
            var playerModelAButtonImage = new ImagePanel(bButtonTexture, systemProvider);
            playerModelBButton.AddChild(playerModelAButtonImage);

            var playerModelAButton = new InputRoutingButton("PGDA", systemProvider);
            playerModelAButton.Width = 0.1f;
            playerModelAButton.X = 0.86f;
            playerModelAButton.Height = 0.20f;
            playerModelAButton.Y = 0.8f;
            AddChild(playerModelAButton);

            var playerModelAButtonImageImage = new ImagePanel(aButtonTexture, systemProvider);
            playerModelAButton.AddChild(playerModelAButtonImageImage);

            // npc panel
            var npcPanel = new UIControl(systemProvider);
            npcPanel.UIStyleVariant = 3;
            npcPanel.Width = 1f;
            npcPanel.Height = 0.4f;
            npcPanel.Y = 0.0f;
            npcPanel.X = 0;
            // Hidden at start; the binding below then drives IsVisible from the model's
            // ShowNPCPanel value.
            npcPanel.IsVisible = false;
            AddChild(npcPanel);

            var npcPanelVisibleBind = new DataBinding(PropertyNameIsVisible, "TopDownButtonOverlayModel_ShowNPCPanel", systemProvider);
            npcPanelVisibleBind.BindMode = BindingMode.SourceToTarget;
            npcPanel.AddBinding(npcPanelVisibleBind);

            // npc panel message panel
            var npcMessagePanel = new UIControl(systemProvider);
            npcMessagePanel.UIStyleVariant = 4;
            npcMessagePanel.Width = 0.475f;
            npcMessagePanel.Height = 0.8f;
            // Spans X 0.3 to 0.775 within the NPC panel, to the right of the icon panel.
            npcMessagePanel.X = 0.3f;
            npcMessagePanel.Y = 0.1f;
            npcPanel.AddChild(npcMessagePanel);

            NPCText = new TextBlock(systemProvider);
            NPCText.X = 0.05f;
            NPCText.Y = 0.05f;
            NPCText.AllowWordWrap = true;
            npcMessagePanel.AddChild(NPCText);

            // One-way binding with no converter, so the source value is assigned to the text as
            // is.
            var npcTextBind = new DataBinding("UITextBlockText", "TopDownButtonOverlayModel_NPCText", systemProvider);
            npcTextBind.BindMode = BindingMode.SourceToTarget;
            NPCText.AddBinding(npcTextBind);
            
            // npc icon panel
            var npcIconPanel = new UIControl(systemProvider);
            npcIconPanel.UIStyleVariant = 4;
            npcIconPanel.Width = 0.8f;
            npcIconPanel.WidthType = DimensionType.RelativeToHeight;
            npcIconPanel.Height = 0.8f;
            npcIconPanel.Y = 0.1f;
            npcIconPanel.X = 0.075f;
            npcPanel.AddChild(npcIconPanel);

            // Created without a texture; what it shows comes only from the two bindings that
            // follow.
            var npcIcon = new ImagePanel(systemProvider);

            var npcIconImageBind = new DataBinding("UIImagePanelImage", "PlatformButtonOverlayModel_NPCIcon", systemProvider);
            npcIcon.AddBinding(npcIconImageBind);

            var npcIconImageSourceBind = new DataBinding("UIImageSource", "TowerDefenseOverlayModelTowerImageSource", systemProvider);
            npcIcon.AddBinding(npcIconImageSourceBind);

            npcIcon.Width = 0.8f;
            npcIcon.WidthType = DimensionType.RelativeToHeight;
            npcIcon.Height = 0.8f;
            npcIcon.Y = 0.1f;
            npcIcon.X = 0.1f;
            npcIconPanel.AddChild(npcIcon);
        }

        /// <summary>
        /// Calls base.Update first, then either adopts a model or forwards to it. On the frame a
        /// model is adopted, model.Update is not called; forwarding begins on the next frame. While
        /// DataContext stays null, the check simply repeats every frame.
        /// </summary>
        public override void Update(GameTime time)
        {
            base.Update(time);

            if (model == null)
            {
                if (this.DataContext != null)
                {
                    // An exact type comparison, so even a subclass of GenericUIButtonOverlayModel
                    // is replaced by a fresh model.
                    if (this.DataContext.GetType() != typeof(GenericUIButtonOverlayModel))
                    {
                        // The local variable shadows the field; the field is then set through
                        // DataContext.
                        var model = new GenericUIButtonOverlayModel(systemProvider);
                        this.DataContext = model;
                        this.model = (GenericUIButtonOverlayModel)DataContext;
                    }
                    else
                        this.model = (GenericUIButtonOverlayModel)DataContext;
                }
            }
            else
            {
                model.Update(time);
            }
        }

        /// <summary>
        /// Used by the health binding to show a float model value as text.
        /// </summary>
        public class TargetStringToFloatConverter : IDataConverter
        {
            /// <summary>
            /// Unboxes the source as float, so a boxed int or double throws InvalidCastException
            /// instead of converting.
            /// </summary>
            public object ConvertFromSourceToTarget(object source)
            {
                if (source == null)
                    return "";
                else
                    return ((float)source).ToString();
            }

            /// <summary>
            /// Unboxes the target as float, which throws for null or non-float values, then returns
            /// the target's string form rather than a float.
            /// </summary>
            public object ConvertFromTargetBackToSource(object target)
            {
                var castTarget = (float)target;
                if (target.ToString() == null)
                    return "";
                else
                    return target.ToString();
            }
        }
    }
}
