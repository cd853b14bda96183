/*
 * Builds the property panel for one state in the state editor. It has a row of "Set as start" and
 * "Delete" buttons, a title bound to NodeName, and two scrolling columns: editable properties on
 * the left and transitions on the right. The panel works only through bindings: data bindings read
 * the properties NodeName, EditableProperties and Transitions, and event bindings name the
 * handlers SetAsInitial and DeleteState, which match members of StatePropertyVM. Both column stack
 * panels use this panel as their item template, so ConstructForData picks a control for each bound
 * item according to the item's type.
 */
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.StateEditor.PropertyPanel
{
    /// <summary>
    /// Acts as the control and as the item template selector for its own two lists, so the template
    /// logic stays next to the layout it fills.
    /// </summary>
    public class StatePropertyPanel : UIControl, IUITemplateSelector
    {
        public StatePropertyPanel(ISystemProvider systemProvider)  : base(systemProvider)
        {
            this.UIStyleVariant = UIStyleModel.DOUBLE_PRIMARY;

            // The horizontal button row sits at X 0.25 with width 0.45, which centres it in the
            // same units the rest of the layout uses.
            StackPanel buttonPanel = new StackPanel(systemProvider);
            buttonPanel.Width = 0.45f;

            buttonPanel.Height = 0.1f;
            buttonPanel.X = 0.25f;

            buttonPanel.StackSpacing = 0.01f;
            AddChild(buttonPanel);

            #region ButtonsPanel
            Button SetAsInitial = new Button(systemProvider);
            SetAsInitial.UIStyleVariant = UIStyleModel.BLUE;
            SetAsInitial.Width = 0.3f;
            // The event binding refers to the handler by the string "SetAsInitial". Renaming
            // StatePropertyVM.SetAsInitial without updating this string breaks the binding
            // silently, and the same holds for "DeleteState" below.
            SetAsInitial.AddEventBinding(new SimpleEventBinding("SetAsInitial", "ButtonClicked",systemProvider));
            buttonPanel.AddChild(SetAsInitial);

            TextBlock InitialText = new TextBlock(systemProvider);
            InitialText.Text = "Set as start";
            InitialText.AllowWordWrap = true;
            SetAsInitial.AddChild(InitialText);

            Button DeleteState = new Button(systemProvider);
            DeleteState.UIStyleVariant = UIStyleModel.BLUE;
            DeleteState.Width = 0.3f;
            DeleteState.AddEventBinding(new SimpleEventBinding("DeleteState", "ButtonClicked", systemProvider));
            buttonPanel.AddChild(DeleteState);

            TextBlock DeleteText = new TextBlock(systemProvider);
            DeleteText.Text = "Delete";
            DeleteState.AddChild(DeleteText);
            #endregion

            TextBlock nodeNameText = new TextBlock(systemProvider);
            // Shows the state's title. In StatePropertyVM, NodeName is the runtime type name of
            // the state object.
            nodeNameText.AddBinding(new DataBinding("UITextBlockText", "NodeName", systemProvider));
            AddChild(nodeNameText);

            ScrollPanel propertiesForState = new ScrollPanel(systemProvider);
            propertiesForState.VerticalScrollEnabled = true;

            propertiesForState.Width = 0.4f;
            propertiesForState.Height = 0.8f;
            propertiesForState.Y = 0.125f;
            propertiesForState.X = 0.1f;
            AddChild(propertiesForState);

            StackPanel stackPropertiesPanel = new StackPanel(systemProvider);
            // A content-sized height lets the stack grow past the ScrollPanel's fixed height of
            // 0.8, which is what gives the vertical scroll something to move.
            stackPropertiesPanel.HeightType = DimensionType.CONTENT;
            stackPropertiesPanel.Direction = StackPanelDirection.VERTICAL;
            // Assigning this panel as the template makes every item of the bound list pass through
            // ConstructForData.
            stackPropertiesPanel.ItemsSourceTemplate = this;
            // The items here are IndividualPropertyVM instances, so each one becomes a
            // PropertyEvaluatorPanel.
            stackPropertiesPanel.AddBinding(new DataBinding("ItemsSource", "EditableProperties", systemProvider));
            propertiesForState.AddChild(stackPropertiesPanel);

            TextBlock labelForList = new TextBlock(systemProvider);
            labelForList.Width = 0.4f;
            labelForList.X = 0.55f;
            labelForList.TextHorizontalJustification = HorizontalAlignment.RIGHT;
            labelForList.Height = 0.1f;
            labelForList.Y = 0.125f;
            labelForList.Text = "Transitions";
            AddChild(labelForList);

            ScrollPanel transitionsForState = new ScrollPanel(systemProvider);
            transitionsForState.VerticalScrollEnabled = true;

            transitionsForState.Width = 0.4f;
            transitionsForState.Height = 0.8f;
            transitionsForState.Y = 0.175f;
            // The transitions column spans X 0.55 to 0.95 and the properties column spans 0.1 to
            // 0.5, so the two sit side by side with a gap of 0.05.
            transitionsForState.X = 0.55f;
            AddChild(transitionsForState);

            StackPanel stackTranstionsPanel = new StackPanel(systemProvider);
            stackTranstionsPanel.HeightType = DimensionType.CONTENT;
            stackTranstionsPanel.Direction = StackPanelDirection.VERTICAL;
            stackTranstionsPanel.StackSpacing = 0.01f;
            stackTranstionsPanel.ItemsSourceTemplate = this;
            // StatePropertyVM always appends one dummy IndividualTransitionVM after the real
            // transitions, so the "Add Transition" button renders as the last entry of this list.
            stackTranstionsPanel.AddBinding(new DataBinding("ItemsSource", "Transitions",systemProvider));
            transitionsForState.AddChild(stackTranstionsPanel);

            ExitButton exitButton = new ExitButton(systemProvider);
            AddChild(exitButton);
            
        }

        /// <summary>
        /// Chooses a control by the runtime type of the item. An IndividualPropertyVM gets a
        /// PropertyEvaluatorPanel, an IndividualTransitionVM gets either the add button or an edit
        /// button, and any other item, including null, gets an empty UIControl. The parent argument
        /// is not used.
        /// </summary>
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            if(dataContext is IndividualPropertyVM)
            {
                return new PropertyEvaluatorPanel(systemProvider);
            }
            if(dataContext is IndividualTransitionVM)
            {
                IndividualTransitionVM ind = (IndividualTransitionVM)dataContext;
                // The dummy entry exists only to show the add button. Its button raises
                // "AddTransition" instead of "EditTransition" and shows an icon bound to
                // StateIcon.
                if (ind.IsDummyForAdd)
                {
                    Button add = new Button(systemProvider);
                    add.UIStyleVariant = UIStyleModel.BLUE;
                    add.Height = 0.275f;
                    add.AddEventBinding(new SimpleEventBinding("AddTransition", "ButtonClicked", systemProvider));

                    TextBlock text = new TextBlock(systemProvider);
                    text.Text = "Add Transition";
                    text.X = 0.05f;
                    text.AllowWordWrap = true;
                    text.TextVerticalJustfication = VerticalAlignment.CENTER;
                    add.AddChild(text);


                    SpriteImagePanel imaging = new SpriteImagePanel(systemProvider);
                    imaging.Width = 0.3f;
                    imaging.Height = 0.3f;
                    imaging.HeightType = DimensionType.AUTO;
                    imaging.X = 0.6f;

                    
                    imaging.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "StateIcon", systemProvider));
                    add.AddChild(imaging);
                    return add;
                }
                // A real transition becomes a clickable card with these parts: the transition icon
                // at the left, its name at the top from X 0.25, a "To: " label, and a coloured box
                // holding the target state's icon and name.
                Button button = new Button(systemProvider);
                button.UIStyleVariant = UIStyleModel.BLUE;
                button.Padding = new Vector4(0.01f);
                button.Height = 0.3f;
                button.AddEventBinding(new SimpleEventBinding("EditTransition", "ButtonClicked", systemProvider));

                SpriteImagePanel imgPanel = new SpriteImagePanel(systemProvider);
                imgPanel.Width = 0.25f;
                imgPanel.HeightType = DimensionType.AUTO;
                imgPanel.Height = 0.25f;
                imgPanel.X = 0.05f;
                imgPanel.Y = 0.1f;
                
                imgPanel.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "TransitionIcon", systemProvider));
                button.AddChild(imgPanel);

                TextBlock txt = new TextBlock(systemProvider);
                txt.TextVerticalJustfication = VerticalAlignment.TOP;
                txt.X = 0.25f;
                txt.AddBinding(new DataBinding("UITextBlockText", "TransitionName", systemProvider));
                button.AddChild(txt);
                
                TextBlock needsJust = new TextBlock(systemProvider);
                needsJust.Text = "To: ";
                needsJust.TextVerticalJustfication = VerticalAlignment.CENTER;
                needsJust.TextHorizontalJustification = HorizontalAlignment.RIGHT;
                button.AddChild(needsJust);

                // The coloured box runs from X 0.55 to 0.9 and from Y 0.15 to 0.85 inside the
                // button. Its image is aligned left and its state name sits at the bottom right,
                // so the two don't overlap.
                UIControl needsColoring = new UIControl(systemProvider);
                needsColoring.Width = 0.35f;
                needsColoring.Height = 0.7f;
                needsColoring.X = 0.55f;
                needsColoring.Y = 0.15f;
                needsColoring.UIStyleVariant = UIStyleModel.BLUE_WITH_BACKGROUND;
                needsColoring.BackgroundSkinColor = new Color(41, 128, 185);
                button.AddChild(needsColoring);

                SpriteImagePanel needsImagePanel = new SpriteImagePanel(systemProvider);
                needsImagePanel.Width = 0.3f;
                needsImagePanel.HorizontalAlignment = HorizontalAlignment.LEFT;
                needsImagePanel.HeightType = DimensionType.AUTO;
                needsImagePanel.Height = 0.3f;
                
                needsImagePanel.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "StateIcon", systemProvider));
                needsColoring.AddChild(needsImagePanel);

                TextBlock needsText = new TextBlock(systemProvider);
                needsText.TextVerticalJustfication = VerticalAlignment.BOTTOM;
                needsText.TextHorizontalJustification = HorizontalAlignment.RIGHT;
                needsText.AddBinding(new DataBinding("UITextBlockText", "StateName", systemProvider));
                needsColoring.AddChild(needsText);

                return button;

            }
            // Returning a blank control rather than null gives unknown item types an empty slot in
            // the stack.
            return new UIControl(systemProvider);
        }
    }
}
