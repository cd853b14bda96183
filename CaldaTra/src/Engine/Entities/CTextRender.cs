/*
 * Keeps a text string, a font handle and blend and depth settings as engine properties, and
 * exposes a draw command and material property block for rendering. The AlphaState and DepthState
 * setters write the stored property and also push the value into the draw command when one exists.
 * Loading is tied to the font property through a DependentPropertyHandleMethodDefinition that is
 * handed actualLoad as its callback. Unload reverses the loaded flag and raises ObjectUnloaded.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Entities;
using CaldaTra.Graphics;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using BlendState = CaldaTra.Graphics.DrawCommandBase.BlendState;
using DepthBuffer = CaldaTra.Graphics.DrawCommandBase.DepthBuffer;

namespace CaldaTra.Engine.Entities
{
    public class CTextRender : ComponentBase, ILoadable
    {
        public string Text { get { return textProperty.Value; } }

        /// <summary>
        /// The setter updates the stored property first and copies the value to the draw command
        /// only if one exists, so until a command is created the property is the only record of the
        /// setting.
        /// </summary>
        public BlendState AlphaState { get { return alphaStateProperty.Value; } set { alphaStateProperty.Value = value; if(_drawCommand != null) { _drawCommand.AlphaState = value; } } }
        public DepthBuffer DepthState { get { return depthStateProperty.Value; } set { depthStateProperty.Value = value; if (_drawCommand != null) { _drawCommand.DepthBufferState = value; } } }
        /// <summary>
        /// These fields are assigned only in InitializeProperties; before that they are null and
        /// any Text or state access dereferences null.
        /// </summary>
        private Property<string> textProperty;
        private Property<BlendState> alphaStateProperty;
        private Property<DepthBuffer> depthStateProperty;
        private Property<ObjectHandle<TextureFontContainer>> fontToUseProperty;

        private DrawCommandIndexedPrimitives _drawCommand;
        public DrawCommandIndexedPrimitives DrawCommand { get { return _drawCommand; } }
        private MaterialPropertyBlock _materialPropertyBlock;
        public MaterialPropertyBlock MaterialPropertyBlock { get { return _materialPropertyBlock; } }

        public event EventHandler ObjectLoaded;
        public event EventHandler ObjectUnloaded;
        public bool HasLoaded { get; private set; }
        private DependentPropertyHandleMethodDefinition dependentLoad;

        private IEngineSystem engineSystem;

        public CTextRender(ISystemProvider systemProvider) : base(systemProvider)
        {
            engineSystem = systemProvider.GetSystem<IEngineSystem>();
        }

        /// <summary>
        /// Chains to the full constructor with AlphaBlend and Default depth, which differs from the
        /// property default of Opaque used when a component is built through the single-argument
        /// constructor.
        /// </summary>
        public CTextRender(string text, ObjectHandle<TextureFontContainer> fontToUse, ISystemProvider systemProvider) : this(text, fontToUse, BlendState.AlphaBlend, DepthBuffer.Default, systemProvider)
        {
            engineSystem = systemProvider.GetSystem<IEngineSystem>();
        }

        /// <summary>
        /// The body writes straight into the property fields, so it relies on InitializeProperties
        /// having already assigned them by the time the base constructor returns.
        /// </summary>
        public CTextRender(string text, ObjectHandle<TextureFontContainer> fontToUse, BlendState alphaState, DepthBuffer depthState, ISystemProvider systemProvider) : base(systemProvider)
        {
            textProperty.Value = text;
            fontToUseProperty.Value = fontToUse;
            alphaStateProperty.Value = alphaState;
            depthStateProperty.Value = depthState;
            engineSystem = systemProvider.GetSystem<IEngineSystem>();
        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();

            // Defaults are empty text, no font, Opaque blending and Default depth, all registered
            // under the "TextRender" category.
            textProperty = GetProperty(CreateProperty("Text", "TextRender", "", true, string.Empty));
            fontToUseProperty = GetProperty(CreateProperty("FontToUse", "TextRender", "", true, (ObjectHandle<TextureFontContainer>)null));
            alphaStateProperty = GetProperty(CreateProperty("AlphaState", "TextRender", "", true, BlendState.Opaque));
            depthStateProperty = GetProperty(CreateProperty("DepthState", "TextRender", "", true, DepthBuffer.Default));

            // Only the font handle property is listed as a dependency, so changing the text or the
            // blend and depth settings does not take part in this load.
            dependentLoad = new DependentPropertyHandleMethodDefinition(new List<Property> { fontToUseProperty }
                                                                    , actualLoad
                                                                    , true
                                                                    , true
                                                                    , systemProvider
                                                                    );
        }

        public override void OnRegistered(EntityBase Entity)
        {
            base.OnRegistered(Entity);
        }

        private void setupDrawCommand()
        {
            throw new NotSupportedException();
        }

        public void Load(ISystemProvider provider)
        {

        }

        /// <summary>
        /// The draw command is set up before HasLoaded is set and ObjectLoaded is raised, so the
        /// flag and the event come only after setup has returned.
        /// </summary>
        private void actualLoad(ISystemProvider systemProvider)
        {
            setupDrawCommand();
            HasLoaded = true;

            if (ObjectLoaded != null)
            {
                ObjectLoaded(this, new EventArgs());
            }
        }

        /// <summary>
        /// Only the flag and the event are touched; the draw command and material property block
        /// fields keep whatever they held.
        /// </summary>
        public void Unload(ISystemProvider provider)
        {
            HasLoaded = false;

            if (ObjectUnloaded != null)
            {
                ObjectUnloaded(this, new EventArgs());
            }
        }
    }
}
