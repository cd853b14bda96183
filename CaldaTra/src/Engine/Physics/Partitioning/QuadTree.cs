using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Metadata;
using System.Runtime.CompilerServices;
using System.Text;
using CaldaTra.Engine.Systems;
using ProtoBuf;
using QuadTrees;

namespace CaldaTra.Engine.Physics.Partitioning
{
	/// <summary>
	/// Spatial index over T keyed by bounding box. Every stored item has exactly one wrapper in
	/// WrappedContent, and that wrapper's OwningNode lists it in both Content and ContentData.
	/// </summary>
	public class QuadTree<T> where T : IQuadTreeContent
	{
		public Dictionary<T, QuadTreeNodeContent<T>> WrappedContent;

		private ISystemProvider systemProvider;

		public QuadTreeNode<T> RootNode { get; private set; }

		/// <summary>
		/// Creates a quad tree.
		/// </summary>
		public QuadTree(ISystemProvider systemProvider)
		{
			WrappedContent = new Dictionary<T, QuadTreeNodeContent<T>>();
			// The root starts as a 2x2 box with top-left at (-1.5, 1.5), since Y grows northward.
			// Expand doubles it on demand, so no fixed world size is needed.
			RootNode = new QuadTreeNode<T>(null, new RectangleF(-1.5f, 1.5f, 2f, 2f), WrappedContent);

			this.systemProvider = systemProvider;
		}

		/// <summary>
		/// Adds content to the tree
		/// </summary>
		public void Add(T contentToAdd)
		{
			// AddToTree may replace RootNode's bounds and children through Expand, but RootNode
			// stays the same object.
			QuadTreeNodeContent<T> wrappedContentHere = RootNode.AddToTree(contentToAdd);
		}

		/// <summary>
		/// Adds a set of content to the tree.
		/// </summary>
		public void AddRange(IEnumerable<T> contentToAdd)
		{
			// Items are inserted one at a time, so a duplicate key overwrites its WrappedContent
			// entry while the earlier wrapper stays in its node.
			foreach (T content in contentToAdd)
			{
				Add(content);
			}
		}

		/// <summary>
		/// Called when updating a quad's
		/// </summary>
		public void Move(T contentMoved)
		{
			// If the item has moved outside its owning node's territory, re-insert it into the tree.
			// This automatically provides the function alongside the Subdivide()'s re-insertion system.
			QuadTreeNodeContent<T> wrappedContentBeforeMove = WrappedContent[contentMoved];
			QuadTreeNode<T> previous = wrappedContentBeforeMove.OwningNode;
			// Reinsertion happens when the box leaves the node or now fits a child. RemoveFromSelf
			// also drops the dictionary entry, which AddToTree then restores.
			if (!previous.ExclusivelyContains(contentMoved))
			{
				previous.RemoveFromSelf(wrappedContentBeforeMove);
				QuadTreeNodeContent<T> wrappedContent = RootNode.AddToTree(contentMoved);
			}
		}

		/// <summary>
		/// Fills the list with possible collisions the specified content has in the tree.
		/// </summary>
		public void GetPossibleCollisions(T toCheck, List<T> outList)
		{
			// Descendants are searched because smaller items sit below this node. Ancestors are
			// searched because larger, straddling items stay higher up. Siblings are skipped, so
			// duplicates can only come from repeated keys.
			QuadTreeNodeContent<T> wContent = WrappedContent[toCheck];

			// First use all possible content from this node DOWN to catch the stuff left out because of overlaps.
			QuadTreeNode<T> searchNode = wContent.OwningNode;

			searchNode.AllContentThisNodeAndBelow(outList);

			// Next add all content from this node UP.
			searchNode.AllContentAbove(outList);
		}

		/// <summary>
		/// Warning. Performance killer. Basically it performs a group up propagation upward, then an entire tree downward propagation to determine possibilities. Useful for anti-rekting bullets/objects that are sometimes faster than our systems.
		/// </summary>
		public void GetAllPossibleCollisionsTheStupidWayWhoEvenAreYou(T toCheck, List<T> outList)
		{
			// This throws when any ownership or placement invariant is broken, so it doubles as a
			// consistency check before the full search.
			SANITY_CHECK_AUGH();

			RectangleF bb = toCheck.BoundingBox;

			RecursiveStupidity(bb, RootNode, outList);
		}

