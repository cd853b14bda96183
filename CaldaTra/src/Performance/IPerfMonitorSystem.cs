/*
 * Declares timing by context. RegisterContext turns a name into a uint id that MethodStart and
 * MethodEnd then take, and NameForContext maps the id back to its name. Scenarios follow the same
 * register-then-use-by-id scheme with start, stop and print.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Systems;
using System.Collections.Generic;

namespace CaldaTra.Performance
{
    public interface IPerfMonitorSystem : ISystem
    {
        void StartMonitoringFrame();
        void StopMonitoringFrame();

        void MethodStart(uint contextId);
        void MethodStart(uint contextId, object a);
        void MethodStart(uint contextId, object a, object b);
        void MethodEnd(uint contextId);

        uint RegisterContext(string contextName);
        string NameForContext(uint contextId);

        uint RegisterMonitoringScenario(string scenarioName);
        void StartMonitoringScenario(uint scenarioId);
        void StopMonitoringScenario(uint scenarioId);
        string PrintScenario(uint scenarioId);

        List<ReportAggragatedTimeEntry> LastFrameTimedEntries { get; }

        string PrintFrames();
    }
}
