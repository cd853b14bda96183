/*
 * Implements the profiler control interface with methods that do nothing, so profiling calls are
 * accepted and ignored.
 */
namespace CaldaTra.Engine.Systems
{
	public class StubbedProfilerControlSystem : IProfilerControlSystem
	{
		public void Initialize(ISystemProvider provider)
		{
		}

		public void PostInitialize(ISystemProvider provider)
		{
		}

		public void SetCommentInProfile(string comment, int markId)
		{
		}

		public void SetMarkInProfile(int markId)
		{
			
		}

		public void StartProfiling()
		{
		}

		public void StopProfiling()
		{
		}
	}
}
