using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Services;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Graphics;
using CaldaTra.Structures;
using CaldaTra.UI.UIRendering;

namespace CaldaTra.UI
{
    /// <summary>
    /// The stack of screens a CUIManager shows, [0] at the bottom. The top screen gets the input;
    /// every screen updates; screens are drawn from the topmost render blocker up. A screen opened
    /// with an intent is told so (TransitionedToWithIntent), and when it closes the screen below
    /// it, its opener, gets the intent back with its result (TransitionReturnedWithIntentResult).
    /// </summary>
    public class ScreenManager : BaseObject
    {
        public const string PropertyNameWidth = "ScreenManagerWidth";
        private PropertyMetadata<int> WidthMetadata;
        private Property<int> WidthProperty;
        /// <summary>
        /// The UI resolution every screen is laid out in.
        /// </summary>
        public int Width { get { return WidthProperty.Value; } set { WidthProperty.Value = value; } }

        public const string PropertyNameHeight = "ScreenManagerHeight";
        private PropertyMetadata<int> HeightMetadata;
        private Property<int> HeightProperty;
        public int Height { get { return HeightProperty.Value; } set { HeightProperty.Value = value; } }

        public const string PropertyNameCurrentTheme = "ScreenManagerCurrentTheme";
        private PropertyMetadata<ObjectHandle<UITheme>> CurrentThemeMetadata;
        private Property<ObjectHandle<UITheme>> CurrentThemeProperty;
        /// <summary>
        /// Setting the theme restyles every screen on the stack.
        /// </summary>
        public ObjectHandle<UITheme> CurrentTheme { get { return CurrentThemeProperty.Value; } set { CurrentThemeProperty.Value = value; } }

        /// <summary>
        /// The screens on the stack; the last one is the top.
        /// </summary>
        public List<ObjectHandle<UIScreen>> AllScreens { get; private set; }

        /// <summary>
        /// For each stack position, whether it was opened as a modal screen, which is unloaded
        /// when it closes.
        /// </summary>
        private readonly List<bool> screenIsModal = new List<bool>();
        private ObjectHandle<ScreenManager> selfHandle;
        private bool measureRequested;
        private bool layoutChangedSinceDraw;
        private readonly List<ScreenPressIdLocation> screenPresses = new List<ScreenPressIdLocation>();

        public ScreenManager(ISystemProvider systemProvider) : base(systemProvider)
        {
            AllScreens = new List<ObjectHandle<UIScreen>>();
        }

        public ScreenManager(int width, int height, ObjectHandle<UITheme> themeToUse, ISystemProvider systemProvider) : base(systemProvider)
        {
            AllScreens = new List<ObjectHandle<UIScreen>>();
            Width = width;
            Height = height;
            CurrentTheme = themeToUse;
        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();

            WidthMetadata = CreateProperty(PropertyNameWidth, "category", "description", true, string.Empty, 0);
            WidthProperty = GetProperty(WidthMetadata, false);
            HeightMetadata = CreateProperty(PropertyNameHeight, "category", "description", true, string.Empty, 0);
            HeightProperty = GetProperty(HeightMetadata, false);
            CurrentThemeMetadata = CreateProperty(PropertyNameCurrentTheme, "category", "description", true, string.Empty, (ObjectHandle<UITheme>)null);
            CurrentThemeProperty = GetProperty(CurrentThemeMetadata, false);

            CurrentThemeProperty.BasePropertyChanged += CurrentThemeProperty_BasePropertyChanged;
            WidthProperty.BasePropertyChanged += SizeProperty_BasePropertyChanged;
            HeightProperty.BasePropertyChanged += SizeProperty_BasePropertyChanged;
        }

        private ObjectHandle<ScreenManager> SelfHandle
        {
            get
            {
                if (selfHandle == null)
                {
                    selfHandle = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(this);
                }
                return selfHandle;
            }
        }

        private void CurrentThemeProperty_BasePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            foreach (ObjectHandle<UIScreen> screen in AllScreens)
            {
                screen.Ref.UpdateStyle(CurrentTheme, true);
            }
            RequestMeasure();
        }

