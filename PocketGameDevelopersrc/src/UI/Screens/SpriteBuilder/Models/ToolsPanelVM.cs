/*
 * Keeps the sprite editor's tool buttons as IndividualToolVM items and tracks which one is
 * selected, forwarding each selection to the parent ClickableImagePanelModel through
 * ToolButtonClicked. It is built from a brush-type to image-name dictionary, and the constructor
 * keeps references to the brush, eraser, copy and paste entries for later icon swaps and hiding.
 * Selections arrive either from a tool view model calling ToolChanged or from controller input
 * through ChangeToolFromType, and both clear the previous selection first.
 */
using System.Collections.Generic;
using CaldaTra.Structures;
using CaldaTra.Engine.Properties.Animation;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Systems;
using CaldaTra.UI.Widgets;
using CaldaTra.UI;



namespace PocketGameDeveloper.src.UI.Screens.SpriteBuilder.Models
{    
    public class ToolsPanelVM : BasePropertyChangeNotifier
    {        
        bool previewModeEnabled;
        /// <summary>
        /// Bound flag, stored in previewModeEnabled and set to true at construction.
        /// </summary>
        public bool PreviewModeDisabled
        {
            get
            {
                return previewModeEnabled;
            }
            set
            {
                previewModeEnabled = value;
                NotifyPropertyChange("PreviewModeDisabled");
            }
        }

        NotifyingList<IndividualToolVM> listOfTools;
        public NotifyingList<IndividualToolVM> ListOfTools
        {
            get
            {
                return listOfTools;
            }
            set
            {
                listOfTools = value;
                NotifyPropertyChange("ListOfTools");
            }
        }

        ClickableImagePanelModel ParentVM;
        IndividualToolVM SelectedTool;

        IndividualToolVM pencilVM;
        IndividualToolVM eraserVM;
        IndividualToolVM copyVM;
        IndividualToolVM pasteVM;


        /// <summary>
        /// Creates one tool view model per dictionary key, in the dictionary's enumeration order.
        /// The Brush entry starts selected. Without a Brush key pencilVM stays null, so
        /// SetPencilBrush throws; without Copy or Paste, HideNonZoomTools throws.
        /// </summary>
        public ToolsPanelVM(Dictionary<ClickableImagePanelModel.BrushType, string> tools, ISystemProvider systemProvider, ClickableImagePanelModel parentVM)
        {
            PreviewModeDisabled = true;

            this.ParentVM = parentVM;

            ListOfTools = new NotifyingList<IndividualToolVM>();

            //When we create them, we need to set the pencil to be the active tool
            foreach (ClickableImagePanelModel.BrushType key in tools.Keys)
            {
                IndividualToolVM vmToAdd = new IndividualToolVM(key, tools[key], systemProvider, this);
                ListOfTools.Add(vmToAdd);

                if (key == ClickableImagePanelModel.BrushType.Brush)
                {
                    pencilVM = vmToAdd;
                    pencilVM.ToolSelected = true;
                    SelectedTool = pencilVM;
                }
                if (key == ClickableImagePanelModel.BrushType.Eraser)
                {
                    eraserVM = vmToAdd;
                }
                if (key == ClickableImagePanelModel.BrushType.Copy)
                {
                    copyVM = vmToAdd;
                }
                if (key == ClickableImagePanelModel.BrushType.Paste)
                {
                    pasteVM = vmToAdd;
                }
            }
        }


        /// <summary>
        /// Clears the old tool's flag before setting the new one, so the previous button stops
        /// showing as selected.
        /// </summary>
        public void ToolChanged(IndividualToolVM newToolSelection)
        {
            if (SelectedTool != null)
                SelectedTool.ToolSelected = false;

            SelectedTool = newToolSelection;
            SelectedTool.ToolSelected = true;

            this.ParentVM.ToolButtonClicked(newToolSelection.ToolType);
        }


        /// <summary>
        /// So we can pass controller input
        /// </summary>
        /// <param name="type"></param>
        public void ChangeToolFromType(ClickableImagePanelModel.BrushType type)
        {
            // The old tool is cleared even if no tool of the requested type exists; SelectedTool
            // then still points at it, and the parent is not told.
            if (SelectedTool != null)
                SelectedTool.ToolSelected = false;

            foreach (IndividualToolVM thistool in ListOfTools)
            {
                if (thistool.ToolType == type)
                {
                    thistool.ToolSelected = true;
                    SelectedTool = thistool;
                    ParentVM.ToolButtonClicked(thistool.ToolType);
                    break;
                }
            }


        }

        /// <summary>
        /// Shape 0 uses the base image name; any other shape appends its number, e.g. 2 gives
        /// "sprTool_brush2".
        /// </summary>
        public void SetPencilBrush(int shapeNumber)
        {
            if (shapeNumber == 0)
                this.pencilVM.setToolImage("sprTool_brush");
            else
                this.pencilVM.setToolImage("sprTool_brush" + shapeNumber);
        }

        /// <summary>
        /// Shape 0 shows the eraser image; other shapes show the brush image of that number, e.g. 3
        /// gives "sprTool_brush3".
        /// </summary>
        public void SetEraseBrush(int shapeNumber)
        {
            if (shapeNumber == 0)
                this.eraserVM.setToolImage("sprTool_eraser");
            else
                this.eraserVM.setToolImage("sprTool_brush" + shapeNumber);
        }

        /// <summary>
        /// Hides or shows the copy and paste tools together.
        /// </summary>
        public void HideNonZoomTools(bool hide)
        {
            copyVM.HideTool = hide;
            pasteVM.HideTool = hide;
        }
    }    
}
