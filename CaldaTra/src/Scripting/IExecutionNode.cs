namespace CaldaTra.Scripting
{
	/// <summary>
	/// A script node that connections lead from and to (see IExecutionConnectionDefinition).
	/// </summary>
	public interface IExecutionNode
	{
	}
}
