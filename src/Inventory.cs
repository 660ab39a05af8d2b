public enum SlotFilter
{
	/// <summary>
	/// Zero means slots are not filtered.
	/// </summary>
	None = 0,
	ExcludeOutput,
	ExcludeInput,
	OutputOnly,
	InputOnly
}
public enum SlotType
{
	/// <summary>
	/// Zero means no slot type.
	/// </summary>
	None = 0,
	Storage,
	Input,
	Output,
	Resource,
	Utility,
	WorkerTransport,
	Construction,
	WorkerTransportDedicated
}
