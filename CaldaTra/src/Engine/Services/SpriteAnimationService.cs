/*
 * Advances each sprite animator by the frame's elapsed time. It then copies the animator's flip
 * flags and the current frame's image to the sprite renderer paired with it on the same entity.
 * Registered at SPRITE_ANIMATOR_CALCULATE, it runs in the render path before SpriteRenderService
 * queues the sprites. If any step throws, it sends a dump of the entity's components to the
 * analytics crash log and rethrows.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using System;
using System.Collections.Generic;
using System.Text;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Services
{
    public class SpriteAnimationService : EntityBaseService<DoubleComponent<CSpriteAnimator, CSpriteRender>>
    {
        public SpriteAnimationService(int PassPriority, ISystemProvider systemProvider) : base("SpriteAnimationService", PassPriority, systemProvider)
        { }

        public override void Service(EngineInstance Engine, GameTime time)
        {
            base.Service(Engine, time);

            float dT = (float) time.ElapsedGameTime.TotalSeconds;

            List<DoubleComponent<CSpriteAnimator, CSpriteRender>.ComponentCollection> collections = RegisteredComponents.RegisteredComponents;
            for(int i=0; i<collections.Count; i++)
            {
                DoubleComponent<CSpriteAnimator, CSpriteRender>.ComponentCollection collection = collections[i];
                try
                {
                    // The animator is updated first so the flips and frame copied below belong to
                    // this frame, not the previous one.
                    collection.ComponentA.Update(dT);
                    collection.ComponentB.FlipX = collection.ComponentA.FlipX;
                    collection.ComponentB.FlipY = collection.ComponentA.FlipY;
                    collection.ComponentB.SetNewSpriteToDraw(collection.ComponentA.CurrentAnimationFrame.FrameImage.Ref);
                }
                catch (Exception)
                {
                    // The dump lists each component as type:SerializedAssetId:ToString, and any
                    // entry that is not a ComponentBase as "null,". The bare throw then rethrows
                    // the original exception with its stack trace intact.
                    var entity = collection.ComponentA.EntityHandle.Ref;
                    var list = entity.Components;
                    var str = new StringBuilder();
                    str.Append("Entity: " + entity.SerializedAssetId.ToString() + ",");
                    for (int j = 0; j < list.Count; j++)
                    {
                        var c = list[j].BaseRef as ComponentBase;
                        str.Append(c == null ? "null," : c.GetType()?.ToString() + ":" + c.SerializedAssetId.ToString() + ":" + c.ToString() + ",");
                    }
                    var meter = systemProvider.GetSystem<IAnalyticsSystem>();
                    meter.CrashLog(str.ToString());
                    throw;
                }
            }
        }

        
    }
}
