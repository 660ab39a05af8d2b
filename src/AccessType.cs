/// Access type of how an Item quantity can be changed or linked
public enum AccessType
{
    // Consumed or added whevener requested or possible
    InOut,
    // Link to an external item that is never meant to be added or consumed, only for reading
    In,
    // Link to an external item that can be added to, but never consumed
    Out,
}
