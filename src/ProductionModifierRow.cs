/*
 * Shows a row of icons that break down one building's production speed, and refreshes it every
 * frame. Awake creates each icon once from the prefab inside the grid. Each starts hidden with
 * empty text, and gets a fixed sprite where one is known in advance. Update then reads
 * displayedBuilding, writes the overall speed label and switches each icon on or off with a fresh
 * hover text taken from the building's modifier fields. Nothing is drawn until displayedBuilding
 * is set, and the grid lays the icons out in creation order, skipping hidden ones.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProductionModifierRow : MonoBehaviour
{
    public Text label;
    public GridLayoutGroup gridLayoutGroup;
    public GameObject dynamicIconPrefab;
    /// <summary>
    /// While this is null, Update returns at once and every icon keeps whatever state it last had.
    /// </summary>
    public Building displayedBuilding;

    /// <summary>
    /// Awake assigns every icon field, so any reference set in the inspector is replaced by a newly
    /// created icon.
    /// </summary>
    public DynamicItemIcon disabledIcon;
    public DynamicItemIcon workerIcon;
    public DynamicItemIcon upgradeIcon;
    public DynamicItemIcon omniUpgradeIcon;
    public DynamicItemIcon globalSpeedIcon;
    public DynamicItemIcon buildingTypeSpeedIcon;
    public DynamicItemIcon happinessIcon;
    public DynamicItemIcon steamIcon;
    public DynamicItemIcon fireBoostIcon;
    public DynamicItemIcon waterBoostIcon;
    public DynamicItemIcon earthBoostIcon;
    public DynamicItemIcon airBoostIcon;
    public DynamicItemIcon waterIntakeIcon;
    public DynamicItemIcon fishingBonusIcon;

    private void Awake()
    {

        // This hover text is fixed here; Update only toggles this icon's visibility from
        // building.isInactive.
        disabledIcon = GetNewIcon();
        disabledIcon.iconImage.sprite = IconManager.Instance.activeStateOff;
        disabledIcon.defaultHoverText = TextDisplay.Text("MessageInactiveNoWorkers");

        workerIcon = GetNewIcon();
        workerIcon.iconImage.sprite = IconManager.Instance.worker;
      
        upgradeIcon = GetNewIcon();
        upgradeIcon.iconImage.sprite = IconManager.Instance.upgrade;

        omniUpgradeIcon = GetNewIcon();
        omniUpgradeIcon.iconImage.sprite = IconManager.Instance.omnistone;

        globalSpeedIcon = GetNewIcon();
        globalSpeedIcon.iconImage.sprite = IconManager.Instance.productionTime;

        // No sprite is set here because Update assigns it from the displayed building's type each
        // frame the icon is shown.
        buildingTypeSpeedIcon = GetNewIcon();
       

        // The sprite is assigned in Update whenever the icon is shown.
        happinessIcon = GetNewIcon();
   

        steamIcon = GetNewIcon();
        steamIcon.iconImage.sprite = IconManager.Instance.categoryPower;

        fireBoostIcon = GetNewIcon();
        fireBoostIcon.iconImage.sprite = IconManager.Instance.elementalFireBoost;

        waterBoostIcon = GetNewIcon();
        waterBoostIcon.iconImage.sprite = IconManager.Instance.elementalWaterBoost;

        earthBoostIcon = GetNewIcon();
        earthBoostIcon.iconImage.sprite = IconManager.Instance.elementalEarthBoost;

        airBoostIcon = GetNewIcon();
        airBoostIcon.iconImage.sprite = IconManager.Instance.elementalAirBoost;

        waterIntakeIcon = GetNewIcon();
        // These two sprites come from the item lookup rather than from fixed fields on the icon
        // manager.
        waterIntakeIcon.iconImage.sprite = IconManager.SpriteForItem(ItemType.UtilityNearbyWater);

        fishingBonusIcon = GetNewIcon();
        fishingBonusIcon.iconImage.sprite = IconManager.SpriteForItem(ItemType.UtilityNearbyFishingTiles);

    }

      

    
    private void Update()
    {
        if(null == displayedBuilding)
        {
            return;
        }
        
        Building building = displayedBuilding;
        // The starting value of 1 is replaced on the next line by the building's own multiplier.
        float productionSpeed = 1f;
       
        productionSpeed = building.productionMultiplier;

        label.text = TextDisplay.FormattedKeyValue("ProductionSpeed", TextDisplay.Percent(productionSpeed));
        // Any multiplier under 1 colours the label red. For example, 0.8 turns it red, while 1.0
        // or 1.5 leaves it white.
        if (productionSpeed < 1f)
        {
            label.color = Color.red;
        }
        else
        {
            label.color = Color.white;
        }

        disabledIcon.gameObject.SetActive(building.isInactive);

        // Each modifier icon from here on is shown only for a strictly positive modifier; a zero
        // or negative value hides it. Happiness is the one exception.
        if (building.productionModifierWorkers > 0f)
        {
            workerIcon.gameObject.SetActive(true);
            workerIcon.defaultHoverText = TextDisplay.FormattedKeyValue("SpeedModifierExtraWorkers", TextDisplay.SignedPercent(building.productionModifierWorkers));
        } else
        {
            workerIcon.gameObject.SetActive(false);
        }

        if (building.productionModifierUpgrades > 0f)
        {
            upgradeIcon.gameObject.SetActive(true);
            // The icon's number is the upgrade count, while its hover text shows the percentage
            // those upgrades add.
            upgradeIcon.text.text = building.speedUpgradeCount.ToString();
            upgradeIcon.defaultHoverText = TextDisplay.FormattedKeyValue("SpeedModifierUpgrades", TextDisplay.SignedPercent(building.productionModifierUpgrades));
        }
        else
        {
            upgradeIcon.gameObject.SetActive(false);
        }

        if (building.productionModifierOmnistones > 0f)
        {
            omniUpgradeIcon.gameObject.SetActive(true);
            // The number shown is the building's level of the omnistone bonus upgrade, not the
            // percentage.
            omniUpgradeIcon.text.text = building.LevelOfUpgrade(RecipeType.UpgradeOmnistoneBonus).ToString();            
            omniUpgradeIcon.defaultHoverText = TextDisplay.FormattedKeyValue("SpeedModifierOmniUpgrades", TextDisplay.SignedPercent(building.productionModifierOmnistones));
        }
        else
        {
            omniUpgradeIcon.gameObject.SetActive(false);
        }

        if (building.productionModifierResearchGlobalSpeed > 0f)
        {
            globalSpeedIcon.gameObject.SetActive(true);
            globalSpeedIcon.defaultHoverText = TextDisplay.FormattedKeyValue("SpeedModifierGlobal", TextDisplay.SignedPercent(building.productionModifierResearchGlobalSpeed));
        }
        else
        {
            globalSpeedIcon.gameObject.SetActive(false);
        }

        if (building.productionModifierBuildingType > 0f)
        {
            // The sprite is reassigned every frame the icon is visible, so it always matches the
            // type of the building now displayed.
            buildingTypeSpeedIcon.iconImage.sprite = IconManager.SpriteForBuilding(building.type);
            buildingTypeSpeedIcon.gameObject.SetActive(true);
            buildingTypeSpeedIcon.defaultHoverText = TextDisplay.FormattedKeyValue("SpeedModifierBuildingType", TextDisplay.SignedPercent(building.productionModifierBuildingType));
        }
        else
        {
            buildingTypeSpeedIcon.gameObject.SetActive(false);
        }

        // Happiness is shown for any non-zero modifier, positive or negative, with the same sprite
        // and hover format in both branches; only exactly zero hides it.
        if (building.productionModifierHappiness > 0f)
        {
            happinessIcon.gameObject.SetActive(true);
            happinessIcon.iconImage.sprite = IconManager.Instance.happinessGeneral;
            happinessIcon.defaultHoverText = TextDisplay.FormattedKeyValue("Happiness", TextDisplay.SignedPercent(building.productionModifierHappiness));
        } else if(building.productionModifierHappiness < 0f)
        {
            happinessIcon.gameObject.SetActive(true);
            happinessIcon.iconImage.sprite = IconManager.Instance.happinessGeneral;
            happinessIcon.defaultHoverText = TextDisplay.FormattedKeyValue("Happiness", TextDisplay.SignedPercent(building.productionModifierHappiness));
        } else
        {
            happinessIcon.gameObject.SetActive(false);
        }

        // This icon depends on the building type rather than on a modifier, so it stays visible
        // even when the nearby water count is 0.
        if (Building.CanConnectToWater(building.type))
        {
            int nearbyWaterCount = building.linkedResources.Count(ItemType.UtilityNearbyWater);
            waterIntakeIcon.gameObject.SetActive(true);

            string hoverText = TextDisplay.LabelForItem(ItemType.UtilityNearbyWater) + ": " + TextDisplay.LocalizedNumber(nearbyWaterCount);
            waterIntakeIcon.text.text = TextDisplay.LocalizedNumber(nearbyWaterCount);
            // The intake rate is added as a second hover line only for buildings that can absorb
            // water; otherwise the hover shows just the count.
            if (building.canPotentiallyAbsorbWater)
            {
                string timespanText = TextDisplay.FormattedString("PerSecond", TextDisplay.FormatDecimal(building.absorbWaterRate));
                waterIntakeIcon.defaultHoverText = hoverText + "\n" + TextDisplay.FormattedKeyValue("WaterIntakeSpeed", timespanText);
            }
            else
            {
                waterIntakeIcon.defaultHoverText = hoverText;
            }

        }
        else
        {
            waterIntakeIcon.gameObject.SetActive(false);
        }

        // Fishing neighbors
        fishingBonusIcon.gameObject.SetActive(false);
            
     
        // The steam icon follows the same rule as the other modifiers: it is shown only for a
        // positive value.
        if(building.productionModifierSteam > 0f)
        {
           steamIcon.gameObject.SetActive(true);
           steamIcon.defaultHoverText = TextDisplay.FormattedKeyValue("SpeedModifierSteam", TextDisplay.SignedPercent(building.productionModifierSteam));
        } else
        {
            steamIcon.gameObject.SetActive(false);
        }
        
        // The four elemental boost icons are checked independently, so several can show at once.
        // Each needs a positive dynamic modifier, a non-null booster counter and a current value
        // above 0. The hover always formats a fixed 1, not a measured amount.
        if (building.productionModifierDynamic > 0f 
            && null != building.progressValueFireBooster 
            && building.progressValueFireBooster.currentValue > 0f)
        {
            fireBoostIcon.gameObject.SetActive(true);         
            fireBoostIcon.defaultHoverText = TextDisplay.FormattedKeyValue("SpeedModifierFireBoost", TextDisplay.SignedPercent(1f));
        }
        else
        {
            fireBoostIcon.gameObject.SetActive(false);
        }

        if (building.productionModifierDynamic > 0f
            && null != building.progressValueWaterBooster
            && building.progressValueWaterBooster.currentValue > 0f)
        {
            waterBoostIcon.gameObject.SetActive(true);
            waterBoostIcon.defaultHoverText = TextDisplay.FormattedKeyValue("SpeedModifierWaterBoost", TextDisplay.SignedPercent(1f));
        }
        else
        {
            waterBoostIcon.gameObject.SetActive(false);
        }

        if (building.productionModifierDynamic > 0f
            && null != building.progressValueEarthBooster
            && building.progressValueEarthBooster.currentValue > 0f)
        {
            earthBoostIcon.gameObject.SetActive(true);
            earthBoostIcon.defaultHoverText = TextDisplay.FormattedKeyValue("SpeedModifierEarthBoost", TextDisplay.SignedPercent(1f));
        }
        else
        {
            earthBoostIcon.gameObject.SetActive(false);
        }

        if (building.productionModifierDynamic > 0f
            && null != building.progressValueAirBooster
            && building.progressValueAirBooster.currentValue > 0f)
        {
            airBoostIcon.gameObject.SetActive(true);
            airBoostIcon.defaultHoverText = TextDisplay.FormattedKeyValue("SpeedModifierAirBoost", TextDisplay.SignedPercent(1f));
        }
        else
        {
            airBoostIcon.gameObject.SetActive(false);
        }
    }



    /// <summary>
    /// Needs dynamicIconPrefab to carry a DynamicItemIcon component and gridLayoutGroup to be
    /// assigned before Awake runs. Each new icon is parented under the grid, has its text cleared
    /// and is hidden.
    /// </summary>
    DynamicItemIcon GetNewIcon()
    {
        DynamicItemIcon icon = Instantiate<GameObject>(dynamicIconPrefab, gridLayoutGroup.transform).GetComponent<DynamicItemIcon>();
        icon.text.text = string.Empty;
        icon.gameObject.SetActive(false);
        return icon;
    }
}
