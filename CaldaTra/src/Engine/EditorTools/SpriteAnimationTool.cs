/*
 * Edits the sprite animations owned by one asset: it creates them, duplicates them and adds or
 * removes frames, keeps the owned ids in SpriteAnimationToolData, and raises
 * OnPersistStateRequired after changes. Register supplies the systems, then SetEditorData supplies
 * the state and looks up the SpriteAtlasTool for the same asset, which creates and fills frame
 * images. Writes go through two queue helpers. Normally these call the asset cache at once; while
 * paused they record new animations in a list and changed ids in a set. UnPauseAssetSaving flushes
 * both, new animations first, and then may call SaveGame once. Animation handles are kept per id
 * in animationHandleCache.
 */
namespace CaldaTra.Engine.EditorTools
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using CaldaTra.Engine.Animation;
    using CaldaTra.Engine.ContentTypes;
    using CaldaTra.Engine.Referencing;
    using CaldaTra.Engine.Serialization;
    using CaldaTra.Engine.Systems;
    using CaldaTra.Platform;

    /// <summary>
    /// Defines the <see cref="SpriteAnimationTool" />.
    /// </summary>
    public class SpriteAnimationTool : IEditorTool
	{
        /// <summary>
        /// Pairs an animation created while paused with the file name it is saved under once saving
        /// resumes.
        /// </summary>
        public class AnimationCreatedDuringPause
        {
            public SpriteAnimation Animation { get; set; }
            public string FileName { get; set; }
            public AnimationCreatedDuringPause(SpriteAnimation animation, string fileName)
            {
                Animation = animation;
                FileName = fileName;
            }
        }
        private ISystemProvider systemProvider=null;
		private IFilePathSystem filePath=null;
		private IAssetCacheSystem assetCache=null;
		private IEditorToolsSystem editorTools=null;
        private ILogSystem log=null;
        private SpriteAtlasTool atlasTool = null;
				/// <summary>
				/// Null until SetEditorData runs. Almost every public member reads it.
				/// </summary>
				private SpriteAnimationToolData assetState;
		private bool assetSavingIsPaused = false;
        /// <summary>
        /// Ids of animations changed while paused. It is a set, so several edits to one animation
        /// produce a single resave.
        /// </summary>
        private HashSet<ulong> animationsModifiedDuringPause = new HashSet<ulong>();
        /// <summary>
        /// Kept in creation order, and the file location for each entry is only made at flush time.
        /// </summary>
        private List<AnimationCreatedDuringPause> animationsCreatedDuringPause = new List<AnimationCreatedDuringPause>();
        /// <summary>
        /// Entries are added by GetAnimationFromCache and never removed in this class, so a handle
        /// lives as long as the tool.
        /// </summary>
        private Dictionary<ulong, ObjectHandle<SpriteAnimation>> animationHandleCache = new Dictionary<ulong, ObjectHandle<SpriteAnimation>>();
        public string ToolName => "SpriteAnimationTool";
		public int EditorToolTypeId => 51;
		public Type EditorDataType => typeof(SpriteAnimationToolData);
		public BaseEditorToolData ToolData => assetState;
        public int AssetDefaultFrameAnimation 
        { 
            // AddNewFrameToAnimation passes this value as the size for each new frame image.
            get { return assetState.DefaultAnimationFrameDimensionsForAsset; }
            set 
            {
                assetState.DefaultAnimationFrameDimensionsForAsset = value; 
                this.PersistStateChanges();            
            }
        }
        public bool isImportedFromStore
        {
            // These setters persist immediately, one event per assignment.
            get { return assetState.IsImportedFromStore; }
            set
            { 
                assetState.IsImportedFromStore = value;
                this.PersistStateChanges();
            }
        }
        public bool isLockedByUser
        {
            get { return assetState.IsLockedByUser; }
            set
            { 
                assetState.IsLockedByUser = value;
                this.PersistStateChanges();
            }
        }
        public string owningUser
        {
            get { return assetState.OwningUser; }
            set
            { 
                assetState.OwningUser = value;
                this.PersistStateChanges();
            }
        }
   

		public event EventHandler<ToolPersistRequiredEventArgs> OnPersistStateRequired = delegate { };
		public event EventHandler<ToolDisposedEventArgs> OnToolDisposed = delegate { };
		public SpriteAnimationTool()
		{
		}
		public void Register(IEditorToolsSystem editorTools,ISystemProvider systemProvider)
		{
			this.systemProvider = systemProvider;
			this.filePath = systemProvider.GetSystem<IFilePathSystem>();
			this.assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
			this.editorTools = editorTools;
			this.log = systemProvider.GetSystem<ILogSystem>();
		}

		public BaseEditorToolData CreateEmptyData()
		{
			return new SpriteAnimationToolData();
		}
		
        public void SetEditorData(BaseEditorToolData data, ISerializableReferenceAsset asset)
		{
			assetState = (SpriteAnimationToolData)data;
            // The atlas tool is looked up for the same asset. Pause and unpause check it for null;
            // the frame and duplicate methods use it directly.
            atlasTool = editorTools.GetToolWithAssetState<SpriteAtlasTool>(asset);
        }

		public void SetEditorData(BaseEditorToolData data, ulong assetId)
		{
			assetState = (SpriteAnimationToolData)data;
            atlasTool = editorTools.GetToolWithAssetState<SpriteAtlasTool>(assetId);
        }

		public void PersistStateChanges()
		{
			OnPersistStateRequired(this, new ToolPersistRequiredEventArgs(this,assetState));
		}

        public bool AnimationsForEntityAreModified()
        {
            return assetState.AnimationsForEntityAreModified;
        }
        public void SetAnimationsForEntityAreModified(bool toSet)
        {
            assetState.AnimationsForEntityAreModified = toSet;
            this.PersistStateChanges();
        }
        public SpriteAnimation DuplicateAnimation(SpriteAnimation oldAnimation, bool resaveGame = true)
        {
            // The copy keeps the source name, so it also gets the same base file name. Example: 3
            // source frames all on atlas A call GetColorArrayReference once and CopyToImage three
            // times with that one array.
            SpriteAnimation newAnim = this.CreateAnimation(oldAnimation.AnimationName);
            Dictionary<SpriteAtlas, Color[]> sourcePixelMaps = new Dictionary<SpriteAtlas, Color[]>();
            // Frames are created with the 0.2 s default and then given each source frame's
            // duration. newFrames[i] matches source frame i because exactly Count frames are
            // returned in creation order.
            List<SpriteAnimationFrame> newFrames = this.AddNewFramesToAnimation(newAnim.SerializedAssetId, .2f, oldAnimation.AnimationFrames.Count, resaveGame);
            for(int i = 0; i < oldAnimation.AnimationFrames.Count; i++)
            {
                ObjectHandle<SpriteAnimationFrame> sourceFrame = oldAnimation.AnimationFrames[i];
                SpriteImage sourceImage = sourceFrame.Ref.FrameImage.Ref;
                SpriteAtlas atlas = sourceImage.SourceAtlas;
                Rectangle area = sourceImage.SourceRectangle;

                SpriteAnimationFrame toMod = newFrames[i];
                toMod.FrameDuration = sourceFrame.Ref.FrameDuration;
                SpriteImage toModImage = toMod.FrameImage.Ref;
                Color[] pixelMap;
                if(!sourcePixelMaps.TryGetValue(atlas, out pixelMap))
                {
                    pixelMap = atlas.Texture.Ref.GetColorArrayReference();
                    sourcePixelMaps[atlas] = pixelMap;
                }
                // Copies the source rectangle from the atlas's pixel array into the new frame
                // image, passing the atlas texture width with the array.
                this.atlasTool.CopyToImage(toModImage, pixelMap, atlas.Texture.Ref.Width, area, resaveGame);
            }
            return newAnim;
        }
        public SpriteAnimation CreateAnimation(string animationName)
        {
            SpriteAnimation theAnimation = new SpriteAnimation(animationName,this.systemProvider);
            // Example: owner id 42 and name "Walk" give "42_Walk" before sanitising.
            string assetFileName = this.assetState.OwningAssetIdOfThisState.ToString()+"_"+animationName;
            assetFileName = FileSystemHelper.SanitizeInvalidFileNames(assetFileName);
            ObjectHandle<SpriteAnimation> handle = assetCache.RequestHandleForAsset(theAnimation);
            this.QueueInitialSaveOfAnimation(theAnimation, assetFileName);

            // The id is registered and marked modified even while paused, so the state can list an
            // animation whose file is written only on unpause.
            this.assetState.RegisterAnimation(theAnimation.SerializedAssetId);
            this.assetState.AnimationsForEntityAreModified = true;
            this.PersistStateChanges();
            return theAnimation;
        }
        public void DisassociateAnimationFromEntity(ulong animationId)
        {
            // Only removes the id from the owned list; the animation asset and any cached handle
            // remain.
            assetState.UnregisterAnimation(animationId);
            this.PersistStateChanges();
        }
        public SpriteAnimationFrame AddNewFrameToAnimationForExistingImage(ulong animationId, ulong spriteImageId)
        {
            // The image is loaded straight from the asset cache, and the frame gets the 0.2 s
            // default duration.
            ObjectHandle<SpriteImage> imageReference = assetCache.LoadObject<SpriteImage>(spriteImageId);
            ObjectHandle<SpriteAnimation> resource = this.GetAnimationFromCache(animationId);
            SpriteAnimationFrame theFrame = new SpriteAnimationFrame(imageReference.Ref, .2f, this.systemProvider);
            resource.Ref.AddFrame(theFrame);
            this.QueueResaveOfSpriteAnimation(resource.Ref);
            
            this.assetState.AnimationsForEntityAreModified = true;
            this.PersistStateChanges();
            return theFrame;
        }
        public List<SpriteAnimationFrame> AddNewFramesToAnimation(ulong animationId, float frameDurationInSeconds, int frameCount, bool resaveGame = true)
        {
            List<SpriteAnimationFrame> newFrames = new List<SpriteAnimationFrame>();
            for(int i = 0; i < frameCount; i++)
            {
                // Passes false for each frame so the atlas tool is not asked to save every image;
                // one SaveGame follows if resaveGame is true.
                newFrames.Add(this.AddNewFrameToAnimation(animationId, frameDurationInSeconds, false));
            }
            if(resaveGame)
            {
                this.assetCache.SaveGame();
            }
            return newFrames;
        }
        public SpriteAnimationFrame AddNewFrameToAnimation(ulong animationId, float frameDurationInSeconds, bool resaveGame = true)
        {
            int dim = this.assetState.DefaultAnimationFrameDimensionsForAsset;
            // Every new frame gets a fresh atlas image sized by the asset default.
            ObjectHandle<SpriteImage> newImageReference = atlasTool.CreateSpriteImageForAsset(dim, resaveGame);

            ObjectHandle<SpriteAnimation> resource = this.GetAnimationFromCache(animationId);
            SpriteAnimationFrame theFrame = new SpriteAnimationFrame(newImageReference.Ref, frameDurationInSeconds, this.systemProvider);
            resource.Ref.AddFrame(theFrame);
            this.QueueResaveOfSpriteAnimation(resource.Ref);
            
            this.assetState.AnimationsForEntityAreModified = true;
            this.PersistStateChanges();
            return theFrame;
        }
        public void RemoveFrameFromAnimation(ulong frameId, ulong animationId)
        {
            ObjectHandle<SpriteAnimation> resource = this.GetAnimationFromCache(animationId);
            // Removes every frame carrying that id from the animation, then drops the frame from
            // the asset database. The frame's image is not touched.
            resource.Ref.AnimationFrames.RemoveAll((a) => { return a.Ref.SerializedAssetId == frameId; });
			this.assetCache.RemoveFromAssetDatabase(frameId, typeof(SpriteAnimationFrame), false);
			this.QueueResaveOfSpriteAnimation(resource.Ref);
            this.PersistStateChanges();
        }

		public SpriteAnimationFrame AddNewFrameToAnimation(ulong animationId)
		{
			// Uses a 0.2 second duration with resaveGame left true.
			return this.AddNewFrameToAnimation(animationId, .2f);
		}
		
		public SpriteAnimation GetDefaultAnimationForThisEntity()
		{
            // The first owned id is treated as the default; null is returned when none are owned.
            if(this.assetState.OwnedAnimations.Count == 0)
            {
                return null;
            }
            ulong animationId = this.assetState.OwnedAnimations[0];
            ObjectHandle<SpriteAnimation> reference = this.assetCache.LoadObject<SpriteAnimation>(animationId);
            return reference.Ref;
		}
		
		public List<ObjectHandle<SpriteAnimation>> AllAnimationsForThisEntity()
		{
			List<ulong> animIds = this.assetState.OwnedAnimations;
            List<ObjectHandle<SpriteAnimation>> toReturn = new List<ObjectHandle<SpriteAnimation>>();
			for(int i = 0; i <animIds.Count; i++)
			{
				ulong id = animIds[i];
				toReturn.Add(assetCache.LoadObject<SpriteAnimation>(id));
			}
			return toReturn;
		}
        public List<ulong> AllAnimationIdsForThisEntity()
        {
            // Returns a copy, so callers cannot alter the owned list.
            return new List<ulong>(this.assetState.OwnedAnimations);
        }

        private void QueueResaveOfSpriteAnimation(SpriteAnimation anim)
        {
            if(this.assetSavingIsPaused)
            {
                // Only the id is recorded; the animation is fetched again through the handle cache
                // at flush time.
                this.animationsModifiedDuringPause.Add(anim.SerializedAssetId);
            }
            else
            {
                this.assetCache.ResaveAsset(anim, true);
            }
        }
        private void QueueInitialSaveOfAnimation(SpriteAnimation anim, string fileName)
        {
            if(this.assetSavingIsPaused)
            {
                // The file location is not made yet; the flush creates it.
                this.animationsCreatedDuringPause.Add(new AnimationCreatedDuringPause(anim, fileName));
            }
            else
            {
                SerializedFileLocation dupeSafeFile = this.filePath.CreateDuplicateSafeAssetFileLocation<SpriteAnimation>(fileName);
                this.assetCache.SaveAssetToDisk(anim, dupeSafeFile);
            }
        }
        private ObjectHandle<SpriteAnimation> GetAnimationFromCache(ulong animationId)
        {
            ObjectHandle<SpriteAnimation> anim = null;
            // The first request loads and stores the handle, and later requests return that same
            // handle.
            if(!this.animationHandleCache.TryGetValue(animationId, out anim))
            {
                anim = this.assetCache.LoadObject<SpriteAnimation>(animationId);
                this.animationHandleCache[animationId] = anim;
            }
            return anim;
        }

        public void PauseAssetSaving()
        {
            this.assetSavingIsPaused = true;
            // Pausing is forwarded to the atlas tool when one is set.
            if(this.atlasTool!=null)
            {
                this.atlasTool.PauseAssetSaving();
            }
        }
        public void UnPauseAssetSaving(bool saveGame = true)
        {
            this.assetSavingIsPaused = false;
            if(this.atlasTool != null)
            {
                // The atlas tool is told not to save the game, so at most one SaveGame runs, at
                // the end of this method.
                this.atlasTool.UnPauseAssetSaving(false);
            }
            // A new animation's first save writes its current state, so any edits made while
            // paused are already included and a separate resave is skipped.
            foreach(var anim in this.animationsCreatedDuringPause)
            {
                this.animationsModifiedDuringPause.Remove(anim.Animation.SerializedAssetId);
            }
            // Both flushes pass false so that the single optional SaveGame below covers them.
            this.HandleSavingOfAnimationsCreatedDuringPause(false);
            this.HandleSavingOfModifiedAnimationsDuringPause(false);
            if(saveGame)
            {
                this.assetCache.SaveGame();
            }
        }

        private void HandleSavingOfAnimationsCreatedDuringPause(bool saveGame)
        {
            foreach(var animPair in this.animationsCreatedDuringPause)
            {
                this.assetCache.SaveAssetToDisk(animPair.Animation, this.filePath.CreateDuplicateSafeAssetFileLocation<SpriteAnimation>(animPair.FileName));
            }
            this.animationsCreatedDuringPause.Clear();
            if(saveGame)
            {
                this.assetCache.SaveGame();
            }
        }
        private void HandleSavingOfModifiedAnimationsDuringPause(bool saveGame)
        {    
            // Each id is resaved once through the handle cache, then the set is cleared; if a
            // write throws, the remaining ids stay queued.
            List<ulong> toSave = this.animationsModifiedDuringPause.ToList<ulong>();
            foreach(ulong id in toSave)
            {
                ObjectHandle<SpriteAnimation> anim = this.GetAnimationFromCache(id);
                this.assetCache.ResaveAsset(anim.Ref, false);
            }
            this.animationsModifiedDuringPause.Clear();
            if(saveGame)
            {
                this.assetCache.SaveGame();
            }
        }

		public void DisposeTool()
		{
            // Unpausing here with saveGame true writes all pending animations before
            // OnToolDisposed is raised.
            if(this.assetSavingIsPaused)
            {
                this.log.LogCriticalSource("WHY ARE YOU TRYING TO DISPOSE OF A TOOL WHILE IT'S STILL PAUSED YOU IDIOT", "Tools_SpriteAnimation");
                this.UnPauseAssetSaving(true);
            }
            OnToolDisposed(this,new ToolDisposedEventArgs(this));
        }
    }
}
