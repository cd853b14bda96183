/*
 * Represents one exported sprite animation collection that the user can import. It keeps the
 * folder and manifest paths with the parsed collection data, shows a preview texture, checks that
 * the collection's files are present and raises an event when the user picks it. The constructor
 * first installs a placeholder texture. If the data names a preview image, it then reads that PNG
 * and hands the bytes to the threading sync system, whose callback builds the real texture and
 * replaces the placeholder. ValidateAsset looks for the preview and each atlas file under the
 * folder and records crash-log details through LogValidateFailure when a file cannot be found by
 * its built path.
 */
using Microsoft.Xna.Framework;
using CaldaTra;
using CaldaTra.Engine.AssetManagement.Models;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Graphics;
using CaldaTra.Platform;
using CaldaTra.Structures;
using CaldaTra.Threading;
using CaldaTra.UI;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PocketGameDeveloper.src.UI.Screens.SpriteBuilder.Models
{
    public class ImportableSpriteAnimationCollectionModel : BasePropertyChangeNotifier
    {
        #region Event Args

        /// <summary>
        /// Carries the collection the user chose, so a handler subscribed to several models can
        /// tell which one was clicked.
        /// </summary>
        public class ImportThisEventArgs :  EventArgs
        {
            public ImportableSpriteAnimationCollectionModel ToImport { get; set; }

            public ImportThisEventArgs(ImportableSpriteAnimationCollectionModel toImport)
            {
                ToImport = toImport;
            }
        }

        #endregion

        #region Properties

        private ObjectHandle<STexture> previewImage;
        /// <summary>
        /// There is no equality check, so every set raises a change notification, including the
        /// swap from placeholder to loaded preview.
        /// </summary>
        public ObjectHandle<STexture> PreviewImage
        {
            get { return previewImage; }
            set
            {
                previewImage = value;
                NotifyPropertyChange("PreviewImage");
            }
        }

        /// <summary>
        /// Source rectangle into PreviewImage; this class always sets it to cover the whole
        /// texture, so a 64 by 48 image gives 0, 0, 64, 48.
        /// </summary>
        private Rectangle previewImageSource;
        public Rectangle PreviewImageSource
        {
            get { return previewImageSource; }
            set
            {
                previewImageSource = value;
                NotifyPropertyChange("PreviewImageSource");
            }
        }

        public string PathToDirectory { get; set; }
        public string PathToAssetManifest { get; set; }
        /// <summary>
        /// Empty when the data has no preview image name; otherwise the directory combined with
        /// that name.
        /// </summary>
        public string PreviewImagePath { get; set; }

        private ISystemProvider systemProvider;
        private SpriteAnimationCollectionData assetData;
        private string fullPathToPreview;

        #endregion

        #region Events

        public event EventHandler<ImportThisEventArgs> OnImportThisAnimationCollection;

        #endregion

        public ImportableSpriteAnimationCollectionModel(string pathToDirectory, string pathToManifest, SpriteAnimationCollectionData assetData, ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;

            PathToDirectory = pathToDirectory;
            PathToAssetManifest = pathToManifest;
            this.assetData = assetData;

            if(string.IsNullOrEmpty(assetData.PreviewImageName))
            {
                PreviewImagePath = string.Empty;
            }
            else
            {
                PreviewImagePath = System.IO.Path.Combine(PathToDirectory, assetData.PreviewImageName);
            }

            // Preview image loaded async after built, until then fill with "cardanis" empty image
            // I want it to be null, but null causes crash when using as Rectangle for SpriteImages
            var cardanisImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<STexture>("cardanis");
            // The source rectangle is taken from the placeholder's own size, so it matches
            // whichever texture is current.
            PreviewImage = cardanisImage;
            PreviewImageSource = new Rectangle(0,0, PreviewImage.Ref.Width, PreviewImage.Ref.Height);

            // Without a preview name nothing replaces the placeholder, so it stays for the life of
            // the model.
            if(!string.IsNullOrEmpty(PreviewImagePath))
            {
                PopulatePreviewImage();
            }
        }

        /// <summary>
        /// Reads the whole preview file into a byte array and queues Threadsafe_Handle_Preview_Load
        /// with it on the threading sync system; the texture itself is created in that callback,
        /// not here.
        /// </summary>
        private async Task PopulatePreviewImage()
        {
            await Task.Delay(0);  // Yield so UI thread can load

            var fileSystem = systemProvider.GetSystem<IFileSystemAccessor>();
            byte[] pngData = null;
            using (var imageStream = fileSystem.FileReadStream(PreviewImagePath, new FileDriveTypeDefinition(FileDriveType.Internal)))
            {
                using (var memstream = new System.IO.MemoryStream())
                {
                    imageStream.CopyTo(memstream);
                    pngData = memstream.ToArray();
                    systemProvider.GetSystem<IThreadingSyncSystem>().RegisterThreadedAction(new ThreadedActionParameters<byte[]>(Threadsafe_Handle_Preview_Load, pngData));
                }
            }
        }

        /// <summary>
        /// Decodes the PNG bytes with point filtering and clamped addressing, then swaps the
        /// placeholder for the new texture and sets the source rectangle to its full size.
        /// </summary>
        private void Threadsafe_Handle_Preview_Load(byte[] pngData)
        {
            var factory = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<CaldaTra.Engine.AssetManagement.TextureFactory>();
            var image = factory.CreateTextureFromPNG(pngData, new TextureSamplerKey(Microsoft.Xna.Framework.Graphics.TextureFilter.Point, Microsoft.Xna.Framework.Graphics.TextureAddressMode.Clamp));
            PreviewImage = image;
            PreviewImageSource = new Rectangle(0, 0, image.Ref.Width, image.Ref.Height);
        }

        /// <summary>
        /// Validating the asset is fairly straightforward we just need to make sure these things exist:
        /// 1. Preview Image still appears on machine (that is textures will point to missing things but couldn't identify because it doesn't strictly matter)
        /// 2. Make sure the actual atlas image(s) associated with animations exists
        /// </summary>
        /// <returns>boolean say'n pass or fail</returns>
        public bool ValidateAsset()
        {
            // The folder is listed once up front; the listing is a second check when FileExists
            // reports a built path missing, and it is passed to the crash log.
            var fileSystem = systemProvider.GetSystem<IFileSystemAccessor>();
            var previewImageName = assetData.PreviewImageName;
            var toLog = fileSystem.EnumerateDirectory(PathToDirectory, FileEnumerationType.FilesAbsolute);
            // A missing preview fails validation only when no listed file ends with its name, and
            // in that case false is returned without logging; if some listed file does end with
            // the name, the mismatch is logged and validation carries on.
            if(!string.IsNullOrEmpty(previewImageName) && !fileSystem.FileExists(PreviewImagePath, new FileDriveTypeDefinition(FileDriveType.Internal)))
            {
                var result = toLog.Where(a => a.EndsWith(previewImageName, StringComparison.InvariantCulture));
                if(result.Count() > 0)
                {
                    LogValidateFailure("File system says built path for preview doesn't exist but found one in enumerate for file " + previewImageName, null, toLog);
                }
                else
                {
                    return false;
                }
            }

            // Spot check that atlases exist
            foreach(var atlas in assetData.Atlases)
            {
                // Each atlas is checked the same way as the preview, except that a truly missing
                // atlas is logged before false is returned; an empty atlas list lets the loop pass
                // without checks.
                var atlasFile = atlas.TextureFileName;
                var buildPath = System.IO.Path.Combine(PathToDirectory, atlasFile);

                if(!fileSystem.FileExists(buildPath, new FileDriveTypeDefinition(FileDriveType.Internal)))
                {
                    var result = toLog.Where(a => a.EndsWith(atlasFile, StringComparison.InvariantCulture));
                    if(result.Count() > 0)
                    {
                        LogValidateFailure("File system says built path doesn't exist but found one in enumerate for file " + atlasFile, null, toLog);
                    }
                    else
                    {
                        LogValidateFailure("Asset file listed in asset is missing with name " + atlasFile, null, toLog);
                        return false;
                    }
                }
            }

            // Reached when the preview is absent from the data or was found, and every atlas was
            // found either by path or by name in the listing.
            return true;
        }

        /// <summary>
        /// Attaches the folder name, the preview file name, the names of all listed files and the
        /// expected atlas names as crash-log keys, then records a
        /// SpriteAssetFailedValidationException with the message and, when given, the inner
        /// exception.
        /// </summary>
        private void LogValidateFailure(string failureMessage, Exception ex, List<string> enumeratedFiles)
        {
            var logs = systemProvider.GetSystem<IAnalyticsSystem>();
            var fileSystem = systemProvider.GetSystem<IFileSystemAccessor>();
            logs.CrashSetString("AssetNameFolder", fileSystem.DirectoryNameFromPathActual(PathToDirectory));
            logs.CrashSetString("AttemptedPreviewPath", fileSystem.FileNameFromPath(PreviewImagePath));
            logs.CrashSetString("EnumeratedFiles", string.Join(",", enumeratedFiles.Select(a => fileSystem.FileNameFromPath(a))));
            logs.CrashSetString("ExpectedAtlases", string.Join(",", assetData.Atlases.Select(a => a.TextureFileName)));

            if(ex == null)
            {
                logs.CrashRecordException(new SpriteAssetFailedValidationException(failureMessage));
            }
            else
            {
                logs.CrashRecordException(new SpriteAssetFailedValidationException(failureMessage, ex));
            }
        }

        /// <summary>
        /// Has a click handler's signature so it can be wired to a UI control; it raises
        /// OnImportThisAnimationCollection with this model only when there is a subscriber.
        /// </summary>
        public void ImportThisClicked(object src, ScreenLocationClickedArgs args)
        {
            if (OnImportThisAnimationCollection != null)
                OnImportThisAnimationCollection(this, new ImportThisEventArgs(this));
        }
    }
}
