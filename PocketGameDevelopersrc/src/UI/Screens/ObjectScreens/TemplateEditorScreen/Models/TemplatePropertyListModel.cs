/*
 * Groups a titled list of editable property models and exposes one PropertyItemClicked event for
 * the whole list. An owner can subscribe once per list rather than once per item. Only the items
 * present in the list given to the constructor are wired to that event.
 */
using PocketGameDeveloper.src.UI.Screens.SpriteBuilder;
using CaldaTra.Engine;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using System;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models
{
	/// <summary>
	/// Represents all the properties that you could possibly edit for an entity!
	/// </summary>
	public class TemplatePropertyListModel : BasePropertyChangeNotifier
    {
        /// <summary>
        /// Raised with the clicked item as sender, so that handlers can read the item's DataContext
        /// or fields.
        /// </summary>
        public event EventHandler PropertyItemClicked;


        string propertyListName;
        public string PropertyListName
        {
            get { return propertyListName; }
            set
            {
                propertyListName = value;
                NotifyPropertyChange(nameof(PropertyListName));
            }
        }
        
        NotifyingList<EditablePropertyModel> editorProperties;
        public NotifyingList<EditablePropertyModel> EditorProperties
        {
            get { return editorProperties; }
            // Replacing the list raises a notification but does not subscribe to the new items, so
            // their clicks are not forwarded.
            set
            {
                editorProperties = value;
                NotifyPropertyChange(nameof(EditorProperties));
            }
        }
        ISystemProvider loadedGameEngine;
        public ISystemProvider LoadedGameEngine
        {
            get { return loadedGameEngine; }
            private set
            {
                loadedGameEngine = value;
                NotifyPropertyChange(nameof(LoadedGameEngine));
            }
        }
        /// <summary>
        /// Probably unused, but you never know.
        /// </summary>
        ISystemProvider systemProvider;

        public TemplatePropertyListModel(string propertyListName, NotifyingList<EditablePropertyModel> editorProperties, ISystemProvider loadedGameEngine,
            ISystemProvider systemProvider)
        {
            this.propertyListName = propertyListName;
            this.editorProperties = editorProperties;
            this.loadedGameEngine = loadedGameEngine;
            this.systemProvider = systemProvider;

            // Each item's click is routed to M_PropertyItemClicked, which re-raises it as this
            // list's event.
            foreach (var editableProperty in editorProperties)
            {
                editableProperty.PropertyItemClicked += M_PropertyItemClicked;
            }
        }

        /// <summary>
        /// Passes the sender and args through unchanged. The null check skips raising the event
        /// when nobody has subscribed.
        /// </summary>
        public void M_PropertyItemClicked(object sender, EventArgs e)
        {
            if(PropertyItemClicked != null)
            {
                PropertyItemClicked(sender, e);
            }
        }
    }
}
