/*
 * Shows progress as a fill element whose size along one axis tracks the fraction CurrentProgress
 * over MaxProgress, clamped to 0 to 1. The constructor builds a container child holding a styled
 * fill child and binds the fill's style variant to FillBarStyleVariant. Changes to CurrentProgress
 * or MaxProgress recompute ProgressPercent, and data bindings push that percent into the
 * container's width or height. A change of Direction tears down the old layout bindings. It then
 * binds the growing axis and, for Left and Up, an offset that keeps the fill anchored at the far
 * edge.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using Property = CaldaTra.Engine.Properties.Property;
using CaldaTra.Structures;
using CaldaTra.Graphics;

namespace CaldaTra.UI.Widgets
{
    public class ProgressBar : UIControl
    {
        #region Public Properties
        public const string PropertyNameCurrentProgress = "ProgressBar_CurrentProgress";
        private PropertyMetadata<int> CurrentProgressMetadata;
        private Property<int> CurrentProgressProperty;
        public int CurrentProgress
        {
            get
            {
                return CurrentProgressProperty.Value;
            }
            set
            {
                CurrentProgressProperty.Value = value;
            }
        }

        /// <summary>
        /// Defaults to 100; a value of 0 forces ProgressPercent to 0 rather than dividing.
        /// </summary>
        public const string PropertyNameMaxProgress = "ProgressBar_MaxProgress";
        private PropertyMetadata<int> MaxProgressMetadata;
        private Property<int> MaxProgressProperty;
        public int MaxProgress
        {
            get
            {
                return MaxProgressProperty.Value;
            }
            set
            {
                MaxProgressProperty.Value = value;
            }
        }

        public const string PropertyNameDirection = "ProgressBar_ProgressBarDirection";
        private PropertyMetadata<ProgressBarDirection> DirectionMetadata;
        private Property<ProgressBarDirection> DirectionProperty;
        public ProgressBarDirection Direction
        {
            get
            {
                return DirectionProperty.Value;
            }
            set
            {
                DirectionProperty.Value = value;
            }
        }

        public const string PropertyNameFillBarStyleVariant = "ProgressBar_FillBarStyleVariant";
        private PropertyMetadata<int> FillBarStyleVariantMetadata;
        private Property<int> FillBarStyleVariantProperty;
        public int FillBarStyleVariant
        {
            get
            {
                return FillBarStyleVariantProperty.Value;
            }
            set
            {
                FillBarStyleVariantProperty.Value = value;
            }
        }
        
        /// <summary>
        /// Derived from CurrentProgress and MaxProgress whenever either changes; it can also be set
        /// directly, and the fill bindings read it as their source.
        /// </summary>
        public const string PropertyNameProgressPercent = "ProgressBar_ProgressPercent";
        private PropertyMetadata<float> ProgressPercentMetadata;
        private Property<float> ProgressPercentProperty;

        public float ProgressPercent
        {
            get
            {
                return ProgressPercentProperty.Value;
            }
            set
            {
                ProgressPercentProperty.Value = value;
            }
        }

        #endregion Public Properties

        #region Private Fields
        //Binding handles
        DataBinding fillBarStyleVariantBinding;
        DataBinding xPosFillBinding;
        DataBinding yPosFillBinding;
        DataBinding widthFillBinding;
        DataBinding heightFillBinding;

        //Elements
        UIControl fillBarContainer;
        UIControl fillBarFill;

        Vector2 lastMeasureParentSize;
        Vector2 lastMeasureSize;
        Vector2 lastLayoutPos;
        Vector2 lastLayoutDim;

        bool hasLastLayout;
        bool hasLastMeasure;

        #endregion

        /// <summary>
        /// Holds the last clamped fraction computed; it is not reset when MaxProgress is 0.
        /// </summary>
        protected float zeroPercent { get; private set; }
        
        #region Constructor
        /// <summary>
        /// Sets the bar's UI style type, then builds the children so the fill bindings exist from
        /// construction on.
        /// </summary>
        public ProgressBar(ISystemProvider systemProvider) : base(systemProvider)
        {
            UIStyleType = 520;
            CreateUI();
        }

        private void CreateUI()
        {
            //Create fill bar object
            fillBarContainer = new UIControl(systemProvider);

            //Create background
            fillBarFill = new UIControl(systemProvider);
            fillBarFill.UIStyleType = 521;

            //binding for style variant
            fillBarStyleVariantBinding = new DataBinding(fillBarFill, PropertyNameUIStyleVariant, this, PropertyNameFillBarStyleVariant, systemProvider);
            fillBarStyleVariantBinding.Bind();

            //Add background to fill bar
            fillBarContainer.AddChild(fillBarFill);

            AddChild(fillBarContainer);

            // Applies the bindings for the Direction value current at construction; later changes
            // arrive through DirectionProperty_PropertyChanged.
            UpdateFillBarBindings();
        }
        #endregion Constructor

        #region Overrides
        public override void InitializeProperties()
        {
            base.InitializeProperties();
            CurrentProgressMetadata = CreateProperty(PropertyNameCurrentProgress, "category", "description", true, 0);
            CurrentProgressProperty = GetProperty(CurrentProgressMetadata, false);

            MaxProgressMetadata = CreateProperty(PropertyNameMaxProgress, "category", "description", true, 100);
            MaxProgressProperty = GetProperty(MaxProgressMetadata, false);

            DirectionMetadata = CreateProperty(PropertyNameDirection, "category", "description", true, ProgressBarDirection.Right);
            DirectionProperty = GetProperty(DirectionMetadata, false);

            FillBarStyleVariantMetadata = CreateProperty(PropertyNameFillBarStyleVariant, "category", "description", true, 0);
            FillBarStyleVariantProperty = GetProperty(FillBarStyleVariantMetadata, false);

            ProgressPercentMetadata = CreateProperty(PropertyNameProgressPercent, "category", "description", true, 0f);
            ProgressPercentProperty = GetProperty(ProgressPercentMetadata, false);

            // Both progress inputs feed one handler, so changing either recomputes
            // ProgressPercent; ProgressPercent itself is not watched.
            CurrentProgressProperty.BasePropertyChanged += ProgressRecalc_BasePropertyChanged;
            MaxProgressProperty.BasePropertyChanged += ProgressRecalc_BasePropertyChanged;

            DirectionProperty.PropertyChanged += DirectionProperty_PropertyChanged;
        }

        private void DirectionProperty_PropertyChanged(object sender, PropertyChangedEventArgs<ProgressBarDirection> e)
        {
            // Rebinding only on an actual change avoids tearing down and recreating identical
            // bindings.
            if(e.OldValue != e.NewValue)
            {
                UpdateFillBarBindings();
            }
        }

        private void ProgressRecalc_BasePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdatePercentFromProgressChange();
        }

        private void UpdateFillBarBindings()
        {
            // Returns early when called before CreateUI has built the container.
            if(fillBarContainer == null)
            {
                return;
            }
            
            // Old bindings are released first, so the previous direction's bindings stop driving
            // the container before new ones are made.
            if (widthFillBinding != null && widthFillBinding.IsBound)
            {
                widthFillBinding.Unbind();
                widthFillBinding = null;
            }

            if (heightFillBinding != null && heightFillBinding.IsBound)
            {
                heightFillBinding.Unbind();
                heightFillBinding = null;
            }

            if (xPosFillBinding != null && xPosFillBinding.IsBound)
            {
                xPosFillBinding.Unbind();
                xPosFillBinding = null;
            }

            if (yPosFillBinding != null && yPosFillBinding.IsBound)
            {
                yPosFillBinding.Unbind();
                yPosFillBinding = null;
            }

            // Resets the container to full size at the origin, so the axis not bound below stays
            // full and a direction switch leaves no stale offset.
            fillBarContainer.Width = 1f;
            fillBarContainer.Height = 1f;
            fillBarContainer.X = 0f;
            fillBarContainer.Y = 0f;

            switch (Direction)
            {
                // Right: width follows the percent and X stays 0, so the fill grows from the
                // origin edge.
                case ProgressBarDirection.Right:
                    {
                        widthFillBinding = new DataBinding(fillBarContainer, PropertyNameWidth, this, PropertyNameProgressPercent, systemProvider);
                        widthFillBinding.Bind();
                        break;
                    }
                // Left: X is bound through OneMinusConverter so the fill's far edge stays at 1;
                // with percent 0.3, width is 0.3 and X is 0.7, covering 0.7 to 1.0.
                case ProgressBarDirection.Left:
                    {
                        widthFillBinding = new DataBinding(fillBarContainer, PropertyNameWidth, this, PropertyNameProgressPercent, systemProvider);
                        widthFillBinding.Bind();

                        xPosFillBinding = new DataBinding(fillBarContainer, PropertyNameX, this, PropertyNameProgressPercent, systemProvider);
                        xPosFillBinding.DataConverter = new OneMinusConverter();
                        xPosFillBinding.Bind();
                        break;
                    }
                // Down: height follows the percent and Y stays 0.
                case ProgressBarDirection.Down:
                    {
                        heightFillBinding = new DataBinding(fillBarContainer, PropertyNameHeight, this, PropertyNameProgressPercent, systemProvider);
                        heightFillBinding.Bind();
                        break;
                    }
                // Up: Y is 1 minus the percent, mirroring Left, so the fill stays against the edge
                // at 1 as it grows.
                case ProgressBarDirection.Up:
                    {
                        heightFillBinding = new DataBinding(fillBarContainer, PropertyNameHeight, this, PropertyNameProgressPercent, systemProvider);
                        heightFillBinding.Bind();

                        yPosFillBinding = new DataBinding(fillBarContainer, PropertyNameY, this, PropertyNameProgressPercent, systemProvider);
                        yPosFillBinding.DataConverter = new OneMinusConverter();
                        yPosFillBinding.Bind();
                        break;
                    }
            }
        }

        public override void Update(GameTime time)
        {
            base.Update(time);
        }

        #endregion Overrides

        #region Private Methods
        private void UpdatePercentFromProgressChange()
        {
            float zero = 0f;

            // MaxProgress 0 sets the percent to 0 and returns before the division.
            if (MaxProgress == 0)
            {
                ProgressPercent = 0f;
                return;
            }

            // Float division followed by clamping to 0..1: CurrentProgress 25 of 100 gives 0.25,
            // 150 of 100 gives 1, and -10 of 100 gives 0.
            zero = (float)CurrentProgress / (float)MaxProgress;

            if (zero < 0f)
            {
                zero = 0f;
            }
            if (zero > 1f)
            {
                zero = 1f;
            }

            zeroPercent = zero;

            // Assigning ProgressPercent is what drives the fill bindings.
            ProgressPercent = zeroPercent;
        }
        #endregion Private Methods

        #region Helper Classes
        /// <summary>
        /// Maps x to 1 - x in both directions, so it is its own inverse; the unboxing casts require
        /// the value to be a boxed float, such as ProgressPercent.
        /// </summary>
        public class OneMinusConverter : IDataConverter
        {
            public OneMinusConverter()
            {

            }

            public object ConvertFromSourceToTarget(object source)
            {
                return 1f - (float)source;
            }

            public object ConvertFromTargetBackToSource(object target)
            {
                return 1f - (float)target;
            }
        }
        #endregion Helper Classes
    }
}
