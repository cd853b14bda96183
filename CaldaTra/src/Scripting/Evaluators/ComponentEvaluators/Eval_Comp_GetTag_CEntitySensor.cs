/*
 * Script-tree node that looks up the CEntitySensor component on an entity produced by its first
 * child evaluator. It also holds a second child, an IEvaluator<ushort>, in slot 1. The indexer,
 * RetrieveSerializableAtoms and ReconstructFromAtoms all keep the order Entity then Tag. Evaluate
 * returns null when the entity has no such component.
 */
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Entities.Sensors;
using CaldaTra.Engine.Serialization;
using CaldaTra.ExtensionMethods;
using CaldaTra.Scripting.ScriptingContexts;
using ProtoBuf;

namespace CaldaTra.Scripting.Evaluators.ComponentEvaluators;

[ProtoContract]
public class Eval_Comp_GetTag_CEntitySensor : IEvaluator<CEntitySensor>, ISerializableAtom 
{
    public Type META_OutputType => typeof(CEntitySensor);
    public Type[] META_InputTypes => new[] { typeof(EntityBase), typeof(ushort) };
    
    public IEvaluator this[int index]
    {
        // Slot 0 is the entity and slot 1 is the tag. Any other index throws NotSupportedException
        // in both the getter and the setter.
        get => index switch { 0 => Entity, 1 => Tag, _ => throw new NotSupportedException($"IEvaluator get Index {index}")};
        set
        {
            switch (index)
            {
                case 0: Entity = (IEvaluator<EntityBase>)value; break;
                case 1: Tag = (IEvaluator<ushort>)value; break;
                default: throw new NotSupportedException($"IEvaluator set Index {index}");
            }
        }
    }

    public IEvaluator<EntityBase> Entity { get; set; }
    public IEvaluator<ushort> Tag { get; set; }
    public Eval_Comp_GetTag_CEntitySensor() {}
    public Eval_Comp_GetTag_CEntitySensor(IEvaluator<EntityBase> entity, IEvaluator<ushort> tag)
    {
        Entity = entity;
        Tag = tag;
    }

    public CEntitySensor Evaluate(RootScriptingContext context)
    {
        EntityBase ebase = Entity.Evaluate(context);
        // The ?. yields null when GetComponent finds no CEntitySensor. Otherwise the result comes
        // from the component's Ref.
        return ebase.GetComponent<CEntitySensor>()?.Ref;
    }
    
    public IEvaluator<CEntitySensor> MakeInstanceOf() => new Eval_Comp_GetTag_CEntitySensor();

    public void RetrieveSerializableAtoms(List<object> traceResult)
    {
        traceResult.Add(Entity);
        traceResult.Add(Tag);
    }

    public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
    {
        totalChildren = 2;
        // The two values come back in the order RetrieveSerializableAtoms adds them, so vals[0] is
        // the entity child and vals[1] is the tag child.
        object[] vals = thisNode.ValuesAtOffsets(totalChildren);
        
        Entity =  (IEvaluator<EntityBase>)vals[0];
        Tag = (IEvaluator<ushort>)vals[1];
    }
}
