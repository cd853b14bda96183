/*
 * Builds the editor tile for choosing an object prefab: a button whose preview shows the chosen
 * prefab's default animation and whose caption shows its short name, both bound to an
 * EntitySelectionEditorVM. Press and click go by method name to SelectEntity_Pressed and
 * SelectEntity_Clicked on that view model, which open the entity picker and receive its result.
 */
using CaldaTra.Engine;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors.Accessors;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens;
using PocketGameDeveloper.src.UI.Screens.Modules;

namespace PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors
{
	public class EntitySelectionEditor : UIControl
	{
		public EntitySelectionEditor(ISystemProvider systemProvider) : base(systemProvider)
		{
			IAssetCacheSystem assets = systemProvider.GetSystem<IAssetCacheSystem>();


			var rootWrapper = new UIControl(systemProvider);
			//backing
			var rootButton = new Button(systemProvider);
			rootButton.UIStyleVariant = CaldaTra.UI.UIStyleVariant.Custom1;
			rootButton.WidthType = DimensionType.AspectConstrained;
			rootButton.Width = 0.9f;
			rootButton.Height = 0.9f;
			// Y 0.05 with Height 0.9 centres the button vertically, leaving 0.05 above and below.
			rootButton.Y = 0.05f;
			rootButton.X = 0.3f;
			// These strings must match the view model's handler names exactly; the compiler cannot
			// check them.
			rootButton.AddEventBinding(new SimpleEventBinding("SelectEntity_Pressed", EntityEventType.ButtonPressed.ToString(), systemProvider));
			rootButton.AddEventBinding(new SimpleEventBinding("SelectEntity_Clicked", EntityEventType.ButtonClicked.ToString(), systemProvider));
			rootWrapper.AddChild(rootButton);


			var spritePanel = SpriteAnimationAnimatedImagePanel.ConstructPanel(systemProvider);
			spritePanel.Height = 0.8f;
			// The preview follows AnimationValue, which the view model derives from the prefab's
			// animator rather than the prefab handle itself, and which is null while no prefab is
			// set.
			spritePanel.AddBinding(new DataBinding("SpriteAnimationAnimatedImagePanel_Animation", nameof(EntitySelectionEditorVM.AnimationValue), systemProvider));
			spritePanel.DataBindings[0].BindMode = BindingMode.OneTime;
			spritePanel.DataBindings[0].TwoWaySyncMode = TwoWayBindingSyncMode.FromSourceToTarget;
			rootButton.AddChild(spritePanel);

			//description
			var tb_description = new TextBlock(systemProvider);
			// The caption reads AnimationNameShort, which is "Select" while the edited value holds
			// no prefab.
			tb_description.AddBinding(new DataBinding("UITextBlockText", nameof(EntitySelectionEditorVM.AnimationNameShort), systemProvider));
			tb_description.TextVerticalJustfication = VerticalAlignment.Top;
			tb_description.X = 0.05f;
			rootButton.AddChild(tb_description);

			AddChild(rootWrapper);
		}
	}
}
