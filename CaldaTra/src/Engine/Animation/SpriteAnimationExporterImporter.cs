/*
 * Imports and exports sprite animation packs made of a JSON manifest, one or more PNG atlas images
 * and a preview PNG. On export, ExportSpriteAnimationCollection collects the unique animations,
 * sprite images and source atlases, asks RepackAllImages where each unique image goes in new
 * atlases, copies pixels with CopyFromSourceToDest and cuts a preview from the first unique image;
 * ExportSpriteAnimationCollectionDataToLocation then writes the atlas PNGs, Preview.png and the
 * manifest. On import, ValidateSpiteAssetPackIsImportable checks that the manifest parses and that
 * the named atlas and preview files exist. ImportSprtieAnimationsIntoSpriteAnimationCollection
 * then copies every manifest sprite into editor-created sprite images and rebuilds the animations
 * while the editor tools' asset saving is paused.
 */
using BigGustave;
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using CaldaTra.Engine.AssetManagement;
using CaldaTra.Engine.AssetManagement.Models;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace CaldaTra.Engine.Animation
{
    public static class SpriteAnimationExporterImporter
    {
        /// <summary>
        /// The manifest's file suffix selects its format; the import and validation paths only
        /// parse the JSON one.
        /// </summary>
        public const string AnimationManifestExtensionJson = ".anims-j";
        public const string AnimationManifestExtensionProto = ".anims-p";

        /// <summary>
        /// Returns the animations it creates, in manifest order; animations that were on the entity
        /// before the call are disassociated at the end, after the new ones exist.
        /// </summary>
        public static List<SpriteAnimation> ImportSprtieAnimationsIntoSpriteAnimationCollection(EntityBase importInto, bool fromStore, ISystemProvider systemProvider, string pathToAssetManifest)
        {
            IFileSystemAccessor fsa = systemProvider.GetSystem<IFileSystemAccessor>();
            bool useJson = false;
            bool useProtobuf = false;
            // Atlas file names in the manifest are resolved relative to this folder, the one
            // holding the manifest.
            string assetGetRootPath = fsa.DirectoryNameFromPath(pathToAssetManifest);
            // EndsWith with InvariantCulture is case-sensitive, so a suffix such as ".ANIMS-J"
            // matches neither branch and ends in the throw below.
            if (pathToAssetManifest.EndsWith(AnimationManifestExtensionJson, StringComparison.InvariantCulture))
            {
                useJson = true;
                useProtobuf = false;
            }
            else if (pathToAssetManifest.EndsWith(AnimationManifestExtensionProto, StringComparison.InvariantCulture))
            {
                useJson = false;
                useProtobuf = true;
            }

            SpriteAnimationCollectionData jsonData = null;
            // The manifest is read from the Packaged drive, the same drive the exporter writes to.
            using (Stream assetJsonStream = fsa.FileReadStream(pathToAssetManifest, new FileDriveTypeDefinition(FileDriveType.Packaged)))
            {
                if (useJson)
                {
                    using (StreamReader sr = new StreamReader(assetJsonStream))
                    {
                        string jsonFullStr = sr.ReadToEnd();
                        jsonData = JsonConvert.DeserializeObject<SpriteAnimationCollectionData>(jsonFullStr);
                    }
                }
                else
                {
                    // Any manifest that is not JSON, including the ".anims-p" suffix, fails here,
                    // before any editor state is touched.
                    throw new NotSupportedException();
                }
            }
            IEditorToolsSystem editorTools = systemProvider.GetSystem<IEditorToolsSystem>();
            // Both tools are looked up for the same asset; the direct cast throws
            // InvalidCastException if importInto does not implement ISerializableReferenceAsset.
            SpriteAnimationTool editingState = editorTools.GetToolWithAssetState<SpriteAnimationTool>((ISerializableReferenceAsset)importInto);
            SpriteAtlasTool atlasEditingState = editorTools.GetToolWithAssetState<SpriteAtlasTool>((ISerializableReferenceAsset)importInto);

            IAssetCacheSystem assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            // Saving is paused for the many sprite, atlas and frame edits below and resumed only
            // after the old animations are disassociated.
            atlasEditingState.PauseAssetSaving();
            editingState.PauseAssetSaving();

            // Going to take a lazy route
            // I am going to delete ALL OF THE CURRENT ANIMATIONS, then, others are going to come in from the import
            var allCurrentAnimations = editingState.AllAnimationIdsForThisEntity();
            // Holds the decoded pixels of each manifest atlas, in manifest order.
            List<Color[]> atlasTextures = new List<Color[]>();
            // Indexed as [atlas index][sprite index] so that the SpriteAtlasIndex and SpriteIndex
            // pairs stored in frame data find their imported image directly.
            List<List<SpriteImage>> atlasSprites = new List<List<SpriteImage>>();

            // will keep track of the sprite sizes
            Dictionary<int, int> spriteToCount = new Dictionary<int, int>();

            // Filled in manifest order, one entry per manifest animation.
            List<SpriteAnimation> returnAnimations = new List<SpriteAnimation>();


            // A manifest that deserializes to null creates nothing, but the old animations below
            // are still disassociated.
            if (jsonData != null)
            {
                foreach (SpriteAtlasData atlas in jsonData.Atlases)
                {
                    string atlasTextureName = atlas.TextureFileName;
                    // Throws InvalidDataException if the atlas name resolves outside the manifest
                    // folder, for example through "..".
                    string fullAtlasPath = CombineWithinFolder(assetGetRootPath, atlasTextureName);
                    byte[] textureData = null;
                    // The stream is buffered fully into memory because the PNG decoder takes a
                    // whole byte array.
                    using (var textureStream = fsa.FileReadStream(fullAtlasPath, new FileDriveTypeDefinition(FileDriveType.Packaged)))
                    {
                        using (var tempMemory = new MemoryStream())
                        {
                            textureStream.CopyTo(tempMemory);
                            textureData = tempMemory.ToArray();
                        }
                    }

                    // The decoded colors are a flat row-major array, the layout
                    // CopyFromSourceToDest indexes as y * width + x.
                    Color[] texColors = TextureFactory.DecodePngData(textureData);
                    atlasTextures.Add(texColors);

                    List<SpriteImage> atlasSpriteList = new List<SpriteImage>();
                    atlasSprites.Add(atlasSpriteList);
                    foreach (SpriteAtlasImageData sprite in atlas.Sprites)
                    {
                        // The sprite's rectangle inside the source atlas PNG, as written by the
                        // exporter.
                        var spriteRectangle = sprite.Source.ToRectangle();

                        // Each sprite of this atlas reads from the same decoded array.
                        Color[] srcTextureARGB = texColors;

                        // Only the sprite width is passed; the tool picks the destination atlas
                        // and rectangle, which are read back from the returned sprite.
                        var destinationSprite = atlasEditingState.CreateSpriteImageForAsset(spriteRectangle.Width, true).Ref;

                        var destinationAtlas = destinationSprite.SourceAtlas;
                        // Pixels are copied into this array and then pushed back with SetColor
                        // below.
                        Color[] dstTextureARGB = destinationAtlas.Texture.Ref.GetColorArrayReference();

                        Rectangle destinationRect = destinationSprite.SourceRectangle;
                        // The manifest's atlas.Width is used as the source row stride, so it has
                        // to equal the decoded PNG's real width for rows to line up.
                        CopyFromSourceToDest(
                            srcTextureARGB, dstTextureARGB,
                            atlas.Width, destinationAtlas.Texture.Ref.Width,
                            spriteRectangle, destinationRect);

                        // The destination texture is updated after every sprite, since the next
                        // sprite may land in the same or another atlas.
                        destinationAtlas.Texture.Ref.SetColor(dstTextureARGB);

                        atlasSpriteList.Add(destinationSprite);

                        // Counts imported sprites by width; the width with the highest count
                        // becomes the default frame animation value after the loops.
                        int keySize = spriteRectangle.Width;
                        int keyCount = 0;
                        // A width seen for the first time starts its count at zero.
                        if (!spriteToCount.TryGetValue(keySize, out keyCount))
                        {
                            keyCount = 0;
                        }

                        ++keyCount;
                        spriteToCount[keySize] = keyCount;

                    }
                }

                // Animations are built after all atlases, because frames refer to sprites by the
                // indices gathered above.
                foreach (SpriteAnimationData animation in jsonData.Animations)
                {
                    string animationName = animation.AnimationName;
                    // The name is sanitized with the file-name helper before the animation is
                    // created.
                    animationName = FileSystemHelper.SanitizeInvalidFileNames(animationName);
                    SpriteAnimation animationCreated = editingState.CreateAnimation(animationName);

                    foreach (SpriteAnimationFrameData animFrame in animation.Frames)
                    {
                        int atlasIndex = animFrame.SpriteAtlasIndex;
                        int spriteIndex = animFrame.SpriteIndex;
                        // For example, SpriteAtlasIndex 1 and SpriteIndex 3 pick the fourth sprite
                        // imported from the second atlas; indices out of range throw
                        // ArgumentOutOfRangeException.
                        var imageRef = atlasSprites[animFrame.SpriteAtlasIndex][animFrame.SpriteIndex];

                        // Frames reuse the imported image, so several frames with the same index
                        // pair share one sprite image.
                        var animFrameRef = editingState.AddNewFrameToAnimationForExistingImage(animationCreated.SerializedAssetId, imageRef.SerializedAssetId);

                        // Manifest durations are in seconds, matching what the exporter writes
                        // from FrameDuration.
                        animFrameRef.FrameDuration = animFrame.FrameDurationInSeconds;
                    }


                    returnAnimations.Add(animationCreated);
                }

                // make the largest sprite the default animation
                int sizeWithBiggestCount = 0;
                // Picks the width with the highest count: widths {32: 5, 64: 2} give 32. Equal
                // counts keep the first width met, and with no sprites the value stays 0.
                int biggestCount = 0;
                foreach (var kvp in spriteToCount)
                {
                    if (kvp.Value > biggestCount)
                    {
                        biggestCount = kvp.Value;
                        sizeWithBiggestCount = kvp.Key;
                    }
                }

                // The chosen width, not an animation index, is what gets stored here.
                editingState.AssetDefaultFrameAnimation = sizeWithBiggestCount;
            
            }

            // Now delete all of those initial animations
            foreach (var animationId in allCurrentAnimations)
            {
                // The ids were captured before import, so only animations present before the call
                // are removed.
                editingState.DisassociateAnimationFromEntity(animationId);
            }

            // Both tools resume saving in the reverse order they were paused.
            atlasEditingState.UnPauseAssetSaving(true);
            editingState.UnPauseAssetSaving(true);
            // Set after saving resumes.
            editingState.isImportedFromStore = fromStore;

            return returnAnimations;
        }

        /// <summary>
        /// Validates file contents of a package of a sprite animations
        /// </summary>
        /// <param name="systemProvider"></param>
        /// <param name="pathToAssetManifest">Root path to the json file that is in the root directory of the sprites collection</param>
        /// <returns></returns>
        public static ValidateSpriteAnimationsPackageResults ValidateSpiteAssetPackIsImportable(ISystemProvider systemProvider, string pathToAssetManifest)
        {
            // Every check returns on its first failure; a failure result fills {0} in its message
            // with the manifest file name.
            IFileSystemAccessor fsa = systemProvider.GetSystem<IFileSystemAccessor>();
            bool useJson = false;
            bool useProtobuf = false;
            string assetGetRootPath = string.Empty;
            string assetRootFileName = string.Empty;

            try
            {
                // If even the file name cannot be found, the result names the asset "UNKNOWN".
                assetRootFileName = fsa.FileNameFromPath(pathToAssetManifest);
            }
            catch (Exception ex)
            {
                return new ValidateSpriteAnimationsPackageResults(
                   "Failed to find file name for asset {0}", "UNKNOWN", new List<string>(), ex
                   );
            }

            try
            {
                assetGetRootPath = fsa.DirectoryNameFromPath(pathToAssetManifest);
            }
            catch (Exception ex)
            {
                return new ValidateSpriteAnimationsPackageResults(
                   "Failed to find the parent directory for asset {0}", assetRootFileName, new List<string>(), ex
                   );
            }

            // Lets read all of the files in the directory
            var dirContents = fsa.EnumerateDirectory(assetGetRootPath, FileEnumerationType.File);
            // Bare file names of the folder, kept only for failure reports; the file checks below
            // match against the full paths in dirContents.
            List<string> dirBeingGottenLessDescriptive = new List<string>();
            foreach (string filePath in dirContents)
            {
                try
                {
                    string filenameOfFileInDirectory = fsa.FileNameFromPath(filePath);
                    dirBeingGottenLessDescriptive.Add(filenameOfFileInDirectory);
                }
                catch (Exception ex)
                {
                    return new ValidateSpriteAnimationsPackageResults(
                       "Failed to get filename out of full path to file for asset {0}", assetRootFileName, new List<string>(), ex
                       );
                }
            }

            // The same case-sensitive suffix test as the importer.
            if (pathToAssetManifest.EndsWith(AnimationManifestExtensionJson, StringComparison.InvariantCulture))
            {
                useJson = true;
                useProtobuf = false;
            }
            else if (pathToAssetManifest.EndsWith(AnimationManifestExtensionProto, StringComparison.InvariantCulture))
            {
                useJson = false;
                useProtobuf = true;
            }

            SpriteAnimationCollectionData jsonData = null;
            try
            {
                using (Stream assetJsonStream = fsa.FileReadStream(pathToAssetManifest, new FileDriveTypeDefinition(FileDriveType.Packaged)))
                {
                    // A non-JSON manifest is reported as a failure result here, where the importer
                    // throws instead.
                    if (useJson)
                    {
                        using (StreamReader sr = new StreamReader(assetJsonStream))
                        {
                            string jsonFullStr = sr.ReadToEnd();
                            jsonData = JsonConvert.DeserializeObject<SpriteAnimationCollectionData>(jsonFullStr);
                        }
                    }
                    else
                    {
                        return new ValidateSpriteAnimationsPackageResults(
                           "Manifest for sprite asset {0} appears to be of type not understood (not json?)", assetRootFileName, dirBeingGottenLessDescriptive
                           );
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures from opening the file as well as malformed JSON from the
                // deserializer.
                return new ValidateSpriteAnimationsPackageResults(
                  "Failed to deserialize animations json of asset {0} with an exception", assetRootFileName, dirBeingGottenLessDescriptive, ex
                  );
            }

            // A manifest whose content is the JSON literal null lands here.
            if (jsonData == null)
            {
                return new ValidateSpriteAnimationsPackageResults(
                   "Deserialized anination json ended up being null for {0}", assetRootFileName, dirBeingGottenLessDescriptive
                   );
            }

            // Now we have the data, verify that everything is there
            foreach (SpriteAtlasData atlas in jsonData.Atlases)
            {
                // verify that we have sprite enforced atlas file name
                var foundTargetAtlasFile = dirContents.FirstOrDefault((a) => a.EndsWith(atlas.TextureFileName, StringComparison.InvariantCulture));
                // Matching is by suffix of the full path and case-sensitive, so the folder must
                // hold a file whose path ends with the atlas name.
                if (string.IsNullOrEmpty(foundTargetAtlasFile))
                {
                    return new ValidateSpriteAnimationsPackageResults(
                       "Deserialized animation {0} was missing required atlas file " + atlas.TextureFileName, assetRootFileName, dirBeingGottenLessDescriptive
                       );
                }
            }

            // Verify that can find the expected preview image
            string previewImageFile = jsonData.PreviewImageName;
            // The preview is looked up with the same suffix rule; the exporter always writes it as
            // Preview.png.
            var foundPrevieImage = dirContents.FirstOrDefault((a) => a.EndsWith(previewImageFile, StringComparison.InvariantCulture));
            if (string.IsNullOrEmpty(foundPrevieImage))
            {
                return new ValidateSpriteAnimationsPackageResults(
                   "Animation pack {0} does not have a preview image with name " + previewImageFile + " so failing.", assetRootFileName, dirBeingGottenLessDescriptive
                   );
            }
            // The parameterless constructor builds the success result.
            return new ValidateSpriteAnimationsPackageResults();
        }

        /// <summary>
        /// One result type serves both outcomes: the parameterless constructor means valid, the
        /// other means a failure with a formatted message.
        /// </summary>
        public class ValidateSpriteAnimationsPackageResults
        {
            public bool IsValid { get; set; }
            public string FailureMessage { get; set; }
            public string FailureFormatMessage { get; set; }
            public string AssetIdName { get; set; }

            public Exception FailureException { get; set; }

            /// <summary>
            /// Bare file names of the pack folder when the failure came after listing it; empty
            /// otherwise.
            /// </summary>
            public List<string> FolderContents { get; set; }

            public ValidateSpriteAnimationsPackageResults()
            {
                IsValid = true;
                FailureMessage = string.Empty;
                FailureFormatMessage = string.Empty;
                FailureException = null;
                FolderContents = new List<string>();
            }
            /// <summary>
            /// FailureMessage is string.Format(failureFormatMessage, assetIdName), so the format
            /// text should use {0} for the asset name and no other braces.
            /// </summary>
            public ValidateSpriteAnimationsPackageResults(string failureFormatMessage, string assetIdName, List<string> folderContents, Exception failureException = null)
            {
                IsValid = false;
                FailureFormatMessage = failureFormatMessage;
                AssetIdName = assetIdName;
                FailureMessage = string.Format(this.FailureFormatMessage, AssetIdName);
                FailureException = failureException;
                FolderContents = folderContents;
            }
        }

        /// <summary>
        /// Writes a pack into exportLocation: one PNG per repacked atlas, Preview.png, and the
        /// manifest exportName + ".anims-j", creating the folder if needed.
        /// </summary>
        public static void ExportSpriteAnimationCollectionDataToLocation(
            List<ObjectHandle<SpriteAnimation>> animationCollection,
            string exportName,
            string exportLocation,
            ISystemProvider systemProvider)
        {
            // Get the textures & animations for export
            List<Color[]> textures;
            Color[] previewImageColor;
            int previewImageWidth;

            // textures[i] holds the pixels for Atlases[i]; the two lists are parallel.
            var collectionObjData = ExportSpriteAnimationCollection(animationCollection, out textures, out previewImageColor, out previewImageWidth);
            IFileSystemAccessor fsa = systemProvider.GetSystem<IFileSystemAccessor>();
            if (!fsa.DirectoryExists(exportLocation))
            {
                fsa.CreateDirectory(exportLocation);
            }

            // We need to export the sprite atlases to the disk
            for (int i = 0; i < collectionObjData.Atlases.Count; i++)
            {
                SpriteAtlasData atlasData = collectionObjData.Atlases[i];
                Color[] atlasPixelData = textures[i];
                // The third argument asks for a PNG with an alpha channel, matching the four
                // channels copied per pixel below.
                var dataBuilder = PngBuilder.Create(atlasData.Width, atlasData.Height, true);

                // set all of the pixels
                for (int cell = 0; cell < atlasPixelData.Length; cell++)
                {
                    // Turns the flat row-major index into x and y: with width 64, cell 130 becomes
                    // x 2, y 2.
                    int colModulus = cell % atlasData.Width;
                    int rowIntegerDiv = cell / atlasData.Width;

                    var currentPixelData = atlasPixelData[cell];
                    dataBuilder.SetPixel(new Pixel(currentPixelData.R, currentPixelData.G, currentPixelData.B, currentPixelData.A, false), colModulus, rowIntegerDiv);
                }

                // For example, exportName "Hero" and i 1 give "Hero_Atlas_1.png".
                string pngAtlasFileName = exportName + "_Atlas_" + i.ToString() + ".png";
                string pngAtlasPath = Path.Combine(exportLocation, pngAtlasFileName);
                // The name goes into the manifest data before it is serialized, so the importer
                // can resolve it next to the manifest.
                atlasData.TextureFileName = pngAtlasFileName;

                using (Stream pngStream = fsa.FileWriteStream(pngAtlasPath, new FileDriveTypeDefinition(FileDriveType.Packaged)))
                {
                    dataBuilder.Save(pngStream);
                }
            }

            // Now we need to export the preview image based on the incoming data
            var previewImageBuilder = PngBuilder.Create(previewImageWidth, previewImageColor.Length / previewImageWidth, true);
            // The preview height is derived from the array: a 32-wide preview of 1536 pixels is 48
            // tall.
            for (int cell = 0; cell < previewImageColor.Length; cell++)
            {
                int colModulus = cell % previewImageWidth;
                int rowIntegerDiv = cell / previewImageWidth;

                var currentPixelData = previewImageColor[cell];
                previewImageBuilder.SetPixel(new Pixel(currentPixelData.R, currentPixelData.G, currentPixelData.B, currentPixelData.A, false), colModulus, rowIntegerDiv);
            }

            // Fixed name; the manifest field set below must carry the same string for validation
            // to find it.
            string previewPngFileName = "Preview.png";
            string previewPngPath = Path.Combine(exportLocation, previewPngFileName);
            using (Stream pngStream = fsa.FileWriteStream(previewPngPath, new FileDriveTypeDefinition(FileDriveType.Packaged)))
            {
                previewImageBuilder.Save(pngStream);
            }

            // We need to export the Json File for the collection
            string jsonAnimationRootName = exportName + AnimationManifestExtensionJson;
            string jsonOutputPath = Path.Combine(exportLocation, jsonAnimationRootName);
            collectionObjData.ExportedAssetId = exportName;
            collectionObjData.PreviewImageName = "Preview.png";
            // Written as a fixed type tag; the importer shown here does not read it.
            collectionObjData.AssetType = "SpriteAnimationCollection:1";

            using (Stream jsonFileStream = systemProvider.GetSystem<IFileSystemAccessor>().FileWriteStream(jsonOutputPath, new FileDriveTypeDefinition(FileDriveType.Packaged)))
            {
                // Serialized only now, after every atlas's TextureFileName has been filled in.
                string jsonFileContents = JsonConvert.SerializeObject(collectionObjData);

                // Encoding.UTF8 writes a byte order mark, which the importer's StreamReader
                // detects and skips by default.
                using (StreamWriter jsonOutputWriter = new StreamWriter(jsonFileStream, Encoding.UTF8))
                {
                    jsonOutputWriter.Write(jsonFileContents);
                }
            }
        }

        /// <summary>
        /// Builds manifest data for the given animations and the pixel buffers to write with it.
        /// Frame data is created first without indices, then patched once RepackAllImages has
        /// assigned each unique image an output atlas and slot. The preview is the first unique
        /// image met while walking the frames.
        /// </summary>
        public static SpriteAnimationCollectionData ExportSpriteAnimationCollection(
            List<ObjectHandle<SpriteAnimation>> spriteAnimations,
            out List<Color[]> textures,
            out Color[] previewImage,
            out int previewImageWidth)
        {
            // Source atlases keyed by asset id, with their pixel arrays cached alongside.
            Dictionary<ulong, SpriteAtlas> uniqueAtlasIdToAtlasRef = new Dictionary<ulong, SpriteAtlas>();
            Dictionary<ulong, Color[]> uniqueAtlasIdToAtlasTex = new Dictionary<ulong, Color[]>();


            Dictionary<int, List<SpriteImage>> spritesGroupedBySize = new Dictionary<int, List<SpriteImage>>();

            Dictionary<ulong, SpriteAnimation> uniqueAnimationIdToAnimationRef = new Dictionary<ulong, SpriteAnimation>();
            int animationIdCounter = 0;
            Dictionary<ulong, int> uniqueAnimationIdToExportAnimationIndex = new Dictionary<ulong, int>();

            int imageIdCounter = 0;
            Dictionary<ulong, int> uniqueImageIdToExportImageIndex = new Dictionary<ulong, int>();
            Dictionary<ulong, SpriteImage> uniqueImageIdToImageRef = new Dictionary<ulong, SpriteImage>();

            // Frame data entries grouped by image id, so every frame showing an image can get its
            // atlas and slot index patched in one place after repacking.
            Dictionary<ulong, List<SpriteAnimationFrameData>> imageIdToFrameDataList = new Dictionary<ulong, List<SpriteAnimationFrameData>>();

            // Set to the first unique image met, which becomes the preview.
            SpriteImage defaultFrame = null;

            // Need to output
            List<SpriteAnimationData> animationOutputData = new List<SpriteAnimationData>();

            // we should have unique animations, unique atlases, and unique sprite images
            foreach (ObjectHandle<SpriteAnimation> animationRef in spriteAnimations)
            {
                SpriteAnimation animation = animationRef.Ref;
                // First lets do all of the animations
                if (!uniqueAnimationIdToAnimationRef.ContainsKey(animation.SerializedAssetId))
                {
                    uniqueAnimationIdToAnimationRef.Add(animation.SerializedAssetId, animation);

                    uniqueAnimationIdToExportAnimationIndex.Add(animation.SerializedAssetId, animationIdCounter);
                    ++animationIdCounter;

                }

                // Now we need all of the sprites, and all of the atlases
                List<SpriteAnimationFrameData> spriteMetaDatasForAnimation = new List<SpriteAnimationFrameData>();
                SpriteAnimationData animationMetaData = new SpriteAnimationData()
                {
                    AnimationName = animation.AnimationName,
                    Frames = spriteMetaDatasForAnimation
                };


                // Added now and filled as frames are read, since spriteMetaDatasForAnimation is
                // the same list object.
                animationOutputData.Add(animationMetaData);

                var animationFrameRefs = animation.AnimationFrames;
                foreach (ObjectHandle<SpriteAnimationFrame> frameRef in animationFrameRefs)
                {
                    SpriteAnimationFrame frame = frameRef.Ref;
                    SpriteImage frameContentType = frame.FrameImage.Ref;
                    SpriteAtlas frameAtlas = frameContentType.SourceAtlas;
                    // Each source atlas's pixel array is fetched once, on its first sighting.
                    if (!uniqueAtlasIdToAtlasRef.ContainsKey(frameAtlas.SerializedAssetId))
                    {
                        uniqueAtlasIdToAtlasRef.Add(frameAtlas.SerializedAssetId, frameAtlas);
                        uniqueAtlasIdToAtlasTex.Add(frameAtlas.SerializedAssetId, frameAtlas.Texture.Ref.GetColorArrayReference());
                    }

                    // A first sighting of an image records it once, no matter how many frames or
                    // animations use it.
                    if (!uniqueImageIdToImageRef.ContainsKey(frameContentType.SerializedAssetId))
                    {
                        if (defaultFrame == null)
                        {
                            defaultFrame = frameContentType;
                        }


                        uniqueImageIdToImageRef.Add(frameContentType.SerializedAssetId, frameContentType);
                        uniqueImageIdToExportImageIndex.Add(frameContentType.SerializedAssetId, imageIdCounter);
                        ++imageIdCounter;

                        // add it to the bucket based on size
                        int spriteKeyBucket = Math.Max(frameContentType.SourceRectangle.Width, frameContentType.SourceRectangle.Height);
                        List<SpriteImage> spriteBucketList;
                        if (!spritesGroupedBySize.TryGetValue(spriteKeyBucket, out spriteBucketList))
                        {
                            spriteBucketList = new List<SpriteImage>();
                            spritesGroupedBySize[spriteKeyBucket] = spriteBucketList;
                        }
                        spriteBucketList.Add(frameContentType);
                    }


                    // Only the duration is known here; SpriteAtlasIndex and SpriteIndex are filled
                    // in after repacking.
                    SpriteAnimationFrameData animationFrameMetaData = new SpriteAnimationFrameData()
                    {
                        FrameDurationInSeconds = frame.FrameDuration
                    };

                    if (!imageIdToFrameDataList.TryGetValue(frameContentType.SerializedAssetId, out var frameDataList))
                    {
                        frameDataList = new List<SpriteAnimationFrameData>();
                        imageIdToFrameDataList[frameContentType.SerializedAssetId] = frameDataList;
                    }

                    frameDataList.Add(animationFrameMetaData);
                    spriteMetaDatasForAnimation.Add(animationFrameMetaData);
                }
            }

            // Gets the new atlas layouts plus, per image id, which output atlas it lands in and
            // its slot inside that atlas.
            var allAtlases = RepackAllImages(uniqueImageIdToImageRef.Values.ToList(), out var imageIdToExportAtlasIndex, out var imageIdToExportImageIndex);

            Dictionary<int, Color[]> exportIdToPixelMap = new Dictionary<int, Color[]>();
            // The order of this list does not affect placement, since every position is looked up
            // by image id.
            List<SpriteImage> orderedSpriteList = uniqueImageIdToImageRef.Values.ToList();
            for (int spriteIndex = 0; spriteIndex < orderedSpriteList.Count; spriteIndex++)
            {

                SpriteImage sprite = orderedSpriteList[spriteIndex];
                SpriteAtlas spriteAtlas = sprite.SourceAtlas;
                Color[] spriteAtlasColors = uniqueAtlasIdToAtlasTex[spriteAtlas.SerializedAssetId];
                int atlasWidth = spriteAtlas.Texture.Ref.Width;

                Rectangle spriteVolume = sprite.SourceRectangle;

                // Need to get the output data mutated
                var animationMetaDataList = imageIdToFrameDataList[sprite.SerializedAssetId];
                // sourceAtlasId holds the image's slot within output atlas outputAtlasId, the same
                // value stored as SpriteIndex.
                int outputAtlasId = imageIdToExportAtlasIndex[sprite.SerializedAssetId];
                int sourceAtlasId = imageIdToExportImageIndex[sprite.SerializedAssetId];
                foreach (SpriteAnimationFrameData animationMetaData in animationMetaDataList)
                {
                    // Every frame that shows this image gets the same index pair.
                    animationMetaData.SpriteAtlasIndex = outputAtlasId;
                    animationMetaData.SpriteIndex = sourceAtlasId;
                }
                SpriteAtlasData outputAtlasData = allAtlases[outputAtlasId];
                var sourceAtlasImageData = outputAtlasData.Sprites[sourceAtlasId];
                // The destination is the rectangle the packer placed for this slot.
                Rectangle outputSpriteVolume = new Rectangle(sourceAtlasImageData.Source.X, sourceAtlasImageData.Source.Y, sourceAtlasImageData.Source.Width, sourceAtlasImageData.Source.Height);



                // Each output atlas buffer is allocated on first use and cleared to transparent,
                // so space the packer left empty exports as transparent pixels.
                if (!exportIdToPixelMap.TryGetValue(outputAtlasId, out var outputAtlasColorData))
                {
                    outputAtlasColorData = new Color[outputAtlasData.Width * outputAtlasData.Height];
                    for (int i = 0; i < outputAtlasColorData.Length; i++)
                    {
                        outputAtlasColorData[i] = Color.Transparent;
                    }

                    exportIdToPixelMap[outputAtlasId] = outputAtlasColorData;
                }

                // Source stride is the source atlas texture width; destination stride is the
                // packed atlas width.
                CopyFromSourceToDest(
                    spriteAtlasColors, outputAtlasColorData,
                    atlasWidth, outputAtlasData.Width,
                    spriteVolume, outputSpriteVolume);
            }

            List<Color[]> orderedTexturesToWrite = new List<Color[]>();
            List<int> tryGetKeys = exportIdToPixelMap.Keys.ToList();
            // Buffers are written in ascending atlas index so textures[i] lines up with
            // Atlases[i]; the check below requires the indices 0, 1, 2 and so on with no gap, and
            // throws otherwise.
            tryGetKeys.Sort();
            foreach (var key in tryGetKeys)
            {
                // I need to verify for correctness
                if (key != orderedTexturesToWrite.Count)
                {
                    throw new InvalidOperationException("WTD!");
                }
                orderedTexturesToWrite.Add(exportIdToPixelMap[key]);
            }

            textures = orderedTexturesToWrite;

            // The preview is cut from the default frame's source atlas at its original size.
            Color[] defaultPixelData = uniqueAtlasIdToAtlasTex[defaultFrame.SourceAtlas.SerializedAssetId];
            previewImageWidth = defaultFrame.SourceRectangle.Width;
            previewImage = new Color[previewImageWidth * defaultFrame.SourceRectangle.Height];

            // Copies the sprite to the top-left of a buffer exactly its size, so the preview is
            // the sprite alone.
            CopyFromSourceToDest(
                defaultPixelData, previewImage,
                defaultFrame.SourceAtlas.Texture.Ref.Width, previewImageWidth,
                defaultFrame.SourceRectangle, new Rectangle(0, 0, previewImageWidth, defaultFrame.SourceRectangle.Height));

            // Atlas TextureFileName values are still unset here; the caller fills them in when it
            // writes the PNGs.
            return new SpriteAnimationCollectionData()
            {
                Animations = animationOutputData,
                Atlases = allAtlases
            };
        }

        /// <summary>
        /// Basic packing algorithm. The idea is to group the sprites by size, so the textures output have uniform sizes
        /// </summary>
        /// <param name="images"></param>
        /// <returns></returns>
        private static List<SpriteAtlasData> RepackAllImages(List<SpriteImage> images, out Dictionary<ulong,int> imageToAtlasIndex, out Dictionary<ulong, int> imageToImageIndex)
        {
            // Atlases are created in order, and each image's position in this list is its atlas
            // index.
            List<SpriteAtlasData> returnList = new List<SpriteAtlasData>();
            imageToAtlasIndex = new Dictionary<ulong, int>();
            imageToImageIndex = new Dictionary<ulong, int>();

            Dictionary<int, List<SpriteImage>> spritesGroupedBySize = new Dictionary<int, List<SpriteImage>>();
            // Duplicate entries in the input list are skipped, so each image is placed once.
            HashSet<SpriteImage> uniqueHashSet = new HashSet<SpriteImage>();
            foreach (var sprite in images)
            {
                if (uniqueHashSet.Add(sprite))
                {
                    // Buckets by the larger side: a 24x40 sprite goes in bucket 40.
                    int spriteKeyBucket = Math.Max(sprite.SourceRectangle.Width, sprite.SourceRectangle.Height);
                    List<SpriteImage> spriteBucketList;
                    if (!spritesGroupedBySize.TryGetValue(spriteKeyBucket, out spriteBucketList))
                    {
                        spriteBucketList = new List<SpriteImage>();
                        spritesGroupedBySize[spriteKeyBucket] = spriteBucketList;
                    }
                    spriteBucketList.Add(sprite);
                }
            }

            // Sorted in descending order, so the largest sprites are placed first into each
            // packer.
            List<int> keys = spritesGroupedBySize.Keys.ToList();
            keys.Sort(new Comparison<int>((a, b) => {
                return -1 * (a.CompareTo(b));
            }));


            // With no images this stays 0 and the packer starts at size 0.
            int largestSprite = 0;
            if (keys.Count > 0)
            {
                largestSprite = keys[0];
            }

            // NOTE: I can't fully guarantee this will be right all the time, but I am going with the following idea:
            // The largest sprite is at least the starting dimensions of a cell resolution, so what we will do instead
            // off trying to fit perfectly everything is, we will ALWAYS have a least 2x cell Total...
            RectanglePackerHelper rectanglePacker = new RectanglePackerHelper(
                largestSprite * 2,
                2048);

            // The first atlas is added before any placement, so the list always has at least one
            // entry, even for empty input.
            SpriteAtlasData atlasDataCreating = new SpriteAtlasData()
            {
                SpritePadding = 0,
                TextureBorder = 0
            };

            var imageDataList = new List<SpriteAtlasImageData>();
            atlasDataCreating.Sprites = imageDataList;

            returnList.Add(atlasDataCreating);

            // atlasCount is the index of the atlas now filling; spriteIndexInAtlas is the next
            // slot inside it.
            int atlasCount = 0;
            int spriteIndexInAtlas = 0;
            for (int key = 0; key < keys.Count; ++key)
            {
                var bucketKey = keys[key];
                var bucketList = spritesGroupedBySize[bucketKey];

                for (int bucketListIndex = 0; bucketListIndex < bucketList.Count; ++bucketListIndex)
                {
                    var spriteInBucket = bucketList[bucketListIndex];

                    int bucketWidth = spriteInBucket.SourceRectangle.Width;
                    int bucketHeight = spriteInBucket.SourceRectangle.Height;

                    Rectangle rectPlaced;

                    // ya, I don't like out'ing like this, but it is what it is
                    if (rectanglePacker.PlaceRectangle(bucketWidth, bucketHeight, out rectPlaced))
                    {
                        // The slot index doubles as the sprite Id and as the SpriteIndex recorded
                        // for frames.
                        imageDataList.Add(new SpriteAtlasImageData() { Id = spriteIndexInAtlas, Source = new ImageSourceData(rectPlaced) });
                        imageToImageIndex[spriteInBucket.SerializedAssetId] = spriteIndexInAtlas;
                        imageToAtlasIndex[spriteInBucket.SerializedAssetId] = atlasCount;
                        ++spriteIndexInAtlas;
                    }
                    else
                    {
                        // When the current packer cannot fit the sprite, a new atlas starts and
                        // later sprites go there; earlier atlases are not revisited.
                        atlasDataCreating = new SpriteAtlasData()
                        {
                            SpritePadding = 0,
                            TextureBorder = 0
                        };

                        imageDataList = new List<SpriteAtlasImageData>();
                        atlasDataCreating.Sprites = imageDataList;

                        returnList.Add(atlasDataCreating);

                        ++atlasCount;
                        // Slot numbering restarts at 0 for each atlas.
                        spriteIndexInAtlas = 0;

                        // I am going to just make the rectangle packing algorithm super stupid and just retry for now
                        rectanglePacker = new RectanglePackerHelper(
                           bucketWidth * 2,
                           2048);

                        // The fresh packer starts at twice this sprite's width, with the same 2048
                        // second argument as the first.
                        rectanglePacker.PlaceRectangle(bucketWidth, bucketHeight, out rectPlaced);

                        imageDataList.Add(new SpriteAtlasImageData() { Id = spriteIndexInAtlas, Source = new ImageSourceData(rectPlaced) });
                        imageToImageIndex[spriteInBucket.SerializedAssetId] = spriteIndexInAtlas;
                        imageToAtlasIndex[spriteInBucket.SerializedAssetId] = atlasCount;
                        ++spriteIndexInAtlas;
                    }

                    // Refreshed after every placement, so each atlas ends up square, sized by its
                    // packer's final CurrentDimensions.
                    atlasDataCreating.Width = rectanglePacker.CurrentDimensions;
                    atlasDataCreating.Height = rectanglePacker.CurrentDimensions;
                }
            }

            return returnList;
        }

        /// <summary>
        /// Copies src.Width pixels per row for src.Height rows from a row-major source to a
        /// row-major destination; only dest's X and Y are used. Example: src at (4,2), size 3x2,
        /// with srcWidth 10 reads from offsets 24 and 34; dest (0,0) with destWidth 3 writes at 0
        /// and 3. Array.Copy throws if a row runs past either array.
        /// </summary>
        public static void CopyFromSourceToDest(
            Color[] srcImage, Color[] destImage,
            int srcWidth, int destWidth,
            Rectangle src, Rectangle dest)
        {
            int length = src.Width;
            int destWith = dest.Width;
            int srcY = src.Y;
            int destY = dest.Y;
            int srcX = src.X;
            int destX = dest.X;
            // One Array.Copy per row, because rows are contiguous only within themselves.
            while (srcY < src.Y + src.Height)
            {
                int copyFromStart = srcY * srcWidth + srcX;
                int copyToStart = destY * destWidth + destX;

                Array.Copy(srcImage, copyFromStart, destImage, copyToStart, length);

                ++srcY;
                ++destY;
            }
        }


        /// <summary>
        /// Returns Path.Combine(baseFolder, fileName) only if its full path lies inside the full
        /// path of baseFolder; otherwise it throws InvalidDataException. An empty base means the
        /// current directory.
        /// </summary>
        private static string CombineWithinFolder(string baseFolder, string fileName)
        {
            string combined = Path.Combine(baseFolder, fileName);
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            // The trailing separator keeps "packs/a" from prefix-matching "packs/ab/x.png".
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            string combinedFull = Path.GetFullPath(combined);
            // Ordinal comparison is case-sensitive.
            if (!combinedFull.StartsWith(baseFull, StringComparison.Ordinal))
            {
                throw new InvalidDataException("Atlas file " + fileName + " is not inside the animation pack folder.");
            }
            // The combined path is returned as given, not the resolved full path.
            return combined;
        }

        /// <summary>
        /// Integer power by squaring: for 3^5, pow 101 binary gives ret 3 and x 9, then x 81, then
        /// ret 243. pow 0 returns 1, and there is no overflow check.
        /// </summary>
        private static int IntPow(int x, uint pow)
        {
            int ret = 1;
            while (pow != 0)
            {
                if ((pow & 1) == 1)
                {
                    ret *= x;
                }
                x *= x;
                pow >>= 1;
            }
            return ret;
        }
    }
}
