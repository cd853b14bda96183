/*
 * Holds a scene's editable name, icon path and type in a SceneToolData instance, and raises
 * OnPersistStateRequired after every setter so that a listener can store the changed state.
 * Register must run first to obtain the log system, and SetEditorData must supply the data object
 * before any getter or setter is used. The pause flag only records state here. Disposing while
 * paused logs a critical message and clears the flag before OnToolDisposed is raised.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Referencing;

namespace CaldaTra.Engine.EditorTools
{
	public class SceneTool : IEditorTool
    {
        /// <summary>
        /// Gets the name of this tool.
        /// </summary>
        /// <value>The name of the tool.</value>
		public string ToolName => "SceneTool";
        /// <summary>
        /// Gets the editor tool type identifier for this tool.
        /// </summary>
        /// <value>The editor tool type identifier.</value>
        public int EditorToolTypeId => 52;
        /// <summary>
        /// Gets the type of the editor data used by this tool.
        /// </summary>
        /// <value>The type of the editor data type.</value>
        public Type EditorDataType => typeof(SceneToolData);
        /// <summary>
        /// Starts null and is assigned only by SetEditorData, so every scene getter and setter
        /// throws NullReferenceException until that call.
        /// </summary>
        private SceneToolData sceneData = null;
        /// <summary>
        /// Set by PauseAssetSaving and cleared by UnPauseAssetSaving; DisposeTool is the only
        /// reader.
        /// </summary>
        private bool assetSavingIsPaused = false;
        public BaseEditorToolData ToolData => sceneData;
        private ISystemProvider systemProvider = null;
        private ILogSystem logSystem = null;

        /// <summary>
        /// Both events start with an empty delegate, so they can be invoked with no null check even
        /// when nothing is subscribed.
        /// </summary>
        public event EventHandler<ToolDisposedEventArgs> OnToolDisposed = delegate { };
        public event EventHandler<ToolPersistRequiredEventArgs> OnPersistStateRequired = delegate { };
        public bool SceneHasName()
        {
            // A whitespace-only name such as "   " counts as no name.
            return !string.IsNullOrWhiteSpace(this.sceneData.SceneName);
        }
        public bool SceneHasIconPath()
        {
            return !string.IsNullOrWhiteSpace(this.sceneData.IconPath);
        }
        public string GetSceneIconPath()
        {
            return sceneData.IconPath;
        }
        public void SetSceneIconPath(string path)
        {
            // Every setter persists at once, so setting all three fields raises three events.
            this.sceneData.IconPath = path;
            this.PersistStateChanges();
        }
        public bool SceneHasType()
        {
            return !string.IsNullOrWhiteSpace(this.sceneData.SceneType);
        }
        public string GetSceneType()
        {
            return sceneData.SceneType;
        }
        public void SetSceneType(string type)
        {
            this.sceneData.SceneType = type;
            this.PersistStateChanges();
        }
        public bool IsValidSceneName(string proposedName)
        {
            // Uses the same test as SceneHasName. SetSceneName does not call it, so callers must
            // check a name before setting it.
            return !string.IsNullOrWhiteSpace(proposedName);
        }
        public string GetSceneName()
        {
            return sceneData.SceneName;
        }
        public void SetSceneName(string proposedName)
        {
            this.sceneData.SceneName = proposedName;
            this.PersistStateChanges();
        }
        public void Register(IEditorToolsSystem editorTools, ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            this.logSystem = systemProvider.GetSystem<ILogSystem>();
        }

        public BaseEditorToolData CreateEmptyData()
        {
            return new SceneToolData();
        }

        public void DisposeTool()
        {
            // Clearing the flag before the event means listeners never see a disposed tool that is
            // still paused.
            if(this.assetSavingIsPaused)
            {
                this.logSystem.LogCriticalSource("WHY ARE YOU TRYING TO DISPOSE OF A TOOL FOR SCENES WHILE IT'S STILL PAUSED YOU IDIOT", "Tools_SpriteAtlas");
                this.UnPauseAssetSaving(true);
            }
            this.OnToolDisposed.Invoke(this, new ToolDisposedEventArgs(this));
        }
        public void PersistStateChanges()
        {
            // Passes the live sceneData object, so later edits also change what the listener
            // received.
            this.OnPersistStateRequired(this, new ToolPersistRequiredEventArgs(this, this.sceneData));
        }

        public void SetEditorData(BaseEditorToolData data, ulong assetId)
        {
            // Both overloads ignore the asset argument. The cast throws InvalidCastException for
            // any other BaseEditorToolData subtype.
            this.sceneData = (SceneToolData)data;
        }
        public void SetEditorData(BaseEditorToolData data, ISerializableReferenceAsset asset)
        {
            this.sceneData = (SceneToolData)data;
        }
        public void PauseAssetSaving()
        {
            this.assetSavingIsPaused = true;
        }
        public void UnPauseAssetSaving(bool saveGame)
        {
            this.assetSavingIsPaused = false;
        }
    }

    /// <summary>
    /// This contains all of the state data associated with a scene.
    /// </summary>
    [ProtoContract]
    public class SceneToolData : BaseEditorToolData
    {
        /// <summary>
        /// These are protobuf field tags. Renumbering them stops previously saved scene data from
        /// reading back into the same properties.
        /// </summary>
        [ProtoMember(1)]
        public string SceneName { get; set; }
        [ProtoMember(2)]
        public string IconPath { get; set; }
        [ProtoMember(3)]
        public string SceneType { get; set; }
        public override BaseEditorToolData DeepCopy()
        {
            // Strings are immutable, so copying the references is enough for an independent copy.
            return new SceneToolData()
            {
                SceneName = this.SceneName,
                IconPath = this.IconPath,
                SceneType = this.SceneType
            };
        }
        public override void MergeState(BaseEditorToolData toMergeIn)
        {
            // Overwrites all three fields, nulls included. The cast throws if the argument is not
            // a SceneToolData.
            this.SceneName = ((SceneToolData)toMergeIn).SceneName;
            this.IconPath = ((SceneToolData)toMergeIn).IconPath;
            this.SceneType = ((SceneToolData)toMergeIn).SceneType;
        }
        /// <summary>
        /// Scene data holds no asset ids, so there is nothing to remap.
        /// </summary>
        public override void RemapAssetIds(Dictionary<ulong, ulong> oldToNewAssetIds)
        {
        }
    }
}
