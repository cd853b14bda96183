namespace CaldaTra.Engine.Entities;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Systems;
using CaldaTra.TEMP_POCKET_STUFF;

/// <summary>
/// Keeps a facing direction that is reset from a saved initial value at each level start.
/// </summary>
public class C2DTransformExtras : ComponentBase, IGameStateMessageHandler
{
    public const string PropertyNameInitialFacingDirection = "C2DTransformExtras_InitialFacingDirection";

    private PropertyMetadata<Vector2> InitialFacingDirectionMetadata;
    /// <summary>
    /// The initial direction is stored as a component property so it can be edited and serialized;
    /// FacingDirection is runtime-only.
    /// </summary>
    private Property<Vector2> InitialFacingDirectionProperty;
    /// <summary>
    /// Direction that the target will start out facing as the start of each level. (0, 1) would face north.
    /// </summary>
    public Vector2 InitialFacingDirection { get => InitialFacingDirectionProperty.Value; set => InitialFacingDirectionProperty.Value = value; }

    /// <summary>
    /// Tracks what direction the facing direction is. Intended to be used for things like timers and anything else that needs to know which direction the player is facing.
    /// </summary>
    public Vector2 FacingDirection { get; set; }

    public C2DTransformExtras(ISystemProvider systemProvider)
        : base(systemProvider) { }
    /// <summary>
    /// Chains to the base constructor first, which is expected to create the property before the
    /// setter here writes it.
    /// </summary>
    public C2DTransformExtras(Vector2 initialFacingDirection, ISystemProvider systemProvider) : this(systemProvider)
    {
        InitialFacingDirection = initialFacingDirection;
    }

    public override void InitializeProperties()
    {
        base.InitializeProperties();

        // Defaults to Vector2.UnitX, so an unset component starts facing along +X rather than
        // north.
        InitialFacingDirectionMetadata = this.CreateProperty(PropertyNameInitialFacingDirection, "category", "description", true, Vector2.UnitX);
        InitialFacingDirectionProperty = this.GetProperty(InitialFacingDirectionMetadata, false);
    }

    public void LevelStart()
    {
        // Changes made to FacingDirection during a level are discarded when the next level starts.
        FacingDirection = InitialFacingDirection;
    }

    public void LevelEnd()
    {
    }
}
