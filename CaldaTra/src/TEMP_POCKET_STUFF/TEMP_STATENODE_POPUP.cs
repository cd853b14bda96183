/*
 * Builds a popup entirely in its constructor. It holds a panel with an icon loaded by special name
 * and a word-wrapped message, plus two small icon buttons. The plus button asks the state machine
 * view model to add a node. The exit button takes the screen manager of whichever control raised
 * the click and transitions back. The popup keeps no state apart from the model reference.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    public class TEMP_STATENODE_POPUP : UIControl
    {


        TEMP_STATEMACHINE_VM model;


        /// <summary>
        /// The model is stored for the add button's handler and must be non-null when that button
        /// is clicked.
        /// </summary>
        public TEMP_STATENODE_POPUP(string message,string specialName, TEMP_STATEMACHINE_VM model, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.model = model;
            constructUI(message,specialName);
        }

        public void constructUI(string errorMessage,string specialName)
        {
            // The panel sits at X 0.8 with width 0.2, and the icon and message are its children.
            UIControl controlPanel = new UIControl(systemProvider);
            controlPanel.Width = 0.2f;
            controlPanel.X = 0.8f;
            controlPanel.UIStyleVariant = 3;
            AddChild(controlPanel);


            // The icon image is looked up by the caller's special name rather than a fixed asset.
            var popUpImageSource = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<Engine.ContentTypes.SpriteImage>(specialName);
            // PopUp Icon
            {
                var icon = new SpriteImagePanel(popUpImageSource, systemProvider);
                icon.Width = 0.15f;
                // With RelativeToWidth, the icon's height of 0.15 follows its width instead of the
                // panel's height.
                icon.HeightType = DimensionType.RelativeToWidth;
                icon.Height = 0.15f;
                icon.X = 0.01f;
                icon.Y = 0.1f;
                controlPanel.AddChild(icon);
            }


            //Popoup Error Message
            {
                // The interpolation yields the message text unchanged.
                var labelText = $@"{errorMessage}";
                var discardLabel = new TextBlock(systemProvider)
                {
                    AllowWordWrap = true,
                    Text = labelText,
                    Width = 0.6f,
                    Height = 0.6f,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
                controlPanel.AddChild(discardLabel);
            }


            //Add Node Button
            {
                // Both buttons are children of the popup itself, not of the panel, and are
                // right-aligned at the same X offset.
                var saveChangesButton = new Button(systemProvider);
                saveChangesButton.X = 0.015f;
                saveChangesButton.HorizontalAlignment = HorizontalAlignment.Right;
                saveChangesButton.Y = 0.21f;
                saveChangesButton.Height = 0.15f;
                saveChangesButton.Width = 0.075f;
                // A click forwards to model.addNode with no other effect on the popup.
                saveChangesButton.ButtonClicked += AddButton;
                AddChild(saveChangesButton);

                var saveImageSource = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<Engine.ContentTypes.SpriteImage>("icon_plus");
                var saveIcon = new UI.Widgets.SpriteImagePanel(saveImageSource, systemProvider);
                saveIcon.X = 0.2f;
                saveIcon.Y = 0.2f;
                saveIcon.Width = 0.6f;
                saveIcon.HeightType = DimensionType.RelativeToWidth;
                saveIcon.Height = 0.6f;
                saveChangesButton.AddChild(saveIcon);
            }

            //Discard Changes Button
            {
                var discardSaveChangesButton = new Button(systemProvider);
                discardSaveChangesButton.X = 0.015f;
                discardSaveChangesButton.HorizontalAlignment = HorizontalAlignment.Right;
                discardSaveChangesButton.Y = 0.1f;
                discardSaveChangesButton.Height = 0.15f;
                discardSaveChangesButton.Width = 0.075f;
                // A click on this button runs ExitButton_ButtonClicked, which navigates back.
                discardSaveChangesButton.ButtonClicked += ExitButton_ButtonClicked;
                AddChild(discardSaveChangesButton);

                var discardSaveImageSource = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<Engine.ContentTypes.SpriteImage>("navTool_exit");
                var discardSaveIcon = new SpriteImagePanel(discardSaveImageSource, systemProvider);
                discardSaveIcon.X = 0.2f;
                discardSaveIcon.Y = 0.05f;
                discardSaveIcon.Width = 0.6f;
                discardSaveIcon.HeightType = DimensionType.RelativeToWidth;
                discardSaveIcon.Height = 0.6f;
                discardSaveChangesButton.AddChild(discardSaveIcon);
            }
        }

        public void AddButton(object sender, ScreenLocationClickedArgs e)
        {
            model.addNode();
        }
        public void ExitButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            // The handler casts sender to UIControl, so it relies on the event being raised by the
            // button control.
            var screenManager = ((UIControl)(sender)).ScreenManager;

            screenManager.Ref.TransitionBack(null, null, true);

        }
    }
}
