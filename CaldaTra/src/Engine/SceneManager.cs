using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CaldaTra.Engine
{
	/// <summary>
	/// Initialize must run before PostInitialize, and PostInitialize before RegisterScene, because
	/// registering logs and adds to _allScenes, which is null until PostInitialize.
	/// </summary>
	public class SceneManager : ISystem
	{
		public Referencing.ObjectHandle<Scene> ActiveScene { get; private set; }
		private Dictionary<string, List<Referencing.ObjectHandle<Scene>>> _nameToSceneMapping = new Dictionary<string, List<Referencing.ObjectHandle<Scene>>>();
		public Referencing.ObjectHandle<Scene> DefaultScene
		{
			get { return _defaultScene; }
		}
		public List<Referencing.ObjectHandle<Scene>> AllScenes
		{
			get
			{
				return _allScenes;
			}
		}

		//field for ACTUAL tracking available scenes
		private List<Referencing.ObjectHandle<Scene>> _allScenes;
		private Referencing.ObjectHandle<Scene> _defaultScene;

		private ILogSystem Log;

		public void Initialize(ISystemProvider provider)
		{
			this.Log = provider.GetSystem<ILogSystem>();
		}

		/// <summary>
		/// Initializes the main scene at default
		/// </summary>
		public void PostInitialize(ISystemProvider provider)
		{
			//pushback default scene as the active scene
			_defaultScene = provider.GetSystem<IAssetFactorySystem>().AssetFactory<AssetManagement.SceneFactory>().CreateEmptyScene("default");
			ActiveScene = DefaultScene;
			ActiveScene.Ref.LoadInEngine(provider.GetSystem<IEngineSystem>().Engine);

			_allScenes = new List<Referencing.ObjectHandle<Scene>>();
			_allScenes.Add(_defaultScene);
		}

		/// <summary>
		/// registers the scene with the SceneManager
		/// </summary>
		public void RegisterScene(string name, Referencing.ObjectHandle<Scene> scn)
		{
			List<Referencing.ObjectHandle<Scene>> listOfScenes = null;
			if (!_nameToSceneMapping.TryGetValue(name, out listOfScenes))
			{
				listOfScenes = new List<Referencing.ObjectHandle<Scene>>();
				_nameToSceneMapping.Add(name, listOfScenes);
			}

			// The same handle can be registered twice under one name; duplicates are kept in both
			// lists.
			listOfScenes.Add(scn);

			Log.LogCritical("loading the SCEEEEEEEEEEEEEEENE: " + scn.Ref.SerializedAssetId.ToString());

			_allScenes.Add(scn); //add reference to this scene

			// Only the first scene registered while the default is active becomes active
			// automatically; later registrations leave the active scene unchanged.
			if (ActiveScene == DefaultScene)
			{
				SetActiveScene(scn);
			}
		}

		public void UnregisterScene(string name, Referencing.ObjectHandle<Scene> scn)
		{
			List<Referencing.ObjectHandle<Scene>> listOfScenes = null;
			if (!_nameToSceneMapping.TryGetValue(name, out listOfScenes))
			{
				Log.LogCritical("AUGH FAILED TO REMOVE A SCENE WITH NAME {0} CAUSE WE'RE DUMB AND STILL USE NAMES, SCENE NAMES ARE {1}", name,
					String.Join(",", AllScenes.Select(a => a.Ref.Name))
				);
				return;
			}

			// Remove drops only the first occurrence, so a scene registered twice stays listed
			// once.
			listOfScenes.Remove(scn);
			_allScenes.Remove(scn); //remove reference to this scene

			if (ActiveScene == scn)
			{
				// _allScenes still holds the default scene unless it was unregistered, so the last
				// remaining entry is often the default or the most recently registered scene.
				if(_allScenes.Count > 0)
				{
					//If there are other scenes... activate the last one
					SetActiveScene(_allScenes[_allScenes.Count - 1]);
				}
				else
				{
					//if there were no other scenes.  Make the default scene actively render.
					SetActiveScene(_defaultScene);
				}
			}
		}

		/// <summary>
		/// Matches by SerializedReferenceId, so a different handle to an already registered scene
		/// activates the registered handle; with duplicates the last match wins.
		/// </summary>
		public void SetActiveScene(Referencing.ObjectHandle<Scene> ToBeActive)
		{	
			//Find the currently existing scene in the manager and set it to be active.
			//This is because sometimes we want to set a new scene
			//to be active and we don't have a pointer to the original one.
			
			Referencing.ObjectHandle<Scene> s = null;
			foreach (Referencing.ObjectHandle<Scene> scene in _allScenes)
			{
				if (scene.SerializedReferenceId == ToBeActive.SerializedReferenceId)
				{
					s = scene;
				}
			}

			if (s == null)
			{
				Log.LogError("Can't set {0} to be the active scene since it's not registered!", ToBeActive.Ref.Name);
				return;
			}

			Log.LogInfo("Setting {0} to be the active scene", ToBeActive.Ref.Name);
			ActiveScene = s;
		}

		/// <summary>
		/// The returned list is the live internal list when the name exists, so changes to it alter
		/// the mapping; an unknown name gets a fresh empty list.
		/// </summary>
		public List<Referencing.ObjectHandle<Scene>> GetScenesByName(string name)
		{
			List<Referencing.ObjectHandle<Scene>> list = null;
			if (_nameToSceneMapping.TryGetValue(name, out list))
			{
				return list;
			}
			else
			{
				return new List<Referencing.ObjectHandle<Scene>>();
			}
		}

		public string ToStringSceneTree()
		{
			//Initialization
			StringBuilder sTree = new StringBuilder();
			
			//You can use this to print out the scene tree for debugging!
			sTree.AppendLine("---Active Scene---");
			sTree.AppendLine(ActiveScene.Ref.ToStringHierarchy());
			sTree.AppendLine("---Other Scenes---");

			// Compares handles by reference, so another handle to the active scene would print
			// twice.
			for (int i = 0; i < AllScenes.Count; i++)
			{
				if (AllScenes[i] != ActiveScene)
				{
					sTree.AppendLine(AllScenes[i].Ref.ToStringHierarchy());
				}
			}

			return sTree.ToString();
		}
	}
}
