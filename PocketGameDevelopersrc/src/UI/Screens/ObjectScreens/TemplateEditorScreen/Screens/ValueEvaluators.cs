/*
 * Two contracts that compute a value for an entity with access to a system provider, one returning
 * an int and the other a generic T.
 */
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens {
    public interface IntEvaluator {
        int GetValue(ISystemProvider systemProvider, EntityBase entity);
    }

    public interface ValueEvaluator<T> {
        T GetValue(ISystemProvider systemProvder, EntityBase entity);
    }
}
