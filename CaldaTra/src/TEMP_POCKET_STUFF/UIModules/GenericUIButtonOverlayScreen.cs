/*
 * Button overlay screen that drives a GenericUIButtonOverlayModel on each Update. With no model
 * from the constructor, it waits for a DataContext, replacing one of any other type with a fresh
 * model or adopting a matching one; afterwards each Update forwards the game time to the model.
 */
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;

namespace CaldaTra.TEMP_POCKET_STUFF.UIModules
{
    public class GenericUIButtonOverlayScreen : UIControl
    {
        private GenericUIButtonOverlayModel model;
        private IAssetCacheSystem assetCache;

        public GenericUIButtonOverlayScreen(ISystemProvider systemProvider) : base(systemProvider)
        {
        }

        public GenericUIButtonOverlayScreen(GenericUIButtonOverlayModel model, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.model = model;
        }

        public override void Update(Microsoft.Xna.Framework.GameTime time)
        {
            base.Update(time);

            if (model == null) // wait for data context to update, or create a new one.
            {
                if(DataContext != null)
                {
                    // Exact type comparison, so a subclass of the model counts as a different type
                    // and is replaced.
                    if(DataContext.GetType() != typeof(GenericUIButtonOverlayModel))
                    {
                        var model = new GenericUIButtonOverlayModel(systemProvider);
                        DataContext = model;
                        this.model = (GenericUIButtonOverlayModel)DataContext;
                    }
                    else
                    {
                        this.model = (GenericUIButtonOverlayModel)DataContext;
                    }
                }
            }
            else // update
            {
                // The frame that adopts the model does not update it; updates begin on the
                // following frame.
                model.Update(time);
            }
        }
    }
}
