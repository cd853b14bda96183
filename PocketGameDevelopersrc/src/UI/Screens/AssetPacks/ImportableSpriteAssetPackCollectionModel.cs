/*
 * Holds the observable list of asset-pack models that the collection screen's flow panel binds to
 * as its items source. It keeps the screen manager and system provider for later use. Its handler
 * re-raises a pack's SpriteToImportSelectedEventArgs as OnSpriteToImportSelected with the same
 * sender and arguments.
 */
using System;
using System.Threading.Tasks;
using CaldaTra.Structures;
using CaldaTra.Engine.Systems;
using CaldaTra.AssetPacks;
using CaldaTra.Extended.Cloud.Common;
using CaldaTra.Engine.Referencing;
using CaldaTra.UI.Widgets.Complex;
using CaldaTra.Threading;
using PocketGameDeveloper.src.UI.Screens.SpriteBuilder;
using CaldaTra.UI;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine;
using CaldaTra.Engine.Binding;
using Microsoft.Xna.Framework.Input.Touch;
using PocketGameDeveloper.Portable;
using Microsoft.Xna.Framework.Input;

namespace PocketGameDeveloper.src.UI.Screens.AssetPacks
{
    public class ImportableSpriteAssetPackCollectionModel : BasePropertyChangeNotifier
    {
        public event EventHandler<SpriteToImportSelectedEventArgs> OnSpriteToImportSelected;
        /// <summary>
        /// NotifyingList, so adding or removing packs is observed by the FlowPanel bound to
        /// SpriteAssetPacks.
        /// </summary>
        public NotifyingList<ImportableSpriteAssetPackModel> SpriteAssetPacks { get; set; }
        private ISystemProvider systemProvider;
        private ScreenManager screenManager;                      

        public ImportableSpriteAssetPackCollectionModel(ScreenManager screenManager, ISystemProvider systemProvider)
        {            
            this.systemProvider = systemProvider;
            this.screenManager = screenManager;
            SpriteAssetPacks = new NotifyingList<ImportableSpriteAssetPackModel>();     
        }        

        public async Task PopulateAsync()
        {                        
            
        }

        /// <summary>
        /// Forwards a pack's selection unchanged to subscribers; with no subscribers the selection
        /// is dropped.
        /// </summary>
        private void ToAdd_SelectedForUse(object sender, SpriteToImportSelectedEventArgs e)
        {
            string pathToAnimationExported = e.PathToAssetManifest;
            if(OnSpriteToImportSelected != null)
                OnSpriteToImportSelected.Invoke(sender, e);
        }
    }    
}
