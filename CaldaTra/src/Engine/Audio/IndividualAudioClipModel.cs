/*
 * Backs one entry in a clip-picking list, exposing selection, name, preview image and the clip
 * handle with change notifications for binding. The constructor either builds a "New" placeholder
 * or reads the clip's editor tool state to choose a name and icon. If the tool has no name, it
 * falls back to the clip's own Name and stores it back into the tool. Assets are loaded through
 * systemProvider, while tool state comes from loadedGameEngine. Clicks are forwarded to OnClicked.
 */
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using System;

namespace CaldaTra.Engine.Audio
{
    public class IndividualAudioClipModel : BasePropertyChangeNotifier
    {
        bool isSelected = false;
        public bool IsSelected { get { return isSelected; } set { isSelected = value; NotifyPropertyChange(nameof(IsSelected)); } }

        ObjectHandle<SpriteImage> previewImage;
        public ObjectHandle<SpriteImage> PreviewImage { get { return this.previewImage; } set { this.previewImage = value; NotifyPropertyChange(nameof(PreviewImage)); } }

        //What clip will be playing when this is hit
        ObjectHandle availableClip;
        public ObjectHandle AvailableClip { get { return availableClip; } set { availableClip = value; NotifyPropertyChange(nameof(AvailableClip)); } }

        string clipName;
        public string ClipName { get { return clipName; } set { clipName = value; NotifyPropertyChange(nameof(ClipName)); } }

        public bool IsDummyForAdd { get; private set; }

        public event EventHandler OnClicked;

        public IndividualAudioClipModel(bool isSelected, ObjectHandle clip, ISystemProvider systemProvider, ISystemProvider loadedGameEngine, bool isDummyForAdd = false)
        {
            // Backing fields are written directly, so no change notifications fire for these
            // during construction. PreviewImage below is set through its property and does notify.
            this.isSelected = isSelected;
            this.availableClip = clip;

            this.IsDummyForAdd = isDummyForAdd;

            // The placeholder returns before touching clip, so clip.BaseRef is never read in that
            // case.
            if (this.IsDummyForAdd)
            {
                this.PreviewImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("lvlTool_newButton");
                this.clipName = "New";
                return;
            }

            string previewName = "soundwave";
            AudioClipTool tool = loadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<AudioClipTool>(clip.BaseRef);
            
            //NAME
            if (tool.HasName())
            {
                this.clipName = tool.GetName();
            }
            else
            {
                // Falls back to the clip's own Name and writes it into the tool state.
                IAudioClip uglyAudio = (IAudioClip)availableClip.BaseRef;
                this.clipName = uglyAudio.Name;
                tool.SetName(this.clipName);
            }

            //ICON
            if (tool.HasIconPath())
            {
                previewName = tool.GetIconPath();
            }

            //If it is a music
            if (clip.BaseRef.GetType() == typeof(ComposedMusicAudioClip))
            {
                previewName = "music";
            }
            
            this.PreviewImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>(previewName);
        }

        public void HandleClick(object src, ScreenLocationClickedArgs args)
        {
            if (this.OnClicked == null)
                return;

            OnClicked.Invoke(this, args);
        }
    }
}
