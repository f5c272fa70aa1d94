using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using GARTALIN;
using Xunit;

namespace Tests
{
    /// <summary>Queries, statements, transactions, ids and sign-in on the project's MariaDB.</summary>
    public class DataTests : IDisposable
    {
        private readonly Rows rows = new Rows();
        private readonly string unit = "U" + Rows.Key();

        public void Dispose()
        {
            rows.Dispose();
        }

        private static OracleParameter[] Param(string name, object value)
        {
            return new[] { new OracleParameter(name, OracleType.VarChar) { Value = value } };
        }

        private void ThreePeople()
        {
            rows.Add("U_RS_BASICINFO", new { man_id = "b", name = "Bai", department_code = unit })
                .Add("U_RS_BASICINFO", new { man_id = "c", name = "Chen", department_code = unit })
                .Add("U_RS_BASICINFO", new { man_id = "a", name = "An", department_code = unit });
        }

        [Fact]
        public void GetDataTableReadsRowsThroughTheOracleReplacement()
        {
            ThreePeople();
            var dt = Rows.Logic().GetDataTable("select man_id, name from U_RS_BASICINFO where department_code='" + unit + "' order by man_id");
            Assert.Equal(new[] { "An", "Bai", "Chen" }, new[] { dt.Rows[0]["name"], dt.Rows[1]["name"], dt.Rows[2]["name"] });
        }
    }
}
