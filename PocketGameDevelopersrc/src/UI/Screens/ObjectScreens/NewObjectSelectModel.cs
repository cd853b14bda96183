using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Referencing;
using System;
using System.Collections.Generic;

using CaldaTra.Engine.Systems;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens
{
    /// <summary>
    /// Gathers the entity templates that fit the loaded game type, or the current scene's type when
    /// the scene has one.
    /// </summary>
    public class NewObjectSelectModel
    {
        public List<ObjectHandle<AssetPackageItem>> AvailableEntityTemplates { get; private set; }
        public LevelEditor.LevelEditorModel levelModel { get; set; }
        public AssetPackageItem currentSelectedObject { get; set; }

        private ISystemProvider systemProvider;
        private ISystemProvider loadedGame;

        public NewObjectSelectModel(LevelEditor.LevelEditorModel levelModel, ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            this.levelModel = levelModel;
            this.loadedGame = levelModel.LoadedGameEngine;

            AvailableEntityTemplates = new List<ObjectHandle<AssetPackageItem>>();

            //load available template data
            IAssetCacheSystem assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            // Only ids are read here; each pack is loaded one at a time in the loop below.
            HashSet<UInt64> availAssetPacks = assetCache.AllAssetIdsOfType<AssetPackageItem>();

            string gameType = string.Empty;
            // If the metadata key is absent gameType stays empty, and an empty type lets every
            // template through.
            loadedGame.GetSystem<IGameMetadataSystem>().TryGetMetadataValue("GameTemplateType", out gameType);

            string sceneTypeVar = "";
            //check if our scene supports a specific game type
            SceneTool tool = loadedGame.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<SceneTool>(levelModel.CurrentScene.Ref.SerializedAssetId);
            if (tool.SceneHasType())
            {
                sceneTypeVar = tool.GetSceneType();
            }
            // The tool is only needed to read the scene type, so it is disposed before the loop.
            tool.DisposeTool();
            //assign the scene type to the gameType if exists.
            if (sceneTypeVar != "")
            {
                // A scene type replaces the game-wide type rather than adding to it.
                gameType = sceneTypeVar;
            }

            // One failing pack is logged and skipped so the rest of the list still loads.
            foreach (UInt64 packId in availAssetPacks)
            {
                try
                {
                    var objHandle = assetCache.LoadObject<AssetPackageItem>(packId);

                    if (objHandle.Ref.AssetPackageType == AssetPackageItem.PackageType.EntityTemplate)
                    {
                        //now we see if this entity template type matches our game type
                        //for example, a platformer game only shows blocks and actors, not road or other entity stackers
                        bool typeIsCorrect = false;

                        foreach(string type in objHandle.Ref.AssetPackageTypeGroupings)
                        {
                            // The test is substring-based: gameType "platformer,racer" matches a
                            // grouping "racer", and so does any shorter grouping contained in it.
                            if(string.IsNullOrEmpty(gameType) || gameType.Contains(type))
                            {
                                typeIsCorrect = true;
                                break;
                            }
                        }
                        //now that the correct type is established, we can add it!
                        if (typeIsCorrect)
                        {
                            // Only kept handles stay undisposed; the list owns them from here on.
                            AvailableEntityTemplates.Add(objHandle);
                        }
                        else
                        {
                            objHandle.DisposeHandle();
                        }
                    }
                    else
                    {
                        // Packs that are not entity templates are released at once. Entity
                        // templates that fail the type test are released above.
                        objHandle.DisposeHandle();
                    }
                } catch (Exception e)
                {
                    // Logged with the id so the failing pack can be found from the crash log.
                    string logMessage = String.Format("Failed to load assetpack for asset id {0}", packId);
                    IAnalyticsSystem aSys =  systemProvider.GetSystem<IAnalyticsSystem>();
                    aSys.CrashLog(logMessage);
                    aSys.CrashRecordException(e);
                }
            }
        }
    }
}
