/// <summary>
/// The built-in terrain function stacks.
/// </summary>
public static class TerrainGenFunctionLoader{
    // no functions: every position gets height 0, a flat map
    public static TerrainGenFunctionStack GetStackEmpty(){
        return TerrainGenFunctionStack.CreateStack();
    }

    // a base height of 1 with noise added on top; where the noise dips below sea level it leaves rivers and lakes
    public static TerrainGenFunctionStack GetStackPlainsAndRivers(){
        TerrainGenFunctionStack stack = TerrainGenFunctionStack.CreateStack();
        stack.displayName = "Plains And Rivers";

        stack.functions.Add(TerrainGenFunctionConstant.CreateConstant(1f));

        TerrainGenFunctionNoise noise = TerrainGenFunctionNoise.CreateNoise(30, 5);
        noise.blend = TerrainGenBlend.Add;
        stack.functions.Add(noise);
        return stack;
    }
}
