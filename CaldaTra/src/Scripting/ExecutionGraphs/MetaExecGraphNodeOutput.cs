/*
 * Describes one output slot of a graph node; its Index is the value a node's GetOutputValueBase
 * switches on to pick the result.
 */
using System;

namespace CaldaTra.Scripting.ExecutionGraphs
{
    public class MetaExecGraphNodeOutput
    {
        public string Name { get; set; }
        public Type Type { get; set; }
        public uint Index { get; set; }



        public MetaExecGraphNodeOutput(string name, Type type, uint index)
        {
            //Set properties
            Name = name;
            Type = type;
            Index = index;
        }
    }
}
