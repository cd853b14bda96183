/*
 * Edits a UI screen's name and icon path, which are held in a UIScreenToolData object that the
 * editor supplies through SetEditorData. Each setter writes its field and then raises
 * OnPersistStateRequired with that same data object, leaving storage to whoever listens.
 * SetEditorData must run before the name and icon accessors, which read screenData without a null
 * check. Register must run before DisposeTool can log. A pause flag is tracked, and DisposeTool
 * clears it before raising OnToolDisposed.
 */
namespace CaldaTra.Engine.EditorTools;

using System;
using System.Collections.Generic;
using CaldaTra.Engine.Serialization;

using CaldaTra.Engine.Systems;

public class UIScreenTool : IEditorTool
{

    public string ToolName => "UIScreenTool";

    public int EditorToolTypeId => 54;

    /// <summary>
    /// The serializable data which represents the current state of this editor tool.
    /// </summary>
    private UIScreenToolData screenData;

    /// <inheritdoc />
    public Type EditorDataType => typeof(UIScreenToolData);

    /// <inheritdoc />
    public BaseEditorToolData ToolData => screenData;

    /// <inheritdoc />
    public event EventHandler<ToolDisposedEventArgs> OnToolDisposed;

    /// <inheritdoc />
    public event EventHandler<ToolPersistRequiredEventArgs> OnPersistStateRequired;

    public bool ScreenHasName()
    {
        return !string.IsNullOrWhiteSpace(screenData.ScreenName);
    }

    public bool ScreenHasIconPath()
    {
        return !string.IsNullOrWhiteSpace(screenData.IconPath);
    }

    public string GetScreenIconPath()
    {
        return screenData.IconPath;
    }

    public void SetSceneIconPath(string path)
    {
        screenData.IconPath = path;
        PersistStateChanges();
    }


    /// <summary>
    /// Rejects null, empty and whitespace-only names; SetSceneName stores its argument without this
    /// check.
    /// </summary>
    public bool IsValidSceneName(string proposedName)
    {
        return !string.IsNullOrWhiteSpace(proposedName);
    }

    public string GetSceneName()
    {
        return screenData.ScreenName;
    }

    public void SetSceneName(string proposedName)
    {
        screenData.ScreenName = proposedName;
        PersistStateChanges();
    }

    private bool assetSavingIsPaused = false;

    private ISystemProvider systemProvider;
    private ILogSystem logSystem;

    public void Register(IEditorToolsSystem editorTools, ISystemProvider systemProvider)
    {
        this.systemProvider = systemProvider;
        this.logSystem = systemProvider.GetSystem<ILogSystem>();
    }

    /// <inheritdoc />
    public BaseEditorToolData CreateEmptyData()
    {
        // Both fields start null, so ScreenHasName and ScreenHasIconPath report false until they
        // are set.
        return new UIScreenToolData();
    }

    /// <inheritdoc />
    public void DisposeTool()
    {
        // A tool disposed while paused is logged as critical and unpaused first, so the flag does
        // not stay set after disposal.
        if (assetSavingIsPaused)
        {
            logSystem.LogCriticalSource($"WHY ARE YOU TRYING TO DISPOSE OF A TOOL FOR SCENES WHILE IT'S STILL PAUSED YOU IDIOT", "Tools_SpriteAtlas");
            UnPauseAssetSaving(true);
        }

        if (OnToolDisposed != null)
            OnToolDisposed(this, new ToolDisposedEventArgs(this));
    }

    /// <inheritdoc />
    public void PersistStateChanges()
    {
        // With no subscriber, the change stays only in screenData.
        if (OnPersistStateRequired != null)
            OnPersistStateRequired(this, new ToolPersistRequiredEventArgs(this, screenData));
    }

    /// <inheritdoc />
    public void SetEditorData(BaseEditorToolData data, ulong assetId)
    {
        // The cast throws InvalidCastException for any other data type; the object is kept by
        // reference, so later setters change the caller's instance.
        screenData = ((UIScreenToolData)data);
    }

    /// <inheritdoc />
    public void SetEditorData(BaseEditorToolData data, ISerializableReferenceAsset asset)
    {
        screenData = ((UIScreenToolData)data);
    }

    public void PauseAssetSaving()
    {
        assetSavingIsPaused = true;
    }

    /// <summary>
    /// Clears the flag set by PauseAssetSaving; DisposeTool calls this when it finds the flag still
    /// set.
    /// </summary>
    public void UnPauseAssetSaving(bool saveGame)
    {
        assetSavingIsPaused = false;
    }

}

[ProtoBuf.ProtoContract]
public class UIScreenToolData : BaseEditorToolData
{
    [ProtoBuf.ProtoMember(1)]
    public string ScreenName { get; set; }

    [ProtoBuf.ProtoMember(2)]
    public string IconPath { get; set; }

    /// <inheritdoc />
    public override BaseEditorToolData DeepCopy()
    {
        // Copying the string references gives an independent copy because strings are immutable.
        var toReturn = new UIScreenToolData();
        toReturn.ScreenName = ScreenName;
        toReturn.IconPath = IconPath;
        return toReturn;
    }

    /// <inheritdoc />
    public override void MergeState(BaseEditorToolData toMergeIn)
    {
        // Both fields are overwritten, even with null, and the cast throws InvalidCastException if
        // the other data is not UIScreenToolData.
        ScreenName = ((UIScreenToolData)toMergeIn).ScreenName;
        IconPath = ((UIScreenToolData)toMergeIn).IconPath;
    }

    /// <inheritdoc />
    public override void RemapAssetIds(Dictionary<ulong, ulong> oldToNewAssetIds)
    {

    }

}
