/*
 * Drives a navigation overlay made of five optional boxes (instructions, address, speed, turn,
 * ETA). The Set methods write text, brushes and a control style into the boxes, Render draws the
 * boxes whose render modes match the context, and HitTest routes clicks to them. The instructions
 * box doubles as a button: SetNavigationOff gives it ButtonStyle and a localized prompt, and
 * HitTest considers it only in that state, while a mouse-up on it raises RequestDirections in
 * either style. Any box may be null, and each method skips a missing box. MessagesBundle must be
 * set before SetSpeed, SetEta or SetNavigationOff runs, because those read localized strings from
 * it.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Zennetia.SyraLor.Addresses;
using Zennetia.SyraLor.Internationalization;
using Zennetia.UI;
using System.Drawing;

namespace Zennetia.SyraLor.Navigation
{
	/// <summary>
	/// Navigation status bar
	/// </summary>
	public class DefaultNavigationStatus : INavigationStatus, IMapRenderer, IMapMouseHandler
	{
		#region Fields

		/// <summary>
		/// The caller supplies the boxes and they are never replaced. SetInstruction,
		/// SetStatusMessage and SetNavigationOff all write the instructions box, so whichever of
		/// them ran last decides its content and style.
		/// </summary>
		private readonly LabelBox _instructions;
		private readonly LabelBox _address;
		private readonly LabelBox _speed;
		private readonly TurnBox _turn;
		private readonly LabelBox _eta;

		private MessagesBundle _messagesBundle;

		/// <summary>
		/// Brush for the instructions box text while that box is in ButtonStyle.
		/// </summary>
		public Brush ButtonBrush = Brushes.White;

		/// <summary>
		/// Style for boxes in information mode: a flat rounded box over a white fill whose alpha is
		/// 140 of 255, so the fill is partly transparent.
		/// </summary>
		public ControlStyle InformationStyle = new FlatRoundControlStyle { Background = new SolidBrush(Color.FromArgb(140, 255, 255, 255)) };
		public Brush InformationBrush = Brushes.Black;

		public ControlStyle ButtonStyle = new GelButtonControlStyle();

		/// <summary>
		/// These flags only gate drawing in Render. The Set methods update a box whatever its flag,
		/// and RequiredRendermodes ignores the flags.
		/// </summary>
		public bool RenderInstructionsBox = true;
		public bool RenderAddressBox = true;
		public bool RenderSpeedBox = true;
		public bool RenderEtaBox = true;
		public bool RenderTurnBox = true;

		#endregion

		/// <summary>
		/// Constructor for deafult status.
		/// </summary>
		/// <param name="instructions"></param>
		/// <param name="address"></param>
		/// <param name="speed"></param>
		/// <param name="turn"></param>
		/// <param name="eta"></param>
		/// <param name="messagesBundle"></param>
		public DefaultNavigationStatus(LabelBox instructions, LabelBox address, LabelBox speed, TurnBox turn, LabelBox eta, MessagesBundle messagesBundle)
		{
			_instructions = instructions;
			_address = address;
			_speed = speed;
			_turn = turn;
			_eta = eta;

			MessagesBundle = messagesBundle;

			// This handler is subscribed once, so it fires on any mouse-up over the box, whether
			// the box is in button or information style.
			if (_instructions != null)
				_instructions.MouseUp += DefaultNavigationStatus_Click;
		}

		#region INavigationStatus Members

		public MessagesBundle MessagesBundle { get { return _messagesBundle; } set { _messagesBundle = value; } }

		void DefaultNavigationStatus_Click(object sender, MouseEventArgs e)
		{
			if(RequestDirections != null)
				RequestDirections(sender, e);
		}

		/// <summary>
		/// Resets the box to information colours on each call. The text is always the short line
		/// form of the geocoded address in en-US, and a null address clears the major line but
		/// leaves the minor line as it was.
		/// </summary>
		public virtual void SetAddress(Address  address, DisplayNameMode displayNameMode)
		{
			if (_address != null)
			{
				_address.ControlStyle = InformationStyle;
				_address.MajorBrush = _address.MinorBrush = InformationBrush;

				if (address != null)
				{
					var geocodeResult = address.ToGeocodeResult();
					_address.MajorText = AddressFormatter.Default.GetShortLineForm(geocodeResult.FoundAddress, "en-US");
				}
				else
				{
					_address.MajorText = string.Empty;
				}
			}
		}

		/// <summary>
		/// Displays a string in the address box when that box has no tag.
		/// </summary>
		/// <param name="info"></param>
		public virtual void SetGpsInfo(string info)
		{
			// A non-null Tag blocks the update, so whatever set the tag keeps the minor line. The
			// major line is never touched here.
			if (_address != null && _address.Tag == null)
			{
				_address.MinorText = info;
			} 
		}

		public virtual void SetSpeed(int speedLimit, bool limitIsPosted, int vehicleSpeed, SpeedUnit units)
		{
			if (_speed != null)
			{
				_speed.ControlStyle = InformationStyle;
				_speed.MajorBrush = _speed.MinorBrush = InformationBrush;
				// An unposted limit blanks the major line. For example, SetSpeed(50, false, 42,
				// units) shows no limit but still writes the vehicle speed of 42 on the minor
				// line.
				if (limitIsPosted)
				{
					_speed.MajorText = speedLimit.ToString();
				}
				else
				{
					_speed.MajorText = string.Empty;
				}
				
				_speed.MinorText = MessagesBundle.GetString("Strings", "gb_your_speed", new SpeedValue(vehicleSpeed, units));
			}
		}

		public virtual void SetInstruction(string distance, string instruction)
		{
			if (_instructions != null)
			{
				_instructions.ControlStyle = InformationStyle;
				_instructions.MajorBrush = _instructions.MinorBrush = InformationBrush;
				
				_instructions.MajorText = distance;
				_instructions.MinorText = instruction;
			}
		}

		public virtual void SetEta(TimeSpan eta, string distRemaining)
		{
			if (_eta != null)
			{
				// Visibility is restored here because HideEta clears it.
				_eta.Visible = true;
				_eta.ControlStyle = InformationStyle;
				_eta.MajorBrush = _eta.MinorBrush = InformationBrush;

				// Hours come from TotalHours truncated, so whole days fold into the hours: 1 day 2
				// h 5 min gives 26 and 5.
				_eta.MajorText = MessagesBundle.GetString("Strings", "gb_time", new HoursMinsValue((int)eta.TotalHours, eta.Minutes));
				_eta.MinorText = distRemaining;
			}
		}

		public void SetUpcomingTurn(NavigationEvent navigationEvent)
		{
			if (_turn != null)
			{
				_turn.ControlStyle = InformationStyle;

				// Only show the upcoming turn with 1km
				if (navigationEvent.GetDistance(DistanceUnit.KILOMETERS) < 1)
					_turn.CurrentEvent = navigationEvent;
				else
					_turn.CurrentEvent = null;
			}
		}

		/// <summary>
		/// Shows a status message.
		/// </summary>
		/// <param name="major"></param>
		/// <param name="minor"></param>
		public void SetStatusMessage(string major, string minor)
		{
			if (_instructions != null)
			{
				// Switching back to InformationStyle also removes the box from HitTest, which
				// tests it only while it is in ButtonStyle.
				_instructions.ControlStyle = InformationStyle;
				_instructions.MajorBrush = _instructions.MinorBrush = InformationBrush;
				_instructions.MinorText = minor;
				_instructions.MajorText = major;
			}
		}
		#endregion
		#region IMapRenderer Members

		public void Render(Graphics graphics, RenderContext rc)
		{
			// Boxes draw in this fixed order, so where they overlap a later box paints over an
			// earlier one. A box draws only when its required modes share at least one flag with
			// rc.Mode.
			if (_address != null && RenderAddressBox && (rc.Mode & _address.RequiredRendermodes) > 0)
				_address.Render(graphics, rc);

			if (_turn != null && RenderTurnBox && (rc.Mode & _turn.RequiredRendermodes) > 0)
				_turn.Render(graphics, rc);

			if (_instructions != null && RenderInstructionsBox && (rc.Mode & _instructions.RequiredRendermodes) > 0)
				_instructions.Render(graphics, rc);

			if (_speed != null && RenderSpeedBox && (rc.Mode & _speed.RequiredRendermodes) > 0)
				_speed.Render(graphics, rc);

			if (_eta != null && RenderEtaBox && (rc.Mode & _eta.RequiredRendermodes) > 0)
				_eta.Render(graphics, rc);
		}

		public RenderMode RequiredRendermodes
		{
			get
			{
				// The result is the union of the modes of all present boxes, or None when every
				// box is null.
				RenderMode mode = RenderMode.None;

				if (_address != null)
					mode |= _address.RequiredRendermodes;

				if (_turn != null)
					mode |= _turn.RequiredRendermodes;

				if (_instructions != null)
					mode |= _instructions.RequiredRendermodes;

				if (_speed != null)
					mode |= _speed.RequiredRendermodes;

				if (_eta != null)
					mode |= _eta.RequiredRendermodes;

				return mode;
			}
		}

		#endregion

		public void HideInstructions()
		{ }

		public void HideEta()
		{
			if (_eta != null)
				_eta.Visible = false;
		}

		public void HideUpcomingTurn()
		{
			if (_turn != null)
				_turn.CurrentEvent = null;
		}

		public void SetNavigationOff()
		{
			if (_instructions != null)
			{
				// MinorBrush is left as it was, since the minor line is emptied anyway.
				_instructions.ControlStyle = ButtonStyle;
				_instructions.MajorBrush = ButtonBrush;
				_instructions.MinorText = String.Empty;
				_instructions.MajorText = MessagesBundle.GetString("Strings", "gb_get_directions", null);
			}
		}

		public event EventHandler RequestDirections;

		public IMapMouseHandler HitTest(int x, int y, IMap aMap)
		{
			IMapMouseHandler hit = null;

			// This is a reference comparison with the current ButtonStyle field. Assigning a new
			// ButtonStyle after SetNavigationOff leaves the box out of hit testing until
			// SetNavigationOff runs again.
			if (_instructions != null && (object)_instructions.ControlStyle == (object)ButtonStyle)
				hit = _instructions.HitTest(x, y, aMap);

			if (hit != null)
				return hit;

			// The address box is tested in any style, and the first non-null handler wins.
			if (_address != null)
				hit = _address.HitTest(x, y, aMap);

			if (hit != null)
				return hit;

			return null;
		}

		#region IMapMouseHandler Members

		/// <summary>
		/// Always null: this object routes hits to its boxes and exposes no events handler of its
		/// own.
		/// </summary>
		public MapMouseEventsHandler MapMouseEventsHandler { get { return null; } }

		#endregion
	}
}
