/*
 * Integration tests that run the business-logic object from Rows.Logic against a live database.
 * Each test seeds rows through the rows field, runs queries, statements, transactions, id lookups
 * or sign-in checks, and asserts on the tables, scalars or flags that come back. xUnit builds a
 * new instance for each test, so every test gets its own unit code and disposes its own rows
 * helper. Oracle-style :name parameters and OracleParameter objects are used throughout, and one
 * test covers the Mysql branch with @name parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.Linq;
using GARTALIN;
using MySql.Data.MySqlClient;
using Xunit;

namespace Tests
{
    /// <summary>Queries, statements, transactions, ids and sign-in on the project's MariaDB.</summary>
    public class DataTests : IDisposable
    {
        /// <summary>
        /// Holds the rows a test adds or tracks; it is disposed when the test ends.
        /// </summary>
        private readonly Rows rows = new Rows();
        /// <summary>
        /// Department code for the rows this instance seeds. Queries filter on it, so the asserted
        /// counts assume no other row carries the same code.
        /// </summary>
        private readonly string unit = "U" + Rows.Key();

        /// <summary>
        /// xUnit calls this after each test, on that test's own instance.
        /// </summary>
        public void Dispose()
        {
            rows.Dispose();
        }

        /// <summary>
        /// Wraps one value in a single-element VarChar parameter array, the shape every
        /// parameterised call here takes. The name is passed exactly as written, whether it has a
        /// leading colon, an at sign or neither.
        /// </summary>
        private static OracleParameter[] Param(string name, object value)
        {
            return new[] { new OracleParameter(name, OracleType.VarChar) { Value = value } };
        }

        /// <summary>
        /// Reads one column of every row as strings, in table order, so asserts can check sort
        /// results.
        /// </summary>
        private static string[] Column(DataTable dt, string name)
        {
            return dt.Rows.Cast<DataRow>().Select(r => r[name].ToString()).ToArray();
        }

        /// <summary>
        /// Seeds three people in b, c, a order, so any ascending or descending result must come
        /// from sorting rather than insertion order. With no argument the select filters on the
        /// quoted unit; otherwise the given text, e.g. ":unit", is used as written.
        /// </summary>
        private string People(string where = "")
        {
            rows.Add("U_RS_BASICINFO", new { man_id = "b", name = "Bai", department_code = unit })
                .Add("U_RS_BASICINFO", new { man_id = "c", name = "Chen", department_code = unit })
                .Add("U_RS_BASICINFO", new { man_id = "a", name = "An", department_code = unit });
            return "select man_id, name from U_RS_BASICINFO where department_code=" + (where == "" ? "'" + unit + "'" : where);
        }

        [Fact]
        public void GetDataTableReadsRowsThroughTheOracleReplacement()
        {
            // Here the sorting comes from the SQL itself; the expected names follow man_id order
            // a, b, c.
            var dt = Rows.Logic().GetDataTable(People() + " order by man_id");
            Assert.Equal(new[] { "An", "Bai", "Chen" }, Column(dt, "name"));
        }

        [Fact]
        public void QueriesBindParametersAndSortOnTheOracleReplacement()
        {
            var logic = Rows.Logic();
            // literal is the same query with the placeholder replaced by the quoted unit, so bound
            // and unbound forms can be compared.
            string sql = People(":unit"), literal = sql.Replace(":unit", "'" + unit + "'");
            // Data sets on this default path name their table RHODS; the Mysql branch below uses
            // RHYDS.
            Assert.Equal(3, logic.GetDataSet(sql, Param(":unit", unit)).Tables["RHODS"].Rows.Count);
            Assert.Equal(3, logic.GetDataSet(literal).Tables["RHODS"].Rows.Count);
            // A parameter name without the colon binds too.
            Assert.Equal(3, logic.GetDataTable(sql, Param("unit", unit)).Rows.Count);
            // The last argument is a sort expression applied to the result table, not an ORDER BY
            // in the SQL.
            Assert.Equal(new[] { "a", "b", "c" }, Column(logic.GetDataTable(sql, Param(":unit", unit), "man_id asc"), "man_id"));
            Assert.Equal(new[] { "c", "b", "a" }, Column(logic.GetDataTable(literal, "man_id desc"), "man_id"));
        }

        [Fact]
        public void ExistsIsTrueOnACountAboveZeroOnly()
        {
            var logic = Rows.Logic();
            // Called only to seed rows; the returned query is not used.
            People();
            string count = "select count(*) from U_RS_BASICINFO where department_code=";
            Assert.True(logic.Exists(count + "'" + unit + "'"));
            Assert.False(logic.Exists(count + "'none'"));
            Assert.True(logic.Exists(count + ":d", Param(":d", unit)));
            Assert.False(logic.Exists(count + ":d", Param(":d", "none")));
        }

        [Fact]
        public void QueriesRunOnTheMysqlBranch()
        {
            // Passing DataBaseTypes.Mysql selects the other branch, whose placeholders are @name.
            var logic = Rows.Logic(DataBaseTypes.Mysql);
            string sql = People();
            Assert.Equal(3, logic.GetDataSet(sql).Tables["RHYDS"].Rows.Count);
            Assert.Equal(3, logic.GetDataTable(sql).Rows.Count);
            Assert.Equal(new[] { "c", "b", "a" }, Column(logic.GetDataTable(sql, "man_id desc"), "man_id"));
            Assert.True(logic.Exists("select count(*) from U_RS_BASICINFO where department_code='" + unit + "'"));
            Assert.False(logic.Exists("select count(*) from U_RS_BASICINFO where department_code='none'"));
            string bound = sql.Replace("'" + unit + "'", "@unit");
            Assert.Equal(3, logic.GetDataSet(bound, Param("@unit", unit)).Tables["RHYDS"].Rows.Count);
            Assert.Equal(3, logic.GetDataTable(bound, Param("@unit", unit)).Rows.Count);
            Assert.Equal(new[] { "a", "b", "c" }, Column(logic.GetDataTable(bound, Param("@unit", unit), "man_id asc"), "man_id"));
            Assert.True(logic.Exists("select count(*) from U_RS_BASICINFO where department_code=@unit", Param("@unit", unit)));
        }

        [Fact]
        public void StatementsChangeRowsAndScalarsReadThem()
        {
            var logic = Rows.Logic();
            // Registers the department row by its key before logic inserts it, unlike Add, which
            // the seeding helpers use.
            rows.Track("U_RS_DEPARTMENT", new { department_code = unit });
            Assert.True(logic.ExecuteNonQuery("insert into U_RS_DEPARTMENT(department_code) values('" + unit + "')"));
            // An update that matches no row returns false, so the result reflects whether any row
            // was affected.
            Assert.False(logic.ExecuteNonQuery("update U_RS_DEPARTMENT set dept_classno='x' where department_code='none'"));
            Assert.True(logic.ExecuteNonQuery("update U_RS_DEPARTMENT set dept_classno='top' where department_code=:d", Param(":d", unit)));
            Assert.Equal("top", logic.ExecuteScalar("select dept_classno from U_RS_DEPARTMENT where department_code='" + unit + "'"));
            Assert.Equal("top", logic.ExecuteScalar("select dept_classno from U_RS_DEPARTMENT where department_code=:d", Param(":d", unit)));
        }

        [Fact]
        public void TransactionsKeepEveryStatement()
        {
            var logic = Rows.Logic();
            // {0} is filled with the class numbers 1 to 5 below.
            string insert = "insert into U_RS_DEPARTMENT(department_code, dept_classno) values('" + unit + "', '{0}')";
            rows.Track("U_RS_DEPARTMENT", new { department_code = unit });
            // Three overloads: an explicit connection with SQL strings, the default connection,
            // and models that carry their own parameters.
            Assert.True(logic.OracleTrans(Rows.OraConn, new List<string> { string.Format(insert, 1), string.Format(insert, 2) }));
            Assert.True(logic.OracleTrans(new List<string> { string.Format(insert, 3) }));
            var model = new OracleModel { StrSql = "insert into U_RS_DEPARTMENT(department_code, dept_classno) values(:d, :c)", Parameter = Param(":d", unit).Concat(Param(":c", "4")).ToArray() };
            Assert.True(logic.OracleTrans(new List<OracleModel> { model, new OracleModel { StrSql = string.Format(insert, 5) } }));
            // Two, one and two inserts give 5. The count is read through Rows.Scalar rather than
            // logic and comes back as a long.
            Assert.Equal(5L, Rows.Scalar("select count(*) from U_RS_DEPARTMENT where department_code=@unit", new { unit }));
        }

        [Fact]
        public void AFailingStatementRollsTheWholeTransactionBack()
        {
            var logic = Rows.Logic();
            // good runs before bad in each list, so a final count of zero shows that the earlier
            // insert was undone.
            string good = "insert into U_RS_DEPARTMENT(department_code) values('" + unit + "')", bad = "insert into NO_SUCH_TABLE values(1)";
            rows.Track("U_RS_DEPARTMENT", new { department_code = unit });
            // The error surfaces as MySqlException even on the Oracle-style overloads.
            Assert.Throws<MySqlException>(() => logic.OracleTrans(Rows.OraConn, new List<string> { good, bad }));
            Assert.Throws<MySqlException>(() => logic.OracleTrans(new List<string> { good, bad }));
            Assert.Throws<MySqlException>(() => logic.OracleTrans(new List<OracleModel> { new OracleModel { StrSql = good }, new OracleModel { StrSql = bad } }));
            // Zero means that none of the three good inserts survived.
            Assert.Equal(0L, Rows.Scalar("select count(*) from U_RS_DEPARTMENT where department_code=@unit", new { unit }));
        }

        [Fact]
        public void MaxidIsOneAboveTheMaximumOrOneOnAnEmptyTable()
        {
            var logic = Rows.Logic();
            // Expects 1, so U_SECOBJS must hold no rows when the test starts.
            Assert.Equal(1, logic.GetMaxid("permissions", "U_SECOBJS"));
            rows.Add("U_SECOBJS", new { objectname = unit, permissions = 41 }).Add("U_SECOBJS", new { objectname = unit, permissions = 7 });
            // The maximum is 41, plus one gives 42. A schema-qualified table name is accepted.
            Assert.Equal(42, logic.GetMaxid("permissions", "backend.U_SECOBJS"));
        }

        [Fact]
        public void MaxidRefusesInvalidNamesBeforeAnySqlRuns()
        {
            // Has no connection; both calls must throw while the names are being checked.
            var unconnected = new AuditBusinessLogic();
            // ParamName shows which argument was refused: the column text containing a parenthesis
            // and a comment, or the table name with an alias after a space.
            Assert.Equal("pkID", Assert.Throws<ArgumentException>(() => unconnected.GetMaxid("id) from dual; --", "U_SECOBJS")).ParamName);
            Assert.Equal("tableName", Assert.Throws<ArgumentException>(() => unconnected.GetMaxid("id", "U_SECOBJS t")).ParamName);
        }

        [Fact]
        public void NewidTakesTheNextValueOfEachTablesSequence()
        {
            var logic = Rows.Logic();
            // Each table keeps its own sequence, so calls on one table do not advance the other.
            int rec = logic.GetNewid("id", "matrectrans"), use = logic.GetNewid("id", "matusetrans");
            Assert.Equal(rec + 1, logic.GetNewid("id", "matrectrans"));
            Assert.Equal(use + 1, logic.GetNewid("id", "matusetrans"));
        }

        /// <summary>
        /// Seeds an account with password pw, full name "Full " plus the name, the given no-expiry
        /// flag, and an expiry date the given number of days from today.
        /// </summary>
        private string Account(int noExpiry, int days)
        {
            string name = "n" + Rows.Key();
            rows.Add("U_ACCOUNT", new { account_name = name, account_pwd = "pw", account_fullusername = "Full " + name, account_noexpiry = noExpiry, account_expirydate = DateTime.Today.AddDays(days) });
            return name;
        }

        [Fact]
        public void CheckUserAcceptsTheRightPasswordOnly()
        {
            var logic = Rows.Logic();
            // The flag is 0 and the date is 30 days past, yet sign-in succeeds. Compared with the
            // next test, this shows the date only counts when the flag is 1.
            string name = Account(0, -30);
            Assert.True(logic.CheckUser(name, "pw"));
            Assert.False(logic.CheckUser(name, "wrong"));
            Assert.False(logic.CheckUser("nobody", "pw"));
        }

        [Fact]
        public void CheckUserRefusesAnExpiredAccount()
        {
            var logic = Rows.Logic();
            // With the flag at 1, an expiry one day ahead passes and one day back fails.
            Assert.True(logic.CheckUser(Account(1, 1), "pw"));
            Assert.False(logic.CheckUser(Account(1, -1), "pw"));
        }

        [Fact]
        public void UserNamesAreTheAccountsFullNames()
        {
            var logic = Rows.Logic();
            string a = Account(0, 0), b = Account(0, 0);
            Assert.Equal("Full " + a, logic.GetUserName(a));
            // An unknown name gives an empty string, not null.
            Assert.Equal("", logic.GetUserName("nobody"));
            // Takes comma-separated account names and returns comma-joined full names. Both sides
            // are sorted because the order is not fixed.
            Assert.Equal(new[] { "Full " + a, "Full " + b }.OrderBy(n => n), logic.GetUserNames(a + "," + b).Split(',').OrderBy(n => n));
            Assert.Equal("", logic.GetUserNames("nobody"));
        }
    }
}
