using System;

namespace CaldaTra.Engine.EditorTools
{
    /// <summary>
    /// Raised by a tool's DisposeTool so the editor tools system drops its reference to the tool.
    /// </summary>
    public class ToolDisposedEventArgs : EventArgs
    {
        public IEditorTool Tool { get; private set; }

        public ToolDisposedEventArgs(IEditorTool tool)
        {
            Tool = tool;
        }
    }
}
