/*
 * Implements a container that scrolls its children by dragging, clips their draw commands, and
 * shifts each child's render position. HandleInput turns the first gathered press into a drag and
 * buffers small movements until DragThreshold is passed. It then blocks child input and passes the
 * movement to CalculateAndClampScrollOffset, which updates ScrolledXPosition and ScrolledYPosition
 * within elastic limits. ApplyScrollOffsetToChildren copies those positions into every child's
 * render offset. During rendering, HandleCalculateTextureRenderQuads marks where this panel's draw
 * commands start, and PostCalculateTextureRenderQuads gives them a scissor rectangle, intersected
 * with any rectangle set by inner scroll panels.
 */
using CaldaTra.Engine.Systems;
using CaldaTra.Graphics;
using CaldaTra.Structures;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CaldaTra.Engine.Properties;
using System.Collections.Generic;
using System;
using Microsoft.Xna.Framework.Input.Touch;
namespace CaldaTra.UI.Widgets.Containers
{
    public class ScrollPanel : UIControl
    {
        /// <summary>
        /// Tracks whether children receive input. Block is set once a drag starts moving; a release
        /// during Block yields AllowNextFrame, which the next HandleInput call turns back into
        /// Allow.
        /// </summary>
        public enum CurrentChildInputState
        {
            Allow = 0,
            Block = 1,
            AllowNextFrame = 2,
        }

        /// <summary>
        /// Finger is set on a press and while dragging. SnapBack is set on release or when another
        /// control already handled the input. AnimateScrollOffsetBackToNatural moves the offset
        /// only when the state is not Finger.
        /// </summary>
        private enum CurrentScrollState
        {
            Still = 0,
            Finger = 1,
            Velocity = 2,
            SnapBack = 3,
        }

        public const string PropertyNameHorizontalScrollEnabled = "ScrollPanel_HorizontalScrollEnabled";
        private PropertyMetadata<bool> HorizontalScrollEnabledMetadata;
        private Property<bool> HorizontalScrollEnabledProperty;
        public bool HorizontalScrollEnabled
        {
            get => HorizontalScrollEnabledProperty.Value;
            set => HorizontalScrollEnabledProperty.Value = value;
        }
        
        public const string PropertyNameVerticalScrollEnabled = "ScrollPanel_VerticalScrollEnabled";
        private PropertyMetadata<bool> VerticalScrollEnabledMetadata;
        private Property<bool> VerticalScrollEnabledProperty;
        public bool VerticalScrollEnabled
        {
            get => VerticalScrollEnabledProperty.Value;
            set => VerticalScrollEnabledProperty.Value = value;
        }
        
        /// <summary>
        /// Scroll offsets are zero at rest and grow negative as content moves left or up.
        /// CalculateAndClampScrollOffset caps them at zero.
        /// </summary>
        public const string PropertyNameScrolledXPosition = "ScrollPanel_ScrolledXPosition";
        private PropertyMetadata<float> ScrolledXPositionMetadata;
        private Property<float> ScrolledXPositionProperty;
        public float ScrolledXPosition
        {
            get => ScrolledXPositionProperty.Value;
            set => ScrolledXPositionProperty.Value = value;
        }

        public const string PropertyNameScrolledYPosition = "ScrollPanel_ScrolledYPosition";
        private PropertyMetadata<float> ScrolledYPositionMetadata;
        private Property<float> ScrolledYPositionProperty;
        public float ScrolledYPosition
        {
            get => ScrolledYPositionProperty.Value;
            set => ScrolledYPositionProperty.Value = value;
        }
        
        public const string PropertyNameScrollAllowTouchInput = "ScrollPanel_ScrollAllowTouchInput";
        private PropertyMetadata<bool> ScrollAllowTouchInputMetadata;
        public bool ScrollAllowTouchInput
        {
            get => ScrollAllowTouchInputProperty.Value;
            set => ScrollAllowTouchInputProperty.Value = value;
        }
        private Property<bool> ScrollAllowTouchInputProperty;

