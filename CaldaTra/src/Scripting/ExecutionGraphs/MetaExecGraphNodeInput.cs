/*
 * Describes one input slot of a graph node by display name, expected value type and slot index;
 * evaluators keep a static array of these.
 */
using System;

namespace CaldaTra.Scripting.ExecutionGraphs
{
    public class MetaExecGraphNodeInput
    {
        public string Name { get; set; }
        public Type Type { get; set; }
        public uint Index { get; set; }



        public MetaExecGraphNodeInput(string name, Type type, uint index)
        {
            //Set properties
            Name = name;
            Type = type;
            Index = index;
        }
    }
}
