/*
 * Edits a float through a row of three buttons: a minus button, a central button showing the value
 * to one decimal place, and a plus button. GenericFloatEditorVM serves as its data context; its
 * property names match the data bindings' source names and its public handlers match the event
 * bindings' names. Pressing a side button swaps in its pressed icon; the click restores the icon
 * and steps the value by TickAmount while keeping it between 0 and 60. Clicking the centre opens
 * an on-screen numeric keyboard, and a parsed result replaces the value. Each change goes through
 * the accessor, so the value lives in the accessed object.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using CaldaTra.Engine;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Structures;
using PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors.Accessors;

namespace PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors
{
    public class GenericFloatEditor : UIControl
    {

        public GenericFloatEditor(ISystemProvider systemProvider) : base(systemProvider)
        {
            IAssetCacheSystem cache = systemProvider.GetSystem<IAssetCacheSystem>();

            StackPanel panel = new StackPanel(systemProvider);
            panel.Width = 1.0f;
            panel.Height = 1.0f;
            AddChild(panel);

            Button button1 = new Button(systemProvider);
            button1.UIStyleVariant = 0;
            button1.Width = 0.325f;
            // The first string must match a public handler name on GenericFloatEditorVM and the
            // second names the button event it answers.
            button1.AddEventBinding(new SimpleEventBinding("DownButton_ButtonPressed", "ButtonPressed", systemProvider));
            button1.AddEventBinding(new SimpleEventBinding("DownButton_ButtonClicked", "ButtonClicked", systemProvider));

            SpriteImagePanel leftUpImage = new SpriteImagePanel(systemProvider);
            // DownImage is swapped by the data context between the normal and the pressed minus
            // icon, so this panel follows the button state.
            leftUpImage.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "DownImage", systemProvider));

                leftUpImage.Width = 0.7f;
                leftUpImage.Height = 0.7f;
                leftUpImage.X = 0.15f;
                // A 0.15 offset on each side plus a 0.7 size centres the icon: 0.15 + 0.7 + 0.15 =
                // 1.0.
                leftUpImage.Y = 0.15f;

            button1.AddChild(leftUpImage);

            Button centralButton = new Button(systemProvider);
            centralButton.AddEventBinding(new SimpleEventBinding("KeyboardEntryButton_ButtonClicked", "ButtonClicked", systemProvider));
            centralButton.UIStyleVariant = 2;
            centralButton.BackgroundSkinColor = new Color(51, 57, 65);
            centralButton.Width = 0.325f;
            centralButton.Height = 0.8f;
            centralButton.Y = 0.1f;

            TextBlock textBlock = new TextBlock(systemProvider);
            textBlock.UIStyleVariant = 0;
            textBlock.TextVerticalJustfication = CaldaTra.UI.VerticalAlignment.Center;
            textBlock.TextHorizontalJustification = CaldaTra.UI.HorizontalAlignment.Center;
            textBlock.AddBinding(new DataBinding("UITextBlockText", "FloatValue", systemProvider));
            // DataBindings[0] is the FloatValue binding only because it is the first one added to
            // this text block.
            textBlock.DataBindings[0].BindMode = BindingMode.TwoWay;
            textBlock.DataBindings[0].TwoWaySyncMode = TwoWayBindingSyncMode.Immediate;
            // The format shows one decimal, so a value of 12.34 is displayed as "12.3".
            textBlock.DataBindings[0].DataConverter = new SourceFloatTargetStringConverter("{0:0.0}");

            centralButton.AddChild(textBlock);

            Button button2 = new Button(systemProvider);
            button2.UIStyleVariant = 0;
            button2.Width = 0.325f;
            button2.AddEventBinding(new SimpleEventBinding("UpButton_ButtonPressed", "ButtonPressed", systemProvider));
            button2.AddEventBinding(new SimpleEventBinding("UpButton_ButtonClicked", "ButtonClicked", systemProvider));

            SpriteImagePanel rightUpImage = new SpriteImagePanel(systemProvider);
            rightUpImage.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "UpImage", systemProvider));

                rightUpImage.Width = 0.7f;
                rightUpImage.Height = 0.7f;
                rightUpImage.X = 0.15f;
                rightUpImage.Y = 0.15f;

            button2.AddChild(rightUpImage);

            panel.AddChild(button1);
            panel.AddChild(centralButton);
            panel.AddChild(button2);
        }
    }

    public class GenericFloatEditorVM : BasePropertyChangeNotifier
    {
        private ISystemProvider systemProvider;
        private IAssetCacheSystem assetCache;

        private ObjectHandle<SpriteImage> plusTexture;
        private ObjectHandle<SpriteImage> minusTexture;
        private ObjectHandle<SpriteImage> plusTextureDown;
        private ObjectHandle<SpriteImage> minusTextureDown;

        /// <summary>
        /// The accessor holds the actual value; FloatValue reads and writes through it.
        /// </summary>
        private IGenericValueAccessor<float> FloatToChange;

        private ObjectHandle<SpriteImage> upImage;
        public ObjectHandle<SpriteImage> UpImage
        {
            get { return upImage; }
            set
            {
                upImage = value;
                NotifyPropertyChange("UpImage");
            }
        }

        private ObjectHandle<SpriteImage> downImage;
        public ObjectHandle<SpriteImage> DownImage
        {
            get { return downImage; }
            set
            {
                downImage = value;
                NotifyPropertyChange("DownImage");
            }
        }

        private float tickAmount;
        public float TickAmount
        {
            get { return tickAmount; }
            set
            {
                tickAmount = value;
                NotifyPropertyChange("TickAmount");
            }
        }

        private float floatValue;
        public float FloatValue
        {
            // Reading from the accessor each time means a change made elsewhere to the underlying
            // value shows up on the next read.
            get { return FloatToChange.GetValue(); }
            set
            {
                floatValue = value;
                // The accessor is written before the notification, so bound text reads the new
                // value when it refreshes.
                FloatToChange.SetValue(value);
                NotifyPropertyChange("FloatValue");
            }
        }
        

        public GenericFloatEditorVM(IGenericValueAccessor<float> floatToChange, ISystemProvider systemProvider)
        {
            FloatToChange = floatToChange;
            // This runs before systemProvider is assigned, which works because the FloatValue
            // setter does not use it.
            FloatValue = FloatToChange.GetValue();

            this.systemProvider = systemProvider;
            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            plusTexture = assetCache.LoadAssetBySpecialName<SpriteImage>("icon_plus");
            minusTexture = assetCache.LoadAssetBySpecialName<SpriteImage>("icon_minus");
            // The "_down" variants are shown only while a button is held, between the Pressed and
            // Clicked handlers.
            plusTextureDown = assetCache.LoadAssetBySpecialName<SpriteImage>("icon_plus_down");
            minusTextureDown = assetCache.LoadAssetBySpecialName<SpriteImage>("icon_minus_down");


            UpImage = plusTexture;
            DownImage = minusTexture;
            // Each click of plus or minus moves the value by 0.1.
            TickAmount = 0.1f;
        }

        public void DownButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            e.InputSystem.Handled = true;
            // The pressed icon stays until DownButton_ButtonClicked puts the normal one back.
            DownImage = minusTextureDown;
        }

        public void UpButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            e.InputSystem.Handled = true;
            UpImage = plusTextureDown;
        }

        //We clicked on up image
        public void UpButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            e.InputSystem.Handled = true;

            UpImage = plusTexture;

            // The upper limit is exclusive: from 59.95 a step gives 60.05, which fails the test,
            // so the value stays put.
            if (FloatValue + TickAmount < 60)
            {
                FloatValue += TickAmount;
            }
        }

        //We clicked on left image
        public void DownButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            e.InputSystem.Handled = true;

            DownImage = minusTexture;

            // The lower limit is exclusive: from 0.1 a step would give 0, which is not above 0, so
            // the value remains 0.1.
            if (FloatValue - TickAmount > 0)
            {
                FloatValue -= TickAmount;
            }
        }
        
        
        
        
        
        ///Keyboard handlers
        public void KeyboardEntryButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            e.InputSystem.Handled = true;
            // The current value, as text, is offered to the keyboard as the starting entry.
            renameScene(FloatValue.ToString() ?? "");
            
        }

        public void renameScene(string sceneName)
        {
            // HandleNumberInput returns a task that is not awaited here, so this call returns
            // while the keyboard is still open and the value updates only when it closes.
            HandleNumberInput(sceneName);
        }

        private async System.Threading.Tasks.Task HandleNumberInput(string currentNumber)
        {
            IScreenKeyboardSystem kbs = systemProvider.GetSystem<IScreenKeyboardSystem>();
            // Execution resumes here only after the user confirms or closes the keyboard.
            ScreenInputResult inputResult = await kbs.ShowScreenKeyboard("Enter a number", "Enter a number", currentNumber, ScreenInputType.NumbersOnly);
            if (inputResult.WasSuccess)
            {
                float outF;
                // Cancelled or unparsable input leaves the value unchanged; unlike the buttons,
                // this path applies no 0 to 60 limits, and parsing uses the current culture.
                if (float.TryParse(inputResult.Result, out outF))
                {
                    FloatValue = outF;
                }
            }
        }

        
    }
    
}
