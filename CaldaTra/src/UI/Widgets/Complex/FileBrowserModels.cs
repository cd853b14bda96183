/*
 * Item models for the file browser: a shared base with path and flags, a file model, and a
 * directory model that lists its children. A directory fills ExpandedContents either on demand
 * through Expand, or once in its constructor in FlatFiltered mode. In FlatFiltered mode it scans
 * every subdirectory and cannot expand or collapse. Click handlers pass selection changes back to
 * the owning FileBrowserModel. Collapse walks the child models it created to deselect the files
 * that disappear.
 */
using CaldaTra.Engine;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using CaldaTra.Structures;
using System.Collections.Generic;
using System.IO;
using CaldaTra.UI.Widgets.Complex;

namespace CaldaTra.UI.Widgets.Complex {
    public class BaseFileBrowserItemModel : BasePropertyChangeNotifier {
        bool isDirectory;
        public bool IsDirectory {
            get { return isDirectory; }
            set { isDirectory = value; NotifyPropertyChange("IsDirectory"); }
        }

        string fullPath;
        public string FullPath {
            get { return fullPath; }
            set { fullPath = value; NotifyPropertyChange("FullPath"); }
        }
		
		bool canSelect;
        public bool CanSelect {
            get { return canSelect; }
            set { canSelect = value; NotifyPropertyChange("CanSelect"); }
        }

        /// <summary>
        /// Back-reference to the browser that owns this item; click handlers and directory
        /// enumeration read its modes, filter and selection methods from here.
        /// </summary>
        protected FileBrowserModel fileBrowserModel;

        /// <summary>
        /// Fields are set directly, so building an item raises no property-change notifications.
        /// </summary>
        public BaseFileBrowserItemModel(bool isDirectory, string fullPath, bool canSelect, FileBrowserModel fileBrowserModel) {
            this.isDirectory = isDirectory;
            this.fullPath = fullPath;
			this.canSelect = canSelect;
            this.fileBrowserModel = fileBrowserModel;
        }
    }

    public class FileBrowserFileItemModel : BaseFileBrowserItemModel {
        string fileName;
        public string FileName {
            get { return fileName; }
            set { fileName = value; NotifyPropertyChange("FileName"); }
        }

        string fileNameWithExtension;
        public string FileNameWithExtension {
            get { return fileNameWithExtension; }
            set { fileNameWithExtension = value; NotifyPropertyChange("FileNameWithExtension"); }
        }

        string fileExtension;
        public string FileExtension {
            get { return fileExtension; }
            set { fileExtension = value; NotifyPropertyChange("FileExtension"); }
        }

        bool isSelected;
        public bool IsSelected {
            get { return isSelected; }
            set { isSelected = value; NotifyPropertyChange("IsSelected"); }
        }

        /// <summary>
        /// Example: "assets/icons/Map.PNG" gives FileName "Map", FileNameWithExtension "Map.PNG"
        /// and FileExtension ".PNG", keeping the original case.
        /// </summary>
        public FileBrowserFileItemModel(string path, bool canSelect, FileBrowserModel fileBrowserModel) : base(false, path, canSelect, fileBrowserModel) {
            this.fileName = Path.GetFileNameWithoutExtension(path);
            this.fileNameWithExtension = Path.GetFileName(path);
            this.fileExtension = Path.GetExtension(path);
            this.isSelected = false;
        }

        /// <summary>
        /// Toggles selection: a selected file is removed as a one-item batch, and an unselected one
        /// goes through FileItemSelected, which applies the single- or multi-select rule.
        /// </summary>
        public void MouseClick_Handler(object source, ScreenLocationClickedArgs args) {
            if (IsSelected) {
                fileBrowserModel.FileItemsDeselected(new List<FileBrowserFileItemModel>() { this });
            } else {
                fileBrowserModel.FileItemSelected(this);
            }
        }
    }
    
    public class FileBrowserFileDirectoryModel : BaseFileBrowserItemModel {
        string directoryName;
        public string DirectoryName {
            get { return directoryName; }
            set { directoryName = value; NotifyPropertyChange("DirectoryName"); }
        }

