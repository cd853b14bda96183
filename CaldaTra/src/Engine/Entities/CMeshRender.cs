/*
 * Turns one model into a set of pooled indexed-primitive draw commands, one per mesh part, when
 * the component is registered with an entity. OnRegistered fills _drawCommands and
 * _meshSpecificPropertyBlocks in the same loop, so the two lists are index-aligned and each
 * command owns one World matrix block. UpdateMatrices later writes the entity's world matrix into
 * every block. CalculateLightPriorities hands the current directional lights to each command. Both
 * methods rely on OnRegistered having run first.
 */
using System.Collections.Generic;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Lights;
using CaldaTra.Engine.Services;
using CaldaTra.Engine.Systems;
using CaldaTra.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.Referencing;

namespace CaldaTra.Engine.Entities
{
    //Handles rendering of a standard mesh
    public class CMeshRender : ComponentBase, ILightableComponent, IRenderable
    {
        /// <summary>
        /// The model that should be drawn during this component's draw cycle
        /// </summary>
        private ObjectHandle<SModel> _modelToDraw;

        /// <summary>
        /// The material to override the default materials for this model
        /// </summary>
        private ObjectHandle<Material> _materialToUse;

        /// <summary>
        /// All of the draw commmands needed to render this component
        /// </summary>
        private List<DrawCommandBase> _drawCommands;
        /// <summary>
        /// Returns the component's own list rather than a copy, so changes made by callers affect
        /// what gets drawn.
        /// </summary>
        public List<DrawCommandBase> DrawCommands
        {
            get
            {
                return _drawCommands;
            }
        }

        /// <summary>
        /// Cached count of _drawCommands, taken at the end of OnRegistered;
        /// CalculateLightPriorities loops up to this value.
        /// </summary>
        private int _numberDrawCommands;
        public int NumberDrawCommands
        {
            get
            {
                return _numberDrawCommands;
            }
        }

        private Matrix[] _drawBoneMatrices;
        public Matrix[] DrawBoneMatrices
        {
            get
            {
                return _drawBoneMatrices;
            }
        }

        /// <summary>
        /// One World-matrix block handle per mesh part, added in the same iteration as its draw
        /// command.
        /// </summary>
        private List<ObjectHandle<MaterialPropertyBlock>> _meshSpecificPropertyBlocks;

        private DirectionalLightingService directionalLights;
        private IEngineSystem engineSystem;

        public CMeshRender(ISystemProvider systemProvider) 
            : base(systemProvider)
        {
            engineSystem = systemProvider.GetSystem<IEngineSystem>();
        }

        /// <summary>
        /// Chains to the model-only constructor, so the lists are created there before the override
        /// material is stored.
        /// </summary>
        public CMeshRender(ObjectHandle<SModel> ModelToUse, ObjectHandle<Material> MaterialToUse, ISystemProvider systemProvider)
            : this(ModelToUse, systemProvider)
        {
            _materialToUse = MaterialToUse;
            engineSystem = systemProvider.GetSystem<IEngineSystem>();
        }

        public CMeshRender(ObjectHandle<SModel> ModelToUse, ISystemProvider systemProvider)
            : base(systemProvider)
        {
            _modelToDraw = ModelToUse;
            _meshSpecificPropertyBlocks = new List<ObjectHandle<MaterialPropertyBlock>>();
            _drawCommands = new List<DrawCommandBase>();
            engineSystem = systemProvider.GetSystem<IEngineSystem>();
        }

        public override void OnRegistered(EntityBase Entity)
        {
            base.OnRegistered(Entity);

            // Fetches the service registered under id 40200; the as-cast yields null if it is not
            // a DirectionalLightingService, and then CalculateLightPriorities does nothing.
            directionalLights = systemProvider.GetSystem<IServiceManagerSystem>().GetService(40200) as DirectionalLightingService;

            // Walks every part of every mesh; for example, meshes with 3 and 1 parts give 4 draw
            // commands and 4 blocks.
            for (int i = 0; i < _modelToDraw.Ref.Meshes.Length; i++)
            {
                SModelMesh mesh = _modelToDraw.Ref.Meshes[i];

                for(int n = 0; n < mesh.MeshParts.Count; n++)
                {
                    SModelMeshPart meshPart = mesh.MeshParts[n];

                    DrawCommandIndexedPrimitives drawCommand = systemProvider.GetSystem<IGraphicsSystem>().GetDrawCommandPool().GetDrawCommandFromPool<DrawCommandIndexedPrimitives>();

                    // The shader always comes from the part's own material, even when an override
                    // material is set below; the draw range uses the part's vertex offset, start
                    // index and primitive count.
                    drawCommand.Setup
                    (
                        meshPart.Material.Ref.ShaderToUse,
                        DrawCommandBase.BlendState.Opaque,
                        DrawCommandBase.DepthBuffer.Default,
                        meshPart.Vertices.Buffer,
                        meshPart.Indices.Buffer,
                        PrimitiveType.TriangleList,
                        meshPart.VertexOffset,
                        meshPart.StartIndex,
                        meshPart.PrimitiveCount,
                        engineSystem.Engine.RuntimeInstanceId,
                        SerializedAssetId);


                    //Create the world matrix
                    MaterialPropertyBlock drawWorldMatrixBlock = new MaterialPropertyBlock(new List<MaterialProperty>() { new MaterialPropertyMatrix("World", Matrix.Identity) }, systemProvider);

                    // Each block starts with an identity World matrix, so parts draw untransformed
                    // until UpdateMatrices runs; the handle comes from the asset cache reached
                    // through the entity's engine.
                    ObjectHandle<MaterialPropertyBlock> drawWorldMatrixBlockHandle = Entity.Engine.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(drawWorldMatrixBlock);
                    _meshSpecificPropertyBlocks.Add(drawWorldMatrixBlockHandle);

                    //Set material
                    if(_materialToUse != null && _materialToUse.Ref != null)
                    {
                        // The override applies only when both the handle and its Ref are non-null;
                        // otherwise the part keeps its own material.
                        drawCommand.SetMaterial(_materialToUse);
                    }
                    else
                    {
                        drawCommand.SetMaterial(meshPart.Material);
                    }
                    drawCommand.AddMaterialPropertyBlock(drawWorldMatrixBlockHandle);
                    _drawCommands.Add(drawCommand);
                }
            }

            _numberDrawCommands = _drawCommands.Count;
        }

        /// <summary>
        /// Writes the same world matrix into every part's block, so all parts of the model share
        /// one transform.
        /// </summary>
        public void UpdateMatrices(Matrix world, GameTime gameTime)
        {
            for (int i = 0; i < _meshSpecificPropertyBlocks.Count; i++)
            {
                ObjectHandle<MaterialPropertyBlock> drawWorldMatrixBlockHandle = _meshSpecificPropertyBlocks[i];
                ((MaterialPropertyMatrix)drawWorldMatrixBlockHandle.Ref.MaterialProperties["World"]).Value = world;
            }
        }

        public void CalculateLightPriorities(CTransform Transform)
        {
            // Every command receives the whole current list of directional lights; this method
            // does no per-command selection.
            if(directionalLights != null)
            {
                List<SDirectionalLight> allLights = directionalLights.AllCurrentDirectionalLights;

                for (int i = 0; i < _numberDrawCommands; i++)
                {
                    DrawCommands[i].SetLights(allLights);
                }
            }
        }
    }
}
