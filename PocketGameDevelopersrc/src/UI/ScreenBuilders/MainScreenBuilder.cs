/*
 * Builds the editor's UI scene and lays out its screens. BuildScene creates an empty scene and
 * adds a camera entity and a map entity that carries a CUIManager. It builds the object overview
 * screen on that manager's ScreenManager, saves the scene to disk and returns its handle. Each
 * Build...Screen method follows one pattern: activate a new screen on the given ScreenManager,
 * hang a tree of controls off it, then transition to it. createSelectGameTypeBox adds one button
 * to a four-column grid of boxes inside a parent the caller supplies.
 */
using System;
using PocketGameDeveloper.src.UI.Screens;
using PocketGameDeveloper.src.UI.Screens.MusicEditor;
using PocketGameDeveloper.src.UI.Themes;
using CaldaTra.Engine.AssetManagement;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.Cameras;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.TilemapSystem;
using CaldaTra.Structures;
using CaldaTra.UI.UIRendering;
using CaldaTra.UI;
using CaldaTra.UI.Widgets.Containers;
using CaldaTra.UI.Widgets;
using PocketGameDeveloper.src.UI.Screens.Components.UILineDrawing;
using Microsoft.Xna.Framework;

namespace PocketGameDeveloper.src.UI.ScreenBuilders
{
	public class MainScreenBuilder
	{
		/// <summary>
		/// Every entity, component and control built here gets this same provider. The four
		/// services below are resolved from it once, in the constructor.
		/// </summary>
		ISystemProvider systemProvider;
		IAssetFactorySystem assetFactorySystem;
		ISerializationSystem serializationSystem;
		IAssetCacheSystem assetCacheSystem;
		IFilePathSystem filePathSystem;

		public MainScreenBuilder(ISystemProvider systemProvider)
		{
			this.systemProvider = systemProvider;
			this.assetFactorySystem = systemProvider.GetSystem<IAssetFactorySystem>();
			this.serializationSystem = systemProvider.GetSystem<ISerializationSystem>();
			this.assetCacheSystem = systemProvider.GetSystem<IAssetCacheSystem>();
			this.filePathSystem = systemProvider.GetSystem<IFilePathSystem>();
		}

		public ObjectHandle<Scene> BuildScene(string sceneName, ObjectHandle<UITheme> theme, DefaultTextureSkinBuilder skins)
		{
			SceneFactory sceneFactory = this.assetFactorySystem.AssetFactory<SceneFactory>();
			ObjectHandle<Scene> scene = sceneFactory.CreateEmptyScene(sceneName);

			// 2d Camera
			EntityBase MainCam = new EntityBase("MainCam", this.systemProvider);
			// The camera sits at z = 11 and X = Y = 0. Its 18 and 12 match the 18 by 12 tile grid
			// the map entity uses below.
			MainCam.AddComponent<CTransform>(new CTransform(new Vector3(0, 0, 11), this.systemProvider));
			MainCam.AddComponent<Camera2D>(new Camera2D(18, 12, this.systemProvider));
			MainCam.AddComponent<CMove3D>(new CMove3D(this.systemProvider));
			// Entities go into the scene through an asset-cache handle rather than directly.
			scene.Ref.AddEntity(this.assetCacheSystem.RequestHandleForAsset<EntityBase>(MainCam));

			// Map Holder Entity
			int screenXTileDimension = 18;
			int screenYTileDimension = 12;
			float tileDimensionInWorldSpace = 1;
			EntityBase MapEntity = new EntityBase(this.systemProvider);
			// The offset is (-18/2, 12/2, 0) * 1 = (-9, 6, 0), so the grid's corner sits half a
			// grid left of and above the point the camera is centred on. The scale gives one world
			// unit per tile.
			MapEntity.AddComponent<CTransform>(new CTransform(new Vector3(-(screenXTileDimension / 2f), screenYTileDimension / 2f, 0) * tileDimensionInWorldSpace, Microsoft.Xna.Framework.Quaternion.Identity, Vector3.One * tileDimensionInWorldSpace, this.systemProvider));
			CUIManager cUIManager = new CUIManager(screenXTileDimension, screenYTileDimension, theme, this.systemProvider);
			// The overview screen is built onto the manager's ScreenManager before the manager is
			// attached to MapEntity and before the scene is saved below.
			BuildObjectOverviewScreen(cUIManager.ScreenManager.Ref, skins);
			MapEntity.AddComponent<CUIManager>(cUIManager);
			scene.Ref.AddEntity(this.assetCacheSystem.RequestHandleForAsset<EntityBase>(MapEntity));
			// Saving comes after both entities are added, so the file written to the scene's asset
			// location includes them. The same handle is then returned.
			this.assetCacheSystem.SaveAssetToDisk(scene, this.filePathSystem.CreateAssetFileLocation<Scene>(sceneName));

			return scene;
		}

