/*
 * Holds the state of a file browser: the root directory model, the file-ending filter, the browser
 * and selection modes, and the lists of selected files and directories. Its constructor fixes the
 * modes and filter before it builds the root directory, because the directory models read them
 * while they enumerate. Item models call FileItemSelected, DirectoryItemSelected and the deselect
 * methods from their click handlers. Those methods keep each item's IsSelected flag and its
 * membership in the selected lists in step.
 */
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using CaldaTra.Structures;
using System.Collections.Generic;

namespace CaldaTra.UI.Widgets.Complex {
    public class FileBrowserModel : BasePropertyChangeNotifier {
        /// <summary>
        /// Traditional shows a tree that expands on click. FlatFiltered lists every matching file
        /// under the root at one level, with no expansion.
        /// </summary>
        public enum FileBrowserMode {
            Traditional,
            FlatFiltered,
            // Picking a file of one type to import lists the matching files.
            Import = FlatFiltered,
        }

        public enum FileBrowserSelectionMode {
            Files,
            Directories
        }

        string fileEndingFilterString;
        public string FileEndingFilterString {
            get { return fileEndingFilterString; }
            set { fileEndingFilterString = value; NotifyPropertyChange("FileEndingFilterString"); }
        }

        FileBrowserFileDirectoryModel rootDirectory;
        public FileBrowserFileDirectoryModel RootDirectory {
            get { return rootDirectory; }
            set { rootDirectory = value; NotifyPropertyChange("RootDirectory"); }
        }

        NotifyingList<FileBrowserFileItemModel> selectedFiles;
        public NotifyingList<FileBrowserFileItemModel> SelectedFiles {
            get { return selectedFiles; }
            set { selectedFiles = value; NotifyPropertyChange("SelectedFiles"); }
        }

        NotifyingList<FileBrowserFileDirectoryModel> selectedDirectories;
        public NotifyingList<FileBrowserFileDirectoryModel> SelectedDirectories {
            get { return selectedDirectories; }
            set { selectedDirectories = value; NotifyPropertyChange("SelectedDirectories"); }
        }

        bool allowMultiSelect;
        public FileBrowserMode BrowserMode { get; private set; }
        public FileBrowserSelectionMode SelectionMode { get; private set; }

        public FileBrowserModel(string rootPath, bool allowMultiSelect, string fileEndingFilterString, FileBrowserMode browserMode, ISystemProvider systemProvider) : this(rootPath, allowMultiSelect, fileEndingFilterString, browserMode, FileBrowserSelectionMode.Files, systemProvider) {

        }

        public FileBrowserModel(string rootPath, bool allowMultiSelect, string fileEndingFilterString, FileBrowserMode browserMode, FileBrowserSelectionMode selectionMode, ISystemProvider systemProvider) {
            // Null or whitespace becomes the empty string, which matches every file. The filter is
            // lowercased because fileMatchesPattern compares it with the lowercased path.
            this.fileEndingFilterString = string.IsNullOrWhiteSpace(fileEndingFilterString) ? string.Empty : fileEndingFilterString.ToLowerInvariant();
            this.allowMultiSelect = allowMultiSelect;
            this.BrowserMode = browserMode;
            this.SelectionMode = selectionMode;
            // BrowserMode, SelectionMode and the filter must already be set at this point, since
            // the directory model's constructor reads them and, in FlatFiltered mode, scans the
            // whole tree.
            this.rootDirectory = new FileBrowserFileDirectoryModel(rootPath, systemProvider, this);

            this.selectedFiles = new NotifyingList<FileBrowserFileItemModel>();
            this.selectedDirectories = new NotifyingList<FileBrowserFileDirectoryModel>();
            // In FlatFiltered mode this call does nothing, because the root's contents were
            // already filled by its constructor and it cannot expand.
            this.rootDirectory.Expand();
        }

        /// <summary>
        /// In single-select mode, every earlier selection is cleared and unflagged, so
        /// SelectedFiles holds just the new item. In multi-select mode the item is appended.
        /// </summary>
        public void FileItemSelected(FileBrowserFileItemModel selectedItem) {
            if (allowMultiSelect) {
                selectedItem.IsSelected = true;
                selectedFiles.Add(selectedItem);
            } else {
                if (selectedFiles.Count == 0) {
                    selectedItem.IsSelected = true;
                    selectedFiles.Add(selectedItem);
                } else {
                    for (int i = 0; i < selectedFiles.Count; i++) {
                        selectedFiles[i].IsSelected = false;
                    }

                    selectedFiles.Clear();
                    selectedItem.IsSelected = true;
                    selectedFiles.Add(selectedItem);
                }
            }
        }

        /// <summary>
        /// Same rule as FileItemSelected, applied to SelectedDirectories.
        /// </summary>
        public void DirectoryItemSelected(FileBrowserFileDirectoryModel selectedItem) {
            if (allowMultiSelect) {
                selectedItem.IsSelected = true;
                selectedDirectories.Add(selectedItem);
            } else {
                if (selectedDirectories.Count == 0) {
                    selectedItem.IsSelected = true;
                    selectedDirectories.Add(selectedItem);
                } else {
                    for (int i = 0; i < selectedDirectories.Count; i++) {
                        selectedDirectories[i].IsSelected = false;
                    }

                    selectedDirectories.Clear();
                    selectedItem.IsSelected = true;
                    selectedDirectories.Add(selectedItem);
                }
            }
        }

        /// <summary>
        /// Clears each item's flag, then removes the whole batch from SelectedFiles. Collapse
        /// passes in every selected file under the directory it closes.
        /// </summary>
        public void FileItemsDeselected(List<FileBrowserFileItemModel> deselectedItems) {
            for (int i = 0; i < deselectedItems.Count; i++) {
                FileBrowserFileItemModel item = deselectedItems[i];
                item.IsSelected = false;
            }

            this.SelectedFiles.RemoveCollection(deselectedItems);
        }

        public void DirectoryItemsDeselected(List<FileBrowserFileDirectoryModel> deselectedItems) {
            for (int i = 0; i < deselectedItems.Count; i++) {
                FileBrowserFileDirectoryModel item = deselectedItems[i];
                item.IsSelected = false;
            }

            this.selectedDirectories.RemoveCollection(deselectedItems);
        }
    }
}