		/// <summary>
		/// Checks the dictionary side of the invariant: the key matches its wrapper, the wrapper's
		/// node holds the key, and that node holds exactly one wrapper for it.
		/// </summary>
		private void SANITY_CHECK_AUGH()
		{
			// Process the dictionary.
			foreach (var kvp in WrappedContent)
			{
				T content = kvp.Key;

				QuadTreeNodeContent<T> wrapped = kvp.Value;

				if (!wrapped.Content.Equals(content))
				{
					throw new NotImplementedException("FFS");
				}

				QuadTreeNode<T> node = wrapped.OwningNode;

				if (!node.ContentData.Contains(content))
				{
					throw new NotImplementedException("WTF");
				}

				// Should only be equal to one.
				List<QuadTreeNodeContent<T>> contentCount = node.Content.FindAll(a => a.Content.Equals(content) && a.OwningNode.Equals(node));
				if (contentCount.Count != 1)
				{
					throw new NotImplementedException("AUGH");
				}
			}

			RECURSIVE_SANITY_IDONTKNOW(RootNode);
		}

		/// <summary>
		/// Checks the node side. Child pointers must agree with IsLeaf, wrappers must point back to
		/// this node, Content and ContentData must match one to one, every item must be held
		/// exclusively here, and children must point to this node as their parent.
		/// </summary>
		private void RECURSIVE_SANITY_IDONTKNOW(QuadTreeNode<T> curNode)
		{
			if (curNode.ChildTL != null
				|| curNode.ChildTR != null
				|| curNode.ChildBR != null
				|| curNode.ChildBL != null)
			{
				if (curNode.IsLeaf)
				{
					throw new NotImplementedException("LEAF POTS");
				}
			}

			// Sanity check content

			foreach (var content in curNode.Content)
			{
				if (!ReferenceEquals(content.OwningNode, curNode))
				{
					throw new NotImplementedException("WHOSE YOUR DADDY");
				}

				if (!curNode.ContentData.Contains(content.Content))
				{
					throw new NotImplementedException("WHO EVEN ARE YOU");
				}
			}

			foreach (var content in curNode.ContentData)
			{
				if (curNode.Content.Where(a => a.Content.Equals(content)).Count() != 1)
				{
					throw new NotImplementedException("WHAT IS WRONG WITH YOU");
				}

				if (!ReferenceEquals(WrappedContent[content].OwningNode, curNode))
				{
					throw new NotImplementedException("CHEESE");
				}
			}

			foreach (var content in curNode.ContentData)
			{
				if (!curNode.ExclusivelyContains(content))
				{
					throw new NotImplementedException("PS4");
				}

				if (!curNode.NodeBoundingBox.Contains(content.BoundingBox))
				{
					throw new NotImplementedException("WHAT EVEN WTF");
				}
			}

			if (!curNode.IsLeaf)
			{
				if (curNode.ChildTL.ParentNode != curNode)
				{
					throw new NotImplementedException("");
				}

				if (curNode.ChildTR.ParentNode != curNode)
				{
					throw new NotImplementedException("");
				}

				if (curNode.ChildBR.ParentNode != curNode)
				{
					throw new NotImplementedException("");
				}

				if (curNode.ChildBL.ParentNode != curNode)
				{
					throw new NotImplementedException("");
				}

				RECURSIVE_SANITY_IDONTKNOW(curNode.ChildTL);
				RECURSIVE_SANITY_IDONTKNOW(curNode.ChildTR);
				RECURSIVE_SANITY_IDONTKNOW(curNode.ChildBR);
				RECURSIVE_SANITY_IDONTKNOW(curNode.ChildBL);
			}
		}

		/// <summary>
		/// Finds the node whose ContentData holds the item by scanning the whole tree in TL, TR,
		/// BR, BL order. It returns null when the item is absent.
		/// </summary>
		private QuadTreeNode<T> RecursiveFindStupidNode(T toFind, QuadTreeNode<T> curNode)
		{
			if (curNode.ContentData.Contains(toFind))
			{
				if (curNode.Content.Where(a => a.Content.Equals(toFind)).Count() != 1)
				{
					throw new NotImplementedException("FARTS");
				}
				return curNode;
			}

			if (curNode.ChildTL != null)
			{
				if (curNode.IsLeaf)
				{
					throw new NotImplementedException("FUUUUU");
				}

				QuadTreeNode<T> foundNode = RecursiveFindStupidNode(toFind, curNode.ChildTL);

				if (foundNode != null)
				{
					return foundNode;
				}
			}

			if (curNode.ChildTR != null)
			{
				if (curNode.IsLeaf)
				{
					throw new NotImplementedException("FUUUUU");
				}

				QuadTreeNode<T> foundNode = RecursiveFindStupidNode(toFind, curNode.ChildTR);

				if (foundNode != null)
				{
					return foundNode;
				}
			}

			if (curNode.ChildBR != null)
			{
				if (curNode.IsLeaf)
				{
					throw new NotImplementedException("FUUUUU");
				}

				QuadTreeNode<T> foundNode = RecursiveFindStupidNode(toFind, curNode.ChildBR);

				if (foundNode != null)
				{
					return foundNode;
				}
			}

			if (curNode.ChildBL != null)
			{
				if (curNode.IsLeaf)
				{
					throw new NotImplementedException("FUUUUU");
				}

				QuadTreeNode<T> foundNode = RecursiveFindStupidNode(toFind, curNode.ChildBL);

				if (foundNode != null)
				{
					return foundNode;
				}
			}

			return null;
		}

