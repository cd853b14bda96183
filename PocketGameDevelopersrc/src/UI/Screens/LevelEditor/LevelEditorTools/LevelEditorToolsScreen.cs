/*
 * Builds the level editor's vertical tool bar and the view model behind it. The screen binds a
 * stack panel to the Tools list and uses itself as the item template, which produces one
 * LevelEditorToolButton per tool. LevelEditorToolsVM creates the draw, erase and move tools and
 * tracks the current one. It reports that tool's brush type to the owning LevelEditorVM.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.LevelEditor.LevelEditorTools
{
    internal class LevelEditorToolsScreen : UIControl, IUITemplateSelector
    {
        public LevelEditorToolsScreen(ISystemProvider systemProvider) : base(systemProvider)
        {
            // Right-aligned narrow strip, 0.075 wide and half the screen tall.
            X = 0.2f;
            HorizontalAlignment = HorizontalAlignment.Right;
            Y = 0.0f;
            Width = 0.075f;
            Height = 0.5f;

            var list = new StackPanel(systemProvider);
            list.Direction = StackPanelDirection.Vertical;
            list.StackSpacing = 0.01f;
            list.UIStyleVariant = 1; //Color ingnoring texture
            list.BackgroundSkinColor = new Color(180, 180, 180);

        
            list.AddBinding(
            new DataBinding(
            targetPropertyName: nameof(list.ItemsSource), //Ref for ItemsControl `ItemsSource`
            sourcePropertyName: nameof(LevelEditorToolsVM.Tools), //Ref for LevelEditorToolsVM 'Tools'
            systemProvider: systemProvider
                   )
                  );




            // This screen is the list's template selector, so the list gets each item's control
            // from ConstructForData.
            list.ItemsSourceTemplate = this;

            AddChild(list);
        }
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            // Every item gets the same button type whatever its dataContext; the button's bindings
            // name LevelEditorToolButtonVM properties.
            return new LevelEditorToolButton(systemProvider);
        }
    }

    public class LevelEditorToolsVM : BasePropertyChangeNotifier
    {
        /// <summary>
        /// Null until the constructor's first call to setSelected.
        /// </summary>
        LevelEditorToolButtonVM currentTool;
        NotifyingList<LevelEditorToolButtonVM> tools;
        public NotifyingList<LevelEditorToolButtonVM> Tools
        {
            get { return tools; }
            set
            {
                tools = value;
                NotifyPropertyChange(nameof(Tools));
            }
        }

        LevelEditorVM LevelEditorModel;

        public LevelEditorToolsVM(LevelEditorVM levelEditorModel, ISystemProvider systemProvider)
        {
            this.LevelEditorModel = levelEditorModel;
            this.Tools = new NotifyingList<LevelEditorToolButtonVM>();

            var brush = new LevelEditorToolButtonVM(LevelEditorBrushType.Draw, "sprTool_brush", this, systemProvider);
            Tools.Add(brush);

            var eraser = new LevelEditorToolButtonVM(LevelEditorBrushType.Erase, "sprTool_eraser", this, systemProvider);
            Tools.Add(eraser);

            var move = new LevelEditorToolButtonVM(LevelEditorBrushType.Move, "sprTool_move", this, systemProvider);
            Tools.Add(move);

            // Starts with the brush selected, which also sends Draw to the level editor.
            setSelected(brush);
        }

        /// <summary>
        /// Clears the old tool before marking the new one. Reselecting the current tool sets it
        /// false, then true, so it ends up selected. newSelected must not be null.
        /// </summary>
        public void setSelected(LevelEditorToolButtonVM newSelected)
        {
            if (currentTool != null)
            {
                currentTool.Selected = false;
            }
            this.currentTool = newSelected;
            this.currentTool.Selected = true;

            // The level editor is told on every call, including when the same tool is selected
            // again.
            this.LevelEditorModel.setSelectedBrush(currentTool.BrushType);

        }
    }
}
