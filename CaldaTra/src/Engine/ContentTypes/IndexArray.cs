namespace CaldaTra.Engine.ContentTypes;

using System;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.AssetManagement;
using CaldaTra.Engine.Systems;

/// <summary>
/// One piece of the model data for a <see cref="Mesh"/>.
/// </summary>
/// <remarks>
/// A <see cref="IndexArray"/> is a contiguous list of indices which reference offsets of vertex data contained in a <see cref="VertexArray"/>.
/// This allows for superior control in how vertices are ordered in a <see cref="VertexArray"/>, and can be used to an effect for
/// buffering and performance.
/// </remarks>
public abstract class IndexArray : ILoadable
{
    public event EventHandler ObjectLoaded;
    public event EventHandler ObjectUnloaded;

    /// <summary>
    /// The raw XNA index buffer used by the GPU.
    /// </summary>
    public IndexBuffer Buffer { get; protected set; }

    public BufferUsage BufferUsage { get; protected set; }

    public IndexElementSize IndexElementSize { get; protected set; }

    public int IndexCount { get; protected set; }

    /// <inheritdoc />
    public bool HasLoaded { get; protected set; }

    /// <summary>
    /// Creates an XNA-backed, GPU-mapped index array as a new object from an existing index buffer.
    /// </summary>
    public static IndexArray IndexArrayFromBuffer(IndexBuffer Buffer, ISystemProvider systemProvider)
    {
        // Chooses the managed element type to match the buffer so GetData reads whole elements.
        if (Buffer.IndexElementSize == IndexElementSize.SixteenBits)
        {
            return new IndexArray<UInt16>(Buffer, systemProvider);
        }
        else if (Buffer.IndexElementSize == IndexElementSize.ThirtyTwoBits)
        {
            return new IndexArray<UInt32>(Buffer, systemProvider);
        }
        else
            return null;
    }


    /// <summary>
    /// Wrapper which calls the <see cref="ObjectLoaded"/> delegate.
    /// </summary>
    /// <remarks>
    /// Consumers expect to elicit the <see cref="ObjectLoaded"/> event regardless of if the object has loaded or not.
    /// Calling this, even as a hanging callback, will replay the event event if the object was previously loaded.
    /// </remarks>
    protected void CallObjectLoaded()
    {
        if (ObjectLoaded != null)
        {
            ObjectLoaded(this, new EventArgs());
        }
    }

    protected void CallObjectUnloaded()
    {
        if (ObjectUnloaded != null)
        {
            ObjectUnloaded(this, new EventArgs());
        }
    }



    /// <summary>
    /// Creates an XNA-backed, GPU-mapped index array as a new object from raw index data.
    /// </summary>
    public static IndexArray IndexArrayFromData(IndexElementSize ElementSize, uint[] Indices, BufferUsage BufferUsage, ISystemProvider systemProvider)
    {
        // The element size is taken from the caller and is not checked against the array type;
        // uint data with SixteenBits disagrees.
        return new IndexArray<UInt32>(ElementSize, Indices, BufferUsage, systemProvider);
    }

    /// <summary>
    /// Creates an XNA-backed, GPU-mapped index array as a new object from raw index data.
    /// </summary>
    public static IndexArray IndexArrayFromData(IndexElementSize ElementSize, Int16[] Indices, BufferUsage BufferUsage, ISystemProvider systemProvider)
    {
        return new IndexArray<Int16>(ElementSize, Indices, BufferUsage, systemProvider);
    }

    /// <inheritdoc />
    public abstract void Load(ISystemProvider systemProvider);

    /// <inheritdoc />
    public abstract void Unload(ISystemProvider systemProvider);
}

/// <summary>
/// Generic implementation of an index buffer allowing for some consumer-side (currently unimplemented) functionality.
/// </summary>
public class IndexArray<T> : IndexArray where T : struct
{
    private T[] _nativeIndices;

    private ILogSystem Log;

    public T[] NativeIndices
    {
        get
        {
            return _nativeIndices;
        }
    }


    public IndexArray(IndexBuffer Buffer, ISystemProvider systemProvider)
    {
        Log = systemProvider.GetSystem<ILogSystem>();
        this.BufferUsage = Buffer.BufferUsage;
        this.IndexElementSize = Buffer.IndexElementSize;
        this._nativeIndices = new T[Buffer.IndexCount];
        // Copies GPU data back to the CPU; needs a buffer whose usage allows reading.
        Buffer.GetData<T>(_nativeIndices);
        this.IndexCount = _nativeIndices.Length;
        // A new GPU buffer is created from the copy; the buffer passed in stays owned by the
        // caller.
        Load(systemProvider);
    }

    /// <summary>
    /// Creates an XNA-backed, GPU-mapped <see cref="IndexArray{IndexType}"/> object from raw index data.
    /// </summary>
    public IndexArray(IndexElementSize ElementSize, T[] Indices, BufferUsage BufferUsage, ISystemProvider systemProvider)
    {
        Log = systemProvider.GetSystem<ILogSystem>();
        this.BufferUsage = BufferUsage;
        this.IndexElementSize = ElementSize;
        this._nativeIndices = new T[Indices.Length];
        // Copies the input so later changes to the caller's array do not affect the stored
        // indices.
        Indices.CopyTo(_nativeIndices, 0);
        this.IndexCount = _nativeIndices.Length;
        Load(systemProvider);
    }

    /// <inheritdoc />
    public override void Load(ISystemProvider systemProvider)
    {
        // Calling Load again replaces Buffer without disposing the old one.
        Buffer = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<NativeAssetFactory>().CreateIndexBuffer<T>(_nativeIndices, IndexElementSize, IndexCount, BufferUsage);
        HasLoaded = true;
        CallObjectLoaded();
    }

    /// <inheritdoc />
    public override void Unload(ISystemProvider systemProvider)
    {
        Log.LogError("WHAT DOES THIS DOOO? AAH!");
        // Safe to call twice; the second call finds Buffer null and only raises the event again.
        if (Buffer != null)
        {
            Buffer.Dispose();
            Buffer = null;
        }
        HasLoaded = false;
        CallObjectUnloaded();
    }
}
