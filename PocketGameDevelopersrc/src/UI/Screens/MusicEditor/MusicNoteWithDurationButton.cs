/*
 * Builds the clickable block that shows one note in the music editor. The button's position and
 * size are bound by name to a note view model's NoteStartXPosition, NoteWidth, NoteHeight and
 * NoteYPosition, and a click is routed to that model's HandleClick. A child sprite shows a note
 * image. Its tint follows PlaybackNoteEnabled through a nested one-way converter, so the block
 * changes colour while playback passes over it.
 */
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using System;
using Microsoft.Xna.Framework;

namespace PocketGameDeveloper.src.UI.Screens.MusicEditor
{
    public class MusicNoteWithDurationButton : Button
    {
        public MusicNoteWithDurationButton(ISystemProvider systemProvider) : base(systemProvider)
        {
            AddBinding(new DataBinding("UIXPosition", "NoteStartXPosition", systemProvider));
            AddBinding(new DataBinding("UIWidth", "NoteWidth", systemProvider));
            AddBinding(new DataBinding("UIHeight", "NoteHeight", systemProvider));
            AddBinding(new DataBinding("UIYPosition", "NoteYPosition", systemProvider));

            AddEventBinding(new SimpleEventBinding("HandleClick", "ButtonClicked", systemProvider));

            IAssetCacheSystem assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            ObjectHandle<SpriteImage> noteTextureHandle = assetCache.LoadAssetBySpecialName<SpriteImage>("musicNote");
            SpriteImagePanel noteVisual = new SpriteImagePanel(noteTextureHandle, systemProvider);

            DataBinding colorBinding = new DataBinding("SpriteImagePanelImageColor", "PlaybackNoteEnabled", systemProvider);
            // The first colour is returned while PlaybackNoteEnabled is false and the second while
            // it is true.
            colorBinding.DataConverter = new NotePlaybackStateToColorConverter(new Color(142, 68, 173), new Color(155, 89, 182));
            noteVisual.AddBinding(colorBinding);
            noteVisual.ImageFillOptions = AspectRatioFillOptions.MaintainAspectRatioAndFill;
            // With X at .02, the image spans .02 to .98 of the button, which leaves an equal .02
            // margin on each side.
            noteVisual.Width = .96f;
            noteVisual.X = .02f;

            AddChild(noteVisual);
        }

        /// <summary>
        /// Maps a bool to a colour in one direction only. Writing back from the control throws
        /// NotSupportedException, so the binding can only flow from the view model to the sprite.
        /// </summary>
        class NotePlaybackStateToColorConverter : IDataConverter
        {
            Color notPlayingColor;
            Color playingColor;

            public NotePlaybackStateToColorConverter(Color notPlayingColor, Color playingColor)
            {
                this.notPlayingColor = notPlayingColor;
                this.playingColor = playingColor;
            }

            public object ConvertFromSourceToTarget(object source)
            {
                // The unboxing expects a bool source, and any other value fails this cast with an
                // exception.
                bool state = (bool)source;

                if (state)
                {
                    return playingColor;
                }

                return notPlayingColor;
            }

            public object ConvertFromTargetBackToSource(object target)
            {
                throw new NotSupportedException();
            }
        }
    }
}
