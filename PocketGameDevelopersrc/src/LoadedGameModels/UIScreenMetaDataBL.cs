/*
 * Holds the editor-facing metadata for one UI screen asset: a display name and an optional icon
 * texture. Both raise property-change notifications so that bound UI refreshes. The constructor
 * reads the name from the screen's editor tool. If the tool has no name, it falls back to the
 * asset's serialized id and writes that id back as the name. It also loads a saved icon PNG when
 * the tool records a path that exists. createIcon crops a render target's pixels, saves them as a
 * PNG beside the asset file, builds a point-sampled texture and records the PNG path on the tool.
 * GetImageData is the pixel-copy step that both paths share.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.AssetManagement;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Graphics;
using CaldaTra.Platform;
using CaldaTra.Structures;
using System.IO;

namespace PocketGameDeveloper.src.LoadedGameModels
{
    public class UIScreenMetaDataBL : BasePropertyChangeNotifier
    {

        private string sceneFriendlyName;
        /// <summary>
        /// The setter notifies on every assignment, even when the value is unchanged.
        /// </summary>
        public string SceneFriendlyName { get => sceneFriendlyName; set { sceneFriendlyName = value; NotifyPropertyChange(); } }

    
        ObjectHandle<STexture> sceneIconTexture;
        
        /// <summary>
        /// The icon of the scene to display within the GameEditor UI.
        /// </summary>
        public ObjectHandle<STexture> SceneIconTexture { get => sceneIconTexture; private set {
                sceneIconTexture = value;
                NotifyPropertyChange();
            } }


        Rectangle sceneIconTextureSource;
        public Rectangle SceneIconTextureSource { get => sceneIconTextureSource; private set {
                sceneIconTextureSource = value;
                NotifyPropertyChange(); 
            } }

        private ulong sceneId;
        public ulong SceneId { get => sceneId; }
        
        LoadedGameBL loadedGame;
        ISystemProvider systemProvider;
        IFileSystemAccessor fileSystem;
        public UIScreenMetaDataBL(ulong sceneId, LoadedGameBL loadedGame, ISystemProvider systemProvider )
        {
            this.loadedGame = loadedGame;
            this.systemProvider = systemProvider;
            // The file system comes from the loaded game's provider, while graphics and asset
            // factories come from the systemProvider argument, so two providers are in play.
            fileSystem = loadedGame.LoadedGameSystemProvider.GetSystem<IFileSystemAccessor>();
            this.sceneId = sceneId;

            UIScreenTool uiScreenTool = loadedGame.LoadedGameSystemProvider.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<UIScreenTool>(sceneId);
            if (uiScreenTool.ScreenHasName())
            {
                SceneFriendlyName = uiScreenTool.GetSceneName();
            }
            else
            {
                // A screen with no stored name is named after its serialized asset id, and that id
                // is then saved on the tool so later loads take the first branch.
                ObjectHandle<CaldaTra.UI.UIScreen> uiScreen = loadedGame.LoadedGameSystemProvider.GetSystem<IAssetCacheSystem>().LoadObject<CaldaTra.UI.UIScreen>(sceneId);
                SceneFriendlyName = uiScreen.Ref.SerializedAssetId.ToString();
                uiScreenTool.SetSceneName(sceneFriendlyName);
            }


            // The && short-circuits, so FileExists runs only when a path is recorded. If there is
            // no path or no file, SceneIconTexture stays null.
            if (uiScreenTool.ScreenHasIconPath() && fileSystem.FileExists(uiScreenTool.GetScreenIconPath(), new CaldaTra.Platform.FileDriveTypeDefinition(CaldaTra.Platform.FileDriveType.AssetContent)))
            {
                GraphicsDevice device = systemProvider.GetSystem<IGraphicsSystem>().Graphics;
                Texture2D icon;
                using (Stream stream = fileSystem.FileReadStream(uiScreenTool.GetScreenIconPath(), new CaldaTra.Platform.FileDriveTypeDefinition(CaldaTra.Platform.FileDriveType.AssetContent)))
                {
                    // The stream is disposed once the texture is decoded; the decoded Texture2D
                    // itself is used only as a pixel source.
                    icon = Texture2D.FromStream(device, stream);
                }

                TextureSamplerKey textureSamplerKey = new TextureSamplerKey(TextureFilter.Point, TextureAddressMode.Clamp);
                ObjectHandle<STexture> createdTexture = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<TextureFactory>().CreateTexture(icon.Width, icon.Height, textureSamplerKey);


                Color[] iconColorData = new Color[icon.Width * icon.Height];
                icon.GetData(iconColorData);

                // A rectangle covering the whole image makes GetImageData return a same-sized copy
                // of the pixels.
                Color[] colorData = GetImageData(iconColorData, icon.Width, new Rectangle(0, 0, icon.Width, icon.Height));
                
                createdTexture.Ref.SetColor(colorData);

                SceneIconTexture = createdTexture;
                SceneIconTextureSource = new Rectangle(0, 0, createdTexture.Ref.Width, createdTexture.Ref.Height);
                
            }
        }

        public void Rename(string newSceneName)
        {
            UIScreenTool tool = loadedGame.LoadedGameSystemProvider.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<UIScreenTool>(sceneId);
            // SceneFriendlyName is updated whether or not the tool accepts the name, so the
            // displayed name can differ from the stored one.
            if (tool.IsValidSceneName(newSceneName))
            {
                tool.SetSceneName(newSceneName);
            }
            SceneFriendlyName = newSceneName;
            tool.DisposeTool();
        }


        public ObjectHandle<STexture> createIcon(ObjectHandle<STexture> levelRenderTarget)
        {
            UIScreenTool uiScreenTool = loadedGame.LoadedGameSystemProvider.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<UIScreenTool>(sceneId);

            IFilePathSystem filePathSystem = systemProvider.GetSystem<IFilePathSystem>();


            // The path is empty when the asset has no file location, and the icon name then starts
            // with "_". For example, asset path "/a/b.scr" and id 42 give "/a/b.scr_42_icon.png".
            string assetFilePath = trygetPathtoAsset(SceneId);

            Texture2D texture = levelRenderTarget.Ref.Texture;
            // The crop uses the render target's Width and Height, while the row stride passed to
            // GetImageData is texture.Width.
            Rectangle rectangle = new Rectangle(0, 0, levelRenderTarget.Ref.Width, levelRenderTarget.Ref.Height);

            Color[] colorData = new Color[texture.Width * texture.Height];
            texture.GetData(colorData);


            Color[] imageData = GetImageData(colorData, texture.Width, rectangle);
            



            Texture2D newTexture = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<NativeAssetFactory>().CreateTemporaryTexture(rectangle.Width, rectangle.Height);
            newTexture.SetData<Color>(imageData);


            
            // The same name built here is recorded on the tool, which lets the constructor find
            // this PNG on a later load.
            using (Stream fileStream = fileSystem.FileWriteStream(assetFilePath + "_" + SceneId.ToString() + "_icon.png", new FileDriveTypeDefinition(FileDriveType.AssetContent)))
            {
                newTexture.SaveAsPng(fileStream, rectangle.Width, rectangle.Height);
            }



            TextureSamplerKey textureSamplerKey = new TextureSamplerKey(TextureFilter.Point, TextureAddressMode.Clamp);
            ObjectHandle<STexture> createdTexture = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<TextureFactory>().CreateTexture(newTexture.Width, newTexture.Height, textureSamplerKey);

            newTexture.GetData<Color>(colorData);

            createdTexture.Ref.SetColor(imageData);

            // Setting the icon and its source rectangle notifies bound UI of both changes.
            this.SceneIconTexture = createdTexture;
            this.SceneIconTextureSource = rectangle;

            uiScreenTool.SetSceneIconPath(assetFilePath + "_" + SceneId.ToString() + "_icon.png");

            return createdTexture;
        }


        /// <summary>
        /// Copies a sub-rectangle out of a row-major pixel array whose rows are width pixels long.
        /// For width 4 and rectangle (1,1,2,2), destination indices 0,1,2,3 take source pixels
        /// 5,6,9,10. The rectangle must lie inside the source, or indexing throws
        /// IndexOutOfRangeException.
        /// </summary>
        public Color[] GetImageData(Color[] colorData, int width, Rectangle rectangle)
        {
            Color[] color = new Color[rectangle.Width * rectangle.Height];
            for (int x = 0; x < rectangle.Width; x += 1)
            {
                for(int y = 0; y < rectangle.Height; y += 1)
                {
                    color[x + y * rectangle.Width] = colorData[x + rectangle.X + (y + rectangle.Y) * width];
                }
            }
            return color;
        }



        /// <summary>
        /// Attmpts to grab the File Path to the Asset for the corresponding Asset Id..
        /// </summary>
        /// <param name="assetId">The asset Id to find the file path of.</param>
        private string trygetPathtoAsset(ulong assetId)
        {
            SerializedFileLocation serializedFileLocation = loadedGame.LoadedGameSystemProvider.GetSystem<IAssetCacheSystem>().FileLocationOfAsset(assetId);


            // An unknown asset gives an empty string rather than null.
            if (serializedFileLocation is null)
            {
                return string.Empty;
            }


            string platformIndependentPath = serializedFileLocation.PlatformIndependentPath;
            string platformSpecificPath = fileSystem.ConvertToPlatformSpecificPath(platformIndependentPath);

            
            // The platform-specific relative path is resolved against the asset's FileLocation to
            // produce an absolute path.
            platformSpecificPath = fileSystem.AbsolutePathFromRelative(platformSpecificPath, serializedFileLocation.FileLocation);

            return platformSpecificPath;
        }
    }
}
