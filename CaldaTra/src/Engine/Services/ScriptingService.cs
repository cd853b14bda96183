/*
 * Calls Update on each registered scriptable component once per frame, in ascending ScriptPriority
 * order.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using System;

namespace CaldaTra.Engine.Services
{
    public class ScriptingService : EntityBaseService<SingleComponent<CScriptable>>
    {
        public ScriptingService(Int32 PassPriority, Systems.ISystemProvider systemProvider)
            : base("ScriptingService", PassPriority, systemProvider)
        {

        }

        public override void Service(EngineInstance Engine, GameTime time)
        {
            var thing = RegisteredComponents.RegisteredComponents;
            for (Int32 i = 0; i < thing.Count; ++i)
            {
                thing[i].ComponentA.Update(time);
            }
        }

        public override void Register(EntityBase Entity)
        {
            base.Register(Entity);
            // The list is resorted after every registration so a lower ScriptPriority updates
            // first. List.Sort is not stable, so equal priorities keep no fixed relative order.
            RegisteredComponents.RegisteredComponents.Sort((a, b) =>
            {
                return a.ComponentA.ScriptPriority.CompareTo(b.ComponentA.ScriptPriority);
            });
        }
    }
}
