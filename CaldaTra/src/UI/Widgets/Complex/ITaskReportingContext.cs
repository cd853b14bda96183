/*
 * Nests task reporting in layers; each layer is pushed with a subtask count that defaults to 1,
 * and then popped.
 */
namespace CaldaTra.UI.Widgets.Complex
{
    public interface ITaskReportingContext
    {
        void PushNewTaskLayer(string taskName, int subTaskCount = 1);
        void PopTaskLayer();
        void StartSimpleTask(string taskName);
    }
}
