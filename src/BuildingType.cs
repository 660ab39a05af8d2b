/// <summary>
/// Designation of bulding intent<br/>
/// Notes:
/// 1) If changes are made, make sure to update the BadBlockBuilder switch.
/// 2) Activity
/// Special behavior to buildings.
/// Customized standby/continuous version of Building Behavior.
/// 3) Inventory
/// Defines the relationship with an inventory.
/// 4) Petitioner
/// Defines the relationship with a petitioner map.
/// 5) Remake of this ENUM will make save/load data versions from prior saves incompatible!
/// </summary>
public enum BuildingType
{
    // Default
    None,

    // Buildings that can be built by player, which is denoted by listing them under the first subcategory, 
    // should not be re-ordered or removed, as that will cause serialization issues

    // Order will determine the layout in the build menu, so to change the order it's best
    // to just re-order the entire set w/ consideration of place within certain categories
    Lodge,              // Residency
    Farm,               // Resource
    LumberMill,         // Production
    RailStation,        // Lorry
    Base,               // Lorry
    ZipLine,            // Lorry
    Barn,               // Inventory
    Crate,              // Inventory
    Well,               // Mana
    GrainMill,          // Production
    Bakery,             // Production
    Garage,             // Lorry
    Construction,       // Production
    Extractor,          // Production
    Infuser,            // Production
    Diffuser,           // Production
    PowerGear,          // Power
    Forge,              // Production
    Market,             // Inventory
    Stockpile,          // Inventory
    TradingPost,        // Production
    Pasture,            // Production
    Forester,           // Production
    School,             // Production
    StoneMason,         // Production
    MagicSchool,        // Production
    Workshop,           // Production
    ManaGrower,         // Production
    MachineShop,        // Production
    EnchantedForge,     // Production
    SteamPowerPlant,    // Production
    Packager,           // Production
    Crusher,            // Production
    Recharger,          // Power
    Silo,               // Inventory
    Teleporter,         // Lorry
    Mine,               // Production
    Enchanter,          // Production
    Incinerator,        // Inventory
    /// <summary>
    /// Void is code 40, the last of the player-buildable block; inserting above it shifts its code
    /// and every later one.
    /// </summary>
    Void,               // Inventory
    
    // ---

    GeneralGoods,       // Inventory - Special
    Hospital,           // Special

    SpecialtyGoods,     // Inventory - Special

    // ---

    // Temples and Shrines exist for each element except Void, and only the Omni Temple provides
    // the full combination, so the available targets for crafting are multiplied by 5.
    // Other Templesg and Shrines should only provide a fraction of that relative to the element index. 
    // Basically the TargetIndex of each variation should equal: (Fraction/4) * ElementTypeIndex

    FireTemple,     
    WaterTemple,       
    EarthTemple,          
    AirTemple,

    FireShrine,     
    WaterShrine,    
    EarthShrine,       
    AirShrine,

    /// <summary>
    /// OmniTemple is code 52; the temples and shrines before it run from 44 to 51 in Fire, Water,
    /// Earth, Air order.
    /// </summary>
    OmniTemple,

    // ---
	
    // Order will determine the layout in the build menu, so to change the order it's best
    // to just re-order the entire set w/ consideration of place within certain categories
    Fishery,
    
    FancyFoods,
    /// <summary>
    /// Appended members take the next code (WaterPump is 55), so only additions at the end leave
    /// existing codes unchanged.
    /// </summary>
    WaterPump
}
