/// <summary>
/// Seeded random generators: the same seed always gives the same sequence.
/// </summary>
public static class RepeatableRandom
{
    public static System.Random SeededInstance(int seed)
    {
        return new System.Random(seed);
    }
}
