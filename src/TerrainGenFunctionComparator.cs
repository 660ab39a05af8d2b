/*
 * A terrain generation step that compares its input with a constant or with another function's
 * output at the same point. Comparison operators give 1 or 0, and Multiply gives the product. That
 * result is combined with the input by the blend mode and then faded in by the optional mask.
 * Destroy is passed on to the compared function.
 */
using UnityEngine;

public class TerrainGenFunctionComparator : TerrainGenFunction{
    /// <summary>
    /// When true, the second operand comes from compareFunction instead of compareValue.
    /// </summary>
    public bool isFunctionCompare; // used if you want to include a function inside a comparison
    public MathOperator mathOperator;
    public float compareValue; // compared directly with
    public TerrainGenFunction compareFunction; // effects the comparison using the function's result
    
    public static TerrainGenFunctionComparator CreateComparator(MathOperator mathOperator, float compareValue){
        TerrainGenFunctionComparator comparator = new TerrainGenFunctionComparator();
        comparator.Init();
        
        comparator.isFunctionCompare = false;
        comparator.functionType = TerrainFunctionType.Comparator;
        comparator.mathOperator = mathOperator;
        comparator.compareValue = compareValue;
        comparator.compareFunction = null;
        comparator.displayName = TextDisplay.GetLabel(comparator.functionType);
        return comparator;
    }

    public static TerrainGenFunctionComparator CreateComparator(MathOperator mathOperator, TerrainGenFunction compareFunction){
        TerrainGenFunctionComparator comparator = new TerrainGenFunctionComparator();
        comparator.Init();
        
        comparator.isFunctionCompare = true;
        comparator.functionType = TerrainFunctionType.Comparator;
        comparator.mathOperator = mathOperator;
        comparator.compareValue = 0;
        comparator.compareFunction = compareFunction;
        comparator.displayName = TextDisplay.GetLabel(comparator.functionType);
        return comparator;
    }

    public override float Process(float x, float z, float input){
        if (bypass){
            return input;
        }
        // A mask of 0 returns the input before any comparison or call to compareFunction is made.
        float mask = GetMask(x, z, input);
        if (mask == 0){
            return input;
        }
        float firstValue;
        float secondValue;
        if (isFunctionCompare){
            // A function comparison with no function set compares against 0.
            if (compareFunction == null){
                firstValue = input;
                secondValue = 0;
            }else{
                firstValue = input;
                secondValue = compareFunction.Process(x, z, input);
            }
            
        }else{
            firstValue = input;
            secondValue = compareValue;
        }

        float functionResult = PerformOperation(firstValue, secondValue);
        
        float blendResult = BlendedResult(input, functionResult, this.blend);
        // Worked example: input 0.4, compareValue 0.5 and GreaterEqualThan give 0; blend None
        // keeps 0; a mask of 0.5 then returns 0.2.
        return MaskedResult(input, blendResult, mask);
    }

    /// <summary>
    /// Operators other than the five handled here log a warning and return 0.
    /// </summary>
    private float PerformOperation(float p1, float p2){
        switch (mathOperator)
        {
            case MathOperator.GreaterThan:
                return p1 > p2 ? 1 : 0;
            case MathOperator.GreaterEqualThan:
                return p1 >= p2 ? 1 : 0;
            case MathOperator.LesserThan:
                return p1 < p2 ? 1 : 0;
            case MathOperator.LesserEqualThan:
                return p1 <= p2 ? 1 : 0;
            case MathOperator.Multiply:
                return (p1 * p2);
            default:
                Debug.LogWarning("Operator not implemented");
                return 0;
        }
    }

    /// <summary>
    /// Replaces any existing compared function without destroying it, and seeds the new one with
    /// InitializeFromMasterSeed.
    /// </summary>
    public TerrainGenFunction AddComparatorFunction(TerrainFunctionType functionType){
        compareFunction = TerrainGenFunction.CreateFunction(functionType);
        compareFunction.InitializeFromMasterSeed();
        return compareFunction;
    }

    public override void Destroy()
    {
        if (compareFunction != null){
            compareFunction.Destroy();
        }
        base.Destroy();
    }
}
