/*
 * Runs the pixel-editing tools of a sprite editor over one frame rectangle of a source texture,
 * and draws in-progress strokes on a separate preview texture. Pointer events come in through
 * DrawImageChange, which asks the ActionFactory registered for the current tool for a command and
 * a preview command, both built from one shared CurrentActionState. An unfinished stroke or a move
 * is held as pending in that state, and CleanUp commits it before rebuilding the state from the
 * current color, shapes and frame. Each committed edit goes into a 256-slot ring buffer that Undo
 * and Redo walk, and Paste, Reflect and Rotate act on the whole frame and are recorded the same
 * way.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.ContentTypes;
using System;
using CaldaTra.Structures;
using System.Collections.Generic;
using PocketGameDeveloper.src.UI.Screens.SpriteBuilder;


namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    internal class ToolBox
    {
        /// <summary>
        /// Filled by AddFactory, one factory per brush type. DrawImageChange indexes this directly,
        /// so any tool that reaches command creation without a registered factory throws
        /// KeyNotFoundException.
        /// </summary>
        Dictionary<ClickableImagePanelModel.BrushType, ActionFactory> Factories;

        ObjectHandle<STexture> PreviewTexture;

        ObjectHandle<STexture> SourceTexture { get; set; }

        /// <summary>
        /// Per-gesture state shared with the factories' commands: start and end points, selection,
        /// and the pending command and move. CleanUp replaces it as a whole.
        /// </summary>
        CurrentActionState Action;

        /// <summary>
        /// Frame pixels captured by Copy, row by row with the frame width as stride. Paste reuses
        /// them until the next Copy.
        /// </summary>
        Color[] CopiedFrame;

        List<ClickableImagePanelModel.BrushType> Tools;

        Rectangle FrameRectangle { get; set; }

        /// <summary>
        /// The tool DoEyeDrop switches back to after it samples a color. SetTool fills it when
        /// EyeDrop is chosen.
        /// </summary>
        ClickableImagePanelModel.BrushType PreviousTool = ClickableImagePanelModel.BrushType.EyeDrop;
        ClickableImagePanelModel.BrushType CurrentTool;

        GenericColorPickerModel Palette;

        ClickableImagePanelModel.ColorChangedCallBack ColorChangedCallBack;

        Color CurrentColor = Color.CornflowerBlue;

        List<Tuple<int, int>> SelectedShape = DrawShapeConstants.Square;
        List<Tuple<int, int>> SelectedEraserShape = DrawShapeConstants.Square;

        /// <summary>
        /// Ring buffer of recorded commands. EnterCommand clears the slot after each new entry, so
        /// a null slot marks both the end of redo history and the oldest command Undo can reach.
        /// </summary>
        private ICommand[] CommandHistory;

        private int CommandIndex;

        private ClickableImagePanelModel ParentVM;

        /// <summary>
        /// Shape indices passed to SetPencilBrush and SetEraseBrush. When the tool is left, 0 is
        /// passed instead.
        /// </summary>
        private int currentPencilIndex = 1;
        private int currentEraserIndex = 1;

        public ToolBox(ObjectHandle<STexture> sourceTexture, ObjectHandle<STexture> previewTexture, Rectangle frameRectangle, ClickableImagePanelModel.ColorChangedCallBack colorChangedCallback, ClickableImagePanelModel parentVM)
        {
            ParentVM = parentVM;
            this.SourceTexture = sourceTexture;
            this.PreviewTexture = previewTexture;
            this.FrameRectangle = frameRectangle;

            CommandHistory = new ICommand[256];
            Factories = new Dictionary<ClickableImagePanelModel.BrushType, ActionFactory>();

            ColorChangedCallBack = colorChangedCallback;

            // Action is still null here, so nothing is committed. This call only clears the
            // preview and builds the first action state.
            CleanUp();
        }

        public void SetColor(Color newColor)
        {
            this.CurrentColor = newColor;
        }

        public void SetTool(ClickableImagePanelModel.BrushType newTool)
        {
            this.ParentVM.CurrentBrushType = newTool;

            // Choosing Brush while it is already active cycles its shape. Leaving Brush resets the
            // pencil brush to 0, and entering it restores the last shape index. The eraser block
            // below handles the same three cases.
            if(this.CurrentTool == ClickableImagePanelModel.BrushType.Brush && newTool == ClickableImagePanelModel.BrushType.Brush)
            {
                RotateShape();
            }
            else if (this.CurrentTool == ClickableImagePanelModel.BrushType.Brush && newTool != ClickableImagePanelModel.BrushType.Brush)
            {
                this.ParentVM.brushTools.SetPencilBrush(0);
            }
            else if(newTool == ClickableImagePanelModel.BrushType.Brush)
            {
                this.ParentVM.brushTools.SetPencilBrush(currentPencilIndex);
            }

            if(this.CurrentTool == ClickableImagePanelModel.BrushType.Eraser && newTool == ClickableImagePanelModel.BrushType.Eraser)
            {
                RotateEraserShape();
            }
            else if(this.CurrentTool == ClickableImagePanelModel.BrushType.Eraser && newTool != ClickableImagePanelModel.BrushType.Eraser)
            {
                this.ParentVM.brushTools.SetEraseBrush(0);
            }
            else if (newTool == ClickableImagePanelModel.BrushType.Eraser)
            {
                this.ParentVM.brushTools.SetEraseBrush(currentEraserIndex);
            }

            if(newTool == ClickableImagePanelModel.BrushType.EyeDrop)
            {
                // The tool to return to after an eye drop. Eraser, EyeDrop, Select and Move are
                // never remembered, so choosing EyeDrop from any of them leads back to Brush.
                this.PreviousTool = ClickableImagePanelModel.BrushType.Brush;
                if(this.CurrentTool != ClickableImagePanelModel.BrushType.Eraser && this.CurrentTool != ClickableImagePanelModel.BrushType.EyeDrop && this.CurrentTool != ClickableImagePanelModel.BrushType.Select && this.CurrentTool != ClickableImagePanelModel.BrushType.Move)
                {
                    PreviousTool = this.CurrentTool;
                }
            }

            CurrentTool = newTool;

            // Switching to Move keeps the current action state, so a selection made with Select
            // survives. Any other tool commits pending work and starts a fresh state.
            if(CurrentTool != ClickableImagePanelModel.BrushType.Move)
            {
                CleanUp();
            }
        }

        public void RotateShape()
        {
            // The next shape depends on how many offsets the current one has: 1 gives LargeSquare
            // (index 2), 5 gives LargeCross (4), 9 gives Cross (3), and any other count gives
            // Square (1). Action sees the new shape only when CleanUp next rebuilds it.
            switch(this.SelectedShape.Count)
            {
                case 1:
                    this.SelectedShape = DrawShapeConstants.LargeSquare;
                    this.currentPencilIndex = 2;
                    this.ParentVM.brushTools.SetPencilBrush(this.currentPencilIndex);
                    break;
                case 5:
                    this.SelectedShape = DrawShapeConstants.LargeCross;
                    this.currentPencilIndex = 4;
                    this.ParentVM.brushTools.SetPencilBrush(this.currentPencilIndex);
                    break;
                case 9:
                    this.SelectedShape = DrawShapeConstants.Cross;
                    this.currentPencilIndex = 3;
                    this.ParentVM.brushTools.SetPencilBrush(this.currentPencilIndex);
                    break;
                default:
                    this.SelectedShape = DrawShapeConstants.Square;
                    this.currentPencilIndex = 1;
                    this.ParentVM.brushTools.SetPencilBrush(this.currentPencilIndex);
                    break;
            }
        }

        public void RotateEraserShape()
        {
            // Same cycle as RotateShape, applied to the eraser shape and SetEraseBrush.
            switch (this.SelectedEraserShape.Count)
            {
                case 1:
                    this.SelectedEraserShape = DrawShapeConstants.LargeSquare;
                    this.currentEraserIndex = 2;
                    this.ParentVM.brushTools.SetEraseBrush(this.currentEraserIndex);
                    break;
                case 5:
                    this.SelectedEraserShape = DrawShapeConstants.LargeCross;
                    this.currentEraserIndex = 4;
                    this.ParentVM.brushTools.SetEraseBrush(this.currentEraserIndex);
                    break;
                case 9:
                    this.SelectedEraserShape = DrawShapeConstants.Cross;
                    this.currentEraserIndex = 3;
                    this.ParentVM.brushTools.SetEraseBrush(this.currentEraserIndex);
                    break;
                default:
                    this.SelectedEraserShape = DrawShapeConstants.Square;
                    this.currentEraserIndex = 1;
                    this.ParentVM.brushTools.SetEraseBrush(this.currentEraserIndex);
                    break;
            }
        }

        public void SetFrame(Rectangle frameRectangle)
        {
            // The first CleanUp commits pending work while the action state still holds the old
            // rectangle. The second builds a state for the new one.
            this.CleanUp();
            this.FrameRectangle = frameRectangle;
            this.CleanUp();
        }

        public void SetPreviewTexture(ObjectHandle<STexture> previewTexture)
        {
            this.PreviewTexture = previewTexture;
        }

        public void SetSourceTexture(ObjectHandle<STexture> sourceTexture)
        {
            this.SourceTexture = sourceTexture;
        }

        public void AddFactory(ClickableImagePanelModel.BrushType brush, ActionFactory actionFactory)
        {
            this.Factories.Add(brush, actionFactory);
        }

        private void EnterCommand(ICommand command)
        {
            // Writes at the current slot, advances with wrap (255 goes to 0), and nulls the new
            // slot, which drops any redo entries beyond it.
            this.CommandHistory[this.CommandIndex] = command;
            CommandIndex++;
            CommandIndex %= 256;
            this.CommandHistory[this.CommandIndex] = null;
        }

        public void Undo()
        {
            // Steps back one slot with wrap and undoes whatever is there. A null slot means the
            // start of history, so the index is restored. With commands in slots 0 to 2 and index
            // 3, three Undos reach index 0, and a fourth finds slot 255 empty and stays at 0. One
            // slot is always null, so at most 255 commands can be undone.
            CommandIndex--;

            if (CommandIndex < 0)
            {
                CommandIndex += 256;
            }

            if(this.CommandHistory[CommandIndex] != null)
            {
                this.CommandHistory[CommandIndex].Undo();
            }
            else
            {
                CommandIndex++;
                if (CommandIndex >= 256)
                {
                    CommandIndex -= 256;
                }
            }
        }

        public void Redo()
        {
            // The slot at the index holds the most recently undone command. Redo re-executes it
            // and advances, and a null slot means there is nothing to redo.
            if(this.CommandHistory[CommandIndex] != null)
            {
                this.CommandHistory[CommandIndex].Excecute();

                CommandIndex++;
                if (CommandIndex >= 256)
                {
                    CommandIndex -= 256;
                }
            }
        }

        public void Copy()
        {
            Color[] pixelArray = this.SourceTexture.Ref.GetColorArrayReference();

            int width = this.FrameRectangle.Width;
            int height = this.FrameRectangle.Height;

            int startXPoint = this.FrameRectangle.X;
            int startYPoint = this.FrameRectangle.Y;

            Color[] newArray = new Color[width * height];

            for(int y = 0; y < height; y++)
            {
                // Source index is (frame Y + y) times the texture width, plus frame X, plus x. For
                // a 64-wide texture and a frame at (16, 8), row 2 starts at 10 * 64 + 16 = 656.
                int pixelYPoint = (startYPoint + y) * this.SourceTexture.Ref.Width;
                int newPixelYPoint = (y * width);

                for(int x = 0; x < width; x++)
                {
                    newArray[newPixelYPoint + x] = pixelArray[(pixelYPoint + x) + startXPoint];
                }
            }

            this.CopiedFrame = newArray;
        }

        public void Paste()
        {
            // If nothing has been copied yet, the frame's own pixels are copied and pasted back.
            if(this.CopiedFrame == null)
            {
                Copy();
            }

            // Paste, Reflect and Rotate run at once and are recorded directly. They never pass
            // through the pending state in Action.
            PasteCommand pasteFrame = new PasteCommand(this.SourceTexture, this.FrameRectangle, this.CopiedFrame);
            pasteFrame.Excecute();
            EnterCommand(pasteFrame);
        }

        public void Reflect()
        {
            MirrorCommand reflect = new MirrorCommand(this.SourceTexture, this.FrameRectangle);
            reflect.Excecute();
            EnterCommand(reflect);
        }

        public void Rotate()
        {
            RotationCommand rotate = new RotationCommand(this.SourceTexture, this.FrameRectangle);
            rotate.Excecute();
            EnterCommand(rotate);
        }

        private void ClearPreview()
        {
            // Overwrites the whole preview texture with transparent pixels. Skipped when no
            // preview handle is set.
            if(this.PreviewTexture != null)
            {
                Color[] pixelArray = new Color[this.PreviewTexture.Ref.Width * this.PreviewTexture.Ref.Height];
                
                for(int i = 0; i < pixelArray.Length; i++)
                {
                    pixelArray[i] = Color.Transparent;
                }

                this.PreviewTexture.Ref.SetColor(pixelArray);
            }
        }

        public void CleanUp()
        {
            // Commits what the last gesture left pending, in this order: an unfinished stroke,
            // then a move. Each is executed and recorded.
            if(this.Action != null)
            {
                if(this.Action.PotentialCommand != null)
                {
                    this.Action.PotentialCommand.Excecute();

                    EnterCommand(this.Action.PotentialCommand);
                }

                if(this.Action.PotentialMoveAction != null)
                {
                    this.Action.PotentialMoveAction.Excecute();

                    EnterCommand(this.Action.PotentialMoveAction);
                }
            }

            ClearPreview();

            // The fresh state copies the current color and shapes, so SetColor and shape changes
            // affect drawing only from this point.
            Action = new CurrentActionState(this.SourceTexture, this.PreviewTexture, this.FrameRectangle);
            Action.CurrentColor = this.CurrentColor;
            Action.SelectedShape = this.SelectedShape;
            Action.SelectedEraserShape = this.SelectedEraserShape;
        }

        public void SetDefaultSelectInfo()
        {
            // Selects the whole frame, anchored at its top-left, and writes that selection into
            // Action. This lets Move work without a prior Select.
            SelectAction defaultSelect = new SelectAction(FrameRectangle.Width, FrameRectangle.Height, new Tuple<int, int>(FrameRectangle.Left, FrameRectangle.Top),
                                                          new Tuple<int, int>(0, 0), PreviewTexture, SourceTexture);

            defaultSelect.Excecute();

            defaultSelect.updateActionForFinishState(this.Action);
        }

        private void DoEyeDrop()
        {
            Color[] pixelArray = this.SourceTexture.Ref.GetColorArrayReference();

            // Samples the pixel at the gesture's start point, with x in Item1 and y in Item2. On a
            // 64-wide texture, point (3, 2) reads index 2 * 64 + 3 = 131. The color goes out
            // through the callback, and the tool switches back to PreviousTool.
            int pixelPoint = (this.Action.SpriteStartPoint.Item2 * this.SourceTexture.Ref.Width)
                             + (this.Action.SpriteStartPoint.Item1);

            this.CurrentColor = pixelArray[pixelPoint];

            this.ColorChangedCallBack.Invoke(this, new ColorPaletteColorChangedArgs(this.CurrentColor));
            this.ParentVM.brushTools.ChangeToolFromType(this.PreviousTool);
        }

        //for the active area
        public void DrawImageChange(Point sourcePoint, ClickState clickState)
        {
            // EyeDrop never builds commands. It only samples when the gesture finishes.
            if(this.CurrentTool == ClickableImagePanelModel.BrushType.EyeDrop)
            {
                this.Action.NoCommand = true;
            }

            if(this.SourceTexture != null && this.SourceTexture.ReferenceIsValid)
            {
                // A press commits the previous gesture and records the start point. Move keeps an
                // existing selection and selects the whole frame only when there is none.
                if(clickState == ClickState.start)
                {
                    if(this.CurrentTool != ClickableImagePanelModel.BrushType.Move)
                        this.CleanUp();
                    else
                    {
                        if(this.Action.SelectedLocation == null)
                        {
                            this.CleanUp();

                            this.SetDefaultSelectInfo();
                        }
                    }

                    this.Action.SetSpriteStartPoints(sourcePoint);   

                    return;
                }

                // On every drag and finish event the preview is wiped before it is redrawn.
                ClearPreview();

                if(this.Action.SpriteStartPoint == null)
                {
                    this.Action.SetSpriteStartPoints(sourcePoint);
                }

                if(this.CurrentTool == ClickableImagePanelModel.BrushType.Move)
                {
                    if (this.Action.SelectedImage == null)
                    {
                        SetDefaultSelectInfo();
                    }
                }
                
                if(!this.Action.NoCommand)
                {
                    this.Action.SetSpriteEndPoints(sourcePoint);

                    // Both are rebuilt from the action state on each event, so the preview shows
                    // only what the newest command draws.
                    ICommand command = this.Factories[this.CurrentTool].Create(this.Action);
                    ICommand preview = this.Factories[this.CurrentTool].CreatePreview(this.Action);

                    if (clickState == ClickState.drag)
                    {
                        // When the action state asks to ignore transitory states, a drag draws no
                        // preview and leaves no pending command.
                        if (this.Action.IgnoreTransitoryStates)
                        {
                            return;
                        }

                        command.updateActionForDrawState(Action);
                        preview.updateActionForDrawState(Action);

                        preview.Excecute();

                        // Kept pending so that if no finish event arrives, the next CleanUp still
                        // commits the stroke.
                        this.Action.PotentialCommand = command;
                    }

                    if (clickState == ClickState.finish)
                    {
                        if (this.Action.SpriteStartPoint == null)
                        {
                            return;
                        }

                        command.updateActionForFinishState(Action);

                        switch(this.CurrentTool)
                        {
                            //move is also pushed inside command because it changes the target of what the edit can be
                            case ClickableImagePanelModel.BrushType.Move:
                                // The move is shown only on the preview. The MoveAction is
                                // committed by the next CleanUp, for example on a press with
                                // another tool or on SetFrame. The cast throws if the Move factory
                                // returns another type.
                                preview.Excecute();

                                this.Action.PotentialMoveAction = (MoveAction)command;

                                this.Action.PotentialCommand = null;

                                break;
                            //select is only pushed for redo cause undo change doesn't do anything but only expands potential commands into undo
                            case ClickableImagePanelModel.BrushType.Select:
                                // Select is executed but never recorded. The finish-state update
                                // runs a second time after execution, so the action state receives
                                // the selection the command just made.
                                command.Excecute();

                                command.updateActionForFinishState(Action);

                                this.Action.PotentialCommand = null;
                                break;
                            default:
                                // Other tools are recorded and executed at once. Their pending
                                // copy is cleared so that CleanUp does not apply them a second
                                // time.
                                this.EnterCommand(command);

                                command.Excecute();

                                this.Action.PotentialCommand = null;

                                ClearPreview();

                                break;
                        }
                    }
                }
                else if(this.CurrentTool == ClickableImagePanelModel.BrushType.EyeDrop && clickState == ClickState.finish)
                {
                    DoEyeDrop();
                }
            }
        }
    }
}
