using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using System;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models
{
    /// <summary>
    /// Base of the models that edit one property of an object: the name, friendly name and tooltip
    /// the property panels show, whether a value is set, and the two engines the edit needs (the
    /// loaded game's for its assets, the app's for the screens).
    /// </summary>
    public class EditablePropertyModel : BasePropertyChangeNotifier
    {
        /// <summary>
        /// The engine of the game being edited; the property's assets come from its systems. The
        /// property panels bind it by name.
        /// </summary>
        public ISystemProvider LoadedGameEngine { get; private set; }

        /// <summary>
        /// The app's own system provider, for the screens the editor opens.
        /// </summary>
        protected ISystemProvider appSystemProvider;

        string propertyName;
        public string PropertyName { get { return propertyName; } set { propertyName = value; NotifyPropertyChange(nameof(PropertyName)); } }

        string propertyFriendlyName;
        public string PropertyFriendlyName { get { return propertyFriendlyName; } set { propertyFriendlyName = value; NotifyPropertyChange(nameof(PropertyFriendlyName)); } }

        string propertyToolTip;
        public string PropertyToolTip { get { return propertyToolTip; } set { propertyToolTip = value; NotifyPropertyChange(nameof(PropertyToolTip)); } }

        bool hasValue;
        public bool HasValue { get { return hasValue; } set { hasValue = value; NotifyPropertyChange(nameof(HasValue)); } }

        /// <summary>
        /// Raised when the property's row is tapped; the property list passes it on to open the
        /// matching picker.
        /// </summary>
        public event EventHandler PropertyItemClicked;

        public EditablePropertyModel(ISystemProvider loadedGameEngine, ISystemProvider systemProvider)
        {
            LoadedGameEngine = loadedGameEngine;
            appSystemProvider = systemProvider;
        }

        /// <summary>
        /// The row panels route their click here by name; the sender is the tapped panel.
        /// </summary>
        public void TEMP_CLICK_THIS_HANDLER(object source, EventArgs args)
        {
            if (PropertyItemClicked != null)
            {
                PropertyItemClicked(source, args);
            }
        }
    }
}
