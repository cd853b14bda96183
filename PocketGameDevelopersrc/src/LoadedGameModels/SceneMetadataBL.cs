/*
 * Presents one scene of the loaded game to the editor: its display name, its optional type, and an
 * icon texture with its source rectangle. Each of these raises a change notification when set. The
 * constructor reads them through a SceneTool for the scene's asset ID, falls back to the cached
 * scene asset's name, and loads the icon PNG stored beside the scene's asset file. createIcon
 * produces that PNG from a rendered frame and records its name suffix on the SceneTool, so a later
 * construction for the same scene finds it. trygetPathtoAsset supplies the base path both use, and
 * GetImageData copies pixel rectangles.
 */
using CaldaTra.Structures;
using CaldaTra.Engine.ContentTypes;
using Microsoft.Xna.Framework;
using CaldaTra.Graphics;
using CaldaTra.Engine.Referencing;
using CaldaTra.Platform;
using CaldaTra.Engine.AssetManagement;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.EditorTools;

namespace PocketGameDeveloper.src.LoadedGameModels
{
    public class SceneMetadataBL : BasePropertyChangeNotifier
    {
        private string sceneFriendlyName;
        /// <summary>
        /// Only set inside this class, by the constructor and Rename, and the notification name
        /// matches the property name.
        /// </summary>
        public string SceneFriendlyName
        {
            get { return sceneFriendlyName; }
            private set
            {
                sceneFriendlyName = value;
                NotifyPropertyChange("SceneFriendlyName");
            }
        }
        /// <summary>
        /// Stays null when the scene has no icon path, or when the icon file is missing or fails to
        /// load.
        /// </summary>
        private ObjectHandle<STexture> sceneIconTexture;
        public ObjectHandle<STexture> SceneIconTexture
        {
            get { return sceneIconTexture; }
            private set
            {
                sceneIconTexture = value;
                NotifyPropertyChange("SceneIconTexture");
            }
        }
        /// <summary>
        /// Whenever it is set here, it covers the whole icon texture, starting at 0,0.
        /// </summary>
        private Rectangle sceneIconTextureSource;
        public Rectangle SceneIconTextureSource
        {
            get { return sceneIconTextureSource; }
            private set
            {
                sceneIconTextureSource = value;
                NotifyPropertyChange("SceneIconTextureSource");
            }
        }
        private string sceneType;
        /// <summary>
        /// Left null when the SceneTool reports no type for the scene.
        /// </summary>
        public string SceneType
        {
            get { return sceneType; }
            private set
            {
                sceneType = value;
                NotifyPropertyChange("SceneType");
            }
        }

        //make ids and read only properties
        private ulong sceneId;
        /// <summary>
        /// Fixed at construction; LoadedGameBL compares cached scene IDs against it so the same
        /// scene is not added twice.
        /// </summary>
        public ulong SceneId { get { return sceneId; } }
        private LoadedGameBL loadedGame;

        private ISystemProvider systemProvider;
        private IFileSystemAccessor fileSystem;

        public SceneMetadataBL(ulong sceneId, LoadedGameBL loadedGame, ISystemProvider systemProvider)
        {
            this.loadedGame = loadedGame;
            this.systemProvider = systemProvider;
            // File access uses the loaded game's provider, while the graphics device and asset
            // factories below come from the editor's own systemProvider.
            this.fileSystem = loadedGame.LoadedGameSystemProvider.GetSystem<IFileSystemAccessor>();
            this.sceneId = sceneId;
            SceneTool scene = loadedGame.LoadedGameSystemProvider.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<SceneTool>(sceneId);
            if(scene.SceneHasName())
            {
                SceneFriendlyName = scene.GetSceneName();
            }
            else
            {
                // The asset's name is written back to the SceneTool, so the next construction for
                // this scene takes the first branch instead of loading the asset.
                var sceneAsset = loadedGame.LoadedGameSystemProvider.GetSystem<IAssetCacheSystem>().LoadObject<Scene>(sceneId);
                SceneFriendlyName = sceneAsset.Ref.Name;
                scene.SetSceneName(sceneAsset.Ref.Name);
            }
            
            if(scene.SceneHasType())
            {
                SceneType = scene.GetSceneType();
            }
            //sets the background icon if it exsist, the icon is unique.
            if(scene.SceneHasIconPath())
            {
                string pathToScene = trygetPathtoAsset(sceneId);
                // The stored icon path is a suffix appended to the asset's path, not a separate
                // file name. With base path P and scene 42, the file is P + "_42_icon.png". When
                // trygetPathtoAsset returns an empty string, only the suffix remains.
                if (fileSystem.FileExists(pathToScene + scene.GetSceneIconPath(), new FileDriveTypeDefinition()) == true)
                {
                    var graphicsDevice = systemProvider.GetSystem<IGraphicsSystem>().Graphics;
                    Microsoft.Xna.Framework.Graphics.Texture2D image = null;
                    try
                    {
                        using (var imgStream = fileSystem.FileReadStream(pathToScene + scene.GetSceneIconPath(), new FileDriveTypeDefinition()))
                        {
                            image = Microsoft.Xna.Framework.Graphics.Texture2D.FromStream(graphicsDevice, imgStream);
                        }
                    }
                    catch
                    {
                        //there was a file error, supress it as the function expects a null input
                    }


                    if (image != null)
                    {
                        // Point filtering with clamped addressing samples the nearest pixel and
                        // does not wrap past the icon's edges.
                        TextureSamplerKey tempKey = new TextureSamplerKey(Microsoft.Xna.Framework.Graphics.TextureFilter.Point, Microsoft.Xna.Framework.Graphics.TextureAddressMode.Clamp);
                        ObjectHandle<STexture> tempTexture = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<TextureFactory>().CreateTexture(image.Width, image.Height, tempKey);
                        Color[] tempData = new Color[image.Width * image.Height];
                        image.GetData<Color>(tempData);
                        // The rectangle spans the whole image, so GetImageData returns a plain
                        // copy of the pixels in the same order.
                        Color[] tempsceneData = GetImageData(tempData, image.Width, new Rectangle(0, 0, image.Width, image.Height));
                        tempTexture.Ref.SetColor(tempsceneData);
                        SceneIconTexture = tempTexture;
                        SceneIconTextureSource = new Rectangle(0, 0, tempTexture.Ref.Width, tempTexture.Ref.Height);
                    }

                }
            }
        }

