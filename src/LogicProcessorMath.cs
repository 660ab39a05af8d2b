using UnityEngine;

/// <summary>
/// Applies its operator to each received value and its comparator value, and sends the result on.
/// Comparisons give 1 or 0; division and modulo by 0 give 0; with no operator the value passes
/// unchanged. Changing the operator or the comparator recomputes the result from the last input.
/// </summary>
public class LogicProcessorMath : LogicStructure
{
    public PropertyItem<MathOperator> mathOperator;

    public PropertyItem<float> comparatorValue;

    /// <summary>
    /// The last value received, kept so a changed operator or comparator can be applied to it.
    /// </summary>
    private float inputValue;

    public LogicProcessorMath(WorldEntity e)
    {
        entity = e;
        AddPropertyFloat();
        mathOperator = new PropertyItem<MathOperator>(OnFunctionChanged);
        comparatorValue = new PropertyItem<float>(OnFunctionChanged);
    }

    protected override void ReceiveValue(float valueToProcess)
    {
        inputValue = valueToProcess;
        floatValue.ChangeValue(Apply(mathOperator.value, inputValue, comparatorValue.value));
    }

    private void OnFunctionChanged()
    {
        floatValue.ChangeValue(Apply(mathOperator.value, inputValue, comparatorValue.value));
    }

    public static float Apply(MathOperator op, float a, float b)
    {
        switch (op)
        {
            case MathOperator.Add:
                return a + b;
            case MathOperator.Subtract:
                return a - b;
            case MathOperator.Multiply:
                return a * b;
            case MathOperator.Divide:
                return b == 0f ? 0f : a / b;
            case MathOperator.Equals:
                return a == b ? 1f : 0f;
            case MathOperator.NotEquals:
                return a != b ? 1f : 0f;
            case MathOperator.GreaterThan:
                return a > b ? 1f : 0f;
            case MathOperator.GreaterEqualThan:
                return a >= b ? 1f : 0f;
            case MathOperator.LesserThan:
                return a < b ? 1f : 0f;
            case MathOperator.LesserEqualThan:
                return a <= b ? 1f : 0f;
            case MathOperator.Modulo:
                return b == 0f ? 0f : a % b;
            default:
                return a;
        }
    }

    public override void GetData(StructureData d)
    {
        base.GetData(d);
        d.AddProperty("mathOp", mathOperator.value.ToString());
        d.AddFloat("comparator", comparatorValue.value);
        d.AddFloat("input", inputValue);
    }

    /// <summary>
    /// The function is restored before the base data, the same order as the boolean gate.
    /// </summary>
    public override void LoadFromData(StructureData data)
    {
        LoadFunction(data);
        inputValue = data.FloatProperty("input");
        base.LoadFromData(data);
    }

    public override void PasteData(StructureData data)
    {
        LoadFunction(data);
        base.PasteData(data);
    }

    private void LoadFunction(StructureData data)
    {
        MathOperator op = MathOperator.None;
        data.TryGetEnumProperty("mathOp", ref op);
        mathOperator.InitializeValue(op);
        comparatorValue.InitializeValue(data.FloatProperty("comparator"));
    }
}
