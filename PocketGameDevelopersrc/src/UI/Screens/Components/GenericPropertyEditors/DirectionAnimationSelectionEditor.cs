/*
 * Builds the editor tile for choosing a sprite animation: a clickable button holding an animated
 * preview and a short caption, all driven by a DirectionAnimationSelectionVM as data context.
 * Press and click are routed by method name to that view model's SelectSprite_Pressed and
 * SelectSprite_Clicked, which open the picker, while the preview and caption read AnimationValue
 * and AnimationNameShort.
 */
using CaldaTra.Engine;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors.Accessors;
using CaldaTra.Engine.Binding;

namespace PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors
{
	public class DirectionAnimationSelectionEditor : UIControl
	{
		public DirectionAnimationSelectionEditor(ISystemProvider systemProvider) : base(systemProvider)
		{
			IAssetCacheSystem assets = systemProvider.GetSystem<IAssetCacheSystem>();


			var rootWrapper = new UIControl(systemProvider);
			//backing
			var rootButton = new Button(systemProvider);
			rootButton.UIStyleVariant = CaldaTra.UI.UIStyleVariant.Custom1;
			rootButton.WidthType = DimensionType.AspectConstrained;
			rootButton.Width = 0.9f;
			rootButton.Height = 0.9f;
			// With Height 0.9, a Y of 0.05 leaves an equal gap above and below (0.05 + 0.9 + 0.05
			// = 1).
			rootButton.Y = 0.05f;
			rootButton.X = 0.3f;
			// The first argument is the handler's method name on the data context, a plain string,
			// so renaming the view model method breaks this link without a compile error.
			rootButton.AddEventBinding(new SimpleEventBinding("SelectSprite_Pressed", EntityEventType.ButtonPressed.ToString(), systemProvider));
			rootButton.AddEventBinding(new SimpleEventBinding("SelectSprite_Clicked", EntityEventType.ButtonClicked.ToString(), systemProvider));
			rootWrapper.AddChild(rootButton);


			var spritePanel = SpriteAnimationAnimatedImagePanel.ConstructPanel(systemProvider);
			spritePanel.Height = 0.8f;
			spritePanel.AddBinding(new DataBinding("SpriteAnimationAnimatedImagePanel_Animation", nameof(DirectionAnimationSelectionVM.AnimationValue), systemProvider));
			// Index 0 relies on the binding added just above being the panel's first, so a binding
			// added earlier by ConstructPanel would shift which binding these settings reach.
			spritePanel.DataBindings[0].BindMode = BindingMode.OneTime;
			spritePanel.DataBindings[0].TwoWaySyncMode = TwoWayBindingSyncMode.FromSourceToTarget;
			rootButton.AddChild(spritePanel);

			//description
			var tb_description = new TextBlock(systemProvider);
			tb_description.AddBinding(new DataBinding("UITextBlockText", nameof(DirectionAnimationSelectionVM.AnimationNameShort), systemProvider));
			tb_description.TextVerticalJustfication = VerticalAlignment.Top;
			tb_description.X = 0.05f;
			rootButton.AddChild(tb_description);

			AddChild(rootWrapper);
		}
	}
}
