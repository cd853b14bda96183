using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using System;
using System.Collections.Generic;

namespace CaldaTra.Engine.ContentTypes;

/// <summary>
/// Represents a three-dimensional mesh and its material data required for rendering.
/// </summary>
/// <remarks>Models are typically made up of one or more <see cref="SModelMesh"/> instances, each of which has its own
/// geometry and material properties. Materials are defined within each mesh, allowing for multiple textures and properties
/// per model. To render a model, iterate through its meshes and apply the associated materials before drawing. This design provides
/// greater control over individual mesh parts during rendering.</remarks>
public partial class SModel : ISerializableReferenceAsset
{
    ISystemProvider systemProvider;
    
    public SModelMesh[] Meshes { get; private set; }

    public ulong SerializedAssetId { get; set; }
    public ISystemProvider OriginSystemProvider
    {
        get { return this.systemProvider; }
    }

    /// <summary>
    /// Meshes is stored as given; systemProvider is never set here, so OriginSystemProvider stays
    /// null for models built this way.
    /// </summary>
    internal SModel(SModelMesh[] Meshes)
    {
        this.Meshes = Meshes;
    }

    /// <summary>
    /// The meshes belong to this model alone, so they are unloaded with it.
    /// </summary>
    public void AssembleUnloadGroup(HashSet<ISerializableReferenceAsset> allToUnload)
    {
        for (int i = 0; i < Meshes.Length; i++)
        {
            allToUnload.Add(Meshes[i]);
        }
    }

    /// <summary>
    /// The meshes are held directly, not through handles.
    /// </summary>
    public void RetrieveAllHandles(List<ObjectHandle> allHandlesOwned)
    {
    }

    public void HandleAssetUnloaded()
    {
    }
}

/// <summary>
/// Represents a mesh within a 3D model, encapsulating geometry, material references, and loading state information.
/// </summary>
/// <remarks>SModelMesh provides access to mesh parts, which store the actual vertex and index data used for
/// rendering. Materials can be shared among mesh parts, and automatic resource management is performed during material
/// assignment. The class implements ISerializableReferenceAsset for serialization and ILoadable for coordinated loading
/// and unloading of its contained resources. Event handlers are notified when the mesh completes loading or
/// unloading.</remarks>
public partial class SModelMesh : ISerializableReferenceAsset, ILoadable
{
    ISystemProvider systemProvider;
    
    public List<SModelMeshPart> MeshParts { get; private set; }
    public string MeshName { get; private set; }
    public List<ObjectHandle<Material>> Materials { get; private set; }

    public ulong SerializedAssetId { get; set; }
    public ISystemProvider OriginSystemProvider
    {
        get { return this.systemProvider; }
    }

    public bool HasLoaded { get; private set; }
    public event EventHandler ObjectLoaded;
    public event EventHandler ObjectUnloaded;

    /// <summary>
    /// Each part's MaterialIndex must be a valid index into Materials, or the indexing below
    /// throws. The Materials list is kept as the given instance and is later edited in place by
    /// part Material setters.
    /// </summary>
    public SModelMesh(string MeshName, List<ObjectHandle<Material>> Materials, List<SModelMeshPart> MeshParts, ISystemProvider systemProvider)
    {
        this.MeshName = MeshName;
        this.Materials = Materials;
        this.MeshParts = MeshParts;

        this.systemProvider = systemProvider;

        for (int a = 0; a < MeshParts.Count; a++)
        {
            // parent is set before Material, because the Material setter reads parent.MeshParts
            // and parent.Materials.
            MeshParts[a].parent = this;
            MeshParts[a].Material = this.Materials[MeshParts[a].MaterialIndex];
        }
    }

    /// <summary>
    /// Parts load in list order; HasLoaded is set and ObjectLoaded raised only after every part has
    /// loaded, and a failing part leaves HasLoaded unchanged.
    /// </summary>
    public void Load(ISystemProvider systemProvider)
    {
        for (int a = 0; a < this.MeshParts.Count; a++)
        {
            this.MeshParts[a].Load(systemProvider);
        }
        
        HasLoaded = true;
        if (ObjectLoaded != null)
            ObjectLoaded(this, new EventArgs());
    }

    /// <summary>
    /// Unload does not check HasLoaded, so calling it twice unloads the parts twice and raises
    /// ObjectUnloaded twice.
    /// </summary>
    public void Unload(ISystemProvider systemProvider)
    {
        for (int a = 0; a < this.MeshParts.Count; a++)
        {
            this.MeshParts[a].Unload(systemProvider);
        }
        
        HasLoaded = false;
        if (ObjectUnloaded != null)
            ObjectUnloaded(this, new EventArgs());
    }

    /// <summary>
    /// Materials may be shared with other meshes, so they stay loaded.
    /// </summary>
    public void AssembleUnloadGroup(HashSet<ISerializableReferenceAsset> allToUnload)
    {
    }

