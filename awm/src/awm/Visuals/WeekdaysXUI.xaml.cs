/*
 * Seven toggle buttons edit the weekday set of an IWeekdays object. The constructor tags each
 * button with its DayOfWeek and collects them. Setting SelectedObject enables or disables the
 * control and copies the object's days onto the buttons, and each click writes its day back to the
 * object and raises SelectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using zalnetec.awm.Data.Calendar;

namespace zalnetec.awm.Visuals
{
    /// <summary>
    /// Interaktionslogik für WeekdaysXUI.xaml
    /// </summary>
    public partial class WeekdaysXUI : UserControl
    {
        private IWeekdays selectedObject = null;

        /// <summary>
        /// Holds the seven day buttons, Monday to Sunday, each tagged with its DayOfWeek.
        /// </summary>
        private List<ToggleButton> allButtons = new List<ToggleButton>();

        public WeekdaysXUI()
        {
            InitializeComponent();

            buttonMonday.Tag = DayOfWeek.Monday;
            allButtons.Add(buttonMonday);

            buttonTuesday.Tag = DayOfWeek.Tuesday;
            allButtons.Add(buttonTuesday);

            buttonWednesday.Tag = DayOfWeek.Wednesday;
            allButtons.Add(buttonWednesday);

            buttonThursday.Tag = DayOfWeek.Thursday;
            allButtons.Add(buttonThursday);

            buttonFriday.Tag = DayOfWeek.Friday;
            allButtons.Add(buttonFriday);

            buttonSaturday.Tag = DayOfWeek.Saturday;
            allButtons.Add(buttonSaturday);

            buttonSunday.Tag = DayOfWeek.Sunday;
            allButtons.Add(buttonSunday);
        }

        public void SetAllButtons(bool checkedValue)
        {
            allButtons.ForEach(t => t.IsChecked = checkedValue);
        }

        public IWeekdays SelectedObject
        {
            get { return selectedObject; }
            set
            {
                selectedObject = value;
                this.IsEnabled = (selectedObject != null);

                // Clearing first leaves every button unchecked when the object is null, and the
                // control is then disabled.
                SetAllButtons(false);
                if (selectedObject != null)
                {
                    foreach(var button in allButtons)
                    {
                        button.IsChecked = selectedObject.Weekdays.Contains((DayOfWeek)button.Tag);
                    }
                }
            }
        }

        private void button_Clicked(object sender, RoutedEventArgs e)
        {
            var button = sender as ToggleButton;
            // Buttons without a DayOfWeek tag, and clicks while no object is selected, change
            // nothing.
            if(button != null && selectedObject != null && button.Tag is DayOfWeek)
            {
                if(button.IsChecked.GetValueOrDefault())
                {
                    // The Contains check keeps a day from being added twice; removal is requested
                    // even if the day is absent.
                    if (!selectedObject.Weekdays.Contains((DayOfWeek)button.Tag))
                        selectedObject.AddWeekday((DayOfWeek)button.Tag);
                }
                else
                {
                    selectedObject.RemoveWeekday((DayOfWeek)button.Tag);
                }

                // Raised after every handled click, even when the weekday set did not actually
                // change.
                OnSelectionChanged();
            }

            this.Focus();
        }

        /// <summary>
        /// Carries no arguments; subscribers read SelectedObject for the new days.
        /// </summary>
        public event Action SelectionChanged;
        protected void OnSelectionChanged()
        {
            SelectionChanged?.Invoke();
        }
    }
}
