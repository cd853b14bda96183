#define _DEBUG

using System;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Structures;

namespace CaldaTra.Physics
{
	/// <summary>
	/// An efficient tree for storing bounding volumes in which they can be queried quicker
	/// </summary>
	public class DynamicTree<T> where T : IC_BoundingVolume
	{
		/// <summary>
		/// NULL_NODE marks a missing parent, child or free-list link. A height of -1 separately
		/// marks a slot as free, and the scans over the whole capacity rely on that to skip unused
		/// slots.
		/// </summary>
		public const int NULL_NODE = -1;
		public const int INITIAL_CAPACITY = 16;
		/// <summary>
		/// Every stored proxy box is widened by this amount on both sides of every axis. For
		/// example, (0,0,0)-(1,1,1) is stored as (-4,-4,-4)-(5,5,5), so small moves fit without
		/// reinsertion.
		/// </summary>
		public const float BOUNDING_INCREASE = 4f;

		int _rootNode;
		DynamicTreeNode<T>[] _nodes;
		int _nodeCount;
		int _nodeCapacity;
		int _insertionCount;
		int _freeList;

		/// <summary>
		/// Initializes a new instance of the <see cref="DynamicTree{T}"/> class.
		/// </summary>
		public DynamicTree()
		{
			this._rootNode = NULL_NODE;
			this._nodeCapacity = INITIAL_CAPACITY;
			this._nodeCount = 0;
			this._nodes = new DynamicTreeNode<T>[this._nodeCapacity];

			// Build a linked list for the free list.
			for (int i = 0; i < this._nodeCapacity; i++)
			{
				// Slots chain into the free list 0 -> 1 -> ... -> 15 -> NULL_NODE, all with height
				// -1.
				this._nodes[i] = new DynamicTreeNode<T>();
				this._nodes[i].next = i + 1;
				this._nodes[i].height = -1;
			}
			this._nodes[this._nodeCapacity - 1].next = NULL_NODE;
			this._insertionCount = 0;

			// Assign the index of the first free node.
			this._freeList = 0;
		}

		/// <summary>
		/// Allocate a node from the pool. Grow the pool if necessary.
		/// </summary>
		/// <returns>The new node's node Id</returns>
		int AllocateNode()
		{
			// Expand the node memory if necessary.
			if (_freeList == NULL_NODE)
			{
				// The free list only runs out when every slot is in use, so live nodes occupy
				// indexes 0 to _nodeCount - 1 and only those are copied. With 16 used, capacity
				// becomes 32 and the free list starts at 16.
				this._nodeCapacity *= 2;
				var oldNodes = this._nodes;
				this._nodes = new DynamicTreeNode<T>[this._nodeCapacity];

				// Copy over the data
				for (int i = 0; i < this._nodeCount; i++)
				{
					// Nodes are class instances, so the references are copied and indexes stay the
					// same across growth.
					this._nodes[i] = oldNodes[i];
				}
					
				// Build a linked list for the free list
				for (int i = this._nodeCount; i < this._nodeCapacity; i++)
				{
					this._nodes[i] = new DynamicTreeNode<T>();
					this._nodes[i].next = i + 1;
					this._nodes[i].height = -1;
				}
				this._nodes[this._nodeCapacity - 1].next = NULL_NODE;
				this._freeList = this._nodeCount;
			}

			// Peel a node off the free list
			var nodeId = this._freeList;
			// The free list head is taken first. The slot's stale links and -1 height are then
			// overwritten, leaving a parentless leaf of height 0.
			this._freeList = this._nodes[nodeId].next;

			// Make sure to update all the data for the node so we dont create issues later
			this._nodes[nodeId].parent = NULL_NODE;
			this._nodes[nodeId].child1 = NULL_NODE;
			this._nodes[nodeId].child2 = NULL_NODE;
			this._nodes[nodeId].height = 0;
			this._nodes[nodeId].userData = default(T);

			this._nodeCount++;
			return nodeId;
		}

		/// <summary>
		/// Free a node and return it to the pool
		/// </summary>
		/// <param name="nodeId">Node identifier</param>
		void FreeNode(int nodeId)
		{
			// The caller must unlink the node from the tree first. Only next and height change
			// here, and height -1 is what marks the slot as free.
			this._nodes[nodeId].next = this._freeList;
			this._nodes[nodeId].height = -1;

			this._freeList = nodeId;
			this._nodeCount--;
		}

