/*
 * Offsets and scales a UI control when it is drawn, keeping offset, offset type and scale as
 * properties and caching three matrices built from them. Changes to offset or scale set a dirty
 * flag and raise RenderTransformIsDirty. Each matrix getter then rebuilds all three on first read
 * through RecalculateMatrices, which first turns the offset into concrete units with
 * RemeasureOffset. InitializeProperties must run before any property is read, and
 * HandleAssetUnloaded detaches the change handlers and drops the owning control.
 */
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using System;
using Microsoft.Xna.Framework;

namespace CaldaTra.UI
{
    public class RenderTransform : BaseObject
    {
        public const string PropertyNamePositionOffset = "RenderTransformPositionOffset";
        private PropertyMetadata<Vector3> PositionOffsetMetadata;
        private Property<Vector3> PositionOffsetProperty;

        public Vector3 PositionOffset
        {
            get { return PositionOffsetProperty.Value; }
            set { PositionOffsetProperty.Value = value; }
        }

        public const string PropertyNamePositionOffsetType = "RenderTransformPositionOffsetType";
        private PropertyMetadata<RenderTransformSizingTypes> PositionOffsetTypeMetadata;
        private Property<RenderTransformSizingTypes> PositionOffsetTypeProperty;

        public RenderTransformSizingTypes PositionOffsetType
        {
            get { return PositionOffsetTypeProperty.Value; }
            set { PositionOffsetTypeProperty.Value = value; }
        }

        public const string PropertyNameScale = "RenderTransformScale";
        private PropertyMetadata<Vector3> ScaleMetadata;
        private Property<Vector3> ScaleProperty;

        public Vector3 Scale
        {
            get { return ScaleProperty.Value; }
            set { ScaleProperty.Value = value; }
        }

        /// <summary>
        /// Raised with null event arguments whenever offset or scale actually changes, before the
        /// matrices are rebuilt on the next read.
        /// </summary>
        public event EventHandler RenderTransformIsDirty;

        /// <summary>
        /// Set by the offset and scale change handlers and cleared at the end of
        /// RecalculateMatrices; the matrix getters read it to decide whether to rebuild.
        /// </summary>
        private bool matrixIsDirty;

        //this value is set during recalculations
        private Vector3 actualMeasuredOffset;

        //this is the desired center for the owning control.
        private Vector3 positionOfCenter;

        public const string PropertyNameRenderTransformMatrix = "RenderTransformMatrix";
        private PropertyMetadata<Matrix> RenderTransformMatrixMetadata;
        private Property<Matrix> RenderTransformMatrixProperty;

        public const string PropertyNameRenderTransformInvertedMatrix = "RenderTransformInvertedMatrix";
        private PropertyMetadata<Matrix> RenderTransformInvertedMatrixMetadata;
        private Property<Matrix> RenderTransformInvertedMatrixProperty;

        public Matrix RenderTransformMatrix
        {
            get
            {
                // The getter rebuilds before reading, so a value assigned through the setter lasts
                // only until the next change to offset or scale.
                if (matrixIsDirty)
                {
                    this.RecalculateMatrices();
                }
                return RenderTransformMatrixProperty.Value;
            }
            set
            {
                RenderTransformMatrixProperty.Value = value;
            }
        }

        public Matrix RenderTransformInvertedMatrix
        {
            get
            {
                if (matrixIsDirty)
                {
                    this.RecalculateMatrices();
                }
                return RenderTransformInvertedMatrixProperty.Value;
            }
            set
            {
                RenderTransformInvertedMatrixProperty.Value = value;
            }
        }

        /// <summary>
        /// Same scale and offset as RenderTransformMatrix but with Y left unflipped, held in a
        /// plain field rather than a property.
        /// </summary>
        private Matrix renderTransformUISpaceMatrix;
        public Matrix RenderTransformUISpaceMatrix
        {
            get
            {
                if (matrixIsDirty)
                {
                    this.RecalculateMatrices();
                }
                return renderTransformUISpaceMatrix;
            }
            set
            {
                renderTransformUISpaceMatrix = value;
            }
        }
        private UIControl rootControl;

        /// <summary>
        /// Leaves the owning control unset, so only the Absolute offset type can be remeasured for
        /// a transform built this way.
        /// </summary>
        public RenderTransform(ISystemProvider systemProvider)
           : base(systemProvider)
        {
            renderTransformUISpaceMatrix = Matrix.Identity;
        }

