/*
 * Holds the state and screen for editing a list whose elements are each wrapped in a small
 * change-notifying model. GenericListEditorModel keeps the NotifyingList and the element Type. Its
 * addItem appends a new wrapper chosen by that Type, and it is reached by name from the screen's
 * plus button. GenericListEditorScreen binds a stack panel's ItemsSource to ListContents and
 * serves as its own template selector, building one row control per wrapper from that wrapper's
 * runtime type. The Editable*Model classes pair a value with a display name, and HackTheSpaces
 * pads strings with spaces.
 */
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using System;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Audio;
using PocketGameDeveloper.src.UI.Screens.Modules.genericListModels;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    /// <summary>
    /// Backing model for the list editor screen; each property setter calls NotifyPropertyChange so
    /// bound controls pick up the new value.
    /// </summary>
    public class GenericListEditorModel : BasePropertyChangeNotifier
    {
        private ISystemProvider systemProvider;

        #region Notifying Properties

        private bool hasValue;
        public bool HasValue
        {
            get { return hasValue; }
            set
            {
                hasValue = value;
                NotifyPropertyChange();
            }
        }


        private string propertyFriendlyName;
        public string PropertyFriendlyName
        {
            get { return propertyFriendlyName; }
            set
            {
                propertyFriendlyName = value;
                NotifyPropertyChange();
            }
        }

        private ISystemProvider loadedGameEngine;
        public ISystemProvider LoadedGameEngine
        {
            get { return loadedGameEngine; }
            set
            {
                loadedGameEngine = value;
                NotifyPropertyChange();
            }
        }



        #endregion



        public event EventHandler PropertyItemClicked;
        /// <summary>
        /// Object rows built in ConstructForData bind their objectReferencePropertyClicked event to
        /// this method by its name string, so renaming it means changing that string too.
        /// </summary>
        public void TEMP_CLICK_THIS_HANDLER(object source, EventArgs args)
        {
            FireEventHandler(source, args);
        }

        protected void FireEventHandler(object sender, EventArgs args)
        {
            // The event field is null while no handler is subscribed, so invoking it unchecked
            // would throw.
            if (PropertyItemClicked != null)
            {
                PropertyItemClicked(sender, args);
            }
        }
        private NotifyingList<object> listContents;
        public NotifyingList<object> ListContents
        {
            get { return listContents; }
            set
            {
                listContents = value;
                NotifyPropertyChange();
            }
        }

        /// <summary>
        /// Decides which wrapper addItem creates, compared by exact Type equality with typeof(int)
        /// or typeof(ObjectHandle&lt;PrefabWrapper&gt;).
        /// </summary>
        public Type ListType
        {
            get; set;
        }

        /// <summary>
        /// ListContents is assigned through its setter and so raises a change notification, while
        /// loadedGameEngine is written to the field and raises none.
        /// </summary>
        public GenericListEditorModel(Type listType, NotifyingList<object> listContents, ISystemProvider loadedGameEngine, ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            ListContents = listContents;

            this.loadedGameEngine = loadedGameEngine;
            ListType = listType;
        }

        /// <summary>
        /// Only two list types are handled; for any other ListType nothing is appended. A new int
        /// element starts at 0, and a new object element has a null handle, which also leaves its
        /// sprite animation null.
        /// </summary>
        public void addItem(object sender, ScreenLocationClickedArgs e)
        {
            if(ListType == typeof(int))
            {
                listContents.Add(new EditableIntModel(0, "fish", systemProvider));
            }
            if (ListType == typeof(ObjectHandle<PrefabWrapper>))
            {
                listContents.Add(new EditableObjectModel(null, "Select an Object", systemProvider));
            }
        }

    }

    /// <summary>
    /// Wraps one int list element; the constructor writes the value straight to the field, so only
    /// the name assignment raises a notification.
    /// </summary>
    public class EditableIntModel : BasePropertyChangeNotifier         {
        private int intValue;
        public int IntValue
        {
            get { return intValue; }
            set
            {
                intValue = value;
                NotifyPropertyChange();
            }
        }

        private string propertyFriendlyName;
        public string PropertyFriendlyName
        {
            get { return propertyFriendlyName; }
            set
            {
                propertyFriendlyName = value;
                NotifyPropertyChange();
            }
        }

        public EditableIntModel(int value, string friendlyName, ISystemProvider systemProvider)
        {
            intValue= value;
            PropertyFriendlyName = friendlyName;
        }

    }

    public class EditableFloatModel : BasePropertyChangeNotifier
    {
        private float floatValue;
        public float FloatValue
        {
            get { return floatValue; }
            set
            {
                floatValue = value;
                NotifyPropertyChange();
            }
        }

        private string propertyFriendlyName;
        public string PropertyFriendlyName
        {
            get { return propertyFriendlyName; }
            set
            {
                propertyFriendlyName = value;
                NotifyPropertyChange();
            }
        }

        public EditableFloatModel(float value, string friendlyName, ISystemProvider systemProvider)
        {
            floatValue = value;
            PropertyFriendlyName = friendlyName;
        }
    }

    /// <summary>
    /// Wraps one sprite animation handle with a display name, following the same
    /// field-then-property pattern as the int wrapper.
    /// </summary>
    public class EditableSpriteAnimationModel : BasePropertyChangeNotifier        {
        private ObjectHandle<SpriteAnimation> spriteAnimationValue;
        public ObjectHandle<SpriteAnimation> SpriteAnimationValue
        {
            get { return spriteAnimationValue; }
            set
            {
                spriteAnimationValue = value;
                NotifyPropertyChange();
            }
        }

        private string propertyFriendlyName;
        public string PropertyFriendlyName
        {
            get { return propertyFriendlyName; }
            set
            {
                propertyFriendlyName = value;
                NotifyPropertyChange();
            }
        }

        public EditableSpriteAnimationModel(ObjectHandle<SpriteAnimation> value, string actualFriendlyName, ISystemProvider systemProvider)
        {
            spriteAnimationValue = value;
            PropertyFriendlyName = actualFriendlyName;
        }

        public void SetSpriteAnimation(SpriteAnimation spriteAnim)
        {
        }
    }
    /// <summary>
    /// Unlike the other wrappers, this constructor sets the name on the field as well, so
    /// constructing it raises no notification at all.
    /// </summary>
    public class EditableAudioClipModel : BasePropertyChangeNotifier
    {
        private ObjectHandle<AudioClip> audioClipValue;
        public ObjectHandle<AudioClip> AudioClipValue
        {
            get { return audioClipValue; }
            set
            {
                audioClipValue = value;
                NotifyPropertyChange();
            }
        }

        private string propertyFriendlyName;
        public string PropertyFriendlyName
        {
            get { return propertyFriendlyName; }
            set
            {
                propertyFriendlyName = value;
                NotifyPropertyChange();
            }
        }

        public EditableAudioClipModel(ObjectHandle<AudioClip> value, string actualFriendlyName, ISystemProvider systemProvider)
        {
            audioClipValue = value;
            this.propertyFriendlyName = actualFriendlyName;
        }

    }

    /// <summary>
    /// Wraps a prefab handle together with the sprite animation shown for it, which is derived from
    /// the prefab when the handle is not null.
    /// </summary>
    public class EditableObjectModel : BasePropertyChangeNotifier        {

        private ObjectHandle<PrefabWrapper> objectValue;
        public ObjectHandle<PrefabWrapper> ObjectValue
        {
            get { return objectValue; }
            set
            {
                objectValue = value;
                NotifyPropertyChange();
            }
        }

        private ObjectHandle<SpriteAnimation> spriteAnimationValue;
        public ObjectHandle<SpriteAnimation> SpriteAnimationValue
        {
            get { return spriteAnimationValue; }
            set
            {
                spriteAnimationValue = value;
                NotifyPropertyChange();
            }
        }

        private string propertyFriendlyName;
        public string PropertyFriendlyName
        {
            get { return propertyFriendlyName; }
            set
            {
                propertyFriendlyName = value;
                NotifyPropertyChange();
            }
        }

        public EditableObjectModel(ObjectHandle<PrefabWrapper> value, string actualFriendlyName, ISystemProvider systemProvider)
        {
            objectValue = value;
            if (objectValue == null)
            {
                this.spriteAnimationValue = null;
            }
            else
            {
                // BaseRef is cast to EntityBase, so a wrapped object of another kind throws
                // InvalidCastException; the row's animation is then taken from that entity's
                // CSpriteAnimator DefaultAnimation.
                var entity = (CaldaTra.Engine.Entities.EntityBase)value.Ref.WrappedObject.BaseRef;
                var spriteAnimator = entity.GetComponent<CaldaTra.Engine.Entities.CSpriteAnimator>().Ref;
                this.spriteAnimationValue = spriteAnimator.DefaultAnimation;
            }
            
            this.PropertyFriendlyName = actualFriendlyName;
        }

        public void SetObject(PrefabWrapper objectToSet)
        {
        }

        public void SetSpriteAnimation(SpriteAnimation spriteAnim)
        {
        }
    }


    /// <summary>
    /// List editor screen that also builds its own rows by implementing IUITemplateSelector.
    /// </summary>
    public class GenericListEditorScreen : UIControl, IUITemplateSelector
    {
        IAssetCacheSystem assetCache;
        public GenericListEditorScreen(ISystemProvider systemProvider) : base(systemProvider)
        {
            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            createUI();
        }

        #region IUITemplateSelector

        /// <summary>
        /// Row type is chosen by exact runtime type, so a subclass of either model falls through to
        /// the red error text, and a null dataContext throws at GetType.
        /// </summary>
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {         

            var dataContextType = dataContext.GetType();

            if(dataContextType == typeof(EditableObjectModel))
            {
                var genericObjectScreen = new GenericListObjectEditorScreen(this.systemProvider);
                genericObjectScreen.AddEventBinding(new SimpleEventBinding("TEMP_CLICK_THIS_HANDLER", "objectReferencePropertyClicked", systemProvider));
                genericObjectScreen.Height = 0.15f;
                genericObjectScreen.UIStyleVariant = 2;
                return genericObjectScreen;
            }
            else if(dataContextType == typeof(EditableIntModel))
            {
                var genericIntScreen = new GenericListIntEditorScreen(systemProvider);
                // The two-way binding writes spinner edits back into EditableIntModel.IntValue,
                // whose setter raises the notification, and also pushes model changes to the
                // spinner.
                var intValueBinding = new DataBinding("GenericIntEditorPanel_SpinnerValue", "IntValue", systemProvider);
                intValueBinding.BindMode = BindingMode.TwoWay;
                intValueBinding.TwoWaySyncMode = TwoWayBindingSyncMode.SourceFirst;
                genericIntScreen.AddBinding(intValueBinding);
                // Rows use the same height of 0.15 as object rows, so mixed rows stack evenly.
                genericIntScreen.Height = 0.15f;
                return genericIntScreen;
            }
            else
            {
                var noScreen = new TextBlock(systemProvider);
                noScreen.Text = "NO CAN BIND TO TYPE " + dataContextType;
                noScreen.TextColor = Color.Red;
                return noScreen;
            }            
            
        }

        #endregion

        /// <summary>
        /// Builds the layout: a styled background holding a title and a vertical stack containing
        /// the item list followed by the add button.
        /// </summary>
        private void createUI()
        {
            // Gimmicky background for visibility
            var baseUI = new UIControl(this.systemProvider);
            baseUI.UIStyleVariant = 2;
            this.AddChild(baseUI);

            // Create title
            var listTitle = new TextBlock(systemProvider);
            listTitle.Text = "fish";
            listTitle.HorizontalAlignment = HorizontalAlignment.Center;
            baseUI.AddChild(listTitle);

            var mainStackPanel = new StackPanel(systemProvider);
            mainStackPanel.HeightType = DimensionType.Percentage;
            mainStackPanel.Direction = StackPanelDirection.Vertical;
            baseUI.AddChild(mainStackPanel);
            StackPanel topLevelStack = new StackPanel(systemProvider);
            topLevelStack.Y = 0.2f;
            topLevelStack.HeightType = DimensionType.Percentage;
            topLevelStack.Direction = StackPanelDirection.Vertical;

            // The inner stack's items come from the model's ListContents, and with this screen as
            // ItemsSourceTemplate, ConstructForData supplies the control for each element.
            var itemsSourceBinding = new DataBinding("ItemsSource", "ListContents", systemProvider);
            topLevelStack.AddBinding(itemsSourceBinding);
            topLevelStack.ItemsSourceTemplate = this;
            mainStackPanel.AddChild(topLevelStack);


            Button NewListElementButton = new Button(systemProvider);
            NewListElementButton.UIStyleVariant = 2;
            NewListElementButton.Height = 0.2f;
            NewListElementButton.Y = 0.5f;
            // "addItem" matches GenericListEditorModel.addItem, which is how a click on this
            // button appends an element.
            NewListElementButton.AddEventBinding(new SimpleEventBinding("addItem", "ButtonClicked", systemProvider));
            mainStackPanel.AddChild(NewListElementButton);

            var plusImage = assetCache.LoadAssetBySpecialName<SpriteImage>("icon_plus");
            SpriteImagePanel plusSpriteImagePanel = new SpriteImagePanel(plusImage , systemProvider);
            
            // The icon is centred in the button: X 0.35 plus half of width 0.3 gives 0.5, and Y
            // 0.2 plus half of height 0.6 also gives 0.5.
            plusSpriteImagePanel.ImageColor= Color.Black;
            plusSpriteImagePanel.Width = 0.3f;
            plusSpriteImagePanel.X = 0.35f;
            plusSpriteImagePanel.Height =0.6f;
            plusSpriteImagePanel.Y = 0.2f;
            NewListElementButton.AddChild(plusSpriteImagePanel);
           
        }

        private void NewListElementButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
        }

                
            
        }

    /// <summary>
    /// Helpers for finding the longest string and padding a string towards a target width with
    /// spaces.
    /// </summary>
    class HackTheSpaces
    {
        public HackTheSpaces()
        {

        }

        /// <summary>
        /// Uses a strict greater-than, so the first of several equally longest strings wins; an
        /// empty array, or one of only empty strings, gives 0, and a null element throws. For {"a",
        /// "abc", "xyz"} the result is 1.
        /// </summary>
        public int getLargestStringIndex(string[] stringsToSearch)
        {
            int answer = 0;
            int answerIndex = 0;
            for(int i = 0; i < stringsToSearch.Length; i++)
            {
                if(stringsToSearch[i].Length > answer)
                {
                    answer = stringsToSearch[i].Length;
                    answerIndex = i;
                }
            }

            return answerIndex;
        }

        /// <summary>
        /// Each pass adds one space on both sides, so half the shortfall is covered by integer
        /// division. For "ab" with target 7, (7 − 2) / 2 = 2 passes give "  ab  " of length 6, one
        /// short. A string already at or over the target gives zero or less and comes back
        /// unchanged.
        /// </summary>
        public string getSizedString(string currentString, int targetSize)
        {
            int lengthToCover = (targetSize - currentString.Length) / 2;

            for(int i = 0; i < lengthToCover; i++)
            {
                currentString = " " + currentString + " ";
            }

            return currentString;
        }

    }


}
