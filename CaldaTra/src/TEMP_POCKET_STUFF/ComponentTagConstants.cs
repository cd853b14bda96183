using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Input;
using System;
using CaldaTra.Engine.EditorTools;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    /// <summary>
    /// This file contains all component tags for entities that are part of this platformer.
    /// </summary>
    public static class ComponentTagConstants
    {
        #region Transferable Component Tags.

        #region Main Body Colliders and Sensors
        /// <summary>
        /// The numeric ids are what entities reference, so changing one breaks tags already
        /// assigned. Ids 20 and 21 must stay unique among registered tags.
        /// </summary>
        public const UInt16 PocketMainBodyColliderId = 20;
        public const String PocketMainBodyColliderName = "Body Collider";

        public const UInt16 PocketMainBodyColliderEntitySensorId = 21;
        public const String PocketMainBodyColliderEntitySensorName = "Body Sensor";
        #endregion
        #endregion

        /// <summary>
        /// A helper to fill a component tag tool. Used by a few editor functions :P
        /// </summary>
        /// <param name="tool">The tool we are using to populate component tag names</param>
        public static void PopulateComponentTagToolWithPocketConstants(ComponentTagTool tool)
        {
            // Each id is mapped to the display name shown in the component tag tool. The ids are
            // not changed.
            tool.SetTagName(ComponentTagConstants.PocketMainBodyColliderId, PocketMainBodyColliderName);
            tool.SetTagName(PocketMainBodyColliderEntitySensorId, PocketMainBodyColliderEntitySensorName);
        }
    }
}
