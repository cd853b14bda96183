/*
 * Advances every timeline in the current iteration by the elapsed seconds. It unregisters those
 * that are finished and marked RemoveOnFinish, while finished timelines without that flag stay
 * registered. It runs in the update path at TIMELINE_UPDATER.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Properties.Animation;

namespace CaldaTra.Engine.Services
{
    public class TimelineService : ObjectIteratorService<ITimeline>
    {

        public TimelineService(int PassPriority, ISystemProvider systemProvider) : base("TimelineService", PassPriority, systemProvider)
        {

        }

        public override void Service(EngineInstance Engine, GameTime time)
        {
            base.Service(Engine, time);

            float dT = (float) time.ElapsedGameTime.TotalSeconds;

            for(int i =0; i<CurrentIteration.Count; i++)
            {
                ITimeline timeline = CurrentIteration[i];

                timeline.Update(dT);
                if(timeline.RemoveOnFinish && timeline.IsFinished)
                {
                    Unregister(timeline);
                }
            }
        }
    }
}
