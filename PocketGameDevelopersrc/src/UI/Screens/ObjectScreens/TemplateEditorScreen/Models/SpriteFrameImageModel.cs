/*
 * Holds what the editor needs to draw one sprite animation frame: the frame itself, its texture
 * handle, the region of that texture to draw, a duration and the engine provider. The constructor
 * sets every value once. Each value is exposed through a property whose private setter raises a
 * change notification.
 */
using CaldaTra.Engine;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.Referencing;


namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models
{
	/// <summary>
	/// Represents a single sprite animation frame shown as an image.
	/// </summary>
	public class SpriteFrameImageModel : BasePropertyChangeNotifier
    {
        SpriteAnimationFrame frame;
        public SpriteAnimationFrame Frame
        {
            get { return frame; }
            private set
            {
                frame = value;
                NotifyPropertyChange(nameof(Frame));
            }
        }
        /// <summary>
        /// Texture of this frame.
        /// </summary>
        ObjectHandle<STexture> texture;
        public ObjectHandle<STexture> Texture
        {
            get { return texture; }
            private set
            {
                texture = value;
                NotifyPropertyChange(nameof(Texture));
            }
        }

        /// <summary>
        /// The part of the texture to draw for this frame, in the texture's pixel space.
        /// </summary>
        Microsoft.Xna.Framework.Rectangle sourceRectangle;
        public Microsoft.Xna.Framework.Rectangle SourceRectangle
        {
            get { return sourceRectangle; }
            private set
            {
                sourceRectangle = value;
                NotifyPropertyChange(nameof(SourceRectangle));
            }
        }

        ISystemProvider loadedGameEngine;
        public ISystemProvider LoadedGameEngine
        {
            get { return loadedGameEngine; }
            private set
            {
                loadedGameEngine = value;
                NotifyPropertyChange(nameof(LoadedGameEngine));
            }
        }

        /// <summary>
        /// The duration
        /// </summary>
        float frameDuration;
        public float FrameDuration
        {
            get { return frameDuration; }
            private set
            {
                frameDuration = value;
                NotifyPropertyChange(nameof(FrameDuration));
            }
        }

        /// <summary>
        /// The backing fields are assigned directly, so no change notifications fire during
        /// construction. Only the private setters notify, and they can only be called from inside
        /// this class.
        /// </summary>
        public SpriteFrameImageModel(SpriteAnimationFrame frame, ObjectHandle<STexture> texture, float frameDuration, Microsoft.Xna.Framework.Rectangle sourceRectangle,
            ISystemProvider loadedGameEngine)
        {
            this.frame = frame;
            // The duration is passed in separately rather than read from the frame, so the caller
            // decides which value is shown.
            this.frameDuration = frameDuration;
            this.texture = texture;
            this.sourceRectangle = sourceRectangle;
            this.loadedGameEngine = loadedGameEngine;
        }

        public void SaveFrameDuration()
        {
            
        }
    }
}
