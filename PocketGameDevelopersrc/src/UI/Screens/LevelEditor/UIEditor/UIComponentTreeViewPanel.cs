/*
 * Shows a scrolling vertical list of the UI editor's editable controls, one selectable row per
 * item. The panel binds its StackPanel's items to "InGameEditableControls" and acts as the
 * template selector, so ConstructForData builds each row. Each row is a UIEditorInteractionControl
 * whose style variant follows "IsSelected" and whose text follows "ControlName". A row's inner
 * Button click is forwarded as the Set_This_As_Selected event, which the row's event binding links
 * to "selectMe".
 */
using Microsoft.Xna.Framework;
using System;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using CaldaTra.Engine;

namespace PocketGameDeveloper.src.UI.Screens.LevelEditor.UIEditor
{
    /// <summary>
    /// A panel that shows the available components that can be edited
    /// </summary>
    class UIComponentTreeViewPanel : UIControl,IUITemplateSelector
    {
        public UIEditorModel uimodel;

        private UIControl lastSelectedControl;
        private StackPanel componentButtonStack;
        public UIComponentTreeViewPanel(UIEditorModel uimodel, ISystemProvider systemProvider) :base(systemProvider)
        {
            this.uimodel = uimodel;
            // Places the panel at the lower right: 0.72 + 0.275 reaches 0.995 across, and 0.6 +
            // 0.4 reaches 1.0 down.
            X = 0.72f;
            Y = 0.6f;
            Height = 0.4f;
            Width = 0.275f;
            UIStyleVariant = 1;
            BackgroundSkinColor = new Color(200, 200, 200);

            TextBlock treeViewTextBlock = new TextBlock(systemProvider);
            treeViewTextBlock.Text = "Components";
            treeViewTextBlock.Height = 0.2f;
            treeViewTextBlock.UIStyleVariant = 1;
            treeViewTextBlock.BackgroundSkinColor = new Color(150, 150, 150);
            AddChild(treeViewTextBlock);

            // The header takes 0.2 of the height and the scroll area starts at 0.2 with 0.8
            // height, so together they fill the panel.
            ScrollPanel stackPanelScrollSegment = new ScrollPanel(systemProvider);
            stackPanelScrollSegment.VerticalScrollEnabled = true;
            stackPanelScrollSegment.Y = 0.2f;
            stackPanelScrollSegment.Height = 0.8f;
            AddChild(stackPanelScrollSegment);

            componentButtonStack = new StackPanel(systemProvider);
            componentButtonStack.Direction = StackPanelDirection.Vertical;
            componentButtonStack.AddBinding(new DataBinding("ItemsSource", "InGameEditableControls", systemProvider));
            componentButtonStack.ItemsSourceTemplate = this;
            componentButtonStack.StackSpacing = 0.01f;
            componentButtonStack.X = 0.01f;
            // The stack grows to fit its rows, which lets the enclosing scroll panel scroll once
            // the rows are taller than its 0.8 share.
            componentButtonStack.HeightType = DimensionType.Children;
            stackPanelScrollSegment.AddChild(componentButtonStack);
        }

        bool minimized;
        ObjectHandle<SpriteImage> minimizeImageTexture;
        ObjectHandle<SpriteImage> maximizeImageTexture;
        SpriteImagePanel minimizeImage;
        /// <summary>
        /// Toggles between Y 0.925, where only the top 0.075 of a height-1 parent is covered, and
        /// the normal Y of 0.6, swapping the minimize and maximize sprites to match.
        /// </summary>
        private void MinimizeComponents_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            if (!minimized)
            {
                Y = 0.925f;
                minimized = true;
                minimizeImage.SpriteImage = maximizeImageTexture;
            }
            else
            {
                Y = 0.6f;
                minimized = false;
                minimizeImage.SpriteImage = minimizeImageTexture;
            }
        }

        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            UIEditorInteractionControl tempSelectButton = new UIEditorInteractionControl(systemProvider);
            // Binds the row's Set_This_As_Selected event to the "selectMe" method, and binds its
            // style variant to "IsSelected", so the row's look follows the selection state.
            tempSelectButton.AddEventBinding(new SimpleEventBinding("selectMe", "Set_This_As_Selected", systemProvider));
            tempSelectButton.Height = 0.2f;
            tempSelectButton.AddBinding(new DataBinding("UIStyleVariant", "IsSelected", systemProvider));

            TextBlock nametextblock = new TextBlock(systemProvider);
            nametextblock.AddBinding(new DataBinding("UITextBlockText", "ControlName", systemProvider));
            nametextblock.X = 0.05f;
            nametextblock.TextVerticalJustfication = VerticalAlignment.Center;
            tempSelectButton.AddChild(nametextblock);

            return tempSelectButton;
        }
    }

    /// <summary>
    /// Row control that turns a click on its full-size child Button into the Set_This_As_Selected
    /// event.
    /// </summary>
    public class UIEditorInteractionControl : UIControl
    {
        public event EventHandler Set_This_As_Selected;

        public UIEditorInteractionControl(ISystemProvider systemProvider) : base(systemProvider)
        {
            InitializeUI();
        }

        void InitializeUI()
        {
            BackgroundSkinColor = Color.LimeGreen;
            Button rootButton = new Button(systemProvider);
            rootButton.ButtonClicked += RootButton_ButtonClicked;
            AddChild(rootButton);
        }

        private void RootButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            // Skips clicks another handler already took and claims this one before forwarding it,
            // so the event is raised once per click. The original sender and click arguments are
            // passed through.
            if (e.InputSystem.Handled)
                return;
            e.InputSystem.Handled = true;

            //Foward this special event
            if (Set_This_As_Selected != null)
                Set_This_As_Selected.Invoke(sender, e);
        }
    }
}
