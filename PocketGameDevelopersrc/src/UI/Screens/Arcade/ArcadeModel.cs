/*
 * Holds the arcade screens' cloud-side state: the signed-in user, the profile bar model and a
 * rolling cloud log. The log is kept newest-first and capped in length, and each change updates
 * CloudLog and then raises OnCloudLogChanged so that bound views can refresh.
 */
using Newtonsoft.Json;
using PocketGameDeveloper.src.Cloud;
using PocketGameDeveloper.src.UI.Screens.GameCreation;
using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra.Engine.Systems;
using CaldaTra.Threading;
using System;
using System.Collections.Generic;
using System.Text;

namespace PocketGameDeveloper.src.UI.Screens.Arcade
{
    public class ArcadeModel
    {
        private StringBuilder cloudLogBuilder;
        private ISystemProvider systemProvider;
        private IThreadingSyncSystem threadSystem;

        public string CloudLog { get; private set; }
        public CaldaTra.Extended.Cloud.Common.UserInfo LoggedInUser { get; private set; }

        public event EventHandler OnLoggedInUserChanged;
        public event EventHandler OnCloudLogChanged;

        public ProfileBarModel ProfileModel { get; set; }

        public ArcadeModel(ProfileBarModel profilemodel, ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            // Backs CloudLog. New entries are inserted at the front, so the oldest text is at the
            // end, where trimming cuts.
            this.cloudLogBuilder = new StringBuilder();
            this.CloudLog = String.Empty;
            this.ProfileModel = profilemodel;
            this.threadSystem = systemProvider.GetSystem<IThreadingSyncSystem>();
        }

        public void Login()
        {
            return;
        }

        public void Logout()
        {
            systemProvider.GetSystem<CaldaTra.Engine.ILogSystem>().LogCritical("NOT LOGGING OUT CAUSE DISABLED");
        }

        /// <summary>
        /// Prepends s and then keeps only the first 512 characters. For example, a 500-character
        /// log plus a 20-character entry reaches 520 and is cut back to 512, which drops the oldest
        /// 8 characters. CloudLog is refreshed before the event fires, and the event is sent with
        /// null args.
        /// </summary>
        public void AddCloudLog(string s)
        {
            int textMax = 512;
            cloudLogBuilder.Insert(0, s);

            //Lets cap the length
            if(cloudLogBuilder.Length >= textMax)
            {
                cloudLogBuilder.Remove(textMax, cloudLogBuilder.Length - textMax);
            }

            CloudLog = cloudLogBuilder.ToString();
            if(OnCloudLogChanged != null) OnCloudLogChanged(this, null);
        }

    }
}
