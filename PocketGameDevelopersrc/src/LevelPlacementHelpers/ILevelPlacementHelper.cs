using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;

namespace PocketGameDeveloper.src.LevelPlacementHelpers {
    /// <summary>
    /// Placement works from screen coordinates but yields a three-component position, so the third
    /// component comes from the helper, not the caller.
    /// </summary>
    public interface ILevelPlacementHelper {
        /// <summary>
        /// Returns the location on the screen where moved objects should be placed and if the object is allowed to
        /// </summary>
        /// <param name="screenPosition">Given position of the item to place</param>
        /// <param name="attemptedObject">The entity to check for placement.</param>
        /// <param name="loadedGameEngine">The engine contains all the objects. Just ObjectDefinitions are needed.</param>
        /// <param name="placementPosition">Where the object can be placed, if it can be placed</param>
        /// <param name="canPlace">If the object is allowed to be placed</param>
        void CalculatePlacement(Vector2 screenPosition, ObjectHandle<EntityBase> attemptedObject, ISystemProvider loadedGameEngine, out Vector3 placementPosition, out bool canPlace);

        /// <summary>
        /// Moves the given entity to the position to be placed at. This should be called only when you are sure you want the object moved to that point.
        /// </summary>
        /// <param name="screenPosition">Where the object should be placed</param>
        /// <param name="attemptedObject">The entity to check for placement.</param>
        /// <param name="loadedGameEngine">The engine contains all the objects. Just ObjectDefinitions are needed.</param>
        /// <returns>True if the object is placed successfully. False if placement failed</returns>
        bool PlaceEntity(Vector2 screenPosition, ObjectHandle<EntityBase> attemptedObject, ISystemProvider loadedGameEngine);

        /// <summary>
        /// Returns the topmost entity at the given point
        /// </summary>
        /// <param name="screenPosition">Point where the entity should be</param>
        /// <param name="loadedGameEngine">The engine contains all the objects. Just ObjectDefinitions are needed.</param>
        ObjectHandle<EntityBase> EntityAt(Vector2 screenPosition, ISystemProvider loadedGameEngine);
    }
}
