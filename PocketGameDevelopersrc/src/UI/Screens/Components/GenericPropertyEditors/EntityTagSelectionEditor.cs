/*
 * Builds a tag selection tile: a button whose caption binds to a TagName property and whose press
 * and click go by name to SelectEntity_Pressed and SelectEntity_Clicked on its data context. It
 * uses the same placement as the prefab and animation tiles but has no preview image.
 */
using CaldaTra.Engine;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors.Accessors;

namespace PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors
{
	public class EntityTagSelectionEditor : UIControl
	{
		public EntityTagSelectionEditor(ISystemProvider systemProvider) : base(systemProvider)
		{
			IAssetCacheSystem assets = systemProvider.GetSystem<IAssetCacheSystem>();


			var rootWrapper = new UIControl(systemProvider);
			//backing
			var rootButton = new Button(systemProvider);
			rootButton.UIStyleVariant = CaldaTra.UI.UIStyleVariant.Custom1;
			rootButton.WidthType = DimensionType.AspectConstrained;
			rootButton.Width = 0.9f;
			rootButton.Height = 0.9f;
			rootButton.Y = 0.05f;
			rootButton.X = 0.3f;
			rootButton.AddEventBinding(new SimpleEventBinding("SelectEntity_Pressed", EntityEventType.ButtonPressed.ToString(), systemProvider));
			rootButton.AddEventBinding(new SimpleEventBinding("SelectEntity_Clicked", EntityEventType.ButtonClicked.ToString(), systemProvider));
			rootWrapper.AddChild(rootButton);

			//description
			var tb_description = new TextBlock(systemProvider);
			// "TagName" is a plain string, so the data context must expose a property with exactly
			// that name for the caption to show.
			tb_description.AddBinding(new DataBinding("UITextBlockText", "TagName", systemProvider));
			tb_description.TextVerticalJustfication = VerticalAlignment.Top;
			tb_description.X = 0.05f;
			rootButton.AddChild(tb_description);

			AddChild(rootWrapper);
		}
	}
}
