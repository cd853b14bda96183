/*
 * Data model for the tower defense overlay. Money, lives, wave, and the selected tower's cost,
 * attack speed, range, sprite and sprite rectangle are each exposed as an engine property so bound
 * UI can read them. Update copies these values from the CTowerDefenseGameManager found in the
 * active scene. It searches again whenever the handle is missing and drops a handle that no longer
 * resolves. With no manager found, fixed placeholder values are written instead.
 * InitializeProperties must run before Update or any property accessor, since each accessor reads
 * a property object it creates.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI.Widgets;
using System;

namespace CaldaTra.TEMP_POCKET_STUFF.TopDownObjects
{
    public class TowerDefenseButtonOverlayModel : BaseObject
    {



        /// <summary>
        /// Filled by searching the active scene, first in the constructor and again in Update while
        /// it is null.
        /// </summary>
        public ObjectHandle<CTowerDefenseGameManager> GameManager { get; set; } = null;

        public EventHandler<PlatformerButtonPressEventArgs> OnButtonPressed;

        /// <summary>
        /// Each constant is the key its property is created under in InitializeProperties; the
        /// metadata and property fields that follow each key hold the created definition and its
        /// instance.
        /// </summary>
        public const string PropertyNameTDPlyaerMoneyNumber = "TowerDefenseOverlayModel_PlayerMoneyNumber";
        private PropertyMetadata<float> TDPlayerMoneyNumberMetaDad;
        private Property<float> TDPlayerMoneyNumberProperty;
        public float TDPlayerMoneyNumber
        {
            get { return this.TDPlayerMoneyNumberProperty.Value; }
            set { this.TDPlayerMoneyNumberProperty.Value = value; }
        }
        public const string PorpertyNameTDLifeNumber = "TowerDefenseOverlayModel_LifeNumber";
        private PropertyMetadata<float> TDLifeNumberMetaDad;
        private Property<float> TDLifeNumberProperty;
        public float TDLifeNumber
        {
            get { return this.TDLifeNumberProperty.Value; }
            set { this.TDLifeNumberProperty.Value = value; }
        }
        public const string PropertyNameTDWaveNumber = "TowerDefenseOverlayModel_waveNumber";
        private PropertyMetadata<int> TDwaveNumberMetaData;
        private Property<int> TDwaveNumberProperty;
        public int TDwaveNumber
        {
            get { return this.TDwaveNumberProperty.Value; }
            set { this.TDwaveNumberProperty.Value = value; }
        }
        public const string PropertyNameTDcurrentTower = "TowerDefenseOverlayModel_currentTower2";
        private PropertyMetadata<ObjectHandle<STexture>> TDCurrentManagerTowerMetaData;
        private Property<ObjectHandle<STexture>> TDCurrentTowerProperty;
        /// <summary>
        /// Holds the sprite handle of the manager's current tower, or null when there is no
        /// manager.
        /// </summary>
        public ObjectHandle<STexture> TDCurrentManagerTowerTower
        {
            get { return this.TDCurrentTowerProperty.Value; }
            set { this.TDCurrentTowerProperty.Value = value; }
        }


        public const string PropertyNameTowerImageSource = "TowerDefenseOverlayModelTowerImageSource";
        private PropertyMetadata<Rectangle> TowerImageSourceMetaData;
        private Property<Rectangle> TowerImageSourceProperty;

        /// <summary>
        /// Paired with TDCurrentManagerTowerTower: the rectangle the manager reports for the
        /// current tower's sprite, or all zeros without a manager.
        /// </summary>
        public Rectangle TowerImageSource
        {
            get { return this.TowerImageSourceProperty.Value; }
            set { this.TowerImageSourceProperty.Value = value; }
        }


        public const string PropertyNameTowerCost = "TowerDefenseOverlayModelTowerCost";
        private PropertyMetadata<int> TDTowerCostMetaData;
        private Property<int> TDTowerCostProperty;

        public int TDTowerCostNumber
        {
            get { return this.TDTowerCostProperty.Value; }
            set { this.TDTowerCostProperty.Value = value; }
        }

        public const string PropertyNameTowerAttackSpeed = "TowerDefenseOverlayModelTowerAttackSpeed";
        private PropertyMetadata<float> TDTowerAttackSpeedMetaData;
        private Property<float> TDTowerAttackSpeedProperty;

        public float TDTowerAttackSpeedNumber
        {
            get { return this.TDTowerAttackSpeedProperty.Value; }
            set { this.TDTowerAttackSpeedProperty.Value = value; }
        }
        public const string PropertyNameTowerRange = "TowerDefenseOverlayModelTowerRange";
        private PropertyMetadata<float> TDTowerRangeMetaData;
        private Property<float> TDTowerRangeProperty;

        public float TDTowerRangeNumber
        {
            get { return this.TDTowerRangeProperty.Value; }
            set { this.TDTowerRangeProperty.Value = value; }
        }
     

        public TowerDefenseButtonOverlayModel(ISystemProvider systemProvider) : base(systemProvider)
        {
            // The active scene must resolve here, since FindComponentOfBaseType is called on it
            // directly.
            Scene scene = systemProvider.GetSystem<IEngineSystem>().Engine.SceneManager.ActiveScene.Ref;
            // The as cast yields null when the search result is not an
            // ObjectHandle<CTowerDefenseGameManager>, which leaves the retry to Update.
            this.GameManager = scene.FindComponentOfBaseType<CTowerDefenseGameManager>() as ObjectHandle<CTowerDefenseGameManager>;
        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();
            // Defaults are zero for the numbers, null for the sprite handle and an all-zero
            // rectangle; they hold until the first Update writes values.
            TDPlayerMoneyNumberMetaDad = this.CreateProperty<float>(PropertyNameTDPlyaerMoneyNumber, "category", "description", true, string.Empty, 0.0f);
            this.TDPlayerMoneyNumberProperty = this.GetProperty<float>(TDPlayerMoneyNumberMetaDad);

            TDLifeNumberMetaDad = this.CreateProperty<float>(PorpertyNameTDLifeNumber, "category", "description", true, string.Empty, 0.0f);
            this.TDLifeNumberProperty = this.GetProperty<float>(TDLifeNumberMetaDad);

            TDTowerCostMetaData = this.CreateProperty<int>(PropertyNameTowerCost, "category", "description", true, string.Empty, 0);
            this.TDTowerCostProperty = this.GetProperty<int>(TDTowerCostMetaData);

            TDTowerAttackSpeedMetaData = this.CreateProperty<float>(PropertyNameTowerAttackSpeed, "category", "description", true, string.Empty, 0.0f);
            this.TDTowerAttackSpeedProperty = this.GetProperty<float>(TDTowerAttackSpeedMetaData);

            TDTowerRangeMetaData = this.CreateProperty<float>(PropertyNameTowerRange, "category", "description", true, string.Empty, 0.0f);
            this.TDTowerRangeProperty = this.GetProperty<float>(TDTowerRangeMetaData);

            TDwaveNumberMetaData = this.CreateProperty<int>(PropertyNameTDWaveNumber, "category", "description", true, string.Empty, 0);

            this.TDwaveNumberProperty = this.GetProperty<int>(TDwaveNumberMetaData);

            TDCurrentManagerTowerMetaData = this.CreateProperty<ObjectHandle<STexture>>(PropertyNameTDcurrentTower, "category", "description", true, string.Empty, null);
            this.TDCurrentTowerProperty = this.GetProperty<ObjectHandle<STexture>>(TDCurrentManagerTowerMetaData);

            TowerImageSourceMetaData = this.CreateProperty<Rectangle>(PropertyNameTowerImageSource, "category", "description", true, string.Empty, new Rectangle(0, 0, 0, 0));
            this.TowerImageSourceProperty = this.GetProperty<Rectangle>(TowerImageSourceMetaData);
        }


        /// <summary>
        /// Each call writes every property, either from the manager or from placeholders, except a
        /// call that finds a stale handle.
        /// </summary>
        public void Update(GameTime time)
        {
            // Retried on every call while no manager is held, so a manager added to the scene
            // after construction is still picked up.
            if (this.GameManager == null)
            {
                Scene scene = systemProvider.GetSystem<IEngineSystem>().Engine.SceneManager.ActiveScene.Ref;
                this.GameManager = scene.FindComponentOfBaseType<CTowerDefenseGameManager>() as ObjectHandle<CTowerDefenseGameManager>;
            }

            
            if (this.GameManager != null)
            {
                // A handle whose Ref is null is treated as stale and cleared. On that call no
                // property is written, so the previous values remain until the next call searches
                // again.
                if (this.GameManager.Ref != null)
                {
                    this.TDPlayerMoneyNumber = GameManager.Ref.getCurrentMoney();
                    this.TDLifeNumber = GameManager.Ref.getCurrentLife();
                    this.TDwaveNumber = GameManager.Ref.managerCurrentWaveNumber;
                    this.TDTowerCostNumber = GameManager.Ref.getCurrentTowerCost();
                    this.TDTowerRangeNumber = GameManager.Ref.getCurrentTowerRange();
                    this.TDTowerAttackSpeedNumber = GameManager.Ref.getCurrentTowerAttackSpeed();
                    this.TDCurrentManagerTowerTower = GameManager.Ref.getCurrentTowerSprite();
                    this.TowerImageSource = GameManager.Ref.getCurrentTowerSpriteRect();
                }
                else
                {
                    GameManager = null;
                }
            }
            else
            {
                // Placeholder values used while no manager is held: money and life show 15, the
                // wave shows 99, and the tower fields are cleared.
                this.TDPlayerMoneyNumber = 15;
                this.TDLifeNumber = 15;
                this.TDwaveNumber = 99;
                this.TDTowerCostNumber =0;
                this.TDTowerRangeNumber =0;
                this.TDTowerAttackSpeedNumber =0;
                this.TDCurrentManagerTowerTower = null;
                this.TowerImageSource =new Rectangle(0,0,0,0);
            }
        }



    }


}
