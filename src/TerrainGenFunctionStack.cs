using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs its functions in order, each taking the previous one's result as its input, and blends
/// the last result with its own input. A biome's terrain is the root stack run from input 0.
/// </summary>
public class TerrainGenFunctionStack : TerrainGenFunction{
    public List<TerrainGenFunction> functions;

    public static TerrainGenFunctionStack CreateStack(){
        TerrainGenFunctionStack stack = new TerrainGenFunctionStack();
        stack.Init();

        stack.functionType = TerrainFunctionType.Stack;
        stack.functions = new List<TerrainGenFunction>();
        stack.displayName = TextDisplay.GetLabel(stack.functionType);
        return stack;
    }

    public override float Process(float x, float z, float input){
        if (bypass){
            return input;
        }
        float mask = GetMask(x, z, input);
        if (mask == 0){
            return input;
        }
        float value = input;
        if (functions != null){
            for (int i = 0; i < functions.Count; i++){
                value = functions[i].Process(x, z, value);
            }
        }
        // For example, functions giving 1 then adding 2 give 3; with blend None the stack returns 3.
        float blendResult = BlendedResult(input, value, this.blend);
        return MaskedResult(input, blendResult, mask);
    }

    public override void CacheCalculations(){
        if (inputMask != null){
            inputMask.CacheCalculations();
        }
        if (functions != null){
            foreach (TerrainGenFunction function in functions){
                function.CacheCalculations();
            }
        }
    }

    public override void InitializeFromMasterSeed(){
        if (inputMask != null){
            inputMask.InitializeFromMasterSeed();
        }
        if (functions != null){
            foreach (TerrainGenFunction function in functions){
                function.InitializeFromMasterSeed();
            }
        }
    }

    // the terrain editor's "add" button: appends a new function of the type, seeded, at the end of the stack
    public TerrainGenFunction AddStackFunction(TerrainFunctionType functionType){
        TerrainGenFunction function = TerrainGenFunction.CreateFunction(functionType);
        if (function == null){
            return null;
        }
        function.InitializeFromMasterSeed();
        function.CacheCalculations();
        if (functions == null){
            functions = new List<TerrainGenFunction>();
        }
        functions.Add(function);
        return function;
    }

    public override void Destroy(){
        if (functions != null){
            foreach (TerrainGenFunction function in functions){
                function.Destroy();
            }
        }
        base.Destroy();
    }
}
