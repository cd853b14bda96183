using System;

namespace CaldaTra.Engine.EditorTools
{
    /// <summary>
    /// Raised by a tool whose data changed, carrying the tool and the data to store.
    /// </summary>
    public class ToolPersistRequiredEventArgs : EventArgs
    {
        public IEditorTool Tool { get; private set; }
        public BaseEditorToolData ToolData { get; private set; }

        public ToolPersistRequiredEventArgs(IEditorTool tool, BaseEditorToolData toolData)
        {
            Tool = tool;
            ToolData = toolData;
        }
    }
}
