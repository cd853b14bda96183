using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.Lights;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Graphics;

namespace CaldaTra.Engine.ContentTypes
{
    /// <summary>
    /// The engine's shader asset: a compiled MonoGame <see cref="Microsoft.Xna.Framework.Graphics.Effect"/>
    /// that materials, property blocks and lights write their values into by parameter name before
    /// a draw command applies its passes.
    /// </summary>
    public class Shader : ISerializableReferenceAsset
    {
        /// <summary>
        /// The "UVFlip" value that leaves a sprite unmirrored: packed as (signX, centreX, signY,
        /// centreY), a sign of 1 keeps the axis and the centres are then not used.
        /// </summary>
        public static readonly Vector4 UV_FLIP_DEFAULT = new Vector4(1f, 0f, 1f, 0f);

        private ISystemProvider systemProvider;

        public Effect Effect { get; private set; }

        public ulong SerializedAssetId { get; set; }

        public ISystemProvider OriginSystemProvider
        {
            get { return systemProvider; }
        }

        public Shader(Effect effect, ISystemProvider systemProvider)
        {
            Effect = effect;
            this.systemProvider = systemProvider;
        }

        /// <summary>
        /// Writes every property of the material's property block into the effect, in the block's
        /// insertion order.
        /// </summary>
        public void ApplyMaterialProperties(ObjectHandle<Material> material)
        {
            ApplyMaterialProperties(material.Ref.PropertyBlock);
        }

        public void ApplyMaterialProperties(ObjectHandle<MaterialPropertyBlock> propertyBlock)
        {
            List<MaterialProperty> properties = propertyBlock.Ref.MaterialPropertiesList;
            for (int i = 0; i < properties.Count; i++)
            {
                properties[i].ApplyValueToShader(this);
            }
        }

        /// <summary>
        /// Sets the light in slot index with the parameter names MonoGame's own effects use, e.g.
        /// DirLight0Direction, DirLight0DiffuseColor and DirLight0SpecularColor. The direction is
        /// the light's world forward, which the lighting service turns with the light's transform.
        /// </summary>
        public void ApplyDirectionalLight(SDirectionalLight light, int index)
        {
            string prefix = "DirLight" + index;
            SetValue(prefix + "Direction", light.WorldForward);
            SetValue(prefix + "DiffuseColor", light.DiffuseColor.ToVector3());
            SetValue(prefix + "SpecularColor", light.SpecularColor.ToVector3());
        }

        // A material may carry values this effect does not declare; those are skipped, so one
        // property block can be drawn with different shaders.
        public void SetValue(string key, bool value)
        {
            Parameter(key)?.SetValue(value);
        }

        public void SetValue(string key, float value)
        {
            Parameter(key)?.SetValue(value);
        }

        public void SetValue(string key, float[] value)
        {
            Parameter(key)?.SetValue(value);
        }

        public void SetValue(string key, int value)
        {
            Parameter(key)?.SetValue(value);
        }

        public void SetValue(string key, Matrix value)
        {
            Parameter(key)?.SetValue(value);
        }

        public void SetValue(string key, Vector3 value)
        {
            Parameter(key)?.SetValue(value);
        }

        public void SetValue(string key, Vector4 value)
        {
            Parameter(key)?.SetValue(value);
        }

        private EffectParameter Parameter(string key)
        {
            return Effect?.Parameters[key];
        }

        /// <summary>
        /// A shader references no other asset, so nothing is unloaded along with it.
        /// </summary>
        public void AssembleUnloadGroup(HashSet<ISerializableReferenceAsset> allToUnload)
        {
        }

        /// <summary>
        /// A shader owns no handles.
        /// </summary>
        public void RetrieveAllHandles(List<ObjectHandle> allHandlesOwned)
        {
        }

        /// <summary>
        /// The effect belongs to the content manager it was loaded through, which disposes it.
        /// </summary>
        public void HandleAssetUnloaded()
        {
        }
    }
}
