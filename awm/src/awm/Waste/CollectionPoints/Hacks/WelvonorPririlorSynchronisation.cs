using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using Zalnetec.Library.Extensions;
using zalnetec.awm.Visuals.Converters;
using Zalnetec.Library.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Data;

namespace zalnetec.awm.Waste.CollectionPoints.Hacks
{
    /// <summary>
    /// Imports bins from a spreadsheet into the given collection points, creating only bins whose
    /// converted chip number is not already present.
    /// </summary>
    public class WelvonorPririlorSynchronisation
    {
        public void Sync(IReadOnlyCollection<CollectionPoint> points, string filename)
        {
            // The lookup list is built once before the loop, so bins created during this import
            // are not in it; a chip repeated in the file creates a second bin.
            List<CollectionVats.CollectionVat> collectedAndActiveVats = points.SelectMany(x => x.Vats).ToList();

            DezToHexConverter converter = new DezToHexConverter();

            DataTableExcelSerializer serializer = new DataTableExcelSerializer();
            foreach (DataRow row in serializer.Read(filename, 0, true).Rows)
            {
                string fraction = row["Text Objektart"].ToStringIfNotNull();
                double volume = row["Größe/Abmessung"].ToStringIfNotNull().ToDouble();
                string chipnumber = row["Inventarnummer"].ToStringIfNotNull();
                string address = row["Bezeichnung des Technischen Platzes"].ToStringIfNotNull();
                string serialnumber = ("#" + row["Technischer Platz"].ToStringIfNotNull() + "@pririlor;");

                // Address match ignores case; when several points share the address, the one
                // holding the most bins wins. No match leaves this null.
                CollectionPoint newCollectionPoint = points.Where(x => (x.Address.Street + " " + x.Address.Housenumber).ToLower() == address.ToLower()).OrderByDescending(x => x.Vats.Count).FirstOrDefault();

                if (!string.IsNullOrEmpty(chipnumber))
                {
                    // Chip numbers are stored in converted form, so the sheet value is converted
                    // before comparing.
                    CollectionVats.CollectionVat vat = collectedAndActiveVats.FirstOrDefault(x => x.Chipnumber == converter.ConvertBack(chipnumber, typeof(String), null, System.Globalization.CultureInfo.InvariantCulture).ToString());
                    if (vat == null)
                    {
                        vat = CollectionVats.CollectionVatHelper.Create(null, null);
                        vat.Chipnumber = converter.ConvertBack(chipnumber, typeof(String), null, System.Globalization.CultureInfo.InvariantCulture).ToString();
                        vat.Volume = (int)volume;
                        Fraction f = Impl.Instance.Resources.Get<Fraction>(fraction);
                        // An unknown fraction name leaves the fraction at whatever Create set.
                        if(f != null)
                        {
                            vat.Fraction = f;
                        }
                        CollectionVats.CollectionVatHelper.Move(vat, null, newCollectionPoint, null);
                        Impl.Instance.Resources.Add(vat);
                    }
                    else
                    {
                        if (vat.CollectionPoint.Address.ToString() != newCollectionPoint.Address.ToString())
                        {
                        }
                    }
                }
            }
        }
    }
}
