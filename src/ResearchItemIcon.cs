/*
 * An icon for a knowledge item in the research panel. Hovering highlights it and posts a player
 * message with the research name and item description, followed by any unmet requirements for
 * research still locked. Hovering out removes the highlight and clears the message.
 */
using System.Text;

public class ResearchItemIcon : ItemIcon
{
    public override void OnHover()
    {
        highlightAnimator.isHighlighted = true;
        // The recipe type is looked up from the loaded knowledge item, so the icon must have had
        // an item loaded first.
        RecipeType recipeType = Research.ResearchTypeForKnowledgeItem(loadedItem);

     
        
        StringBuilder builder = new StringBuilder();

        builder.AppendFormat("{0}: {1}", TextDisplay.LabelForRecipeType(recipeType), TextDisplay.DescriptionForItem(loadedItem));

        if (!Research.IsRecipeUnlocked(recipeType))
        {
            // Only unmet requirements are listed, joined by ", " after the colon; two unmet of
            // three give "Requires:A, B", using each requirement's ToString text.
            builder.Append(" Requires:");
            // The recipe lookup is used without a null check, so every locked research type must
            // have a recipe.
            Recipe recipe = Crafting.GetRecipe(recipeType);
            bool firstRequirement = true;
            foreach(Requirement r in recipe.requirements)
            {
                if (!r.IsMet())
                {
                    if (!firstRequirement)
                    {
                        builder.Append(", ");
                    }
                    builder.Append(r.ToString());
                    firstRequirement = false;
                }
            }
        }
        Menu.ShowPlayerMessage(builder.ToString());
    }

    public override void OnHoverOut()
    {
        highlightAnimator.isHighlighted = false;
        Menu.ShowPlayerMessage(null);
    }
}
