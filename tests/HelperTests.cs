/*
 * Tests for the AuditBusinessLogic and DataType helpers that need no connection. Each test calls
 * them with fixed input and asserts the exact string, number or exception they produce. Table
 * builds the ID/Name DataTable that the JSON and sort tests take, and the expected JSON spells out
 * column casing, escaping and the placeholder row written for an empty table.
 */
using System;
using System.Data;
using GARTALIN;
using Xunit;

namespace Tests
{
    /// <summary>The jobs that need no database and no page: input checks, dates, JSON, numbers.</summary>
    public class HelperTests
    {
        /// <summary>
        /// Built without a connection; none of these calls touch a database.
        /// </summary>
        private readonly AuditBusinessLogic logic = new AuditBusinessLogic();

        /// <summary>
        /// Values in each row map by position to ID and Name. With no rows the result is an empty
        /// two-column table, which drives the empty-table branches.
        /// </summary>
        private static DataTable Table(params object[][] rows)
        {
            var dt = new DataTable();
            dt.Columns.Add("ID");
            dt.Columns.Add("Name");
            foreach (var row in rows)
            {
                dt.Rows.Add(row);
            }
            return dt;
        }

        [Fact]
        public void InputChecksTellNumbersIntegersAndUnsignedNumbers()
        {
            var check = new DataType();
            Assert.True(check.IsNumeric("-12.5"));
            Assert.False(check.IsNumeric("12a"));
            Assert.True(check.IsInt("+42"));
            Assert.False(check.IsInt("4.2"));
            // Decimals count as unsigned; any minus sign does not.
            Assert.True(check.IsUnsign("4.2"));
            Assert.False(check.IsUnsign("-4"));
        }