		public void BuildScreen(ScreenManager screenManager, DefaultTextureSkinBuilder skins)
		{
			// ActivateNewScreen hands back a handle to the fresh screen. Controls are added
			// through Ref before the TransitionTo call at the end.
			var screenHandle = screenManager.ActivateNewScreen();
			screenHandle.Ref.UIStyleVariant = 3;
			UIControl parentControl = new UIControl(this.systemProvider);
			parentControl.Width = 0.9f;
			parentControl.Height = 0.9f;
			// Sizes and positions here are fractions of the parent: 0.06 + 0.9 puts the right edge
			// at 0.96, and 0.05 + 0.9 puts the bottom at 0.95.
			parentControl.X = 0.06f;
			parentControl.Y = 0.05f;
			parentControl.UIStyleVariant = 0;
			screenHandle.Ref.AddChild(parentControl);

			// Start Screen Click
			screenManager.TransitionTo(screenHandle);
		}

		public void BuildLevelEditorScreen(ScreenManager screenManager, DefaultTextureSkinBuilder skins)
		{
			var screenHandle = screenManager.ActivateNewScreen();
			screenHandle.Ref.UIStyleVariant = 0;
			UIControl parentControl = new UIControl(this.systemProvider);
			parentControl.Width = 1f;
			parentControl.Height = 1f;
			parentControl.X = 0;
			parentControl.Y = 0f;
			parentControl.UIStyleVariant = 3;
			screenHandle.Ref.AddChild(parentControl);

			// background
			UIControl backSkin = new UIControl(this.systemProvider);
			backSkin.Width = 0.2f;
			backSkin.Height = 0.98f;
			// The right-hand panel ends at 0.795 + 0.2 = 0.995, just inside the parent.
			backSkin.X = 0.795f;
			backSkin.Y = 0.01f;
			backSkin.UIStyleVariant = 1;
			parentControl.AddChild(backSkin);

			UIControl backSkin2 = new UIControl(this.systemProvider);
			backSkin2.Width = 0.2f;
			backSkin2.Height = 0.98f;
			// An X of -0.15 starts this panel left of the parent, so only 0.05 of its 0.2 width
			// falls at or past 0.
			backSkin2.X = -0.15f;
			backSkin2.Y = 0.01f;
			backSkin2.UIStyleVariant = 0;
			parentControl.AddChild(backSkin2);

			UIControl backSkin3 = new UIControl(this.systemProvider);
			backSkin3.Width = 0.75f;
			backSkin3.Height = 1f;
			backSkin3.X = 0f;
			backSkin3.Y = 0f;
			backSkin3.UIStyleVariant = 1;
			// This is a child of backSkin2, so its 0.75 width is a share of backSkin2's 0.2.
			backSkin2.AddChild(backSkin3);


			Button exitButton = new Button(this.systemProvider);
			exitButton.UIStyleVariant = 1;
			exitButton.Width = 0.25f;
			exitButton.Height = 0.1f;
			exitButton.X = 0.75f;
			exitButton.Y = 0.05f;
			// 0.75 + 0.25 puts the button flush with backSkin2's right edge.
			backSkin2.AddChild(exitButton);

			// Start Screen Click
			screenManager.TransitionTo(screenHandle);
		}

