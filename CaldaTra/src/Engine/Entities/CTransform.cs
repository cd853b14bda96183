using Microsoft.Xna.Framework;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CaldaTra.Engine.Entities
{

  /// <summary>
  /// This is the transformation component.  It works in a very special way.
  /// Changes to a transformation have to be made using the various methods
  /// and properties.  We cannot track direct changes to the Vector3 positions,
  /// so we have to be more picky.
  /// </summary>
  [Serializable]
  public class CTransform : ComponentBase
  {
    public const string PropertyNameRight = "Right";
    public const string PropertyNameUp = "Up";
    public const string PropertyNameForward = "Forward";

    public const string PropertyNameWorldTransformation = "WorldTransformation";
    public const string PropertyNameWorldInverseTransformation = "WorldInverseTransformation";
    public const string PropertyNameLocalTransformation = "LocalTransformation";
    public const string PropertyNameLocalInverseTransformation = "LocalInverseTransformation";

    /// <summary>
    /// The parent handle is a serialized property, so a loaded transform already knows its parent
    /// before SetParent is ever called; SetParent is what keeps the parent's Children list in step
    /// with this field.
    /// </summary>
    private Property<ObjectHandle<CTransform>> _parent;
    private Property<List<ObjectHandle<CTransform>>> _children;

    /// <summary>
    /// Both parent and children are serialized, but only the parent causes
    /// serialized references.  In other words, don't worry about serialized
    /// children, because when you serialize the parent all the reference connections
    /// with the children are maintained by the handle system!
    /// </summary>
    public ObjectHandle<CTransform> Parent
    {
      get
      {
        return _parent.Value;
      }
    }
    /// <summary>
    /// The list is created once in InitializeProperties and then only changed in place by SetParent
    /// on the child, so callers holding the list see later additions and removals.
    /// </summary>
    public List<ObjectHandle<CTransform>> Children
    {
      get
      {
        return _children.Value;
      }
    }

    /// <summary>
    /// Only the private setter can change this; nothing shown here sets it, so it keeps its default
    /// of false.
    /// </summary>
    public bool HasChanged { get; private set; }

    //Note that the alternative properties are used here, because we don't want to be exposing these
    //properties directly.  Trying to be smart with this transformation system means that deviation from
    //the known sure-way of changing the transformation with methods and/or other similiar things causes
    //the whole system to break.
    private Property<Vector3> positionProperty;
    /// <summary>
    /// Assigning a world value goes through CalculateFromGlobalChange, which derives the local
    /// values from the parent's world inverse; with no parent the local values are simply copied
    /// from the world ones.
    /// </summary>
    public Vector3 Position
    {
      get
      {
        return positionProperty.Value;
      }
      set
      {
        positionProperty.Value = value;
        //internal world-space change, we will find the changes it causes
        CalculateFromGlobalChange();
      }
    }

    private Property<Vector3> scaleProperty;
    public Vector3 Scale
    {
      get
      {
        return scaleProperty.Value;
      }
      set
      {
        scaleProperty.Value = value;
        //internal world-space change, we will find the changes it causes
        CalculateFromGlobalChange();
      }
    }

    private Property<Quaternion> rotationProperty;
    public Quaternion Rotation
    {
      get
      {
        return rotationProperty.Value;
      }
      set
      {
        rotationProperty.Value = value;
        //internal world-space change, we will find the changes it causes
        CalculateFromGlobalChange();
      }
    }

    private Property<Vector3> localPositionProperty;
    /// <summary>
    /// Assigning a local value goes through CalculateFromLocalChange, which rebuilds the local
    /// matrix first and then the world values from the parent's world matrix.
    /// </summary>
    public Vector3 LocalPosition
    {
      get
      {
        return localPositionProperty.Value;
      }
      set
      {
        localPositionProperty.Value = value;
        //inputed value internal to the local-space, let the other
        //matrix figure out the changes in the global space
        CalculateFromLocalChange(true);
      }
    }

    /// <summary>
    /// This field is public, so a direct write to its Value skips the recalculation that the
    /// LocalScale setter performs and leaves the matrices stale.
    /// </summary>
    public Property<Vector3> localScaleProperty;
    public Vector3 LocalScale
    {
      get
      {
        return localScaleProperty.Value;
      }
      set
      {
        localScaleProperty.Value = value;
        //inputed value internal to the local-space, let the other
        //matrix figure out the changes in the global space
        CalculateFromLocalChange(true);
      }
    }

    private Property<Quaternion> localRotationProperty;
    public Quaternion LocalRotation
    {
      get
      {
        return localRotationProperty.Value;
      }
      set
      {
        localRotationProperty.Value = value;
        //inputed value internal to the local-space, let the other
        //matrix figure out the changes in the global space
        CalculateFromLocalChange(true);
      }
    }

    /// <summary>
    /// The forward property represents the negative z axis through this object's transformation.
    /// </summary>
    private Property<Vector3> forwardProperty;
    /// <summary>
    /// The value is cached and only refreshed by the two Calculate methods, so it is only as
    /// current as the last change that went through a setter or method.
    /// </summary>
    public Vector3 Forward
    {
      get
      {
        return forwardProperty.Value;
      }
    }

    /// <summary>
    /// The right property represents the positive x axis through this object's transformation.
    /// </summary>
    private Property<Vector3> rightProperty;
    public Vector3 Right
    {
      get
      {
        return rightProperty.Value;
      }
    }

    /// <summary>
    /// The up property represents the positive y axis through this object's transformation.
    /// </summary>
    private Property<Vector3> upProperty;
    public Vector3 Up
    {
      get
      {
        return upProperty.Value;
      }
    }

    #region Transformations
    private Property<Matrix> localTransformationProperty;
    /// <summary>
    /// This is the transformation of the entity relative to it's parent.
    /// Note that with not parent, the local and world transformations are the same.
    /// </summary>
    public Matrix LocalTransformation
    {
      get { return localTransformationProperty.Value; }
    }

    private Property<Matrix> localInverseTransformationProperty;
    /// <summary>
    /// This is the inverted transformation of the entity relative to it's parent.
    /// Note that with not parent, the local and world transformations are the same.
    /// </summary>
    public Matrix LocalInverseTransformation
    {
      get { return localInverseTransformationProperty.Value; }
    }

    private Property<Matrix> worldTransformationProperty;
    /// <summary>
    /// This is the transformation of the entity relative to the world.
    /// This is the same as the LocalTransformation without any parenting.  It
    /// represents the complete concatenation of all parent transformations.
    /// </summary>
    public Matrix WorldTransformation
    {
      get { return worldTransformationProperty.Value; }
    }

    private Property<Matrix> worldInverseTransformationProperty;
    /// <summary>
    /// This is the inverse transformation of the entity relative to the world.
    /// This is the same as the LocalInverseTransformation without any parenting.  It
    /// represents the complete concatenation of all the INVERSED parent transformations.
    /// </summary>
    public Matrix WorldInverseTransformation
    {
      get { return worldInverseTransformationProperty.Value; }
    }
    #endregion

    #region Constructors
    public CTransform(ISystemProvider systemProvider) : this(Vector3.Zero, Quaternion.Identity, Vector3.One, systemProvider) { }
    public CTransform(Vector3 position, ISystemProvider systemProvider) : this(position, Quaternion.Identity, Vector3.One, systemProvider) { }
    /// <summary>
    /// The world and local fields are seeded with the same values because a new transform has no
    /// parent yet, so both spaces agree until SetParent is called.
    /// </summary>
    public CTransform(Vector3 position, Quaternion rotation, Vector3 scale, ISystemProvider systemProvider) : base(systemProvider)
    {
      localPositionProperty.Value = position;
      positionProperty.Value = position;
      localRotationProperty.Value = rotation;
      rotationProperty.Value = rotation;
      localScaleProperty.Value = scale;
      scaleProperty.Value = scale;

      // Passing true builds the local matrix from the values just set; without it the world matrix
      // would be derived from the identity defaults of InitializeProperties.
      CalculateFromLocalChange(true);
    }
    #endregion

    #region Textual Integration 
    public override void InitializeProperties()
    {
      base.InitializeProperties();

      _parent = GetProperty(
        CreateProperty<ObjectHandle<CTransform>>(nameof(Parent), "Transform", "This transforms parent", true, "Template", null));
      _children = GetProperty(
        CreateProperty<List<ObjectHandle<CTransform>>>(nameof(Children), "Transform", "", true, "Template", null));

      positionProperty = GetProperty(
        CreateProperty<Vector3>(nameof(Position), "Transform", "", true, "Template", Vector3.Zero));
      scaleProperty = GetProperty(
        CreateProperty<Vector3>(nameof(Scale), "Transform", "", true, "Template", Vector3.One));
      rotationProperty = GetProperty(
        CreateProperty<Quaternion>(nameof(Rotation), "Transform", "", true, "Template", Quaternion.Identity));
      localPositionProperty = GetProperty(
        CreateProperty<Vector3>(nameof(LocalPosition), "Transform", "", true, "Template", Vector3.Zero));
      localScaleProperty = GetProperty(
        CreateProperty<Vector3>(nameof(LocalScale), "Transform", "", true, "Template", Vector3.One));
      localRotationProperty = GetProperty(
        CreateProperty<Quaternion>(nameof(LocalRotation), "Transform", "", true, "Template", Quaternion.Identity));

      rightProperty = GetProperty(
        CreateProperty<Vector3>(PropertyNameRight, "Transform", "", true, "Template", Vector3.Right));
      upProperty = GetProperty(
        CreateProperty<Vector3>(PropertyNameUp, "Transform", "", true, "Template", Vector3.Up));
      forwardProperty = GetProperty(
        CreateProperty<Vector3>(PropertyNameForward, "Transform", "", true, "Template", Vector3.Forward));
      worldTransformationProperty = GetProperty(
        CreateProperty<Matrix>(PropertyNameWorldTransformation, "Transform", "", true, "Template", Matrix.Identity));
      worldInverseTransformationProperty = GetProperty(
        CreateProperty<Matrix>(PropertyNameWorldInverseTransformation, "Transform", "", true, "Template", Matrix.Identity));
      localTransformationProperty = GetProperty(
        CreateProperty<Matrix>(PropertyNameLocalTransformation, "Transform", "", true, "Template", Matrix.Identity));
      localInverseTransformationProperty = GetProperty(
        CreateProperty<Matrix>(PropertyNameLocalInverseTransformation, "Transform", "", true, "Template", Matrix.Identity));

      // Children starts empty rather than null, so SetParent and OnEntityRemoved can add to it and
      // walk it without a null check.
      _children.Value = new List<ObjectHandle<CTransform>>();
    }
    #endregion

    #region Methods
    /// <summary>
    /// The parent link is dropped first, then each child is detached so that no child keeps a world
    /// matrix built on this removed transform.
    /// </summary>
    public override void OnEntityRemoved()
    {
      base.OnEntityRemoved();
      SetParent(null);
      // SetParent(null) on a child removes that child from this list, so the list is walked from
      // the end to keep the remaining indices valid.
      for (int i = _children.Value.Count - 1; i >= 0; i--)
      {
        _children.Value[i].Ref.SetParent(null);
      }
    }

    #region Translation
    /// <summary>
    /// Forward, Right and Up are world-space directions, so each shift is added to the world
    /// Position and the move follows this object's own axes under any parent.
    /// </summary>
    public void MoveForward(float amount)
    {
      Vector3 worldSpaceShift = Forward * amount;
      Position += worldSpaceShift;
    }
    public void MoveRight(float amount)
    {
      Vector3 worldSpaceShift = Right * amount;
      Position += worldSpaceShift;
    }
    public void MoveUp(float amount)
    {
      Vector3 worldSpaceShift = Up * amount;
      Position += worldSpaceShift;
    }
    public void MoveTo(Vector3 position)
    {
      Position = position;
    }
    #endregion

    #region Rotation
    /// <summary>
    /// The zero-angle rotations about Up and Right multiply by the identity quaternion and leave
    /// the value unchanged; only the Forward axis rotation has an effect.
    /// </summary>
    public void RotateAroundZ(float angle)
    {
      // Writing to the property field directly and recalculating once at the end avoids three
      // rebuilds of the matrices that three setter calls would cause.
      this.localRotationProperty.Value *= Quaternion.CreateFromAxisAngle(Vector3.Up, 0f);
      this.localRotationProperty.Value *= Quaternion.CreateFromAxisAngle(Vector3.Right, 0f);
      this.localRotationProperty.Value *= Quaternion.CreateFromAxisAngle(Vector3.Forward, angle);
      this.CalculateFromLocalChange(true);
    }
    public void RotateAroundY(float angle)
    {
      this.localRotationProperty.Value *= Quaternion.CreateFromAxisAngle(Vector3.Up, angle);
      this.localRotationProperty.Value *= Quaternion.CreateFromAxisAngle(Vector3.Right, 0f);
      this.localRotationProperty.Value *= Quaternion.CreateFromAxisAngle(Vector3.Forward, 0f);
      this.CalculateFromLocalChange(true);
    }

    public void RotateAroundX(float angle)
    {
      this.localRotationProperty.Value *= Quaternion.CreateFromAxisAngle(Vector3.Up, 0f);
      this.localRotationProperty.Value *= Quaternion.CreateFromAxisAngle(Vector3.Right, angle);
      this.localRotationProperty.Value *= Quaternion.CreateFromAxisAngle(Vector3.Forward, 0f);
      this.CalculateFromLocalChange(true);
    }

    /// <summary>
    /// The rotation is built as yaw about Up, then pitch about Right, then roll about Forward, and
    /// replaces the world rotation instead of adding to it.
    /// </summary>
    public void SetRotation(Vector3 euler)
    {
      rotationProperty.Value = Quaternion.CreateFromAxisAngle(Vector3.Up, euler.Y);
      rotationProperty.Value *= Quaternion.CreateFromAxisAngle(Vector3.Right, euler.X);
      rotationProperty.Value *= Quaternion.CreateFromAxisAngle(Vector3.Forward, euler.Z);
      CalculateFromGlobalChange();
    }
    #endregion

    #region Scale
    public void MultiplyScale(Vector3 scale)
    {
      LocalScale *= scale;
    }

    public void SetScale(Vector3 scale)
    {
      LocalScale = scale;
    }
    #endregion

    /// <summary>
    /// The old parent link is always cleared first, so passing null or a handle whose entity has no
    /// transform leaves this transform without a parent.
    /// </summary>
    public void SetParent(ObjectHandle<CTransform> Parent)
    {
      if (this._parent.Value != null)
      {
        // Removal depends on the asset cache giving a handle that the list sees as equal to the
        // one added in an earlier call.
        this._parent.Value.Ref.Children.Remove(systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<CTransform>(this));
      }
      // Clearing the field before the early return means SetParent(null) keeps the world values
      // and copies them into the local ones.
      this._parent.Value = null;

      if (Parent == null) { CalculateFromGlobalChange(); return; }

      var entityHandle = Parent.Ref.EntityHandle;
      if (entityHandle != null)
      {
        // The parent is resolved through the given transform's entity, so the stored parent is
        // that entity's first CTransform and not the handle that was passed in.
        _parent.Value = entityHandle.Ref.Transform;
      }

      //adds as a child to the new parent - as long as it's not null
      if (this._parent.Value != null)
      {
        this._parent.Value.Ref.Children.Add(systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<CTransform>(this));
      }

      //Makes sure to recalculate all the matrices
      CalculateFromGlobalChange();
    }

    /// <summary>
    /// THREE THINGS TO REMEMBER ABOUT THIS FUNCTION
    /// 
    /// 1. This observes potential changes to local parameters and calculates the remaining world values
    /// 
    /// 2. There will be a second set of private variables that we actually pay attention to and externalize
    /// 
    /// 3. CalculateFromGlobalChange() is the alternative.  Do not simply update one set of matricies and remove the other
    /// 
    /// That's it - If that part is confusing, coming back later is all it will take - the matrices always matter - hopefully KISS.
    /// </summary>
    private void CalculateFromLocalChange(bool redoLocalMatrix)
    {
      //Parent transform with no local changes occurred - inverse opperation starts first (no recaculation needed)
      //Otherwise - local changes happened, we need to recalcualte and place in the appropriate matrices
      if (redoLocalMatrix)
      {
        //Construct a relative positional transformation matrix
        this.localTransformationProperty.Value = CalculatePositionMatrix(
          this.localRotationProperty.Value,
          this.localPositionProperty.Value,
          this.localScaleProperty.Value);

        // The inverse is only rebuilt with the local matrix; a zero scale on any axis makes the
        // matrix singular and Matrix.Invert then yields non-finite values.
        this.localInverseTransformationProperty.Value = Matrix.Invert(this.LocalTransformation);
      }

      #region Calculate World Matrix
      //So, notice here when there is no parent, we don't multiply, we simply alias local with world
      if (this._parent.Value == null)
      {
        this.worldTransformationProperty.Value = this.localTransformationProperty.Value;

        this.positionProperty.Value = this.localPositionProperty.Value;
        this.rotationProperty.Value = this.localRotationProperty.Value;
        this.scaleProperty.Value = this.localScaleProperty.Value;
      }
      //We found a parent, concatenate the local matrix with the parents world matrix
      else
      {
        // In XNA row-vector order local times parent world applies the local step first; with a
        // local position of (1,0,0) and a parent at (5,0,0), the world position is (6,0,0).
        this.worldTransformationProperty.Value = this.localTransformationProperty.Value * this._parent.Value.Ref.WorldTransformation;

        //With Children, recalculate the local space positions of the world transformation
        Vector3 newPosition;
        Quaternion newRotation;
        Vector3 newScale;
        // Decompose splits out the world scale, rotation and position so the world fields stay
        // consistent with the matrix; shear from non-uniform parent scale is lost in this step.
        this.WorldTransformation.Decompose(out newScale, out newRotation, out newPosition);
        this.positionProperty.Value = newPosition;
        this.rotationProperty.Value = newRotation;
        this.scaleProperty.Value = newScale;
      }
      #endregion
      #region Recalculation of Inverse and Vectors
      //Actually calculate the inverse and vectors
      Matrix _inverseWorldTransformation = Matrix.Invert(this.WorldTransformation);

      worldInverseTransformationProperty.Value = _inverseWorldTransformation;

      // The direction vectors come from the world matrix, the same as in CalculateFromGlobalChange.
      this.forwardProperty.Value = this.WorldTransformation.Forward;
      this.rightProperty.Value = this.WorldTransformation.Right;
      this.upProperty.Value = this.WorldTransformation.Up;
      #endregion
      foreach (var child in _children.Value) child.Ref.CalculateFromLocalChange(false);
    }

    /// <summary>
    /// THREE THINGS TO REMEMBER ABOUT THIS FUNCTION
    /// 
    /// 1. This observes potential changes to world parameters and calculates the remaining local values
    /// 
    /// 2. There is a second set of private variables that we actually pay attention to and externalize
    /// 
    /// 3. CalculateFromLocalChange() is the alternative.  Do not simply update one set of matricies and remove the other
    /// </summary>
    private void CalculateFromGlobalChange()
    {
      #region Calculate Local Matrix
      //So, notice here when there is no parent, we don't multiply, we simply alias local with world
      if (this._parent.Value == null)
      {
        //We should reflect any local changes back to this.WorldSpace___ properites
        /* Since there is no Parent in this case, WorldSpace and LocalSpace are the same.
         * For binding sake, their is only one true set of data, that being the LocalSpace ones
         * but for convienance, we duplicate the world variables to reference from the same 
         * data, therefore avoiding redundant calculations */
        if (this.localPositionProperty.Value != this.positionProperty.Value)
        {
          this.localPositionProperty.Value = this.positionProperty.Value;
        }
        if (this.localRotationProperty.Value != this.rotationProperty.Value)
        {
          this.localRotationProperty.Value = this.rotationProperty.Value;
        }
        if (this.localScaleProperty.Value != this.scaleProperty.Value)
        {
          this.localScaleProperty.Value = this.scaleProperty.Value;
        }

        //World in this case is the same as the Local transform
        this.localTransformationProperty.Value = CalculatePositionMatrix(
          this.rotationProperty.Value,
          this.positionProperty.Value,
          this.scaleProperty.Value);

        //LocalInverse = World in this case
        this.localInverseTransformationProperty.Value = Matrix.Invert(this.localTransformationProperty.Value);
        // With no parent the world and local matrices are the same value, so they are copied
        // instead of computed twice.
        this.worldTransformationProperty.Value = this.localTransformationProperty.Value;
        this.worldInverseTransformationProperty.Value = this.localInverseTransformationProperty.Value;
      }
      //We found a parent, concatenate the world matrix with the (inverse) of the parents world matrix
      else
      {
        //Local changes mean adjusting the World matrices, so, we rebuild it and use those terms
        this.worldTransformationProperty.Value = CalculatePositionMatrix(
          this.rotationProperty.Value,
          this.positionProperty.Value,
          this.scaleProperty.Value);

        this.worldInverseTransformationProperty.Value = Matrix.Invert(this.worldTransformationProperty.Value);

        //Now, using the new world-matrix (and it's inverse) to calculate this objects local transform
        this.localTransformationProperty.Value = this.worldTransformationProperty.Value * this._parent.Value.Ref.WorldInverseTransformation;
        this.localInverseTransformationProperty.Value = Matrix.Invert(this.localTransformationProperty.Value);

        Vector3 newLocalPosition;
        Quaternion newLocalRotation;
        Vector3 newLocalScale;
        this.localTransformationProperty.Value.Decompose(out newLocalScale, out newLocalRotation, out newLocalPosition);

        //Reflect these changes back into the local space 
        if (localPositionProperty.Value != newLocalPosition) { localPositionProperty.Value = newLocalPosition; }
        if (localRotationProperty.Value != newLocalRotation) { localRotationProperty.Value = newLocalRotation; }
        if (localScaleProperty.Value != newLocalScale) { localScaleProperty.Value = newLocalScale; }
      }
      #endregion
      #region Recalculation of Vectors
      //Recalculate the direction vectors from the world transformation
      Matrix _inverseWorldTransformation = this.WorldTransformation;

      forwardProperty.Value = _inverseWorldTransformation.Forward;
      rightProperty.Value = _inverseWorldTransformation.Right;
      upProperty.Value = _inverseWorldTransformation.Up;
      #endregion
      foreach (var child in _children.Value) child.Ref.CalculateFromLocalChange(false);
    }

    /// <summary>
    /// Calculates a position matrix, which means a matrix that represents the combination (multiplication) of the
    /// scale, rotation and translation matrices.
    /// </summary>
    private Matrix CalculatePositionMatrix(Quaternion rotation, Vector3 position, Vector3 scale)
    {
      // The order is scale, then rotation, then translation, because XNA matrices multiply row
      // vectors from the left; a scale of 2 and a position of (1,0,0) maps the origin to (1,0,0)
      // and the point (1,0,0) to (3,0,0).
      return Matrix.CreateScale(scale) *
        Matrix.CreateFromQuaternion(rotation) *
        Matrix.CreateTranslation(position);
    }
    #endregion

    #region Object Overrides
    /// <summary>
    /// A rich lineage descriptor
    /// </summary>
    /// <param name="depth">Indentation depth of this transform in the hierarchy</param>
    public string ToChildrenString(int depth)
    {
      var sb = new StringBuilder();
      for (int i = 0; i < depth; i++)
      {
        sb.Append("-");
      }
      // This needs EntityHandle to be set, so calling it on a transform that is not attached to an
      // entity fails.
      sb.AppendLine(EntityHandle.Ref.Name + EntityHandle.Ref.SerializedAssetId + " " + this.Position);
      for (int i = 0; i < Children.Count; i++)
      {
        // Each child's text already ends without a newline, so AppendLine adds exactly one line
        // break per child.
        sb.AppendLine(Children[i].Ref.ToChildrenString(depth + 1));
      }
      // This drops the newline after the last line, so the result can be nested by a parent's
      // AppendLine without leaving blank lines.
      sb.Length -= Environment.NewLine.Length;
      return sb.ToString();
    }
    #endregion

    public override string ToString()
    {
      // A parent whose reference no longer resolves is shown as NONE, the same as having no
      // parent.
      return $"TForm {Position} {Scale} {Rotation} P:{(Parent == null || !Parent.ReferenceIsValid ? "NONE" : Parent.SerializedReferenceId.ToString())}";
    }
  }
}
