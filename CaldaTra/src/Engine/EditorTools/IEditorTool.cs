/*
 * Contract for an editor tool. A tool registers with the editor tools system and a system
 * provider, receives its data for an asset given either by id or by reference, and can create
 * empty data of its EditorDataType. It persists state changes, can pause and unpause asset saving,
 * and uses events to signal that it was disposed or that its state needs persisting.
 */
using System;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.EditorTools
{
    public interface IEditorTool
    {
        event EventHandler<ToolDisposedEventArgs> OnToolDisposed;
        event EventHandler<ToolPersistRequiredEventArgs> OnPersistStateRequired;
        string ToolName { get; }
        int EditorToolTypeId { get; }
        Type EditorDataType { get; }
        BaseEditorToolData ToolData { get; }
        void Register(IEditorToolsSystem editorTools, ISystemProvider systemProvider);
        void SetEditorData(BaseEditorToolData data, ulong assetId);
        void SetEditorData(BaseEditorToolData data, ISerializableReferenceAsset asset);
        void PersistStateChanges();
        BaseEditorToolData CreateEmptyData();
        void PauseAssetSaving();
        void UnPauseAssetSaving(bool saveGame);
        void DisposeTool();
    }
}
