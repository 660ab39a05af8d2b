/// <summary>
/// Pairs an InvalidReason with the entity type it concerns, and the one-argument constructor sets
/// the type to EntityType.None.
/// </summary>
public struct InvalidReasonDetailed
{
	public InvalidReason invalidReason;
	public EntityType entityType;

	public InvalidReasonDetailed(InvalidReason invalidReason)
	{
		this.invalidReason = invalidReason;
		this.entityType = EntityType.None;
	}

	public InvalidReasonDetailed(InvalidReason invalidReason, EntityType entityType)
	{
		this.invalidReason = invalidReason;
		this.entityType = entityType;
	}
}
