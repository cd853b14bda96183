/*
 * One tag entry in the picker list: it holds the tag and its display name and, when its button is
 * clicked, gives the button the Test1 style and hands itself to the parent EntityTagPickerVM,
 * which closes the picker with it as the result.
 */
using CaldaTra.Engine.Entities;
using CaldaTra.Extended.Cloud.Common;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;

namespace PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors
{
	public class EntityTagVM : BasePropertyChangeNotifier
	{
        private EntityTagPickerVM ParentVM;

		#region ObservableProperties

		private string name;
		public string Name
		{
			get { return name; }
			set
			{
				name = value;
				NotifyPropertyChange(nameof(Name));
			}
		}

        public EntityTags Tag { get; private set; }

		#endregion

		public EntityTagVM(string name, EntityTags tag, EntityTagPickerVM parentVM)
		{
            ParentVM = parentVM;

            this.Name = name;
            Tag = tag;
		}

        public void RootButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
		{
            // sender must be a Button, since it is cast in order to restyle it.
            var casted = ((Button)sender);
            casted.UIStyleVariant = UIStyleVariant.Test1;
            ParentVM.RootButton_ButtonClicked(this);
        }
    }

}
