/*
 * Builds a popup that lists the data context's AllPrefabs as a grid of square buttons, each with a
 * preview and a name bound to the item's SelectionTitle. The popup sets itself as the flow panel's
 * item template, so ConstructForData builds the control for each item. Each item's dummyfornull
 * flag picks the entry kind: a full entry with an animated preview, or a placeholder entry with a
 * static background image. Both kinds of entry bind ButtonClicked to a handler named Select, so
 * choosing either one goes through the same path on the item's data context.
 */
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.LevelEditor;
using PocketGameDeveloper.src.UI.Screens.Modules;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens
{
    public class AllEntityPickerPopup : UIControl, IUITemplateSelector
    {
        public AllEntityPickerPopup(ISystemProvider systemProvider) : base(systemProvider)
        {
            ConstructUI();
        }

        private void ConstructUI()
        {
            UIStyleVariant = 1;
            BackgroundSkinColor = new Color(230, 230, 230);
            TextBlock Title = new TextBlock(systemProvider);
            // X 0.25 with width 0.5 centres the title, so it spans 0.25 to 0.75 of the popup's
            // width.
            Title.X = 0.25f;
            Title.Y = 0.01f;
            Title.AddBinding(new DataBinding("UITextBlockText", "SelectionTitle", systemProvider));
            Title.Width = 0.5f;
            AddChild(Title);

            ScrollPanel SelectList = new ScrollPanel(systemProvider);
            SelectList.VerticalScrollEnabled = true;
            SelectList.Y = 0.1f;
            SelectList.X = 0.05f;
            AddChild(SelectList);

            FlowPanel Flow = new FlowPanel(systemProvider);
            // INHERIT makes the flow panel take its height from the scroll panel that holds it.
            Flow.HeightType = DimensionType.INHERIT;
            Flow.VerticalFlowSpacing = .01f;
            Flow.HorizontalFlowSpacing = .01f;

            // The entries come from the data context's AllPrefabs collection, one built control
            // per item.
            Flow.AddBinding(new DataBinding("ItemsSource", "AllPrefabs", systemProvider));
            Flow.ItemsSourceTemplate = this;

            SelectList.AddChild(Flow);
            ExitButton ExitButton = new ExitButton(systemProvider);
            AddChild(ExitButton);
        }



        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            // The cast throws InvalidCastException if the items source holds anything other than
            // IndividualEntityModel.
            IndividualEntityModel model = (IndividualEntityModel)dataContext;

            // Items flagged dummyfornull go to the else branch below. That branch keeps the same
            // size, style and Select binding, but shows a static image instead of an animated one.
            if (!model.dummyfornull)
            {
                Button button = new Button(systemProvider);
                SpriteAnimationAnimatedImagePanel panel = SpriteAnimationAnimatedImagePanel.ConstructPanel(systemProvider);
                panel.AddBinding(new DataBinding("SpriteAnimationAnimatedImagePanel_Animation", "AnimationToPlay", systemProvider));
                panel.Width = .70f;
                panel.Height = .60f;
                // The preview covers 0.15 to 0.85 of the width and 0.05 to 0.65 of the height, so
                // the name band at Y 0.75 sits below it without overlap.
                panel.X = 0.15f;
                panel.Y = 0.05f;

                TextBlock EntityName = new TextBlock(systemProvider);
                EntityName.AddBinding(new DataBinding("UITextBlockText", "SelectionTitle", systemProvider));

                EntityName.Y = .75f;
                EntityName.X = .05f;
                EntityName.Width = .9f;
                EntityName.Height = .2f;
                button.AddChild(EntityName);
                button.AddChild(panel);
                button.Width = .25f;
                button.Height = .25f;
                button.UIStyleVariant = 3;

                // The placeholder branch binds the same handler name, so the code that handles a
                // click does not depend on which kind of entry was built.
                button.AddEventBinding(new SimpleEventBinding("Select", "ButtonClicked", systemProvider));
                return button;
            }
            else
            {
                Button button = new Button(systemProvider);
                button.Width = .25f;
                button.Height = .25f;
                button.UIStyleVariant = 3;
                button.AddEventBinding(new SimpleEventBinding("Select", "ButtonClicked", systemProvider));
                TextBlock MainText = new TextBlock(systemProvider);
                MainText.AddBinding(new DataBinding("UITextBlockText", "SelectionTitle", systemProvider));

                MainText.Y = .75f;
                MainText.X = .05f;
                MainText.Width = .9f;
                MainText.Height = .2f;
                MainText.TextHorizontalJustification = HorizontalAlignment.Center;
                button.AddChild(MainText);

                // The placeholder image comes from the editor's own asset cache by its special
                // name, not from any entity, so every placeholder entry shows the same picture.
                ObjectHandle<SpriteImage> spriteHandle = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("profile_background");

                SpriteImagePanel Empty = new SpriteImagePanel(spriteHandle, systemProvider);
                Empty.Width = .7f;
                Empty.Height = .6f;
                Empty.X = 0.15f;
                Empty.Y = 0.05f;
                button.AddChild(Empty);
                return button;
            }
        }
    }
}
