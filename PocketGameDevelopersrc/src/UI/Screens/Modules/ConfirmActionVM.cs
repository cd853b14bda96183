/*
 * View model for a confirmation screen that exposes a question string and an icon handle for
 * binding, and whose two button handlers close the screen by transitioning back. The screen
 * manager and the intent that opened the screen arrive through TransitionedToWithIntent, which
 * must run before either button handler, since both use the fields it sets. Confirming marks the
 * intent OK with result value 1 and returns it to the previous screen. Declining marks it Cancel
 * and transitions back without passing the intent.
 */
using CaldaTra;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    public class ConfirmActionVM : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        private ISystemProvider systemProvider;
        private ScreenManager ScreenManager;

        private TransitionIntent sourceIntent;

        private string question;
        public string Question
        {
            get { return question; }
            set { question = value; NotifyPropertyChange("Question"); }
        }

        private ObjectHandle<SpriteImage> affirmativeIcon;
        public ObjectHandle<SpriteImage> AffirmativeIcon
        {
            get { return affirmativeIcon; }
            set { affirmativeIcon = value; NotifyPropertyChange("AffirmativeIcon"); }
        }

        public ConfirmActionVM(string actionQuestion, string affimativeIconName, ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;

            Question = actionQuestion;
            // The icon is looked up by special name through the asset cache system during
            // construction, so the system provider must already offer IAssetCacheSystem.
            this.AffirmativeIcon = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>(affimativeIconName);
        }

        public void ConfirmDelete_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            sourceIntent.IntentResult = TransitionIntentResult.OK;
            sourceIntent.ResultValue = 1;
            ScreenManager.TransitionBackReturningIntent(null, null, sourceIntent, true);
        }

        public void DontDeleteButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            sourceIntent.IntentResult = TransitionIntentResult.Cancel;
            ScreenManager.TransitionBack(null, null, true);
        }

        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            ScreenManager = screenManager;
            sourceIntent = intent;
        }

        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {

        }
    }
}
