/*
 * Builds the opening screen's widget tree in the constructor: a profile bar, a vertical stack with
 * two large buttons, and a top row with the News and Tutorials buttons and a social-buttons strip.
 * The buttons hold no click logic. Each gets SimpleEventBinding pairs that tie a widget event
 * ("ButtonPressed", "ButtonClicked") to a handler name, and those names match the public handlers
 * on OpeningScreenModel. The News icon has no fixed image. It is data-bound to the model's
 * CommunityImage, so it changes once the model's background check picks the plain or "new" icon.
 */
using PocketGameDeveloper.src.UI.Screens.Community;
using PocketGameDeveloper.src.UI.Screens.Components.Styles;
using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using CaldaTra.Threading;
using CaldaTra.Engine.Properties.Animation;
using System.Net.Http;
using CaldaTra.Structures;
using Contentful.Core;
using Contentful.Core.Search;
using Newtonsoft.Json;
using PocketGameDeveloper.src.UI.Screens.GameEditor;
using CaldaTra.Platform;
using Microsoft.Xna.Framework;

namespace PocketGameDeveloper.src.UI.Screens.GameCreation
{
    public class OpeningScreen : UIControl
    {
        /// <summary>
        /// Only ProfileBarModel is read from the model here. The rest of the screen reaches the
        /// model through handler names and the CommunityImage binding.
        /// </summary>
        private OpeningScreenModel model;
        private IAssetCacheSystem assetCache;
        private ObjectHandle<SpriteImage> backgroundButton_pressed;
        private ObjectHandle<SpriteImage> makeGamesTexture;
        private ObjectHandle<SpriteImage> backgroundButton;
        private ObjectHandle<SpriteImage> communityImage;

        public OpeningScreen(OpeningScreenModel model, ISystemProvider systemProvider)
            : base(systemProvider)
        {
            this.model = model;

            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            IFilePathSystem filePathSystem = systemProvider.GetSystem<IFilePathSystem>();

            // The profile bar gets its own data context, the model's ProfileBarModel, instead of
            // the opening screen model.
            ProfileBarScreen profileBar = new ProfileBarScreen(systemProvider);
            profileBar.Y = 0.01f;
            profileBar.DataContext = model.ProfileBarModel;
            this.AddChild(profileBar);

            // The Custom variant is set on the screen itself. Each button below sets its own
            // variant.
            this.UIStyleVariant = (int)StyleVariants.Custom;
            // The stack covers X from 0.05 to 0.95 and Y from 0.3 to 0.85, with 0.01 spacing
            // between its two buttons.
            StackPanel verticalStack = new StackPanel(systemProvider);
            verticalStack.Height = 0.55f;
            verticalStack.Width = 0.9f;
            verticalStack.Y = 0.3f;
            verticalStack.X = 0.05f;
            verticalStack.StackSpacing = 0.01f;
            this.AddChild(verticalStack);

            #region Make Game Section
            // While the button is held, ButtonPressed gives it the indented default style. The
            // click handler, CreateGame here, sets it back to grassGreen and white before leaving
            // the screen.
            Button button = new Button(systemProvider);
            button.Width = 0.49f;
            button.UIStyleVariant = (int)CaldaTra.UI.Widgets.Button.StyleVariants.grassGreen;
            button.AddEventBinding(new SimpleEventBinding("ButtonPressed", "ButtonPressed", systemProvider));
            button.AddEventBinding(new SimpleEventBinding("CreateGame", "ButtonClicked", systemProvider));
            verticalStack.AddChild(button);


            // The handle is kept in a field, unlike the other images, which are held only by their
            // panels.
            makeGamesTexture = assetCache.LoadAssetBySpecialName<SpriteImage>("gamesButton");

            SpriteImagePanel makeGamesImage = new SpriteImagePanel(makeGamesTexture, systemProvider);
            button.AddChild(makeGamesImage);
            #endregion

            #region Load Play Game
            // LoadArcade opens the game picker on the Downloads folder in ImportedGames mode,
            // while CreateGame opens the owned-games picker.
            Button loadFile = new Button(systemProvider);
            loadFile.Width = 0.49f;
            loadFile.UIStyleVariant = (int)CaldaTra.UI.Widgets.Button.StyleVariants.grassGreen;
            loadFile.AddEventBinding(new SimpleEventBinding("ButtonPressed", "ButtonPressed", systemProvider));
            loadFile.AddEventBinding(new SimpleEventBinding("LoadArcade", "ButtonClicked", systemProvider));
            verticalStack.AddChild(loadFile);

            ObjectHandle<SpriteImage> playGamesTexture = assetCache.LoadAssetBySpecialName<SpriteImage>("communityButtonPressed");

            SpriteImagePanel loadFileTexture = new SpriteImagePanel(playGamesTexture, systemProvider);
            loadFile.AddChild(loadFileTexture);
            #endregion

            #region Community Image

            // The top row uses two buttons of width 0.15. This one spans X 0.63 to 0.78 and the
            // tutorial button spans 0.835 to 0.985.
            Button communityButton = new Button(systemProvider);
            communityButton.Width = 0.15f;
            communityButton.Height = 0.125f;
            communityButton.X = 0.63f;
            communityButton.Y = 0.01f;
            communityButton.UIStyleVariant = (int)Button.StyleVariants.grassGreen;
            communityButton.AddEventBinding(new SimpleEventBinding("ButtonPressed", "ButtonPressed", systemProvider));
            communityButton.AddEventBinding(new SimpleEventBinding("CommunityButton_Clicked", "ButtonClicked", systemProvider));
            this.AddChild(communityButton);


            // The panel starts empty. Its SpriteImagePanelSpriteImage property follows the model's
            // CommunityImage, which the model sets to "communityButton" or "communityButtonNew"
            // through queued threaded actions.
            SpriteImagePanel communityPanel = new SpriteImagePanel(systemProvider);
            communityPanel.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "CommunityImage", systemProvider));
            communityButton.AddChild(communityPanel);
            communityPanel.Width = 0.25f;
            communityPanel.X = 0.05f;
            communityPanel.Y = 0.1f;
            communityPanel.Height = 0.8f;