        bool isExpanded;
        public bool IsExpanded {
            get { return isExpanded; }
            set { isExpanded = value; NotifyPropertyChange("IsExpanded"); }
        }

        NotifyingList<BaseFileBrowserItemModel> expandedContents;
        public NotifyingList<BaseFileBrowserItemModel> ExpandedContents {
            get { return expandedContents; }
            set { expandedContents = value; NotifyPropertyChange("ExpandedContents"); }
        }

        /// <summary>
        /// These lists hold the models built by Expand so that Collapse can find selected
        /// descendants; ExpandedContents holds the same items for display.
        /// </summary>
        List<FileBrowserFileDirectoryModel> childDirectoryModels;
        List<FileBrowserFileItemModel> childFileModels;
        ISystemProvider systemProvider;

        bool previouslyExpanded;
        bool canExpand;
        bool isSelected;
        public bool IsSelected {
            get { return isSelected; }
            set { isSelected = value; NotifyPropertyChange("IsSelected"); }
        }

        public FileBrowserFileDirectoryModel(string path, ISystemProvider systemProvider, FileBrowserModel fileBrowserModel) : base(true, path, true, fileBrowserModel) {
            this.directoryName = systemProvider.GetSystem<IFileSystemAccessor>().DirectoryNameFromPathActual(path);

            this.isExpanded = false;
            this.expandedContents = new NotifyingList<BaseFileBrowserItemModel>();

            this.childDirectoryModels = new List<FileBrowserFileDirectoryModel>();
            this.childFileModels = new List<FileBrowserFileItemModel>();

            this.previouslyExpanded = false;

            this.systemProvider = systemProvider;
            // Traditional directories enumerate lazily in Expand. FlatFiltered directories scan
            // the whole subtree now and never expand, so Expand and Collapse return at once for
            // them.
            if (fileBrowserModel.BrowserMode == FileBrowserModel.FileBrowserMode.Traditional) {
                this.canExpand = true;
            } else if (fileBrowserModel.BrowserMode == FileBrowserModel.FileBrowserMode.FlatFiltered) {
                this.canExpand = false;

                List<BaseFileBrowserItemModel> allFiles = new List<BaseFileBrowserItemModel>();
                RecursiveTraceForFlattenedFiles(this.FullPath, systemProvider.GetSystem<IFileSystemAccessor>(), ref allFiles);
                ExpandedContents.AddRange(allFiles);
            }
        }

        /// <summary>
        /// In Directories selection mode a click toggles selection and opens the directory, but
        /// never closes it. In Files mode a click only toggles expansion.
        /// </summary>
        public void MouseClick_Handler(object source, ScreenLocationClickedArgs args) {
            if (fileBrowserModel.SelectionMode == FileBrowserModel.FileBrowserSelectionMode.Directories) {
                if (IsSelected) {
                    fileBrowserModel.DirectoryItemsDeselected(new List<FileBrowserFileDirectoryModel>() { this });
                } else {
                    fileBrowserModel.DirectoryItemSelected(this);
                }

                if (!this.IsExpanded) {
                    Expand();
                }
            } else {
                if (this.IsExpanded) {
                    Collapse();
                } else {
                    Expand();
                }
            }
        }

        /// <summary>
        /// The displayed contents are cleared first, but selected files are gathered from the child
        /// lists before those lists are cleared; clearing them earlier would leave hidden files in
        /// SelectedFiles.
        /// </summary>
        public void Collapse() {
            if (!canExpand) { return; }
            systemProvider.GetSystem<ILogSystem>().LogCritical("COLLAPSING DIRECTORY {0}", DirectoryName);
            ExpandedContents.Clear();
            List<FileBrowserFileItemModel> deselectedItems = new List<FileBrowserFileItemModel>();
            DeselectBecauseCollapse(ref deselectedItems);
            fileBrowserModel.FileItemsDeselected(deselectedItems);
            childFileModels.Clear();
            childDirectoryModels.Clear();
            this.IsExpanded = false;
        }

