/*
 * Dumps the UI control tree of every UI manager's screens to the log, one line per control, with a
 * dash prefix showing its depth. Processs picks the traversal order from the first argument and
 * hands each screen root to PrintUI. PrintUI recurses through the children, printing each node
 * either before its subtree or, in backwards mode, after it. Each line shows the control's type,
 * data context, actual bounds and relative bounds, plus the text for a TextBlock or the image name
 * for an ImagePanel.
 */
using System;
using System.Text;

using CaldaTra.Engine.Entities;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;

namespace CaldaTra.Engine.ConsoleCommands
{
    public class UIInteractionModule : IConsoleModule
    {
        private ILogSystem Log;

        public UIInteractionModule(ILogSystem log)
        {
            Log = log;
        }

        #region IConsoleModule
        /// <summary>
        /// An empty argument list or an unrecognised first argument does nothing.
        /// </summary>
        public void Processs(EngineInstance Engine, string[] args)
        {
            if (args.Length > 0)
            {
                if (args[0].Equals("print_ui"))
                {
                    var list = Engine.FindComponents<CUIManager>();
                    foreach (var manager in list)
                    {
                        StringBuilder bld = new StringBuilder();
                        var screens = manager.Ref.ScreenManager.Ref.AllScreens;
                        foreach (var screen in screens)
                        {
                            bld.AppendLine("UI!");
                            // Screen roots start at depth 0, so they get no dash prefix.
                            PrintUI(screen.Ref, bld, 0, false);
                            Log.LogInfo(bld.ToString());
                        }
                    }
                }
                else if (args[0].Equals("print_ui_backwards"))
                {
                    var list = Engine.FindComponents<CUIManager>();
                    foreach (var manager in list)
                    {
                        StringBuilder bld = new StringBuilder();
                        var screens = manager.Ref.ScreenManager.Ref.AllScreens;
                        foreach (var screen in screens)
                        {
                            bld.AppendLine("UI!");
                            PrintUI(screen.Ref, bld, 0, true);
                            Log.LogInfo(bld.ToString());
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Depth is only used for the dash prefix; each child is printed at its parent's depth plus
        /// one.
        /// </summary>
        public void PrintUI(UIControl ctrl, StringBuilder bld, int depth, bool isBackwards)
        {
            // In backwards mode the children are printed first, last to first, so a node comes
            // after its subtree; for a root with children A and B the order is B, A, root.
            if (isBackwards)
                for (int i = ctrl.Children.Count - 1; i >= 0; i--)
                    PrintUI(ctrl.Children[i], bld, depth + 1, isBackwards);

            // Depth 2 gives the prefix "--".
            for (int i = 0; i < depth; i++)
                bld.Append("-");

            var type = ctrl.GetType();
            string typeString = "{" + type.Name + "}";
            string dcString = "null";
            if (ctrl.DataContext != null)
                dcString = ctrl.DataContext.ToString();
            string dataContext = "{ DC: " + dcString + "}";
            // Actual bounds come first, then the control's own X, Y, Width and Height.
            string dimensionsActual = "{" + string.Format( "{0} {1} {2} {3}", ctrl.ActualX, ctrl.ActualY, ctrl.ActualWidth, ctrl.ActualHeight) + "}";
            string dimensionsRelative = "{" + string.Format("{0} {1} {2} {3}", ctrl.X, ctrl.Y, ctrl.Width, ctrl.Height) + "}";

            string total = typeString + " " + dataContext + " " + dimensionsActual + " " + dimensionsRelative;
            // This compares exact types, so a subclass of TextBlock or ImagePanel gets the plain
            // line.
            if (type.Equals(typeof(TextBlock)))
            {
                TextBlock textCtrl = ctrl as TextBlock;
                bld.AppendLine("Text: " + textCtrl.Text + " " + total);
            }
            else if (type.Equals(typeof(ImagePanel)))
            {
                ImagePanel imgPanel = ctrl as ImagePanel;
                bld.AppendLine(imgPanel.Image.Ref.Name + " " + total);
            }
            else bld.AppendLine(total);


            // In forward mode each node is printed before its children, in the children's list
            // order.
            if (!isBackwards)
                foreach (var child in ctrl.Children)
                    PrintUI(child, bld, depth + 1, isBackwards);
        }
    }
}