            // The icon ends at X 0.30 (0.05 + 0.25), so the label starts just to its right.
            TextBlock textBlock = new TextBlock(systemProvider);
            textBlock.Text = "News!";
            textBlock.X = 0.3f;
            textBlock.Width = 0.8f;
            textBlock.TextVerticalJustfication = VerticalAlignment.Center;
            textBlock.TextHorizontalJustification = HorizontalAlignment.Center;
            communityButton.AddChild(textBlock);
            #endregion

            #region Tutorial Button

            // The tutorial button mirrors the community button's size, press binding and icon
            // layout. Its click goes to TutorialButtonClicked.
            Button tutorialButton = new Button(systemProvider);
            tutorialButton.Width = 0.15f;
            tutorialButton.Height = 0.125f;
            tutorialButton.X = 0.835f;
            tutorialButton.Y = 0.01f;
            tutorialButton.UIStyleVariant = (int)Button.StyleVariants.grassGreen;
            tutorialButton.AddEventBinding(new SimpleEventBinding("ButtonPressed", "ButtonPressed", systemProvider));
            tutorialButton.AddEventBinding(new SimpleEventBinding("TutorialButtonClicked", "ButtonClicked", systemProvider));
            this.AddChild(tutorialButton);

            // The social strip gets a fresh view model of its own rather than the opening screen
            // model.
            SocialMediaStackViewModel vm = new SocialMediaStackViewModel(systemProvider);

            SocialButtons socialButtons = new SocialButtons(systemProvider);
            socialButtons.X = 0.05f;
            socialButtons.Y = 0.01f;
            socialButtons.DataContext = vm;
            this.AddChild(socialButtons);

            // The YouTube icon uses the same geometry as the community icon, so both buttons line
            // up.
            ObjectHandle<SpriteImage> youtubeImage = assetCache.LoadAssetBySpecialName<SpriteImage>("youtube");
            SpriteImagePanel spriteImagePanel = new SpriteImagePanel(youtubeImage, systemProvider);
            spriteImagePanel.Width = 0.25f;
            spriteImagePanel.X = 0.05f;
            spriteImagePanel.Y = 0.1f;
            spriteImagePanel.Height = 0.8f;
            tutorialButton.AddChild(spriteImagePanel);

            TextBlock textBlock1 = new TextBlock(systemProvider);
            textBlock1.Text = "Tutorials  ";
            textBlock1.X = 0.3f;
            textBlock1.Width = 0.8f;
            textBlock1.TextVerticalJustfication = VerticalAlignment.Center;
            textBlock1.TextHorizontalJustification = HorizontalAlignment.Center;
            tutorialButton.AddChild(textBlock1);
            #endregion
        }
    }
}
