/*
 * Renders a listing of every loaded dataset's repositories, either as HTML or as one
 * comma-separated line. GetRepositories first calls ParseParameters, which rebuilds the column set
 * and output format from the query string into instance fields. GenerateHTML and FormatRepository
 * read those fields, so they must run after it. Both generators walk each dataset's repository
 * with ApplyTo and branch on the concrete type of each repository passed to the callback. The CSV
 * path is static and ignores the column selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;
using NativeInterop;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Repositories;

namespace Zennetia.SyraLor.GeoStream.Server {
    /// <summary>
    /// This is an ASPX page for displaying all the repositories loaded by GeoStreamService. This works
    /// well with asynchronous repositories.
    /// </summary>
    public class RepositoryList : System.Web.UI.Page {
        /// <summary>Columns.</summary>
        public enum Column {
            /// <summary>Vendor.</summary>
            Vendor,
            /// <summary>Name.</summary>
            Name,
            /// <summary>Country.</summary>
            Country,
            /// <summary>File name.</summary>
            File
        }

        /// <summary>
        /// Columns shown for each simple repository in HTML output; rebuilt on every call to
        /// ParseParameters, so it reflects only the current request.
        /// </summary>
        private Set<Column> columns;
        /// <summary>
        /// True unless the format query value is present and differs from "html".
        /// </summary>
        private bool format_html;
        private const string COLUMN_SEPARATOR = " - ";
        private const string ITEM_SEPARATOR = ", ";

        /// <summary>Used on this page.</summary>
        public string GetRepositories() {
            // Must run first, because the generators below read the columns and format_html fields
            // it sets.
            ParseParameters();

            List<DataSet> datasets = DataSetRegistry.DataSets;

            if (format_html)
                return GenerateHTML(datasets);
            else
                return GenerateCSV(datasets);
        }

        private void ParseParameters() {
            // Vendor, Name and File are the default columns, unless overriden by the user.
            columns = new Set<Column> { Column.Vendor, Column.Name, Column.File };

            // A missing or empty format, or exactly "html", selects HTML; any other value, such as
            // "csv", selects CSV. The comparison is ordinal and case-sensitive, so "HTML" also
            // gives CSV.
            format_html = String.IsNullOrEmpty(Request.QueryString["format"]) || Request.QueryString["format"].Equals("html");

            // Each column is toggled by a query key equal to its enum name: the value "yes" adds
            // it and any other non-empty value removes it, so ?Country=yes&File=no leaves Vendor,
            // Name and Country.
            foreach (Column column in Enum.GetValues(typeof(Column))) {
                if (!String.IsNullOrEmpty(Request.QueryString[column.ToString()])) {
                    if (Request.QueryString[column.ToString()].Equals("yes"))
                        columns.Add(column);
                    else
                        columns.Remove(column);
                }
            }

            // For example, Vendor=no&Name=no&File=no removes every column, and File is restored
            // here.
            if (columns.Count == 0) {
                // We need to have something.
                columns.Add(Column.File);
            }
        }

        /// <summary>
        /// Writes one entry per repository reached through ApplyTo, joined with commas; the
        /// capacity is only a starting size, since one dataset can add several entries.
        /// </summary>
        private static string GenerateCSV(ICollection<DataSet> datasets) {
            var returns = new List<string>(datasets.Count);

            foreach (DataSet ds in datasets) {
                ds.Repository.ApplyTo(r => {
                                                 if (r is SimpleRepository)
                                                     returns.Add(((SimpleRepository) r).FileName);
                                                 else if (r is Transactional.TransactionalRepository)
                                                     returns.Add(((Transactional.TransactionalRepository) r).FileName);
                                                 else if (r is GeoStreamRepository)
                                                     returns.Add(String.Join(",", ((GeoStreamRepository) r).ServerURLs));
                                                 else
                                                     returns.Add("Unrecognized repository type");
                                             });
            }

            return String.Join(",", returns.ToArray());
        }

        private string GenerateHTML(ICollection<DataSet> datasets) {
            StringBuilder returns = new StringBuilder();

            if (datasets.Count > 0) {
                returns.AppendLine("<h4>All Available Datasets:</h4>");
                returns.Append("Format: " + String.Join(COLUMN_SEPARATOR,
                                                               ArrayUtils.ConvertAll(columns,
                                                                                     c => c.ToString())));
                returns.AppendLine("<ul>");
                // Each dataset becomes a heading with its name and hash, followed by a nested list
                // of its repositories, concatenated in dataset order.
                returns.Append(String.Concat(ArrayUtils.ConvertAll(datasets, ds => {
                    StringBuilder s = new StringBuilder();
                    s.AppendLine(String.Format("<h4>Dataset name: {0} --- Dataset hash: {1}</h4>", ds.Name, ds.Repository.DatasetHashCodeString));

                    s.AppendLine("<ul>");
                    try {
                        ds.Repository.ApplyTo(leaf => {
                                                         if (leaf is SimpleRepository)
                                                             s.Append(FormatRepository((SimpleRepository) leaf));
                                                         else if (leaf is Transactional.TransactionalRepository)
                                                             s.Append(FormatRepository((Transactional.TransactionalRepository) leaf));
                                                         else if (leaf is GeoStreamRepository)
                                                             s.Append(FormatListItem("GeoStream repository not expected here"));
                                                         else
                                                             s.Append(FormatListItem("Unsupported repository type"));
                                                     });
                    }
                    catch (OverlappingRegionsException e) {
                        // An overlap error replaces this dataset's whole block, including the
                        // heading and any items already written to s; the finally block still
                        // runs, but its closing tag goes into the discarded builder.
                        return "<p>Error in dataset: " + e.Message + "</p>\n";
                    }
                    finally {
                        s.Append("</ul>");
                    }

                    return s.ToString();
                })));
                returns.AppendLine("</ul>");
            }
            else {
                returns.Append("<h4>There are no datasets loaded</h4>");
            }

            return returns.ToString();
        }

        /// <summary>
        /// Lists the selected columns in the set's iteration order, separated by " - ".
        /// </summary>
        private string FormatRepository(SimpleRepository repository) {
            return
                FormatListItem(
                    String.Join(COLUMN_SEPARATOR, ArrayUtils.ConvertAll(columns, c => formatColumn(repository, c))));
        }

        /// <summary>
        /// Transactional repositories ignore the column selection and show only their file name.
        /// </summary>
        private string FormatRepository(Transactional.TransactionalRepository repository) {
            return FormatListItem("Transactional repository at " + repository.FileName);
        }

        private string FormatListItem(string item) {
            return "<li>\n" +
                   item +
                   "\n</li>";
        }

        /// <summary>
        /// Empty values get placeholder text, except File, which is appended as it is; a column
        /// with no case in the switch yields an empty string.
        /// </summary>
        private static string formatColumn(SimpleRepository repository, Column column) {
            StringBuilder s = new StringBuilder();
            switch (column) {
                case Column.Country:
                    s.Append(repository.Countries.Length == 0
                                 ? "No countries listed"
                                 : String.Join(ITEM_SEPARATOR, ArrayUtils.ConvertAll(repository.Countries, c => c.ToString())));
                    break;
                case Column.File:
                    s.Append(repository.FileName);
                    break;
                case Column.Name:
                    string name = repository.Name;
                    s.Append(String.IsNullOrEmpty(name) ? "Unnamed repository" : name);
                    break;
                case Column.Vendor:
                    string vendor = repository.VendorName;
                    s.Append(String.IsNullOrEmpty(vendor) ? "Unknown Vendor" : vendor);
                    break;
            }

            return s.ToString();
        }
    }
}
