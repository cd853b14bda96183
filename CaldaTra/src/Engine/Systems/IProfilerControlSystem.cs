
namespace CaldaTra.Engine.Systems
{
    /// <summary>
    /// Interface for a system that can be used to control profilers.
    /// </summary>
    public interface IProfilerControlSystem : ISystem
    {
        /// <summary>
        /// Starts and stops profiling.
        /// </summary>
        void StopProfiling();
        void StartProfiling();
        /// <summary>
        /// Marks are identified by markId.
        /// </summary>
        void SetCommentInProfile(string comment, int markId);
        void SetMarkInProfile(int markId);
    }
}
