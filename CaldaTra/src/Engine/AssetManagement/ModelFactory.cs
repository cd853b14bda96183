namespace CaldaTra.Engine.AssetManagement
{
    /// <summary>
    /// The factory registered for model assets.
    /// </summary>
    public class ModelFactory : AssetFactoryBase
    {
        public override string EmptyAssetName => "<NO-NAME MODEL>";
    }
}
