/*
 * View model for a state-machine editor. It wraps each State in a TEMP_STATE_VM and gives each one
 * a node in a shared MSAGL GeometryGraph. It then runs an MDS layout over that graph and lets each
 * child copy its laid-out position into bindable properties. The widget binds to ChildStates and
 * reads Graph to draw edges. InitializeFromStateMachine must run first, because it creates the
 * maps, graph, list and layout settings that AddNewState and the child constructors use.
 */
namespace CaldaTra.TEMP_POCKET_STUFF;

using System;
using System.Collections.Generic;

using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Entities;
using CaldaTra.Structures;

using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.GenericStates;

using Microsoft.Msagl.Layout.MDS;
using Microsoft.Msagl.Miscellaneous;
using Microsoft.Msagl.Core.Geometry;
using Microsoft.Msagl.Core.Geometry.Curves;

using Microsoft.Msagl.Layout.Layered;

public class TEMP_STATEMACHINE_VM : BasePropertyChangeNotifier
{
    /// <summary>
    /// Both name maps are filled by the TEMP_STATE_VM constructor, which reads the first one to
    /// keep names unique.
    /// </summary>
    public Dictionary<String,TEMP_STATE_VM> MappingOfStateNamesToInstances { get;set; }
    public Dictionary<TEMP_STATE_VM,String> MappingOfStateInstancesToName { get;set; }

    private Dictionary<State,TEMP_STATE_VM> statesToVMS;
    public Microsoft.Msagl.Core.Layout.GeometryGraph Graph { get; set; }

    private NotifyingList<TEMP_STATE_VM> childStates;
    public NotifyingList<TEMP_STATE_VM> ChildStates {
        get {
            return childStates;
        }
        set {
            childStates = value;
            this.NotifyPropertyChange("ChildStates");
        }
    }

    private MdsLayoutSettings settings;

    private ISystemProvider systemProvider;
    private EntityBase Entity;

    public TEMP_STATEMACHINE_VM(EntityBase entity, ISystemProvider systemProvider)
    {
        this.systemProvider = systemProvider;
        this.Entity = entity;
    }

    /// <summary>
    /// The maps are created before any child is built, because each child constructor reads and
    /// writes them. Calling this again replaces the previous graph, maps and children.
    /// </summary>
    public void InitializeFromStateMachine(List<State> states)
    {
        this.MappingOfStateInstancesToName = new Dictionary<TEMP_STATE_VM, String>();
        this.MappingOfStateNamesToInstances = new Dictionary<String, TEMP_STATE_VM>();
        this.statesToVMS = new Dictionary<State, TEMP_STATE_VM>();

        Microsoft.Msagl.Core.Layout.GeometryGraph graph = new Microsoft.Msagl.Core.Layout.GeometryGraph();

        this.Graph = graph;

        this.ChildStates = new NotifyingList<TEMP_STATE_VM>();
        foreach(State S in states)
        {
            TEMP_STATE_VM newVM = new TEMP_STATE_VM(S, graph, this);
            this.ChildStates.Add(newVM);
            
            statesToVMS[S] = newVM;
        }

        foreach(TEMP_STATE_VM stateVM in this.ChildStates)
        {
            State state = stateVM.OriginState;

            String stateName = statesToVMS[state].NodeName;
        }

        // The layout runs once after all nodes exist. Then each child converts its node's position
        // into fractions of the graph bounds.
        this.settings = new MdsLayoutSettings();
        LayoutHelpers.CalculateLayout(graph, settings, null, null);

        foreach(TEMP_STATE_VM stateVM in this.ChildStates)
        {
            stateVM.UpdateFromLayout();
        }
    }


    /// <summary>
    /// Opens a popup screen for the named node through the screen manager of the control that
    /// raised the click. sender must be a UIControl, or the cast throws.
    /// </summary>
    public void NodeClicked(String name, Object sender) {
        TEMP_STATENODE_POPUP popup = new TEMP_STATENODE_POPUP(name, "block", this, this.systemProvider);
        ((CaldaTra.UI.UIControl)sender).ScreenManager.Ref.TransitionToNewScreenForControl(popup,null,null,null);
    }


    public void addNode()
    {
        //We need an idle
        State idle = new IdleState();
        State running = new RunningState();

        AddNewState(idle);
        AddNewState(running);
        AddNewTransition(idle,running);
    }

    /// <summary>
    /// Adds a node to the existing graph and reruns the whole layout. Every child's position may
    /// change, not just the new one's.
    /// </summary>
    public void AddNewState(State state)
    {
        TEMP_STATE_VM newVM = new TEMP_STATE_VM(state, this.Graph, this);
        this.ChildStates.Add(newVM);
        
        statesToVMS[state] = newVM;

        //Okay, recalculate layout
        LayoutHelpers.CalculateLayout(this.Graph, this.settings, null, null);

        foreach(TEMP_STATE_VM stateVM in this.ChildStates)
        {
            stateVM.UpdateFromLayout();
        }
    }

    public void AddNewTransition(State fromState, State toState)
    {
        throw new NotSupportedException("FIX THIS WHEN CONDITIONS ARE IEVALUATOR");
    }
}
