/*
 * Generic popup whose factory pairs the same loading screen with a
 * NotifyingRecursiveProgressBarModel<T>, so the method's typed result comes back as the intent's
 * ResultValue on success. The constructor only forwards to the base popup. The factory always uses
 * the fullscreen layout and an intent with no source value.
 */
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets.Containers;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.ContentTypes;
using System;
using System.Threading.Tasks;

namespace CaldaTra.UI.Widgets.Complex
{
    public class NotifyingRecursiveProgressBarPopup<T> : NotifyingRecursiveProgressBarPopup
    {
        public NotifyingRecursiveProgressBarPopup(ISystemProvider systemProvider, bool fullscreen = true)
            : base(systemProvider, fullscreen){}

        public static void ConstructAndTransitionToAsyncTaskReportingPopup(int intentTransitionCode, Func<ITaskReportingContext, Task<T>> initialMethodToRun, ScreenManager screenManager, ISystemProvider systemProvider)
        {
            var model = new NotifyingRecursiveProgressBarModel<T>(screenManager, initialMethodToRun, systemProvider);
            var popup = new NotifyingRecursiveProgressBarPopup<T>(systemProvider);
            popup.DataContext = model;

            var transitionIntent = new TransitionIntent(intentTransitionCode, null);

            screenManager.TransitionToNewScreenForControl(popup, null, null, transitionIntent);
        }
    }
}