        /// <summary>
        /// The flag starts clear because the property defaults, zero offset, unit scale and
        /// identity matrices, already agree with each other.
        /// </summary>
        public RenderTransform(UIControl rootControl, ISystemProvider systemProvider)
            : base(systemProvider)
        {
            this.matrixIsDirty = false;
            this.rootControl = rootControl;
            renderTransformUISpaceMatrix = Matrix.Identity;
        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();
            PositionOffsetMetadata = this.CreateProperty(PropertyNamePositionOffset, "category", "description", true, string.Empty, Vector3.Zero);
            PositionOffsetProperty = this.GetProperty<Vector3>(PositionOffsetMetadata, false);
            RenderTransformMatrixMetadata = this.CreateProperty(PropertyNameRenderTransformMatrix, "category", "description", true, string.Empty, Matrix.Identity);
            RenderTransformMatrixProperty = this.GetProperty<Matrix>(RenderTransformMatrixMetadata, false);
            RenderTransformInvertedMatrixMetadata = this.CreateProperty(PropertyNameRenderTransformInvertedMatrix, "category", "description", true, string.Empty, Matrix.Identity);
            RenderTransformInvertedMatrixProperty = this.GetProperty<Matrix>(RenderTransformInvertedMatrixMetadata, false);
            PositionOffsetTypeMetadata = this.CreateProperty<RenderTransformSizingTypes>(PropertyNamePositionOffsetType, "category", "description", true, string.Empty, RenderTransformSizingTypes.RelativeToControl);
            PositionOffsetTypeProperty = this.GetProperty<RenderTransformSizingTypes>(PositionOffsetTypeMetadata, false);
            ScaleMetadata = this.CreateProperty(PropertyNameScale, "category", "description", true, string.Empty, Vector3.One);
            ScaleProperty = this.GetProperty<Vector3>(ScaleMetadata, false);

            // Only offset and scale changes mark the matrices dirty, through these two handlers.
            PositionOffsetProperty.PropertyChanged += PositionOffsetProperty_PropertyChanged;
            ScaleProperty.PropertyChanged += ScaleProperty_PropertyChanged;
        }

        public override void HandleAssetUnloaded()
        {
            base.HandleAssetUnloaded();
            // After unloading, the transform no longer reacts to property changes, and with
            // rootControl null only Absolute offsets can be remeasured.
            PositionOffsetProperty.PropertyChanged -= PositionOffsetProperty_PropertyChanged;
            ScaleProperty.PropertyChanged -= ScaleProperty_PropertyChanged;
            rootControl = null;
        }

        void ScaleProperty_PropertyChanged(object sender, PropertyChangedEventArgs<Vector3> e)
        {
            // Setting a value equal to the current one neither dirties the matrices nor raises the
            // event.
            if (e.OldValue == e.NewValue)
                return;
            matrixIsDirty = true;
            if (RenderTransformIsDirty != null)
                RenderTransformIsDirty(this, null);
        }

        void PositionOffsetProperty_PropertyChanged(object sender, PropertyChangedEventArgs<Vector3> e)
        {
            if (e.OldValue == e.NewValue)
                return;
            matrixIsDirty = true;
            if (RenderTransformIsDirty != null)
                RenderTransformIsDirty(this, null);
        }

        /// <summary>
        /// Converts PositionOffset into a concrete offset: Absolute uses it as is, while the
        /// relative types multiply X and Y by a reference width and height and Z by 0. For example
        /// a 200 by 100 control with offset (0.5, 0.25, 3) under RelativeToControl measures to
        /// (100, 25, 0).
        /// </summary>
        private void RemeasureOffset()
        {
            switch (PositionOffsetType)
            {
                case RenderTransformSizingTypes.Absolute:
                    actualMeasuredOffset = PositionOffset;
                    break;
                case RenderTransformSizingTypes.RelativeToControl:
                    actualMeasuredOffset = new Vector3(rootControl.ActualWidth, rootControl.ActualHeight, 0.0f) * PositionOffset;
                    break;
                case RenderTransformSizingTypes.RelativeToParent:
                    // Without a valid parent, the control's own size is used, just as for
                    // RelativeToControl.
                    if (rootControl.Parent != null && rootControl.Parent.ReferenceIsValid)
                    {
                        UIControl parent = rootControl.Parent.BaseRef as UIControl;
                        actualMeasuredOffset = new Vector3(parent.ActualWidth, parent.ActualHeight, 0.0f) * PositionOffset;
                    }
                    else
                    {
                        actualMeasuredOffset = new Vector3(rootControl.ActualWidth, rootControl.ActualHeight, 0.0f) * PositionOffset;
                    }
                    break;
                case RenderTransformSizingTypes.RelativeToScreen:
                    ScreenManager sm = rootControl.ScreenManager.Ref;
                    actualMeasuredOffset = new Vector3(sm.Width, sm.Height, 0) * PositionOffset;
                    break;
            }
        }

        private void RecalculateMatrices()
        {
            if (matrixIsDirty)
            {
                //translate onto the surface.
                RemeasureOffset();
                // XNA multiplies row vectors, so scale applies before translation; Y of the offset
                // is negated here, so a measured offset of (100, 25, 0) becomes a translation of
                // (100, -25, 0).
                this.RenderTransformMatrix = Matrix.CreateScale(this.Scale) * Matrix.CreateTranslation(actualMeasuredOffset * new Vector3(1.0f, -1.0f, 1.0f));
                this.renderTransformUISpaceMatrix = Matrix.CreateScale(this.Scale) * Matrix.CreateTranslation(actualMeasuredOffset);
                // Reverses the order: translates by the fully negated offset, then divides by the
                // scale component-wise, so scale (2, 2, 1) becomes (0.5, 0.5, 1).
                this.RenderTransformInvertedMatrix = Matrix.CreateTranslation(actualMeasuredOffset * new Vector3(-1.0f, -1.0f, -1.0f)) * Matrix.CreateScale(Vector3.One / this.Scale);
                matrixIsDirty = false;
            }
        }
    }
}
