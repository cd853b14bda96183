/*
 * Builds the list of exported sprite animation collections the user can import. The constructor
 * scans the ExportedAssets folder under the default internal game location, creating it when
 * absent, and inspects each subfolder for a manifest. A folder yields an
 * ImportableSpriteAnimationCollectionModel when its JSON manifest deserializes and passes
 * ValidateAsset. That model is added to ImportableSprites through the threading sync system, and
 * its import click is re-raised as OnImportSelected with the manifest path. HandleImportFailed
 * supplies the message shown when an import later fails validation.
 */
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using CaldaTra.Structures;
using CaldaTra.Threading;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace PocketGameDeveloper.src.UI.Screens.SpriteBuilder.Models
{
    public class ImportableSpritesModel : BasePropertyChangeNotifier, IImportValidationFailedHandler
    {
        #region Properties

        /// <summary>
        /// Replacing the whole list raises a change notification, while models found during the
        /// scan are added one by one through Threadsafe_Add_Model.
        /// </summary>
        private NotifyingList<ImportableSpriteAnimationCollectionModel> importableSprites;
        public NotifyingList<ImportableSpriteAnimationCollectionModel> ImportableSprites
        {
            get { return importableSprites; }
            set
            {
                importableSprites = value;
                NotifyPropertyChange("ImportableSprites");
            }
        }

        #endregion

        #region Events

        public event EventHandler<SpriteToImportSelectedEventArgs> OnImportSelected;

        #endregion

        private ISystemProvider systemProvider;
        private ISystemProvider loadedGame;
        private IThreadingSyncSystem threadSystem;
        private EntityBase toImportInto;

        public ImportableSpritesModel(EntityBase toImportInto,  ISystemProvider loadedGame, ISystemProvider systemProvider)
        {
            this.loadedGame = loadedGame;
            this.systemProvider = systemProvider;
            this.toImportInto = toImportInto;
            ImportableSprites = new NotifyingList<ImportableSpriteAnimationCollectionModel>();

            BuildData();
        }

        private void BuildData()
        {
            var filePathSystem = systemProvider.GetSystem<IFilePathSystem>();
            var fileSystem = systemProvider.GetSystem<IFileSystemAccessor>();
            // Kept in a field so the per-folder scans can queue list additions on it.
            threadSystem = systemProvider.GetSystem<IThreadingSyncSystem>();

            var exportedSpritesPrefix = filePathSystem.DefaultGameLocation(FileDriveType.Internal);
            exportedSpritesPrefix = System.IO.Path.Combine(exportedSpritesPrefix, "ExportedAssets");

            if(!fileSystem.DirectoryExists(exportedSpritesPrefix))
            {
                fileSystem.CreateDirectory(exportedSpritesPrefix);
            }

            // Each enumerated subfolder is treated as one candidate collection.
            var subFolders = fileSystem.EnumerateDirectory(exportedSpritesPrefix, FileEnumerationType.DirectoriesAbsolute);
            foreach (var iter in subFolders)
            {
                CheckAndPopulateExportedSpriteAnimations(iter, fileSystem);
            }
        }

        /// <summary>
        /// Takes the first file, in enumeration order, whose name ends with .anims-j or .anims-p as
        /// the folder's manifest, and a folder with neither adds nothing. Only a JSON manifest is
        /// read further, so a folder whose first match is .anims-p also adds nothing.
        /// </summary>
        private async Task CheckAndPopulateExportedSpriteAnimations(string directory, IFileSystemAccessor fileSystem)
        {
            var files = fileSystem.EnumerateDirectory(directory, FileEnumerationType.FilesRelative);
            string foundManifest = string.Empty;
            bool foundJSON = false;
            bool foundProtoB = false;
            foreach(var file in files)
            {
                if(file.EndsWith(".anims-j", StringComparison.InvariantCulture))
                {
                    foundManifest = file;
                    foundJSON = true;
                    break;
                }
                else if (file.EndsWith(".anims-p", StringComparison.InvariantCulture))
                {
                    foundManifest = file;
                    foundProtoB = true;
                    break;
                }
            }

            if(string.IsNullOrEmpty(foundManifest))
            {
                return;
            }

            if (foundJSON)
            {
                CaldaTra.Engine.AssetManagement.Models.AssetData data = null;
                string trueText = string.Empty;
                using (var stream = fileSystem.FileReadStream(foundManifest, new FileDriveTypeDefinition(FileDriveType.Internal)))
                {
                    using (var sr = new System.IO.StreamReader(stream))
                    {
                        string text = await sr.ReadToEndAsync();
                        trueText = text;
                        // This first parse as AssetData only confirms that the text yields a
                        // non-null object; the same text is parsed again below as
                        // SpriteAnimationCollectionData for the model.
                        data = Newtonsoft.Json.JsonConvert.DeserializeObject<CaldaTra.Engine.AssetManagement.Models.AssetData>(trueText);
                    }
                }

                if(data != null)
                {
                    var previewVM = new ImportableSpriteAnimationCollectionModel(directory, foundManifest, Newtonsoft.Json.JsonConvert.DeserializeObject<CaldaTra.Engine.AssetManagement.Models.SpriteAnimationCollectionData>(trueText), systemProvider);
                    // Folders that fail validation are dropped here; any failure details are
                    // logged inside ValidateAsset.
                    if(previewVM.ValidateAsset())
                    {
                        previewVM.OnImportThisAnimationCollection += CollectionModel_OnImportThisAnimationCollection;
                        // The model is not added directly; the bound list changes only when the
                        // threading sync system runs Threadsafe_Add_Model.
                        threadSystem.RegisterThreadedAction(new ThreadedActionParameters<ImportableSpriteAnimationCollectionModel>(Threadsafe_Add_Model, previewVM));
                    }
                }
            }
        }

        private void Threadsafe_Add_Model(ImportableSpriteAnimationCollectionModel collectionModel)
        {
            ImportableSprites.Add(collectionModel);
        }


        private void CollectionModel_OnImportThisAnimationCollection(object sender, ImportableSpriteAnimationCollectionModel.ImportThisEventArgs e)
        {
            HandleImport(e.ToImport);
        }

        /// <summary>
        /// Forwards the chosen collection's manifest path, together with this model, to subscribers
        /// of OnImportSelected.
        /// </summary>
        private void HandleImport(ImportableSpriteAnimationCollectionModel toImport)
        {
            // trigger event bubble up
            if (OnImportSelected != null)
                OnImportSelected.Invoke(this, new SpriteToImportSelectedEventArgs(toImport.PathToAssetManifest, this));
        }

        /// <summary>
        /// Ignores both arguments and always returns the same fixed message.
        /// </summary>
        public string HandleImportFailed(string pathToManifest, SpriteAnimationExporterImporter.ValidateSpriteAnimationsPackageResults validateResults)
        {
            // For now just send a message that the asset fails to import and let them know that for help ask for discord help
            return "Something seems to be wrong with that exported asset, try a differenet one or ask in Discord for help, sorry =/";
        }
    }
}
