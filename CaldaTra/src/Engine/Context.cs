/*
 * Bundles the root game, content manager, graphics device, service container, window and a file
 * system accessor into one object that can be passed around the engine. The two constructors
 * differ only in whether Window is set. The file accessor is stored as given but handed out
 * through Clone on every read.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Platform;

namespace CaldaTra.Engine
{
	public class Context
	{
		private IFileSystemAccessor fileAccessor;

		public ContentManager Content { get; private set; }
		public GraphicsDevice GraphicsDevice { get; private set; }
		public GameServiceContainer ServiceContainer { get; private set; }
		public GameWindow Window { get; private set; }
		public Game RootGame { get; private set; }
		public IFileSystemAccessor FileAccessor
		{
			get
			{
				// Each read returns what Clone produces rather than the stored field itself.
				return fileAccessor.Clone();
			}

			set
			{
				fileAccessor = value;	
			}
		}

		/// <summary>
		/// Chains to the five-argument constructor first and then sets Window; that constructor
		/// leaves Window null.
		/// </summary>
		public Context(Game rootGame, ContentManager Content, GraphicsDevice GraphicsDevice, GameServiceContainer ServiceContainer, IFileSystemAccessor fileAccessor, GameWindow Window) 
			: this(rootGame, Content, GraphicsDevice, ServiceContainer, fileAccessor)
		{
			this.Window = Window;
		}

		public Context(Game rootGame, ContentManager Content, GraphicsDevice GraphicsDevice, GameServiceContainer ServiceContainer, IFileSystemAccessor fileAccessor)
		{
			RootGame = rootGame;
			this.Content = Content;
			this.GraphicsDevice = GraphicsDevice;
			this.ServiceContainer = ServiceContainer;
			// Goes through the FileAccessor setter, which stores the value unchanged.
			this.FileAccessor = fileAccessor;
		}
	}
}
