/*
 * Twenty movement kinds, numbered explicitly from 0 to 19. Because the values are explicit, adding
 * a member must not renumber the existing ones. Unknown is 19 rather than 0, so a
 * default-initialized value reads as Arrival.
 */
namespace Zennetia.SyraLor.Navigation
{
    /// <summary>
    /// This enum contains the types of movements
    /// </summary>
    public enum MovementDescription
    {
        Arrival = 0,

        BearLeft = 1,
        BearRight = 2,

        ChangeFreeway = 3,
        ChangeLaneLeft = 4,
        ChangeLaneRight = 5,

        Departure = 6,
        EnterFreeway = 7,
        ExitFreeway = 8,

        RoundAboutLeft = 9,
        RoundAboutRight = 10,
        RoundAboutStraight = 11,
        RoundAboutUTurn = 12,

        SharpLeft = 13,
        SharpRight = 14,

        Straight = 15,

        TurnLeft = 16,
        TurnRight = 17,
        UTurn = 18,

        Unknown = 19,

    }
}
