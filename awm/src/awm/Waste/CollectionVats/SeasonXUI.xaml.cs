/*
 * A dialog that edits the day and month of a BinServiceInfo's season start and end. Assigning
 * BinServiceInfo fills four text boxes. The OK handler writes them back, creates any missing date,
 * calls RaiseUpdateSeasonText and closes the window. If any step fails, an error is shown and the
 * window stays open. The text boxes select their content when they get focus, so typing replaces
 * the old number.
 */
using Zalnetec.Library.Extensions;
using Zalnetec.Library.Visuals;
using System;
using System.Windows;
using System.Windows.Input;

namespace zalnetec.awm.Waste.CollectionVats
{
    /// <summary>
    /// Interaktionslogik für SeasonXUI.xaml
    /// </summary>
    public partial class SeasonXUI : Window
    {
        private BinServiceInfo binServiceInfo;

        public SeasonXUI()
        {
            InitializeComponent();
        }

        public BinServiceInfo BinServiceInfo
        {
            get { return binServiceInfo; }
            set
            {
                binServiceInfo = value;

                // The boxes are cleared first, so a null info or a missing date leaves them empty
                // instead of keeping the values from an earlier assignment.
                txtSeasonStartMonth.Text = "";
                txtSeasonStartDay.Text = "";
                txtSeasonEndMonth.Text = "";
                txtSeasonEndDay.Text = "";

                if (binServiceInfo != null)
                {
                    if (binServiceInfo.SeasonStart != null)
                    {
                        txtSeasonStartDay.Text = binServiceInfo.SeasonStart.Day.ToString();
                        txtSeasonStartMonth.Text = binServiceInfo.SeasonStart.Month.ToString();
                    }

                    if (binServiceInfo.SeasonEnd != null)
                    {
                        txtSeasonEndDay.Text = binServiceInfo.SeasonEnd.Day.ToString();
                        txtSeasonEndMonth.Text = binServiceInfo.SeasonEnd.Month.ToString();
                    }
                }
            }
        }

        private void buttonOK_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (binServiceInfo != null)
                {
                    // A missing date is created here, and its month and day are then overwritten
                    // from the text boxes.
                    if (binServiceInfo.SeasonStart == null)
                        binServiceInfo.SeasonStart = new awm.Data.Date(1);

                    binServiceInfo.SeasonStart.Month = txtSeasonStartMonth.Text.ToInt();
                    binServiceInfo.SeasonStart.Day = txtSeasonStartDay.Text.ToInt();

                    if (binServiceInfo.SeasonEnd == null)
                        binServiceInfo.SeasonEnd = new awm.Data.Date(1);

                    binServiceInfo.SeasonEnd.Month = txtSeasonEndMonth.Text.ToInt();
                    binServiceInfo.SeasonEnd.Day = txtSeasonEndDay.Text.ToInt();

                    // This runs only after all four values are written, so it sees the complete
                    // new season.
                    binServiceInfo.RaiseUpdateSeasonText();
                }

                // The window also closes when no BinServiceInfo was assigned, in which case
                // nothing is written.
                this.Close();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }

        /// <summary>
        /// One handler is shared by the text boxes, and the sender is the box that received focus.
        /// </summary>
        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                (sender as System.Windows.Controls.TextBox).SelectAll();
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler", ex);
            }
        }
    }
}
