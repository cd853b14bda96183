using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff
{
    //Contains the process that occurs when going into a state (Enter), when updating (Update), and Exiting
    public abstract class Behavior
    {

        public MonsterDirection Direction { get; set; }


        /// <summary>
        /// One behaviour runs per group: on entering a state, on each update, or on exiting. The
        /// input system is optional.
        /// </summary>
        public abstract void DoBehavior(EntityBase owningEntity, float DeltaTime, Vector2 Direction, IInputSystem input = null);
        public enum Group
        {
            Enter, Update, Exit
        }
    }
}
