/*
 * View model behind a privacy consent prompt. Accepting or rejecting stores the matching
 * configured value under the given setting name through the file system accessor, reports the
 * choice to the supplied callback, and then transitions back to the previous screen. A third
 * handler opens the privacy policy URL. The screen manager used for going back is obtained only in
 * TransitionedToWithIntent, so that method must run before either choice handler.
 */
using System;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    public class PrivacyInfoVM : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        ISystemProvider systemProvider;

        IFileSystemAccessor fileSystem;

        string settingName;
        string acceptSettingValue;
        string rejectSettingValue;
        string urlForPrivacyPolicy;
        Action<bool> privacyAccepted;
        /// <summary>
        /// Set on arrival rather than in the constructor, and stays null until
        /// TransitionedToWithIntent is called.
        /// </summary>
        ScreenManager ScreenManager;

        public PrivacyInfoVM(string settingName, string acceptSettingValue, string rejectSettingValue, string urlForPrivacyPolicy, Action<bool> privacyAccepted, ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;

            fileSystem = systemProvider.GetSystem<IFileSystemAccessor>();

            this.settingName = settingName;
            this.acceptSettingValue = acceptSettingValue;
            this.rejectSettingValue = rejectSettingValue;
            this.urlForPrivacyPolicy = urlForPrivacyPolicy;
            this.privacyAccepted = privacyAccepted;
        }

        public void YesButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            // Stores acceptSettingValue rather than a boolean, so whatever reads settingName must
            // compare it against the configured accept and reject strings.
            fileSystem.SetLocalSetting(settingName, acceptSettingValue);
            privacyAccepted.Invoke(true);
            ScreenManager.TransitionBack(null, null, true);
        }

        public void NoButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            fileSystem.SetLocalSetting(settingName, rejectSettingValue);
            privacyAccepted.Invoke(false);
            ScreenManager.TransitionBack(null, null, true);
        }

        public void PrivacyInfoButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            fileSystem.NavigateToUrl(urlForPrivacyPolicy);
        }

        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {

        }

        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            ScreenManager = screenManager;
        }
    }
}
