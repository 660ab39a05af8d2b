/// <summary>
/// Transmission outcomes: Success is 0, and five failure reasons follow at 1 to 5.
/// </summary>
public enum TransmissionResult
{
	Success,
	NoPairedConnector,
	ConnectorTypeMismatch,
	ItemFilterRestricted,
	CanNotTransmit,
	CanNotReceive
}
