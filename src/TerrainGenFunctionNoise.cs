using UnityEngine;

/// <summary>
/// Perlin noise shaped into a height. The noise, centred to -1..1, is reshaped locally (ridge,
/// local cutoffs, compression of the low and high halves, a knee), measured from the anchor,
/// scaled by scaleV, moved by the world offset and clamped to the global cutoffs.
/// </summary>
public class TerrainGenFunctionNoise : TerrainGenFunction{
    // horizontal size of the noise features in world units, and the height the full noise range spans each side of the anchor
    public float scaleH;
    public float scaleV;
    // offsets of the noise field, set from the map's master seed so each map gets its own terrain
    public float offsetX;
    public float offsetZ;
    // 0 gives plain noise, 1 fully ridged noise (sharp crests where the noise crosses its middle)
    public float ridge;
    // local cutoffs clamp the 0..1 noise before it is reshaped
    public float cutoffLow = 0f;
    public float cutoffHigh = 1f;
    // 0 leaves a half of the range as it is, 1 flattens it onto the middle
    public float lowCompression;
    public float highCompression;
    // a band of the centred noise, kneeSize wide around kneePos, whose slope is scaled by 1 - kneeAngle: 1 makes a plateau, -1 doubles the steepness
    public float kneeAngle;
    public float kneePos;
    public float kneeSize;
    // the centred noise value that maps to height 0 (before the world offset)
    public float localOffset;
    // added to the height, then clamped between the global cutoffs
    public float globalOffset;
    public float globalCutoffLow = -50f;
    public float globalCutoffHigh = 50f;

    bool isCached;
    float inverseScaleH;
    float kneeStart;
    float kneeEnd;
    float kneeSlope;

    public static TerrainGenFunctionNoise CreateNoise(float scaleH, float scaleV){
        TerrainGenFunctionNoise noise = new TerrainGenFunctionNoise();
        noise.Init();

        noise.functionType = TerrainFunctionType.Noise;
        noise.scaleH = scaleH;
        noise.scaleV = scaleV;
        noise.displayName = TextDisplay.GetLabel(noise.functionType);
        noise.CacheCalculations();
        return noise;
    }

    public override void CacheCalculations(){
        if (inputMask != null){
            inputMask.CacheCalculations();
        }
        // A zero horizontal scale would divide by zero; it reads as the smallest scale the editor offers.
        inverseScaleH = 1f / Mathf.Max(Mathf.Abs(scaleH), 1f);
        kneeStart = kneePos - kneeSize * 0.5f;
        kneeEnd = kneePos + kneeSize * 0.5f;
        kneeSlope = 1f - kneeAngle;
        isCached = true;
    }

    public override void InitializeFromMasterSeed(){
        if (inputMask != null){
            inputMask.InitializeFromMasterSeed();
        }
        offsetX = BlockManager.GetRandomTerrainSeed() % 10000;
        offsetZ = BlockManager.GetRandomTerrainSeed() % 10000;
    }

    public override float Process(float x, float z, float input){
        if (bypass){
            return input;
        }
        float mask = GetMask(x, z, input);
        if (mask == 0){
            return input;
        }
        if (!isCached){
            CacheCalculations();
        }
        float functionResult = Height(Mathf.PerlinNoise((x + offsetX) * inverseScaleH, (z + offsetZ) * inverseScaleH));
        float blendResult = BlendedResult(input, functionResult, this.blend);
        return MaskedResult(input, blendResult, mask);
    }

    // n is the raw noise in 0..1
    float Height(float n){
        n = Mathf.Lerp(n, 1f - Mathf.Abs(2f * n - 1f), ridge);
        n = Mathf.Clamp(n, cutoffLow, cutoffHigh);
        if (n < 0.5f){
            n = 0.5f - (0.5f - n) * (1f - lowCompression);
        }else{
            n = 0.5f + (n - 0.5f) * (1f - highCompression);
        }

        float centred = 2f * n - 1f;
        // Piecewise linear and continuous: below the knee unchanged, inside it scaled, above it shifted by what the knee added.
        if (centred > kneeStart){
            if (centred < kneeEnd){
                centred = kneeStart + (centred - kneeStart) * kneeSlope;
            }else{
                centred = kneeStart + (kneeEnd - kneeStart) * kneeSlope + (centred - kneeEnd);
            }
        }

        // For example, noise 0.75 (centred 0.5) with scaleV 5, anchor 0 and world offset 1 gives 3.5.
        float height = (centred - localOffset) * scaleV + globalOffset;
        return Mathf.Clamp(height, globalCutoffLow, globalCutoffHigh);
    }
}
