/*
 * Holds the view model for editing one transition. The constructor looks up the target state's
 * name and type in a StateEditorTool, falling back to "Not yet configured" and "Idle". It loads
 * the icon for that state type, requests a new handle for the transition icon, and exposes the
 * transition's condition as a single editable property. LaunchStatePicker sends code 32, and a
 * successful result renames StateName and retargets the transition through StateEditorModel.
 * DeleteTransition goes back with code 28, which StatePropertyVM forwards one screen further.
 * TransitionedToWithIntent must run before either handler so that ScreenManager is set.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Scripting.Evaluators;
using CaldaTra.Structures;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using System;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.StateEditor.PropertyPanel
{
    public class TransitionEditorVM : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        private String nodeName;
        private ConditionToTransitionState CurrentTransition;
        /// <summary>
        /// TransitionName is stored in the field nodeName.
        /// </summary>
        public String TransitionName { get { return nodeName; } set { nodeName = value; NotifyPropertyChange("TransitionName"); } }

        private String stateName;
        public String StateName { get { return stateName; } set { stateName = value; NotifyPropertyChange("StateName"); } }

        private NotifyingList<IndividualPropertyVM> editableProperties;
        public NotifyingList<IndividualPropertyVM> EditableProperties { get { return editableProperties; } set { editableProperties = value; NotifyPropertyChange("EditableProperties"); } }

        private ObjectHandle<SpriteImage> transitionIcon;
        public ObjectHandle<SpriteImage> TransitionIcon { get { return transitionIcon; } set { transitionIcon = value; NotifyPropertyChange("TransitionIcon"); } }

        private ObjectHandle<SpriteImage> nodeImage;
        public ObjectHandle<SpriteImage> NodeImage { get { return nodeImage; } set { nodeImage = value; NotifyPropertyChange("NodeImage"); } }

        private ISystemProvider LoadedGameEngine;

        private ISystemProvider systemProvider;

        private StateEditorModel ParentVM;

        public TransitionEditorVM(ConditionToTransitionState currentTransition, String name,String propName, ObjectHandle<SpriteImage> image, StateEditorModel parentVM, ISystemProvider loadedGameEngine, ISystemProvider systemProvider)
        {
            this.LoadedGameEngine = loadedGameEngine;
            this.systemProvider = systemProvider;
            this.ParentVM = parentVM;

            StateEditorTool tool = LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<StateEditorTool>(parentVM.graph);


            // "Idle" stays as the type whenever the tool has none recorded for the target state,
            // so the icon lookup below always has a key.
            string foundStateType = "Idle";
            string foundStateName = "";
            if (tool.CheckForStateName(currentTransition.ToState))
            {
                foundStateName = tool.GetStateName(currentTransition.ToState);
            }else
            {
                foundStateName = "Not yet configured";
            }

            if (tool.CheckForStateType(currentTransition.ToState))
            {
                foundStateType = tool.GetStateType(currentTransition.ToState);
            }

            // The state icon is loaded by the special name mapped from the state type, for example
            // TypesToIcons["Idle"] for an unconfigured target.
            NodeImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>(AvailableStateTypes.TypesToIcons[foundStateType]);
            StateName = foundStateName;


            TransitionName = name;
            // A new handle instance is requested for the passed image instead of storing the
            // caller's handle directly.
            TransitionIcon = systemProvider.GetSystem<IAssetCacheSystem>().RequestNewInstanceOfHandleForAsset<SpriteImage>(image);

            CurrentTransition = currentTransition;
            EditableProperties = new NotifyingList<IndividualPropertyVM>();
            // Only the transition's condition is editable. It is wrapped with propName as its
            // display name, together with its runtime type.
            EditableEvaluatorWrapper wrapper = new EditableEvaluatorWrapper(propName, currentTransition.ConditionToCheck.GetType(), currentTransition.ConditionToCheck);
            EditableProperties.Add(new IndividualPropertyVM(wrapper.Evaluator, wrapper.DisplayName, ParentVM, LoadedGameEngine, systemProvider));
        }

        public void LaunchStatePicker(object sender, ScreenLocationClickedArgs e)
        {
            StatePickerVM context = new StatePickerVM(ParentVM, LoadedGameEngine, systemProvider);
            StatePickerScreen screen = new StatePickerScreen(context, systemProvider);
            screen.DataContext = context;
            // The object carries TransitionName in its type field plus the current endpoints. When
            // the result comes back, only toStateID is read.
            StatePropertyVM.newTransitionObject obj = new StatePropertyVM.newTransitionObject(TransitionName, CurrentTransition.FromState, CurrentTransition.ToState);
            TransitionIntent intent = new TransitionIntent(32, obj);
            ScreenManager.TransitionToNewScreenForControl(screen,  null,null, intent);
        }
        public void DeleteTransition(object sender, ScreenLocationClickedArgs e)
        {
            // The transition travels both as the payload and as ResultValue. StatePropertyVM
            // checks the result for SUCCESS before forwarding code 28.
            TransitionIntent intent = new TransitionIntent(28, CurrentTransition);
            intent.ResultValue = CurrentTransition;
            ScreenManager.TransitionBackReturningIntent(null, null, intent, true);
        }
        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            if(intent != null)
            {
                if(intent.IntentResult == TransitionIntentResult.SUCCESS)
                {
                    if(intent.IntCode == 32)
                    {
                        StatePropertyVM.newTransitionObject obj = (StatePropertyVM.newTransitionObject)intent.ResultValue;
                        // The displayed name here comes from the graph state's ToString rather
                        // than from the tool's stored name. The parent then moves the transition
                        // to the chosen state.
                        StateName = ParentVM.graph.StatesById[obj.toStateID].ToString();
                        ParentVM.retargetTransition(CurrentTransition, obj.toStateID); 
                    }
                }
            }
        }
        ScreenManager ScreenManager;
        /// <summary>
        /// Only the ScreenManager is kept; the incoming intent is not stored.
        /// </summary>
        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            this.ScreenManager = screenManager;
        }
    }
}
