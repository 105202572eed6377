/*
 * Note for a street name change; its direction key depends on whether a Street name is known.
 */
namespace Zennetia.SyraLor.Routing
{
    [Internal.JSONSerializable]
    [NativeInterop.IncludeAllMembers(AllMembers = true)]
    public class NameChangeNote : Note
    {
        internal NameChangeNote(NameChangeNoteEvent ev)
            : base(ev)
        {

        }

        NameChangeNote()
        {

        }

        protected internal override string XmlDirectionId
        {
            get
            {
                // A null or empty Street picks the generic name-change key; any other value picks
                // gb_name_changes_to.
                return string.IsNullOrEmpty(Street) ? "gb_street_changes_name" : "gb_name_changes_to";
            }
        }
    }
}
