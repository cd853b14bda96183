/*
 * Reads an integer by the name in NameOfPropertyInPropBag from the entity's CPropertyBag
 * component, ignoring the system provider, so the entity must carry that component holding that
 * property.
 */
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens;
using CaldaTra.TEMP_POCKET_STUFF;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models
{
    public class PropBagIntEvaluator : IntEvaluator
    {
        public string NameOfPropertyInPropBag { get; set; }
        public int GetValue(ISystemProvider systemProvider, EntityBase entity)
        {
            return entity.GetComponent<CPropertyBag>().Ref.GetProperty<int>(NameOfPropertyInPropBag, false).Value; 
        }
    }
}