		/// <summary>
		/// Create a proxy with a fat-ish bounding volume which can be moved
		/// without any changes to the tree hierarchy.
		/// </summary>
		/// <param name="aabb">the boundingvolume that needs to be proxied</param>
		/// <returns>The proxy Id for the node</returns>
		int CreateProxy(BoundingVolume aabb, T userData)
		{
			// Make sure there is a node in the node pool to grab
			var proxyId = AllocateNode();

			var inc = new Vector3(BOUNDING_INCREASE);

			// Fatten the bounding volume so that the proxy contains the bounding volume.
			this._nodes[proxyId].aabb = new BoundingVolume(
				(aabb.LowerBounds - inc), 
				(aabb.UpperBounds + inc));
			this._nodes[proxyId].userData = userData;
			this._nodes[proxyId].height = 0;

			this.InsertLeaf(proxyId);

			// The returned id is the only handle MoveProxy and DestroyProxy accept for this proxy.
			return proxyId;
		}

		/// <summary>
		/// Destroy a proxy by Id
		/// </summary>
		/// <param name="proxyId">Proxy identifier</param>
		void DestroyProxy(int proxyId)
		{
			// RemoveLeaf reads the leaf's parent link, so it must run before the slot goes back to
			// the pool and can be handed out again.
			this.RemoveLeaf(proxyId);
			this.FreeNode(proxyId);
		}

		/// <summary>
		/// Move a proxy with a few arguments.
		/// </summary>
		/// <returns>Whether the tree needed to be rebuilt</returns>
		bool MoveProxy(int proxyId, BoundingVolume aabb, Vector3 displacement)
		{
			// If the bounding volume is still contained, no need to refit
			if (this._nodes[proxyId].aabb.Contains(aabb))
				return false;

			// The bounding volume has moved to a new volume, so we need to handle this appropriately now.
			// Remove this leaf and set up for refit
			this.RemoveLeaf(proxyId);

			// Add the proxy back in with the updated data
			var inc = new Vector3(BOUNDING_INCREASE);
			this._nodes[proxyId].aabb = new BoundingVolume(
				(aabb.LowerBounds - inc),
				(aabb.UpperBounds + inc));
			if (displacement.X < 0.0f)
			{
				// The stored box only grows, on the side the displacement points to. For example,
				// (3, -2, 0) raises UpperBounds.X by 3 and lowers LowerBounds.Y by 2. A zero
				// component leaves that axis unchanged.
				this._nodes[proxyId].aabb.LowerBounds += new Vector3(displacement.X, 0, 0);
			}
			else if (displacement.X > 0.0f)
			{
				this._nodes[proxyId].aabb.UpperBounds += new Vector3(displacement.X, 0, 0);
			}

			if (displacement.Y < 0.0f)
			{
				this._nodes[proxyId].aabb.LowerBounds += new Vector3(0, displacement.Y, 0);
			}
			else if (displacement.Y > 0.0f)
			{
				this._nodes[proxyId].aabb.UpperBounds += new Vector3(0, displacement.Y, 0);
			}

			if (displacement.Z < 0.0f)
			{
				this._nodes[proxyId].aabb.LowerBounds += new Vector3(0, 0, displacement.Z);
			}
			else if (displacement.Z > 0.0f)
			{
				this._nodes[proxyId].aabb.UpperBounds += new Vector3(0, 0, displacement.Z);
			}

			// Re-insert the leaf with the now altered data
			this.InsertLeaf(proxyId);

			// True means the leaf was removed and reinserted. False means the stored box still
			// contained the new one and the tree was not touched.
			return true;
		}

