using Microsoft.Xna.Framework;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Systems;
using CaldaTra.UI.UIRendering;


namespace CaldaTra.UI
{
    //Base class for any screen that will be displayed
    public class UIScreen : UIControl
    {
        #region Ui Screen Properties
        /// <summary>
        /// Backed by the property system rather than a field, so this getter and setter only work
        /// after InitializeProperties has created AbsoluteWidthProperty.
        /// </summary>
        public int AbsoluteWidth { get { return AbsoluteWidthProperty.Value; } set { AbsoluteWidthProperty.Value = value; } }
        public const string PropertyNameAbsoluteWidth = "UIAbsoluteWidth";
        private PropertyMetadata<int> AbsoluteWidthMetadata;
        private Property<int> AbsoluteWidthProperty;

        public int AbsoluteHeight { get { return AbsoluteHeightProperty.Value; } set { AbsoluteHeightProperty.Value = value; } }
        public const string PropertyNameAbsoluteHeight = "UIAbsoluteHeight";
        private PropertyMetadata<int> AbsoluteHeightMetadata;
        private Property<int> AbsoluteHeightProperty;

        public bool IsRenderBlocker { get { return IsRenderBlockerProperty.Value; } set { IsRenderBlockerProperty.Value = value; } }
        public const string PropertyNameIsRenderBlocker = "UIScreen_IsRenderBlocker";
        private PropertyMetadata<bool> IsRenderBlockerMetadata;
        private Property<bool> IsRenderBlockerProperty;
        #endregion

        /// <summary>
        /// Played by the ScreenManager when this screen is put on top of the stack; null plays nothing.
        /// </summary>
        public ITimeline TransitionToAnimation { get; set; }

        /// <summary>
        /// Played by the ScreenManager when this screen is closed by a transition back; null plays nothing.
        /// </summary>
        public ITimeline TransitionBackAnimation { get; set; }

        public UIScreen(ISystemProvider systemProvider) : base(systemProvider)
        {
        }

        /// <summary>
        /// Constructor that takes in the output resolution. This should pretty much always be specified
        /// </summary>
        public UIScreen(int Width, int Height, ISystemProvider systemProvider) : base(systemProvider) 
        { 
            // These setters reach the property objects, so the base constructor must already have
            // run InitializeProperties, or this would dereference an unset property.
            AbsoluteWidth = Width;
            AbsoluteHeight = Height;
        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();

            // Defaults to 0, so a screen built with the single-argument constructor measures and
            // lays out at zero size until a resolution is assigned.
            AbsoluteWidthMetadata = this.CreateProperty(PropertyNameAbsoluteWidth, "category", "description", true, "Template", 0);
            AbsoluteWidthProperty = this.GetProperty(AbsoluteWidthMetadata, false);

            AbsoluteHeightMetadata = this.CreateProperty(PropertyNameAbsoluteHeight, "category", "description", true, "Template", 0);
            AbsoluteHeightProperty = this.GetProperty(AbsoluteHeightMetadata, false);

            IsRenderBlockerMetadata = this.CreateProperty(PropertyNameIsRenderBlocker, "category", "description", true, "Template", false);
            IsRenderBlockerProperty = this.GetProperty(IsRenderBlockerMetadata, false);
        }

        protected override Vector2 HandleMeasure(Vector2 parentSize, Vector2 availableSize)
        {
            //Measure all the children against the absolute resolution
            for (int i = 0; i < Children.Count; i++)
            {
                // Children are measured against the full output resolution, never against
                // parentSize or availableSize, so the screen ignores whatever space a parent
                // offers.
                Children[i].Measure(new Vector2(AbsoluteWidth, AbsoluteHeight));
            }

            return new Vector2(AbsoluteWidth, AbsoluteHeight);
        }

        protected override void HandleLayout(Vector2 position, Vector2 size)
        {
            //Root size is always equal to Absolute size
            ActualX = 0;
            ActualY = 0;
            // Position is pinned to the origin and size to the absolute resolution whatever
            // position and size are passed in, so a 1920x1080 screen always lays out as
            // (0,0,1920,1080).
            ActualWidth = AbsoluteWidth;
            ActualHeight = AbsoluteHeight;

            // The base layout then runs with the forced rectangle, so children are arranged inside
            // the output resolution.
            base.HandleLayout(new Vector2(ActualX, ActualY), new Vector2(ActualWidth, ActualHeight));
        }
    }
}
