namespace CaldaTra.Engine.AssetManagement
{
    /// <summary>
    /// The factory registered for material assets.
    /// </summary>
    public class MaterialFactory : AssetFactoryBase
    {
        public override string EmptyAssetName => "<NO-NAME MATERIAL>";
    }
}