		/// <summary>
		/// Insert a leaf into the tree
		/// </summary>
		/// <param name="leaf">the node to be inserted as a leaf</param>
		void InsertLeaf(int leaf)
		{
			// Counts every insertion, including the reinsertions done by MoveProxy.
			this._insertionCount++;

			if (this._rootNode == NULL_NODE)
			{
				// This is now the root node
				this._rootNode = leaf;
				this._nodes[this._rootNode].parent = NULL_NODE;
				return;
			}

			// Find the best sibling for this node
			var leafAabb = this._nodes[leaf].aabb;
			var index = this._rootNode;

			// While we are still on a branch instead of a leaf
			while (!this._nodes[index].IsLeaf)
			{
				// correct the aabb for this node before entering
				var child1 = this._nodes[index].child1;
				var child2 = this._nodes[index].child2;

				// Perimeter stands in for surface area in every cost term below.
				var area = this._nodes[index].aabb.Perimeter();

				var combinedAabb = new BoundingVolume();
				combinedAabb.Combine(this._nodes[index].aabb, leafAabb);
				var combinedArea = combinedAabb.Perimeter();

				// Cost of creating a new parent for this node and the new leaf
				var cost = 2.0f * combinedArea;

				// Minimum cost of pushing the leaf further down the tree
				var inheritanceCost = 2.0f * (combinedArea - area);

				// Cost of descending into child 1
				float cost1;
				// Pairing with a leaf child needs a new parent, so it costs the full combined
				// perimeter. A branch child only costs how much its box grows.
				if (this._nodes[child1].IsLeaf)
				{
					var aabb = new BoundingVolume();
					aabb.Combine(leafAabb, this._nodes[child1].aabb);
					cost1 = aabb.Perimeter() + inheritanceCost;
				}
				else
				{
					var aabb = new BoundingVolume();
					aabb.Combine(leafAabb, this._nodes[child1].aabb);

					var oldArea = this._nodes[child1].aabb.Perimeter();
					var newArea = aabb.Perimeter();

					cost1 = (newArea - oldArea) + inheritanceCost;
				}

				// Cost of descending into child 2
				float cost2;
				if (this._nodes[child2].IsLeaf)
				{
					var aabb = new BoundingVolume();
					aabb.Combine(leafAabb, this._nodes[child2].aabb);
					cost2 = aabb.Perimeter() + inheritanceCost;
				}
				else
				{
					var aabb = new BoundingVolume();
					aabb.Combine(leafAabb, this._nodes[child2].aabb);

					var oldArea = this._nodes[child2].aabb.Perimeter();
					var newArea = aabb.Perimeter();

					cost2 = (newArea - oldArea) + inheritanceCost;
				}

				// Descend according to the minimum cost
				if ((cost < cost1) && (cost < cost2))
					break;

				// Descend
				if (cost1 < cost2)
				{
					// Ties go to child2. The loop stops early only when pairing at this node is
					// strictly cheaper than both children.
					index = child1;
				}
				else
				{
					index = child2;
				}
			}

			// index is now a leaf, or the branch where pairing was cheapest, and it becomes the
			// new leaf's sibling.
			var sibling = index;

			// Create a new parent
			var oldParent = this._nodes[sibling].parent;
			// AllocateNode may grow the pool. Everything below is reached by index, and indexes
			// survive growth.
			var newParent = this.AllocateNode();
			this._nodes[newParent].parent = oldParent;
			this._nodes[newParent].userData = default(T);
			this._nodes[newParent].aabb.Combine(leafAabb, this._nodes[sibling].aabb);
			this._nodes[newParent].height = this._nodes[sibling].height + 1;

			// Is there a grand-parent?
			if (oldParent != NULL_NODE)
			{
				// Hook it back in
				if (this._nodes[oldParent].child1 == sibling)
				{
					this._nodes[oldParent].child1 = newParent;
				}
				else
				{
					this._nodes[oldParent].child2 = newParent;
				}
				// The existing sibling always stays child1 and the new leaf is always child2.
				this._nodes[newParent].child1 = sibling;
				this._nodes[newParent].child2 = leaf;
				this._nodes[sibling].parent = newParent;
				this._nodes[leaf].parent = newParent;
			}
			else
			{
				// Sibling can no longer be the root node, so bind the new node
				this._nodes[newParent].child1 = sibling;
				this._nodes[newParent].child2 = leaf;
				this._nodes[sibling].parent = newParent;
				this._nodes[leaf].parent = newParent;
				this._rootNode = newParent;
			}

			// Walk back up the tree refitting all nodes from the leaf ancestors
			index = this._nodes[leaf].parent;
			while (index != NULL_NODE)
			{
				// Balance may rotate and return a different node as this subtree's root, so the
				// children and parent are read from the returned index.
				index = this.Balance(index);

				var child1 = this._nodes[index].child1;
				var child2 = this._nodes[index].child2;

				// Height and box are rebuilt after balancing, from the children as they now stand.
				this._nodes[index].height = 1 + Math.Max(this._nodes[child1].height, this._nodes[child2].height);
				this._nodes[index].aabb.Combine(this._nodes[child1].aabb, this._nodes[child2].aabb);

				index = this._nodes[index].parent;
			}
		}

