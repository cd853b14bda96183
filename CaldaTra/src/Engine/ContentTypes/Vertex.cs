using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.ContentTypes
{
	/// <summary>
	/// Class is a stub - access the contained BaseVertex and use this as a base for Vertex<T> which contains your vertex
	/// </summary>
	public abstract class Vertex
	{
		public IVertexType BaseVertex { get; protected set; }


		/// <summary>
		/// Allows you to cast any of these classes you want to Vertex and construct an array from their passed baseVertexType
		/// </summary>
		public abstract VertexArray ConstructArray(Vertex[] Vertices, BufferUsage Usage, ISystemProvider systemProvider);
	}

	/// <summary>
	/// Represents a Vertex of type 'T'
	///		- DO NOT USE THIS CLASS IF YOU CAN AVOID IT AT ALL COST - It is meant to be an intermediate step between an ordinary VertexBuffer and VertexArray, or translate a vertex array into something managable
	/// </summary>
	public class Vertex<T> : Vertex where T : struct, IVertexType
	{
		public T VertexData
		{
			get;
			set;
		}

		public Vertex(T Data)
		{
			VertexData = Data;
			// T is a struct, so this cast boxes a copy; later changes to VertexData do not reach
			// BaseVertex.
			BaseVertex = (IVertexType)Data;// try casting it to an IVertexType
		}

		public override VertexArray ConstructArray(Vertex[] Vertices, BufferUsage Usage, ISystemProvider systemProvider)
		{
			Vertex<T>[] newVertices = new Vertex<T>[Vertices.Length];
			for (int i = 0; i < newVertices.Length; i++)
			{
				// Every element must really be a Vertex<T> of this same T, or the cast throws
				// InvalidCastException.
				newVertices[i] = (Vertex<T>)Vertices[i];
			}
			return new VertexArray<T>(newVertices, Usage, systemProvider);
		}

		public static VertexArray<T> ConstructFromRawVertices(T[] verts, BufferUsage bufferUsage, ISystemProvider systemProvider)
		{
			// One wrapper per raw vertex, in order, so index i of the result matches verts[i].
			Vertex<T>[] rawVertices = new Vertex<T>[verts.Length];
			for (int i = 0; i < rawVertices.Length; i++)
			{
				rawVertices[i] = new Vertex<T>(verts[i]);
			}

			return new VertexArray<T>(rawVertices, bufferUsage, systemProvider);
		}
	}
}
