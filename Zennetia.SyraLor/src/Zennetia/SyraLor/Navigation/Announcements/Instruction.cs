using System;
using NativeInterop;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Routing;

namespace Zennetia.SyraLor.Navigation.Announcements
{
    /// <summary>
    /// One spoken instruction: what to do (<see cref="type"/>), at what distance and with which
    /// qualifier. It is also the object the announcement templates read their values from; an
    /// instruction made of two announces <see cref="FirstChild"/> and <see cref="SecondChild"/>.
    /// </summary>
    [Unobfuscated]
    internal abstract class Instruction
    {
        /// <summary>Units the distance is told in.</summary>
        internal UnitSystem units;
        /// <summary>Kind of the instruction; decides its phrase.</summary>
        internal InstructionKind type;
        /// <summary>Distance to the movement in metres; null when it is not told.</summary>
        internal int? dist;
        /// <summary>Extra hint (end of street, traffic lights); null for none.</summary>
        internal DirectionQualifier? qualifier;

        protected Instruction()
        {
        }

        /// <summary>Copies another instruction (children included, by reference).</summary>
        protected Instruction(Instruction clone)
        {
            units = clone.units;
            type = clone.type;
            dist = clone.dist;
            qualifier = clone.qualifier;
            Event = clone.Event;
            InstructionNumber = clone.InstructionNumber;
            FirstChild = clone.FirstChild;
            SecondChild = clone.SecondChild;
        }

        public abstract Instruction Clone();

        /// <summary>The text of the instruction.</summary>
        internal abstract LazyString InstructionString { get; }

        /// <summary>The event the instruction tells of.</summary>
        public NavigationEvent Event { get; internal set; }

        /// <summary>1 for the first instruction of an announcement, 2 for the second, 0 alone.</summary>
        public int InstructionNumber { get; internal set; }

        public Instruction FirstChild { get; internal set; }

        public Instruction SecondChild { get; internal set; }

        /// <summary>The movement of the event.</summary>
        internal Movement Dir
        {
            get { return Event == null ? null : Event.Dir; }
        }

        /// <summary>The distance in <see cref="units"/>, for the templates.</summary>
        public DistanceValue Distance
        {
            get { return new DistanceValue(MathUtil.UnitsToRadians(dist ?? 0, DistanceUnit.METERS), units); }
        }

        /// <summary>The street the movement leads onto.</summary>
        internal virtual string PrimaryTargetStreet
        {
            get { return Dir == null ? string.Empty : Dir.PrimaryExitStreetName; }
        }

        public string TargetStreet
        {
            get { return PrimaryTargetStreet; }
        }

        /// <summary>The phrase id of an instruction kind.</summary>
        internal static string GetPhrase(InstructionKind kind)
        {
            switch (kind)
            {
                case InstructionKind.Continue: return "gb_continue_instruction";
                case InstructionKind.DepartDescription: return "gb_depart_description_instruction";
                case InstructionKind.DepartDescriptionAP: return "gb_depart_description_AP_instruction";
                case InstructionKind.Destination: return "gb_destination_instruction";
                case InstructionKind.DestinationSide: return "gb_destination_side_instruction";
                case InstructionKind.Turn: return "gb_turn_instruction";
                case InstructionKind.TurnAP: return "gb_turn_AP_instruction";
                case InstructionKind.Lane: return "gb_lane_instruction";
                case InstructionKind.Depart: return "gb_depart_instruction";
                case InstructionKind.Roundabout: return "gb_roundabout_instruction";
                case InstructionKind.RoundaboutExit: return "gb_roundabout_exit_instruction";
                case InstructionKind.ExitNumber: return "gb_exit_number_instruction";
                case InstructionKind.FreewayEnter: return "gb_freeway_enter_instruction";
                case InstructionKind.FreewayExit: return "gb_freeway_exit_instruction";
                case InstructionKind.FreewayChange: return "gb_freeway_change_instruction";
                case InstructionKind.UTurn: return "gb_u_turn_instruction";
                default: return "gb_instruction";
            }
        }

        public override string ToString()
        {
            return InstructionString.ToString();
        }
    }
}
