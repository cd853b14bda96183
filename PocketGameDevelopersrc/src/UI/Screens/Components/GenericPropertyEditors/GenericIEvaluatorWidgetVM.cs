/*
 * Builds a tree of editor view models from either a script evaluator or an execution graph node.
 * Each constructor walks the inputs in order and asks a static factory for one child view model
 * per input. Constants of recognised types get a dedicated editor that wraps an accessor over the
 * constant, and anything else recurses into a new instance of this class. The widget binds its
 * item list to ChildEvaluators and picks a control by view model type, so both factories must
 * return only types that the widget's selector knows.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CaldaTra.Engine;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Entities;
using CaldaTra.UI;
using CaldaTra.Scripting.Evaluators;
using CaldaTra.Structures;
using CaldaTra.Scripting.ExecutionGraphs.Evaluators;
using CaldaTra.Scripting.ExecutionGraphs;

namespace PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors
{
    /// <summary>
    /// Turns an evaluator or graph node into a list of child editor view models, one per input,
    /// nesting as deep as the expression.
    /// </summary>
    public class GenericIEvaluatorWidgetVM : BasePropertyChangeNotifier
    {        
        /// <summary>
        /// Only one of evaluator and Node is set, depending on which constructor ran; the other
        /// stays null.
        /// </summary>
        public IEvaluator evaluator { get; private set; }
        public IExecGraphNode Node { get; private set; }

        private NotifyingList<object> childEvaluators;
        /// <summary>
        /// The constructors fill the backing field directly, so adding children during construction
        /// raises no change notification; assigning a new list through this setter does.
        /// </summary>
        public NotifyingList<object> ChildEvaluators
        {
            get { return childEvaluators; }
            set 
            {
                childEvaluators = value;
                NotifyPropertyChange("ChildEvaluators");
            }
        }

        public GenericIEvaluatorWidgetVM(IEvaluator evaluator, EntityBase entity, ISystemProvider systemProvider)
        {
            this.evaluator = evaluator;

            childEvaluators = new NotifyingList<object>();

            // The loop count comes from the declared input types, but each child is read through
            // the evaluator's indexer, so the evaluator must expose at least that many inputs.
            Type[] inputTypes = evaluator.META_InputTypes;
            for (int i = 0; i < inputTypes.Length; i++)
            {
                // Children are taken by input position, one for each declared input type.
                childEvaluators.Add(ConstructCorrectVMForEvaluatorType(evaluator[i], entity, systemProvider));
            }
        }

        public GenericIEvaluatorWidgetVM(IExecGraphNode node, EntityBase entity, ISystemProvider systemProvider)
        {
            this.Node = node;

            childEvaluators = new NotifyingList<object>();

            // AllWiredInputs is indexed by the position of each declared input, so it must be at
            // least as long as META_Inputs.
            MetaExecGraphNodeInput[] metaInputs = Node.META_Inputs;
            for (int i = 0; i < metaInputs.Length; i++)
            {
                IExecGraphNodeInput input = Node.AllWiredInputs[i];
                // Unwired inputs are skipped, so child positions can fall out of step with input
                // positions.
                if (input != null)
                {
                    // input.Node is the upstream node wired into this input. For example, with
                    // three declared inputs where input 1 is unwired, the list holds two children,
                    // for inputs 0 and 2.
                    childEvaluators.Add(ConstructCorrectVMForExecGraphOutputType(input.Node, entity, systemProvider));
                }
            }
        }

        /// <summary>
        /// Float and Vector2 constants get direct editors; any other node becomes a nested widget
        /// that shows its own inputs.
        /// </summary>
        public static object ConstructCorrectVMForExecGraphOutputType(IExecGraphNode node, EntityBase entity, ISystemProvider systemProvider)
        {
            if (node is Eval_Constant<float>)
            {
                Eval_Constant<float> floatConst = (Eval_Constant<float>)node;

                // The accessor wraps the graph's own constant node, so edits made in the float
                // editor change that node's value.
                Accessors.Eval_ConstantAccessor<float> floatAccessor = new Accessors.Eval_ConstantAccessor<float>(floatConst);

                return new GenericFloatEditorVM(floatAccessor, systemProvider);
            }
            else if (node is Eval_Constant<Vector2>)
            {
                Eval_Constant<Vector2> vectorConst = (Eval_Constant<Vector2>)node;

                Accessors.Eval_ConstantAccessor<Vector2> vectorAccessor = new Accessors.Eval_ConstantAccessor<Vector2>(vectorConst);

                return new GenericVector2EditorVM(vectorAccessor, systemProvider);
            }
            else
            {
                return new GenericIEvaluatorWidgetVM(node, entity, systemProvider);
            }
        }

        /// <summary>
        /// Only five constant types get a dedicated editor here, while the graph-node factory above
        /// handles only float and Vector2. The same constant type can therefore get a different
        /// editor depending on which path reached it.
        /// </summary>
        public static object ConstructCorrectVMForEvaluatorType(IEvaluator evaluator, EntityBase entity, ISystemProvider systemProvider)
        {
            if (evaluator is ConstantEvaluator<float>)
            {
                Accessors.ConstantEvaluatorAccessor<float> floatAccessor = new Accessors.ConstantEvaluatorAccessor<float>((ConstantEvaluator<float>)evaluator);
                
                return new GenericFloatEditorVM(floatAccessor, systemProvider);
            }
            else if (evaluator is ConstantEvaluator<Vector2>)
            {
                Accessors.ConstantEvaluatorAccessor<Vector2> vectorAccessor = new Accessors.ConstantEvaluatorAccessor<Vector2>((ConstantEvaluator<Vector2>)evaluator);

                return new GenericVector2EditorVM(vectorAccessor, systemProvider);
            }
            else if (evaluator is ConstantEvaluator<Dictionary<Vector2,ScriptedSpriteAnimationToPlay>>)
            {
                // The dictionary maps a direction vector to the animation played for it. The
                // accessor edits this dictionary, taken from the evaluator's Constant.
                ConstantEvaluator<Dictionary<Vector2, ScriptedSpriteAnimationToPlay>> sceneData = (ConstantEvaluator<Dictionary<Vector2, ScriptedSpriteAnimationToPlay>>)evaluator;

                // The direction editor starts on the vector (1, 0).
                Accessors.DirectionToAnimationValueAccessor directionAccessor = new Accessors.DirectionToAnimationValueAccessor(sceneData.Constant, new Vector2(1.0f, 0.0f), entity.OriginSystemProvider);

                // The accessor resolves content through the entity's origin provider, while the
                // view model receives the editor's provider. The entity is dereferenced on this
                // path, so it must not be null here.
                return new DirectionAnimationSelectionVM(directionAccessor, entity, systemProvider);
            }
            else if (evaluator is ConstantEvaluator<ObjectHandle<PrefabWrapper>>)
            {
                ConstantEvaluator<ObjectHandle<PrefabWrapper>> prefabData = (ConstantEvaluator<ObjectHandle<PrefabWrapper>>)evaluator;

                Accessors.ConstantEvaluatorAccessor<ObjectHandle<PrefabWrapper>> prefabAccessor = new Accessors.ConstantEvaluatorAccessor<ObjectHandle<PrefabWrapper>>(prefabData);

                // The prefab handle is edited through the generic constant accessor, in the same
                // way as float and Vector2.
                return new EntitySelectionEditorVM(prefabAccessor, entity, systemProvider);
            }
            else if (evaluator is ConstantEvaluator<EntityTags>)
            {
                ConstantEvaluator<EntityTags> tagEval = (ConstantEvaluator<EntityTags>)evaluator;

                Accessors.ConstantEvaluatorAccessor<EntityTags> accessTags = new Accessors.ConstantEvaluatorAccessor<EntityTags>(tagEval);

                // The tag view model names its initial tag in its constructor, so this call
                // already uses the entity's editor tools.
                return new EntityTagSelectionEditorVM(accessTags, entity, systemProvider);
            }
             else
            {
                // Fallback for non-constant evaluators; it recurses into their inputs.
                return new GenericIEvaluatorWidgetVM(evaluator, entity, systemProvider);
            }
        }

    }
}
