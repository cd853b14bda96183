/*
 * Builds the side panel for one selected state in the state editor, and builds the controls for
 * that panel's list entries. The constructor lays out a header row with the state name and two
 * action buttons. Below it sits a scrolling column with the property list, a Transitions label and
 * the transition list. Bindings work by name, so the data context must expose NodeName,
 * EditableProperties and Transitions and must handle SetAsInitial and DeleteState, as
 * StatePropertyVMV2 does. Both lists name this panel as their template selector, so
 * ConstructForData builds each item they show.
 */
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.StateEditorV2.PropertyPanelV2;

/// <summary>
/// Serves both as the panel and, through IUITemplateSelector, as the item factory for the two lists
/// it creates.
/// </summary>
public class StatePropertyPanelV2 : UIControl, IUITemplateSelector
{
    public StatePropertyPanelV2(ISystemProvider systemProvider) : base(systemProvider)
    {
        UIStyleVariant = 1;

        // Header row, .1 of the height. The name takes half the width and each button takes a
        // quarter. No Direction is set here, so the row stacks in StackPanel's default direction.
        StackPanel panel = new StackPanel(systemProvider);
        panel.Height = .1f;
        panel.StackSpacing = .01f;

        AddChild(panel);

        TextBlock textBlock = new TextBlock(systemProvider);
        // Shows NodeName. StatePropertyVMV2 fills it with the editor's stored name for the state,
        // or with the state's type name when no name is stored.
        textBlock.AddBinding(new DataBinding("UITextBlockText", "NodeName", systemProvider));
        textBlock.Width = .5f;
        textBlock.TextVerticalJustfication = VerticalAlignment.CENTER;
        textBlock.TextHorizontalJustification = HorizontalAlignment.LEFT;
        panel.AddChild(textBlock);

        Button setAsInitialButton = new Button(systemProvider);
        setAsInitialButton.UIStyleVariant = 3;
        setAsInitialButton.Width = .25f;
        // Clicking calls SetAsInitial on the data context. The link goes by method name, so the
        // string and the handler must stay in step.
        setAsInitialButton.AddEventBinding(new SimpleEventBinding("SetAsInitial", "ButtonClicked", systemProvider));
        panel.AddChild(setAsInitialButton);

        TextBlock setAsInitText = new TextBlock(systemProvider);
        setAsInitText.Text = "Set as start";
        setAsInitText.AllowWordWrap = true;
        setAsInitialButton.AddChild(setAsInitText);


        Button deleteButton = new Button(systemProvider);
        deleteButton.UIStyleVariant = 3;
        deleteButton.Width = .25f;
        // Calls DeleteState on the view model, which passes the state to the parent editor model
        // to remove it.
        deleteButton.AddEventBinding(new SimpleEventBinding("DeleteState", "ButtonClicked", systemProvider));
        panel.AddChild(deleteButton);

        TextBlock deleteText = new TextBlock(systemProvider);
        deleteText.Text = "Delete";
        deleteButton.AddChild(deleteText);

        // Starts at .11, just below the .1 header, and takes the remaining .89, so the header, a
        // .01 gap and this area together fill the control.
        ScrollPanel scrollPanel = new ScrollPanel(systemProvider);
        scrollPanel.VerticalScrollEnabled = true;
        scrollPanel.Y = .11f;
        scrollPanel.Height = .89f;
        AddChild(scrollPanel);

        // Vertical column that holds the properties, the Transitions label and the transitions, in
        // that order, inside the scrolling area.
        StackPanel basePanel = new StackPanel(systemProvider);
        basePanel.HeightType = DimensionType.ABSOLUTE;
        basePanel.Direction = StackPanelDirection.VERTICAL;
        scrollPanel.AddChild(basePanel);

        StackPanel propertyPanel = new StackPanel(systemProvider);
        propertyPanel.HeightType = DimensionType.ABSOLUTE;
        propertyPanel.Direction = StackPanelDirection.VERTICAL;
        // The panel passes each item of EditableProperties to ConstructForData, which returns a
        // PropertyEvaluatorPanelV2 for it.
        propertyPanel.ItemsSourceTemplate = this;
        propertyPanel.AddBinding(new DataBinding("ItemsSource", "EditableProperties", systemProvider));
        basePanel.AddChild(propertyPanel);

        TextBlock transitionText = new TextBlock(systemProvider);
        transitionText.TextHorizontalJustification = HorizontalAlignment.CENTER;
        transitionText.Height = .1f;
        transitionText.Text = "Transitions";
        basePanel.AddChild(transitionText);

        StackPanel transitionPanel = new StackPanel(systemProvider);
        transitionPanel.HeightType = DimensionType.ABSOLUTE;
        transitionPanel.Direction = StackPanelDirection.VERTICAL;
        transitionPanel.StackSpacing = .01f;
        // Uses the same selector as the property list. ConstructForData tells transitions apart
        // from properties by the item's type, not by which list asked.
        transitionPanel.ItemsSourceTemplate = this;
        transitionPanel.AddBinding(new DataBinding("ItemsSource", "Transitions", systemProvider));
        basePanel.AddChild(transitionPanel);
    }