		/// <summary>
        /// Remove a leaf from the tree and adjusts the tree afterwards
		/// </summary>
		/// <param name="leaf">Leaf.</param>
		void RemoveLeaf(int leaf)
		{
			// Check if this is the root node
			if (leaf == this._rootNode)
			{
				// This is only hit if there is one object in the tree?
				this._rootNode = NULL_NODE;
				// A branch always has two children, so a leaf is the root only when it is the only
				// node. The tree becomes empty and the caller frees or reinserts the slot.
				return;
			}

            // Get the leaf's parent and grandparent
			var parent = this._nodes[leaf].parent;
			// Removing a leaf also removes its parent, since a branch cannot keep a single child,
			// and the sibling takes the parent's place. The leaf's own parent link is left as is,
			// and InsertLeaf overwrites it.
			var grandParent = this._nodes[parent].parent;

			// Get the other parent's node (remement that this parent node had 2 children (YIKES!!!),
			// so we need to fix the bounding volume and region relationship)
			int sibling;
			if (this._nodes[parent].child1 == leaf)
			{
				sibling = this._nodes[parent].child2;
			}
			else
			{
				sibling = this._nodes[parent].child1;
			}

			// Check if there is a parent (going to fix the tree: Parent was removed, so replace
			// with sibling.
			if (grandParent != NULL_NODE)
			{
				// Destroy the parent and connect the sibling to the grandparent.
				if (this._nodes[grandParent].child1 == parent)
				{
					this._nodes[grandParent].child1 = sibling;
				}
				else
				{
					this._nodes[grandParent].child2 = sibling;
				}
				this._nodes[sibling].parent = grandParent;

				// Free up the node for reuse
				this.FreeNode(parent);

				// Adjust ancestor bounds.
				var index = grandParent;
				// Same refit as in InsertLeaf: balance first, then rebuild box and height from the
				// current children, up to the root.
				while (index != -1)
				{
					index = this.Balance(index);

					var child1 = this._nodes[index].child1;
					var child2 = this._nodes[index].child2;

					this._nodes[index].aabb.Combine(this._nodes[child1].aabb, this._nodes[child2].aabb);
					this._nodes[index].height = 1 + Math.Max(this._nodes[child1].height, this._nodes[child2].height);

					index = this._nodes[index].parent;
				}
			}
			else
			{
				// Set the root node to the sibling
				this._rootNode = sibling;
				// With no grandparent the sibling becomes the root, and there are no ancestors
				// left to refit.
				this._nodes[sibling].parent = NULL_NODE;
				this.FreeNode(parent);
			}
		}

