using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models;
using PocketGameDeveloper.src.UI.Screens.SpriteBuilder.Models;
using CaldaTra.Engine.EditorTools;
using System;
using System.Linq;
using CaldaTra.Engine.AssetManagement;
using CaldaTra.Engine.ContentTypes;

namespace PocketGameDeveloper.src.UI.Screens.SpriteBuilder
{
    /// <summary>
    /// Holds the entity template being edited, together with the list of sprites that can be
    /// imported into it.
    /// </summary>
    public class SpriteSelectionModel
    {
        public ImportableSpritesModel ImportableSprites { get; set; }

        public EntityTemplateModel entityTemplateModel;

        public SpriteSelectionModel(EntityTemplateModel entityTemplateModel, ISystemProvider systemProvider)
        {
            // This result is never read. The call still runs for every new model and needs
            // LoadedGameEngine to provide an IEditorToolsSystem.
            SpriteAnimationTool tool = entityTemplateModel.LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<SpriteAnimationTool>(entityTemplateModel.TemplateEntity);

            this.entityTemplateModel = entityTemplateModel;
            //Let's start out by creating a list of sprites available to import from the currently loaded project.
            ImportableSprites = new ImportableSpritesModel(this.entityTemplateModel.TemplateEntity, this.entityTemplateModel.LoadedGameEngine, systemProvider);
        }
    }

    /// <summary>
    /// This is a container to pass to the relative coordinates of a particular sprite (including its path to reimport) and a fail handler to import a sprite if the user wants.
    /// </summary>
    public class SpriteToImportSelectedEventArgs : EventArgs
    {
        /// <summary>
        /// Internal path to the asset
        /// </summary>
        public string PathToAssetManifest { get; set; }

        /// <summary>
        /// Used to connect, well, to the fail handler from which we came.
        /// </summary>
        public IImportValidationFailedHandler ImportFailHandler { get; set; }

        /// <summary>
        /// Both values are stored as given. A null path or a null handler is not checked here.
        /// </summary>
        public SpriteToImportSelectedEventArgs(string pathToAssetManifest, IImportValidationFailedHandler failHandler)
        {
            this.PathToAssetManifest = pathToAssetManifest;
            this.ImportFailHandler = failHandler;
        }
    }
}
