/*
 * Edits display names and type strings for states and transitions, each keyed by a uint id, inside
 * a StateEditorToolData supplied through SetEditorData. Every setter, and RemoveStateInfo, writes
 * straight into that data and then raises OnPersistStateRequired, so handlers see each change at
 * once. Getters index the dictionaries directly, so callers are expected to check with the
 * matching Check method first. The pause flag only matters when the tool is disposed.
 */
using System;
using System.Collections.Generic;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.EditorTools
{
    public class StateEditorTool : IEditorTool
    {
        private StateEditorToolData StateEditorGraphData;
        private bool assetSavingIsPaused;

        private ISystemProvider systemProvider;
        private ILogSystem logSystem;
        
        public string ToolName => nameof(StateEditorTool);

        public int EditorToolTypeId => 59;

        public Type EditorDataType => typeof(StateEditorToolData);
        public BaseEditorToolData ToolData => StateEditorGraphData;
        public event EventHandler<ToolDisposedEventArgs> OnToolDisposed;
        public event EventHandler<ToolPersistRequiredEventArgs> OnPersistStateRequired;
        
        /// <summary>
        /// True when the id has a name entry, even an empty or whitespace one; the transition
        /// checks below also reject blank values.
        /// </summary>
        public bool CheckForStateName(uint id) 
        {
            if (StateEditorGraphData.StateFriendlyName.ContainsKey(id))
                return true;
            return false;
        }

        public bool CheckForStateType(uint id) 
        {
            if (StateEditorGraphData.StateType.ContainsKey(id))
                return true;
            return false;
        }

        /// <summary>
        /// Throws KeyNotFoundException for an id with no entry.
        /// </summary>
        public string GetStateType(uint id)
        {
            return StateEditorGraphData.StateType[id];
        }

        public void SetStateType(string value, uint key)
        {
            StateEditorGraphData.StateType[key] = value;
            PersistStateChanges();
        }

        /// <summary>
        /// Rejects null, empty and whitespace-only names; anything else passes, including names
        /// with surrounding spaces such as " a ".
        /// </summary>
        public bool IsValidName(string proposedName)
        {
            if (string.IsNullOrWhiteSpace(proposedName))
                return false;

            return true;
        }

        public string GetStateName(uint id)
        {
            return StateEditorGraphData.StateFriendlyName[id];
        }

        public void SetStateName(string value, uint key)
        {
            StateEditorGraphData.StateFriendlyName[key] = value;
            PersistStateChanges();
        }

        /// <summary>
        /// Clears both state entries. Dictionary.Remove ignores missing keys, transition entries
        /// are left alone, and the change is persisted even when nothing was removed.
        /// </summary>
        public void RemoveStateInfo(uint key)
        {
            StateEditorGraphData.StateFriendlyName.Remove(key);
            StateEditorGraphData.StateType.Remove(key);
            PersistStateChanges();
        }

        /// <summary>
        /// True only when the id has an entry whose value is not null, empty or whitespace.
        /// </summary>
        public bool CheckForTransitionName(uint id)
        {
            if (StateEditorGraphData.TransitionFriendlyName.ContainsKey(id) 
                && !string.IsNullOrWhiteSpace(StateEditorGraphData.TransitionFriendlyName[id]))
                return true;

            return false;
        }

        public bool CheckForTransitionType(uint id)
        {
            if (StateEditorGraphData.TransitionType.ContainsKey(id)
                && !string.IsNullOrWhiteSpace(StateEditorGraphData.TransitionType[id]) )
                return true;
            return false;

        }

        public string GetTransitionType(uint id)
        {
            return StateEditorGraphData.TransitionType[id];
        }

        public void SetTransitionType(string value, uint key)
        {
            StateEditorGraphData.TransitionType[key] = value;
            PersistStateChanges();
        }

        public string GetTransitionName(uint id)
        {
            return StateEditorGraphData.TransitionFriendlyName[id];
        }

        public void SetTransitionName(string value, uint key)
        {
            StateEditorGraphData.TransitionFriendlyName[key] = value;
            PersistStateChanges();
        }


        /// <summary>
        /// Must run before DisposeTool, which uses the log system fetched here.
        /// </summary>
        public void Register(IEditorToolsSystem editorTools, ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            logSystem = systemProvider.GetSystem<ILogSystem>();
        }

        public BaseEditorToolData CreateEmptyData()
        {
            return new StateEditorToolData();
        }

        /// <summary>
        /// If saving is still paused, logs a critical message and unpauses before OnToolDisposed is
        /// raised.
        /// </summary>
        public void DisposeTool()
        {
            if (assetSavingIsPaused)
            {
                logSystem.LogCriticalSource(
                    $"WHY ARE YOU TRYING TO DISPOSE OF A TOOL FOR SCENES WHILE IT'S STILL PAUSED YOU IDIOT",
                    "Tools_SpriteAtlas");
                UnPauseAssetSaving(true);
            }

            if (OnToolDisposed != null)
                OnToolDisposed(this, new ToolDisposedEventArgs(this));
        }
        public void PersistStateChanges()
        {
            if (OnPersistStateRequired != null)
                OnPersistStateRequired(this, new ToolPersistRequiredEventArgs(this, StateEditorGraphData));
        }
        /// <summary>
        /// Both overloads ignore their second argument; data of another type throws
        /// InvalidCastException.
        /// </summary>
        public void SetEditorData(BaseEditorToolData data, ulong assetId)
        {
            this.StateEditorGraphData = (StateEditorToolData)data;
        }
        
        public void SetEditorData(BaseEditorToolData data, ISerializableReferenceAsset asset)
        {
            this.StateEditorGraphData = (StateEditorToolData)data;
        }
        
        public void PauseAssetSaving()
        {
            assetSavingIsPaused = true;
        }

        /// <summary>
        /// Only clears the flag; this tool defers no writes, so there is nothing to flush.
        /// </summary>
        public void UnPauseAssetSaving(bool saveGame)
        {
            assetSavingIsPaused = false;
        }
    }
}