    public void RetrieveAllHandles(List<ObjectHandle> allHandlesOwned)
    {
        allHandlesOwned.AddRange(Materials);
    }

    /// <summary>
    /// The material handles are disposed by the asset cache; nothing else is held.
    /// </summary>
    public void HandleAssetUnloaded()
    {
    }
}
    
/// <summary>
/// Represents a part of a model mesh, including its material, index data, vertex data, and rendering parameters.
/// </summary>
/// <remarks>SModelMeshPart is typically used to organize and render submeshes within a 3D model, allowing each part to
/// reference a specific material and manage its own index and vertex buffers. The class is primarily used within the
/// context of model loading, processing, and rendering, and provides access to metadata required for draw calls such as
/// start index and vertex offset. The parent mesh's material list is automatically maintained when changing the Material
/// property, ensuring proper resource management.</remarks>
public class SModelMeshPart
{
    ObjectHandle<Material> _material;
    internal SModelMesh parent;
    /// <summary>
    /// Setting the same handle does nothing. Otherwise the old material leaves the parent's
    /// Materials only if no other part still uses it, and the new one is added once. Example: parts
    /// A and B share M1; giving A M2 keeps M1 and adds M2, then giving B M2 removes M1.
    /// </summary>
    public ObjectHandle<Material> Material
    {
        get { return _material; }
        set
        {
            if (value == _material)
                return;

            // Requires parent to be set; a part not yet attached to a mesh throws here when
            // replacing a material.
            if (_material != null)
            {
                bool noneSharingAnymore = true;
                foreach(SModelMeshPart part in parent.MeshParts)
                {
                    if (part != this && part._material == _material)
                    {
                        noneSharingAnymore = false;
                        break;
                    }
                }

                if (noneSharingAnymore)
                {
                    parent.Materials.Remove(_material);
                }
            }

            _material = value;
            // A null value clears the part's material without adding anything to the list.
            if (value != null && !parent.Materials.Contains(value))
                parent.Materials.Add(value);
        }
    }
    public int NumVertices { get; set; }
    public int PrimitiveCount { get; set; }
    public int StartIndex { get; set; }
    public int VertexOffset { get; set; }
    ///<remarks>Setting MaterialIndex does not change the material referenced by this SModelMeshPart</remarks>
    public int MaterialIndex { get; private set; }
    
    IndexArray _indices;
    public IndexArray Indices { get { return _indices; } }

    VertexArray _vertices;
    public VertexArray Vertices { get { return _vertices; } }

    /// <summary>
    /// Counts and offsets are copied from the MonoGame part; its index and vertex buffers are
    /// converted into engine arrays here, not at Load.
    /// </summary>
    internal SModelMeshPart(Microsoft.Xna.Framework.Graphics.ModelMeshPart MeshPart, ISystemProvider systemProvider)
    {
        this.NumVertices = MeshPart.NumVertices;
        this.PrimitiveCount = MeshPart.PrimitiveCount;
        this.StartIndex = MeshPart.StartIndex;
        this.VertexOffset = MeshPart.VertexOffset;

        this._indices = IndexArray.IndexArrayFromBuffer(MeshPart.IndexBuffer, systemProvider);
        this._vertices = VertexArray.VertexArrayFromBuffer(MeshPart.VertexBuffer, systemProvider);
    }

    public SModelMeshPart(int NumVertices, int PrimitiveCount, int StartIndex, int VertexOffset, IndexArray Indices, VertexArray Vertices)
    {
        this.NumVertices = NumVertices;
        this.PrimitiveCount = PrimitiveCount;
        this.StartIndex = StartIndex;
        this.VertexOffset = VertexOffset;

        this._indices = Indices;
        this._vertices = Vertices;
    }

    public void Load(ISystemProvider systemProvider)
    {
        this._indices.Load(systemProvider);
        this._vertices.Load(systemProvider);
    }

    public void Unload(ISystemProvider systemProvider)
    {
        this._indices.Unload(systemProvider);
        this._vertices.Unload(systemProvider);
    }

    /// <summary>
    /// 16-bit index buffers are read as ushort and widened, so callers always get uint indices.
    /// Example: a ushort 65535 becomes the uint 65535.
    /// </summary>
    uint[] GetIndexData(IndexBuffer buffer)
    {
        uint[] indicesArray = new uint[buffer.IndexCount];

        if (buffer.IndexElementSize == IndexElementSize.ThirtyTwoBits)
        {
            buffer.GetData(indicesArray);
        }
        else
        {
            ushort[] indicesUshortArray = new ushort[buffer.IndexCount];
            buffer.GetData(indicesUshortArray);
            for (int a = 0; a < indicesArray.Length; a++)
            {
                indicesArray[a] = indicesUshortArray[a];
            }
        }

        return indicesArray;
    }
}
