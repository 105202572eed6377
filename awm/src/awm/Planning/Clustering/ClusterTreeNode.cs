/*
 * Models the rows of a selection tree, where a row stands for a scenario, a cluster set, a
 * cluster, or a placeholder meaning no selection. Each constructor fixes a row's kind, label, font
 * weight and visibilities for its lifetime. Only the check, selection and expansion flags change
 * later, and they raise PropertyChanged. No constructor fills Children or Parent.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using zalnetec.awm.Planning.Scenarios;
using Zalnetec.Library.Data;

namespace zalnetec.awm.Planning.Clustering
{
	public sealed class ClusterTreeNode : INotifyPropertyChanged
	{
		#region Fields
		private bool isChecked;
		private bool isSelected;
		private bool isExpanded = true;
		#endregion Fields

		#region Properties
		public Cluster Cluster { get; }

		public ClusterSet ClusterSet { get; }

		public Scenario Scenario { get; }

		public bool IsNoSelection { get; }

		public bool IsSelectable { get; }

		public bool IsEnabled { get; } = true;

		public string DisabledReason { get; }

		public string DisplayName { get; }

		public FontWeight FontWeight { get; }

		public List<ClusterTreeNode> Children { get; } = new List<ClusterTreeNode>();

		public ClusterTreeNode Parent { get; set; }

		public Visibility MultiSelectVisibility { get; }

		public Visibility ClusterVisibility { get; }

		public bool IsChecked
		{
			get { return isChecked; }
			set
			{
				// Returning early on an unchanged value keeps bound views from getting redundant
				// notifications; the same guard is in IsExpanded and IsSelected.
				if(isChecked == value)
					return;
				isChecked = value;
				OnPropertyChanged(nameof(IsChecked));
			}
		}

		public bool IsExpanded
		{
			get { return isExpanded; }
			set
			{
				if(isExpanded == value)
					return;
				isExpanded = value;
				OnPropertyChanged(nameof(IsExpanded));
			}
		}

		public bool IsSelected
		{
			get { return isSelected; }
			set
			{
				if(isSelected == value)
					return;
				isSelected = value;
				OnPropertyChanged(nameof(IsSelected));
			}
		}

		#endregion Properties

		#region Default
		/// <summary>
		/// The placeholder row is selectable but has no cluster, set or scenario, and it hides both
		/// the checkbox and the cluster column.
		/// </summary>
		public ClusterTreeNode()
		{
			IsNoSelection = true;
			IsSelectable = true;
			MultiSelectVisibility = Visibility.Collapsed;
			ClusterVisibility = Visibility.Collapsed;
			DisplayName = "(Kein übergeordnetes Abfuhrgebiet)";
			FontWeight = FontWeights.Normal;
		}

		/// <summary>
		/// A cluster row is selectable and enabled only when disabledReason is null or empty; for
		/// example, a reason text disables the row and also hides its checkbox even when
		/// multiSelect is true.
		/// </summary>
		public ClusterTreeNode(Cluster cluster, bool multiSelect, string disabledReason)
		{
			bool isSelectable = string.IsNullOrEmpty(disabledReason);
			Cluster = cluster;
			IsSelectable = isSelectable;
			IsEnabled = isSelectable;
			MultiSelectVisibility = multiSelect && isSelectable ? Visibility.Visible : Visibility.Collapsed;
			ClusterVisibility = Visibility.Visible;
			DisplayName = cluster.Name;
			FontWeight = FontWeights.Normal;
			DisabledReason = disabledReason;
		}

		/// <summary>
		/// Set and scenario rows keep IsSelectable false and IsEnabled true, and they differ from
		/// clusters by font weight: SemiBold here, Bold for scenarios.
		/// </summary>
		public ClusterTreeNode(ClusterSet clusterSet)
		{
			ClusterSet = clusterSet;
			MultiSelectVisibility = Visibility.Collapsed;
			ClusterVisibility = Visibility.Collapsed;
			DisplayName = clusterSet.Name;
			FontWeight = FontWeights.SemiBold;
		}
		public ClusterTreeNode(Scenario scenario)
		{
			Scenario = scenario;
			MultiSelectVisibility = Visibility.Collapsed;
			ClusterVisibility = Visibility.Collapsed;
			DisplayName = scenario.Name;
			FontWeight = FontWeights.Bold;
		}
		#endregion Default

		#region Implementaion of INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged([CallerMemberName]string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
	}
}
