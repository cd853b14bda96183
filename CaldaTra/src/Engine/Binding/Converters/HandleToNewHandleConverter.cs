/*
 * Turns an existing ObjectHandle or a serializable reference asset into a handle requested from
 * the asset cache system. An ObjectHandle is resolved through its BaseRef rather than returned as
 * is. Both directions run identical logic, so the converter is symmetric. Any other input,
 * including null, yields null.
 */
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Binding.Converters
{
    public class HandleToNewHandleConverter : IDataConverter
    {
        private ISystemProvider systemProvider;

        public HandleToNewHandleConverter(ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
        }

        public object ConvertFromSourceToTarget(object source)
        {
            if (source is ObjectHandle srcHandle)
            {
                // The provider is asked for the cache system on each conversion rather than once
                // in the constructor.
                return systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(srcHandle.BaseRef);
            }
            else if (source is ISerializableReferenceAsset srAsset)
            {
                return systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(srAsset);
            }

            return null;
        }

        public object ConvertFromTargetBackToSource(object target)
        {
            if (target is ObjectHandle srcHandle)
            {
                return systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(srcHandle.BaseRef);
            }
            else if (target is ISerializableReferenceAsset srAsset)
            {
                return systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(srAsset);
            }

            return null;
        }
    }
}
