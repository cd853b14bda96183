/*
 * Sets up a sub-state with right and left animations only (up and down are empty strings), whose
 * action is a Spawn built from the given prefab property.
 */
using System;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Systems;
using Microsoft.Xna.Framework;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateActions;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff
{
    internal class SpawnState : SubState
    {
        Spawn spawn;

        private Property<ObjectHandle<PrefabWrapper>> Entity
        {
            get; set;
        }

        public SpawnState(EntityBase entityHandle, string rightAnimation, string leftAnimation, Property<ObjectHandle<PrefabWrapper>> entity) : base(entityHandle, rightAnimation, leftAnimation,"","")
        {
            Entity = entity;
            // Both 3 arguments are passed to Spawn as given. The system provider is read through
            // the EntityHandle property, not from the parameter.
            spawn = new Spawn(entity,3, entityHandle, EntityHandle.OriginSystemProvider, 3);
            Action = spawn;
        }

    }
}
