/// <summary>
/// Grid cell for an inhabitant, made by Menu.AddInhabitantGridItem.
/// </summary>
public class InhabitantGridItem : GridItem
{
}
