using Microsoft.Xna.Framework;

using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Cameras;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Input;

namespace CaldaTra.Engine.Entities
{
    /// <summary>
    /// Creates a camera (with default camera movement)
    /// </summary>
    public static class CameraFactory
    {
        /// <summary>
        /// creats the a camera entitity with a camera component, camera movement, etc.
        /// </summary>
        /// <param name="Position"></param>
        /// <param name="Target"></param>
        /// <returns></returns>
        public static EntityBase CreatePerspectiveEditorCamera(Vector3 Position, Vector3 Target, ISystemProvider systemProvider)
        {
            EntityBase camera = new EntityBase("Editor Camera", systemProvider);

            // The rotation is the inverse of the look-at view matrix, which turns that view into
            // the camera's world orientation.
            CTransform trans = new CTransform(Position,
                Quaternion.CreateFromRotationMatrix(Matrix.Invert(Matrix.CreateLookAt(Position, Target, Vector3.Up))),
                            Vector3.One, systemProvider);

            //add a transform component to make the entity real, and position it with CTransfom
            camera.AddComponent<CTransform>(new ObjectHandle<CTransform>(trans));


            var cameraComponent = new Camera3D(systemProvider);
            camera.AddComponent<Camera3D>(cameraComponent); //give it a camera component
            camera.AddComponent<CCameraMove>(new CCameraMove(systemProvider)); //move this camera


            return camera;
        }

        /// <summary>
        /// creats the a camera entitity with a camera component, camera movement, etc.
        /// </summary>
        /// <param name="Position"></param>
        /// <param name="Target"></param>
        /// <returns></returns>
        public static EntityBase CreateOrthographicEditorCamera(Vector3 Position, Vector3 Target, ISystemProvider systemProvider)
        {
            EntityBase camera = new EntityBase("Editor Camera", systemProvider);

            CTransform trans = new CTransform(Position,
                Quaternion.CreateFromRotationMatrix(Matrix.Invert(Matrix.CreateLookAt(Position, Target, Vector3.Up))),
                            Vector3.One, systemProvider);

            //add a transform component to make the entity real, and position it with CTransfom
            camera.AddComponent<CTransform>(trans);


            var cameraComponent = new Camera2D(systemProvider);
            camera.AddComponent<Camera2D>(cameraComponent); //give it a camera component
            camera.AddComponent<CCameraMove>(new CCameraMove(systemProvider)); //move this camera


            return camera;
        }
    }
}
