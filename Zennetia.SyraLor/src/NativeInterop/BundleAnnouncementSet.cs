/*
 * Supplies announcement text from a messages bundle. Every lookup goes through
 * ResolveAnnouncement, which asks the bundle's Announcements section for a key. Instructions
 * created here get that same method as their string factory.
 */
namespace NativeInterop
{
    using Zennetia.SyraLor.Internationalization;
    using Zennetia.SyraLor.Navigation;
    using Zennetia.SyraLor.Navigation.Announcements;

    internal class BundleAnnouncementSet : AnnouncerBase
    {
        /// <summary>
        /// The constructor leaves this null, so it must be assigned before any text is resolved.
        /// </summary>
        internal MessagesBundle Messages;

        public BundleAnnouncementSet()
        {
        }

        internal override Instruction CreateInstruction()
        {
            var inst = new XmlInstruction(new LazyStringFactory(ResolveAnnouncement));
            return inst;
        }

        internal virtual LazyString ResolveAnnouncement(string type, object obj)
        {
            return Messages.GetLazyString("Announcements", type, obj);
        }

        protected override LazyString BuildInstructionText(Instruction instruction)
        {
            return ResolveAnnouncement("gb_two_instructions", instruction);
        }

        internal override LazyString GetPrefixText()
        {
            return ResolveAnnouncement("gb_bell", null);
        }

        internal override LazyString GetSuffixText()
        {
            return ResolveAnnouncement("gb_click", null);
        }
    }
}