        /// <summary>
        /// Set by a press inside this panel and cleared on release or when the input was handled
        /// elsewhere. Movement is read only while it is true.
        /// </summary>
        private bool lastPressInside;
        private ScreenPressIdLocation? lastPressedPosition;

        /// <summary>
        /// While buffering, drag deltas are summed in bufferedDrag instead of scrolling, so a tiny
        /// movement during a press does not start a scroll.
        /// </summary>
        private bool isBuffering = true;
        private Vector2 bufferedDrag = Vector2.Zero;
        /// <summary>
        /// Per-axis distance the buffered drag must exceed before scrolling starts. The constructor
        /// sets it to 1 by 1.
        /// </summary>
        public Vector2 DragThreshold { get; set; }

        /// <summary>
        /// Raised with the move arguments each time a drag actually scrolls the panel.
        /// </summary>
        public event EventHandler<ScreenLocationMovedArgs> ScrollPanelMoved;

        // private binding for Rendering
        private int preDrawCommandCount = 0;
        // The commands that scroll panels inside this one clipped in the current pass. A kept
        // command still holds the scissor of the pass before, so only these are intersected.
        private readonly HashSet<DrawCommandBase> clippedByInnerPanels = new HashSet<DrawCommandBase>();

        private ScrollPanel.CurrentScrollState currentState = ScrollPanel.CurrentScrollState.Still;
        private ScrollPanel.CurrentChildInputState currentChildInputState = ScrollPanel.CurrentChildInputState.Allow;


        public ScrollPanel(ISystemProvider systemProvider) : base(systemProvider)
        {
            // defaults the clipping of inputs
            ClipInputToChildren = true;
            DragThreshold = new Vector2(1, 1);
            isBuffering = true;
        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();


            HorizontalScrollEnabledMetadata = CreateProperty(PropertyNameHorizontalScrollEnabled, "category", "description", true, string.Empty, false);
            HorizontalScrollEnabledProperty = GetProperty(HorizontalScrollEnabledMetadata, false);

            VerticalScrollEnabledMetadata = CreateProperty(PropertyNameVerticalScrollEnabled, "category", "description", true, string.Empty, false);
            VerticalScrollEnabledProperty = GetProperty(VerticalScrollEnabledMetadata, false);

            ScrolledXPositionMetadata = CreateProperty(PropertyNameScrolledXPosition, "category", "description", true, string.Empty, 0.0f);
            ScrolledXPositionProperty = GetProperty(ScrolledXPositionMetadata, false);

            ScrolledYPositionMetadata = CreateProperty(PropertyNameScrolledYPosition, "category", "description", true, string.Empty, 0.0f);
            ScrolledYPositionProperty = GetProperty(ScrolledYPositionMetadata, false);
            
            ScrollAllowTouchInputMetadata = CreateProperty(PropertyNameScrollAllowTouchInput, "category", "description", true, true);
            ScrollAllowTouchInputProperty = GetProperty(ScrollAllowTouchInputMetadata, false);

            // Scroll position changes are watched so that, with touch input off, a value set from
            // code reaches the children without waiting for input.
            ScrolledXPositionProperty.PropertyChanged += InputDisabledScrollChangedHandler_PropertyChanged;
            ScrolledYPositionProperty.PropertyChanged += InputDisabledScrollChangedHandler_PropertyChanged;
        }

        private void InputDisabledScrollChangedHandler_PropertyChanged(object sender, PropertyChangedEventArgs<float> e)
        {
            if (!ScrollAllowTouchInput)
            {
                ApplyScrollOffsetToChildren();
            }
        }

