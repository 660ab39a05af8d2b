/// <summary>
/// A fixed value, blended with the input: with blend None it sets the height, with Add it raises it.
/// </summary>
public class TerrainGenFunctionConstant : TerrainGenFunction{
    public float constantValue;

    public static TerrainGenFunctionConstant CreateConstant(float constantValue){
        TerrainGenFunctionConstant constant = new TerrainGenFunctionConstant();
        constant.Init();

        constant.functionType = TerrainFunctionType.Constant;
        constant.constantValue = constantValue;
        // The label is looked up from functionType, so the type has to be set before this line.
        constant.displayName = TextDisplay.GetLabel(constant.functionType);
        return constant;
    }

    public override float Process(float x, float z, float input){
        if (bypass){
            return input;
        }
        // A zero mask leaves this position untouched, so the input passes through without any
        // blending.
        float mask = GetMask(x, z, input);
        if (mask == 0){
            return input;
        }
        // For example, constant 1 with blend None turns input 0 into 1, while with Add it turns
        // input 2 into 3.
        float blendResult = BlendedResult(input, constantValue, this.blend);
        return MaskedResult(input, blendResult, mask);
    }

    /// <summary>
    /// The constant has nothing of its own to precompute; only its mask, if it has one, caches.
    /// </summary>
    public override void CacheCalculations(){
        if (inputMask != null){
            inputMask.CacheCalculations();
        }
    }

    /// <summary>
    /// The constant uses no randomness; only a mask, if present, is seeded.
    /// </summary>
    public override void InitializeFromMasterSeed(){
        if (inputMask != null){
            inputMask.InitializeFromMasterSeed();
        }
    }
}
