/*
 * Holds a set of named material properties plus an indexed texture array, and is attached to draw
 * commands by handle. Each property lands both in an ordered list and in a dictionary keyed by its
 * Key, and both add paths keep the two in step. The texture array grows on demand as slots are
 * assigned. The system provider given at construction is reported back as the origin provider.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Graphics
{
    public class MaterialPropertyBlock : ISerializableReferenceAsset
    {
        private Dictionary<string, MaterialProperty> _materialProperties;
        private List<CaldaTra.Engine.ContentTypes.MaterialProperty> _materialPropertiesList;
        private ObjectHandle<STexture>[] textures;

        private ISystemProvider systemProvider;

        /// <summary>
        /// Returns the live dictionary, so a lookup such as MaterialProperties["World"] can change
        /// a property's value in place.
        /// </summary>
        public Dictionary<string, MaterialProperty> MaterialProperties
        {
            get { return _materialProperties; }
        }

        public List<MaterialProperty> MaterialPropertiesList
        {
            get { return _materialPropertiesList; }
        }

        public ObjectHandle<STexture>[] Textures
        {
            get { return textures; }
        }


        public MaterialPropertyBlock(ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            _materialPropertiesList = new List<MaterialProperty>();
            _materialProperties = new Dictionary<string, MaterialProperty>();
            // Starts as an empty array, so SetTexture can always compare against a non-null
            // Length.
            textures = new ObjectHandle<STexture>[0];
        }

        public MaterialPropertyBlock(List<MaterialProperty> MaterialPropertiesList, ISystemProvider systemProvider) : this(systemProvider)
        {
            // Entries are copied one by one into this block's own list, so the caller's list is
            // not shared.
            for (int i = 0; i < MaterialPropertiesList.Count; i++)
            {
                this._materialPropertiesList.Add(MaterialPropertiesList[i]);
                this._materialProperties.Add(MaterialPropertiesList[i].Key, MaterialPropertiesList[i]);
            }
        }

        public void SetTexture(ObjectHandle<STexture> texture, int index)
        {
            // Growth sizes the array to exactly index + 1 and copies the old slots; any skipped
            // slots stay null. Example: an empty array and SetTexture(t, 2) give length 3, with
            // slots 0 and 1 null.
            if (index >= textures.Length)
            {
                ObjectHandle<STexture>[] replaceTextures = new ObjectHandle<STexture>[index + 1];
                for (int i = 0; i < textures.Length; i++)
                {
                    replaceTextures[i] = textures[i];
                }
                textures = replaceTextures;
            }
            textures[index] = texture;
        }

        public void AddMaterialProperty(MaterialProperty PropertyValue)
        {
            _materialPropertiesList.Add(PropertyValue);
            // A Key already present makes Dictionary.Add throw, so property keys must be unique
            // within a block.
            _materialProperties.Add(PropertyValue.Key, PropertyValue);
        }

        #region ISerializableReferenceAsset Members

        public void AssembleUnloadGroup(HashSet<ISerializableReferenceAsset> allToUnload)
        {
            throw new NotImplementedException();
        }

        public void RetrieveAllHandles(List<ObjectHandle> allHandlesOwned)
        {
            throw new NotImplementedException();
        }

        public void HandleAssetUnloaded()
        {
            throw new NotImplementedException();
        }

        public ulong SerializedAssetId { get; set; }

        public ISystemProvider OriginSystemProvider
        {
            get { return systemProvider; }
        }
        #endregion
    }
}
