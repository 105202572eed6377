namespace NativeInterop
{
    using Zennetia.SyraLor.Navigation;
    using Zennetia.SyraLor.Navigation.Announcements;

    /// <summary>
    /// The announcement phrases for text to speech: the bundle's phrases are read out, and street
    /// names are spoken in full.
    /// </summary>
    internal class TtsAnnouncementSet : BundleAnnouncementSet
    {
        /// <summary>True when the culture's bundle has phrases for speech.</summary>
        internal bool SpeechEnabled
        {
            get { return Messages != null && Messages.SupportsMessageType("Announcements"); }
        }

        internal override Instruction CreateInstruction()
        {
            return new TTSXmlInstruction(new LazyStringFactory(ResolveAnnouncement));
        }
    }
}