        public void Expand() {
            if (!canExpand) { return; }
            systemProvider.GetSystem<ILogSystem>().LogCritical("EXPANDING DIRECTORY {0}", DirectoryName);
            // Returning here keeps a second Expand from adding every child a second time.
            if (IsExpanded) return;

            IFileSystemAccessor fileSystem = systemProvider.GetSystem<IFileSystemAccessor>();
            List<string> directories = fileSystem.EnumerateDirectory(FullPath, FileEnumerationType.Directory);
            List<string> files = fileSystem.EnumerateDirectory(FullPath, FileEnumerationType.File);

            List<BaseFileBrowserItemModel> resultItems = new List<BaseFileBrowserItemModel>();

            // Directories are listed before files. Each child directory is built unexpanded and
            // enumerates only when it is expanded itself.
            for (int i = 0; i < directories.Count; i++) {
                string dir = directories[i];
                FileBrowserFileDirectoryModel directoryModel = new FileBrowserFileDirectoryModel(dir, systemProvider, this.fileBrowserModel);
                childDirectoryModels.Add(directoryModel);
                resultItems.Add(directoryModel);
            }

            for (int i = 0; i < files.Count; i++) {
                string filePath = files[i];

                // In Directories selection mode files are left out entirely, so only folders
                // appear.
                if (fileBrowserModel.SelectionMode == FileBrowserModel.FileBrowserSelectionMode.Files && fileMatchesPattern(filePath)) {
                    FileBrowserFileItemModel fileModel = new FileBrowserFileItemModel(filePath, true, this.fileBrowserModel);
                    childFileModels.Add(fileModel);
                    resultItems.Add(fileModel);
                }
            }

            ExpandedContents.AddRange(resultItems);
            
            this.IsExpanded = true;
            this.previouslyExpanded = true;
        }

        /// <summary>
        /// Walks the whole subtree this directory built, adding each selected file to the shared
        /// list. A child directory that is already collapsed has empty lists and adds nothing.
        /// </summary>
        void DeselectBecauseCollapse(ref List<FileBrowserFileItemModel> selectedItems) {
            for (int i = 0; i < childFileModels.Count; i++) {
                FileBrowserFileItemModel model = childFileModels[i];
                if (model.IsSelected) {
                    selectedItems.Add(model);
                }
            }

            for (int i = 0; i < childDirectoryModels.Count; i++) {
                FileBrowserFileDirectoryModel model = childDirectoryModels[i];
                model.DeselectBecauseCollapse(ref selectedItems);
            }
        }

        /// <summary>
        /// Receives a full path. Example: filter ".png" and path "Art/Icon.PNG" lowercases to
        /// "art/icon.png", which matches. With an empty filter every file matches.
        /// </summary>
        bool fileMatchesPattern(string fileName) {
            return fileName.ToLowerInvariant().EndsWith(fileBrowserModel.FileEndingFilterString, System.StringComparison.InvariantCulture);
        }

        /// <summary>
        /// Depth-first: a directory's matching files are added before those of its subdirectories,
        /// in the order the file system accessor lists them. All results land in one flat list.
        /// </summary>
        void RecursiveTraceForFlattenedFiles(string dirToSearch, IFileSystemAccessor fileSystem, ref List<BaseFileBrowserItemModel> resultFiles) {
            List<string> files = fileSystem.EnumerateDirectory(dirToSearch, FileEnumerationType.File);

            for (int i = 0; i < files.Count; i++) {
                string filePath = files[i];

                if (fileMatchesPattern(filePath)) {
                    resultFiles.Add(new FileBrowserFileItemModel(filePath, true, this.fileBrowserModel));
                }
            }

            List<string>  directories = fileSystem.EnumerateDirectory(dirToSearch, FileEnumerationType.Directory);
            for (int i = 0; i < directories.Count; i++) {
                string subDirName = directories[i];
                RecursiveTraceForFlattenedFiles(subDirName, fileSystem, ref resultFiles);
            }
        }
    }
}