        public override void HandleInput(IInputSystem input, List<ScreenPressIdLocation> gatheredPresses, float deltaSeconds, RectangleFloat clippedInputRegion, ref Dictionary<int, bool> directlyOverFound)
        {
            // With touch input off, a panel that can scroll on either axis skips all drag handling
            // and only reapplies the current offsets. If neither axis is enabled, the touch path
            // below runs anyway.
            if (!ScrollAllowTouchInput)
            {
                // 如果不是触屏时，ScrollPanel控件还是按照正常显示，剪切图片到宽度高度之外
                if (HorizontalScrollEnabled || VerticalScrollEnabled)
                {
                    base.HandleInput(input, gatheredPresses, deltaSeconds, clippedInputRegion, ref directlyOverFound);
                    ApplyScrollOffsetToChildren();
                    return;
                } 
            }
            // handle input interface to its children
            if (currentChildInputState == ScrollPanel.CurrentChildInputState.AllowNextFrame)
            {
                // Finishes the one-frame delay started by a release that ended a drag.
                currentChildInputState = ScrollPanel.CurrentChildInputState.Allow;
                this.SendInputToChildren = true;
            }

            // 如果input系统已经被处理，那么Scroller处理InputState
            if (input.Handled)
            {
                // Another control already took this input, so any drag ends. The panel snaps back,
                // children regain input, and the next press starts buffering again.
                currentState = ScrollPanel.CurrentScrollState.SnapBack;
                currentChildInputState = ScrollPanel.CurrentChildInputState.Allow;
                ResetBuffering();
                this.SendInputToChildren = true;
                lastPressInside = false;
                return;
            }

            // With no presses this frame, all state stays as it was, and the offsets are not
            // reapplied either.
            if (gatheredPresses.Count == 0)
            {
                return;
            }

            // base handle input
            base.HandleInput(input, gatheredPresses, deltaSeconds, clippedInputRegion, ref directlyOverFound);

            // terminates early 提前结束input
            if(gatheredPresses.Count == 0)
            {
                return;
            }


            // Only the first gathered press drives scrolling. The count check after
            // base.HandleInput guarantees that it exists.
            Vector2 releativeToUIPosition = gatheredPresses[0].RelativeToUIPressLocation;
            Vector2 rootScreenPosition = gatheredPresses[0].RelativeToRootUIPressLocation;

            ScreenLocationPressedArgs screenLocationPressedArg;
            ScreenLocationReleasedArgs screenLocationReleasedArg;
            ScreenLocationMovedArgs screenLocationMovedArg;

            // Drag handling is skipped entirely once the input system marks a drag as handled,
            // which this method itself does below when it scrolls.
            if (input.isDragHandled == false)
            {
                // A press inside the clipped region starts a new drag. Its screen press is kept as
                // the starting point, buffering restarts, and children get input again.
                if (UIInputHelper.TryGetScreenLocationPressed(this,
                    
                    true,
                    input,
                    releativeToUIPosition,
                    rootScreenPosition,
                    clippedInputRegion,
                    out screenLocationPressedArg))
                {
                    lastPressInside = true;
                    lastPressedPosition = screenLocationPressedArg.ScreenPress;

                    currentState = ScrollPanel.CurrentScrollState.Finger;
                    currentChildInputState = ScrollPanel.CurrentChildInputState.Allow;
                    ResetBuffering();
                    this.SendInputToChildren = true;
                }

                // On release the drag ends. Children that were blocked are flagged AllowNextFrame,
                // while SendInputToChildren is set back to true right here.
                if (UIInputHelper.TryGetScreenLocationReleased(this,
                    false,
                    input,
                    releativeToUIPosition,
                    rootScreenPosition,
                    clippedInputRegion,
                    out screenLocationReleasedArg))
                {
                    lastPressInside = false;
                    currentState = ScrollPanel.CurrentScrollState.SnapBack;
                    currentChildInputState = (ScrollPanel.CurrentChildInputState.Allow == currentChildInputState) ?
                        ScrollPanel.CurrentChildInputState.Allow : ScrollPanel.CurrentChildInputState.AllowNextFrame;
                    ResetBuffering();

                    this.SendInputToChildren = true;
                }

                // lastPressedPosition is passed by ref, so the helper may replace the reference
                // point. delta is the movement between the previous and current positions in UI
                // coordinates.
                if (lastPressInside)
                {
                    Vector2 delta = Vector2.Zero;
                    if (UIInputHelper.TryGetScreenLocationMoved(this,
                        false,
                        input,
                        releativeToUIPosition,
                        rootScreenPosition,
                        clippedInputRegion,
                        ref lastPressedPosition,
                        out screenLocationMovedArg))
                    {

                        delta = screenLocationMovedArg.CurrentPosition.RelativeToUIPressLocation - screenLocationMovedArg.PreviousPosition.RelativeToUIPressLocation;



                        // The delta that ends buffering is replaced by the whole buffered sum, so
                        // no distance is lost. With DragThreshold 1 and moves of 0.6 then 0.7 on
                        // an enabled axis, the first frame scrolls nothing and the second scrolls
                        // 1.3.
                        if (isBuffering && IsBufferedEnough(delta))
                        {
                            delta = bufferedDrag;
                    }

                        // While still buffering, this frame only added to bufferedDrag and the
                        // panel does not move.
                        if (!isBuffering)
                        {

                            if (!Vector2.Zero.Equals(delta))
                    {

                                // Setting isDragHandled makes any scroll panel that later checks
                                // this input skip its own drag handling.
                                input.isDragHandled = true;

                                if (ScrollPanelMoved != null)
                                {
                                    ScrollPanelMoved(this, screenLocationMovedArg);
                                }

                                currentState = ScrollPanel.CurrentScrollState.Finger;
                                currentChildInputState = ScrollPanel.CurrentChildInputState.Block;
                                this.SendInputToChildren = false;

                                // Each scrolling move also resets every child's input state, in
                                // addition to cutting children off from new input.
                                ResetChildrenInputState();

                                CalculateAndClampScrollOffset(delta);
                            }
                             
                        }
                    }
                }
            }

            // Offsets are reapplied at the end of every call that gets past the early returns,
            // whether or not the panel moved.
            ApplyScrollOffsetToChildren();

        }

