/*
 * Binding converter that totals the collections per year of a set of BinServiceInfo entries that
 * apply on one day. The day comes from a DateTime converter parameter, otherwise from today. A
 * value that is not a BinServiceInfo sequence yields 0. It converts one way only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using zalnetec.awm.Waste.CollectionVats;

namespace zalnetec.awm.Visuals.Converters
{
    public class BinCollectionsPerYearConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            IEnumerable<BinServiceInfo> serviceInfos = value as IEnumerable<BinServiceInfo>;
            if (serviceInfos == null)
                return 0;

            // Only the date part is kept, so a time of day in the parameter does not change which
            // ranges contain it.
            DateTime displayDate = parameter is DateTime ? ((DateTime)parameter).Date : DateTime.Now.Date;

            // Sums only collection entries whose range contains that day; two entries of 26 and
            // 52 give 78.
            return serviceInfos.Where(serviceInfo => serviceInfo.ServiceType == BinServiceType.Collection && serviceInfo.Contains(displayDate)).Sum(serviceInfo => serviceInfo.CollectionsPerYear);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
