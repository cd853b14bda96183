/*
 * Builds the screen for editing one transition. It shows a Delete button and the transition's icon
 * and name along the top, a scrolling list of the transition's editable properties on the left,
 * and on the right a button that shows the target state and opens a state picker. Every value
 * comes through named bindings: TransitionIcon, TransitionName, EditableProperties, NodeImage and
 * StateName, with DeleteTransition and LaunchStatePicker as click handlers on the data context.
 * ConstructForData builds the property items, and an ExitButton is added last.
 */
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Systems;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using PocketGameDeveloper.src.UI.Screens.Components.Styles;
using PocketGameDeveloper.src.UI.Screens.Modules;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.StateEditorV2.PropertyPanelV2;

public class TransitionEditorScreenV2 : UIControl, IUITemplateSelector
{
    public TransitionEditorScreenV2(ISystemProvider systemProvider) : base(systemProvider)
    {
        UIStyleVariant = 1;

        // Delete button in the top right, spanning .7 to .85 across and .01 to .11 down. Clicking
        // it calls DeleteTransition.
        Button deleteButton = new Button(systemProvider);
        deleteButton.UIStyleVariant = 3;
        deleteButton.Width = .15f;
        deleteButton.Height = .1f;
        deleteButton.X = .7f;
        deleteButton.Y = .01f;
        deleteButton.AddEventBinding(new SimpleEventBinding("DeleteTransition", "ButtonClicked", systemProvider));
        AddChild(deleteButton);

        TextBlock deleteTextBlock = new TextBlock(systemProvider);
        deleteTextBlock.TextVerticalJustfication = VerticalAlignment.CENTER;
        deleteTextBlock.Text = "Delete";
        deleteButton.AddChild(deleteTextBlock);

        // Header: a .1 by .1 icon at the origin, with the name starting at .125 across, just past
        // the icon.
        SpriteImagePanel TransitionSpriteImagePanel = new SpriteImagePanel(systemProvider);
        TransitionSpriteImagePanel.Width = .1f;
        TransitionSpriteImagePanel.Height = .1f;
        TransitionSpriteImagePanel.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "TransitionIcon", systemProvider));
        AddChild(TransitionSpriteImagePanel);

        TextBlock TransitionTextBlock = new TextBlock(systemProvider);
        TransitionTextBlock.TextVerticalJustfication = VerticalAlignment.CENTER;
        TransitionTextBlock.AddBinding(new DataBinding("UITextBlockText", "TransitionName", systemProvider));
        TransitionTextBlock.X = .125f;
        TransitionTextBlock.Height = .1f;
        AddChild(TransitionTextBlock);

        
        // The property list spans .1 to .5 across and .125 to .925 down. The state button beside
        // it spans .55 to .95, which leaves a .05 gap.
        ScrollPanel scrollPanel = new ScrollPanel(systemProvider);
        scrollPanel.VerticalScrollEnabled = true;
        scrollPanel.Width = .4f;
        scrollPanel.Height = .8f;
        scrollPanel.Y = .125f;
        scrollPanel.X = .1f;
        AddChild(scrollPanel);

        StackPanel propertyPanel = new StackPanel(systemProvider);
        propertyPanel.HeightType = DimensionType.ABSOLUTE;
        propertyPanel.Direction = StackPanelDirection.VERTICAL;
        // ConstructForData below builds the items of EditableProperties.
        propertyPanel.ItemsSourceTemplate = this;
        propertyPanel.AddBinding(new DataBinding("ItemsSource", "EditableProperties", systemProvider));
        scrollPanel.AddChild(propertyPanel);

        Button StateButton = new Button(systemProvider);
        StateButton.UIStyleVariant = 2;
        StateButton.BackgroundSkinColor = PocketStyles.IndentedColor;
        StateButton.Width = .4f;
        StateButton.Height = .8f;
        StateButton.X = .55f;
        StateButton.Y = .15f;
        // Clicking it calls LaunchStatePicker on the data context.
        StateButton.AddEventBinding(new SimpleEventBinding("LaunchStatePicker", "ButtonClicked", systemProvider));
        AddChild(StateButton);

        TextBlock toStateTextBlock = new TextBlock(systemProvider);
        toStateTextBlock.Text = "Transition To: ";
        toStateTextBlock.TextVerticalJustfication = VerticalAlignment.TOP;
        toStateTextBlock.TextHorizontalJustification = HorizontalAlignment.CENTER;

        StateButton.AddChild(toStateTextBlock);

        // Centred box inside the button, spanning .2 to .8 across and .3 to .7 down. It uses the
        // same fixed colour as the target box in StatePropertyPanelV2's transition entries.
        UIControl StateIconAndTextControl = new UIControl(systemProvider);
        StateIconAndTextControl.Width = .6f;
        StateIconAndTextControl.Height = .4f;
        StateIconAndTextControl.X = .2f;
        StateIconAndTextControl.Y = .3f;
        StateIconAndTextControl.UIStyleVariant = 2;
        StateIconAndTextControl.BackgroundSkinColor = Microsoft.Xna.Framework.Color.FromNonPremultiplied(41, 128, 185, 255);


        StateButton.AddChild(StateIconAndTextControl);


        SpriteImagePanel StateSpriteImagePanel = new SpriteImagePanel(systemProvider);
        StateSpriteImagePanel.Width = .3f;
        StateSpriteImagePanel.HorizontalAlignment = HorizontalAlignment.RIGHT;
        StateSpriteImagePanel.HeightType = DimensionType.GLOBAL;
        StateSpriteImagePanel.Height = .3f;
        // Binds NodeImage rather than the StateIcon name that StatePropertyPanelV2's entries use,
        // so this screen's data context must expose NodeImage.
        StateSpriteImagePanel.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "NodeImage", systemProvider));
        StateIconAndTextControl.AddChild(StateSpriteImagePanel);


        TextBlock StateText = new TextBlock(systemProvider);
        StateText.TextVerticalJustfication = VerticalAlignment.CENTER;
        StateText.TextHorizontalJustification = HorizontalAlignment.CENTER;
        StateText.AddBinding(new DataBinding("UITextBlockText", "StateName", systemProvider));
        StateIconAndTextControl.AddChild(StateText);


        ExitButton exit = new ExitButton(systemProvider);
        AddChild(exit);
    }

    /// <summary>
    /// Only property view models get a real control. Any other item gets an empty UIControl, so the
    /// property list never receives null.
    /// </summary>
    public UIControl ConstructForData(object dataContext, UIControl parent)
    {
        if (dataContext is IndividualPropertyVMV2)
            return new PropertyEvaluatorPanelV2(systemProvider);

        return new UIControl(systemProvider);
    }
}
