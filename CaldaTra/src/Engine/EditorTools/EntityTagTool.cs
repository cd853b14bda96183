using System;
using System.Collections.Generic;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.EditorTools
{
    /// <summary>
    /// Game-wide editor tool that keeps a display name for each entity tag the game uses, so the
    /// editor can show tags by name. Each new name is persisted at once.
    /// </summary>
    public class EntityTagTool : IEditorTool
    {
        private EntityTagToolData tagData;
        private bool assetSavingIsPaused;

        public event EventHandler<ToolDisposedEventArgs> OnToolDisposed;
        public event EventHandler<ToolPersistRequiredEventArgs> OnPersistStateRequired;

        public string ToolName => "EntityTagTool";
        public int EditorToolTypeId => 53;
        public Type EditorDataType => typeof(EntityTagToolData);
        public BaseEditorToolData ToolData => tagData;

        public void Register(IEditorToolsSystem editorTools, ISystemProvider systemProvider)
        {
        }

        /// <summary>
        /// Naming a tag that already has a name replaces it.
        /// </summary>
        public void SetTagName(EntityTags tag, string tagName)
        {
            tagData.TagNames[(ulong)tag] = tagName;
            PersistStateChanges();
        }

        /// <summary>
        /// Every tag that has a name, in the order the names were first given.
        /// </summary>
        public List<EntityTags> GetAllTagsWithNames()
        {
            List<EntityTags> tags = new List<EntityTags>();
            foreach (ulong tag in tagData.TagNames.Keys)
            {
                tags.Add((EntityTags)tag);
            }
            return tags;
        }

        /// <summary>
        /// A tag without a name gives false and its enum text as the name.
        /// </summary>
        public bool TryGetTagName(EntityTags tag, out string tagName)
        {
            if (tagData.TagNames.TryGetValue((ulong)tag, out tagName))
            {
                return true;
            }
            tagName = tag.ToString();
            return false;
        }

        public void SetEditorData(BaseEditorToolData data, ulong assetId)
        {
            tagData = (EntityTagToolData)data;
        }

        public void SetEditorData(BaseEditorToolData data, ISerializableReferenceAsset asset)
        {
            tagData = (EntityTagToolData)data;
        }

        public void PersistStateChanges()
        {
            if (OnPersistStateRequired != null)
            {
                OnPersistStateRequired(this, new ToolPersistRequiredEventArgs(this, tagData));
            }
        }

        public BaseEditorToolData CreateEmptyData()
        {
            return new EntityTagToolData();
        }

        /// <summary>
        /// Names are persisted as they are set, so pausing only marks the tool as paused.
        /// </summary>
        public void PauseAssetSaving()
        {
            assetSavingIsPaused = true;
        }

        public void UnPauseAssetSaving(bool saveGame)
        {
            assetSavingIsPaused = false;
        }

        public void DisposeTool()
        {
            if (OnToolDisposed != null)
            {
                OnToolDisposed(this, new ToolDisposedEventArgs(this));
            }
        }
    }
}