		/// <summary>
		/// Perform a left or right rotation if node A is imbalanced.
        /// A rotation occurs when the nodes are imbalenced and in order to take a load of the more burdened node
        /// We can rotate the child into a new parent and have the old parent to replace the leaf of the child
		/// </summary>
		/// <returns>The new root of the subtree</returns>
		int Balance(int iA)
		{
            // Nodes are class instances, so these locals alias the array entries and every write
            // below changes the tree directly.
            var imbalencedNode = this._nodes[iA];
            // A leaf, or a height-1 node holding two leaves, cannot differ by more than one, so it
            // never rotates.
            if (imbalencedNode.IsLeaf || (imbalencedNode.height < 2))
				return iA;

            int child1NodeId = imbalencedNode.child1;
            int child2NodeId = imbalencedNode.child2;

            var child1 = this._nodes[child1NodeId];
            var child2 = this._nodes[child2NodeId];

			// height of the child leaves
			var balance = child2.height - child1.height;

			// Rotate child2 branch "upwards"
			if (balance > 1)
			{
				// Rotates when child2 is at least two taller, e.g. child1 height 0 and child2
				// height 2. child2 moves up into A's place, and A becomes its child1.
				int iF = child2.child1;
				int iG = child2.child2;
				var f = this._nodes[iF];
				var g = this._nodes[iG];

                // Node A (imbalanced node) will now be in node position of child2 (F or G)
                child2.child1 = iA;
				// Node A's parent will now be the parent of child2
                child2.parent = imbalencedNode.parent;
                // Node A's prior parent will now be child2
                imbalencedNode.parent = child2NodeId;

                // Set up hierarchy of child2 so it correctly reroutes to the old parent
                if (child2.parent != NULL_NODE)
				{
                    if (this._nodes[child2.parent].child1 == iA)
					{
                        this._nodes[child2.parent].child1 = child2NodeId;
					}
					else
					{
						this._nodes[child2.parent].child2 = child2NodeId;
					}
				}
				else
				{
                    this._rootNode = child2NodeId;
				}

                // Rotate the tree so rendering performance is faster on the higher node: Rotate Right or Rotate Left
                // grab node with more efficiency and set its area to the parent nodes area
				if (f.height > g.height)
				{
                    // The taller grandchild stays under child2 and the shorter one moves under A.
                    // A's box and height are set first because child2's are built from them.
                    child2.child2 = iF;
                    imbalencedNode.child2 = iG;
                    g.parent = iA;
                    imbalencedNode.aabb.Combine(child1.aabb, g.aabb);
                    child2.aabb.Combine(imbalencedNode.aabb, f.aabb);

                    imbalencedNode.height = 1 + Math.Max(child1.height, g.height);
                    child2.height = 1 + Math.Max(imbalencedNode.height, f.height);
				}
				else
				{
                    child2.child2 = iG;
                    imbalencedNode.child2 = iF;
                    f.parent = iA;
                    imbalencedNode.aabb.Combine(child1.aabb, f.aabb);
                    child2.aabb.Combine(imbalencedNode.aabb, g.aabb);

                    imbalencedNode.height = 1 + Math.Max(child1.height, f.height);
                    child2.height = 1 + Math.Max(imbalencedNode.height, g.height);
				}

                // return child2 as the new root node of this subtree
				return child2NodeId;
			}

			// Rotate child1 branch "upwards"
			if (balance < -1)
			{
                // Mirror of the case above. child1 moves up, A becomes its child1, and the shorter
                // of D and E moves under A as A's child1.
                int iD = child1.child1;
                int iE = child1.child2;
                var d = this._nodes[iD];
                var e = this._nodes[iE];

                // REVERSE rotate on child 1, make evidently child one into an upward tree and make child
                // the parent node to rebalance  child and original parent
                child1.child1 = iA;
                child1.parent = imbalencedNode.parent;
                imbalencedNode.parent = child1NodeId;

				if (child1.parent != NULL_NODE)
				{
                    if (this._nodes[child1.parent].child1 == iA)
					{
                        this._nodes[child1.parent].child1 = child1NodeId;
					}
					else
					{
						this._nodes[child1.parent].child2 = child1NodeId;
					}
				}
				else
				{
                    this._rootNode = child1NodeId;
				}

				if (d.height > e.height)
				{
                    child1.child2 = iD;
                    imbalencedNode.child1 = iE;
                    e.parent = iA;

                    imbalencedNode.aabb.Combine(child2.aabb, e.aabb);
                    child1.aabb.Combine(imbalencedNode.aabb, d.aabb);

                    imbalencedNode.height = 1 + Math.Max(child2.height, e.height);
                    child1.height = 1 + Math.Max(imbalencedNode.height, d.height);
				}
				else
				{
                    child1.child2 = iE;
                    imbalencedNode.child1 = iD;
                    d.parent = iA;

                    imbalencedNode.aabb.Combine(child2.aabb, d.aabb);
                    child1.aabb.Combine(imbalencedNode.aabb, e.aabb);

                    imbalencedNode.height = 1 + Math.Max(child2.height, d.height);
                    child1.height = 1 + Math.Max(imbalencedNode.height, e.height);
				}

                // return child1 as the new root of the subtree
                return child1NodeId;
			}

            // Current node is balanced, return A as the root node
			return iA;
		}

		/// <summary>
		/// Computes the height.
		/// </summary>
		/// <returns>The height.</returns>
		public int GetHeight()
		{
			if (this._rootNode == NULL_NODE)
				return 0;

			// An empty tree and a single leaf both report 0.
			return this._nodes[this._rootNode].height;
		}

		/// <summary>
		/// Gets the Area Ratio. Formula is (volume / total-area)
		/// </summary>
		/// <returns>The area ratio</returns>
		public float GetAreaRatio()
		{
			if (this._rootNode == NULL_NODE)
				return 0.0f;

			var root = this._nodes[this._rootNode];
			var rootArea = root.aabb.Perimeter();

			// Adds the perimeters of every slot in use and divides by the root's perimeter. For
			// example, a root of 40 with two leaves of 16 gives (40 + 16 + 16) / 40 = 1.8.
			float totalArea = 0.0f;
			for (int i = 0; i < this._nodeCapacity; i++)
			{
				var node = this._nodes[i];
				if (node.height < 0)
					continue;

				totalArea += node.aabb.Perimeter();
			}

			return totalArea / rootArea;
		}

