/*
 * Walks the transform hierarchy from its roots, which are the registered transforms with no
 * Parent, recursing depth-first through Children. ListTransforms uses the same walk to print an
 * indented tree. Registered at TRANSFORM_UPDATE, it runs in the update path after the physics
 * services.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using System.Collections.Generic;
using System.Text;

namespace CaldaTra.Engine.Services
{
    public class TransformUpdateService : EntityBaseService<SingleComponent<CTransform>>
    {
        public TransformUpdateService(int PassPriority, Systems.ISystemProvider systemProvider) : base("TransformUpdateService", PassPriority, systemProvider)
        { }

        public override void Service(EngineInstance Engine, GameTime time)
        {
            List<SingleComponent<CTransform>.ComponentCollection> transformCollections = RegisteredComponents.RegisteredComponents;

            for(int i=0; i<transformCollections.Count; i++)
            {
                if (transformCollections[i].ComponentA.Parent == null)
                {
                    updateTransformAndChildren(transformCollections[i].ComponentA);
                }
            }
        }

        /// <summary>
        /// Recursion depth equals hierarchy depth, and a Children list that leads back to an
        /// ancestor would recurse until the stack overflows.
        /// </summary>
        private void updateTransformAndChildren(CTransform transform)
        {
            for(int i=0; i<transform.Children.Count; i++)
            {
                updateTransformAndChildren(transform.Children[i].Ref);
            }
        }

        public string ListTransforms()
        {
            StringBuilder retVal = new StringBuilder();
            List<SingleComponent<CTransform>.ComponentCollection> collections = RegisteredComponents.RegisteredComponents;
            for(int i=0; i<collections.Count; i++)
            {
                if (collections[i].ComponentA.Parent == null)
                {
                    buildChildrenString(retVal, collections[i].ComponentA, 0);
                }
            }
            return retVal.ToString();
        }

        /// <summary>
        /// Each line is indented one dash per level and shows the entity's Name and
        /// SerializedAssetId. For example, a root "Player 5" with child "-Weapon 6" and grandchild
        /// "--Gem 7". Non-root transforms are printed only under their parents.
        /// </summary>
        private void buildChildrenString(StringBuilder retVal, CTransform transform, int depth)
        {
            for (int i = 0; i < depth; i++)
            {
                retVal.Append('-');
            }
            retVal.AppendLine(transform.EntityHandle.Ref.Name + " " + transform.EntityHandle.Ref.SerializedAssetId);
            for (int i = 0; i < transform.Children.Count; i++)
            {
                buildChildrenString(retVal, transform.Children[i].Ref, depth + 1);
            }
        }
    }
}
