namespace NativeInterop
{
    /// <summary>
    /// Unknown is 0 for unset values; named kinds run from 1 to 19 and their numbers are what
    /// gets exchanged.
    /// </summary>
    internal enum InstructionKind
    {
        Unknown = 0,
        Class1 = 1,
        Continue = 2,
        DepartDescription = 3,
        DepartDescriptionAP = 4,
        Destination = 5,
        DestinationSide = 6,
        Turn = 7,
        TurnAP = 8,
        Lane = 9,
        Depart = 10,
        Roundabout = 11,
        RoundaboutExit = 12,
        ExitNumber = 13,
        FreewayEnter = 14,
        FreewayExit = 15,
        FreewayChange = 16,
        UTurn = 17,
        Class18 = 18,
        Class19 = 19,
    }
}
