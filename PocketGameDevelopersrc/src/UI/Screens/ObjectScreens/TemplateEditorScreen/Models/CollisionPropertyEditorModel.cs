/*
 * Keeps a rectangle collider's two corners in two coordinate sets at once: collider space, and a
 * UI space with the Y axis flipped. It also derives an outline box from the UI corners. Setting a
 * corner in either set converts it into the other and refreshes the box. Only changes made through
 * the UI corners and the reset are written back to the entity's collider, with the corners
 * reordered so the top-left really is left and above. The entity's first sprite animation, if it
 * has one, is held as a handle.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using System;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models
{
    public class CollisionPropertyEditorModel : BasePropertyChangeNotifier
    {
        ISystemProvider loadedGameEngine;

        public Vector2 defaultTopLeftPosition;
        public Vector2 defaultBottomRightPosition;

        ObjectHandle<SpriteAnimation> defaultSpriteAnimation;
        /// <summary>
        /// The setter releases any previous handle before requesting a new one from the asset
        /// cache, and null leaves no handle; it uses LoadedGameEngine, which must already be set.
        /// </summary>
        public SpriteAnimation DefaultSpriteAnimation { get { return defaultSpriteAnimation?.Ref; } set { if (defaultSpriteAnimation != null) defaultSpriteAnimation.DisposeHandle(); if (value != null) { defaultSpriteAnimation = LoadedGameEngine.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAnimation>(value); } else defaultSpriteAnimation = null; NotifyPropertyChange(nameof(DefaultSpriteAnimation)); } }

        /// <summary>
        /// Corner fields in collider space keep whatever order was assigned, while the collider
        /// itself receives normalized corners.
        /// </summary>
        Vector2 topLeftColliderWorldPoint;

        public Vector2 TopLeftColliderWorldPoint
        {
            get { return topLeftColliderWorldPoint; }
            set {
                topLeftColliderWorldPoint = value;
                // Both UI corners are recomputed from the current world corners, so the other
                // corner must already hold its intended value.
                UpdateUIColliderFromWorldChange();
                NotifyPropertyChange(nameof(TopLeftColliderWorldPoint)); 
            }
        }

        Vector2 bottomRightColliderWorldPoint;

        public Vector2 BottomRightColliderWorldPoint
        {
            get { return bottomRightColliderWorldPoint; }
            set
            {
                bottomRightColliderWorldPoint = value;
                UpdateUIColliderFromWorldChange();
                NotifyPropertyChange(nameof(BottomRightColliderWorldPoint));
            }
        }

        /// <summary>
        /// Corners in UI space, where Y is the negation of collider-space Y.
        /// </summary>
        Vector2 topLeftColliderUIPoint;

        public Vector2 TopLeftColliderUIPoint
        {
            get { return topLeftColliderUIPoint; }
            set
            {
                topLeftColliderUIPoint = value;
                // A UI change is the path that writes the collider, so any edit made through these
                // setters reaches the entity's collider.
                UpdateWorldColliderFromUIChange();
                NotifyPropertyChange(nameof(TopLeftColliderUIPoint));
            }
        }

        Vector2 bottomRightColliderUIPoint;

        public Vector2 BottomRightColliderUIPoint
        {
            get { return bottomRightColliderUIPoint; }
            set
            {
                bottomRightColliderUIPoint = value;
                UpdateWorldColliderFromUIChange();
                NotifyPropertyChange(nameof(BottomRightColliderUIPoint));
            }
        }

        Vector2 topLeftBoxPosition;
        public Vector2 TopLeftBoxPosition
        {
            get { return topLeftBoxPosition; }
            set
            { 
                topLeftBoxPosition = value;
                NotifyPropertyChange(nameof(TopLeftBoxPosition));
            }
        }

        float boxHeight;
        public float BoxHeight
        {
            get { return boxHeight; }
            set
            { 
                boxHeight = value;
                NotifyPropertyChange(nameof(BoxHeight));
            }
        }

        Vector3 boxScale;
        public Vector3 BoxScale
        {
            get { return boxScale; }
            set
            {
                boxScale = value;
                NotifyPropertyChange(nameof(BoxScale));
            }
        }

        ILogSystem log;
        CRectangleCollider sourceRectangleCollider;
        public ISystemProvider LoadedGameEngine { get { return loadedGameEngine; } set { loadedGameEngine = value; NotifyPropertyChange(nameof(LoadedGameEngine)); } }

        public CollisionPropertyEditorModel(ISystemProvider systemProvider, EntityBase entity, ISystemProvider loadedGameEngine)
        {
            // This is set first because the DefaultSpriteAnimation setter below asks it for the
            // asset cache.
            LoadedGameEngine = loadedGameEngine;
            // Current just grab the first one; an object without animations has none to show
            var allAnimations = loadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<SpriteAnimationTool>(entity).AllAnimationsForThisEntity();
            if (allAnimations.Count > 0)
            {
                DefaultSpriteAnimation = allAnimations[0].Ref;
            }

            // The entity must carry a CRectangleCollider component, and its Ref is used directly.
            sourceRectangleCollider = entity.GetComponent<CRectangleCollider>().Ref;
            // While the top-left is assigned, the bottom-right field is still zero, so the UI
            // points and box are briefly computed against it; the next assignment recomputes both
            // corners.
            TopLeftColliderWorldPoint = sourceRectangleCollider.TopLeft;
            BottomRightColliderWorldPoint = sourceRectangleCollider.BottomRight;
            CalculateAndUpdateOutlineBox();

            log = systemProvider.GetSystem<ILogSystem>();

            log.LogCritical("WORLD POINTS {0}-{1} UI POINTS {2} {3}", TopLeftColliderWorldPoint, BottomRightColliderWorldPoint, TopLeftColliderUIPoint, BottomRightColliderUIPoint);
        }

        /// <summary>
        /// This path never touches the collider; it writes the UI fields directly rather than
        /// through their setters, so it does not re-enter the reverse conversion.
        /// </summary>
        void UpdateUIColliderFromWorldChange()
        {
            topLeftColliderUIPoint = ConvertColliderSpaceToScreenSpace(TopLeftColliderWorldPoint);
            bottomRightColliderUIPoint = ConvertColliderSpaceToScreenSpace(BottomRightColliderWorldPoint);

            CalculateAndUpdateOutlineBox();

            NotifyPropertyChange(nameof(TopLeftColliderUIPoint));
            NotifyPropertyChange(nameof(BottomRightColliderUIPoint));
        }

        void UpdateWorldColliderFromUIChange()
        {
            // The world fields are written directly for the same reason, so the world-to-UI
            // conversion is not triggered again.
            topLeftColliderWorldPoint = ConvertScreenSpaceToColliderSpace(TopLeftColliderUIPoint);
            bottomRightColliderWorldPoint = ConvertScreenSpaceToColliderSpace(BottomRightColliderUIPoint);
            CalculateAndUpdateOutlineBox();

            // The corners are normalized before writing: left is the smaller X and right the
            // larger, and since collider Y grows upward, top is the larger Y. UI corners (0.5,
            // 0.5) and (-0.5, -0.5) give world points (0.5, -0.5) and (-0.5, 0.5), and the
            // collider gets TopLeft (-0.5, 0.5) and BottomRight (0.5, -0.5).
            float left = Math.Min(topLeftColliderWorldPoint.X, bottomRightColliderWorldPoint.X);
            float right = Math.Max(topLeftColliderWorldPoint.X, bottomRightColliderWorldPoint.X);
            float top = Math.Max(topLeftColliderWorldPoint.Y, bottomRightColliderWorldPoint.Y);
            float bottom = Math.Min(topLeftColliderWorldPoint.Y, bottomRightColliderWorldPoint.Y);

            sourceRectangleCollider.TopLeft = new Vector2(left, top);
            sourceRectangleCollider.BottomRight = new Vector2(right, bottom);

            NotifyPropertyChange(nameof(TopLeftColliderWorldPoint));
            NotifyPropertyChange(nameof(BottomRightColliderWorldPoint));
        }

        /// <summary>
        /// The net effect is (x, -y): X is mapped to [0,1] and back unchanged, while Y is flipped
        /// inside that range. For example, (-0.5, 0.5) becomes (0.25, 0.75), then (0.25, 0.25),
        /// then (-0.25, -0.25), and finally (-0.5, -0.5).
        /// </summary>
        Vector2 ConvertColliderSpaceToScreenSpace(Vector2 vec)
        {
            Vector2 newVec = vec;
            newVec += new Vector2(1f);
            newVec /= new Vector2(2f);
            newVec.Y = 1f - newVec.Y;
            newVec -= new Vector2(0.5f);
            newVec *= 2f;
            return newVec;
        }

        /// <summary>
        /// This is the exact inverse of the conversion above and is also (x, -y) overall, so a
        /// round trip returns the input up to float rounding.
        /// </summary>
        Vector2 ConvertScreenSpaceToColliderSpace(Vector2 vec)
        {
            Vector2 newVec = vec;
            newVec /= 2f;
            newVec += new Vector2(0.5f);
            newVec.Y = 1f - newVec.Y;
            newVec *= new Vector2(2f);
            newVec -= new Vector2(1f);
            return newVec;
        }

        /// <summary>
        /// The box position is the UI top-left shifted by 0.5 on both axes, and its scale is the
        /// corner difference with Z fixed at 1. The reset corners, UI (-0.5, -0.5) and (0.5, 0.5),
        /// give position (0, 0) and scale (1, 1, 1); swapped corners give a negative scale.
        /// </summary>
        void CalculateAndUpdateOutlineBox()
        {
            Vector2 topLeft = TopLeftColliderUIPoint + new Vector2(0.5f);
            Vector2 bottomRight = BottomRightColliderUIPoint - TopLeftColliderUIPoint;

            TopLeftBoxPosition = topLeft;
            BoxScale = new Vector3(bottomRight.X, bottomRight.Y, 1);

            NotifyPropertyChange(nameof(BoxHeight));
            NotifyPropertyChange(nameof(TopLeftBoxPosition));
            NotifyPropertyChange(nameof(BoxScale));
        }

        /// <summary>
        /// Restores a unit square centred on the origin. Only the top-left goes through its setter,
        /// and the bottom-right field is set directly; both conversions then run, so the UI
        /// corners, the box and the collider all end on (-0.5, 0.5) and (0.5, -0.5).
        /// </summary>
        public void resetColliderPoint(object sender, EventArgs e)
        {
            this.TopLeftColliderWorldPoint = new Vector2(-0.5f, 0.5f);
            this.bottomRightColliderWorldPoint = new Vector2(0.5f, -0.5f);
            UpdateUIColliderFromWorldChange();
            UpdateWorldColliderFromUIChange();
        }
    }
    
}
