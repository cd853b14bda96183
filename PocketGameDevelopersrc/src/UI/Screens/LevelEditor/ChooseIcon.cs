using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;

namespace PocketGameDeveloper.src.UI.Screens.LevelEditor
{
    /// <summary>
    /// Game icon picker: shows the level as the editor draws it; "Use as Icon" returns that picture
    /// (a Texture2D) as the result of the opening intent, the close button returns nothing.
    /// </summary>
    public class ChooseIcon : UIControl
    {
        private LevelEditorVM levelModel;

        private TransitionIntent sourceIntent;

        public ChooseIcon(LevelEditorVM levelModel, ISystemProvider systemProvider, ISystemProvider loadedGameEngine) : base(systemProvider)
        {
            this.levelModel = levelModel;
            this.UIStyleVariant = 1;

            TextBlock title = new TextBlock(systemProvider);
            title.Text = "Use the level as the icon of your game?";
            title.Y = 0.02f;
            title.Height = 0.1f;
            title.TextHorizontalJustification = HorizontalAlignment.Center;
            this.AddChild(title);

            // The preview shows the level model's render target, so it reflects what the editor
            // has drawn into it.
            ImagePanel preview = new ImagePanel(levelModel.RenderTargetTexture, systemProvider);
            preview.X = 0.2f;
            preview.Y = 0.15f;
            preview.Width = 0.6f;
            preview.Height = 0.6f;
            this.AddChild(preview);

            Button useButton = new Button(systemProvider);
            useButton.X = 0.35f;
            useButton.Y = 0.8f;
            useButton.Width = 0.3f;
            useButton.Height = 0.15f;
            useButton.UIStyleVariant = 3;
            useButton.ButtonClicked += UseButton_ButtonClicked;
            this.AddChild(useButton);

            TextBlock useText = new TextBlock(systemProvider);
            useText.Text = "Use as Icon";
            useText.TextHorizontalJustification = HorizontalAlignment.Center;
            useText.TextVerticalJustfication = VerticalAlignment.Center;
            useButton.AddChild(useText);

            this.AddChild(new ExitButton(systemProvider));
        }

        private void UseButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            // Needs the intent stored in TransitionedToWithIntent; if the screen was reached
            // without one, this throws.
            sourceIntent.IntentResult = TransitionIntentResult.Success;
            // Returns the render target's texture as it is when the button is clicked.
            sourceIntent.ResultValue = levelModel.RenderTargetTexture.Ref.Texture;
            ScreenManager.Ref.TransitionBackReturningIntent(null, null, sourceIntent);
        }

        public override void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            base.TransitionedToWithIntent(intent, screenManager);
            // Kept so the use button can fill in the result and hand it back.
            this.sourceIntent = intent;
        }
    }
}
