/*
 * Editor menu for the terrain generation functions of a biome. displayedFunctionStack works as a
 * navigation stack whose last entry is shown: that entry's tree fills the category list, and
 * selecting a row fills the parameter list with editors that write straight back into that
 * function. ShowRoot resets the stack to the biome's root stack, PushToFunction moves down a
 * level, and selecting the back row pops one level and reselects the function just left.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class TerrainGenMenu : MenuCategoryListPanel
{
	public List<TerrainGenFunction> displayedFunctionStack;
	public Button backButton;
	public Biome displayedBiome;

	public override void Show()
	{
		Debug.Log("Show terrain gen");
		// The stack is created on first Show so that Refresh and ShowRoot can use it afterwards.
		if (displayedFunctionStack == null)
		{
			displayedFunctionStack = new List<TerrainGenFunction>();
		}		
		base.Show();
	}
	public void Refresh()
	{
		// A missing or empty stack falls back to the biome root; otherwise the top entry is
		// redrawn.
		if(displayedFunctionStack == null || displayedFunctionStack.Count == 0)
		{
			ShowRoot();
		}
		else
		{
			DisplayFunction(displayedFunctionStack[displayedFunctionStack.Count - 1]);
		}
	}
	public void PushToFunction(TerrainGenFunction rootFunction)
	{
		displayedFunctionStack.Add(rootFunction);
		Debug.Log("Push function. new stack: " + displayedFunctionStack.Count);
		DisplayFunction(rootFunction);
	}
	public void DisplayFunction(TerrainGenFunction rootFunction)
	{
		// Both lists are cleared, so category rows are rebuilt in display order: a back row first
		// when not at the biome root, then the function itself at depth 0.
		ClearCategoryItems();
		ClearListItems();
		if(rootFunction != displayedBiome.genFunction)
		{
			((TerrainGenUIFunction)GetCategoryItem()).LoadBackButton();
		}
		TerrainGenUIFunction rootFunctionDisplay = (TerrainGenUIFunction)GetCategoryItem();
		rootFunctionDisplay.LoadFunction(rootFunction, 0);

		// For a stack, its whole subtree follows at depth 1 and deeper, and the top row keeps the
		// stack icon.
		if(rootFunction is TerrainGenFunctionStack)
		{
			AppendCategoriesFromRoot((TerrainGenFunctionStack)rootFunction, 1);
			rootFunctionDisplay.iconImage.sprite = IconManager.Instance.terrainGenStack;
		}
	}
	public void AppendCategoriesFromRoot(TerrainGenFunctionStack rootStack, int depth)
	{
		// Works depth-first, so each nested stack's children come right after it: a root holding
		// A, then S with B and C, then D yields A and S at depth 1, B and C at depth 2, then D at
		// depth 1.
		for(int i =0; i< rootStack.functions.Count; i++)
		{
			TerrainGenFunction nextFunction = rootStack.functions[i];
			TerrainGenUIFunction function = (TerrainGenUIFunction)GetCategoryItem();
			function.LoadFunction(nextFunction, depth);
			if(nextFunction is TerrainGenFunctionStack)
			{
				TerrainGenFunctionStack stack = (TerrainGenFunctionStack)nextFunction;
				AppendCategoriesFromRoot(stack, depth + 1);
			}
		}
	}
	public void ShowRoot()
	{
		if(displayedBiome == null)
		{
			Debug.LogError("No biome to display");
		}
		// Show runs before Clear because Show is what creates the stack on first use.
		Show();
		displayedFunctionStack.Clear();
		PushToFunction(RootStack());
	}
	TerrainGenFunctionStack RootStack()
	{
		return displayedBiome.genFunction;
	}

	public TerrainGenUIParameter GetParameterItem()
	{
		return (TerrainGenUIParameter)GetListItem();
	}
	public void DisplayParametersForFunction(TerrainGenFunction nextFunction)
	{
		// Common fields come first for every function; then one block per concrete type adds its
		// own fields and returns, checked in the order noise, constant, scale, comparator, stack.
		ClearListItems();
		GetParameterItem().LoadString("Name", nextFunction.displayName, (string value) =>
		{
			nextFunction.displayName = value;
		});
		GetParameterItem().LoadBool("Bypass", nextFunction.bypass, (bool value) =>
		{
			nextFunction.bypass = value;
		});
		// Mask edits go through the function's AddMask method rather than through a setter lambda.
		GetParameterItem().LoadFunction("Mask", nextFunction.inputMask, nextFunction.AddMask);
		GetParameterItem().LoadEnumeration<TerrainGenBlend>("Blend", nextFunction.blend, (TerrainGenBlend value) => 
		{
			nextFunction.blend = value;
		});
		if(nextFunction is TerrainGenFunctionNoise noiseFunction)
		{
            // Each float editor gets its own minimum and maximum, for example 1 to 200 for HScale
            // and 0 to 1 for the local cutoffs.
            GetParameterItem().LoadFloat("HScale", noiseFunction.scaleH, 1f, 200f, (float value) =>
            {
                noiseFunction.scaleH = value;
            });
			GetParameterItem().LoadFloat("VScale", noiseFunction.scaleV, -25f, 25f, (float value) =>
			{
				noiseFunction.scaleV = value;
			});
			GetParameterItem().LoadFloat("KneeAngle", noiseFunction.kneeAngle, -1f, 1f, (float value) =>
			{
				noiseFunction.kneeAngle = value;
			});
			GetParameterItem().LoadFloat("KneePos", noiseFunction.kneePos, -1f, 1f, (float value) =>
			{
				noiseFunction.kneePos = value;
			});
			GetParameterItem().LoadFloat("KneeSize", noiseFunction.kneeSize, 0f, 1f, (float value) =>
			{
				noiseFunction.kneeSize = value;
			});
            GetParameterItem().LoadFloat("Ridge", noiseFunction.ridge, 0f, 1f, (float value) =>
            {
                noiseFunction.ridge = value;
            });
            GetParameterItem().LoadFloat("LowCompression", noiseFunction.lowCompression, 0f, 1f, (float value) =>
            {
                noiseFunction.lowCompression = value;
            });
            GetParameterItem().LoadFloat("HighCompression", noiseFunction.highCompression, 0f, 1f, (float value) =>
            {
                noiseFunction.highCompression = value;
            });
            GetParameterItem().LoadFloat("LocalLowCutoff", noiseFunction.cutoffLow, 0f, 1f, (float value) =>
			{
				noiseFunction.cutoffLow = value;
			});
			GetParameterItem().LoadFloat("LocalHighCutoff", noiseFunction.cutoffHigh, 0f, 1f, (float value) =>
			{
				noiseFunction.cutoffHigh = value;
			});
			GetParameterItem().LoadFloat("Anchor", noiseFunction.localOffset, -1f, 1f, (float value) =>
			{
				noiseFunction.localOffset = value;
			});
			GetParameterItem().LoadFloat("WorldOffset", noiseFunction.globalOffset, -20f, 20f, (float value) =>
			{
				noiseFunction.globalOffset = value;
			});
			GetParameterItem().LoadFloat("GlobalLowCutoff", noiseFunction.globalCutoffLow, -50f, 50f, (float value) =>
			{
				noiseFunction.globalCutoffLow = value;
			});
			GetParameterItem().LoadFloat("GlobalHighCutoff", noiseFunction.globalCutoffHigh, -50f, 50f, (float value) =>
			{
				noiseFunction.globalCutoffHigh = value;
			});
			return;
		}
		if (nextFunction is TerrainGenFunctionConstant constantFuction)
		{
			GetParameterItem().LoadFloat("Constant", constantFuction.constantValue, -100f, 100f, (float value) =>
			{
				constantFuction.constantValue = value;
			});
			return;
		}
		if (nextFunction is TerrainGenFunctionScale scaleFunction)
		{
			GetParameterItem().LoadFloat("InMin", scaleFunction.inMin, -100f, 100f, (float value) =>
			{
				scaleFunction.inMin = value;
			});
			GetParameterItem().LoadFloat("InMax", scaleFunction.inMax, -100f, 100f, (float value) =>
			{
				scaleFunction.inMax = value;
			});
			GetParameterItem().LoadFloat("OutMin", scaleFunction.outMin, -100f, 100f, (float value) =>
			{
				scaleFunction.outMin = value;
			});
			GetParameterItem().LoadFloat("OutMax", scaleFunction.outMax, -100f, 100f, (float value) =>
			{
				scaleFunction.outMax = value;
			});
			return;
		}
		if (nextFunction is TerrainGenFunctionComparator operatorFunction)
		{
			GetParameterItem().LoadEnumeration<MathOperator>("MathFunction", operatorFunction.mathOperator, (MathOperator value) => 
			{
				operatorFunction.mathOperator = value;
			});
			GetParameterItem().LoadBool("UseFunction", operatorFunction.isFunctionCompare, (bool value) => 
			{
				operatorFunction.isFunctionCompare = value;
			});
			// The operand editor is chosen from isFunctionCompare as it is when the list is built;
			// the UseFunction callback only stores the flag and does not rebuild this list.
			if(operatorFunction.isFunctionCompare)
			{
				GetParameterItem().LoadFunction("Operand", operatorFunction.compareFunction, operatorFunction.AddComparatorFunction);
			}
			else
			{
				GetParameterItem().LoadFloat("Operand", operatorFunction.compareValue, -100f, 100f, (float value) =>
				{
					operatorFunction.compareValue = value;
				});
			}
			return;
		}
		if(nextFunction is TerrainGenFunctionStack stackFunction)
		{
			// A stack gets only a button whose action adds a function to the stack.
			GetParameterItem().LoadButton(stackFunction.AddStackFunction);
		}
	}

	public void AddStringParameter()
	{

	}
	public void BackFromCurrent()
	{
		Debug.Log("Attempted back on stack: " + displayedFunctionStack.Count);
		if (displayedFunctionStack.Count < 1)
		{
			Debug.LogWarning("Can't go back from root");
			return;
		}
		// The function being left is remembered so that, after the pop and the redraw of the new
		// top, its row can be reselected, which shows its parameters again.
		TerrainGenFunction wasCurrent = displayedFunctionStack[displayedFunctionStack.Count - 1];
		displayedFunctionStack.RemoveAt(displayedFunctionStack.Count - 1);
		Debug.Log("back from function. new stack: " + displayedFunctionStack.Count);
		DisplayFunction(displayedFunctionStack[displayedFunctionStack.Count - 1]);

		foreach (ListButton item in categoryItems)
		{
			if (((TerrainGenUIFunction)item).displayedFunction == wasCurrent)
			{
				OnSelectedCategory(item);
			}
		}
	}
	public void OnBackPressed()
	{
		// Leaving the editor hands control back to the create-game menu's biome editing.
		Menu.Instance.createGameMenu.ReturnFromBiomeEditing();
	}
	public override void OnSelectedCategory(ListButton selectedItem)
	{
		// The base selection runs first; then a back row pops the stack instead of showing
		// parameters.
		base.OnSelectedCategory(selectedItem);
		TerrainGenUIFunction uiFunction = (TerrainGenUIFunction)selectedItem;
		if(uiFunction.isBackButton)
		{
			BackFromCurrent();
			return;
		}
		DisplayParametersForFunction(uiFunction.displayedFunction);
	}
	public override void Hide()
	{
		// Parameter rows are cleared before the base hide runs.
		ClearListItems();
		base.Hide();
	}
	public override MenuClassification IsModal()
	{
		// The menu is classed as modal, exclusive and permanent.
		return MenuClassification.ModalExclusivePermanent;
	}
}
