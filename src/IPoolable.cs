/// <summary>
/// Object that can be handed back to the pool it was taken from.
/// </summary>
internal interface IPoolable
{
    void ReturnToPool();
}
