using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Metadata;
using System.Security.Cryptography;
using QuadTrees;

namespace CaldaTra.Engine.Physics.Partitioning
{
	/// <summary>
	/// A node holds items that fit inside its box but in none of its children. Leaves hold up to
	/// MaxContentPerNode items before they subdivide.
	/// </summary>
	public class QuadTreeNode<T> where T : IQuadTreeContent
	{
		public QuadTreeNode<T> ParentNode { get; private set; }

		/// <summary>
		/// This dictionary is shared by every node of one tree, so removal from any node updates
		/// the tree-wide lookup.
		/// </summary>
		public Dictionary<T, QuadTreeNodeContent<T>> WrappedContent { get; private set; }

		public RectangleF NodeBoundingBox { get; private set; }

		public List<QuadTreeNodeContent<T>> Content { get; private set; }

		/// <summary>
		/// This list is parallel to Content by index, and Subdivide depends on that alignment.
		/// </summary>
		public List<T> ContentData => internalNodeData;

		public bool IsLeaf { get; private set; }

		public QuadTreeNode<T> ChildTL { get; private set; }
		public QuadTreeNode<T> ChildTR { get; private set; }
		public QuadTreeNode<T> ChildBR { get; private set; }
		public QuadTreeNode<T> ChildBL { get; private set; }

		public const int MaxContentPerNode = 7;

		private List<T> internalNodeData;

		public QuadTreeNode(QuadTreeNode<T> parentNode, RectangleF boundingBox, Dictionary<T, QuadTreeNodeContent<T>> wrappedContent)
		{
			IsLeaf = true;
			Content = new List<QuadTreeNodeContent<T>>();

			internalNodeData = new List<T>();

			ParentNode = parentNode;
			NodeBoundingBox = boundingBox;
			WrappedContent = wrappedContent;
		}

		/// <summary>
		/// The copy takes over this node's items and children. Owner and parent links are
		/// repointed, so the original can be reset to act as the new, larger root.
		/// </summary>
		internal static QuadTreeNode<T> CreateCopy(QuadTreeNode<T> toCopy)
		{
			// The parent passed here is toCopy, which keeps the copy linked under the node that
			// Expand turns into the new root.
			QuadTreeNode<T> newNode = new QuadTreeNode<T>(toCopy, toCopy.NodeBoundingBox, toCopy.WrappedContent);

			newNode.Content = new List<QuadTreeNodeContent<T>>(toCopy.Content);
			//Repoint the copied content's owner
			for (int i = 0; i < newNode.Content.Count; i++)
			{
				newNode.Content[i].OwningNode = newNode;
			}

			newNode.internalNodeData = new List<T>(toCopy.internalNodeData);

			newNode.IsLeaf = toCopy.IsLeaf;

			newNode.ChildTL = toCopy.ChildTL;
			newNode.ChildTR = toCopy.ChildTR;
			newNode.ChildBR = toCopy.ChildBR;
			newNode.ChildBL = toCopy.ChildBL;
			if (!newNode.IsLeaf)
			{
				toCopy.ChildTL.ParentNode = newNode;
				toCopy.ChildTR.ParentNode = newNode;
				toCopy.ChildBR.ParentNode = newNode;
				toCopy.ChildBL.ParentNode = newNode;
			}

			return newNode;
		}

		/// <summary>
		/// Internal content value removal function.
		/// </summary>
		public void RemoveFromSelf(QuadTreeNodeContent<T> toRemove)
		{
			Content.Remove(toRemove);
			internalNodeData.Remove(toRemove.Content);
			WrappedContent.Remove(toRemove.Content);
		}

