/*
 * Script-tree node that returns the SensorResult collection held by a CEntitySensor component.
 * That component comes from a single child evaluator, run against the RootScriptingContext.
 * Serialization and reconstruction both handle exactly that one child, in the same slot the
 * indexer exposes as index 0.
 */
using System.Collections.Generic;
using CaldaTra.Engine.Entities.Sensors;
using CaldaTra.Engine.Serialization;
using CaldaTra.ExtensionMethods;
using CaldaTra.Scripting.ScriptingContexts;
using ProtoBuf;

namespace CaldaTra.Scripting.Evaluators.ComponentEvaluators;

[ProtoContract]
public class Eval_Comp_CEntitySensor_EntitiesSensed : IEvaluator<ICollection<SensorResult>>, ISerializableAtom 
{
    public Type META_OutputType => typeof(ICollection<SensorResult>);
    public Type[] META_InputTypes => new[] { typeof(CEntitySensor) };
    
    public IEvaluator this[int index]
    {
        get => index switch { 0 => EntitySensor, _ => throw new NotSupportedException($"IEvaluator get Index {index}")};
        set => _ = index switch { 0 => EntitySensor = (IEvaluator<CEntitySensor>)value, _ => throw new NotSupportedException($"IEvaluator set Index {index}")};
    }
    
    public IEvaluator<CEntitySensor> EntitySensor { get; set; }

    public Eval_Comp_CEntitySensor_EntitiesSensed() { }
    public Eval_Comp_CEntitySensor_EntitiesSensed(IEvaluator<CEntitySensor> entitySensor) => EntitySensor = entitySensor;
    
    public ICollection<SensorResult> Evaluate(RootScriptingContext context)
    {
        var sensor = EntitySensor.Evaluate(context);
        // When the child yields no sensor, this returns a new empty HashSet instead of null, so
        // callers can enumerate the result without a null check. Each such call allocates a fresh
        // set.
        return sensor != null ? sensor.EntitiesSensed : new HashSet<SensorResult>() ;
    }

    public IEvaluator<ICollection<SensorResult>> MakeInstanceOf() => new Eval_Comp_CEntitySensor_EntitiesSensed();

    public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
    {
        // One child is read back, matching the single atom that RetrieveSerializableAtoms adds.
        totalChildren = 1;
        EntitySensor = (IEvaluator<CEntitySensor>)thisNode.ValueAtOffset(currentIndex + 1);
    }

    public void RetrieveSerializableAtoms(List<object> traceResult) => traceResult.Add(EntitySensor);
}
