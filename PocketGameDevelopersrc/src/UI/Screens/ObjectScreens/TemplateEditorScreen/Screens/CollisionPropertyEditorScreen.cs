/*
 * Shows a sprite animation preview for collider editing, with an orange reference square and two
 * draggable handles marking a hitbox's top-left and bottom-right corners. The constructor builds
 * the controls and binds the preview's animation to the model. The position and scale bindings
 * that tie the handles and the square to the model are attached only on the third Update call.
 * After that, the model's current corner points are stored as its defaults. The handle bindings
 * are two-way and the square's bindings one-way; the nested converter moves values between the
 * model's Vector2 points and the transform's Vector3 offsets.
 */
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.Modules;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens
{
    public class CollisionPropertyEditorScreen : UIControl
    {
        /// <summary>
        /// The handles and the reference square are kept in fields because Update attaches their
        /// bindings long after the constructor has returned.
        /// </summary>
        UIDragHandle topLeftDragHandle;
        UIDragHandle bottomRightDragHandle;
        UIControl collisionReferenceSquare;
        CollisionPropertyEditorModel model;
        IAssetCacheSystem assetCache;

        public CollisionPropertyEditorScreen(ISystemProvider systemProvider, CollisionPropertyEditorModel Model) : base(systemProvider)
        {
            this.model = Model;
            this.assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            this.HeightType = DimensionType.Relative;

            var imagePanel = CaldaTra.UI.Widgets.SpriteAnimationAnimatedImagePanel.ConstructPanel(systemProvider);
            // The target name is a binding key string, and the source is the model's
            // DefaultSpriteAnimation; the converter is built with the model's LoadedGameEngine.
            var imagePanelAnimationDataBinding = new CaldaTra.Engine.Binding.DataBinding("SpriteAnimationAnimatedImagePanel_Animation", nameof(model.DefaultSpriteAnimation), systemProvider);
            imagePanelAnimationDataBinding.DataConverter = new CaldaTra.Engine.Binding.Converters.HandleToNewHandleConverter(model.LoadedGameEngine);
            imagePanel.AddBinding(imagePanelAnimationDataBinding);
            imagePanel.Width = 0.7f;
            imagePanel.X = 0.125f;
            imagePanel.HeightType = DimensionType.Aspect;
            imagePanel.Height = 0.7f;
            imagePanel.Y = 0f;
            imagePanel.UIStyleVariant = 1;
            imagePanel.BackgroundSkinColor = Color.CornflowerBlue;

            AddChild(imagePanel);

            this.DataContext = model;

            // No size is set here: the square's offset comes from TopLeftBoxPosition and its scale
            // from BoxScale, both bound in Update.
            collisionReferenceSquare = new UIControl(systemProvider);
            // Top-left alignment makes the bound offset place the square's top-left corner rather
            // than its centre.
            collisionReferenceSquare.HorizontalAlignment = HorizontalAlignment.Left;
            collisionReferenceSquare.VerticalAlignment = VerticalAlignment.Top;
            // The square and both handles use relative offsets, so the model's points are read in
            // the same offset units for all three controls.
            collisionReferenceSquare.UIRenderTransform.PositionOffsetType = RenderTransformSizingTypes.Relative;
            collisionReferenceSquare.UIStyleVariant = 5;
            collisionReferenceSquare.BackgroundSkinColor = Color.Orange;

            imagePanel.AddChild(collisionReferenceSquare);

            topLeftDragHandle = new UIDragHandle(systemProvider);
            topLeftDragHandle.UIRenderTransform.PositionOffsetType = RenderTransformSizingTypes.Relative;
            // Width is 0.15 of the preview, and the height uses the Aspect type with the same 0.15
            // value.
            topLeftDragHandle.Width = 0.15f;
            // Both handles are centred, so the offset (from the preview's centre, as the handle
            // stores it) puts the handle's centre on the hitbox corner.
            topLeftDragHandle.HorizontalAlignment = HorizontalAlignment.Center;
            topLeftDragHandle.VerticalAlignment = VerticalAlignment.Center;
            topLeftDragHandle.HeightType = DimensionType.Aspect;
            topLeftDragHandle.Height = 0.15f;
            topLeftDragHandle.UIStyleVariant = 1;

            // Both handles load the same special-name icon and tint it orange to match the
            // reference square.
            var topLeftDragImage = assetCache.LoadAssetBySpecialName<SpriteImage>("icon_dragHandle");
            var topLeftDragImagePanel = new SpriteImagePanel(topLeftDragImage, systemProvider);
            topLeftDragImagePanel.ImageColor = Color.Orange;

            topLeftDragHandle.AddChild(topLeftDragImagePanel);

            imagePanel.AddChild(topLeftDragHandle);

            bottomRightDragHandle = new UIDragHandle(systemProvider);
            bottomRightDragHandle.UIRenderTransform.PositionOffsetType = RenderTransformSizingTypes.Relative;
            bottomRightDragHandle.Width = 0.15f;
            bottomRightDragHandle.HorizontalAlignment = HorizontalAlignment.Center;
            bottomRightDragHandle.VerticalAlignment = VerticalAlignment.Center;
            bottomRightDragHandle.HeightType = DimensionType.Aspect;
            bottomRightDragHandle.Height = 0.15f;
            bottomRightDragHandle.UIStyleVariant = 1;

            var bottomRightDragImage = assetCache.LoadAssetBySpecialName<SpriteImage>("icon_dragHandle");
            var bottomRightDragImagePanel = new SpriteImagePanel(bottomRightDragImage, systemProvider);
            bottomRightDragHandle.AddChild(bottomRightDragImagePanel);

            bottomRightDragImagePanel.ImageColor = Color.Orange;

            imagePanel.AddChild(bottomRightDragHandle);
        }

        /// <summary>
        /// Counts Update calls up to 3 and then stays at 3.
        /// </summary>
        private int updateLoopPoop = 0;

        public override void Update(GameTime time)
        {
            base.Update(time);

            // The first and second calls only count (1, 2). The third reaches 3 and attaches the
            // bindings. From the fourth call on, the test fails, so the bindings are added exactly
            // once.
            if (updateLoopPoop < 3)
            {
                updateLoopPoop++;

                if (updateLoopPoop == 3)
                {

                    // Two-way: TopLeftColliderUIPoint sets the handle's offset, and a change to
                    // the offset goes back to the model through ConvertFromTargetBackToSource.
                    var topLeftDataBinding = new CaldaTra.Engine.Binding.DataBinding("RenderTransformPositionOffset", nameof(model.TopLeftColliderUIPoint), systemProvider);
                    topLeftDataBinding.BindMode = CaldaTra.Engine.Binding.BindingMode.TwoWay;
                    topLeftDataBinding.DataConverter = new TargetVector3SourceVector2();
                    // Each render transform gets the model as its own DataContext before its
                    // bindings are added.
                    topLeftDragHandle.UIRenderTransform.DataContext = model;
                    topLeftDragHandle.UIRenderTransform.AddBinding(topLeftDataBinding);

                    var bottomRightDataBinding = new CaldaTra.Engine.Binding.DataBinding("RenderTransformPositionOffset", nameof(model.BottomRightColliderUIPoint), systemProvider);
                    bottomRightDataBinding.BindMode = CaldaTra.Engine.Binding.BindingMode.TwoWay;
                    bottomRightDataBinding.DataConverter = new TargetVector3SourceVector2();
                    bottomRightDragHandle.UIRenderTransform.DataContext = model;
                    bottomRightDragHandle.UIRenderTransform.AddBinding(bottomRightDataBinding);

                    // One-way: the square follows TopLeftBoxPosition but never writes back.
                    var positionBinding = new CaldaTra.Engine.Binding.DataBinding("RenderTransformPositionOffset", nameof(model.TopLeftBoxPosition), systemProvider);
                    positionBinding.BindMode = CaldaTra.Engine.Binding.BindingMode.OneWay;
                    positionBinding.DataConverter = new TargetVector3SourceVector2();
                    collisionReferenceSquare.UIRenderTransform.DataContext = model;
                    collisionReferenceSquare.UIRenderTransform.AddBinding(positionBinding);

                    // There is no converter, so BoxScale reaches RenderTransformScale unchanged;
                    // it uses the DataContext set on the transform just above.
                    var scaleBinding = new CaldaTra.Engine.Binding.DataBinding("RenderTransformScale", nameof(model.BoxScale), systemProvider);
                    scaleBinding.BindMode = CaldaTra.Engine.Binding.BindingMode.OneWay;
                    collisionReferenceSquare.UIRenderTransform.AddBinding(scaleBinding);

                    // These read the corner points only after the bindings exist, so the defaults
                    // hold whatever the model reports on the third frame.
                    model.defaultBottomRightPosition = model.BottomRightColliderUIPoint;
                    model.defaultTopLeftPosition = model.TopLeftColliderUIPoint;
                }
            }
        }

        /// <summary>
        /// Forward, Z is set to 0: (0.2, 0.3) becomes (0.2, 0.3, 0). Back, Z is dropped: (0.2, 0.3,
        /// 5) becomes (0.2, 0.3). Passing a null or a value of another type makes the unboxing cast
        /// throw.
        /// </summary>
        public class TargetVector3SourceVector2 : CaldaTra.Engine.Binding.Converters.IDataConverter
        {
            public object ConvertFromSourceToTarget(object source)
            {
                var sourceVector2 = (Vector2)source;
                return new Vector3(sourceVector2.X, sourceVector2.Y, 0);
            }

            public object ConvertFromTargetBackToSource(object target)
            {
                var targetVector3 = (Vector3)target;
                return new Vector2(targetVector3.X, targetVector3.Y);
            }
        }
    }
}