		public QuadTreeNodeContent<T> AddToTree(T contentToAdd)
		{
			RectangleF contentBounding = contentToAdd.BoundingBox;

			// Only the root can expand. On a child node, Expand throws when the box does not fit.
			while (!CanContain(contentToAdd))
			{
				Expand(contentBounding);
			}

			if (IsLeaf)
			{
				// If we still have room for more stuff,
				// then just add this thing to our handy dandy list.
				if (Content.Count < MaxContentPerNode)
				{
					QuadTreeNodeContent<T> newContent = new QuadTreeNodeContent<T>(contentToAdd, this);
					Content.Add(newContent);
					internalNodeData.Add(contentToAdd);
					WrappedContent[contentToAdd] = newContent;
					return newContent;
				}
				else
				{
					// Subdivide the node if we were a leaf, then run the insertion algo on all our children.
					Subdivide();

					// Find if its in 1 of 4 thingys. Return when added to one of them.
					if (ChildTL.CanContain(contentToAdd))
					{
						return ChildTL.AddToTree(contentToAdd);
					}

					if (ChildTR.CanContain(contentToAdd))
					{
						return ChildTR.AddToTree(contentToAdd);
					}

					if (ChildBR.CanContain(contentToAdd))
					{
						return ChildBR.AddToTree(contentToAdd);
					}

					if (ChildBL.CanContain(contentToAdd))
					{
						return ChildBL.AddToTree(contentToAdd);
					}

					// If its not in any of our 4 thingys, then it's an overlaping section (bigger thing that goes to top level container)
					QuadTreeNodeContent<T> newContent = new QuadTreeNodeContent<T>(contentToAdd, this);
					Content.Add(newContent);
					internalNodeData.Add(contentToAdd);
					WrappedContent[contentToAdd] = newContent;
					return newContent;
				}
			}
			else
			{
				// Reaching this point signifies that we were not a leaf node, and can just add to our children's tree.
				// But first we need to know which of our 4 thingies is gonna hold it...
				if (ChildTL.CanContain(contentToAdd))
				{
					return ChildTL.AddToTree(contentToAdd);
				}

				if (ChildTR.CanContain(contentToAdd))
				{
					return ChildTR.AddToTree(contentToAdd);
				}

				if (ChildBR.CanContain(contentToAdd))
				{
					return ChildBR.AddToTree(contentToAdd);
				}

				if (ChildBL.CanContain(contentToAdd))
				{
					return ChildBL.AddToTree(contentToAdd);
				}

				// If its not in any of our 4 thingys, then it's an overlaping section (bigger thing that goes to top level container)
				QuadTreeNodeContent<T> newContent = new QuadTreeNodeContent<T>(contentToAdd, this);
				Content.Add(newContent);
				internalNodeData.Add(contentToAdd);
				WrappedContent[contentToAdd] = newContent;
				return newContent;
			}
		}

		public bool CanContain(T content)
		{
			return NodeBoundingBox.Contains(content.BoundingBox);
		}

		/// <summary>
		/// True only when the box fits here and fits no child, which is the exact placement
		/// AddToTree would choose.
		/// </summary>
		public bool ExclusivelyContains(T content)
		{
			if (!NodeBoundingBox.Contains(content.BoundingBox))
			{
				return false;
			}

			// If we're a leaf, then we're a good boy.
			if (IsLeaf)
			{
				return true;
			}

			// If any of the children are leaving us this is no longer an exclusive container
			if (ChildTL.CanContain(content))
			{
				return false;
			}

			if (ChildTR.CanContain(content))
			{
				return false;
			}

			if (ChildBR.CanContain(content))
			{
				return false;
			}

			if (ChildBL.CanContain(content))
			{
				return false;
			}

			// Contains
			return true;
		}

		public void AllContentThisNode(List<T> outList)
		{
			outList.AddRange(internalNodeData);
		}

		public void AllContentAbove(List<T> outList)
		{
			QuadTreeNode<T> curParent = ParentNode;

			while(curParent != null)
			{
				outList.AddRange(curParent.internalNodeData);

				curParent = curParent.ParentNode;
			}
		}

		public void AllContentThisNodeAndBelow(List<T> outList)
		{
			outList.AddRange(internalNodeData);

			if (IsLeaf)
			{
				return;
			}

			ChildTL.AllContentThisNodeAndBelow(outList);
			ChildTR.AllContentThisNodeAndBelow(outList);
			ChildBR.AllContentThisNodeAndBelow(outList);
			ChildBL.AllContentThisNodeAndBelow(outList);
		}

		private void Subdivide()
		{
			IsLeaf = false;

			// Top is Y and Y decreases going down. Example: a box at (-1.5, 1.5) sized 2x2 has its
			// center at (-0.5, 0.5).
			PointF center = new PointF(NodeBoundingBox.X + NodeBoundingBox.Width / 2, NodeBoundingBox.Y - NodeBoundingBox.Height / 2);

			float halfWidth = NodeBoundingBox.Width / 2;
			float halfHeight = NodeBoundingBox.Height / 2;

			ChildTL = new QuadTreeNode<T>(this, new RectangleF(NodeBoundingBox.X, NodeBoundingBox.Y, halfWidth, halfHeight), WrappedContent);
			ChildTR = new QuadTreeNode<T>(this, new RectangleF(center.X, NodeBoundingBox.Y, halfWidth, halfHeight), WrappedContent);
			ChildBR = new QuadTreeNode<T>(this, new RectangleF(center.X, center.Y, halfWidth, halfHeight), WrappedContent);
			ChildBL = new QuadTreeNode<T>(this, new RectangleF(NodeBoundingBox.X, center.Y, halfWidth, halfHeight), WrappedContent);

			// Target group for sorting into destination
			List<T> newParentInternalData = new List<T>();
			List<QuadTreeNodeContent<T>> newParentContentWrapped = new List<QuadTreeNodeContent<T>>();

			// Sort into top left, top right, bottom right, or bottom left
			for (int i = 0; i < Content.Count; i++)
			{
				// THIS NODE'S ORIGINALLY CONTAINED CONTENT (i think)
				QuadTreeNodeContent<T> contentWrapped = Content[i];
				// This relies on Content and internalNodeData sharing indices. AddToTree on a
				// child rewrites the WrappedContent entry and replaces the old wrapper.
				T content = internalNodeData[i];

				if (ChildTL.CanContain(content))
				{
					QuadTreeNodeContent<T> wrapped = ChildTL.AddToTree(content);
				}
				else if (ChildTR.CanContain(content))
				{
					QuadTreeNodeContent<T> wrapped = ChildTR.AddToTree(content);
				}
				else if (ChildBR.CanContain(content))
				{
					QuadTreeNodeContent<T> wrapped = ChildBR.AddToTree(content);
				}
				else if (ChildBL.CanContain(content))
				{
					QuadTreeNodeContent<T> wrapped = ChildBL.AddToTree(content);
				}
				else
				{
					// THIS NODE'S NEW CONTAINED CONTENT (bigger objects)
					newParentInternalData.Add(content);
					newParentContentWrapped.Add(contentWrapped);
				}
			}

			// The lists are cleared only after the loop, because the loop indexes them.
			internalNodeData.Clear();
			Content.Clear();

			internalNodeData.AddRange(newParentInternalData);
			Content.AddRange(newParentContentWrapped);
		}

