/*
 * Holds the result of a query for JSON serialization: paging counts, column descriptions, a
 * display column, a value, a condition and the resulting GIS objects. Each property reads and
 * writes its own private field.
 */
using System;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.GeoStream.Server
{
    [JSONSerializable(UseAssembly = "CustomData")]
    public class QueryResult
    {
        private int m_Count;
        private int m_FirstResult;
        private int m_TotalResults;
        private CustomDataColumn[] m_Columns;
        private string m_DisplayColumn;
        private Object m_value;
        private QueryType m_condition;
        private GISObject[] m_result;

        /// <summary>
        /// The parameterless constructor leaves every field at its default: the counts zero, the
        /// arrays and strings null, and condition at the default QueryType.
        /// </summary>
        public QueryResult()
        {

        }

        /// <summary>
        /// No setter checks its value or relates it to another property. For example, Count is
        /// never compared with result.Length or TotalResults.
        /// </summary>
        [Serialize]
        public int Count
        {
            get { return m_Count; }
            set { m_Count = value; }
        }

        [Serialize]
        public int FirstResult
        {
            get { return m_FirstResult; }
            set { m_FirstResult = value; }
        }

        [Serialize]
        public int TotalResults
        {
            get { return m_TotalResults; }
            set { m_TotalResults = value; }
        }

        [Serialize]
        public CustomDataColumn[] Columns
        {
            get { return m_Columns; }
            set { m_Columns = value; }
        }

        [Serialize]
        public string DisplayColumn
        {
            get { return m_DisplayColumn; }
            set { m_DisplayColumn = value; }
        }

        [Serialize]
        public Object value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        [Serialize]
        public QueryType condition
        {
            get { return m_condition; }
            set { m_condition = value; }
        }

        [Serialize]
        public GISObject[] result
        {
            get { return m_result; }
            set { m_result = value; }
        }
    }

}
