/*
 * Drives a four-way direction picker over a Vector2 value that it reaches through an
 * IGenericValueAccessor. The constructor builds one button view model per direction, in the fixed
 * order Left, Right, Up, Down, and marks the button whose unit vector equals the current value. A
 * clicked button calls back into setSelected. That method moves the selection, writes the matching
 * unit vector through the accessor and updates DirectionName for the bound view.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CaldaTra.Structures;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors.Accessors;

namespace PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors
{
    /// <summary>
    /// Represents the logic of the control. there is 4 buttons for a left, 
    /// right, up, and down direction. The one in the current direction is 
    /// selected. When you click another button it selects that button. 
    /// 
    /// will refer to the generic value accessor for what direction it is matching to
    /// </summary>
    public class GenericVector2EditorVM : BasePropertyChangeNotifier
    {
        private ISystemProvider systemProvider;

        /// <summary>
        /// Maps each direction key to its unit vector; Up is +Y (0, 1) and Down is -Y (0, -1). Both
        /// the constructor's matching and setSelected look vectors up here. Any key passed in must
        /// be one of the four constants, or the indexer throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<string, Vector2> NameKeyToDirectionVectorMap = new Dictionary<string, Vector2>
        {
            {Left, new Vector2(-1f, 0f)},
            {Right, new Vector2(1f, 0f)},
            {Up, new Vector2(0f, 1f)},
            {Down, new Vector2(0f, -1f)},
        };


        #region DirectionKeyNames
        
        public const string Left = "Left";
        public const string Right = "Right";
        public const string Up = "Up";
        public const string Down = "Down";

        private NotifyingList<Vector2EditorButtonVM> buttons;

        private Vector2 vector2Value;

        private string directionName;

        #endregion

        private IGenericValueAccessor<Vector2> Vector2ToChange;

        private Vector2EditorButtonVM LastSelectedVM;

        public NotifyingList<Vector2EditorButtonVM> Buttons
        {
            get { return buttons; }
            set 
            { 
                buttons = value;
                NotifyPropertyChange("Buttons");
            }
        }

        public Vector2 Vector2Value
        {
            get
            {
                // Every read goes through the accessor, so the getter reflects the underlying
                // value even when something else has changed it.
                return Vector2ToChange.GetValue();
            }
            set
            {
                vector2Value = value;

                // setters work in caldatra with new vector2 unattached to the project
                Vector2ToChange.SetValue(new Vector2(value.X, value.Y));

                NotifyPropertyChange("Vector2Value");
            }
        }

        public string DirectionName
        {
            get { return directionName; }
            set
            {
                directionName = value;
                NotifyPropertyChange("DirectionName");
            }
        }




        public GenericVector2EditorVM(IGenericValueAccessor<Vector2> vector2ToChange, ISystemProvider systemProvider)
        {
            Vector2ToChange = vector2ToChange;
            this.systemProvider = systemProvider;

            // These four buttons must stay in the order Left, Right, Up, Down, because the
            // matching below selects them by index 0 to 3.
            Buttons = new NotifyingList<Vector2EditorButtonVM>();
            Buttons.Add(new Vector2EditorButtonVM(this, Left, systemProvider));
            Buttons.Add(new Vector2EditorButtonVM(this, Right, systemProvider));
            Buttons.Add(new Vector2EditorButtonVM(this, Up, systemProvider));
            Buttons.Add(new Vector2EditorButtonVM(this, Down, systemProvider));

            //LEFT!
            if (Vector2ToChange.GetValue() == GenericVector2EditorVM.NameKeyToDirectionVectorMap[Left])
            {
                Buttons[0].IsSelected = true;
                LastSelectedVM = Buttons[0];

                DirectionName = Left;
            }

            //RIGHT!
            if (Vector2ToChange.GetValue() == GenericVector2EditorVM.NameKeyToDirectionVectorMap[Right])
            {
                Buttons[1].IsSelected = true;
                LastSelectedVM = Buttons[1];

                DirectionName = Right;
            }

            //Top!
            if (Vector2ToChange.GetValue() == GenericVector2EditorVM.NameKeyToDirectionVectorMap[Up])
            {
                Buttons[2].IsSelected = true;
                LastSelectedVM = Buttons[2];

                DirectionName = Up;
            }

            //BOTTOM!
            if (Vector2ToChange.GetValue() == GenericVector2EditorVM.NameKeyToDirectionVectorMap[Down])
            {
                Buttons[3].IsSelected = true;
                LastSelectedVM = Buttons[3];

                DirectionName = Down;
            }
        }

        public void setSelected(Vector2EditorButtonVM newVM)
        {
            // LastSelectedVM is null when the constructor matched no direction, so on the first
            // click there is nothing to clear.
            if (LastSelectedVM != null)
            {
                LastSelectedVM.IsSelected = false;
            }
            LastSelectedVM = newVM;
            LastSelectedVM.IsSelected = true;

            // Assigning through the Vector2Value setter pushes the unit vector into the accessor
            // and raises the change notice. For example, clicking Down stores (0, -1) and sets
            // DirectionName to "Down". Clicking the already selected button clears and resets its
            // flag and writes the same vector again.
            Vector2Value = GenericVector2EditorVM.NameKeyToDirectionVectorMap[LastSelectedVM.DirectionKey];
            DirectionName = LastSelectedVM.DirectionKey;
        }
    }
}
