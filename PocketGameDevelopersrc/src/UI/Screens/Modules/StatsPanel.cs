/*
 * Builds the stats screen: a centered "Stats" title above a vertically scrolling area that holds a
 * stack panel. The stack panel binds its "ItemsSource" to "Stats" and uses this panel as its item
 * template, so ConstructForData builds one row per stat entry. Each row is a horizontal stack of
 * two text blocks whose text is bound to the item's "Name" and "Stat". The model constructor
 * stores the view model and the asset cache and builds all children; the other constructor builds
 * nothing.
 */
using Newtonsoft.Json;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using CaldaTra.Engine;
using PocketGameDeveloper.src.UI.Screens.Modules.Stats;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    class StatsPanel : UIControl, IUITemplateSelector
    {
        StatsVM model;
        IAssetCacheSystem assetCache;
        Button loginButton;

        /// <summary>
        /// This overload adds no children and leaves model, assetCache and loginButton unset, so
        /// the panel stays empty.
        /// </summary>
        public StatsPanel(ISystemProvider systemProvider) : base(systemProvider)
        {

        }

        public StatsPanel(StatsVM model, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.model = model;
            this.assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            // Every visible part hangs under this one container, which is the panel's only direct
            // child.
            UIControl container = new UIControl(systemProvider);
            this.AddChild(container);

            TextBlock title = new TextBlock(systemProvider);
            title.Y = 0.01f;
            title.Text = "Stats";
            title.TextHorizontalJustification = HorizontalAlignment.Center;
            container.AddChild(title);

            ScrollPanel panelScrollView = new ScrollPanel(systemProvider);
            panelScrollView.VerticalScrollEnabled = true;

            panelScrollView.X = 0.1f;
            panelScrollView.Y = 0.2f;
            panelScrollView.Width = 0.8f;
            panelScrollView.Height = 0.85f;

            container.AddChild(panelScrollView);

            StackPanel panel = new StackPanel(systemProvider);
            panel.HeightType = DimensionType.Static;
            panel.StackSpacing = 0.01f;
            panel.Direction = StackPanelDirection.Vertical;
            // The binding path "Stats" matches the property on StatsVM that raises a change
            // notification when it is replaced.
            panel.AddBinding(new DataBinding("ItemsSource", "Stats", systemProvider));
            // Passing this makes the stack panel call ConstructForData to build the control for
            // each entry of the bound list.
            panel.ItemsSourceTemplate = this;

            panelScrollView.AddChild(panel);
        }

        /// <summary>
        /// dataContext and parent are not read here; each row gets its text only through its "Name"
        /// and "Stat" bindings, and a new row is built on every call.
        /// </summary>
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            var control = new StackPanel(systemProvider);
            control.Direction = StackPanelDirection.Horizontal;
            control.StackSpacing = 0.1f;
            control.Height = 0.1f;
            control.UIStyleVariant = 5;

            var label = new TextBlock(systemProvider);
            label.AddBinding(new DataBinding("UITextBlockText", "Name", systemProvider));
            // The label takes half the row width and the value a fifth, with 0.1f spacing set on
            // the row between them.
            label.Width = 0.5f;
            label.X = 0.1f;
            label.TextVerticalJustfication = VerticalAlignment.Middle;
            control.AddChild(label);

            var stat = new TextBlock(systemProvider);
            stat.Width = 0.2f;
            stat.TextVerticalJustfication = VerticalAlignment.Middle;
            stat.AddBinding(new DataBinding("UITextBlockText", "Stat", systemProvider));
            control.AddChild(stat);

            return control;
        }
    }
}
