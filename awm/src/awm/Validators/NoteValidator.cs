/*
 * Validates notes through the shared layer-object checks, setting ValidateName to false in the
 * constructor and adding no note-specific rule.
 */
using zalnetec.awm.Geographic.Locations;
using zalnetec.awm.Geographic.Notes;
using Zalnetec.Library;

namespace zalnetec.awm.Validators
{
    public class NoteValidator : LayerObjectValidator<zalnetec.awm.Geographic.Notes.Note>
    {
        public NoteValidator() : base()
        {
            this.ValidateName = false;
        }

        protected override void ValidateSpecific(Note item)
        {

        }
    }
}
