/*
 * Makes the "Hitboxes" button that switches collider widget drawing in the loaded game's engine. A
 * click flips the engine's DrawColliderWidgets flag and copies the new value into Toggled. The
 * button's style variant follows Toggled through a bool-to-int converter.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using System;

namespace PocketGameDeveloper.src.UI.Screens.LevelEditor.LevelEditorTools
{
    internal class ToggleDrawWidgetsButton : Button
    {
        public ToggleDrawWidgetsButton(ISystemProvider systemProvider) : base(systemProvider)
        {
            

       

            // Starts at variant 3, one of the two values the converter below produces.
            this.UIStyleVariant = 3;
            this.AddBinding(
                new DataBinding(
                    targetPropertyName: nameof(UIStyleVariant),
                    sourcePropertyName: nameof(ToggleDrawWidgetsVM.Toggled),
                    systemProvider: systemProvider
                )
             );
            // Maps Toggled to variant 5 or 3; index 0 is the binding added just above.
            this.DataBindings[0].DataConverter = new BoolToIntConverter(5, 3);


            this.AddEventBinding(new SimpleEventBinding(
              targetMethodName: "HandleClick",
              sourceEventName: nameof(ButtonClicked),
              systemProvider: systemProvider
          )); ;

            var text = new TextBlock(systemProvider);


            text.Text = "Hitboxes";
            text.AllowWordWrap = true;
            text.TextHorizontalJustification = HorizontalAlignment.Centered;
            text.TextVerticalJustfication = VerticalAlignment.Bottom;

            AddChild(text);
            
        }
    }

    internal class ToggleDrawWidgetsVM : BasePropertyChangeNotifier
    {

        LevelEditorVM LevelEditorModel;
        bool toggled;
        public ToggleDrawWidgetsVM(LevelEditorVM levelEditorModel, ISystemProvider systemProvider)
        {
            this.LevelEditorModel = levelEditorModel;
        }



        public bool Toggled
        {
            get { return toggled; }
            set
            {
                toggled = value;
                NotifyPropertyChange(nameof(Toggled));
            }
        }


        public void HandleClick(object sender, EventArgs e)
        {
            // Does nothing when no game is loaded or its engine is null, which leaves Toggled
            // unchanged.
            if (LevelEditorModel.LoadedGameEngine != null)
            {
                EngineInstance engine = LevelEditorModel.LoadedGameEngine.GetSystem<IEngineSystem>().Engine;

                if (engine != null)
                {
                    engine.DrawColliderWidgets = !engine.DrawColliderWidgets;

                    // Toggled is read back from the engine rather than negated locally, so after
                    // each click the button shows the engine's actual flag.
                    this.Toggled = engine.DrawColliderWidgets;
                }
            }
        }


    }
}
