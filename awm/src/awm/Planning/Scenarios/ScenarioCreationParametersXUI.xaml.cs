using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using zalnetec.awm.Maps;
using Zalnetec.Library.Visuals;

namespace zalnetec.awm.Planning.Scenarios
{
    /// <summary>
    /// Bearbeitet die Parameter, nach denen die Sammelstellen des Szenarios mit dem Streckennetz
    /// verknüpft werden (Suchradien und Filter), und speichert das Szenario.
    /// </summary>
    public partial class ScenarioCreationParametersXUI : Window
    {
        /// <summary>
        /// Vergleicht Szenariolinks nur nach ihrer Sammelstelle, so dass Distinct je Sammelstelle
        /// einen Link liefert.
        /// </summary>
        public class ScenarioLinkCollectionPointEqualityComparer : IEqualityComparer<ScenarioLink>
        {
            public bool Equals(ScenarioLink x, ScenarioLink y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (x == null || y == null) return false;
                return Equals(x.CollectionPoint, y.CollectionPoint);
            }

            public int GetHashCode(ScenarioLink obj)
            {
                return obj?.CollectionPoint?.GetHashCode() ?? 0;
            }
        }

        private readonly Scenario scenario;
        private readonly IMapHost mapHost;

        public ScenarioCreationParametersXUI(Scenario scenario, IMapHost mapHost)
        {
            InitializeComponent();
            this.scenario = scenario;
            this.mapHost = mapHost;
            this.DataContext = scenario.CreationParameters;
        }

        private void buttonSave_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Impl.Instance.Resources.Save(scenario);
            }
            catch (Exception ex)
            {
                ExceptionXUI.Show("Fehler beim Speichern des Szenarios", ex);
            }
        }

        private void buttonClose_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
    }
}
