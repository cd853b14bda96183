/*
 * Backs the type picker screen: each key of the types dictionary becomes a TypeSelectorVM whose
 * description is the dictionary value and whose icon is looked up by the same key in iconMapping.
 * Selecting a row marks it, shows its name and description, and adds an animated Go button inside
 * that row, removing the Go button from the previously selected row. Clicking Go writes the row's
 * OwnedType into the incoming intent as a SUCCESS and goes back, so TransitionedToWithIntent must
 * have stored the intent and ScreenManager before that.
 */
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra.Structures;
using CaldaTra.Engine;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Services;
using System.Collections.Generic;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.Engine.Systems;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.StateEditor
{
    public class NewTypePickerVM : BasePropertyChangeNotifier, ITransitionEventDataContext
    {

        private StateEditorModel ParentVM;

        public string ScreenTitle { get { return screenTitle; } set { screenTitle = value; NotifyPropertyChange("ScreenTitle"); } }
        private string screenTitle;
        public string TypeName { get { return typeName; } set { typeName = value; NotifyPropertyChange("TypeName"); } }
        private string typeName;
        public string TypeDescription { get { return typeDescription; } set { typeDescription = value; NotifyPropertyChange("TypeDescription"); } }
        private string typeDescription;

        private TransitionIntent intent;
        private ScreenManager ScreenManager;

        /// <summary>
        /// Null until the first selection; SetSelected uses that to know whether there is an
        /// earlier Go button to remove.
        /// </summary>
        public TypeSelectorVM CurrentSelectedVM;
        public NotifyingList<TypeSelectorVM> Types { get { return types; } set { types = value; NotifyPropertyChange("Types"); } }
        private NotifyingList<TypeSelectorVM> types;
        private ISystemProvider systemProvider;

        public NewTypePickerVM(Dictionary<string, string> types, Dictionary<string, string> iconMapping, string action, ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            Types = new NotifyingList<TypeSelectorVM>();
            ScreenTitle = action;
            TypeName = "";
            // Placeholder text shown until a row is selected; TypeName starts empty for the same
            // reason.
            TypeDescription = "Tap on a type over there to select it.";
            //Iterate over all types and generate their types descriptions
            foreach (var type in types.Keys)
            {
                // The key is passed as both the name and the owned type; indexing iconMapping
                // throws KeyNotFoundException if a key of types is missing from it.
                Types.Add(new TypeSelectorVM(type, type, types[type], iconMapping[type], this, systemProvider));
            }
        }

        public void SetSelected(object sender, TypeSelectorVM vm)
        {
            if (CurrentSelectedVM != null)
            {
                CurrentSelectedVM.Selected = false;
                // Removes the last child of the previously selected row, which is the Go button
                // added there by the previous call, so only one row ever holds a Go button.
                lastCreatedGoButton.RemoveChildAt(lastCreatedGoButton.Children.Count - 1);
            }
            CurrentSelectedVM = vm;
            CurrentSelectedVM.Selected = true;

            TypeName = CurrentSelectedVM.TypeName;
            TypeDescription = CurrentSelectedVM.TypeDescription;
            // The sender is the clicked row button, and the new Go button becomes its last child.
            UIControl parent = (UIControl)sender;

            Button GoButton = new Button(systemProvider);
            // Binds by name to AddPressed and AddClicked, which TypeSelectorVM defines, so a click
            // on Go reaches AddByType through the row's view model.
            GoButton.AddEventBinding(new SimpleEventBinding("AddPressed", "ButtonPressed", systemProvider));
            GoButton.AddEventBinding(new SimpleEventBinding("AddClicked", "ButtonClicked", systemProvider));
            GoButton.Width = .8f;
            GoButton.UIStyleVariant = 2;
            GoButton.BackgroundSkinColor = new Color(26, 122, 62);
            GoButton.Height = .7f;
            GoButton.X = .01f;
            GoButton.Y = .15f;
            parent.AddChild(GoButton);

            Button inner = new Button(systemProvider);
            inner.UIStyleVariant = 6;
            inner.Width = 1f;
            inner.BackgroundSkinColor = new Color(20, 160, 46);
            inner.Height = 1f;
            // The inner button is shifted by -0.01 and -0.05 against the outer one, so the two
            // colors show as an offset face over a rim.
            inner.X = -.01f;
            inner.Y = -0.05f;
            GoButton.AddChild(inner);

            TextBlock GoButtonText = new TextBlock(systemProvider);
            GoButtonText.Text = "Select";
            GoButtonText.TextHorizontalJustification = HorizontalAlignment.Center;
            GoButtonText.TextVerticalJustfication = VerticalAlignment.Center;
            inner.AddChild(GoButtonText);

            // Holds the row, not the Go button itself, so the next selection can remove that row's
            // last child.
            lastCreatedGoButton = parent;

            AnimateGoButton(parent);
        }

        private UIControl lastCreatedGoButton;

        public void AnimateGoButton(UIControl b)
        {
            // Index 2 is the Go button, since each row built by ConstructForData has two children
            // before SetSelected appends it.
            UIControl goButton = b.Children[2];

            // Only the X part of the position offset moves, from -1 to 0 over 0.3 seconds with
            // cubic ease-out; Y and Z stay at 0 with zero duration.
            ITimeline buttonAnimate = new PropertyAnimator<Vector3>(goButton.UIRenderTransform.GetProperty<Vector3>("RenderTransformPositionOffset"),
                new CaldaTra.Engine.Properties.Animation.Vector3Animator(
                    new FloatAnimator(EasingFunctionTypes.Cubic_Out, start: -1, end: 0f, duration: 0.3f),
                    new FloatAnimator(EasingFunctionTypes.Cubic_Out, start: 0, end: 0f, duration: 0f),
                    new FloatAnimator(EasingFunctionTypes.Linear, start: 0, end: 0f, duration: 0f),
                    totalDuration: 0.3f));
            // Registered with the timeline service so it is advanced over time, then reset and
            // played from the start.
            systemProvider.GetSystem<IServiceManagerSystem>().GetService<TimelineService>().Register(buttonAnimate);

            buttonAnimate.Reset();
            buttonAnimate.Play();

        }

        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
        }

        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            this.intent = intent;
            ScreenManager = screenManager;
        }

        public void GoButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            e.InputSystem.Handled = true;
        }

        public void AddByType(object sender, ScreenLocationClickedArgs e)
        {
            e.InputSystem.Handled = true;
            // The result handed back is the selected row's OwnedType, the key from the types
            // dictionary.
            intent.ResultValue = CurrentSelectedVM.OwnedType;
            intent.IntentResult = TransitionIntentResult.SUCCESS;
            ScreenManager.TransitionBackReturningIntent(null, null, intent, true);
        }
    }
}
