/*
 * The screen for picking a target state. It shows a prompt and a scrollable grid holding the same
 * graph widget type as the state editor, bound to model.GraphVM. Selecting a node there raises
 * StatePickerVMV2's selection handler, which returns the choice to the previous screen.
 */
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.Components.UILineDrawing;
using CaldaTra.Engine.Systems;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.StateEditorV2.PropertyPanelV2
{
    public class StatePickerScreenV2 : UIControl
    {
        public StatePickerScreenV2(StatePickerVMV2 model, ISystemProvider systemProvider) : base (systemProvider)
        {
            this.UIStyleVariant = 1;

            TextBlock textBlock = new TextBlock(systemProvider);
            textBlock.Text = "Pick an action to transition to";
            textBlock.TextVerticalJustfication = VerticalAlignment.Center;
            textBlock.TextHorizontalJustification = HorizontalAlignment.Right;

            this.AddChild(textBlock);

            ScrollPanel scrollPanel = new ScrollPanel(systemProvider);
            scrollPanel.VerticalScrollEnabled = true;
            scrollPanel.HorizontalScrollEnabled = true;

            this.AddChild(scrollPanel);

            // The grid is added before the graph widget, so the graph comes after it in the scroll
            // panel's child order.
            var linDrawing = new DrawGridForControl(18,32,new Color(51, 57, 65), systemProvider);
            scrollPanel.AddChild(linDrawing);

            // Uses the picker's own GraphVM, not the editor's, so selecting here does not change
            // the editor's selection.
            var gpw = new GraphPanelWidget<StateV2, ConditionToTransitionStateV2>(systemProvider);
            gpw.DataContext = model.GraphVM;
            scrollPanel.AddChild(gpw);
        }
    }
}
