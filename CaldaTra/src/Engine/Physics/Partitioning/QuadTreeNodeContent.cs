/*
 * Wraps a stored item together with the quad-tree node that currently holds it; OwningNode is
 * repointed when a node is copied during expansion.
 */
using System.Text.Json.Serialization;
using ProtoBuf;

namespace CaldaTra.Engine.Physics.Partitioning
{
	public class QuadTreeNodeContent<T> where T : IQuadTreeContent
	{
		public T Content { get; private set; }
		public QuadTreeNode<T> OwningNode { get; internal set; }

		public QuadTreeNodeContent(T content, QuadTreeNode<T> owningNode)
		{
			Content = content;
			OwningNode = owningNode;
		}

	}
}