    /// <summary>
    /// Chooses a control by the item's runtime type. Property view models get an evaluator panel
    /// and transition view models get a button. Any other object gets an empty UIControl rather
    /// than null, so every item still gets a control.
    /// </summary>
    public UIControl ConstructForData(object dataContext, UIControl parent)
    {
        if (dataContext is IndividualPropertyVMV2)
            return new PropertyEvaluatorPanelV2(systemProvider);
        else if(dataContext is IndividualTransitionVMV2)
        {
            IndividualTransitionVMV2 IndivTransition = dataContext as IndividualTransitionVMV2;

            // The view model ends its transition list with a dummy entry. An entry with
            // IsDummyForAdd set is drawn as an Add Transition button instead of as a real
            // transition.
            if(IndivTransition.IsDummyForAdd)
            {
                Button addTransitionButton = new Button(systemProvider);
                addTransitionButton.UIStyleVariant = 3;
                addTransitionButton.Height = .275f;
                addTransitionButton.AddEventBinding(new SimpleEventBinding("AddTransition", "ButtonClicked", systemProvider));

                TextBlock addTransitionText = new TextBlock(systemProvider);
                addTransitionText.Text = "Add Transition";
                addTransitionText.X = .05f;
                addTransitionText.AllowWordWrap = true;
                addTransitionText.TextVerticalJustfication = VerticalAlignment.CENTER;
                addTransitionButton.AddChild(addTransitionText);

                // Shows the StateIcon image at .6 across, sized .3 by .3 with GLOBAL height, to
                // the right of the Add Transition label.
                SpriteImagePanel SecondText = new SpriteImagePanel(systemProvider);
                SecondText.Width = .3f;
                SecondText.Height = .3f;
                SecondText.HeightType = DimensionType.GLOBAL;
                SecondText.X = .6f;
                SecondText.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "StateIcon", systemProvider));
                addTransitionButton.AddChild(SecondText);

                return addTransitionButton;
            }

            // Entry for a real transition. Clicking it raises EditTransition. The transition icon
            // and name sit on the left, a "To:" label is centred, and a box from .55 to .9 across
            // holds the target state's icon and name.
            Button TransitionButton = new Button(systemProvider);
            TransitionButton.UIStyleVariant = 3;
            TransitionButton.Padding = new(.01f);
            TransitionButton.Height = .3f;
            TransitionButton.AddEventBinding(new SimpleEventBinding("EditTransition", "ButtonClicked", systemProvider));

            SpriteImagePanel TransitionSpriteImagePanel = new SpriteImagePanel(systemProvider);
            TransitionSpriteImagePanel.Width = .25f;
            TransitionSpriteImagePanel.HeightType = DimensionType.GLOBAL;
            TransitionSpriteImagePanel.Height = .25f;
            TransitionSpriteImagePanel.X = .05f;
            TransitionSpriteImagePanel.Y = .1f;
            TransitionSpriteImagePanel.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "TransitionIcon", systemProvider));
            TransitionButton.AddChild(TransitionSpriteImagePanel);


            TextBlock TransitionText = new TextBlock(systemProvider);
            TransitionText.TextVerticalJustfication = VerticalAlignment.TOP;
            TransitionText.X = .25f;
            TransitionText.AddBinding(new DataBinding("UITextBlockText", "TransitionName", systemProvider));
            TransitionButton.AddChild(TransitionText);

            TextBlock toStateTextBlock = new TextBlock(systemProvider);
            toStateTextBlock.Text = "To: ";
            toStateTextBlock.TextVerticalJustfication = VerticalAlignment.CENTER;
            toStateTextBlock.TextHorizontalJustification = HorizontalAlignment.CENTER;

            TransitionButton.AddChild(toStateTextBlock);

            UIControl StateIconAndTextControl = new UIControl(systemProvider);
            StateIconAndTextControl.Width = .35f;
            StateIconAndTextControl.Height = .7f;
            StateIconAndTextControl.X = .55f;
            StateIconAndTextControl.Y = .15f;
            StateIconAndTextControl.UIStyleVariant = 2;
            // Fixed opaque colour behind the target state, the same value TransitionEditorScreenV2
            // uses for its target box.
            StateIconAndTextControl.BackgroundSkinColor = Microsoft.Xna.Framework.Color.FromNonPremultiplied(41, 128, 185, 255);


            TransitionButton.AddChild(StateIconAndTextControl);


            SpriteImagePanel StateSpriteImagePanel = new SpriteImagePanel(systemProvider);
            StateSpriteImagePanel.Width = .3f;
            StateSpriteImagePanel.HorizontalAlignment = HorizontalAlignment.RIGHT;
            StateSpriteImagePanel.HeightType = DimensionType.GLOBAL;
            StateSpriteImagePanel.Height = .3f;
            StateSpriteImagePanel.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "StateIcon", systemProvider));
            StateIconAndTextControl.AddChild(StateSpriteImagePanel);


            TextBlock StateText = new TextBlock(systemProvider);
            StateText.TextVerticalJustfication = VerticalAlignment.BOTTOM;
            StateText.TextHorizontalJustification = HorizontalAlignment.CENTER;
            StateText.AddBinding(new DataBinding("UITextBlockText", "StateName", systemProvider));
            StateIconAndTextControl.AddChild(StateText);

            return TransitionButton;
        }

        // Fallback for items that are neither property nor transition view models.
        return new UIControl(systemProvider);
    }
}