        public void Rename(string newSceneName)
        {
            SceneTool scene = loadedGame.LoadedGameSystemProvider.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<SceneTool>(sceneId);

            // IsValidSceneName decides whether the new name is stored through the SceneTool.
            if (scene.IsValidSceneName(newSceneName) == true)
            {
                scene.SetSceneName(newSceneName);
            }
            this.SceneFriendlyName = newSceneName;
        }

        #region Icon Functions

        /// <summary>
        /// Copies the render target's pixels and saves them as a PNG beside the scene's asset file.
        /// It then loads the same pixels into a new engine texture, sets that as the scene icon,
        /// and stores the file's name suffix on the SceneTool. That suffix must match the file name
        /// written here, or the constructor will not find the icon later.
        /// </summary>
        public ObjectHandle<STexture> createIcon(ObjectHandle<STexture> levelRenderTarget)
        {
            SceneTool scene = loadedGame.LoadedGameSystemProvider.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<SceneTool>(sceneId);

            IFilePathSystem filePathSystem = systemProvider.GetSystem<IFilePathSystem>();

            string pathToScene = trygetPathtoAsset(sceneId);

            var texture = levelRenderTarget.Ref.Texture;
            Rectangle rect = new Rectangle(0, 0, levelRenderTarget.Ref.Width, levelRenderTarget.Ref.Height);
            Color[] data = new Color[texture.Width * texture.Height];
            texture.GetData<Color>(data);
            Color[] newData = GetImageData(data, texture.Width, rect);

            var newTexture = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<NativeAssetFactory>().CreateTemporaryTexture(rect.Width, rect.Height);
            newTexture.SetData<Color>(newData);

            // The file name is the asset path, an underscore, the scene ID and _icon.png; scene 42
            // gives path + "_42_icon.png", the same suffix stored below.
            using (var stream = fileSystem.FileWriteStream(pathToScene + "_" + sceneId.ToString() + "_icon.png", new FileDriveTypeDefinition()))
            {
                newTexture.SaveAsPng(stream, rect.Width, rect.Height);
            }

            var key = new TextureSamplerKey(Microsoft.Xna.Framework.Graphics.TextureFilter.Point, Microsoft.Xna.Framework.Graphics.TextureAddressMode.Clamp);
            var temptexture2 = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<TextureFactory>().CreateTexture(newTexture.Width, newTexture.Height, key);
            newTexture.GetData<Color>(data);
            temptexture2.Ref.SetColor(newData);
            SceneIconTexture = temptexture2;
            SceneIconTextureSource = rect;
            scene.SetSceneIconPath("_" + sceneId.ToString() + "_icon.png");

            return temptexture2;
        }
        /// <summary>
        /// Copies a rectangle out of a row-major pixel array, whose rows are width pixels long,
        /// into a new, tightly packed array of rectangle.Width by rectangle.Height. With width 4
        /// and rectangle (1,1,2,2), destination entries 0, 1, 2 and 3 take source entries 5, 6, 9
        /// and 10. A rectangle reaching past the source array throws IndexOutOfRangeException.
        /// </summary>
        public Color[] GetImageData(Color[] colorData, int width, Rectangle rectangle)
        {
            Color[] color = new Color[rectangle.Width * rectangle.Height];

            for (int x = 0; x < rectangle.Width; x++)
            {
                for (int y = 0; y < rectangle.Height; y++)
                {
                    color[x + (y * rectangle.Width)] = colorData[x + rectangle.X + ((y + rectangle.Y) * width)];
                }
            }
            return color;
        }
        #endregion
        /// <summary>
        /// Returns the absolute, platform-specific path of the file that holds the asset. It
        /// returns an empty string when the asset cache has no file location for it.
        /// </summary>
        private string trygetPathtoAsset(ulong assetId)
        {
            var assFileLoc = loadedGame.LoadedGameSystemProvider.GetSystem<IAssetCacheSystem>().FileLocationOfAsset(assetId);
            if(assFileLoc == null)
            {
                return string.Empty;
            }
            string platformIndependentPath = assFileLoc.PlatformIndependentPath;
            string platformSpecificPath = fileSystem.ConvertToPlatformSpecificPath(platformIndependentPath);
            // The converted path is resolved to an absolute one against the asset's FileLocation.
            platformSpecificPath = fileSystem.AbsolutePathFromRelative(platformSpecificPath, assFileLoc.FileLocation);

            return platformSpecificPath;
        }
    }
}
