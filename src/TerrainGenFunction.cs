using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/*
 * This class is the base function from which we define pipeline blocks of TerrainGeneration. In short, it's the basis for building functions to customize the visual look of the world geometry.
 */
public class TerrainGenFunction{
    // Purpose of this function is to further subdivide the classes, allowing us to use the same pipeline framework with different data structures. don't rely on this too heavily, not all areas use it through a polymorphic interface.
    public TerrainFunctionType functionType;
    public string displayName; // this is a reference to the enum name, displayed for debugging only
    /// <summary>
    /// The mask scales this function's effect: 0 leaves the input unchanged and 1 applies the full
    /// result.
    /// </summary>
    public TerrainGenFunction inputMask;
    public TerrainGenBlend blend;
    // use this to skip doing the test entirely. this is important for using an array alongside a cached hashset of hard-to-find derived numbers. just skip this function instead of checking cache for null values
    public bool bypass;

    
    // called to initialize class instance before any randomization occurs
    protected virtual void Init(){
        blend = TerrainGenBlend.None;
    }

    public static TerrainGenFunction CreateBasic(){
        TerrainGenFunction basic = new TerrainGenFunction();
        basic.Init();
        return basic;

    }

    // called from children, allows them to mask results of the function.. masks can be combined with noisy grid of functions to supply even more kinds of generation complexity, as this class knows about the children type parents
    protected float GetMask(float x, float z, float input){
        // A missing or bypassed mask counts as full strength.
        if (inputMask == null || inputMask.bypass){
            return 1;
        }
        // The mask output is clamped so the Lerp in MaskedResult never overshoots, e.g. a mask of
        // 1.4 counts as 1.
        return Mathf.Clamp01(inputMask.Process(x, z, input));
    }

    // used to calculate values that are useful to be saved in the class structure to save processing power
    public virtual void CacheCalculations()
    {
    }
    
    public virtual void InitializeFromMasterSeed(){
        
    }
    
    public virtual void ReRandomize(){}
    
    // children will use this function to allow a masked section to be affected by these calculations
    public virtual float Process(float x, float z, float input){
        return input;
    }

    protected float MaskedResult(float input, float functionResult, float maskValue){
        // For example, input 2, result 6 and mask 0.25 give 3.
        return Mathf.Lerp(input, functionResult, maskValue);
    }

    protected float BlendedResult(float input, float functionResult, TerrainGenBlend blendFunction){
        switch (blendFunction)
        {
            case TerrainGenBlend.Add:
                return input + functionResult;
            case TerrainGenBlend.Multiply:
                return input * functionResult;
            case TerrainGenBlend.Min:
                return Mathf.Min(input, functionResult);
            case TerrainGenBlend.Max:
                return Mathf.Max(input, functionResult);
            case TerrainGenBlend.None:
            default:
                // None and unknown blend values return the function result and discard the input.
                return functionResult;
        }
    }

    // helper function to initialize classes according to the enum. used for UI creation and serialization, too
    public static TerrainGenFunction CreateFunction(TerrainFunctionType functionType){
        switch (functionType)
        {
            case TerrainFunctionType.Stack:
                return TerrainGenFunctionStack.CreateStack();
            case TerrainFunctionType.Noise:
                return TerrainGenFunctionNoise.CreateNoise(30, 5);
            case TerrainFunctionType.Comparator:
                return TerrainGenFunctionComparator.CreateComparator(MathOperator.GreaterEqualThan, 0);
            default:
                Debug.LogError("Terrain type not defined: " + functionType);
                // Unlisted types return null, and AddMask then throws on InitializeFromMasterSeed.
                return null;
        }
    }

    // helper function for adding masks
    public TerrainGenFunction AddMask(TerrainFunctionType functionType){
        inputMask = TerrainGenFunction.CreateFunction(functionType);
        inputMask.InitializeFromMasterSeed();
        return inputMask;
    }

    // useful for debugging
    public virtual void Print(){
        Debug.Log(functionType + " " + displayName);
    }

    // useful for killing components before rerandomizing
    public virtual void Destroy(){}
}
