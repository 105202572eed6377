/*
 * Maps the industry_branch table to IndustryBranch objects. FillObject reads id and name from a
 * row, and GetParameters supplies only the name, which is the single entry in TableColumns.
 */
using zalnetec.awm.Waste.Management;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace zalnetec.awm.Database.Brokers
{
    public class IndustryBranchBroker : PrisatraBroker<IndustryBranch>
    {
        public IndustryBranchBroker(IFacade facade) : base(facade, "industry_branch", true, false)
        {
            // id is not listed, so name is the only column that gets a parameter.
            TableColumns = new string[] { "name" };
        }

        protected override IndustryBranch FillObject(DataRow row, IDbConnection connection)
        {
            IndustryBranch branch = new IndustryBranch()
            {
                Id = row.GetInt("id"),
            };

            // The name is read with the row's GetString helper.
            branch.Name = row.GetString("name");
            return branch;
        }

        protected override List<IDbDataParameter> GetParameters(IndustryBranch item)
        {
            return new List<IDbDataParameter>()
            {
                MySqlQueryHelper.CreateParam("name", MySqlDbType.String,item.Name)
            };
        }
    }
}