        [Fact]
        public void DatesGiveMonthBoundsDaysAndFormats()
        {
            Assert.Equal("2024-02-01", logic.GetDateBegin("2024-02-15"));
            // 2024 is a leap year, so February ends on the 29th; in 2023 it ends on the 28th.
            Assert.Equal("2024-02-29", logic.GetDateEnd("2024", "2"));
            Assert.Equal("2023-02-28", logic.GetDateEnd(2023, 2));
            Assert.Equal("2024-04-30", logic.GetDateEnd("2024-04"));
            // Slashes and unpadded parts are normalised to yyyy-MM-dd HH:mm:ss.
            Assert.Equal("2014-08-23 13:26:06", logic.GetDate("2014/8/23 13:26:06"));
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), logic.GetDate().Substring(0, 10));
            Assert.Equal(31, logic.GetDateDay("2024", "12"));
            Assert.Equal(30, logic.GetDateDay(2023, 9));
            // The first argument picks the format: 0 gives year-month of now, -1 the year, 1 the
            // date, 3 the time to minutes, and 2 or any other value such as 9 the full text.
            Assert.Equal(DateTime.Now.ToString("yyyy-MM"), logic.GetNewDate(0));
            var time = "2024-05-06 07:08:09";
            Assert.Equal("2024", logic.GetNewDate(-1, time));
            Assert.Equal("2024-05-06", logic.GetNewDate(1, time));
            Assert.Equal("2024-05-06 07:08", logic.GetNewDate(3, time));
            Assert.Equal(time, logic.GetNewDate(2, time));
            Assert.Equal(time, logic.GetNewDate(9, time));
        }

        [Fact]
        public void ShortDateTextGivesEmptyAndCenturiesFollowTheLeapYearRule()
        {
            // Text too short for a full date gives an empty string rather than an exception.
            Assert.Equal("", logic.GetDateBegin("2024"));
            Assert.Equal("", logic.GetDateEnd("24-1"));
            Assert.Equal("", logic.GetDate(" "));
            // 1900 is divisible by 100 but not 400, so it is not a leap year; 2000 is divisible by
            // 400 and is one.
            Assert.Equal("1900-02-28", logic.GetDateEnd(1900, 2));
            Assert.Equal(29, logic.GetDateDay(2000, 2));
            // Unlike the short-text cases, unparsable text here throws FormatException.
            Assert.Throws<FormatException>(() => logic.GetNewDate(1, "not a date"));
        }

        [Fact]
        public void TableToJsonWritesRowsOrTheEmptyPlaceholder()
        {
            var dt = Table(new object[] { "2", "b" }, new object[] { "1", "a\r\n" });
            var empty = Table();
            // Keys are lowercased column names, Total is a quoted string, and the trailing line
            // break in "a\r\n" is dropped.
            Assert.Equal("{\"Rows\":[{\"id\":\"2\",\"name\":\"b\"},{\"id\":\"1\",\"name\":\"a\"}],\"Total\":\"2\"}", logic.TableToJson(dt));
            // An empty table gives one placeholder row with unquoted keys and an unquoted Total of
            // 0.
            Assert.Equal("{\"Rows\":[{id:\"暂无数据\",name:\"暂无数据\"}],Total:0}", logic.TableToJson(empty));
            Assert.Equal("{\"Rows\":[{\"id\":\"1\",\"name\":\"a\"},{\"id\":\"2\",\"name\":\"b\"}],\"Total\":\"2\"}", logic.TableToJson(dt, "ID asc", true));
            // The name array only sets the placeholder keys. When the table has rows, the keys
            // still come from its columns.
            Assert.Equal("{\"Rows\":[{x:\"暂无数据\"}],Total:0}", logic.TableToJson(empty, new[] { "x" }));
            Assert.Equal("{\"Rows\":[{x:\"暂无数据\",y:\"暂无数据\"}],Total:0}", logic.TableToJson(empty, "ID", new[] { "x", "y" }));
            Assert.StartsWith("{\"Rows\":[{\"id\":\"1\"", logic.TableToJson(dt, "ID", new[] { "x" }));
            // When the table is empty, a string argument replaces the whole output.
            Assert.Equal("none", logic.TableToJson(empty, "none"));
            Assert.Equal("none", logic.TableToJson(empty, "ID", "none"));
            Assert.StartsWith("{\"Rows\":[{\"id\":\"1\"", logic.TableToJson(dt, "ID", "none"));
            // The char splits the names on the separator. The Rows key stays unquoted even when
            // the table has data.
            Assert.Equal("{Rows:[{a:\"暂无数据\",b:\"暂无数据\"}],Total:0}", logic.TableToJson(empty, "a|b", '|'));
            Assert.Equal("{Rows:[{\"id\":\"1\",\"name\":\"a\"},{\"id\":\"2\",\"name\":\"b\"}],\"Total\":\"2\"}", logic.TableToJson(dt, "ID", "a|b", '|'));
            Assert.Equal("{\"Rows\":[{\"id\":\"1\",\"name\":\"a\\u0022b\\\\c\"}],\"Total\":\"1\"}", logic.TableToJson(Table(new object[] { "1", "a\"b\\c" })));
        }

        [Fact]
        public void JsonKeepsColumnCaseEscapesQuotesAndNestsLists()
        {
            var dt = Table(new object[] { "1", "say \"hi\"" });
            // TableToJson2 keeps the column case; TableToJsonWithFilter lowercases it.
            Assert.Equal("{\"Rows\":[{\"ID\":\"1\",\"Name\":\"say \\u0022hi\\u0022\"}],\"Total\":\"1\"}", logic.TableToJson2(dt, "ID", "none"));
            Assert.Equal("{\"Rows\":[{\"id\":\"1\",\"name\":\"say \\u0022hi\\u0022\"}],\"Total\":\"1\"}", logic.TableToJsonWithFilter(dt, "none"));
            Assert.Equal("none", logic.TableToJsonWithFilter(Table(), "none"));

            var list = Table(new object[] { "9", "x" });
            // The second table is appended as DataRows and DataTotal, keeping its column case.
            Assert.Equal("{\"Rows\":[{\"id\":\"1\",\"name\":\"say \\u0022hi\\u0022\"}],\"Total\":\"1\",\"DataRows\":[{\"ID\":\"9\",\"Name\":\"x\"}],\"DataTotal\":\"1\"}",
                logic.TableToJson2(dt, "ID", list, "ID", "none"));
            // An empty second table gives DataRows [{}] and DataTotal "0", not the placeholder.
            Assert.Equal("{\"Rows\":[{\"id\":\"1\",\"name\":\"say \\u0022hi\\u0022\"}],\"Total\":\"1\",\"DataRows\":[{}],\"DataTotal\":\"0\"}",
                logic.TableToJson2(dt, "ID", Table(), "ID", "none"));
            // TableToJson3 nests the third table under orderlist inside each DataRows entry.
            Assert.Equal("{\"Rows\":[{\"id\":\"1\",\"name\":\"say \\u0022hi\\u0022\"}],\"Total\":\"1\",\"DataRows\":[{\"ID\":\"9\",\"Name\":\"x\",\"orderlist\":[{\"ID\":\"7\",\"Name\":\"y\"}]}],\"DataTotal\":\"1\"}",
                logic.TableToJson3(dt, "ID", list, "ID", Table(new object[] { "7", "y" }), "none"));
            // An empty first table gives the fallback string whatever the other tables hold.
            Assert.Equal("none", logic.TableToJson3(Table(), "ID", list, "ID", list, "none"));
            Assert.EndsWith("\"DataTotal\":\"2\"}", logic.TableToJson3(dt, "ID", Table(new object[] { "9", "x" }, new object[] { "8", "y" }), "ID", Table(), "none"));
        }

        [Fact]
        public void SortedJsonEscapesTabsAndQuotesAndTurnsBackslashesToSlashes()
        {
            var dt = Table(new object[] { "1", "a\tb\\c\"" });
            // This sorted overload escapes a tab as \t and turns a backslash into a slash, unlike
            // the doubling shown earlier.
            Assert.Equal("{\"Rows\":[{\"id\":\"1\",\"name\":\"a\\tb/c\\u0022\"}],\"Total\":\"1\"}", logic.TableToJson(dt, "ID", true));
        }

        [Fact]
        public void TableToSortOrdersByTheGivenColumns()
        {
            // Name desc puts b before a.
            var sorted = logic.TableToSort(Table(new object[] { "1", "b" }, new object[] { "2", "a" }), "Name desc");
            Assert.Equal("b", sorted.Rows[0]["Name"]);
        }

        [Fact]
        public void NumbersAreRoundedToZeroTwoOrThreeDigits()
        {
            // The object overloads return text: 3.456 rounds to "3", and ToNumberStr2 pads 3.4 to
            // "3.40".
            Assert.Equal("3", logic.ToNumber((object)"3.456"));
            Assert.Equal("3.46", logic.ToNumber2((object)3.456m));
            Assert.Equal("3.456", logic.ToNumber3((object)"3.4561"));
            Assert.Equal("3.40", logic.ToNumberStr2("3.4"));
            Assert.Equal("3.400", logic.ToNumberStr3("3.4"));
            Assert.Equal(3.46m, logic.ToNumber2("3.456"));
            Assert.Equal(3m, logic.ToNumber("2.6"));
            Assert.Equal(2.55m, logic.ToNumber("2.554", 2));
            // 1.2345 gives 1.235, so a midpoint rounds away from zero; banker's rounding would
            // keep 1.234.
            Assert.Equal(1.235m, logic.ToNumber3("1.2345"));
        }

        [Fact]
        public void EmptyNumberTextStaysEmptyOrZero()
        {
            // Whitespace passed as an object comes back unchanged. An empty string gives 0, while
            // "x" throws FormatException.
            Assert.Equal(" ", logic.ToNumber2((object)" "));
            Assert.Equal(0m, logic.ToNumber(""));
            Assert.Throws<FormatException>(() => logic.ToNumber("x"));
        }
    }
}
