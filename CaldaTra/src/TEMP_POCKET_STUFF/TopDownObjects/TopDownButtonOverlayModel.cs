/*
 * Exposes a health value, an NPC dialogue text, an NPC-panel flag, an NPC icon texture handle and
 * that icon's source rectangle as engine properties, and refreshes them on each Update from a
 * player component in the active scene. The constructor looks up only a CMazePlayer. Update
 * searches for all three player types again whenever every handle is null. It then reads from the
 * first non-null handle, in the order maze, CRPGPlayer, sprite-based. The public accessors read
 * Property fields that are assigned only in InitializeProperties, so they depend on it having run
 * first.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using System;

namespace CaldaTra.TEMP_POCKET_STUFF.TopDownObjects
{
    public class TopDownButtonOverlayModel: BaseObject
    {
        /// <summary>
        /// Each constant is the key under which its property is created in InitializeProperties,
        /// and other code must use the same string to find that value.
        /// </summary>
        public const string PropertyNameTopDownHealthBarNumber = "TopDownButtonOverlayModel_TopDownHealthBarNumber";
        private PropertyMetadata<float> TopDownHealthBarNumberMetadata;
        Property<float> TopDownHealthBarNumberProperty;

        public const string PropertyNameTopDownNPCText = "TopDownButtonOverlayModel_NPCText";
        private PropertyMetadata<string> TopDownNPCTextMetadata;
        Property<string> npcTextProperty;


        public const string PropertyNameTopDownShowNPCPanel = "TopDownButtonOverlayModel_ShowNPCPanel";
        private PropertyMetadata<bool> TopDownShowNPCPanelMetadata;
        Property<bool> showNPCPanelProperty;


        public const string PropertyNameNPCIconImage = "PlatformButtonOverlayModel_NPCIcon";
        private PropertyMetadata<ObjectHandle<STexture>> NPCIconImageMetaData;
        Property<ObjectHandle<STexture>> NPCIconImageProperty;

        
        public const string PropertyNameNPCIconRectangle = "TowerDefenseOverlayModelTowerImageSource";
        private PropertyMetadata<Rectangle> NPCIconImagePropertySourceMetaData;
        Property<Rectangle> NPCIconImagePropertySourceProperty;



        public float TopDownHealthBarNumber
        {
            get
            {
                return TopDownHealthBarNumberProperty.Value;
            }

            set
            {
                TopDownHealthBarNumberProperty.Value = value;
            }
        }

        public string NPCText
        {
            get
            {
                return npcTextProperty.Value;
            }

            set
            {
                npcTextProperty.Value = value;
            }
        }

        public bool ShowNPCPanel
        {
            get
            {
                return showNPCPanelProperty.Value;
            }

            set
            {
                showNPCPanelProperty.Value = value;
            }
        }

        public ObjectHandle<STexture> NPCIconImage
        {
            get
            {
                return NPCIconImageProperty.Value;
            }

            set
            {
                NPCIconImageProperty.Value = value;
            }
        }

        public Rectangle NPCIconImagePropertySource
        {
            get
            {
                return NPCIconImagePropertySourceProperty.Value;
            }

            set
            {
                NPCIconImagePropertySourceProperty.Value = value;
            }
        }

        /// <summary>
        /// The three player handles are alternatives: Update reads from only one of them per call,
        /// chosen by the order of its if/else chain.
        /// </summary>
        public ObjectHandle<CMazePlayer> PlayerForInput { get; set; }
        public ObjectHandle<CRPGPlayer> Player2ForInput { get; set; }
        public ObjectHandle<CRPGPlayer_SpriteBased> Player3ForInput { get; set; }

        public TopDownButtonOverlayModel(ISystemProvider systemProvider) : base(systemProvider)
        {
            // This reads ActiveScene.Ref without a null check, so a scene must already be active
            // when the model is constructed.
            var scene = systemProvider.GetSystem<IEngineSystem>().Engine.SceneManager.ActiveScene.Ref;
            // The `as` cast gives null if the returned handle is not an ObjectHandle<CMazePlayer>,
            // and Update then searches again.
            PlayerForInput = scene.FindComponentOfBaseType<CMazePlayer>() as ObjectHandle<CMazePlayer>;

        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();

            // Each property follows the same two steps: create its metadata under its key, with
            // the last argument typed to match the property, then fetch the Property object that
            // the accessor wraps.
            TopDownHealthBarNumberMetadata = this.CreateProperty(
                PropertyNameTopDownHealthBarNumber,
                "category", "description",
                true, string.Empty, 0f);
            TopDownHealthBarNumberProperty = this.GetProperty(TopDownHealthBarNumberMetadata, false);

            TopDownNPCTextMetadata = this.CreateProperty(
                PropertyNameTopDownNPCText,
                "category", "description",
                true, string.Empty, "nothing");
            npcTextProperty = this.GetProperty(TopDownNPCTextMetadata, false);

            TopDownShowNPCPanelMetadata = this.CreateProperty(
                PropertyNameTopDownShowNPCPanel,
                "category", "description",
                true, string.Empty, false);
            showNPCPanelProperty = this.GetProperty(TopDownShowNPCPanelMetadata, false);


            NPCIconImageMetaData = this.CreateProperty(
                PropertyNameNPCIconImage,
                "category", "description",
                true, string.Empty, (ObjectHandle<STexture>)null);
            NPCIconImageProperty = this.GetProperty(NPCIconImageMetaData, false);


            NPCIconImagePropertySourceMetaData = 
                this.CreateProperty(PropertyNameNPCIconRectangle, "category", "description", 
                    true, string.Empty, new Rectangle(0, 0, 0, 0));
            NPCIconImagePropertySourceProperty = 
                this.GetProperty(NPCIconImagePropertySourceMetaData, false);
        }

        public void Update(GameTime time)
        {

            // The search runs only while all three handles are null. Once any one is found, the
            // others are not looked up until that handle is cleared. For example, if a maze player
            // is found at construction, Player2ForInput and Player3ForInput stay null.
            if (PlayerForInput == null && Player2ForInput == null && Player3ForInput == null)
            {
                var scene = systemProvider.GetSystem<IEngineSystem>().Engine.SceneManager.ActiveScene.Ref;
                PlayerForInput = scene.FindComponentOfBaseType<CMazePlayer>() as ObjectHandle<CMazePlayer>;
                Player2ForInput = scene.FindComponentOfBaseType<CRPGPlayer>() as ObjectHandle<CRPGPlayer>;
                Player3ForInput = scene.FindComponentOfBaseType<CRPGPlayer_SpriteBased>() as ObjectHandle<CRPGPlayer_SpriteBased>;
            }


            // The maze player takes precedence. The CRPGPlayer branches run only when
            // PlayerForInput is null.
            if (PlayerForInput != null)
            {
                if (PlayerForInput.Ref != null)
                {
                    TopDownHealthBarNumber = PlayerForInput.Ref.getHealth();
                    // When the player is not touching an NPC, only the panel flag is reset.
                    // NPCText, NPCIconImage and the source rectangle keep their last values until
                    // the next contact overwrites them.
                    if (PlayerForInput.Ref.touchingNPC)
                    {
                        NPCText = PlayerForInput.Ref.getCurrentNPCText();
                        NPCIconImage = PlayerForInput.Ref.getCurrentNPCIcon();
                        NPCIconImagePropertySource = PlayerForInput.Ref.getCurrentNPCIconSourceRect();
                        ShowNPCPanel = true;
                    }
                    else
                    {
                        ShowNPCPanel = false;
                    }
                }
                else
                {
                    // The handle still exists but no longer refers to a live component, so it is
                    // dropped. If the other two handles are also null, the next Update runs the
                    // scene search again.
                    PlayerForInput = null;
                }
            }





            else if (Player2ForInput != null)
            {
                // This is the same refresh as the maze branch, but it reads from the CRPGPlayer
                // handle.
                if (Player2ForInput.Ref != null)
                {
                    TopDownHealthBarNumber = Player2ForInput.Ref.getHealth();
                    if (Player2ForInput.Ref.touchingNPC)
                    {
                        NPCText = Player2ForInput.Ref.getCurrentNPCText();
                        NPCIconImage = Player2ForInput.Ref.getCurrentNPCIcon();
                        NPCIconImagePropertySource = Player2ForInput.Ref.getCurrentNPCIconSourceRect();
                        ShowNPCPanel = true;
                    }
                    else
                    {
                        ShowNPCPanel = false;
                    }
                }
                else
                {
                    // Clearing the stale handle lets a later Update fall through to the
                    // sprite-based player, or search again if none remains.
                    Player2ForInput = null;
                }
            }

            else if (Player3ForInput != null)
            {
                // The sprite-based player is used only when both earlier handles are null.
                if (Player3ForInput.Ref != null)
                {
                    TopDownHealthBarNumber = Player3ForInput.Ref.getHealth();
                    if (Player3ForInput.Ref.touchingNPC)
                    {
                        NPCText = Player3ForInput.Ref.getCurrentNPCText();
                        NPCIconImage = Player3ForInput.Ref.getCurrentNPCIcon();
                        NPCIconImagePropertySource = Player3ForInput.Ref.getCurrentNPCIconSourceRect();
                        ShowNPCPanel = true;
                    }
                    else
                    {
                        ShowNPCPanel = false;
                    }
                }
                else
                {
                    Player3ForInput = null;
                }
            }


            else
            {
                // This is reached when no player component was found, or when a stale handle was
                // just cleared in an earlier call. Only the health value is set, and the NPC
                // properties keep whatever they held.
                TopDownHealthBarNumber = 15;
            }


        }

        /// <summary>
        /// This is a public delegate field rather than an event, so outside code can assign,
        /// replace or invoke it directly.
        /// </summary>
        public System.EventHandler<PlatformerButtonPressEventArgs> OnButtonPressed;


    }
}
