/*
 * Shows a directory tree for choosing folders or files and returns the choice to the opening
 * screen through the transition intent. FileBrowser reads a FileBrowserModel from its DataContext.
 * The root directory feeds one FileBrowserDirectoryItem, which acts as its own template selector:
 * nested folders build further directory items, and files build FileBrowserFileItem buttons.
 * Selection is shown through style variant bindings. The OK button returns Success with the full
 * paths of the selected directories or files, depending on the model's selection mode, and the
 * exit button returns Canceled. Both handlers use the intent stored in TransitionedToWithIntent.
 */
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets.Containers;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace CaldaTra.UI.Widgets.Complex
{
    public class FileBrowser : UIControl
    {
        /// <summary>
        /// Normal and pressed exit icons; the exit button handlers swap between them.
        /// </summary>
        ObjectHandle<SpriteImage> exitTexture = null;
        ObjectHandle<SpriteImage> exitTexturePressed = null;
        /// <summary>
        /// Intent from the transition; the OK and exit handlers fill it in and send it back.
        /// </summary>
        TransitionIntent sourceIntent = null;
        TextBlock promptText = null;
        TextBlock okText = null;

        public override void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            base.TransitionedToWithIntent(intent, screenManager);
            this.sourceIntent = intent;

            var model = this.DataContext as FileBrowserModel;
            // Without a FileBrowserModel, the default import texts set in CreateUI stay.
            if (model == null) 
            {
                return;
            }

            // Directory mode changes both the prompt and the OK label; any other mode gets the
            // import wording.
            if (model.SelectionMode == FileBrowserModel.FileBrowserSelectionMode.Directories)
            {
                this.promptText.Text = "Tap a folder to select it.";
                this.okText.Text = "Select Folder";
            }
            else
            {
                this.promptText.Text = "Pick a game to import. After importing, it will be in the Make Games section.";
                this.okText.Text = "Import";
            }
        }

        public FileBrowser(ISystemProvider systemProvider) : base(systemProvider)
        {
            CreateUI();
        }

        private void CreateUI() 
        {
            // Single root item: its DataContext is bound to the model's RootDirectory, and it
            // builds the rest of the tree from there.
            var fileItemTemplate = new FileBrowserDirectoryItem(systemProvider);

            var assetSystem = systemProvider.GetSystem<IAssetCacheSystem>();

            fileItemTemplate.AddBinding(new DataBinding(PropertyNameDataContext, "RootDirectory", systemProvider));


            this.UIStyleVariant = 1;
            this.BackgroundSkinColor = new Color(200, 200, 200);

            var fileListPanel = new ScrollPanel(systemProvider);
            fileListPanel.VerticalScrollEnabled = true;
            fileListPanel.AddChild(fileItemTemplate);
            this.AddChild(fileListPanel);


            this.promptText = new TextBlock(systemProvider);
            this.promptText.Text = "Pick a game to import. After importing, it will be in the Make Games section.";
            this.promptText.X = 0.65f;
            this.promptText.Y = 0.2f;
            this.promptText.Width = 0.3f;
            this.promptText.Height = 0.4f;
            this.promptText.AllowWordWrap = true;
            this.AddChild(promptText);

            var button = new Button(systemProvider);
            button.X = 0.02f;
            button.HorizontalAlignment = HorizontalAlignment.Right;
            button.Y = 0.02f;
            button.Height = 0.15f;
            button.Width = 0.075f;
            button.ButtonClicked += ExitButton_ButtonClicked;
            button.ButtonPressed += ExitButton_ButtonPressed;
            this.AddChild(button);

            // Kept in fields so the pressed and clicked handlers can swap the icon.
            this.exitTexture = assetSystem.LoadAssetBySpecialName<SpriteImage>("navTool_exit");
            this.exitTexturePressed = assetSystem.LoadAssetBySpecialName<SpriteImage>("navTool_exit_pressed");

            // The icon must stay the button's first child, because both exit handlers read
            // Children[0] as a SpriteImagePanel.
            var btnImage = new SpriteImagePanel(this.exitTexture, systemProvider);
            btnImage.X = 0.2f;
            btnImage.Y = 0.2f;
            btnImage.Width = 0.6f;
            btnImage.Height = 0.6f;
            button.AddChild(btnImage);

            var okButton = new Button(systemProvider);
            okButton.X = 0.75f;
            okButton.Width = 0.2f;
            okButton.Y = 0.7f;
            okButton.Height = 0.2f;
            okButton.UIStyleVariant = 3;
            okButton.ButtonClicked += OkButton_ButtonClicked;
            this.AddChild(okButton);

            // Kept in a field so TransitionedToWithIntent can relabel the button by selection
            // mode.
            this.okText = new TextBlock(systemProvider);
            this.okText.HorizontalAlignment = HorizontalAlignment.Center;
            this.okText.VerticalAlignment = VerticalAlignment.Center;
            this.okText.Text = "Import";
            okButton.AddChild(this.okText);
        }

        private void OkButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            // Success is set before the mode check, so both branches return it.
            this.sourceIntent.IntentResult = TransitionIntentResult.Success;
            // The cast expects the DataContext to be a FileBrowserModel, unlike
            // TransitionedToWithIntent, which accepts other values.
            var thing = (FileBrowserModel)this.DataContext;
            if (thing.SelectionMode == FileBrowserModel.FileBrowserSelectionMode.Directories) 
            {
                //for folder selection, what stays is a list of strings
                var directories = new List<string>();
                // Only FullPath strings are returned, not the directory models; an empty selection
                // still returns Success with an empty list.
                for (int i = 0; i < thing.SelectedDirectories.Count; i++)
                {
                    var x = thing.SelectedDirectories[i].FullPath;
                    directories.Add(x);
                }
                this.sourceIntent.ResultValue = directories;
                this.ScreenManager.Ref.TransitionBackReturningIntent(null, null, this.sourceIntent, true);
            }
            else
            {
                // Any mode other than Directories returns the selected file paths in the same way.
                var filePaths = new List<string>();
                for (int i = 0; i < thing.SelectedFiles.Count; i++)
                {
                    var x = thing.SelectedFiles[i].FullPath;
                    filePaths.Add(x);
                }
                this.sourceIntent.ResultValue = filePaths;
                this.ScreenManager.Ref.TransitionBackReturningIntent(null, null, this.sourceIntent, true);
            }
        }

        /// <summary>
        /// While the button is pressed, the icon grows to fill the whole button and shows the
        /// pressed texture.
        /// </summary>
        private void ExitButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            var btn = (Button)sender;
            var btnImage = (SpriteImagePanel)btn.Children[0];
            btnImage.X = 0;
            btnImage.Y = 0;
            btnImage.Width = 1;
            btnImage.Height = 1;
            btnImage.SpriteImage = this.exitTexturePressed;
        }

        /// <summary>
        /// Puts back the normal texture, then returns Canceled without setting a result value.
        /// </summary>
        private void ExitButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            var btn = (Button)sender;
            var btnImage = (SpriteImagePanel)btn.Children[0];
            btnImage.SpriteImage = this.exitTexture;

            this.sourceIntent.IntentResult = TransitionIntentResult.Canceled;
            this.ScreenManager.Ref.TransitionBackReturningIntent(null, null, this.sourceIntent, true);
        }
    }

    /// <summary>
    /// Button for one file in the tree; FileBrowserDirectoryItem.ConstructForData creates it for
    /// file models.
    /// </summary>
    public class FileBrowserFileItem : Button
    {
        public FileBrowserFileItem(ISystemProvider systemProvider) : base(systemProvider) 
        {
            CreateUI();
        }

        private void CreateUI() 
        {
            this.UIStyleVariant = 1;
            // Clicks are routed through an event binding between MouseClick_Handler and
            // ButtonClicked, so this class holds no click logic.
            this.AddEventBinding(new SimpleEventBinding("MouseClick_Handler", "ButtonClicked", systemProvider));
            // IsSelected drives UIStyleVariant: through the converter below, true gives 1 and
            // false gives 3.
            DataBinding selectionBinding = new DataBinding(PropertyNameUIStyleVariant, "IsSelected", systemProvider);
            selectionBinding.DataConverter = new BoolToSelectedColorConverter();
            this.AddBinding(selectionBinding);

            var txt = new TextBlock(systemProvider);
            // Label text comes from FileNameWithExtension on the bound data.
            txt.AddBinding(new DataBinding("UITextBlockText", "FileNameWithExtension", systemProvider));
            txt.HorizontalAlignment = HorizontalAlignment.Center;
            txt.X = 0.05f;
            this.AddChild(txt);
            this.Height = 0.1f;
            this.Width = 0.6f;
        }

        /// <summary>
        /// One-way converter: any non-bool source, including null, throws NotSupportedException,
        /// and converting back always throws.
        /// </summary>
        private class BoolToSelectedColorConverter : CaldaTra.Engine.Binding.Converters.IDataConverter
        {
            public object ConvertFromSourceToTarget(object source)
            {
                if (source is bool)
                {
                    if ((bool)source == true)
                    {
                        return 1;
                    }
                    else
                    {
                        return 3;
                    }
                }

                throw new NotSupportedException("Type " + source?.ToString());
            }

            public object ConvertFromTargetBackToSource(object target)
            {
                throw new NotSupportedException();
            }
        }
    }

    /// <summary>
    /// Shows one directory as a header button followed by an indented list of its contents, and
    /// chooses the control for each content item itself.
    /// </summary>
    public class FileBrowserDirectoryItem : StackPanel, IUITemplateSelector
    {
        public FileBrowserDirectoryItem(ISystemProvider systemProvider) : base(systemProvider)
        {
            CreateUI();
        }

        private void CreateUI()
        {
            this.Direction = StackPanelDirection.Vertical;
            this.HeightType = DimensionType.Auto;

            var header = new Button(systemProvider);
            header.Height = 0.15f;
            header.Width = 0.6f;
            header.AddEventBinding(new SimpleEventBinding("MouseClick_Handler", "ButtonClicked", systemProvider));
            header.UIStyleVariant = 3;

            var selectionBinding = new DataBinding(PropertyNameUIStyleVariant, "IsSelected", systemProvider);
            // Built with 1 and 3, the same two variants that the file item's converter returns.
            selectionBinding.DataConverter = new CaldaTra.Engine.Binding.Converters.BoolToIntConverter(1,3);
            header.AddBinding(selectionBinding);

            var txt = new TextBlock(systemProvider);
            txt.AddBinding(new DataBinding("UITextBlockText", "DirectoryName", systemProvider));
            header.AddChild(txt);

            this.AddChild(header);

            var stk = new StackPanel(systemProvider);
            stk.HeightType = DimensionType.Auto;
            stk.Direction = StackPanelDirection.Vertical;
            // Children come from ExpandedContents. With this item as template selector, each
            // nested directory creates its own FileBrowserDirectoryItem, which in turn selects for
            // its own children, so the tree is built one level at a time.
            stk.AddBinding(new DataBinding(PropertyNameItemsSource, "ExpandedContents", systemProvider));
            stk.ItemsSourceTemplate = this;
            stk.PaddingType = PaddingMarginType.Relative;
            // Relative left padding indents each nesting level a little further than its parent.
            stk.Padding = new Vector4(.03f, 0, 0, 0);

            this.AddChild(stk);
        }

        /// <summary>
        /// File models get a FileBrowserFileItem and directory models a new
        /// FileBrowserDirectoryItem; any other data, including null, throws NotSupportedException.
        /// The parent argument is not used.
        /// </summary>
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            var d1 = dataContext as FileBrowserFileItemModel;
            if (d1 != null)
            {
                return new FileBrowserFileItem(systemProvider);
            }
            var d2 = dataContext as FileBrowserFileDirectoryModel;
            if (d2 != null)
            {
                return new FileBrowserDirectoryItem(systemProvider);
            }

            throw new NotSupportedException("?!?!?!");
        }
    }
}
