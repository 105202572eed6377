/*
 * An XmlInstruction variant whose clones keep this type and whose PrimaryTargetStreet gives the
 * direction's full street name.
 */
namespace Zennetia.SyraLor.Navigation.Announcements
{
    using NativeInterop;
    using Zennetia.SyraLor.Internal;
    [Unobfuscated]
    internal class TTSXmlInstruction : XmlInstruction
    {
        public TTSXmlInstruction(LazyStringFactory ga)
            : base(ga) { }

        public TTSXmlInstruction(XmlInstruction clone)
            : base(clone) { }

        /// <summary>
        /// The base InstructionString clones itself to build child instructions, so this override
        /// makes those children speak full street names too.
        /// </summary>
        public override Instruction Clone()
        {
            return new TTSXmlInstruction(this);
        }

        internal override string PrimaryTargetStreet
        {
            get { return Dir.FullPrimaryTargetStreet; }
        }
    }
}
