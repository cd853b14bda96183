/*
 * Shows a full-screen notice that the app needs permission to save files, with a single "Got it."
 * button that transitions back to the previous screen. The layout is a styled background layer
 * with a light grey inset panel holding the message text and the button. The constructor also
 * stores a setting name, accept and reject values, a policy URL and a callback. The
 * single-argument constructor builds no children at all.
 */
using CaldaTra;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using System;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    public class SaveFileCheck : UIControl
    {
        private IAssetCacheSystem assetCache;
       
        private string settingName;

        private string acceptSettingValue;

        private string rejectSettingValue;

        private string urlForPrivacyPolicy;

        private Action<bool> privacyAccepted;

        /// <summary>
        /// Leaves every field null and adds no children; only the full constructor builds the
        /// screen.
        /// </summary>
        public SaveFileCheck(ISystemProvider systemProvider) : base(systemProvider)
        {
        }

        public SaveFileCheck(string settingName, string acceptSettingValue, string rejectSettingValue, string urlForPrivacyPolicy, Action<bool> privacyAccepted, ISystemProvider systemProvider)
        : base(systemProvider)
        {
            this.settingName = settingName;
            this.acceptSettingValue = acceptSettingValue;
            this.rejectSettingValue = rejectSettingValue;
            this.urlForPrivacyPolicy = urlForPrivacyPolicy;
            this.privacyAccepted = privacyAccepted;

            this.assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            UIControl backgroundContainer = new UIControl(systemProvider);
            backgroundContainer.UIStyleVariant = 4;
            this.AddChild(backgroundContainer);

            UIControl horizontalContainer = new UIControl(systemProvider);
            // X 0.05 plus width 0.9 ends at 0.95, and Y 0.025 plus height 0.95 ends at 0.975, so
            // the panel has an equal margin on each pair of opposite sides.
            horizontalContainer.Width = 0.9f;
            horizontalContainer.Height = 0.95f;
            horizontalContainer.X = 0.05f;
            horizontalContainer.Y = 0.025f;
            horizontalContainer.UIStyleVariant = 3;
            horizontalContainer.BackgroundSkinColor = new Color(230, 230, 230);

            this.AddChild(horizontalContainer);

            TextBlock acceptText = new TextBlock(systemProvider);
            acceptText.X = 0.1f;
            acceptText.Y = 0.1f;

            // Environment.NewLine forces the line break at this point in the message.
            acceptText.Text = "Pocket Game Developer needs permission to save files on your device so it"+Environment.NewLine+"has a place to put the games you make.  ";

            acceptText.Width = 0.8f;

            acceptText.TextColor = new Color(102, 102, 102);

            horizontalContainer.AddChild(acceptText);

            Button yesBtn = new Button(systemProvider);
            yesBtn.Width = 0.3f;
            yesBtn.Height = 0.45f;
            // Y 0.275 plus height 0.45 ends at 0.725, leaving 0.275 above and below. Horizontally
            // the button spans 0.33 to 0.63.
            yesBtn.Y = 0.275f;

            yesBtn.X = 0.33f;

            yesBtn.UIStyleVariant = 2;

            yesBtn.ButtonClicked += this.YesButton_ButtonClicked;

            horizontalContainer.AddChild(yesBtn);

            // No size or position is set on the label; only its text justification is, centred
            // both ways.
            TextBlock yesLbl = new TextBlock(systemProvider);

            yesLbl.Text = "Got it.";

            yesLbl.TextHorizontalJustification = HorizontalAlignment.Center;

            yesLbl.TextVerticalJustfication = VerticalAlignment.middle;


            yesLbl.TextColor = new Color(102, 102, 102);

            yesBtn.AddChild(yesLbl);
        }

        private void YesButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            // The screen manager is read from the clicked control at click time, since this class
            // keeps no reference to it.
            ScreenManager screenManager = ((UIControl)sender).ScreenManager.Ref;

            screenManager.TransitionBack(null, null, true);
        }
    }
}