		/// <summary>
		/// Computes the height of a sub-tree.
		/// </summary>
		/// <returns>The height.</returns>
		int ComputeHeight(int nodeId)
		{
			// Recomputes from the links rather than reading stored heights; recursion depth equals
			// the tree height.
			var node = this._nodes[nodeId];
			if (node.IsLeaf)
				return 0;

			var height1 = this.ComputeHeight(node.child1);
			var height2 = this.ComputeHeight(node.child2);

			return (1 + Math.Max(height1, height2));
		}

        /// <summary>
        /// Perform some basic checks and confirm the height of all nodes
        /// </summary>
        /// <returns>The height.</returns>
		int ComputeHeight()
		{
            return ComputeHeight(_rootNode);
		}

        /// <summary>
        /// Validates the structure of the tree via recursion
        /// </summary>
		void ValidateStructure(int index)
		{
            // Ensure we aren't dealing with leaves
			if (index == NULL_NODE)
				return;

			// The root must be the node with no parent.
			if (index == this._rootNode)
				Debug.Assert(this._nodes[index].parent == NULL_NODE);

			var node = this._nodes[index];

			// Cache the children so we can check the parent/child refs
            int child1Id = node.child1;
            int child2Id = node.child2;

            // Don't validate leaves
			if (node.IsLeaf)
				return;

            // Recurse
			this.ValidateStructure(child1Id);
			this.ValidateStructure(child2Id);
		}

        /// <summary>
        /// Validates the metrics of each node.
        /// </summary>
		void ValidateMetrics(int index)
		{
            // Make sure there is actually a node to check against
            if (index == NULL_NODE)
				return;

			var node = this._nodes[index];

			int child1Id = node.child1;
            int child2Id = node.child2;

            // Dont validate leaves
			if (node.IsLeaf)
				return;

            // Get the height of the children of the current node
			int height1 = this._nodes[child1Id].height;
			int height2 = this._nodes[child2Id].height;

			// eq. 1. +1 for current node having to look one level deeper below its own child
            int height = 1 + Math.Max(height1, height2);

            // eq. 2. Combine the childrens bounding volume to find the total size of this node's children's children
            BoundingVolume aabb = new BoundingVolume();
            aabb.Combine(this._nodes[child1Id].aabb, this._nodes[child2Id].aabb);

			this.ValidateMetrics(child1Id);
            this.ValidateMetrics(child2Id);
		}

        /// <summary>
        /// Performs a structural validation on the tree's nodes
        /// </summary>
		void Validate()
		{
			this.ValidateStructure(this._rootNode);
            this.ValidateMetrics(this._rootNode);

            // make sure the free list equals the actual node count
            int freeCount = 0;
            int freeIndex = _freeList;
            while (freeIndex != NULL_NODE)
            {
                freeIndex = _nodes[freeIndex].next;
                freeCount++;
            }
		}

        /// <summary>
        /// Gets the maximum balance. (balance value where 0 is balanced and higher number is imbalanced)
        /// </summary>
		public int GetMaxBalance()
		{
			int max = 0;
			for (int i = 0; i < this._nodeCapacity; i++)
			{
				var node = this._nodes[i];
				// Skips free slots (-1), leaves (0) and height-1 branches, whose two leaf children
				// always balance at 0.
				if (node.height <= 1)
					continue;

                Debug.Assert(node.IsLeaf == false);

				int child1Id = node.child1;
				int child2Id = node.child2;

				var balance = Math.Abs(this._nodes[child2Id].height - this._nodes[child1Id].height);
				max = Math.Max(max, balance);
			}

			return max;
		}

