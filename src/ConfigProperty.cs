/// <summary>
/// Enumerated list of all properties that can be defined by save/load data
/// </summary>
public enum ConfigProperty
{
    /// <summary>
    /// Code 0, the value when no property is defined.
    /// </summary>
    None,
    AccessType,
    MathFunction,
    CompareValue,
    LogicType,
    AgentTriggerType
}
