/*
 * Describes one WHERE condition: a column, an operator and up to two command parameters, rendered
 * by ToString into a fragment with MySQL-style ?column placeholders that GetAllPlainLayerObjects
 * joins, adding the parameters to its command.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Text;

namespace Zalnetec.Library.Database
{
    public class QueryParameter
    {
        public QueryParameter()
        {
        }

        public QueryParameter(string whereColumn, QueryParameterOperator conditionOperator, MySqlDbType type, object value)
        {
            WhereColumn = whereColumn;
            WhereValue1 = new MySqlParameter(whereColumn, type);
            WhereValue1.Value = value;
            Operator = conditionOperator;
        }

        public string WhereColumn { get; set; }
        public IDbDataParameter WhereValue1 { get; set; }
        public IDbDataParameter WhereValue2 { get; set; }

        public QueryParameterOperator Operator { get; set; }

        public override string ToString()
        {
            StringBuilder queryParam = new StringBuilder();
            switch (Operator)
            {
                case QueryParameterOperator.IS:
                    queryParam.AppendFormat(" {0} = ?{0} ", WhereColumn);
                    break;
                case QueryParameterOperator.ANY_BIT_MATCHES:
                    // Matches when the value equals the column or shares any set bit with it; for
                    // example a column of 6 and a value of 2 match, since 6 & 2 = 2.
                    queryParam.AppendFormat(" (({0} = ?{0}) OR ({0} & ?{0}) > 0) ", WhereColumn);
                    break;
                default:
                    // Any other operator fails as soon as the query text is built.
                    throw new NotImplementedException("Noch nicht implementiert");
            }

            return queryParam.ToString();
        }
    }
}