		/// <summary>
		/// Used to expand nodes that are not containing the content in their bounding box.
		/// </summary>
		private void Expand(RectangleF boundingToContain)
		{
			if (ParentNode != null)
			{
				throw new NotSupportedException("Why is the parent expanding?!");
			}

			// The new area is placed on the side where the content sticks out further, so the old
			// root becomes one quadrant of a box twice its size.
			bool leftwards = true;
			bool upwards = true;

			// Determine if we need to expand left or right
			float leftDistanceTESTING = NodeBoundingBox.Left - boundingToContain.Left;
			float rightDistanceTESTING = boundingToContain.Right - NodeBoundingBox.Right;

			float topDistanceTESTING = boundingToContain.Top - NodeBoundingBox.Top;
			float bottomDistanceTESTING = NodeBoundingBox.Bottom - boundingToContain.Bottom;

			if (leftDistanceTESTING >= rightDistanceTESTING)
			{
				leftwards = false;
			}

			if (bottomDistanceTESTING >= topDistanceTESTING)
			{
				upwards = false;
			}

			// Specify new node area for expanding the root's bounding box
			float expandedWidth = NodeBoundingBox.Width * 2f;
			float expandedHeight = NodeBoundingBox.Height * 2f;

			// Specify width and height of quadrant and starting coordinates
			// Use top left corner of the original root to determine new points to use for the new bounding box
			float width = NodeBoundingBox.Width;
			float height = NodeBoundingBox.Height;

			float startX = 0;
			float startY = 0;

			PointF newStart = new();

			if (leftwards)
			{
				startX = NodeBoundingBox.Left;
			}
			else
			{
				startX = NodeBoundingBox.Left - width;
			}

			// NOTE: North is positive Y
			if (upwards)
			{
				// Example: a 2x2 root at Y = 1.5 that grows upward gets Y = 3.5 and height 4.
				startY = NodeBoundingBox.Y + height;
			}
			else
			{
				startY = NodeBoundingBox.Y;
			}

			newStart = new PointF(startX + width, startY - height);

			// The copy moves the old contents and children one level down before this node is
			// reset.
			QuadTreeNode<T> oldCurrent = QuadTreeNode<T>.CreateCopy(this);

			// Reset the content of the expanded node.
			Content.Clear();
			internalNodeData.Clear();
			NodeBoundingBox = new RectangleF(startX, startY, expandedWidth, expandedHeight);
			// Should always be false because we do our leaf checks before calling subdivide.
			IsLeaf = false;

			// These are fresh empty quadrants. The one matching the old area is replaced by
			// oldCurrent below.
			QuadTreeNode<T> oldTL = new(this, new RectangleF(startX, startY, width, height), WrappedContent);
			QuadTreeNode<T> oldTR = new(this, new RectangleF(startX + width, startY, width, height), WrappedContent);

			QuadTreeNode<T> oldBR = new(this, new RectangleF(startX + width, startY - height, width, height), WrappedContent);
			QuadTreeNode<T> oldBL = new(this, new RectangleF(startX, startY - height, width, height), WrappedContent);

			if (upwards)
			{
				if (leftwards)
				{
					ChildTL = oldTL;
					ChildTR = oldTR;
					ChildBR = oldBR;
					ChildBL = oldCurrent;
				}
				else
				{
					ChildTL = oldTL;
					ChildTR = oldTR;
					ChildBR = oldCurrent;
					ChildBL = oldBL;
				}
			}
			else
			{
				if (leftwards)
				{
					ChildTL = oldCurrent;
					ChildTR = oldTR;
					ChildBR = oldBR;
					ChildBL = oldBL;
				}
				else
				{
					ChildTL = oldTL;
					ChildTR = oldCurrent;
					ChildBR = oldBR;
					ChildBL = oldBL;
				}
			}
		}
	}
}
