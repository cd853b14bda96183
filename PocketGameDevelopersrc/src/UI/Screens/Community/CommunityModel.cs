/*
 * Loads community posts from Contentful and exposes them to a screen as a list of feed item view
 * models. Building the model records the current time as the community "last seen" setting. A
 * transition to the screen stores the screen manager and starts a fetch. Each fetched entry
 * becomes a view model inside an action registered with the threading sync system, so list
 * additions run through that system rather than on the awaiting continuation. Failures add error
 * items to the same list instead of throwing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;

using System.Net.Http; //built in to the .net c#
using System.Globalization; //built in to the .net c#
using System.Runtime; //built in to the .net c#
using Contentful.Core; //contentful library
using Contentful.Core.Search; //contentful library
using System.Diagnostics; //Debuggint
using CaldaTra.Threading;
using CaldaTra.Extended.Cloud.Common;
using CaldaTra.Extended.Cloud.Common.Authentication;

namespace PocketGameDeveloper.src.UI.Screens.Community
{
    public class CommunityModel : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        public ScreenManager ScreenManager { get; private set; }

        private ISystemProvider systemProvider;
        private NotifyingList<UpdatefeedItemViewModel> updates;
        /// <summary>
        /// Replacing the whole list raises a property change named "Updates", so bindings follow
        /// the new instance.
        /// </summary>
        public NotifyingList<UpdatefeedItemViewModel> Updates { get { return updates; } set { updates = value; NotifyPropertyChange("Updates"); } }

        private HttpClient client;
        public CommunityModel(ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            IFileSystemAccessor accessor = systemProvider.GetSystem<IFileSystemAccessor>();

            //startup stuff
            client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };//http request sender
            Updates = new NotifyingList<UpdatefeedItemViewModel>();

            // The invariant culture keeps the text the same on any device; H gives a 24-hour hour
            // without a leading zero, so 9:05 is written "9:05" and 14:05 is written "14:05".
            systemProvider.GetSystem<IFileSystemAccessor>().SetLocalSetting("communitylastseen", DateTime.Now.ToString("MM/dd/yyyy H:mm", CultureInfo.InvariantCulture));


        }

        public void ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            // The cast throws InvalidCastException if the sender is not a Button.
            Button ButtonWasPressed = (Button)sender;
            ButtonWasPressed.UIStyleVariant = 5;
        }


        //UTILS
        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            if (intent != null) //if there was a transition and that transition had a result
            {
                var result = intent.IntentResult;
            }
        }

        public void TransitionedToWithIntent(TransitionIntent intent,  ScreenManager screenmanager)
        {
            this.ScreenManager = screenmanager;

            // The feed starts loading only on this transition, after ScreenManager is set.
            getDataForUpdateCallAsync(); //load the updates feed
        }

        //MUTIONS
        public void getDataForUpdateCallAsync()
        {
            // The returned task is not awaited, so this method returns before any entries arrive.
            getDataForUpdate("0");


        }

        public async Task logUserInForData() //not used
        {
            ICloudAuthentication publicAuthenticationService = systemProvider.GetSystem<ICloudServiceSystem>().CloudAuthentication;
            CloudLoginResult loginResult = await publicAuthenticationService.GetCurrentUser(LoginBehavior.LoginGuest); //this needs to happen asynchrously

            string UserID = "missing";
            if (loginResult.WasSuccess)
            {
                // UserID is assigned inside the registered action, so the fetch starts only when
                // the threading system runs that action.
                systemProvider.GetSystem<IThreadingSyncSystem>().RegisterThreadedAction(new ThreadedActionSimpleAction(
                () =>
                    {//get the uid                    
                        UserID = loginResult.User.Uid;

                getDataForUpdate(UserID);
                    }));
            }
            else
            {
                systemProvider.GetSystem<IThreadingSyncSystem>().RegisterThreadedAction(new ThreadedActionSimpleAction(
                () =>
                {
                    // A failed login still fetches the feed, with ":)" passed in place of a user
                    // id.
                    UserID = ":)";
                    getDataForUpdate(UserID);
                }));
            }

        }

        public async Task getDataForUpdate(string UserID) //Get all the contentful data
        {
            


            try
            {

                // A new Contentful client is built on each call, sharing the one HttpClient.
                ContentfulClient contentful_client = new ContentfulClient(this.client, "CONTENTFUL_DELIVERY_API_KEY", "CONTENTFUL_PREVIEW_API_KEY", "CONTENTFUL_SPACE_ID");

                // Only entries of content type communityPost are requested; Include(1) resolves
                // linked entries one level deep, and the fields map onto Fields.
                var entries_query = new QueryBuilder<Fields>().ContentTypeIs("communityPost").Include(1);

                var entries = await contentful_client.GetEntries(entries_query);

                // Each entry gets its own action, so a failure building one item adds one error
                // item while the others still appear.
                foreach (var item in entries.ToList())
                {
                    // The icon string is copied to a local before the closure, then passed to the
                    // view model as its asset.
                    string asset = item.icon;
                    systemProvider.GetSystem<IThreadingSyncSystem>().RegisterThreadedAction(new ThreadedActionSimpleAction(
                    () =>
                    {
                        try
                        {
                            UpdatefeedItemViewModel NewUpdateItem = new UpdatefeedItemViewModel(item.title, item.description, asset, item.link, this, systemProvider); //not really an asset query rn
                            Updates.Add(NewUpdateItem);
                        }
                        catch (Exception)
                        {
                            UpdatefeedItemViewModel Update = new UpdatefeedItemViewModel("Something went wrong with this item", ":(", "charles", "", this, systemProvider); //not really an asset query rn
                            Updates.Add(Update);
                        }
                       


                    }));
                }
            }
            catch (Exception)
            {
                // Any failure building the client or running the query adds a single error item;
                // actions already registered before the exception still add their items.
                systemProvider.GetSystem<IThreadingSyncSystem>().RegisterThreadedAction(new ThreadedActionSimpleAction(
                    () =>
                    {
                        UpdatefeedItemViewModel Update = new UpdatefeedItemViewModel("Something went wrong trying to get info", ":(", "charles", "", this, systemProvider); //not really an asset query rn
                        Updates.Add(Update);
                    }));
            }



        }
           
    }

    //small json import object for parsing the contentful data
    public class Fields
    {
        /// <summary>
        /// The Contentful library fills these properties from each entry's fields, and
        /// getDataForUpdate reads them by these lowercase names.
        /// </summary>
        public string title { get; set; }
        public string description { get; set; }

        public string link { get; set; }

        public string order { get; set; }
        public string icon { get; set; }
    }
}