		private void RecursiveStupidity(RectangleF toCheck, QuadTreeNode<T> curNode, List<T> outList)
		{
			// Every node whose box holds or overlaps the query box contributes, so items kept in
			// nodes smaller than the query box, or only partly under it, are found too.
			if (curNode.NodeBoundingBox.Contains(toCheck) || curNode.NodeBoundingBox.IntersectsWith(toCheck))
			{
				outList.AddRange(curNode.ContentData);
			}

			if (curNode.IsLeaf)
			{
				return;
			}

			RecursiveStupidity(toCheck, curNode.ChildTL, outList);
			RecursiveStupidity(toCheck, curNode.ChildTR, outList);
			RecursiveStupidity(toCheck, curNode.ChildBR, outList);
			RecursiveStupidity(toCheck, curNode.ChildBL, outList);
		}

		public void GetAllThingsEverTheEnd(List<T> outList)
		{
			QuadTreeNode<T> tempNode = RootNode;
			// This reads the dictionary rather than walking the tree, so it reflects registered
			// items even if a node's lists disagree.
			outList.AddRange(WrappedContent.Values.Select(a => a.Content));
		}

		/// <summary>
		/// Method used for unit testing.
		/// </summary>
		public int AllContentsOfTracedTree()
		{
			int output = 0;

			// This counts wrappers found by walking the tree. In a consistent tree it equals
			// WrappedContent.Count.
			RecursiveTraceCount(RootNode, ref output);

			return output;
		}

		private void RecursiveTraceCount(QuadTreeNode<T> curNode, ref int totalCount)
		{
			totalCount += curNode.Content.Count;

			if (!curNode.IsLeaf)
			{
				RecursiveTraceCount(curNode.ChildTL, ref totalCount);
				RecursiveTraceCount(curNode.ChildTR, ref totalCount);
				RecursiveTraceCount(curNode.ChildBR, ref totalCount);
				RecursiveTraceCount(curNode.ChildBL, ref totalCount);
			}
		}

		public void Remove(T contentToRemove)
		{
			// Throws KeyNotFoundException for unknown items. Empty nodes are left in place and
			// never merged.
			QuadTreeNodeContent<T> wrappedContent = WrappedContent[contentToRemove];
			QuadTreeNode<T> node = wrappedContent.OwningNode;
			node.RemoveFromSelf(wrappedContent);
		}

		public string TraceString()
		{
			StringBuilder sb = new StringBuilder();
			RecursiveStringTrace(sb, RootNode, 0);
			return sb.ToString();
		}

		/// <summary>
		/// Each depth level is prefixed by one dash per level, followed by child labels in TL, TR,
		/// BR, BL order.
		/// </summary>
		private void RecursiveStringTrace(StringBuilder sb, QuadTreeNode<T> curNode, int depth)
		{
			AppendDepth(sb, depth);
			sb.AppendLine("Contents: " + curNode.Content.Count);

			if (curNode.IsLeaf)
			{
				return;
			}

			AppendDepth(sb, depth + 1);
			sb.AppendLine("TL");
			RecursiveStringTrace(sb, curNode.ChildTL, depth + 1);

			AppendDepth(sb, depth + 1);
			sb.AppendLine("TR");
			RecursiveStringTrace(sb, curNode.ChildTR, depth + 1);

			AppendDepth(sb, depth + 1);
			sb.AppendLine("BR");
			RecursiveStringTrace(sb, curNode.ChildBR, depth + 1);

			AppendDepth(sb, depth + 1);
			sb.AppendLine("BL");
			RecursiveStringTrace(sb, curNode.ChildBL, depth + 1);
		}


		private void AppendDepth(StringBuilder sb, int depth)
		{
			for (int i = 0; i < depth; i++)
			{
				sb.Append("-");
			}
		}
	}
}
