/*
 * Shows a loading screen, with a four-frame animated image, while a
 * NotifyingRecursiveProgressBarModel runs a method. In fullscreen mode it also binds a message and
 * a list of task layers to the model. Each layer shows a task name above a horizontal strip of
 * bars, one per child task, with widths bound to the child data. Compact mode instead shows a
 * fixed message in a smaller panel. The static helpers create the model, attach it as DataContext
 * and transition to the popup with a new intent.
 */
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets.Containers;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using CaldaTra.Engine.ContentTypes;
using System;
using System.Threading.Tasks;

namespace CaldaTra.UI.Widgets.Complex
{
    public class NotifyingRecursiveProgressBarPopup : UIControl
    {
        private SpriteImagePanel loadingImage = null;
        /// <summary>
        /// Animation frames in display order; Update cycles through indices 0 to 3, so the list
        /// needs four entries.
        /// </summary>
        private List<ObjectHandle<SpriteImage>> textureList = null;
        /// <summary>
        /// Accumulated milliseconds since the popup first updated.
        /// </summary>
        private double timePassed = 0;
        private int currentTextureIndex = 0;
        /// <summary>
        /// Value of timePassed at the last frame change.
        /// </summary>
        private double lastChangeTime = 0;
        private TextBlock loadingMessage = null;
        /// <summary>
        /// Read only by CreateUI, so it decides the layout once, during construction.
        /// </summary>
        private bool fullscreen = false;

        public NotifyingRecursiveProgressBarPopup(ISystemProvider systemProvider, bool fullscreen = true)
            : base(systemProvider) 
        {
            var runOneHandle = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("sci_run_1");
            var runTwoHandle = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("sci_run_2");
            var runThreeHandle = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("sci_run_3");
            var runFourHandle = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("sci_run_4");
            textureList = new List<ObjectHandle<SpriteImage>>() { runOneHandle, runTwoHandle, runThreeHandle, runFourHandle };
            // Must be set before CreateUI, which reads it.
            this.fullscreen = fullscreen;
            CreateUI();
        }

        private void CreateUI() 
        {
            this.UIStyleVariant = 1;

            
            // Compact mode: a darker background and a panel with a fixed message instead of the
            // bound one.
            if (!fullscreen) 
            {
                UIStyleVariant = 4;
                var theFocusPanel = new UIControl(systemProvider);
                theFocusPanel.UIStyleVariant = 1;
                theFocusPanel.X = 0.25f;
                theFocusPanel.Y = 0.05f;
                theFocusPanel.Height = 0.35f;
                theFocusPanel.Width = 0.5f;
                this.BackgroundSkinColor = new Color(80, 80, 80);
                AddChild(theFocusPanel);

                var messageBlock = new TextBlock(systemProvider);
                messageBlock.Text = "doing things..";
                messageBlock.TextHorizontalJustification = HorizontalAlignment.Center;
                messageBlock.TextVerticalJustfication = VerticalAlignment.Center;
                messageBlock.Y = 0.3f;
                theFocusPanel.AddChild(messageBlock);
            }

            // Starts on textureList[0]; the image appears in both modes.
            loadingImage = new SpriteImagePanel(textureList[currentTextureIndex], systemProvider);
            loadingImage.X = 0.45f;
            loadingImage.Y = 0.1f;
            loadingImage.Height = 0.15f;
            // Width is relative to height, so with both set to 0.15 the image is as wide as it is
            // tall.
            loadingImage.WidthType = DimensionType.RelativeToHeight;
            loadingImage.Width = 0.15f;
            AddChild(loadingImage);


            // Only fullscreen mode creates loadingMessage, so it stays null in compact mode.
            if (fullscreen) 
            {
                loadingMessage = new TextBlock(systemProvider);
                loadingMessage.X = 0.1f;
                loadingMessage.Y = 0.4f;
                loadingMessage.Width = 0.6f;
                loadingMessage.AllowWordWrap = true;
                loadingMessage.AddBinding(new DataBinding("UITextBlockText", "CurrentLoadMessage", systemProvider));
                AddChild(loadingMessage);

                var stk = new StackPanel(systemProvider);
                stk.Direction = StackPanelDirection.Vertical;
                stk.Y = 0.7f;
                // Each item in FirstLayerOfTasks becomes a TaskLayerControl.
                stk.ItemsSourceTemplate = new TaskLayerControlSourceGenerator(systemProvider);
                stk.AddBinding(new DataBinding(PropertyNameItemsSource, "FirstLayerOfTasks", systemProvider));
                stk.HeightType = DimensionType.Auto;
                AddChild(stk);
            }
        }

