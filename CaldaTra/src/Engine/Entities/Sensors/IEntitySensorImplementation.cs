/*
 * Contract for a sensor that is set up and torn down against an ISystemProvider, processed with a
 * GameTime, and exposes the SensorResult entries it found as a collection.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Entities.Sensors
{
    public interface IEntitySensorImplementation
    {
        public ICollection<SensorResult> EntitiesFound { get; }

        public void ProcessSensor(GameTime time);

        public void Setup(ISystemProvider systemProvider);

        public void TearDown(ISystemProvider systemProvider);
    }
}
