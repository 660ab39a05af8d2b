/// <summary>
/// Maps the input linearly from inMin..inMax onto outMin..outMax (values outside the range are
/// extended, not clamped), then blends the result with the input. The defaults leave it unchanged.
/// </summary>
public class TerrainGenFunctionScale : TerrainGenFunction{
    public float inMin = 0f;
    public float inMax = 1f;
    public float outMin = 0f;
    public float outMax = 1f;

    public override float Process(float x, float z, float input){
        if (bypass){
            return input;
        }
        float mask = GetMask(x, z, input);
        if (mask == 0){
            return input;
        }
        // An empty input range maps everything to outMin. For example, 0..10 onto 0..1 turns 5 into 0.5.
        float t = inMax == inMin ? 0f : (input - inMin) / (inMax - inMin);
        float functionResult = outMin + t * (outMax - outMin);
        float blendResult = BlendedResult(input, functionResult, this.blend);
        return MaskedResult(input, blendResult, mask);
    }

    public override void CacheCalculations(){
        if (inputMask != null){
            inputMask.CacheCalculations();
        }
    }

    public override void InitializeFromMasterSeed(){
        if (inputMask != null){
            inputMask.InitializeFromMasterSeed();
        }
    }
}
