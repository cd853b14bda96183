/*
 * Builds an on-screen control overlay for a tower defense game and keeps it in step with a model.
 * The full constructor lays out the overlay. It adds a directional-pad image carrying four routing
 * buttons, plus a submit button, A and B buttons, and a wide sell-menu button holding a panel with
 * the selected tower's image and its cost, range and fire-rate readouts. Money, life and wave
 * readouts are added as well. Fixed labels get literal text, and each value readout gets a one-way
 * DataBinding with a converter that turns numbers into strings. Update forwards every frame to the
 * model, first taking the model from DataContext if the lighter constructor left it unset.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.Engine.Binding;
using CaldaTra.TEMP_POCKET_STUFF.TopDownObjects;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    public class TowerDefenseButtonOverlayScreen : UIControl
    {
        /// <summary>
        /// Stays null when the systemProvider-only constructor is used; Update fills it from
        /// DataContext once that is assigned.
        /// </summary>
        TowerDefenseButtonOverlayModel model;

        IAssetCacheSystem assetCache;
        IFilePathSystem filePath;
        TextBlock moneyNumber;
        public TextBlock moneyTitle;
        TextBlock lifeNumber;
		public TextBlock lifeTitle;
        TextBlock waveNumber;
		public TextBlock waveTitile;
        UIControl secondaryPanel;
        int poopLoopCounter =0;
        /// <summary>
        /// Texture handles for the pad and face buttons, each handed straight to an ImagePanel in
        /// the full constructor.
        /// </summary>
        ObjectHandle<STexture> QuadButtonTexture;
        ObjectHandle<STexture> AButtonTexture;
        ObjectHandle<STexture> BButtonTexture;
        bool pooploop;

        /// <summary>
        /// Builds no children, so an overlay made this way has no buttons or readouts.
        /// </summary>
        public TowerDefenseButtonOverlayScreen(ISystemProvider systemProvider) : base(systemProvider)
        {
            
        }
        public TowerDefenseButtonOverlayScreen(TowerDefenseButtonOverlayModel model, ObjectHandle<STexture> quadButtonTexture, ObjectHandle<STexture> aButtonTexture, ObjectHandle<STexture> bButtonTexture, ISystemProvider systemProvider) : base (systemProvider)
        {
            this.model = model;
			// Set before any binding is added, so the overlay's DataContext is the model by the
			// time the children's bindings exist.
			DataContext = model;
            QuadButtonTexture = quadButtonTexture;
            AButtonTexture = aButtonTexture;
            BButtonTexture = bButtonTexture;

			
            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            filePath = systemProvider.GetSystem<IFilePathSystem>();

			// The submit button and the pad image share one rectangle (X .1, Y .7, 0.3 by 0.25).
			// The pad image is added afterwards as a sibling, and the four direction buttons hang
			// off the image rather than off this button.
			var submitButton = new InputRoutingButton("PGDY", systemProvider);
            submitButton.Width = .3f;
            submitButton.X = .1f;
			submitButton.Height = .25f;
			submitButton.Y = .7f;
			AddChild(submitButton);


            var ImageQuadButton = new ImagePanel(QuadButtonTexture, systemProvider);
            ImageQuadButton.Width = .3f;
            ImageQuadButton.X = .1f;
            ImageQuadButton.Height = .25f;
            ImageQuadButton.Y = .7f;
            AddChild(ImageQuadButton);

            // Up and down are centred horizontally (X .35 plus width .3 reaches .65). Up spans Y
            // -.02 to .38 and down spans .65 to 1.05. Left covers X 0 to .4 and right covers .6 to
            // 1.0, both over Y .1 to .9, so their corners overlap the up and down areas.
            var topButton = new InputRoutingButton("PGDUp", systemProvider);
			topButton.Width = .3f;
			topButton.X = .35f;
			topButton.Height = .4f;
			topButton.Y = -.02f;
			ImageQuadButton.AddChild(topButton);


            var botButton = new InputRoutingButton("PGDDown", systemProvider);
			botButton.Width = .3f;
			botButton.X = .35f;
			botButton.Height = .4f;
			botButton.Y = .65f;
            ImageQuadButton.AddChild(botButton);

            var leftButton = new InputRoutingButton("PGDLeft", systemProvider);
			leftButton.Width = .4f;
			leftButton.X = .0f;
			leftButton.Height = .8f;
			leftButton.Y = .1f;
			ImageQuadButton.AddChild(leftButton);

            var rightButton = new InputRoutingButton("PGDRight", systemProvider);
			rightButton.Width = .4f;
			rightButton.X = .6f;
			rightButton.Height = .8f;
			rightButton.Y = .1f;
            ImageQuadButton.AddChild(rightButton);
            
            // Occupies the right fifth at full height (X .8 to 1.0). The secondary panel and the
            // cost, range and fire-rate rows are its children, not children of the overlay.
            var toggleSellMenuButton = new InputRoutingButton("PGDX", systemProvider);
            toggleSellMenuButton.UIStyleVariant = 1;
            toggleSellMenuButton.Width = .2f;
            toggleSellMenuButton.Height = 1f;
			toggleSellMenuButton.Y = 0f;
			toggleSellMenuButton.X = 0.8f;
			AddChild(toggleSellMenuButton);


			// Inset within the sell button, 0.8 wide from X .1 to .9, and carries only the tower
			// image.
			secondaryPanel = new UIControl(systemProvider);
            secondaryPanel.UIStyleVariant = 2;
            secondaryPanel.X = .1f;
			secondaryPanel.Width = .8f;
            secondaryPanel.Height = .2f;
            secondaryPanel.Y = .1f;
			toggleSellMenuButton.AddChild(secondaryPanel);

            ImagePanel currentTowerImage = new ImagePanel(systemProvider);
            // Two bindings on one panel: one supplies the image and the other its source, both
            // taken from the named model entries.
            currentTowerImage.AddBinding( new DataBinding("UIImagePanelImage", "TowerDefenseOverlayModel_currentTower2", systemProvider));
            currentTowerImage.AddBinding(new DataBinding("UIImageSource", "TowerDefenseOverlayModelTowerImageSource", systemProvider));
            currentTowerImage.Width = .7f;
            currentTowerImage.Height = .8f;
            currentTowerImage.Y = .1f;
            currentTowerImage.X = .15f;
            secondaryPanel.AddChild(currentTowerImage);

            moneyTitle = new TextBlock(systemProvider);
            moneyTitle.Width = .04f;
            moneyTitle.Height = .1f;
            moneyTitle.X = .82f;
            moneyTitle.Y = .01f;
            moneyTitle.Text = "Money: ";
            AddChild(moneyTitle);

            moneyNumber = new TextBlock(systemProvider);
            moneyNumber.Width = .1f;
            moneyNumber.Height = .1f;
            moneyNumber.X = .89f;
            moneyNumber.Y = .01f;
            var moneyNumberBind = new DataBinding("UITextBlockText", "TowerDefenseOverlayModel_PlayerMoneyNumber", systemProvider);
            // Source-to-target only, so the converter's forward method formats the number as text.
            // A null source shows an empty string.
            moneyNumberBind.BindMode = BindingMode.SourceToTarget;
            moneyNumberBind.DataConverter = new TargetStringToFloatConverter();
            moneyNumber.AddBinding(moneyNumberBind);
            AddChild(moneyNumber);

            // Unlike the other readouts, no Height is set here, so this label keeps whatever
            // default TextBlock uses.
            lifeTitle = new TextBlock(systemProvider);
            lifeTitle.Width = .05f;
			lifeTitle.X = .9255f;
			lifeTitle.Y = .01f;
			lifeTitle.Text = "Life: ";
			AddChild(lifeTitle);
	
			lifeNumber = new TextBlock(systemProvider);
			lifeNumber.Width = .1f;
			lifeNumber.Height = .1f;
			lifeNumber.X = .97f;
			lifeNumber.Y = .01f;
			var lifeNumberBind = new DataBinding("UITextBlockText", "TowerDefenseOverlayModel_LifeNumber", systemProvider);
			lifeNumberBind.BindMode = BindingMode.SourceToTarget;
			lifeNumberBind.DataConverter = new TargetStringToFloatConverter();
			lifeNumber.AddBinding(lifeNumberBind);
			AddChild(lifeNumber);



			waveTitile = new TextBlock(systemProvider);
			waveTitile.Width = .05f;
			waveTitile.X = .82f;
			waveTitile.Y = .05f;
			waveTitile.Text = "Wave: ";
			AddChild(waveTitile);

			waveNumber = new TextBlock(systemProvider);
			waveNumber.Width = .1f;
			waveNumber.Height = .1f;
			waveNumber.X = .9f;
			waveNumber.Y = .05f;
			var waveNumberBind = new DataBinding("UITextBlockText", "TowerDefenseOverlayModel_waveNumber", systemProvider);
			waveNumberBind.BindMode = BindingMode.SourceToTarget;
			// The wave value goes through the int converter, so its source must be a boxed int. A
			// boxed float or double fails the unboxing cast with an InvalidCastException.
			waveNumberBind.DataConverter = new TargetStringToIntConverter();
			waveNumber.AddBinding(waveNumberBind);
			AddChild(waveNumber);


			// Label and value pairs sit in rows at Y .4, .5 and .6 inside the sell button,
			// left-aligned, with the value X shifted per row to clear the label's length.
			var Cost = new TextBlock(systemProvider);
			Cost.X = .05f;
			Cost.Y = .4f;
			Cost.HorizontalAlignment = HorizontalAlignment.Left;
			Cost.Text = "Cost: ";
			toggleSellMenuButton.AddChild(Cost);

			var CostStat = new TextBlock(systemProvider);
			CostStat.X = .5f;
			CostStat.Y = .4f;
			CostStat.HorizontalAlignment = HorizontalAlignment.Left;
			toggleSellMenuButton.AddChild(CostStat);
            var costConvertBind = new DataBinding("UITextBlockText", "TowerDefenseOverlayModelTowerCost", systemProvider);
            costConvertBind.BindMode = BindingMode.SourceToTarget;
            costConvertBind.DataConverter = new TargetStringToIntConverter();
			CostStat.AddBinding(costConvertBind);

			var RangeText = new TextBlock(systemProvider);
			RangeText.X = .05f;
			RangeText.Y = .5f;
			RangeText.HorizontalAlignment = HorizontalAlignment.Left;
			RangeText.Text = "Range: ";
			toggleSellMenuButton.AddChild(RangeText);

			var RangeStat = new TextBlock(systemProvider);
			RangeStat.X = .55f;
			RangeStat.Y = .5f;
			RangeStat.HorizontalAlignment = HorizontalAlignment.Left;
			toggleSellMenuButton.AddChild(RangeStat);
			var towerRange = new DataBinding("UITextBlockText", "TowerDefenseOverlayModelTowerRange", systemProvider);
            towerRange.BindMode = BindingMode.SourceToTarget;
            towerRange.DataConverter = new TargetStringToFloatConverter();
			RangeStat.AddBinding(towerRange);


			var fireRate = new TextBlock(systemProvider);
			fireRate.X = .05f;
			fireRate.Y = .6f;
			fireRate.HorizontalAlignment = HorizontalAlignment.Left;
			fireRate.Text = "Fire Rate: ";
			toggleSellMenuButton.AddChild(fireRate);



			var fireRateSpeed = new TextBlock(systemProvider);
			fireRateSpeed.X = .725f;
			fireRateSpeed.Y = .6f;
			fireRateSpeed.HorizontalAlignment = HorizontalAlignment.Left;
			toggleSellMenuButton.AddChild(fireRateSpeed);

			var towerAttackSpeed = new DataBinding("UITextBlockText", "TowerDefenseOverlayModelTowerAttackSpeed", systemProvider);
            towerAttackSpeed.BindMode = BindingMode.SourceToTarget;
            towerAttackSpeed.DataConverter = new TargetStringToFloatConverter();
			fireRateSpeed.AddBinding(towerAttackSpeed);

            // The B and A buttons sit at X .8 and .9 along the bottom, inside the area the sell
            // button covers. Each shows its texture through an ImagePanel child.
            InputRoutingButton bButton = new InputRoutingButton("PGDB", systemProvider);
            bButton.Width = .1f;
            bButton.X = .8f;
            bButton.Height = .2f;
            bButton.Y = .8f;
            AddChild(bButton);
            ImagePanel bButtonImage = new ImagePanel(BButtonTexture, systemProvider);
            bButton.AddChild(bButtonImage);

            InputRoutingButton aButton = new InputRoutingButton("PGDA", systemProvider);
            aButton.Width = .1f;
            aButton.X = .9f;
            aButton.Height = .2f;
            aButton.Y = .8f;
            AddChild(aButton);
            ImagePanel aButtonImage = new ImagePanel(AButtonTexture, systemProvider);
            aButton.AddChild(aButtonImage);
        }
        

        /// <summary>
        /// The base update runs first, then either the model is picked up or the model is advanced,
        /// never both in the same frame.
        /// </summary>
        public override void Update(GameTime time)
        {
            base.Update(time);
            if (model == null)
            {
                if (DataContext != null)
                {
                    // Direct cast, so a DataContext of any other type throws an
                    // InvalidCastException here on every frame until it is replaced.
                    model = (TowerDefenseButtonOverlayModel)DataContext;
                }
            } else
            {
                // The model's own per-frame logic runs only from here, so the game state it drives
                // advances only while this overlay is updated.
                model.Update(time);
            }
           
        }

/// <summary>
/// Converts boxed float values for one-way text bindings.
/// </summary>
public class TargetStringToFloatConverter: IDataConverter
{
	public object ConvertFromSourceToTarget(object source)
		{
			if (source == null)
			{
				return "";
			}

			// Unboxing requires the source to be a boxed float exactly; for example 12.5f gives
			// "12.5". ToString uses the current culture, so the decimal separator can vary.
			return ((float)source).ToString();

		}

	public object ConvertFromTargetBackToSource(object target)
		{
			// The discarded cast only checks that the target is a boxed float, throwing an
			// InvalidCastException otherwise. The value returned is the target's text.
			_ = (float)target;
			return target != null ? target.ToString() : "";
		}
}

/// <summary>
/// Same as the float converter, but for boxed int values such as wave number and tower cost.
/// </summary>
public class TargetStringToIntConverter: IDataConverter
{
	public object ConvertFromSourceToTarget(object source)
		{
			if (source == null)
			{
				return "";
			}

			// For example, a boxed 3 becomes "3". A boxed long or float is not accepted by this
			// unboxing cast.
			return ((int)source).ToString();

		}

	public object ConvertFromTargetBackToSource(object target)
		{
			// The discarded cast checks the target is a boxed int before its text is returned.
			_ = (int)target;
			return target != null ? target.ToString() : "";
		}
}
	}
}
