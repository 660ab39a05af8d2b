/// <summary>
/// Arithmetic operators, then comparisons, then Modulo last at code 11; None is zero.
/// </summary>
public enum MathOperator
{
	None,
	Add,
	Subtract,
	Multiply,
	Divide,
	Equals,
	NotEquals,
	GreaterThan,
	GreaterEqualThan,
	LesserThan,
	LesserEqualThan,
	Modulo
}
