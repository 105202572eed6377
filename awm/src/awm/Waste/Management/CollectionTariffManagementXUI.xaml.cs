/*
 * Editor view for collection tariffs whose grid and whose fraction and bin-type columns follow
 * changes in three resource layers. Each layer event is moved onto the UI thread with
 * Dispatcher.Invoke, which blocks the raising thread until the update has run.
 */
using Zalnetec.Library.Data.Layers;
using System;
using System.Windows.Controls;

namespace zalnetec.awm.Waste.Management
{
    public partial class CollectionTariffManagementXUI : UserControl
    {
        public CollectionTariffManagementXUI() : base()
        {
            // The constructor only subscribes, so the grid and columns stay empty until Initialize
            // is called or the tariff layer changes.
            InitializeComponent();

            Impl.Instance.Resources.GetILayer<CollectionTariff>().ItemsChanged += CollectionTariff_ItemsChanged;
            Impl.Instance.Resources.GetILayer<Fraction>().ItemsChanged += Fractions_ItemsChanged;
            Impl.Instance.Resources.GetILayer<BinType>().ItemsChanged += BinTypes_ItemsChanged;
        }

        private void Fractions_ItemsChanged(ILayer sender)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                columnFraction.ItemsSource = Impl.Instance.Resources.GetAll<Fraction>();
                // Refresh redraws the existing rows against the new column source without
                // replacing the tariff list.
                this.list.Items.Refresh();
            }));
        }

        private void BinTypes_ItemsChanged(ILayer sender)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                columnBinType.ItemsSource = Impl.Instance.Resources.GetAll<BinType>();
                this.list.Items.Refresh();
            }));
        }

        private void CollectionTariff_ItemsChanged(ILayer sender)
        {
            // A tariff change rebinds all three sources, not only the grid.
            Initialize();
        }

        public void Initialize()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                list.ItemsSource = Impl.Instance.Resources.GetAll<CollectionTariff>();
                columnFraction.ItemsSource = Impl.Instance.Resources.GetAll<Fraction>();
                columnBinType.ItemsSource = Impl.Instance.Resources.GetAll<BinType>();
            }));

        }
    }
}