        private void ResetBuffering()
        {
            isBuffering = true;
            bufferedDrag = Vector2.Zero;
        }

        /// <summary>
        /// Adds the new delta and ends buffering once the sum's absolute value passes the threshold
        /// on an axis that can scroll. Movement on a disabled axis never ends buffering, because
        /// &amp;&amp; binds before ||.
        /// </summary>
        private bool IsBufferedEnough(Vector2 newDelta)
        {
            bufferedDrag += newDelta;
            if (Math.Abs(bufferedDrag.X) > DragThreshold.X && HorizontalScrollEnabled || Math.Abs(bufferedDrag.Y) > DragThreshold.Y && VerticalScrollEnabled)
            {
                isBuffering = false;
                return true;
            }
            return false;
        }

        private void ResetChildrenInputState()
        {
            foreach(UIControl child in Children)
            {
                child.ResetInputState();
            }
        }

        /// <summary>
        /// Clears the inner-panel set at the start of each pass. Inner scroll panels fill it again
        /// from their own post step.
        /// </summary>
        protected override void HandleCalculateTextureRenderQuads(Matrix world, GameTime gameTime, bool forceRecalculation, ref List<DrawCommandBase> drawCommands, ref int currentControlDepth)
        {
            preDrawCommandCount = drawCommands.Count;
            clippedByInnerPanels.Clear();
            base.HandleCalculateTextureRenderQuads(world, gameTime, forceRecalculation, ref drawCommands, ref currentControlDepth);
        }