        public override void Update(GameTime time)
        {
            base.Update(time);
            // Adds the Milliseconds component of the elapsed frame time, an int from 0 to 999.
            timePassed += time.ElapsedGameTime.Milliseconds;

            // Changes frame once at least 100 ms have passed since the last change; with 16 ms
            // frames it switches at 112, then at 224, and so on.
            if (timePassed >= lastChangeTime + 100)
            {
                lastChangeTime = timePassed;
                // Shows the current index before advancing it, so the first change shows frame 0
                // again before moving on to 1.
                loadingImage.SpriteImage = textureList[currentTextureIndex];

                this.currentTextureIndex++;
                // Wraps back to 0 after the fourth frame.
                if (currentTextureIndex > 3)
                {
                    currentTextureIndex = 0;
                }
            }
        }

        /// <summary>
        /// Shortcut with no intent source value and the fullscreen layout.
        /// </summary>
        public static void ConstructAndTransitionToAsyncTaskReportingPopup(int intentTransitionCode, Func<ITaskReportingContext, Task> initialMethodToRun , ScreenManager screenManager, ISystemProvider systemProvider) 
        {
            ConstructAndTransitionToAsyncTaskReportingPopup(intentTransitionCode, null ,initialMethodToRun, screenManager, systemProvider, true);
        }

        public static void ConstructAndTransitionToAsyncTaskReportingPopup(int intentTransitionCode, object intentSourceValue, Func<ITaskReportingContext, Task> initialMethodToRun, ScreenManager screenManager, ISystemProvider systemProvider, bool fullscreen = true)
        {
            // The model gets the screen manager and the method; the popup only displays the
            // model's data through its bindings.
            var model = new NotifyingRecursiveProgressBarModel(screenManager, initialMethodToRun, systemProvider);
            var popup = new NotifyingRecursiveProgressBarPopup(systemProvider, fullscreen);
            popup.DataContext = model;

            var transitionIntent = new TransitionIntent(intentTransitionCode, intentSourceValue);

            screenManager.TransitionToNewScreenForControl(popup, null, null, transitionIntent);
        }

        /// <summary>
        /// One row for a task: its name, with a strip of bars for its ChildTasks.
        /// </summary>
        public class TaskLayerControl : UIControl 
        {
            public TaskLayerControl(ISystemProvider systemProvider):base(systemProvider) 
            {
                CreateUI();
            }

            private void CreateUI() 
            {
                var taskName = new TextBlock(systemProvider);
                taskName.AddBinding(new DataBinding("UITextBlockText", "TaskName", systemProvider));
                taskName.Height = 0.15f;
                taskName.Y = 0.55f;
                this.AddChild(taskName);

                var childTasksControl = new StackPanel(systemProvider);
                childTasksControl.Direction = StackPanelDirection.Horizontal;
                childTasksControl.Height = 0.2f;
                childTasksControl.Y = 0.2f;
                childTasksControl.X = 0.1f;
                childTasksControl.Width = 0.8f;
                childTasksControl.AddBinding(new DataBinding(PropertyNameItemsSource, "ChildTasks", systemProvider));
                childTasksControl.ItemsSourceTemplate = new SimpleTaskControlSourceGenerator(systemProvider);
                this.AddChild(childTasksControl);
            }
        }

        /// <summary>
        /// Ignores the data item, so every entry in the layer list gets a TaskLayerControl 0.4
        /// high.
        /// </summary>
        public class TaskLayerControlSourceGenerator : IUITemplateSelector
        {
            private ISystemProvider systemProvider;
            public TaskLayerControlSourceGenerator(ISystemProvider systemProvider)
            {
                this.systemProvider = systemProvider;
            }

            public UIControl ConstructForData(object dataContext, UIControl parent)
            {
                var res = new TaskLayerControl(systemProvider);
                res.Height = 0.4f;
                return res;
            }
        }

        /// <summary>
        /// Makes one bar per child task; its width follows StackWidth on the child data, while its
        /// height and colour are fixed.
        /// </summary>
        public class SimpleTaskControlSourceGenerator : IUITemplateSelector
        {
            private ISystemProvider systemProvider;
            public SimpleTaskControlSourceGenerator(ISystemProvider systemProvider)
            {
                this.systemProvider = systemProvider;
            }

            public UIControl ConstructForData(object dataContext, UIControl parent)
            {
                var res = new UIControl(systemProvider);
                res.AddBinding(new DataBinding("UIWidth", "StackWidth", systemProvider));
                res.Height = 0.9f;
                res.Y = 0.05f;
                res.UIStyleVariant = 1;
                res.BackgroundSkinColor = new Color(67, 76, 109);
                return res;
            }
        }
    }
}
