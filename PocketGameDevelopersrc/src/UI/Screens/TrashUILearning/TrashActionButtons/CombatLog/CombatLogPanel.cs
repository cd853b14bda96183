/*
 * Shows the combat log as a narrow, vertically scrolling slate blue column whose stack panel takes
 * its entries from a bound LogStrings property. The panel is its own item template. For each
 * entry, ConstructForData builds a black horizontal row with the message in wrapping white text
 * beside the damage in orange red, both bound by name to the entry's LogMessage and Damage.
 */
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.TrashUILearning.TrashActionButtons.CombatLog
{
    /// <summary>
    /// This is a sub-sub-sub-menu control that houses the Combat Log. This will house our previous actions, so that we can see
    /// what damage was done to us, and by which enemy.
    /// </summary>
    public class CombatLogPanel: UIControl, IUITemplateSelector
    {
        public CombatLogPanel(ISystemProvider systemProvider) : base(systemProvider)
        {
            ScrollPanel panel;
            
            panel = new ScrollPanel(systemProvider);
            panel.X = 0.0f;
            panel.Y = 0.03f;
            panel.VerticalScrollEnabled = true;
            panel.Width = 0.3f;
            panel.Height = 0.7f;
            panel.UIStyleVariant = 3;
            panel.BackgroundSkinColor = Microsoft.Xna.Framework.Color.SlateBlue;
            AddChild(panel);

            StackPanel stackPanel;

            stackPanel = new StackPanel(systemProvider);
            stackPanel.Direction = StackPanelDirection.VERTICAL;
            stackPanel.X = 0.0f;
            stackPanel.Padding = new Microsoft.Xna.Framework.Vector4(0, 0.05f, 0, 0);
            stackPanel.StackSpacing = 0.05f;
            stackPanel.HeightType = DimensionType.FLEX;

            // The source name "LogStrings" has to match a property on this control's data context.
            stackPanel.AddBinding(new DataBinding("ItemsSource", "LogStrings", systemProvider));
            // Setting ItemsSourceTemplate to this panel routes the creation of every row through
            // ConstructForData below.
            stackPanel.ItemsSourceTemplate = this;

            panel.AddChild(stackPanel);
        }

        /// <summary>
        /// The dataContext argument is not read: the row's text arrives through the two bindings,
        /// so every entry needs LogMessage and Damage properties. systemProvider comes from the
        /// UIControl base.
        /// </summary>
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            StackPanel panel;
            TextBlock dataText;

            panel = new StackPanel(systemProvider);
            panel.Direction = StackPanelDirection.HORIZONTAL;
            panel.UIStyleVariant = 1;
            panel.Height = 0.3f;

            panel.Width = 0.8f;
            panel.HorizontalAlignment = HorizontalAlignment.CENTER;

            panel.BackgroundSkinColor = Microsoft.Xna.Framework.Color.Black;

            dataText = new TextBlock(systemProvider);
            dataText.TextColor = Microsoft.Xna.Framework.Color.White;
            dataText.AllowWordWrap = true;
            dataText.AddBinding(new DataBinding("UITextBlockText", "LogMessage", systemProvider));
            panel.AddChild(dataText);

            // The dataText variable is reused. The message block is already attached to the row,
            // so reassigning the local does not remove it.
            dataText = new TextBlock(systemProvider);
            dataText.TextColor = Microsoft.Xna.Framework.Color.OrangeRed;
            dataText.BackgroundSkinColor = Microsoft.Xna.Framework.Color.Black;
            // The damage block gets a fixed 0.2 height, while the message block keeps its default
            // size and wraps.
            dataText.Height = 0.2f;
            dataText.UIStyleVariant = 1;
            dataText.AddBinding(new DataBinding("UITextBlockText", "Damage", systemProvider));
            panel.AddChild(dataText);

            return panel;
        }
    }
}
