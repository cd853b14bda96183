/*
 * A button that, when clicked, reports a dedicated exception to the analytics system and then
 * throws it. The result is a deliberate crash in which the recorded exception is the very one that
 * propagates.
 */
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using System;

namespace PocketGameDeveloper.src.UI.Screens
{
    public class CrashMeNowButton : Button
    {
        IAnalyticsSystem analyticsSystem;

        public CrashMeNowButton(ISystemProvider systemProvider)
        :base(systemProvider)
        {
            this.analyticsSystem = systemProvider.GetSystem<IAnalyticsSystem>();
            this.ButtonClicked += CrashMeNowButton_ButtonClicked;
        }

        private void CrashMeNowButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            // Recording has to come before the throw, since nothing after the throw in this
            // handler runs.
            CrashedOnPurposeException ex = new CrashedOnPurposeException();
            this.analyticsSystem.CrashRecordException(ex);
            throw ex;
        }

        public class CrashedOnPurposeException : Exception
        {

        }
    }
}