		void RebuildBottomUp()
		{
			// Leaves never outnumber the nodes in use, so _nodeCount is enough even though
			// FreeNode lowers it during the scan.
			int[] nodes = new int[this._nodeCount];
			int count = 0;

			// Build array of leaves. Free the rest
			for (int i = 0; i < this._nodeCapacity; ++i)
			{
				if (this._nodes[i].height < 0)
				{
					// Free node
					continue;
				}

				if (this._nodes[i].IsLeaf)
				{
					this._nodes[i].parent = NULL_NODE;
					nodes[count] = i;
					++count;
				}
				else
				{
					// Branches are discarded and rebuilt below, and their slots go back to the
					// free list.
					this.FreeNode(i);
				}
			}

			// bottom up build our tree
			while (count > 1)
			{
				// Each pass joins the pair whose combined box has the smallest perimeter. With n
				// leaves this means n - 1 passes over all pairs, roughly n cubed work.
				float minCost = float.MaxValue;
				int iA = -1, iB = -1;
				for (int i = 0; i < count; ++i)
				{
					var showing = this._nodes[nodes[i]].aabb;
					for (int j = i + 1; j < count; ++j)
					{
						var aabb = this._nodes[nodes[j]].aabb;
                        BoundingVolume b = new BoundingVolume();
						b.Combine(showing, aabb);

						float cost = b.Perimeter();
						if (cost < minCost)
						{
							iA = i;
							iB = j;
							minCost = cost;
						}
					}
				}

				int indexA = nodes[iA];
				int indexB = nodes[iB];

				// childA and childB are node references, so they still point at the live nodes if
				// AllocateNode grows the pool.
				var childA = this._nodes[indexA];
				var childB = this._nodes[indexB];
				int parentIndex = this.AllocateNode();

				var parent = this._nodes[parentIndex];
				parent.child1 = indexA;
				parent.child2 = indexB;
				parent.height = 1 + Math.Max(childA.height, childB.height);

				parent.aabb.Combine(childA.aabb, childB.aabb);
				parent.parent = NULL_NODE;

				childA.parent = parentIndex;
				childB.parent = parentIndex;
				// Each merge shrinks the working list by one: the last entry fills slot iB and the
				// new parent takes slot iA. Since iA < iB, slot iA is never the one vacated.
				nodes[iB] = nodes[count - 1];
				nodes[iA] = parentIndex;

				--count;
			}

			// The last remaining entry is the new root.
			this._rootNode = nodes[0];
			this.Validate();


		}

		void ShiftOrigin(Vector3 newOrigin)
		{
			// Every box moves by -newOrigin; e.g. newOrigin (10,0,0) turns a lower X of 12 into 2.
			// All boxes shift equally, so the tree shape stays valid. Free slots are shifted too.
			for (int i = 0; i < this._nodeCapacity; i++)
			{
				this._nodes[i].aabb.LowerBounds -= newOrigin;
				this._nodes[i].aabb.UpperBounds -= newOrigin;
			}
		}

		/// <summary>
		/// A single data instance within the tree
		/// </summary>
		class DynamicTreeNode<T1> where T1 : IC_BoundingVolume
		{
			/// <summary>
			/// height is -1 while the slot is free, 0 for a leaf and 1 + the taller child
			/// otherwise. next is only read while the slot is free, and userData is default(T) on
			/// branches.
			/// </summary>
			public BoundingVolume aabb;

			public T1 userData;

            /// <summary>
            /// We used a Right Imbalance System
            /// https://gamedev.stackexchange.com/questions/20935/basic-understanding-of-tree-rotation-due-to-imbalances
            /// 
            ///         T2                            T1
            ///        /  \        ROTATE RIGHT      /  \
            ///      T1    R2      =============>    L2   T2
            ///    /  \                                  /  \
            ///   L2   M2                               M2    R2
            /// 
            /// Where:
            /// Lxx = Left node
            /// Txx = Tree node (node with at least one child that can have a height/depth and a bounding volume)
            /// Mxx = Middle node
            /// Rxx = Right node
            /// xx0 = Previous node (1, 2 ... nth)
            /// </summary>

			public int height;

            /// <summary>
            /// When there is a 'free list' (where nodes have been freed), each node can take the nextnodeid position.
            /// This allows us to reuse this node's position in the node array instead of growing it.
            /// </summary>
			public int next;

            /// <summary>
            /// The node parent id (le parent) the node which this node is in or a variant of. Used in children/parent conversions
            /// </summary>
			public int parent;

			/// <summary>
			/// Both are NULL_NODE on a leaf. IsLeaf tests only child1, which relies on a branch
			/// always having both set.
			/// </summary>
			public int child1;
			public int child2;

			public bool IsLeaf
			{
				get { return (child1 == NULL_NODE); }
			}
		}
	}
}
