/// <summary>
/// Logic gate kinds, And through Xnor; None is zero, the default of any unset field.
/// </summary>
public enum LogicGateType
{
	None,
	And,
	Or,
	Not,
	Nand,
	Nor,
	Xor,
	Xnor
}
