using System;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    /// <summary>
    /// Feedback button on the game picker: opens an e-mail draft to the studio's support address.
    /// </summary>
    public class FeedbackViewModel : BasePropertyChangeNotifier
    {
        private ISystemProvider systemProvider;

        public FeedbackViewModel(ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
        }

        public void ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            ((Button)sender).UIStyleVariant = 5;
        }

        public void FeedbackButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button button = (Button)sender;
            button.UIStyleVariant = 3;

            IFileSystemAccessor fileSystem = systemProvider.GetSystem<IFileSystemAccessor>();

            // When the e-mail app cannot be opened, the user is told where else to go.
            try
            {
                fileSystem.NavigateToEmail("support@northwind-studio.example", "Feedback", "", "Send us your feedback!");
            }
            catch (Exception)
            {
                GenericPopupWindow popup = new GenericPopupWindow("Somehow we weren't able to pull up the email app" + Environment.NewLine +
                                                                  "You should join our discord server and tell us about it.", systemProvider);
                button.ScreenManager.Ref.TransitionToNewScreenForControl(popup);
            }
        }
    }
}
