/*
 * Defines a level editor tool button and its view model. The button binds its style variant to the
 * model's Selected flag and its icon to ToolIcon, and routes clicks by method name to HandleClick.
 * The view model loads its icon by special name. On click it asks the parent LevelEditorToolsVM to
 * make it the current tool, which clears the previous one.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;

namespace PocketGameDeveloper.src.UI.Screens.LevelEditor.LevelEditorTools
{
    internal class LevelEditorToolButton : Button
    {
        public LevelEditorToolButton(ISystemProvider systemProvider) : base(systemProvider)
        {
            // Width 0.9 and height 0.25, centred horizontally below.
            Width = 0.9f;
            Height = 0.25f;

            //Style
            // - 0: normal
            // - 1: disabled
            // - 2: focused
            // - 3: pressed
            // - 4: toggle normal
            // - 5: toggle disabled
            // - 6: toggle focused
            // - 7: toggle pressed

            this.AddBinding(
            new DataBinding(
            targetPropertyName: nameof(this.UIStyleVariant),
            sourcePropertyName: nameof(LevelEditorToolButtonVM.Selected), //Ref for LevelEditorToolButtonVM 'Selected'
            systemProvider: systemProvider
              )
             );
            // Index 0 is expected to be the Selected binding added just above. The converter turns
            // Selected into one of the style variants 1 or 2 from the table above.
            this.DataBindings[0].DataConverter = new BoolToIntConverter(1, 2);


            this.BackgroundSkinColor = new Color(51, 57, 65);

            this.HorizontalAlignment = HorizontalAlignment.Centered;

            // The click is bound by the method name "HandleClick", which matches
            // LevelEditorToolButtonVM.HandleClick and its (object, EventArgs) signature.
            this.AddEventBinding(new SimpleEventBinding(
              targetMethodName: "HandleClick",
              sourceEventName: nameof(ButtonClicked),
              systemProvider: systemProvider
          ));

            SpriteImagePanel toolIcon = new SpriteImagePanel(systemProvider);
            toolIcon.AddBinding(new DataBinding(
                                            targetPropertyName: "SpriteImagePanelSpriteImage",
                                            sourcePropertyName: nameof(LevelEditorToolButtonVM.ToolIcon),
                                            systemProvider: systemProvider
                                        ));
            // An inset of 0.1 plus a width of 0.8 leaves 0.1 on each side, so the bound icon sits
            // centred in the button.
            toolIcon.X = 0.1f;
            toolIcon.Width = 0.8f;           

            this.AddChild(toolIcon);
        }

    }
    public class LevelEditorToolButtonVM : BasePropertyChangeNotifier
    {
        /// <summary>
        /// The brush type reported to the level editor when this tool is selected.
        /// </summary>
        public LevelEditorBrushType BrushType;

        string IconName;


        ObjectHandle<SpriteImage> toolIcon;
        public ObjectHandle<SpriteImage> ToolIcon
        {
            get { return toolIcon; }
            set
            {
                toolIcon = value;
                NotifyPropertyChange(nameof(ToolIcon));
            }
        }

        bool selected;
        public bool Selected
        {
            get { return selected; }
            set
            {
                selected = value;
                NotifyPropertyChange(nameof(Selected));
            }
        }
        LevelEditorToolsVM ParentVM;

        public LevelEditorToolButtonVM(LevelEditorBrushType brushType, string IconName, LevelEditorToolsVM parentVM, ISystemProvider systemProvider)
        {
            ParentVM = parentVM;
            BrushType = brushType;
            // Loaded from the asset cache by the given special name, such as "sprTool_brush".
            ToolIcon = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>(IconName);
        }

        //Tool Button Clicked
        public void HandleClick(object sender, System.EventArgs e)
        {
            // setSelected clears the previously selected tool before marking this one and passes
            // its brush type on to the level editor.
            ParentVM.setSelected(this);
        }
    }
}
