/*
 * Builds small evaluator-node graphs that answer state-machine conditions. Each public Create
 * method chains nodes that read from the entity or state-machine scripting context, or from the
 * input system, into one comparison against a constant. It hands back that comparison node, with
 * output index 0, through out parameters. Nodes are wired by passing an upstream node together
 * with the output slot to read from it. No state is shared: each call builds a new set of nodes.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Entities.Sensors;
using CaldaTra.Scripting.ExecutionGraphs;
using CaldaTra.Scripting.ExecutionGraphs.Evaluators;
using CaldaTra.Physics;
#endregion

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.ConditionClasses.ConditionExecNodes
{
	public static class ExecNodeCollectionsForConditions
	{
		/// <summary>
		/// Relational operators for float conditions. GreaterThanOrEqual has the same value, 3, as
		/// GreaterThanEquals, so both select the same branch in FloatComparisons.
		/// </summary>
		public enum FloatComparisonConditionType
		{
			LessThan = 0,
			LessThanEquals = 1,
			Equals = 2,
			GreaterThanEquals = 3,
			GreaterThan = 4,

			GreaterThanOrEqual = GreaterThanEquals
		}
		
		/// <summary>
		/// Maps the operator to the matching float comparison node, reading left at leftIndex and
		/// right at rightIndex. An enum value outside the five cases, such as
		/// (FloatComparisonConditionType)9, matches no branch and returns null.
		/// </summary>
		private static IExecGraphNode FloatComparisons(FloatComparisonConditionType op, IExecGraphNode left, uint leftIndex, IExecGraphNode right, uint rightIndex)
		{
			IExecGraphNode node = null;
			
			switch (op)
			{
				case FloatComparisonConditionType.LessThan:         node = new Eval_Comparison_Float_LessThan         (left, leftIndex, right, rightIndex); break;
				case FloatComparisonConditionType.LessThanEquals:   node = new Eval_Comparison_Float_LessThanEquals   (left, leftIndex, right, rightIndex); break;
				case FloatComparisonConditionType.Equals:           node = new Eval_Comparison_Float_Equals           (left, leftIndex, right, rightIndex); break;
				case FloatComparisonConditionType.GreaterThanEquals:node = new Eval_Comparison_Float_GreaterThanEquals(left, leftIndex, right, rightIndex); break;
				case FloatComparisonConditionType.GreaterThan:      node = new Eval_Comparison_Float_GreaterThan      (left, leftIndex, right, rightIndex); break;
			}

			return node;
		}
		
		/// <summary>
		/// Reads the entity's rigid body component, takes output 0 of the broken rigid body and
		/// then output 0 of that vector. Its absolute value is compared against toCheck.
		/// </summary>
		public static void CreateStateSpeedXEvaluator(float toCheck, FloatComparisonConditionType op, out IExecGraphNode outputNode, out uint outputIndex)
		{
			Eval_Break_ScriptingContext_Entity slopeInput  = new Eval_Break_ScriptingContext_Entity();
			Eval_Get_Comp_RigidBody getRigidBodyFromEntity = new Eval_Get_Comp_RigidBody(slopeInput, 0);
            Eval_Break_Comp_RigidBody rigidBodyInput       = new Eval_Break_Comp_RigidBody(getRigidBodyFromEntity, 0);

			Eval_Break_Vector3           breakDeltaPos     = new Eval_Break_Vector3(rigidBodyInput, 0);
			// Taking the absolute value ignores sign: -3 and 3 both compare as 3. For example,
			// GreaterThan with toCheck 2 passes for either.
			Eval_Op_Float_Abs            floatAbs          = new Eval_Op_Float_Abs(breakDeltaPos, 0);

			Eval_Constant<float>         checkVal          = new Eval_Constant<float>(toCheck);

			outputIndex = 0;
			outputNode =    FloatComparisons(op, floatAbs, 0, checkVal, 0);
		}

		/// <summary>
		/// Compares output 0 of the state-machine context directly against toCheck, with no
		/// intermediate nodes.
		/// </summary>
		public static void CreateStateDurationEvaluator(float toCheck, FloatComparisonConditionType op, out IExecGraphNode outputNode, out uint outputIndex)
		{
			Eval_Break_ScriptingContext_StateMachine slopeInput  = new Eval_Break_ScriptingContext_StateMachine();
			Eval_Constant<float>                     checkVal    = new Eval_Constant<float>(toCheck);

			outputIndex = 0;
			outputNode = FloatComparisons(op, slopeInput, 0, checkVal, 0);
		}

		/// <summary>
		/// Measures the distance between output 1 of the state-machine context and output 0 of the
		/// entity's broken transform. That distance is then compared against toCheck.
		/// </summary>
		public static void CreateStateTraveledDistanceEvaluator(float toCheck, FloatComparisonConditionType op, out IExecGraphNode outputNode, out uint outputIndex)
		{
			Eval_Break_ScriptingContext_StateMachine slopeInput   = new Eval_Break_ScriptingContext_StateMachine();

			Eval_Break_ScriptingContext_Entity  entityInput       = new Eval_Break_ScriptingContext_Entity();
			Eval_Get_Comp_Transform             getRigidBodyInput = new Eval_Get_Comp_Transform(entityInput, 0);
			Eval_Break_Comp_Transform           rigidBodyInput    = new Eval_Break_Comp_Transform(getRigidBodyInput, 0);

			Eval_Op_Vector3_Distance                distanceOp        = new Eval_Op_Vector3_Distance(slopeInput, 1, rigidBodyInput, 0);

			Eval_Constant<float>                checkVal          = new Eval_Constant<float>(toCheck);

			outputIndex = 0;
			outputNode = FloatComparisons(op, distanceOp, 0, checkVal, 0);
		}

		/// <summary>
		/// Operators for bool conditions. IsEqual has the same value, 0, as Equals.
		/// </summary>
		public enum BoolComparisonConditionType
		{
			Equals = 0,
			NotEquals = 1,

			IsEqual = Equals
		}

		/// <summary>
		/// Same pattern as FloatComparisons but for bools. A value other than Equals or NotEquals
		/// returns null.
		/// </summary>
		private static IExecGraphNode BoolComparisons(BoolComparisonConditionType op, IExecGraphNode left, uint leftIndex, IExecGraphNode right, uint rightIndex)
		{
			IExecGraphNode node = null;
			
			switch (op)
			{
				case BoolComparisonConditionType.Equals:            node = new Eval_Comparison_Bool_Equals(left, leftIndex, right, rightIndex); break;
				case BoolComparisonConditionType.NotEquals:         node = new Eval_Comparison_Bool_NotEquals(left, leftIndex, right, rightIndex); break;
			}

			return node;
		}

		/// <summary>
		/// Compares the health component's IsDead output with toCheck. NotEquals with toCheck false
		/// gives the same result as Equals with toCheck true.
		/// </summary>
		public static void CreateStateIsEntityDeadEvaluator(bool toCheck, BoolComparisonConditionType op, out IExecGraphNode outputNode, out uint outputIndex)
		{
			Eval_Break_ScriptingContext_Entity     slopeInput   = new Eval_Break_ScriptingContext_Entity();
			Eval_Get_Comp_Health                   getHealth    = new Eval_Get_Comp_Health(slopeInput, 0);
            Eval_Break_Comp_Health                 healthInput  = new Eval_Break_Comp_Health(getHealth, 0);

			Eval_Constant<bool>                    checkVal     = new Eval_Constant<bool>(toCheck);

			outputIndex = 0;
			// The left index is the IsDead output slot of the broken health node rather than 0.
			outputNode = BoolComparisons(op, healthInput, Eval_Break_Comp_Health.IsDead, checkVal, 0);
		}

		/// <summary>
		/// Reads the CurrentHealth output slot of the entity's health component and compares it as
		/// a float against toCheck.
		/// </summary>
		public static void CreateStateHealthEvaluator(float toCheck, FloatComparisonConditionType op, out IExecGraphNode outputNode, out uint outputIndex)
		{
			Eval_Break_ScriptingContext_Entity     slopeInput   = new Eval_Break_ScriptingContext_Entity();
			Eval_Get_Comp_Health                   getHealth    = new Eval_Get_Comp_Health(slopeInput, 0);
            Eval_Break_Comp_Health                 healthInput  = new Eval_Break_Comp_Health(getHealth, 0);

			Eval_Constant<float>                   checkVal     = new Eval_Constant<float>(toCheck);

			outputIndex = 0;
			outputNode = FloatComparisons(op, healthInput, Eval_Break_Comp_Health.CurrentHealth, checkVal, 0);
		}

		/// <summary>
		/// Checks whether output 0 of the entity sensor is an empty collection of sensor results.
		/// Equals with toCheck true passes when the collection is empty. Equals with toCheck false
		/// passes when it has at least one entry.
		/// </summary>
		public static void CreateStateHasNoCollisionEvaluator(bool toCheck, BoolComparisonConditionType op, out IExecGraphNode outputNode, out uint outputIndex)
		{
			Eval_Break_ScriptingContext_Entity     slopeInput      = new Eval_Break_ScriptingContext_Entity();
			Eval_Get_Comp_EntitySensor             getSensor       = new Eval_Get_Comp_EntitySensor(slopeInput, 0);
            Eval_Break_EntitySensor                sensorInput     = new Eval_Break_EntitySensor(getSensor, 0);
			Eval_Op_Collection_IsEmpty<SensorResult>  collectionOp = new Eval_Op_Collection_IsEmpty<SensorResult>(sensorInput, 0);

			Eval_Constant<bool>                    checkVal        = new Eval_Constant<bool>(toCheck);

			outputIndex = 0;
			outputNode = BoolComparisons(op, collectionOp, 0, checkVal, 0);
		}

		/// <summary>
		/// Like CreateStateHasNoCollisionEvaluator, but the sensor results first pass through a tag
		/// filter built from the whitelist and blacklist constants. Emptiness is then tested on the
		/// filtered collection. Equals with toCheck false passes when at least one result survives
		/// the filter.
		/// </summary>
		public static void CreateStateCollisionCheckFilteredTagsEvaluator(EntityTags whitelistTags, EntityTags blacklistTags, bool toCheck, BoolComparisonConditionType op, out IExecGraphNode outputNode, out uint outputIndex)
		{
			Eval_Break_ScriptingContext_Entity                    slopeInput      = new Eval_Break_ScriptingContext_Entity();
			Eval_Get_Comp_EntitySensor                            getSensor       = new Eval_Get_Comp_EntitySensor(slopeInput, 0);
            Eval_Break_EntitySensor                               sensorInput     = new Eval_Break_EntitySensor(getSensor, 0);

			Eval_Constant<EntityTags>                             whitelist       = new Eval_Constant<EntityTags>(whitelistTags);
			Eval_Constant<EntityTags>                             blacklist       = new Eval_Constant<EntityTags>(blacklistTags);

			Eval_Op_TagsFilter                                    filterOp        = new Eval_Op_TagsFilter(sensorInput, 0, whitelist, 0, blacklist, 0);

			Eval_Op_Collection_IsEmpty<SensorResult>              collectionOp    = new Eval_Op_Collection_IsEmpty<SensorResult>(filterOp, 0);

			Eval_Constant<bool>                                   checkVal        = new Eval_Constant<bool>(toCheck);

			outputIndex = 0;
			outputNode = BoolComparisons(op, collectionOp, 0, checkVal, 0);
		}

		/// <summary>
		/// Horizontal directions, each turned into a sign test on an axis value in
		/// DirectionXComparisons.
		/// </summary>
		public enum DirectionXComparisonsTypes
		{
			LeftPressed = 0,
			RightPressed = 1,
			Neutral = 2
		}
		
		/// <summary>
		/// Chooses the comparison by direction. With the constant 0 as the right input, LeftPressed
		/// means value &lt; 0, RightPressed means value &gt; 0, and Neutral means the value equals
		/// 0. An unmatched enum value returns null.
		/// </summary>
		private static IExecGraphNode DirectionXComparisons(DirectionXComparisonsTypes op, IExecGraphNode left, uint leftIndex, IExecGraphNode right, uint rightIndex)
		{
			IExecGraphNode node = null;
			
			switch (op)
			{
				case DirectionXComparisonsTypes.LeftPressed:      node = new Eval_Comparison_Float_LessThan(left, leftIndex, right, rightIndex); break;
				case DirectionXComparisonsTypes.RightPressed:     node = new Eval_Comparison_Float_GreaterThan(left, leftIndex, right, rightIndex); break;
				case DirectionXComparisonsTypes.Neutral:          node = new Eval_Comparison_Float_Equals(left, leftIndex, right, rightIndex); break;
			}

			return node;
		}

		/// <summary>
		/// Walks system provider, input system, the mapping named by mapName, and then the axis
		/// map. Output 0 of the axis map is compared against 0. For example, an axis value of -0.5
		/// satisfies LeftPressed and fails RightPressed and Neutral.
		/// </summary>
		public static void CreateStateAxisXEvaluator(string mapName, DirectionXComparisonsTypes toCheck, out IExecGraphNode outputNode, out uint outputIndex)
		{
			Eval_Get_SystemProvider systemProviderGet = new Eval_Get_SystemProvider();
			Eval_Break_SystemProvider provider = new Eval_Break_SystemProvider(systemProviderGet, 0);
			Eval_Break_InputSystem inputSystem = new Eval_Break_InputSystem(provider, 0);
			Eval_Break_InputMapping mapping = new Eval_Break_InputMapping(mapName, inputSystem, 0);
			Eval_Break_AxisMap axisMapping = new Eval_Break_AxisMap(mapping, 0);

			Eval_Constant<float> checkVal = new Eval_Constant<float>(0);

			outputIndex = 0;
			outputNode = DirectionXComparisons(toCheck, axisMapping, 0, checkVal, 0);
		}

		/// <summary>
		/// Vertical directions, tested by sign in DirectionYComparisons.
		/// </summary>
		public enum DirectionYComparisonsTypes
		{
			DownPressed = 0,
			UpPressed = 1,
			Neutral = 2
		}
		
		/// <summary>
		/// Same tests as DirectionXComparisons: DownPressed is less than the right input, UpPressed
		/// is greater, and Neutral is equal.
		/// </summary>
		private static IExecGraphNode DirectionYComparisons(DirectionYComparisonsTypes op, IExecGraphNode left, uint leftIndex, IExecGraphNode right, uint rightIndex)
		{
			IExecGraphNode node = null;
			
			switch (op)
			{
				case DirectionYComparisonsTypes.DownPressed:      node = new Eval_Comparison_Float_LessThan(left, leftIndex, right, rightIndex); break;
				case DirectionYComparisonsTypes.UpPressed:        node = new Eval_Comparison_Float_GreaterThan(left, leftIndex, right, rightIndex); break;
				case DirectionYComparisonsTypes.Neutral:          node = new Eval_Comparison_Float_Equals(left, leftIndex, right, rightIndex); break;
			}

			return node;
		}

		/// <summary>
		/// Same input chain as CreateStateAxisXEvaluator. Here the axis value is checked for the
		/// vertical direction, so 0.7 satisfies UpPressed.
		/// </summary>
		public static void CreateStateAxisYEvaluator(string mapName, DirectionYComparisonsTypes toCheck, out IExecGraphNode outputNode, out uint outputIndex)
		{
			Eval_Get_SystemProvider systemProviderGet = new Eval_Get_SystemProvider();
			Eval_Break_SystemProvider provider = new Eval_Break_SystemProvider(systemProviderGet, 0);
			Eval_Break_InputSystem inputSystem = new Eval_Break_InputSystem(provider, 0);
			Eval_Break_InputMapping mapping = new Eval_Break_InputMapping(mapName, inputSystem, 0);
			Eval_Break_AxisMap axisMapping = new Eval_Break_AxisMap(mapping, 0);

			Eval_Constant<float> checkVal = new Eval_Constant<float>(0);

			outputIndex = 0;
			outputNode = DirectionYComparisons(toCheck, axisMapping, 0, checkVal, 0);
		}

		public enum ButtonTypes
		{
			A = 0,
			B = 1,
			X = 2,
			Y = 3
		}

		/// <summary>
		/// Maps A, B, X and Y to 4, 5, 6 and 7 in that order. Any other value gives 0.
		/// </summary>
		private static float ButtonTypesIndex(ButtonTypes button)
		{
			switch (button)
			{
				case ButtonTypes.A:			return 4;
				case ButtonTypes.B:			return 5;
				case ButtonTypes.X:         return 6;
				case ButtonTypes.Y:         return 7;
			}

			return 0;
		}

		public enum ButtonCheckTypes
		{
			Pressed = 0,
			Released = 1,
			Status = 2
		}

		/// <summary>
		/// Translates a check type into the matching output slot constant of Eval_Break_ButtonMap.
		/// Any other value falls back to the Pressed slot.
		/// </summary>
		private static float ButtonCheckTypesIndex(ButtonCheckTypes button)
		{
			switch (button)
			{
				case ButtonCheckTypes.Pressed:      return Eval_Break_ButtonMap.Pressed;
				case ButtonCheckTypes.Released:     return Eval_Break_ButtonMap.Released;
				case ButtonCheckTypes.Status:       return Eval_Break_ButtonMap.Status;
			}

			return Eval_Break_ButtonMap.Pressed;
		}

		/// <summary>
		/// Builds the same input chain as the axis evaluators, then reads a button map and compares
		/// the constant true with the output chosen by check. The node therefore yields true
		/// exactly when the selected button output is true.
		/// </summary>
		public static void CreateStateButtonPressedEvaluator(string buttonName, ButtonCheckTypes check, out IExecGraphNode outputNode, out uint outputIndex)
		{
			// The slot number travels as a float from ButtonCheckTypesIndex and is cast to uint
			// when the comparison node is built.
			float checkIndex = ButtonCheckTypesIndex(check);

			Eval_Get_SystemProvider  systemProviderGet = new Eval_Get_SystemProvider();
			Eval_Break_SystemProvider provider = new Eval_Break_SystemProvider(systemProviderGet, 0);
			Eval_Break_InputSystem inputSystem = new Eval_Break_InputSystem(provider, 0);
			Eval_Break_InputMapping mapping = new Eval_Break_InputMapping(buttonName, inputSystem, 0);
			// The button map reads output 1 of the input mapping, whereas the axis evaluators read
			// output 0.
			Eval_Break_ButtonMap buttonMapping = new Eval_Break_ButtonMap(mapping, 1);

			Eval_Constant<bool> checkVal = new Eval_Constant<bool>(true);

			outputIndex = 0;
			// The constant is the left input here and the button output the right. Equality does
			// not depend on that order.
			outputNode = new Eval_Comparison_Bool_Equals(checkVal, 0, buttonMapping, (uint)checkIndex);
		}
	}
}
