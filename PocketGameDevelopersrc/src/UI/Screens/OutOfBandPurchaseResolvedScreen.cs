/*
 * Shows a confirmation that a gem purchase went through: a style-1 panel with a centred message
 * and an ExitButton to leave it.
 */
using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;

namespace PocketGameDeveloper.src.UI.Screens
{
    public class OutOfBandPurchaseResolvedScreen : UIControl
    {
        public OutOfBandPurchaseResolvedScreen(ISystemProvider systemProvider)
        : base(systemProvider)
        {
            this.UIStyleVariant = 1;
            TextBlock displayOfBoughtGems = new TextBlock(systemProvider);
            displayOfBoughtGems.Text = "Your Gem purchase worked. You should see the new gems now.";
            // Word wrap lets the long message break across lines inside the centred block.
            displayOfBoughtGems.AllowWordWrap = true;
            displayOfBoughtGems.TextHorizontalJustification = HorizontalAlignment.Center;
            displayOfBoughtGems.TextVerticalJustfication = VerticalAlignment.Center;
            this.AddChild(displayOfBoughtGems);

            this.AddChild(new ExitButton(systemProvider));
        }
    }
}
