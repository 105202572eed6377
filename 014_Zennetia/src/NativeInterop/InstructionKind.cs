namespace NativeInterop
{
    /// <summary>
    /// Unknown is 0 for unset values; named classes run from 1 to 19 and their numbers are what
    /// gets exchanged.
    /// </summary>
    internal enum RoadClassKind
    {
        Unknown = 0,
        Class1 = 1,
        Class2 = 2,
        Class3 = 3,
        Class4 = 4,
        Class5 = 5,
        Class6 = 6,
        Class7 = 7,
        Class8 = 8,
        Class9 = 9,
        Class10 = 10,
        Class11 = 11,
        Class12 = 12,
        Class13 = 13,
        Class14 = 14,
        Class15 = 15,
        Class16 = 16,
        Class17 = 17,
        Class18 = 18,
        Class19 = 19,
    }
}
