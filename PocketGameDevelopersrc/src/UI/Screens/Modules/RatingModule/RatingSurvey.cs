/*
 * Builds a full-screen rating survey: a row of star buttons, a prompt, a vertical list of
 * selectable reasons, and submit and exit buttons. The reasons list takes its items from a
 * "Categories" binding, and the survey acts as its own template selector, producing one
 * SurveyOptionButton per item. Each row binds its checkmark and text to OptionValue and
 * OptionDescription and routes its click by name to HandleClick, all of which
 * SurveyOptionButtonViewModel provides. Clicking a row flips OptionValue, whose change
 * notification shows or hides that row's checkmark.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Web;

namespace PocketGameDeveloper.src.UI.Screens.Modules.RatingModule
{
    /// <summary>
    /// Implements IUITemplateSelector so the reasons panel can call ConstructForData to build a
    /// control for each of its items.
    /// </summary>
    class RatingSurvey : UIControl, IUITemplateSelector
    {
        public RatingSurvey(int starNumber, ISystemProvider systemProvider) : base(systemProvider)
        {
            UIStyleVariant = 2;
            BackgroundSkinColor = new Color(57, 65, 75);
            // Layout values here are in 0-1 units, so a 0.99 size at a 0.0025 offset leaves a thin
            // border around the survey.
            Width = 0.99f;
            Height = 0.99f;
            X = 0.0025f;
            Y = 0.0025f;

            #region controls setup

            var starContainer = new StackPanel(systemProvider);
            starContainer.Direction = StackPanelDirection.Horizontal;
            // X 0.3 plus width 0.4 ends at 0.7, leaving 0.3 on each side, so the star row is
            // centred.
            starContainer.X = 0.3f;
            starContainer.Width = 0.4f;
            starContainer.Height = 0.1f;
            AddChild(starContainer);

            // One star per starNumber; zero or a negative count leaves the row empty.
            for (int i = 0; i < starNumber; i++)
            {
                var star = new StarRatingButton(systemProvider, false);
                starContainer.AddChild(star);
            }

            var description = new TextBlock(systemProvider);
            description.AllowWordWrap = true;
            description.Y = 0.1f;
            description.X = 0.05f;
            description.Width = 0.9f;
            description.TextVerticalJustfication = VerticalAlignment.top;
            description.Text = "What are the biggest reason for that rating? Select the ones below that apply most to your experience. You are allowed to select them all, but it is less helpful. To be honest, I would probably select them all. It's real bad.";
            AddChild(description);

            var checkForBest = new StackPanel(systemProvider)
            {
                Direction = StackPanelDirection.Vertical,
                Height = 0.7f,
                Y = 0.325f,
                X = 0.1f,
            };
            // The panel's items come from the Categories value of the data context rather than
            // being added here.
            checkForBest.AddBinding(new DataBinding("ItemsSource", "Categories", systemProvider));
            // Passing this makes the panel call ConstructForData below for each item in
            // Categories.
            checkForBest.ItemsSourceTemplate = this;
            AddChild(checkForBest);

            var submitButton = new Button(systemProvider)
            {
                X = 0.85f,
                Y = 0.85f,
                Width = 0.15f,
                Height = 0.15f,
                UIStyleVariant = 3,
            };
            // The click is routed by name to a handler called sendToServer instead of being wired
            // to a C# event.
            submitButton.AddEventBinding(new SimpleEventBinding("sendToServer", "ButtonClicked", systemProvider));
            AddChild(submitButton);

            #region submit text

            var submitText = new TextBlock(systemProvider);
            submitText.Text = "Submit";
            submitText.TextHorizontalJustification = HorizontalAlignment.right;
            submitText.TextVerticalJustfication = VerticalAlignment.middle;

            submitButton.AddChild(submitText);

            #endregion

            #region exit button

            var exitButton = new ExitButton(systemProvider);
            AddChild(exitButton);

            #endregion

            #endregion
        }

        /// <summary>
        /// Ignores dataContext and parent and always returns a fresh row; what the row shows comes
        /// entirely from the bindings inside SurveyOptionButton.
        /// </summary>
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            return new SurveyOptionButton(systemProvider);
        }
    }

    /// <summary>
    /// One selectable row of the reasons list: a clickable box holding a drag-handle icon and a
    /// checkmark, followed by the reason's text.
    /// </summary>
    class SurveyOptionButton : UIControl
    {
        IAssetCacheSystem assetCache;

        public SurveyOptionButton(ISystemProvider systemProvider) : base(systemProvider)
        {
            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            Height = 0.15f;

            var container = new StackPanel(systemProvider)
            {
                Direction = StackPanelDirection.Horizontal,
            };
            AddChild(container);

                // The clickable part takes a quarter of the row; the text takes 0.65.
                var innerContainer = new Button(systemProvider)
                {
                    Width = 0.25f
                };
                // Routed by name, so the item bound to this row must expose HandleClick, as
                // SurveyOptionButtonViewModel does.
                innerContainer.AddEventBinding(new SimpleEventBinding("HandleClick", "ButtonClicked", systemProvider));
                container.AddChild(innerContainer);

                    var dragIcon = assetCache.LoadAssetBySpecialName<SpriteImage>("icon_dragHandle");

                    var dragHandle = new SpriteImagePanel(dragIcon, systemProvider)
                    {
                        IsVisible = true,
                        Height = 0.8f,
                        Y = 0.1f,
                        WidthType = DimensionType.aspect,
                        Width = 0.8f,
                    };
                    innerContainer.AddChild(dragHandle);

                        var checkImage = assetCache.LoadAssetBySpecialName<SpriteImage>("default_checkmark");

                        var checkBox = new SpriteImagePanel(checkImage, systemProvider)
                        {
                            Width = 0.8f,
                            Height = 0.8f,
                            X = 0.1f,
                            Y = 0.1f,
                        };
                        // The checkmark is visible only while the item's OptionValue is true.
                        checkBox.AddBinding(new DataBinding("UIIsVisible", "OptionValue", systemProvider));
                        checkBox.ImageColor = Color.White;
                        dragHandle.AddChild(checkBox);

                    var option = new TextBlock(systemProvider);
                    option.AddBinding(new DataBinding("UITextBlockText", "OptionDescription", systemProvider));
                    option.Width = 0.65f;
                    // The negative offset pulls the text 0.1 to the left, toward the clickable
                    // box.
                    option.X = -0.1f;

                    option.TextVerticalJustfication = VerticalAlignment.middle;
                    option.TextColor = Color.White;
                    option.AllowWordWrap = true;
                    container.AddChild(option);
        }
    }

    /// <summary>
    /// State for one survey reason; every setter raises a change notification under its own
    /// property name, even when the value is unchanged, so bound controls refresh.
    /// </summary>
    public class SurveyOptionButtonViewModel : BasePropertyChangeNotifier
    {
        string optionName;
        public string OptionName
        {
            get { return optionName; }
            set
            {
                optionName = value;
                NotifyPropertyChange("OptionName");
            }
        }

        string optionDescription;
        public string OptionDescription
        {
            get { return optionDescription; }
            set
            {
                optionDescription = value;
                NotifyPropertyChange("OptionDescription");
            }
        }

        bool optionValue;
        public bool OptionValue
        {
            get { return optionValue; }
            set
            {
                optionValue = value;
                NotifyPropertyChange("OptionValue");
            }
        }

        /// <summary>
        /// OptionValue is not set here, so each option starts unselected (false).
        /// </summary>
        public SurveyOptionButtonViewModel(string description, string name, ISystemProvider systemProvider)
        {
            OptionDescription = description;
            OptionName = name;
        }

        /// <summary>
        /// Flips the selection; because the setter notifies, the row's checkmark appears or
        /// disappears right away.
        /// </summary>
        public void HandleClick(object sender, EventArgs e)
        {
            if (OptionValue)
                OptionValue = false;
            else
                OptionValue = true;
        }
    }
}
