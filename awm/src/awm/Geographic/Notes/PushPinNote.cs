/*
 * Map pin bound to a Note. The constructor copies the note's position, group (as the pin name) and
 * description (as the information text). It keeps the note in Tag and subscribes to the note's
 * PropertyChanged, so later edits to those three properties update the pin.
 */
using zalnetec.awm.Geographic.Notes;
using System;
using System.ComponentModel;
using Zennetia.SyraLor;

namespace zalnetec.awm.Geographic.Notes
{
    public class PushPinNote : BalloonPushPin
    {
        public PushPinNote(Note comment)
            : base(comment.Position, false)
        {
            Tag=comment;
            this.Information = comment.Description;
            this.Name = comment.Group;
            this.ShowInformation = true;
            this.Icon = 95;
            comment.PropertyChanged += new PropertyChangedEventHandler(comment_PropertyChanged);
        }

        /// <summary>
        /// Each branch reads the current value back from the note held in Tag. Changes to any other
        /// property are ignored.
        /// </summary>
        void comment_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Position"))
            {
                Location = (Tag as Note).Position;
            }
            else if (e.PropertyName.Equals("Group"))
            {
                Name = (Tag as Note).Group;
            }
            else if (e.PropertyName.Equals("Description"))
            {
                Information = (Tag as Note).Description;
            }
        }
    }
}
