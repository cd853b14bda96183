using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.AssetManagement;
using CaldaTra.Engine.Systems;
using System;

namespace CaldaTra.Engine.ContentTypes
{
	/// <summary>
	/// Represent an array of vertices used to draw primitives, will hold pretty much anything you need it to
	/// </summary>
	public abstract class VertexArray : ILoadable
	{
		/// <summary>
		/// The buffer on the GPU
		/// </summary>
		public VertexBuffer Buffer { get; protected set; }
		/// <summary>
		/// Vertex components in a typeless array, use this most of the time
		/// </summary>
		public Vertex[] Vertices { get; protected set; }
		/// <summary>
		/// Buffer data
		/// </summary>
		public BufferUsage BufferUsage { get; protected set; }
		/// <summary>
		/// Number of vertices
		/// </summary>
		public int VertexCount { get; protected set; }
		/// <summary>
		/// Has this Vertex Array been loaded?
		/// </summary>
		public bool HasLoaded { get; protected set; }

		/// <summary>
		/// Called when the object is loaded
		/// </summary>
		public event EventHandler ObjectLoaded;
		/// <summary>
		/// Called when the object is unloaded
		/// </summary>
		public event EventHandler ObjectUnloaded;

		/// <summary>
		/// Constructs a Vertex Array from an existing buffer
		/// NOTE: Currently only some Vertex Types are supported - if the vertex type is unsupported, this will return null
		/// </summary>
		public static VertexArray VertexArrayFromBuffer(VertexBuffer Buffer, ISystemProvider systemProvider)
		{
			// Dispatch is by exact declaration match, so a buffer whose layout equals one of these
			// five built-in types is wrapped even if it came from a custom struct with the same
			// elements.
			VertexDeclaration decl = Buffer.VertexDeclaration;
			if (decl.Equals(VertexPosition.VertexDeclaration))
			{
				return new VertexArray<VertexPosition>(Buffer, systemProvider);
			}
			else if (decl.Equals(VertexPositionColor.VertexDeclaration))
			{
				return new VertexArray<VertexPositionColor>(Buffer, systemProvider);
			}
			else if (decl.Equals(VertexPositionTexture.VertexDeclaration))
			{
				return new VertexArray<VertexPositionTexture>(Buffer, systemProvider);
			}
			else if (decl.Equals(VertexPositionColorTexture.VertexDeclaration))
			{
				return new VertexArray<VertexPositionColorTexture>(Buffer, systemProvider);
			}
			else if (decl.Equals(VertexPositionNormalTexture.VertexDeclaration))
			{
				return new VertexArray<VertexPositionNormalTexture>(Buffer, systemProvider);
			}

			// Any other declaration falls through here, so callers must null-check the result.
			return null;
		}

		protected void CallObjectLoaded()
		{
			// The null check avoids invoking an event with no subscribers; the handler list is
			// read twice, so a handler removed between the check and the call is a race.
			if (ObjectLoaded != null)
				ObjectLoaded(this, new EventArgs());
		}
		protected void CallObjectUnloaded()
		{
			if (ObjectUnloaded != null)
				ObjectUnloaded(this, new EventArgs());
		}

		/// <summary>
		/// Constructs a new VertexArray using the corresponding vectors for position and uv coordinates
		/// </summary>
		public static VertexArray<VertexPositionTexture> ConstructFromArrays(Vector3[] verts, Vector2[] uvs, BufferUsage bufferUsage, ISystemProvider systemProvider)
		{
			// Length comes from verts alone; a shorter uvs array throws IndexOutOfRangeException,
			// and extra uvs entries are ignored.
			VertexPositionTexture[] rawVertices = new VertexPositionTexture[verts.Length];
			for (int i = 0; i < rawVertices.Length; i++)
			{
				rawVertices[i] = new VertexPositionTexture(verts[i], uvs[i]);
			}

			// The returned array is already loaded, because the VertexArray<T> constructor calls
			// Load and so creates the GPU buffer.
			return Vertex<VertexPositionTexture>.ConstructFromRawVertices(rawVertices, bufferUsage, systemProvider);
		}
		/// <summary>
		/// Constructs a vertex array from 3 given vector arrays, the arrays must be same size
		/// </summary>
		public static VertexArray<VertexPositionColorTexture> ConstructFromArrays(Vector3[] verts, Color[] colors, Vector2[] uvs, BufferUsage bufferUsage, ISystemProvider systemProvider)
		{
			// verts sets the count; colors and uvs must each be at least this long or the loop
			// throws.
			VertexPositionColorTexture[] rawVertices = new VertexPositionColorTexture[verts.Length];
			for (int i = 0; i < rawVertices.Length; i++)
			{
				rawVertices[i] = new VertexPositionColorTexture(verts[i], colors[i], uvs[i]);
			}

			return Vertex<VertexPositionColorTexture>.ConstructFromRawVertices(rawVertices, bufferUsage, systemProvider);
		}

