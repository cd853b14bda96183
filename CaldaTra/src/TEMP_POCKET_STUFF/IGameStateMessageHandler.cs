/*
 * Receives argument-less level start and level end calls.
 */
namespace CaldaTra.TEMP_POCKET_STUFF
{
	public interface IGameStateMessageHandler
	{
		void LevelStart();
		void LevelEnd();
	}
}
