namespace CaldaTra.Engine.Entities
{
    /// <summary>
    /// The layer indices of a CTileMap's LayerMap. Gameplay reads the middle layer (index 1) as
    /// the one its shots and pickups meet; back is drawn behind it and front before it, as
    /// CTileMap.SetLayer steps each higher index further from the camera.
    /// </summary>
    public class TileLayerInformation
    {
        public enum TileZLayer
        {
            BACK_LAYER = 2,
            MIDDLE_LAYER = 1,
            FRONT_LAYER = 0,
        }
    }
}