		public abstract void Load(ISystemProvider systemProvider);
		public abstract void Unload(ISystemProvider systemProvider);
	}

	/// <summary>
	/// Represents an array of vertices used in drawing primitives, usually use this for advanced geometry
	/// </summary>
	public class VertexArray<T> : VertexArray where T : struct, IVertexType
	{
		/// <summary>
		/// Value copies of each vertex, kept in order for uploading; edits made through
		/// VerticesTyped later are not reflected here.
		/// </summary>
		private T[] _nativeVertices;
		/// <summary>
		/// Vertex components given to this object in a strongly typed struct array, use this most of the time right now if you want to use vertex structs
		/// Shares memory with VerticesTyped
		/// </summary>
		private Vertex<T>[] _verticesTyped;
		public Vertex<T>[] VerticesTyped
		{
			get
			{
				return _verticesTyped;
			}
		}

		private ILogSystem Log;

		/// <summary>
		/// Constructs a Vertex Array from an existing buffer assumed to be loaded
		/// </summary>
		public VertexArray(VertexBuffer Buffer, ISystemProvider systemProvider)
		{
			Log = systemProvider.GetSystem<ILogSystem>();

			BufferUsage = Buffer.BufferUsage;
			// The array is sized to the buffer's vertex count so GetData fills the whole buffer in
			// one read.
			_nativeVertices = new T[Buffer.VertexCount];
			Buffer.GetData(_nativeVertices);

			_verticesTyped = new Vertex<T>[Buffer.VertexCount];
			for (int i = 0; i < _nativeVertices.Length; i++)
			{
				_verticesTyped[i] = new Vertex<T>(_nativeVertices[i]);
			}

			// Upcast so the untyped Vertices property points at the same array object as
			// VerticesTyped.
			Vertex[] remap = _verticesTyped;
			Vertices = remap;
			VertexCount = _nativeVertices.Length;

			// Load creates a fresh GPU buffer from the read-back data, so this object does not
			// keep or own the Buffer passed in.
			Load(systemProvider);
		}
		/// <summary>
		/// Constructs a VertexArray from an existing type that implements IVertexType - NOTE, you MUST pass a vertex type struct to T - you cannot pass an array type here!
		/// </summary>
		public VertexArray(Vertex<T>[] Vertices, BufferUsage BufferUsage, ISystemProvider systemProvider)
		{
			Log = systemProvider.GetSystem<ILogSystem>();

			this.BufferUsage = BufferUsage;

			// The caller's array is stored by reference, so later writes to it through
			// VerticesTyped are shared with that caller.
			_verticesTyped = Vertices;
			_nativeVertices = new T[Vertices.Length];
			for (int i = 0; i < _verticesTyped.Length; i++)
			{
				_nativeVertices[i] = _verticesTyped[i].VertexData;
			}

			Vertex[] remap = _verticesTyped;
			this.Vertices = remap;
			VertexCount = _nativeVertices.Length;

			// Each construction uploads immediately; a second Load call replaces Buffer without
			// disposing the old one.
			Load(systemProvider);
		}

		public override void Load(ISystemProvider systemProvider)
		{
			//the asset factory must be loaded
			Buffer = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<NativeAssetFactory>()
				.CreateVertexBuffer(_nativeVertices, VertexCount, BufferUsage);
			// HasLoaded is set before the event is raised so handlers see the loaded state.
			HasLoaded = true;
			CallObjectLoaded();
		}
		public override void Unload(ISystemProvider systemProvider)
		{
			Log.LogError("I HAVE NO IDEA WHAT THIS SHOULD DO! AAAAAH!");
			// Buffer is nulled after disposal so a repeated Unload does not dispose twice.
			if (Buffer != null)
			{
				Buffer.Dispose();
				Buffer = null;
			}

			HasLoaded = false;
			CallObjectUnloaded();
		}
	}

}
