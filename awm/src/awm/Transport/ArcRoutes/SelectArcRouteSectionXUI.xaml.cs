/*
 * Shows a chosen set of sections of one arc route, each labelled with its 1-based position in that
 * route and sorted by it. Picking a row raises SelectedSectionChanged with the section. When
 * closeOnSelect is set, the top layout row is collapsed and the window closes as soon as a row is
 * picked, through the same path as the OK button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Zalnetec.Library.Controllers;
using Zalnetec.Library.Logging;

namespace zalnetec.awm.Transport.ArcRoutes
{
    /// <summary>
    /// Interaction logic for SelectArcRouteSectionXUI.xaml
    /// </summary>
    public partial class SelectArcRouteSectionXUI : Window
    {
        /// <summary>
        /// Row data for the list; Index and Demand are copied once at construction and do not
        /// follow later changes to the route.
        /// </summary>
        public class ArcRouteSectionWrapper
        {
            public ArcRouteSection Section { get; set; }

            public int Index { get; set; }

            public bool Demand { get; set; }
        }

        private ArcRoute route;

        private bool closeOnSelect;

        public SelectArcRouteSectionXUI(IEnumerable<ArcRouteSection> sections, ArcRoute route, bool closeOnSelect)
        {
            this.InitializeComponent();
            this.route = route;
            var wrappers = new List<ArcRouteSectionWrapper>();
            foreach (var section in sections)
            {
                // IndexOf is 0-based, so the first section gets 1; a section not in route.Sections
                // gets -1 + 1 = 0 and sorts before all others.
                wrappers.Add(new ArcRouteSectionWrapper() { Section = section, Index = route.Sections.IndexOf(section) + 1, Demand = section.Demand });
            }
            list.ItemsSource = wrappers.OrderBy(i => i.Index);
            this.closeOnSelect = closeOnSelect;
            if (closeOnSelect)
            {
                // A height of zero hides the first row of the grid.
                layout.RowDefinitions[0].Height = new GridLength(0);
            }
        }

        public event DataEventHandler<ArcRouteSection> SelectedSectionChanged;
        protected void RaiseSelectedSectionChanged(ArcRouteSection section)
        {
            // The check avoids invoking a null delegate when no handler is subscribed.
            if (SelectedSectionChanged != null)
            {
                SelectedSectionChanged(this, section);
            }
        }

        public ArcRouteSection SelectedSection
        {
            get
            {
                // Throws NullReferenceException when nothing is selected, because the cast result
                // is null.
                return (list.SelectedItem as ArcRouteSectionWrapper).Section;
            }
        }

        private void buttonOk_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DialogResult may only be set on a window opened with ShowDialog, so it is set
                // only while the thread is modal.
                if (System.Windows.Interop.ComponentDispatcher.IsThreadModal)
                {
                    this.DialogResult = true;
                }
                this.Close();
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the user sees nothing.
                this.GetLogger().Error(ex);
            }
        }

        private void list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // If the selection is cleared, SelectedItem is null and nothing is raised.
            var wrapper = list.SelectedItem as ArcRouteSectionWrapper;
            if (wrapper == null)
            {
                return;
            }
            this.RaiseSelectedSectionChanged(wrapper.Section);
            if (closeOnSelect)
            {
                // Passes null event args, which buttonOk_MouseUp does not read.
                this.buttonOk_MouseUp(this, null);
            }
        }

    }
}
