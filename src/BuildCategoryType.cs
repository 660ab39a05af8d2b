/// <summary>
/// Specifiy what kind of entity/object will be built with Build commands.
/// </summary>
public enum BuildCategoryType
{
    /// <summary>
    /// Codes follow declaration order; inserting above Item renumbers every later category.
    /// </summary>
    None,
    Path,
    BlockStructural,
    BlockLogistic,
    BlockComputational,
    Decor,
    // Trees, etc. <b>Note</b> this category is a bit mis named, as it is more of a 
    // place for buildings that have no defined recipe.
    Building,
    Power,
    Resources,
    Mana,
    Tools,
    Worker,
    Farming,
    Recipe,
    Item
}