        /// <summary>
        /// Screens keep the resolution they were made with, so a new resolution is handed to them.
        /// </summary>
        private void SizeProperty_BasePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            foreach (ObjectHandle<UIScreen> screen in AllScreens)
            {
                screen.Ref.AbsoluteWidth = Width;
                screen.Ref.AbsoluteHeight = Height;
            }
            RequestMeasure();
        }

        /// <summary>
        /// Asks for a measure and layout of every screen before the next draw.
        /// </summary>
        public void RequestMeasure()
        {
            measureRequested = true;
        }

        #region Screens
        /// <summary>
        /// Makes an empty screen at this manager's resolution, styled with the current theme and
        /// ready for TransitionTo; it is not on the stack yet.
        /// </summary>
        public ObjectHandle<UIScreen> ActivateNewScreen()
        {
            UIScreen screen = new UIScreen(Width, Height, systemProvider);
            PrepareScreen(screen);
            return systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(screen);
        }

        private void PrepareScreen(UIScreen screen)
        {
            screen.ScreenManager = SelfHandle;
            screen.AbsoluteWidth = Width;
            screen.AbsoluteHeight = Height;
            if (CurrentTheme != null)
            {
                screen.UpdateStyle(CurrentTheme, true);
            }
        }

        /// <summary>
        /// Puts the screen on top of the stack.
        /// </summary>
        public void TransitionTo(ObjectHandle<UIScreen> screen, Action<UIScreen, TransitionState> outgoingScreenAction = null, Action<UIScreen, TransitionState> incomingScreenAction = null)
        {
            PushScreen(screen, false, outgoingScreenAction, incomingScreenAction);
        }

        public void TransitionToWithIntent(ObjectHandle<UIScreen> screen, TransitionIntent intentObject)
        {
            TransitionToWithIntent(screen, null, null, intentObject);
        }

        /// <summary>
        /// Puts the screen on top and tells its controls the intent it was opened with.
        /// </summary>
        public void TransitionToWithIntent(ObjectHandle<UIScreen> screen, Action<UIScreen, TransitionState> outgoingScreenAction = null, Action<UIScreen, TransitionState> incomingScreenAction = null, TransitionIntent intentObject = null)
        {
            PushScreen(screen, false, outgoingScreenAction, incomingScreenAction);
            screen.Ref.TransitionedToWithIntent(intentObject, this);
        }

        /// <summary>
        /// Opens the control on a new modal screen over the current one; the screen is unloaded
        /// again when it closes. Its controls are told the intent, which may be null, and this
        /// manager.
        /// </summary>
        public void TransitionToNewScreenForControl(UIControl control, Action<UIScreen, TransitionState> outgoingScreenAction = null, Action<UIScreen, TransitionState> incomingScreenAction = null, TransitionIntent intent = null)
        {
            ObjectHandle<UIScreen> screen = ActivateNewScreen();
            screen.Ref.AddChild(control);
            PushScreen(screen, true, outgoingScreenAction, incomingScreenAction);
            screen.Ref.TransitionedToWithIntent(intent, this);
        }

        private void PushScreen(ObjectHandle<UIScreen> screen, bool isModal, Action<UIScreen, TransitionState> outgoingScreenAction, Action<UIScreen, TransitionState> incomingScreenAction)
        {
            if (AllScreens.Count > 0 && outgoingScreenAction != null)
            {
                outgoingScreenAction(AllScreens[AllScreens.Count - 1].Ref, TransitionState.TransitionAway);
            }

            PrepareScreen(screen.Ref);
            AllScreens.Add(screen);
            screenIsModal.Add(isModal);
            PlayTransitionAnimation(screen.Ref.TransitionToAnimation);

            if (incomingScreenAction != null)
            {
                incomingScreenAction(screen.Ref, TransitionState.TransitionTo);
            }
            RequestMeasure();
        }

        /// <summary>
        /// Starts a screen's enter or back animation from its beginning on the timeline service.
        /// </summary>
        private void PlayTransitionAnimation(ITimeline animation)
        {
            if (animation == null)
            {
                return;
            }
            systemProvider.GetSystem<IServiceManagerSystem>().GetService<TimelineService>().Register(animation);
            animation.Reset();
            animation.Play();
        }

        /// <summary>
        /// Closes the top screen without a result; the screen below hears a null intent.
        /// </summary>
        public void TransitionBack(Action<UIScreen, TransitionState> outgoingScreenAction = null, Action<UIScreen, TransitionState> incomingScreenAction = null, bool isModal = false)
        {
            TransitionBackReturningIntent(outgoingScreenAction, incomingScreenAction, null, isModal);
        }

        /// <summary>
        /// Closes the top screen and hands the intent, with the result the closing screen set on
        /// it, to the screen below, which opened it. resultIsError marks the result Failed. A
        /// modal screen (isModal, or opened by TransitionToNewScreenForControl) is unloaded.
        /// </summary>
        public void TransitionBackReturningIntent(Action<UIScreen, TransitionState> outgoingScreenAction = null, Action<UIScreen, TransitionState> incomingScreenAction = null, TransitionIntent intent = null, bool isModal = false, bool resultIsError = false)
        {
            if (intent != null && resultIsError)
            {
                intent.IntentResult = TransitionIntentResult.Failed;
            }

            if (AllScreens.Count == 0)
            {
                return;
            }

            int top = AllScreens.Count - 1;
            ObjectHandle<UIScreen> closing = AllScreens[top];
            bool unload = isModal || screenIsModal[top];
            AllScreens.RemoveAt(top);
            screenIsModal.RemoveAt(top);

            if (outgoingScreenAction != null)
            {
                outgoingScreenAction(closing.Ref, TransitionState.TransitionBack);
            }
            if (closing.ReferenceIsValid)
            {
                PlayTransitionAnimation(closing.Ref.TransitionBackAnimation);
            }
            if (unload && closing.ReferenceIsValid)
            {
                systemProvider.GetSystem<IAssetCacheSystem>().GentlyForceUnloadHenryGetBetterNamesForThingsFFS(closing.Ref);
            }

            if (AllScreens.Count > 0)
            {
                UIScreen returnedTo = AllScreens[AllScreens.Count - 1].Ref;
                if (incomingScreenAction != null)
                {
                    incomingScreenAction(returnedTo, TransitionState.TransitionReturn);
                }
                returnedTo.TransitionReturnedWithIntentResult(intent);
            }
            RequestMeasure();
        }

        /// <summary>
        /// Empties the stack and unloads every screen on it.
        /// </summary>
        public void RemoveScreens()
        {
            IAssetCacheSystem assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            for (int i = AllScreens.Count - 1; i >= 0; i--)
            {
                if (AllScreens[i].ReferenceIsValid)
                {
                    assetCache.GentlyForceUnloadHenryGetBetterNamesForThingsFFS(AllScreens[i].Ref);
                }
            }
            AllScreens.Clear();
            screenIsModal.Clear();
        }
        #endregion

        #region Frame
        /// <summary>
        /// Gives this frame's presses (in UI coordinates) to the top screen.
        /// </summary>
        public void HandleInput(GameTime time, List<ScreenPressIdLocation> gatheredPresses, Dictionary<int, bool> foundDirectlyStatus)
        {
            if (AllScreens.Count == 0)
            {
                return;
            }

            screenPresses.Clear();
            for (int i = 0; i < gatheredPresses.Count; i++)
            {
                ScreenPressIdLocation press = gatheredPresses[i];
                press.RelativeToRootUIPressLocation = press.RelativeToUIPressLocation;
                screenPresses.Add(press);
            }

            UIScreen topScreen = AllScreens[AllScreens.Count - 1].Ref;
            IInputSystem input = systemProvider.GetSystem<IInputSystem>();
            topScreen.HandleInput(input, screenPresses, (float)time.ElapsedGameTime.TotalSeconds, new RectangleFloat(0, 0, Width, Height), ref foundDirectlyStatus);
        }

        /// <summary>
        /// Updates every screen, bottom first, then measures and lays them out if anything asked
        /// for it.
        /// </summary>
        public void Update(GameTime time)
        {
            for (int i = 0; i < AllScreens.Count; i++)
            {
                AllScreens[i].Ref.Update(time);
            }

            if (measureRequested)
            {
                measureRequested = false;
                Vector2 size = new Vector2(Width, Height);
                for (int i = 0; i < AllScreens.Count; i++)
                {
                    UIScreen screen = AllScreens[i].Ref;
                    screen.Measure(size);
                    screen.Layout(Vector2.Zero, size);
                }
                layoutChangedSinceDraw = true;
            }
        }

        /// <summary>
        /// Adds the draw commands of the screens from the topmost render blocker up, so later
        /// screens draw over earlier ones. After a layout every control rebuilds its geometry.
        /// </summary>
        public void CalculateTextureRenderQuads(Matrix world, GameTime gameTime, ref List<DrawCommandBase> drawCommands)
        {
            int first = 0;
            for (int i = AllScreens.Count - 1; i >= 0; i--)
            {
                if (AllScreens[i].Ref.IsRenderBlocker)
                {
                    first = i;
                    break;
                }
            }

            bool force = layoutChangedSinceDraw;
            layoutChangedSinceDraw = false;
            int depth = 0;
            for (int i = first; i < AllScreens.Count; i++)
            {
                AllScreens[i].Ref.CalculateTextureRenderQuads(world, gameTime, force, ref drawCommands, ref depth);
            }
        }
        #endregion

        public override void HandleAssetUnloaded()
        {
            base.HandleAssetUnloaded();
            CurrentThemeProperty.BasePropertyChanged -= CurrentThemeProperty_BasePropertyChanged;
            WidthProperty.BasePropertyChanged -= SizeProperty_BasePropertyChanged;
            HeightProperty.BasePropertyChanged -= SizeProperty_BasePropertyChanged;
        }
    }
}
