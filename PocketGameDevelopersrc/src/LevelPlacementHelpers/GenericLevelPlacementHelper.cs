/*
 * Places entities on a flat plane by converting a screen position through the loaded game's camera
 * into world space and setting the depth to zero. Placement is always allowed, and no entity is
 * ever reported under a screen position.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets.Complex;

namespace PocketGameDeveloper.src.LevelPlacementHelpers
{
    public class GenericLevelPlacementHelper : ILevelPlacementHelper
    {
        public void CalculatePlacement(Vector2 screenPosition, ObjectHandle<EntityBase> attemptedObject, ISystemProvider loadedGameEngine, out Vector3 placementPosition, out bool canPlace)
        {
            var position = screenPosition;
            var loadedGame = loadedGameEngine.GetSystem<IEngineSystem>();

            // The screen point is first turned into homogeneous screen coordinates and then
            // unprojected at depth 0.1. Forcing Z to 0 afterwards puts every result on the z = 0
            // plane, whatever that depth gave.
            var worldPosition = loadedGameEngine.GetSystem<IEngineSystem>().Engine.Camera.ScreenToWorldSpace(MouseObject.MousePositionToHomogenousScreenPosition(position, loadedGame.Engine), 0.1f);
            worldPosition.Z = 0;
            placementPosition = worldPosition;
            canPlace = true;
        }

        public ObjectHandle<EntityBase> EntityAt(Vector2 screenPosition, ISystemProvider loadedGameEngine)
        {
            return null;
        }

        public bool PlaceEntity(Vector2 screenPosition, ObjectHandle<EntityBase> attemptedObject, ISystemProvider loadedGameEngine)
        {
            var position = screenPosition;
            var loadedGame = loadedGameEngine.GetSystem<IEngineSystem>();

            var worldPosition = loadedGameEngine.GetSystem<IEngineSystem>().Engine.Camera.ScreenToWorldSpace(MouseObject.MousePositionToHomogenousScreenPosition(position, loadedGame.Engine), 0.1f);
            worldPosition.Z = 0;

            // Writes the same z = 0 world position that CalculatePlacement reports straight onto
            // the entity's transform, and returns true without any checks.
            attemptedObject.Ref.Transform.Ref.Position = worldPosition;
            return true;
        }
    }
}
