/// <summary>
/// Reasons production is blocked and states of production; each enum has None as its zero default.
/// </summary>
public enum ProductionBlockReason
{
	None,
	NoRecipe,
	NoInventorySpaceForOutput,
	NoValidOutputNode
}
public enum ProductionState
{
	None,
	Producing,
	Complete,
	InputStarved,
	ExternalInputStarved,
	SharedInputStarved,
	SharedInputPaused,
	LinkableOutputFull,
	OutputFull,
	OuputTempBlocked,
	SatisfactionFull
}