        protected override void PostCalculateTextureRenderQuads(Matrix world, GameTime gameTime, bool forceRecalculation, ref List<DrawCommandBase> drawCommands, ref int currentControlDepth)
        {
            base.PostCalculateTextureRenderQuads(world, gameTime, forceRecalculation, ref drawCommands, ref currentControlDepth);
            // Every command appended since preDrawCommandCount gets this panel's rectangle as its
            // scissor. Y is negated before the world transform, so the top edge has the larger Y.
            // That is why the intersection below takes Min for the top and Max for the bottom.
            for (int i = drawCommands.Count, j = preDrawCommandCount; j < i; j++)
            {
                Vector4 topLeft = new Vector4(this.ActualX, -this.ActualY, 0.0f, 1.0f);
                Vector4 bottomRight = new Vector4(this.ActualX + ActualWidth, -(this.ActualY + this.ActualHeight), 0.0f, 1.0f);

                topLeft = Vector4.Transform(topLeft, world);
                bottomRight = Vector4.Transform(bottomRight, world);

                // A command an inner scroll panel clipped keeps the overlap of both rectangles,
                // which is empty where they do not meet.
                if (clippedByInnerPanels.Contains(drawCommands[j]))
                {
                    Vector4 innerTopLeft = drawCommands[j].ScissorRectangleWorldTopLeft;
                    Vector4 innerBottomRight = drawCommands[j].ScissorRectangleWorldBottomRight;
                    // Worked example on X: an outer span of 0 to 100 and an inner span of 50 to
                    // 150 give 50 to 100. With an inner span of 120 to 200, the left edge becomes
                    // 120 and the right edge is raised to 120, giving an empty span rather than a
                    // negative one.
                    topLeft.X = Math.Max(topLeft.X, innerTopLeft.X);
                    topLeft.Y = Math.Min(topLeft.Y, innerTopLeft.Y);
                    bottomRight.X = Math.Max(topLeft.X, Math.Min(bottomRight.X, innerBottomRight.X));
                    bottomRight.Y = Math.Min(topLeft.Y, Math.Max(bottomRight.Y, innerBottomRight.Y));
                }

                drawCommands[j].UseScissor = true;
                drawCommands[j].ScissorRectangleWorldTopLeft = topLeft;
                drawCommands[j].ScissorRectangleWorldBottomRight = bottomRight;
            }

            // The nearest scroll panel around this one clips these commands again.
            UIControl outer = this;
            do
            {
                // Walks up the parents until a ScrollPanel is found. An absent or invalid parent
                // reference ends the walk with null, and then no commands are registered.
                outer = outer.Parent != null && outer.Parent.ReferenceIsValid ? outer.Parent.BaseRef as UIControl : null;
            }
            while (outer != null && !(outer is ScrollPanel));
            // Every command from this pass, including those added by this panel's own inner
            // panels, goes into the outer panel's set.
            for (int j = preDrawCommandCount; outer != null && j < drawCommands.Count; j++)
            {
                ((ScrollPanel)outer).clippedByInnerPanels.Add(drawCommands[j]);
            }
        }
        /// <summary>
        /// 限制可滚动的区域
        /// </summary>
        /// <param name="offsetDelta"></param>
        public void CalculateAndClampScrollOffset(Vector2 offsetDelta)
        {
            // Positive offsets have an elastic of 0, so they are cut to zero. Negative offsets may
            // pass the content end by 20% of the panel size: a 300-wide panel with a content right
            // edge of 500 has maxScroll -200 and a limit of -260.
            if (HorizontalScrollEnabled)
            {
                ScrolledXPosition += offsetDelta.X;

                if (ScrolledXPosition > 0)
                {
                    float maxElastic = 0.0f;
                    float maxDistance = ActualWidth * maxElastic;
                    if (ScrolledXPosition > maxDistance)
                    {
                        ScrolledXPosition = maxDistance;
                    }
                }

                // rightmostWidth ends as the right edge, relative to this panel, of the last child
                // in Children. With no children it stays 0, so maxScroll becomes the panel width.
                float rightmostWidth = 0.0f;
                for (int i = 0; i < Children.Count; i++)
                {
                    rightmostWidth = Children[i].ActualX - this.ActualX + Children[i].ActualWidth;
                }
                float maxScroll = -(rightmostWidth - this.ActualWidth);

                if (ScrolledXPosition < 0)
                {
                    float maxElastic = 0.2f;
                    float maxDistance = this.ActualWidth * maxElastic;

                    // Content narrower than the panel gives a positive maxScroll. It is raised to
                    // 0, so the limit is just the elastic margin, for example -60 on a 300-wide
                    // panel.
                    if(maxScroll > 0)
                    {
                        maxScroll = 0;
                    }

                    if (ScrolledXPosition < maxScroll - maxDistance)
                    {
                        ScrolledXPosition = maxScroll - maxDistance;
                    }
                }
            }
            if (VerticalScrollEnabled)
            {
                // Vertical scrolling uses the same rules with heights and the bottom edge of the
                // last child.
                ScrolledYPosition += offsetDelta.Y;

                if (ScrolledYPosition > 0)
                {
                    float maxElastic = 0.0f;
                    float maxDistance = ActualHeight * maxElastic;
                    if (ScrolledYPosition > maxDistance)
                    {
                        ScrolledYPosition = maxDistance;
                    }
                }

                float bottomHeight = 0.0f;
                for (int i = 0; i < Children.Count; i++)
                {
                    bottomHeight = Children[i].ActualY - this.ActualY + Children[i].ActualHeight;
                }
                float maxScroll = -(bottomHeight - this.ActualHeight);

                if (ScrolledYPosition < 0)
                {
                    float maxElastic = 0.2f;
                    float maxDistance = ActualHeight * maxElastic;

                    if(maxScroll > 0)
                    {
                        maxScroll = 0;
                    }

                    if (ScrolledYPosition < maxScroll - maxDistance)
                    {
                        ScrolledYPosition = maxScroll - maxDistance;
                    }
                }

            }
        }

