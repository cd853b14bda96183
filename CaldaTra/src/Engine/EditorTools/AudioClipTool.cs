/*
 * Holds a clip name and an icon path for one asset as AudioClipToolData and exposes them to the
 * editor through the IEditorTool contract. The host passes the data object in with SetEditorData,
 * and from then on every getter reads it. Every setter writes it and then raises
 * OnPersistStateRequired with that same live object, so subscribers see the instance being edited
 * rather than a snapshot. Register supplies the log system that DisposeTool needs if saving is
 * still paused. AudioClipToolData copies and merges its two strings field by field and has no
 * asset ids to remap.
 */
using System;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Serialization;
using ProtoBuf;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace CaldaTra.Engine.EditorTools
{
    public class AudioClipTool : IEditorTool
    {
        #region Properties

        public string ToolName
        {
            get
            {
                return "AudioClipTool";
            }
        }

        /// <summary>
        /// Fixed id for this tool; the sibling tools in this document return 55 and 57.
        /// </summary>
        public int EditorToolTypeId
        {
            get
            {
                return 56;
            }
        }

        public Type EditorDataType
        {
            get
            {
                return typeof(AudioClipToolData);
            }
        }

        /// <summary>
        /// Null until SetEditorData has run; the Has, Get and Set methods below dereference the
        /// same field, so they throw NullReferenceException if called earlier.
        /// </summary>
        public BaseEditorToolData ToolData
        {
            get
            {
                return clipData;
            }
        }

        AudioClipToolData clipData;

        #endregion

        #region Event Handlers

        public event EventHandler<ToolDisposedEventArgs> OnToolDisposed;
        public event EventHandler<ToolPersistRequiredEventArgs> OnPersistStateRequired;

        #endregion

        /// <summary>
        /// Set by PauseAssetSaving and cleared by UnPauseAssetSaving; in this class only
        /// DisposeTool reads it.
        /// </summary>
        bool assetSavingIsPaused;
        ISystemProvider systemProvider;

        ILogSystem logSystem;

        #region Unique Methods

        /// <summary>
        /// True only for a name with at least one non-whitespace character; null, "" and "   " all
        /// count as no name.
        /// </summary>
        public bool HasName()
        {
            return !string.IsNullOrWhiteSpace(clipData.ClipName);
        }

        public bool HasIconPath()
        {
            return !string.IsNullOrWhiteSpace(clipData.IconPath);
        }

        public string GetIconPath()
        {
            return clipData.IconPath;
        }

        /// <summary>
        /// Stores the path as given, null included, then raises the persist event even when the
        /// value did not change.
        /// </summary>
        public void SetIconPath(string path)
        {
            clipData.IconPath = path;
            PersistStateChanges();
        }


        #endregion

        #region IEditorTool Interactions

        /// <summary>
        /// Checks only for non-whitespace content; SetName does not call it and stores any value.
        /// </summary>
        public bool IsValidName(string proposedName)
        {
            return !string.IsNullOrWhiteSpace(proposedName);
        }

        public string GetName()
        {
            return clipData.ClipName;
        }

        public void SetName(string proposedName)
        {
            clipData.ClipName = proposedName;
            PersistStateChanges();
        }

        /// <summary>
        /// Must run before DisposeTool can take its paused branch, since that branch logs through
        /// the log system fetched here.
        /// </summary>
        public void Register(IEditorToolsSystem editorTools, ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;

            this.logSystem = this.systemProvider.GetSystem<ILogSystem>();
        }

        public BaseEditorToolData CreateEmptyData()
        {
            return new AudioClipToolData();
        }

        /// <summary>
        /// If saving is still paused, logs a critical message and clears the pause before
        /// announcing disposal, so OnToolDisposed listeners never see a paused tool.
        /// </summary>
        public void DisposeTool()
        {
            if(assetSavingIsPaused)
            {
                logSystem.LogCriticalSource("WHY ARE YOU TRYING TO DISPOSE OF A TOOL FOR SCENES WHILE IT'S STILL PAUSED YOU IDIOT", "Tools_SpriteAtlas");
                this.UnPauseAssetSaving(true);
            }

            if(OnToolDisposed != null)
            {
                OnToolDisposed(this, new ToolDisposedEventArgs(this));
            }
        }

        /// <summary>
        /// With no handler attached nothing is raised, so edits made before the host subscribes
        /// stay only in memory.
        /// </summary>
        public void PersistStateChanges()
        {
            if(OnPersistStateRequired != null)
            {
                OnPersistStateRequired(this, new ToolPersistRequiredEventArgs(this, this.clipData));
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException for any other data type; the asset id is not kept.
        /// </summary>
        public void SetEditorData(BaseEditorToolData data, ulong assetId)
        {
            clipData = (AudioClipToolData)data;
        }

        public void SetEditorData(BaseEditorToolData data, ISerializableReferenceAsset asset)
        {
            clipData = (AudioClipToolData)data;
        }

        public void PauseAssetSaving()
        {
            this.assetSavingIsPaused = true;
        }

        public void UnPauseAssetSaving(bool saveGame)
        {
            this.assetSavingIsPaused = false;
        }

        #endregion
    }

    [ProtoContract]
    public class AudioClipToolData : BaseEditorToolData
    {
        [ProtoMember(1)]
        public string ClipName { get; set; }

        [ProtoMember(2)]
        public string IconPath { get; set; }

        /// <summary>
        /// Strings are immutable, so copying the references gives a fully independent copy.
        /// </summary>
        public override BaseEditorToolData DeepCopy()
        {
            return new AudioClipToolData()
            {
                ClipName = this.ClipName,
                IconPath = this.IconPath
            };
        }

        /// <summary>
        /// Both fields are overwritten, including with null from the incoming data; data of another
        /// type makes the cast throw.
        /// </summary>
        public override void MergeState(BaseEditorToolData toMergeIn)
        {
            this.ClipName = ((AudioClipToolData)toMergeIn).ClipName;
            this.IconPath = ((AudioClipToolData)toMergeIn).IconPath;
        }

        public override void RemapAssetIds(Dictionary<ulong, ulong> oldToNewAssetIds)
        {
            //nothing to do here, no asset references in our data.
        }
    }
}
