/*
 * Holds an entity name and an entity type string for one asset as EntityPrefabToolData behind the
 * IEditorTool contract. SetEditorData must supply the data before any accessor runs. Each setter
 * writes the live object and raises OnPersistStateRequired with it. Register provides the log
 * system that DisposeTool uses when saving is still paused. The data class copies and merges its
 * two strings field by field and has no asset ids to remap.
 */
using System;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Serialization;
using ProtoBuf;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace CaldaTra.Engine.EditorTools
{
    public class EntityPrefabTool : IEditorTool
    {
        #region Properties

        public string ToolName
        {
            get
            {
                return "AvailableEntityTool";
            }
        }

        public int EditorToolTypeId
        {
            get
            {
                // Fixed id for this tool; the two audio tools in this document return 55 and 56.
                return 57;
            }
        }

        public Type EditorDataType
        {
            get
            {
                return typeof(EntityPrefabToolData);
            }
        }

        /// <summary>
        /// Null until SetEditorData has run; the Has, Get and Set methods below dereference the
        /// same field and throw NullReferenceException if called earlier.
        /// </summary>
        public BaseEditorToolData ToolData
        {
            get
            {
                return entityData;
            }
        }

        EntityPrefabToolData entityData;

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
        /// True only for a name with at least one non-whitespace character; null and blank strings
        /// count as no name.
        /// </summary>
        public bool HasName()
        {
            return !string.IsNullOrWhiteSpace(entityData.EntityName);
        }

        /// <summary>
        /// True only if the type string has a non-whitespace character; null and blank strings
        /// count as unset.
        /// </summary>
        public bool HasEntityTypeSet()
        {
            return !string.IsNullOrWhiteSpace(entityData.EntityType);
        }

        public string GetEntityType()
        {
            return entityData.EntityType;
        }

        /// <summary>
        /// Stores the value as given, including null or blank, then raises the persist event even
        /// if nothing changed.
        /// </summary>
        public void SetEntityType(string path)
        {
            entityData.EntityType = path;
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
            return entityData.EntityName;
        }

        public void SetName(string proposedName)
        {
            entityData.EntityName = proposedName;
            PersistStateChanges();
        }

        /// <summary>
        /// Stores the provider and fetches the log system once; DisposeTool needs that log system
        /// only when saving is still paused.
        /// </summary>
        public void Register(IEditorToolsSystem editorTools, ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;

            this.logSystem = this.systemProvider.GetSystem<ILogSystem>();
        }

        public BaseEditorToolData CreateEmptyData()
        {
            return new EntityPrefabToolData();
        }

        /// <summary>
        /// If saving is still paused, logs a critical message and clears the pause before raising
        /// OnToolDisposed.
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
        /// With no handler attached nothing is raised, so changes stay only in memory.
        /// </summary>
        public void PersistStateChanges()
        {
            if(OnPersistStateRequired != null)
            {
                OnPersistStateRequired(this, new ToolPersistRequiredEventArgs(this, this.entityData));
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException for another data type; the asset id is not kept.
        /// </summary>
        public void SetEditorData(BaseEditorToolData data, ulong assetId)
        {
            entityData = (EntityPrefabToolData)data;
        }

        public void SetEditorData(BaseEditorToolData data, ISerializableReferenceAsset asset)
        {
            entityData = (EntityPrefabToolData)data;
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
    public class EntityPrefabToolData : BaseEditorToolData
    {
        [ProtoMember(1)]
        public string EntityName { get; set; }

        [ProtoMember(2)]
        public string EntityType { get; set; }

        /// <summary>
        /// Strings are immutable, so copying the references gives an independent copy.
        /// </summary>
        public override BaseEditorToolData DeepCopy()
        {
            return new EntityPrefabToolData()
            {
                EntityName = this.EntityName,
                EntityType = this.EntityType,
            };
        }

        /// <summary>
        /// Both fields are overwritten, including with null from the incoming data; another data
        /// type makes the cast throw.
        /// </summary>
        public override void MergeState(BaseEditorToolData toMergeIn)
        {
            this.EntityName = ((EntityPrefabToolData)toMergeIn).EntityName;
            this.EntityType = ((EntityPrefabToolData)toMergeIn).EntityType;
        }

        public override void RemapAssetIds(Dictionary<ulong, ulong> oldToNewAssetIds)
        {
            //nothing to do here, no asset references in our data.
        }
    }
}