		#region <--| Object Overview Screen |-->
		public void BuildObjectOverviewScreen(ScreenManager screenManager, DefaultTextureSkinBuilder skins)
		{
			var screenHandle = screenManager.ActivateNewScreen();
			screenHandle.Ref.UIStyleVariant = 0;
			UIControl parentControl = new UIControl(this.systemProvider);
			parentControl.Width = 1f;
			parentControl.Height = 1f;
			parentControl.X = 0;
			parentControl.Y = 0f;
			parentControl.UIStyleVariant = 3;
			screenHandle.Ref.AddChild(parentControl);

			#region <--| Structure |-->

			// The left column spans 0.02 to 0.42 across and 0.01 to 0.99 down.
			UIControl backSkin = new UIControl(this.systemProvider);
			backSkin.Width = 0.4f;
			backSkin.Height = 0.98f;
			backSkin.X = 0.02f;
			backSkin.Y = 0.01f;
			backSkin.UIStyleVariant = 1;
			parentControl.AddChild(backSkin);

			// The upper right panel runs 0.5 to 1.05 across, reaching 0.05 past the parent's right
			// edge, and 0.01 to 0.56 down.
			UIControl backSkin2 = new UIControl(this.systemProvider);
			backSkin2.Width = 0.55f;
			backSkin2.Height = 0.55f;
			backSkin2.X = 0.5f;
			backSkin2.Y = 0.01f;
			backSkin2.UIStyleVariant = 1;
			parentControl.AddChild(backSkin2);

			// The lower right panel shares the upper one's columns and spans 0.6 to 1.0 down,
			// leaving a 0.04 gap beneath the upper panel.
			UIControl backSkin3 = new UIControl(this.systemProvider);
			backSkin3.Width = 0.55f;
			backSkin3.Height = 0.4f;
			backSkin3.X = 0.5f;
			backSkin3.Y = 0.6f;
			backSkin3.UIStyleVariant = 1;
			parentControl.AddChild(backSkin3);

			#endregion

			screenManager.TransitionTo(screenHandle);
		}

		/// <summary>
		/// Places the box for slot index in a grid of four columns. The row depends on whether
		/// index is at least 4, and the column comes from index % 4.
		/// </summary>
		public void createSelectGameTypeBox(int index, string text, UIControl parentControl, ObjectHandle<STexture> skin)
		{
			// lr and ud offset
			float ud = 0.1f;
			float lr = 0.25f;

			// The second row starts at 0.1 + 0.25 + 0.05 = 0.4, one box height plus a 0.05 gap
			// below the first. Every index from 4 up lands in this row, so 5 and 9 share one spot.
			if (index >= 4)
			{
				ud = 0.1f + 0.25f + 0.05f;
				lr = 0.25f;
			}



			// The C# remainder keeps the sign, so a negative index gives a negative column and X.
			// Example: index 6 gives column 2, X = 0.5, Y = 0.4. Boxes are 0.2 wide at 0.25 steps,
			// leaving a 0.05 gap between them.
			int actualIndex = index % 4;


			Button menuButton1 = new Button(this.systemProvider);
			menuButton1.UIStyleVariant = 1;
			menuButton1.Width = 0.2f;
			menuButton1.Height = 0.25f;
			menuButton1.X = (lr) * actualIndex;
			menuButton1.Y = ud;
			parentControl.AddChild(menuButton1);

			// The header and image positions are relative to the button, not to parentControl.
			TextBlock header = new TextBlock(this.systemProvider);
			header.Text = text;
			header.UIStyleVariant = 0;
			header.Width = 0.25f;
			header.Height = 0.25f;
			header.X = 0.25f;
			header.Y = 0.7f;
			menuButton1.AddChild(header);

			ImagePanel image = new ImagePanel(this.systemProvider);
			image.Image = skin;
			image.UIStyleVariant = 0;
			image.Width = 0.5f;
			image.Height = 0.5f;
			image.X = 0.25f;
			image.Y = 0.15f;
			menuButton1.AddChild(image);
		}
		#endregion



	}
}
