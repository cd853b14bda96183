/*
 * Contract for a named link between two execution nodes: the node that defines the link and the
 * node it targets.
 */
namespace CaldaTra.Scripting
{
	public interface IExecutionConnectionDefinition
	{
		string Name { get; set; }

		IExecutionNode TargetNode { get; set; }
		IExecutionNode DefiningNode { get; set; }
	}
}
