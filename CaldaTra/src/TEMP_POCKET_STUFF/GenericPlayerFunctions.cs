using System;
using System.Linq;
using CaldaTra.Engine;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Services;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    public static class GenericPlayerFunctions
    {
        /// <summary>
        /// Returns the overlay model bound to the first child of the managed overlay screen. If
        /// that child's DataContext is of some other type, it is replaced with a new
        /// GenericUIButtonOverlayModel. Returns null when there is no overlay manager, no screen,
        /// or no DataContext. Children[0] must exist, or the index throws.
        /// </summary>
        public static GenericUIButtonOverlayModel SetUIModel(EngineInstance engine, ISystemProvider loadedgameengine)
        {
            // i put this statement here becuase there is a insane amount of component that it checks through, and this is the most common place it would be called from, no point in making a function calll
            ObjectHandle<CGameOverlayStateManager> gamemanagerstate_r = engine.FindComponent<CGameOverlayStateManager>();

            // its never happened, but shoud check if the overlayscreen oo even exist
            if (gamemanagerstate_r != null && gamemanagerstate_r.Ref.ManagedUIScreen != null && gamemanagerstate_r.Ref.ManagedUIScreen.Ref != null && gamemanagerstate_r.Ref.ManagedUIScreen.Ref.Children[0].DataContext != null)
            {

                Type firstscreentype = gamemanagerstate_r.Ref.ManagedUIScreen.Ref.Children[0].DataContext.GetType(); //if its screeen is wrong, it makes a new one!
                Type playerscreentype = typeof(GenericUIButtonOverlayModel);
                if (firstscreentype != playerscreentype)
                {
                    GenericUIButtonOverlayModel gameoverlayscreen = new GenericUIButtonOverlayModel(loadedgameengine);
                    gamemanagerstate_r.Ref.ManagedUIScreen.Ref.Children[0].DataContext = gameoverlayscreen;
                    return (GenericUIButtonOverlayModel)gamemanagerstate_r.Ref.ManagedUIScreen.Ref.Children[0].DataContext;
                }
                else
                {
                    return (GenericUIButtonOverlayModel)gamemanagerstate_r.Ref.ManagedUIScreen.Ref.Children[0].DataContext;
                }
            }

            return null; 
        }

       
    }
}
