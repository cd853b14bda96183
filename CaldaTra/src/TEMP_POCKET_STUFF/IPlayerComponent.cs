namespace CaldaTra.TEMP_POCKET_STUFF
{
	/// <summary>
	/// Marks the component that is the player of a game, so monsters, spawners and other
	/// components find the player through FindComponentOfBaseType(typeof(IPlayerComponent)).
	/// </summary>
	public interface IPlayerComponent
	{
	}
}