        public void AnimateScrollOffsetBackToNatural(float deltaSeconds)
        {
            // Only the vertical offset is moved here, at 8 units per second and only while no
            // finger is dragging. At 60 frames per second, one step is about 0.13.
            if (ScrolledYPosition > 0 && currentState != ScrollPanel.CurrentScrollState.Finger)
            {
                float backToBoundsSpeed = 8.0f;
                float backStep = backToBoundsSpeed * deltaSeconds;
                ScrolledYPosition -= backStep;
                if(ScrolledYPosition < 0)
                {
                    ScrolledYPosition = 0;
                }
            }

            if (ScrolledYPosition < 0 && currentState != ScrollPanel.CurrentScrollState.Finger)
            {
                // Here the deepest child bottom across all children sets maxScroll. Below it, the
                // offset rises by one step per call and is never raised above zero.
                float bottommostHeight = 0.0f;
                for (int i = 0; i < Children.Count; i++)
                {
                    bottommostHeight = Math.Max(bottommostHeight, Children[i].ActualY - this.ActualY + Children[i].ActualHeight);
                }
                float maxScroll = Math.Min(0, -(bottommostHeight - this.ActualHeight));

                if (ScrolledYPosition < maxScroll)
                {
                    float backToBoundsSpeed = 8.0f;
                    float backStep = backToBoundsSpeed * deltaSeconds;
                    ScrolledYPosition += backStep;

                    if (ScrolledYPosition > 0)
                    {
                        ScrolledYPosition = 0;
                    }
                }
            }
        }

        public void ApplyScrollOffsetToChildren()
        {
            // Called at the end of input handling and on scroll property changes. Each child's
            // whole position offset is replaced, with 0 on an axis that cannot scroll.
            for (int i = 0; i < Children.Count; i++)
            {
                // A child's tap that closed this screen has unloaded its children.
                if (Children[i] == null)
                {
                    continue;
                }
                Children[i].UIRenderTransform.PositionOffsetType = RenderTransformSizingTypes.Absolute;


                // 0,0 maintains actual size position
                // 滚动时么有区分上下左右，全部公用同一个属性
                Children[i].UIRenderTransform.PositionOffset = new Vector3(
                    (HorizontalScrollEnabled) ? ScrolledXPosition : 0.0f,
                    (VerticalScrollEnabled) ? ScrolledYPosition : 0.0f,
                    0.0f);
            }
        }
    }

}
