/*
 * For each transform and text renderer pair, sets the draw position and the "World" matrix, then
 * adds the draw command to the graphics queue. Unlike SpriteRenderService there is no
 * UpdateDrawCommand step. At TEXT_COMPONENT_RENDER it queues after sprites and before models.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using System.Collections.Generic;

namespace CaldaTra.Engine.Services
{
    public class TextComponentRenderService : EntityBaseService<DoubleComponent<CTransform, CTextRender>>
    {
        /// <summary>
        /// This string becomes ServiceName, and therefore the perf context name ServiceManager
        /// registers for this service.
        /// </summary>
        public TextComponentRenderService(int PassPriority, ISystemProvider systemProvider) : base("TestComponentRenderService", PassPriority, systemProvider)
        { }

        public override void Service(EngineInstance Engine, GameTime time)
        {
            base.Service(Engine, time);
            List<DoubleComponent<CTransform, CTextRender>.ComponentCollection> collections = RegisteredComponents.RegisteredComponents;
            for(int i=0; i<collections.Count; i++)
            {
                DoubleComponent<CTransform, CTextRender>.ComponentCollection collection = collections[i];
                collection.ComponentB.DrawCommand.SetPosition(collection.ComponentA.Position);
                ((MaterialPropertyMatrix)collection.ComponentB.MaterialPropertyBlock.MaterialProperties["World"]).Value = collection.ComponentA.WorldTransformation;
                Engine.Graphics.AddDrawCommand(collection.ComponentB.DrawCommand);
            }
        }
    }
}
