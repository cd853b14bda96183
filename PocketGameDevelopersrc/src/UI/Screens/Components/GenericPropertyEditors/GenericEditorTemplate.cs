/*
 * Empty starting point for a property editor: a UIControl with no children and a matching class
 * that only stores the system provider it is given.
 */
using CaldaTra.UI;
using CaldaTra.Engine.Systems;

namespace PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors
{
    public class GenericEditorTemplate : UIControl
    {

        public GenericEditorTemplate(ISystemProvider systemProvider) : base(systemProvider)
        {

        }
    }

    public class GenericEditorTemplateVM
    {
        private ISystemProvider systemProvider;    

        public GenericEditorTemplateVM(ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
        }
    }
}
