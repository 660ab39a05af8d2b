/*
 * A serializable pairing of a recipe type with a count, set together by the constructor.
 */
using UnityEngine;

[System.Serializable]
public struct RecipeCount {
    public RecipeType recipeType;
    public int count;

    public RecipeCount(RecipeType type, int count) {
        recipeType = type;
        this.count = count;
    }
}
