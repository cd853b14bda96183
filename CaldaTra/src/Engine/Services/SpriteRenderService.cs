/*
 * Each render pass, queues one draw command per transform and sprite renderer pair, after copying
 * the transform's position and world matrix into the renderer. At SPRITE_RENDER it runs after
 * SpriteAnimationService, so the frame chosen there is the one drawn.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using System.Collections.Generic;

namespace CaldaTra.Engine.Services
{
    public class SpriteRenderService : EntityBaseService<DoubleComponent<CTransform, CSpriteRender>>
    {
        public SpriteRenderService(int PassPriority, ISystemProvider systemProvider) : base("SpriteRenderService", PassPriority, systemProvider)
        { }

        public override void Service(EngineInstance Engine, GameTime time)
        {
            base.Service(Engine, time);
            List<DoubleComponent<CTransform, CSpriteRender>.ComponentCollection> collections = RegisteredComponents.RegisteredComponents;
            for(int i=0; i<collections.Count; i++)
            {
                DoubleComponent<CTransform, CSpriteRender>.ComponentCollection collection = collections[i];
                collection.ComponentB.DrawCommand.SetPosition(collection.ComponentA.Position);
                ((MaterialPropertyMatrix)collection.ComponentB.MaterialPropertyBlock.MaterialProperties["World"]).Value = collection.ComponentA.WorldTransformation;
                // Refreshed only after the position and the "World" matrix are written, so it
                // works on this frame's values.
                collection.ComponentB.UpdateDrawCommand();
                Engine.Graphics.AddDrawCommand(collection.ComponentB.DrawCommand);
            }
        }
    }
}
