/*
 * Serves ASP.NET Web Forms pages with a set of helpers. It reads the signed-in user from three
 * request cookies, checks and reads query-string values, and formats dates and month boundaries.
 * It registers client-side dialog scripts, turns DataTables into JSON strings for grids, runs
 * Oracle statement batches in one transaction, and fills DataSets from Oracle, SQL Server or
 * MySQL. The constructors that take a Page load the user first and register a returnLogin script
 * on that page when the user is missing. The constructors that take a database type read the
 * connection string from appSettings, which GetDataSet and the connection-less OracleTrans
 * overloads then use. The public TableToJson variants write the opening of the document and hand
 * the rows to the private ToJsons family.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Data.SqlClient;
using MySql.Data.MySqlClient;
using System.Configuration;

namespace GARTALIN
{
    /// <summary>
    /// 登陆信息
    /// </summary>
    public partial class AuditBusinessLogic
    {
        /// <summary>
        /// Page given to the page-aware constructors; the dialog methods take their page as an
        /// argument instead of reading this field.
        /// </summary>
        public Page page;
        /// <summary>
        /// User read from cookies by GetUserInfo. It is null when any of the three cookies is
        /// missing, and also null for the two constructors that take no Page, so SessionOut reports
        /// true for those instances.
        /// </summary>
        public RHUserModel model;


        /// <summary>
        /// Set only inside GetUserInfo or through IsSessionOut, so it stays false for instances
        /// built without a Page, unlike SessionOut.
        /// </summary>
        private bool isSessionOut;
        public DataType dataType = new DataType();

        /// <summary>
        /// Chooses the provider branch in GetDataSet; it keeps its default value when a constructor
        /// without a database type is used.
        /// </summary>
        private DataBaseTypes databasetype;
        /// <summary>
        /// Connection string read from appSettings under the key the caller names. It is null for
        /// constructors that take no key, and null when the key is absent; the Oracle and data-set
        /// methods pass it straight to the connection.
        /// </summary>
        private string ConStr;
        /// <summary>
        /// Loads the user from cookies before storing the page. When the cookies are incomplete, it
        /// registers returnLogin('1') as a startup script under the key "login", with script tags
        /// added, so the page runs it after loading. No connection string is set by this
        /// constructor.
        /// </summary>
        public AuditBusinessLogic(Page p)
        {
            model = GetUserInfo(p);
            page = p;
            if (model == null)
            {
                p.ClientScript.RegisterStartupScript(this.GetType(), "login", "returnLogin('1')", true);
            }
        }

        /// <summary>
        /// The database type and connection string are stored before the cookie check, so they are
        /// set even when the login script is registered.
        /// </summary>
        public AuditBusinessLogic(Page p, DataBaseTypes databasetype, string connAppSet)
        {
            this.databasetype = databasetype;
            this.ConStr = System.Configuration.ConfigurationSettings.AppSettings[connAppSet];
            model = GetUserInfo(p);
            page = p;
            if (model == null)
            {
                p.ClientScript.RegisterStartupScript(this.GetType(), "login", "returnLogin('1')", true);
            }
        }

        /// <summary>
        /// For data access without a page; the user model stays null.
        /// </summary>
        public AuditBusinessLogic(DataBaseTypes databasetype, string connAppSet)
        {
            this.databasetype = databasetype;
            this.ConStr = System.Configuration.ConfigurationSettings.AppSettings[connAppSet];
        }

        public AuditBusinessLogic()
        {
        }
        #region 验证传值是否都正确全部返回true,否返回false
        /// <summary>
        /// Returns true only when the array is non-empty and each named query parameter exists and
        /// has non-whitespace content, stopping at the first failure. Example: for ?a=1&amp;b= with
        /// names {a,b}, b trims to empty and the result is false.
        /// </summary>
        private bool IsQueryOK(string[] QueryStrings)
        {
            bool reFlag;
            if (QueryStrings.Length > 0)
            {
                reFlag = true;

                foreach (string item in QueryStrings)
                {
                    string reStr = HttpContext.Current.Request.QueryString[item];
                    if (reStr == null || reStr.Trim() == "")
                    {
                        reFlag = false;
                        break;
                    }
                }
            }
            else
            {
                reFlag = false;
            }
            return reFlag;
        }
        /// <summary>
        /// 验证传值是否都正确全部返回true,否返回false参数形式 "q,a,w,s,f"
        /// </summary>
        /// <param name="QueryString"></param>
        /// <returns></returns>
        public bool IsQueryStringOK(string QueryString)
        {
            // Splits on commas without trimming, so "a, b" looks up a parameter named " b" with
            // the leading space.
            return IsQueryOK(QueryString.Split(','));
        }
        #endregion
        #region 获取参数值
        public string GetQueryValue(string QueryString)
        {
            // Returns null when the parameter is absent, otherwise the value without trimming.
            return HttpContext.Current.Request.QueryString[QueryString];
        }
        #endregion

        #region 获取登陆信息
        /// <summary>
        /// All three cookies must be present; a partial set is treated the same as none. It also
        /// sets isSessionOut, which keeps IsSessionOut in step with the model for page-aware
        /// instances.
        /// </summary>
        private RHUserModel GetUserInfo(Page page)
        {
            RHUserModel model = new RHUserModel();
            if (page.Request.Cookies["Login_User_ID"] != null && page.Request.Cookies["Account_Units"] != null && page.Request.Cookies["UserFName"] != null)
            {
                model.MLogin_User_ID = page.Request.Cookies["Login_User_ID"].Value;
                model.MAccount_Units = page.Request.Cookies["Account_Units"].Value;
                model.MUserFName = page.Request.Cookies["UserFName"].Value;
                isSessionOut = false;
            }
            else
            {
                isSessionOut = true;
                model = null;
            }
            return model;
        }

        /// <summary>
        /// 判断Session是否过期
        /// </summary>
        public bool IsSessionOut { get { return isSessionOut; } set { isSessionOut = value; } }

        #endregion
        #region Session是否过期
        /// <summary>
        /// Judges only by the model, so it returns true for instances created without a Page even
        /// when the request carries the login cookies.
        /// </summary>
        public bool SessionOut()
        {
            if (model == null)
            {
                return true;
            }
            return false;
        }
        #endregion
        #region 获取月份开始时间
        /// <summary>
        /// 获取月份开始时间
        /// </summary>
        /// <param name="datetime"></param>
        /// <returns></returns>
        public string GetDateBegin(string datetime)
        {
            // Strings shorter than six characters after trimming return an empty string without
            // parsing. Longer ones are parsed with the current culture, and Convert.ToDateTime
            // throws FormatException if they are not dates.
            if (datetime.Trim().Length < 6)
            {
                return "";
            }
            DateTime dt = Convert.ToDateTime(datetime);
            // Example: "2014-08-23" gives "2014-08-01".
            return new DateTime(dt.Year, dt.Month, 1).ToString("yyyy-MM-dd");
        }

        #endregion
        #region 获取月份结束时间
        /// <summary>
        /// 获取月份结束时间
        /// </summary>
        /// <param name="year">年份</param>
        /// <param name="month">月份</param>
        /// <returns></returns>
        public string GetDateEnd(string year, string month)
        {
            // Throws on non-numeric input. Example: "2012", "2" gets 29 from GetDay and returns
            // "2012-02-29".
            int y = Convert.ToInt32(year);
            int m = Convert.ToInt32(month);

            int d = 1;
            d = GetDay(y, m, d);
            return new DateTime(y, m, d).ToString("yyyy-MM-dd");
        }
        /// <summary>
        /// 获取月份结束时间
        /// </summary>
        /// <param name="year">年份</param>
        /// <param name="month">月份</param>
        /// <returns></returns>
        public string GetDateEnd(int year, int month)
        {
            // Same as the string overload without parsing. A month outside 1–12 leaves d at 1 in
            // GetDay, and the DateTime constructor then throws.
            int d = 1;
            d = GetDay(year, month, d);
            return new DateTime(year, month, d).ToString("yyyy-MM-dd");
        }
        /// <summary>
        /// 获取格式为2014-08-23 13:26:06 的时间
        /// </summary>
        /// <param name="datetime"></param>
        /// <returns></returns>
        public string GetDate(string datetime)
        {
            // Example: "2014/8/23 13:26:06" returns "2014-08-23 13:26:06"; strings under six
            // characters after trimming give an empty string.
            if (datetime.Trim().Length < 6)
            {
                return "";
            }
            return Convert.ToDateTime(datetime).ToString("yyyy-MM-dd HH:mm:ss");
        }

        public string GetDate()
        {
            // Uses server local time, not UTC.
            return System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// 获取月份结束时间
        /// </summary>
        /// <param name="datetime">时间 格式2014-08</param>
        /// <returns></returns>
        public string GetDateEnd(string datetime)
        {
            // Reuses the parsed year and month with the int overload; example "2014-02-10" returns
            // "2014-02-28".
            if (datetime.Trim().Length < 6)
            {
                return "";
            }
            DateTime dt = Convert.ToDateTime(datetime);
            return GetDateEnd(dt.Year, dt.Month);
        }

        /// <summary>
        /// Returns the number of days in the month, checking February against leap years. For a
        /// month outside 1–12 no case matches and the incoming days value comes back unchanged,
        /// which is why every caller passes 1.
        /// </summary>
        private int GetDay(int year, int month, int days)
        {
            switch (month)
            {
                case 1:
                    days = 31; break;
                case 2:
                    if (DateTime.IsLeapYear(year))
                    {
                        days = 29;
                        break;
                    }
                    else
                    {
                        days = 28;
                        break;
                    }
                case 3:
                    days = 31; break;
                case 4:
                    days = 30; break;
                case 5:
                    days = 31; break;
                case 6:
                    days = 30; break;
                case 7:
                    days = 31; break;
                case 8:
                    days = 31; break;
                case 9:
                    days = 30; break;
                case 10:
                    days = 31; break;
                case 11:
                    days = 30; break;
                case 12:
                    days = 31; break;
            }
            return days;

        }

        /// <summary>
        /// 获取该月份天数
        /// </summary>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <returns></returns>
        public int GetDateDay(string year, string month)
        {
            // Example: "2016", "2" returns 29.
            int y = Convert.ToInt32(year);
            int m = Convert.ToInt32(month);

            int d = 1;
            d = GetDay(y, m, d);
            return d;
        }

        /// <summary>
        /// 按指定格式获取当前时间
        /// </summary>
        /// <param name="typeInt">格式类型</param>
        /// <returns></returns>
        public string GetNewDate(int typeInt)
        {
            // Formats the current time with its default string and reparses it in the overload.
            // Both steps use the current culture, so they agree, but fractions of a second are
            // lost.
            return GetNewDate(typeInt, DateTime.Now.ToString());
        }

        /// <summary>
        /// 按指定格式获取时间
        /// </summary>
        /// <param name="typeInt">格式类型</param>
        /// <param name="time">时间</param>
        /// <returns></returns>
        public string GetNewDate(int typeInt,string time)
        {
            // typeInt chooses the output pattern: -1 gives the year, 0 year-month, 1 the date, 3
            // the date with minutes, and 2 or any other value the date with seconds. Example: (0,
            // "2014-08-23 13:26:06") returns "2014-08".
            var types = "yyyy-MM-dd";
            string str;
            // The catch only rethrows, so a time string that does not parse reaches the caller as
            // the original exception.
            try
            {
                switch (typeInt)
                {
                    case -1:    //年
                        types = "yyyy";
                        break;
                    case 0:     //月
                        types = "yyyy-MM";
                        break;
                    case 1:     //日
                        types = "yyyy-MM-dd";
                        break;
                    case 2:     //秒
                        types = "yyyy-MM-dd HH:mm:ss";
                        break;
                    case 3:     //年月日时分
                        types = "yyyy-MM-dd HH:mm";
                        break;
                    default:     //年月日时分秒
                        types = "yyyy-MM-dd HH:mm:ss";
                        break;
                }
                str = Convert.ToDateTime(time).ToString(types);
            }
            catch
            { throw; }
            return str;
            
        }

        /// <summary>
        /// 获取该月份天数
        /// </summary>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <returns></returns>
        public int GetDateDay(int year, int month)
        {
            // Example: (2014, 4) returns 30.
            int d = 1;
            d = GetDay(year, month, d);
            return d;
        }
        #endregion
        #region 系统弹出对话框
        /// <summary>
        /// Only an exactly empty title is replaced with the default; whitespace and null titles are
        /// passed through.
        /// </summary>
        public void ShowDialogs(Page p, string tips, string message, string Types)
        {
            if (tips == "")
            {
                tips = "  信息提示  ";
            }
            SetDialog(p, tips, message, Types);
        }

        public void ShowDialog_Question(Page p, string tips, string message)
        {
            if (tips == "")
            {
                tips = "  信息提示  ";
            }
            SetDialog(p, tips, message, "question");

        }
        public void ShowDialog_Warn(Page p, string tips, string message)
        {
            if (tips == "")
            {
                tips = "  信息提示  ";
            }
            SetDialog(p, tips, message, "warn");

        }
        public void ShowDialog_Success(Page p, string tips, string message)
        {
            if (tips == "")
            {
                tips = "  信息提示  ";
            }
            SetDialog(p, tips, message, "success");
        }
        public void ShowDialog_Error(Page p, string tips, string message)
        {
            if (tips == "")
            {
                tips = "  信息提示  ";
            }
            SetDialog(p, tips, message, "error");
        }
        /// <summary>
        /// Overloads without a title always use the default information title; only the
        /// two-argument ShowDialog_Error uses a separate error title.
        /// </summary>
        public void ShowDialog_Question(Page p, string message)
        {
            string tips = "  信息提示  ";
            SetDialog(p, tips, message, "question");

        }
        public void ShowDialog_Warn(Page p, string message)
        {
            string tips = "  信息提示  ";
            SetDialog(p, tips, message, "warn");
        }
        public void ShowDialog_Success(Page p, string message)
        {
            string tips = "  信息提示  ";
            SetDialog(p, tips, message, "success");
        }

        /// <summary>
        /// Same as ShowDialog_Success, but the page's showalertkq function is called through
        /// SetDialogkq.
        /// </summary>
        public void ShowDialog_Successkq(Page p, string message)
        {
            string tips = "  信息提示  ";
            SetDialogkq(p, tips, message, "success");
        }

        public void ShowDialog_Error(Page p, string message)
        {
            string tips = "  错误信息提示  ";
            SetDialog(p, tips, message, "error");
        }

        /// <summary>
        /// Registers a script block under p.GetType() and the key "message". ClientScriptManager
        /// ignores a second registration with the same type and key, so only the first dialog
        /// requested during a request is shown, and SetDialogkq shares that key. Arguments go to
        /// showalert in the order message, title, type, each passed through JavaScriptStringEncode
        /// so quotes and line breaks stay inside the single-quoted literals. The script tags are
        /// written here because the four-argument overload does not add them.
        /// </summary>
        private void SetDialog(Page p, string tips, string message, string Types)
        {
            p.ClientScript.RegisterStartupScript(p.GetType(), "message", string.Format("<script type='text/javascript'>showalert('{0}','{1}','{2}');</script>", HttpUtility.JavaScriptStringEncode(message), HttpUtility.JavaScriptStringEncode(tips), HttpUtility.JavaScriptStringEncode(Types)));

        }
        private void SetDialogkq(Page p, string tips, string message, string Types)
        {
            p.ClientScript.RegisterStartupScript(p.GetType(), "message", string.Format("<script type='text/javascript'>showalertkq('{0}','{1}','{2}');</script>", HttpUtility.JavaScriptStringEncode(message), HttpUtility.JavaScriptStringEncode(tips), HttpUtility.JavaScriptStringEncode(Types)));

        }

        /// <summary>
        /// Registers under this class's type and the key "success2", so it does not collide with
        /// the "message" dialogs and can run on the same page; the overload adds the script tags.
        /// </summary>
        public void CloseDialog(Page p, string message)
        {
            p.ClientScript.RegisterStartupScript(GetType(), "success2", "Close_dialog();", true);
        }
        #endregion



        #region 表格常用Json数据转换
        /// <summary>
        /// Datatable转换为Json，table 的Json 格式样式为 {Rows:[{"field1":"Value1","field2":"Value2"}] ,Total:1}
        /// </summary>
        public string TableToJson(DataTable dt)
        {
            // With rows, it delegates to the unsorted ToJsons, which writes lower-cased column
            // names and closes with a quoted Total. With no rows, it writes one no-data row keyed
            // by the first two column names, lower-cased and unquoted, and a bare Total of 0.
            int RowCount = dt.Rows.Count;
            int RowCount2 = RowCount - 1;
            int ColCount = dt.Columns.Count;
            int ColCount2 = ColCount - 1;
            StringBuilder jsons = new StringBuilder();
            jsons.Append("{\"Rows\":[");
            if (RowCount > 0)
            {
                return ToJsons(dt, RowCount, RowCount2, ColCount, ColCount2, jsons);
            }
            jsons.Append("{");
            // Example: columns ID, Name, Age give {id:"no-data text",name:"no-data text"}. A
            // single column gets no comma, and a table with no columns gives {}.
            for (int i = 0; i < 2 && i < ColCount; i++)
            {
                jsons.AppendFormat("{0}:\"暂无数据\"", dt.Columns[i].ColumnName.ToLower());
                if (i < 1 && i < ColCount2)
                {
                    jsons.Append(",");
                }
            }
            jsons.Append("}],Total:0}");
            return jsons.ToString();

        }

        /// <summary>
        /// Sorted form of the overload above. Rows go through the sorted ToJsons, which encodes
        /// cells with its own replacement chain instead of JsonValue.
        /// </summary>
        public string TableToJson(DataTable dt, string sort, bool b)
        {
            int RowCount = dt.Rows.Count;
            int RowCount2 = RowCount - 1;
            int ColCount = dt.Columns.Count;
            int ColCount2 = ColCount - 1;
            StringBuilder jsons = new StringBuilder();
            jsons.Append("{\"Rows\":[");
            if (RowCount > 0)
            {
                return ToJsons(dt, RowCount, RowCount2, ColCount, ColCount2, jsons, sort);
            }
            jsons.Append("{");
            for (int i = 0; i < 2 && i < ColCount; i++)
            {
                jsons.AppendFormat("{0}:\"暂无数据\"", dt.Columns[i].ColumnName.ToLower());
                if (i < 1 && i < ColCount2)
                {
                    jsons.Append(",");
                }
            }
            jsons.Append("}],Total:0}");
            return jsons.ToString();

        }

        /// <summary>
        /// Datatable转换为Json，table 的Json 格式样式为 {Rows:[{"field1":"Value1","field2":"Value2"}] ,Total:1}数组
        /// </summary>
        public string TableToJson(DataTable dt, string[] strJson)
        {
            // The no-data row uses every caller-supplied field name instead of the table's
            // columns, written unquoted; an empty array gives {}.
            int RowCount = dt.Rows.Count;
            int RowCount2 = RowCount - 1;
            int ColCount = dt.Columns.Count;
            int ColCount2 = ColCount - 1;
            StringBuilder jsons = new StringBuilder();
            jsons.Append("{\"Rows\":[");
            if (RowCount > 0)
            {
                return ToJsons(dt, RowCount, RowCount2, ColCount, ColCount2, jsons);
            }
            jsons.Append("{");
            for (int i = 0; i < strJson.Length; i++)
            {
                jsons.AppendFormat("{0}:\"暂无数据\"", strJson[i]);
                if (i < strJson.Length - 1)
                {
                    jsons.Append(",");
                }
            }
            jsons.Append("}],Total:0}");
            return jsons.ToString();

        }

        /// <summary>
        /// Datatable转换为Json，table 的Json 格式样式为 {Rows:[{"field1":"Value1","field2":"Value2"}] ,Total:1}数组
        /// </summary>
        public string TableToJson(DataTable dt, string sort, string[] strJson)
        {
            // Combines sorted row output with the caller's field list for the no-data row.
            int RowCount = dt.Rows.Count;
            int RowCount2 = RowCount - 1;
            int ColCount = dt.Columns.Count;
            int ColCount2 = ColCount - 1;
            StringBuilder jsons = new StringBuilder();
            jsons.Append("{\"Rows\":[");
            if (RowCount > 0)
            {
                return ToJsons(dt, RowCount, RowCount2, ColCount, ColCount2, jsons, sort);
            }
            jsons.Append("{");
            for (int i = 0; i < strJson.Length; i++)
            {
                jsons.AppendFormat("{0}:\"暂无数据\"", strJson[i]);
                if (i < strJson.Length - 1)
                {
                    jsons.Append(",");
                }
            }
            jsons.Append("}],Total:0}");
            return jsons.ToString();

        }

        /// <summary>
        /// Datatable转换为Json，table 的Json 格式 操作的，如果有的话
        /// 样式为 {Rows:[{"field1":"Value1","field2":"Value2"}] ,Total:1}数组
        /// </summary>
        public string TableToJson(DataTable dt, string strJson)
        {
            // With no rows, the caller's strJson is returned as given, so the caller decides the
            // empty document and the builder started here is dropped.
            int RowCount = dt.Rows.Count;
            int RowCount2 = RowCount - 1;
            int ColCount = dt.Columns.Count;
            int ColCount2 = ColCount - 1;
            StringBuilder jsons = new StringBuilder();
            jsons.Append("{\"Rows\":[");
            if (RowCount > 0)
            {
                return ToJsons(dt, RowCount, RowCount2, ColCount, ColCount2, jsons);
            }
            return strJson;
        }

        /// <summary>
        /// Datatable转换为Json，table 的Json 格式操作的，如果有的话
        /// 样式为 {Rows:[{"field1":"Value1","field2":"Value2"}] ,Total:1}数组
        /// 表单数据进过了JSON过滤
        /// </summary>
        public string TableToJsonWithFilter(DataTable dt, string strJson)
        {
            // Rows are built as in TableToJson(dt, strJson) and then passed through jsonString,
            // which turns stray double quotes inside values into typographic quotes. The empty
            // case returns strJson without that filtering.
            int RowCount = dt.Rows.Count;
            int RowCount2 = RowCount - 1;
            int ColCount = dt.Columns.Count;
            int ColCount2 = ColCount - 1;
            StringBuilder jsons = new StringBuilder();
            jsons.Append("{\"Rows\":[");
            if (RowCount > 0)
            {
                var json = ToJsons(dt, RowCount, RowCount2, ColCount, ColCount2, jsons);
                json = jsonString(json);
                return json;
            }
            return strJson;
        }

        /// <summary>
        /// Datatable转换为Json，table 的Json 格式操作的，如果有的话
        /// 样式为 {Rows:[{"field1":"Value1","field2":"Value2"}] ,Total:1}数组
        /// </summary>
        public string TableToJson(DataTable dt, string sort, string strJson)
        {
            // Sorted version of TableToJson(dt, strJson).
            int RowCount = dt.Rows.Count;
            int RowCount2 = RowCount - 1;
            int ColCount = dt.Columns.Count;
            int ColCount2 = ColCount - 1;
            StringBuilder jsons = new StringBuilder();
            jsons.Append("{\"Rows\":[");
            if (RowCount > 0)
            {
                return ToJsons(dt, RowCount, RowCount2, ColCount, ColCount2, jsons, sort);
            }
            return strJson;
        }

        /// <summary>
        /// Datatable转换为Json，table 的Json 格式操作的，如果有的话
        /// 样式为 {Rows:[{"field1":"Value1","field2":"Value2"}] ,Total:1}数组
        /// </summary>
        public string TableToJson2(DataTable dt, string sort, string strJson)
        {
            // Like the previous overload, but through ToJsons2, which keeps column names in their
            // original case.
            int RowCount = dt.Rows.Count;
            int RowCount2 = RowCount - 1;
            int ColCount = dt.Columns.Count;
            int ColCount2 = ColCount - 1;
            StringBuilder jsons = new StringBuilder();
            jsons.Append("{\"Rows\":[");
            if (RowCount > 0)
            {
                return ToJsons2(dt, RowCount, RowCount2, ColCount, ColCount2, jsons, sort);
            }
            return strJson;
        }

        /// <summary>
        ///  Datatable转换为Json，table 的Json 格式操作的，如果有的话
        ///  样式为 {Rows:[{"field1":"Value1","field2":"Value2"}] ,Total:1}
        /// </summary>
        /// <param name="dt">要转换的Datatable</param>
        /// <param name="strFields">要转换Datatable中的字段的名字</param>
        /// <param name="c">通过什么分割符号来分割字段明</param>
        /// <returns></returns>
        public string TableToJson(DataTable dt, string strFields, char c)
        {
            // Starts with {Rows:[ and an unquoted key, unlike the quoted "Rows" of the other
            // overloads, while the populated case still ends with a quoted "Total". With no rows,
            // strFields is split on c and each piece becomes an unquoted key. Example: "id,name"
            // with ',' gives {Rows:[{id:"no-data text",name:"no-data text"}],Total:0}.
            int RowCount = dt.Rows.Count;
            int RowCount2 = RowCount - 1;
            int ColCount = dt.Columns.Count;
            int ColCount2 = ColCount - 1;
            StringBuilder jsons = new StringBuilder();
            jsons.Append("{Rows:[");
            if (RowCount > 0)
            {
                return ToJsons(dt, RowCount, RowCount2, ColCount, ColCount2, jsons);
            }
            else
            {
                string[] tableHeads = strFields.Split(c);
                jsons.Append("{");
                for (int i = 0; i < tableHeads.Length; i++)
                {
                    jsons.AppendFormat("{0}:\"暂无数据\"", tableHeads[i]);
                    if (i < tableHeads.Length - 1)
                    {
                        jsons.Append(",");
                    }
                }
                jsons.Append("}],Total:0}");
                return jsons.ToString();
            }
        }

        /// <summary>
        ///  Datatable转换为Json，table 的Json 格式操作的，如果有的话
        ///  样式为 {Rows:[{"field1":"Value1","field2":"Value2"}] ,Total:1}
        /// </summary>
        /// <param name="dt">要转换的Datatable</param>
        /// <param name="strFields">要转换Datatable中的字段的名字</param>
        /// <param name="c">通过什么分割符号来分割字段明</param>
        /// <returns></returns>
        public string TableToJson(DataTable dt, string sort, string strFields, char c)
        {
            // Sorted counterpart of the split-field overload.
            int RowCount = dt.Rows.Count;
            int RowCount2 = RowCount - 1;
            int ColCount = dt.Columns.Count;
            int ColCount2 = ColCount - 1;
            StringBuilder jsons = new StringBuilder();
            jsons.Append("{Rows:[");
            if (RowCount > 0)
            {
                return ToJsons(dt, RowCount, RowCount2, ColCount, ColCount2, jsons, sort);
            }
            else
            {
                string[] tableHeads = strFields.Split(c);
                jsons.Append("{");
                for (int i = 0; i < tableHeads.Length; i++)
                {
                    jsons.AppendFormat("{0}:\"暂无数据\"", tableHeads[i]);
                    if (i < tableHeads.Length - 1)
                    {
                        jsons.Append(",");
                    }
                }
                jsons.Append("}],Total:0}");
                return jsons.ToString();
            }
        }
        /// <summary>
        /// Datatable转换为Json，table 的Json 格式操作的，如果有的话
        /// 样式为 {Rows:[{"field1":"Value1","field2":"Value2"}] ,Total:1}数组
        /// 列表数据
        /// </summary>
        public string TableToJson2(DataTable dt, string sort, DataTable dtList, string sortList, string strJson)
        {
            // Produces {"Rows":[...],"Total":"n","DataRows":[...],"DataTotal":"m"}. The first
            // table uses lower-cased names (type 1), the list table keeps its names (type 2), and
            // each is sorted by its own expression. When dt is empty, the caller's strJson is
            // returned and dtList is not read.
            int RowCount = dt.Rows.Count;
            int RowCount2 = RowCount - 1;
            int ColCount = dt.Columns.Count;
            int ColCount2 = ColCount - 1;
            StringBuilder jsons = new StringBuilder();
            if (RowCount > 0)
            {
                jsons.Append("{\"Rows\":[");
                ToJsons3(dt, RowCount, RowCount2, ColCount, ColCount2, jsons, sort, 1);
                jsons.Append("],\"Total\":\"" + RowCount + "\",");

                RowCount = dtList.Rows.Count;
                RowCount2 = RowCount - 1;
                ColCount = dtList.Columns.Count;
                ColCount2 = ColCount - 1;
                jsons.Append("\"DataRows\":[");

                // An empty list still writes [{}], so DataRows holds one empty object while
                // DataTotal is "0".
                if (dtList.Rows.Count > 0)
                {
                    ToJsons3(dtList, RowCount, RowCount2, ColCount, ColCount2, jsons, sortList, 2);
                }
                else
                {
                    jsons.Append("{}");
                }
                // RowCount now holds the list table's count, not the first table's.
                jsons.Append("],\"DataTotal\":\"" + RowCount + "\"}");
                strJson = jsons.ToString();
            }
            return strJson;
        }

        /// <summary>
        /// Datatable转换为Json，table 的Json 格式操作的，如果有的话
        /// 样式为 {Rows:[{"field1":"Value1","field2":"Value2"}] ,Total:1}数组
        /// 列表数据
        /// </summary>
        public string TableToJson3(DataTable dt, string sort, DataTable dtList, string sortList, DataTable dtListsub, string strJson)
        {
            // Same layout as TableToJson2, but DataRows is built by ToJsons4, which nests
            // dtListsub under each list row as orderlist, with dtListsub also sorted by sortList.
            int RowCount = dt.Rows.Count;
            int RowCount2 = RowCount - 1;
            int ColCount = dt.Columns.Count;
            int ColCount2 = ColCount - 1;
            StringBuilder jsons = new StringBuilder();
            if (RowCount > 0)
            {
                jsons.Append("{\"Rows\":[");
                ToJsons3(dt, RowCount, RowCount2, ColCount, ColCount2, jsons, sort, 1);
                jsons.Append("],\"Total\":\"" + RowCount + "\",");

                RowCount = dtList.Rows.Count;
                RowCount2 = RowCount - 1;
                ColCount = dtList.Columns.Count;
                ColCount2 = ColCount - 1;
                jsons.Append("\"DataRows\":[");

                if (dtList.Rows.Count > 0)
                {
                    ToJsons4(dtList, RowCount, RowCount2, ColCount, ColCount2, dtListsub, jsons, sortList, 2);
                }
                else
                {
                    jsons.Append("{}");
                }
                jsons.Append("],\"DataTotal\":\"" + RowCount + "\"}");
                strJson = jsons.ToString();
            }
            return strJson;
        }
        #endregion


        /// <summary>
        /// dt转换成json
        /// </summary>
        /// <param name="dt">要转换json的dt</param>
        /// <param name="RowCount">循环给定的最大值。判断是否是最后一个</param>
        /// <param name="RowCount2"> 循环给定的最最大值减一。判断是否是最后一个</param>
        /// <param name="ColCount">dt的总列数</param>
        /// <param name="ColCount2">dt的总列数减一。</param>
        /// <param name="jsons">已经转换后的json字符串</param>
        /// <param name="sort">指定需要排序的字段</param>
        /// <returns></returns>
        private string ToJsons(DataTable dt, int RowCount, int RowCount2, int ColCount, int ColCount2, StringBuilder jsons, string sort)
        {
            // Sorts a copy of the table; the row and column counts come from the caller's unsorted
            // table, and the copy is read by index up to those counts. Column names are
            // lower-cased once, before the row loop.
            dt = this.TableToSort(dt, sort);
            DataRow dr;

            List<string> columnNames = new List<string>();
            for (int j = 0; j < ColCount; j++)
            {
                columnNames.Add(dt.Columns[j].ColumnName.ToLower());
            }

            for (int i = 0; i < RowCount; i++)
            {
                jsons.Append("{");
                dr = dt.Rows[i];
                for (int j = 0; j < ColCount; j++)
                {
                    jsons.AppendFormat("\"{0}\":\"{1}\"", columnNames[j], dr[j].ToString().Replace("\r", "").Replace("\n", "").Replace("\\", "/").Replace("\t", "\\t").Replace("\"", "\\u0022"));
                    // ColCount2 and RowCount2 mark the last column and row, so commas go only
                    // between items.
                    if (j < ColCount2)
                    {
                        jsons.Append(",");
                    }
                }
                jsons.Append("}");
                if (i < RowCount2)
                {
                    jsons.Append(",");
                }
            }
            // Total is written as a quoted string, for example "Total":"3".
            jsons.Append("],\"Total\":\"" + RowCount + "\"}");
            return jsons.ToString();
        }
        /// <summary>
        /// dt转换成json
        /// </summary>
        /// <param name="dt">要转换json的dt</param>
        /// <param name="RowCount">循环给定的最大值。判断是否是最后一个</param>
        /// <param name="RowCount2"> 循环给定的最最大值减一。判断是否是最后一个</param>
        /// <param name="ColCount">dt的总列数</param>
        /// <param name="ColCount2">dt的总列数减一。</param>
        /// <param name="jsons">已经转换后的json字符串</param>
        /// <param name="sort">指定需要排序的字段</param>
        /// <returns></returns>
        private string ToJsons2(DataTable dt, int RowCount, int RowCount2, int ColCount, int ColCount2, StringBuilder jsons, string sort)
        {
            // Differs from the sorted ToJsons by keeping column-name case and encoding cells
            // through JsonValue.
            dt = this.TableToSort(dt, sort);
            DataRow dr;

            List<string> columnNames = new List<string>();
            for (int j = 0; j < ColCount; j++)
            {
                columnNames.Add(dt.Columns[j].ColumnName);
            }

            for (int i = 0; i < RowCount; i++)
            {
                jsons.Append("{");
                dr = dt.Rows[i];
                for (int j = 0; j < ColCount; j++)
                {
                    jsons.AppendFormat("\"{0}\":\"{1}\"", columnNames[j], JsonValue(dr[j]));
                    if (j < ColCount2)
                    {
                        jsons.Append(",");
                    }
                }
                jsons.Append("}");
                if (i < RowCount2)
                {
                    jsons.Append(",");
                }
            }
            jsons.Append("],\"Total\":\"" + RowCount + "\"}");
            return jsons.ToString();
        }

        private string ToJsons(DataTable dt, int RowCount, int RowCount2, int ColCount, int ColCount2, StringBuilder jsons)
        {
            // Reads rows in the table's current order, with lower-cased names and cells encoded
            // through JsonValue.
            DataRow dr;
            List<string> columnNames = new List<string>();
            for (int j = 0; j < ColCount; j++)
            {
                columnNames.Add(dt.Columns[j].ColumnName.ToLower());
            }
            for (int i = 0; i < RowCount; i++)
            {
                jsons.Append("{");
                dr = dt.Rows[i];
                for (int j = 0; j < ColCount; j++)
                {
                    jsons.AppendFormat("\"{0}\":\"{1}\"", columnNames[j], JsonValue(dr[j]));
                    if (j < ColCount2)
                    {
                        jsons.Append(",");
                    }
                }
                jsons.Append("}");
                if (i < RowCount2)
                {
                    jsons.Append(",");
                }
            }
            jsons.Append("],\"Total\":\"" + RowCount + "\"}");
            return jsons.ToString();
        }

        /// <summary>
        /// dt转换成json
        /// </summary>
        /// <param name="dt">要转换json的dt</param>
        /// <param name="RowCount">循环给定的最大值。判断是否是最后一个</param>
        /// <param name="RowCount2"> 循环给定的最最大值减一。判断是否是最后一个</param>
        /// <param name="ColCount">dt的总列数</param>
        /// <param name="ColCount2">dt的总列数减一。</param>
        /// <param name="jsons">已经转换后的json字符串</param>
        /// <param name="sort">指定需要排序的字段</param>
        /// <returns></returns>
        private string ToJsons3(DataTable dt, int RowCount, int RowCount2, int ColCount, int ColCount2, StringBuilder jsons, string sort, int type)
        {
            // Writes only the comma-separated row objects, without brackets or Total, so the
            // caller wraps them. Type 1 lower-cases column names; any other value keeps them.
            dt = this.TableToSort(dt, sort);
            DataRow dr;

            List<string> columnNames = new List<string>();
            for (int j = 0; j < ColCount; j++)
            {
                if (type == 1)
                {
                    columnNames.Add(dt.Columns[j].ColumnName.ToLower());
                }
                else
                {
                    columnNames.Add(dt.Columns[j].ColumnName);
                }
            }

            for (int i = 0; i < RowCount; i++)
            {
                jsons.Append("{");
                dr = dt.Rows[i];
                for (int j = 0; j < ColCount; j++)
                {
                    jsons.AppendFormat("\"{0}\":\"{1}\"", columnNames[j], JsonValue(dr[j]));
                    if (j < ColCount2)
                    {
                        jsons.Append(",");
                    }
                }
                jsons.Append("}");
                if (i < RowCount2)
                {
                    jsons.Append(",");
                }
            }
            return jsons.ToString();
        }

        /// <summary>
        /// 返回带子集的JSON
        /// </summary>
        /// <param name="dt">要转换json的dt</param>
        /// <param name="RowCount">循环给定的最大值。判断是否是最后一个</param>
        /// <param name="RowCount2"> 循环给定的最最大值减一。判断是否是最后一个</param>
        /// <param name="ColCount">dt的总列数</param>
        /// <param name="ColCount2">dt的总列数减一。</param>
        /// <param name="jsons">已经转换后的json字符串</param>
        /// <param name="sort">指定需要排序的字段</param>
        /// <returns></returns>
        private string ToJsons4(DataTable dt, int RowCount, int RowCount2, int ColCount, int ColCount2, DataTable dtsub, StringBuilder jsons, string sort, int type)
        {
            // The same sort expression is applied to both the parent and the child table.
            dt = this.TableToSort(dt, sort);
            dtsub = this.TableToSort(dtsub, sort);

            int RowCountsub, RowCount2sub, ColCountsub, ColCount2sub;
            RowCountsub = dtsub.Rows.Count;
            RowCount2sub = RowCountsub - 1;
            ColCountsub = dtsub.Columns.Count;
            ColCount2sub = ColCountsub - 1;

            DataRow dr;

            List<string> columnNames = new List<string>();
            List<string> subColumnNames = new List<string>();
            for (int j = 0; j < ColCount; j++)
            {
                if (type == 1)
                {
                    columnNames.Add(dt.Columns[j].ColumnName.ToLower());
                }
                else
                {
                    columnNames.Add(dt.Columns[j].ColumnName);
                }
            }
            for (int j = 0; j < ColCountsub; j++)
            {
                if (type == 1)
                {
                    subColumnNames.Add(dtsub.Columns[j].ColumnName.ToLower());
                }
                else
                {
                    subColumnNames.Add(dtsub.Columns[j].ColumnName);
                }
            }

            // Every parent column is followed by a comma because orderlist always comes after the
            // last one.
            for (int i = 0; i < RowCount; i++)
            {
                jsons.Append("{");
                dr = dt.Rows[i];
                for (int j = 0; j < ColCount; j++)
                {
                    jsons.AppendFormat("\"{0}\":\"{1}\"", columnNames[j], JsonValue(dr[j]));
                    jsons.Append(",");
                }

                // orderlist holds every row of dtsub under each parent row, with no filtering by
                // parent. With three parents and two child rows, each parent carries the same two
                // children.
                jsons.Append("\"orderlist\":[");
                for (int k = 0; k < RowCountsub; k++)
                {
                    jsons.Append("{");
                    dr = dtsub.Rows[k];
                    for (int j = 0; j < ColCountsub; j++)
                    {
                        jsons.AppendFormat("\"{0}\":\"{1}\"", subColumnNames[j], JsonValue(dr[j]));
                        if (j < ColCount2sub)
                        {
                            jsons.Append(",");
                        }
                    }
                    jsons.Append("}");
                    if (k < RowCount2sub)
                    {
                        jsons.Append(",");
                    }
                }
                jsons.Append("]");
                
                jsons.Append("}");
                if (i < RowCount2)
                {
                    jsons.Append(",");
                }
            }

            // Like ToJsons3, this leaves closing the array to the caller.
            return jsons.ToString();
        }

        /// <summary>
        /// 单元格值写入Json字符串：去掉换行，转义反斜杠和双引号
        /// </summary>
        private static string JsonValue(object value)
        {
            return value.ToString().Replace("\r", "").Replace("\n", "").Replace("\\", "\\\\").Replace("\"", "\\u0022");
        }

        /// <summary>
        /// 对Json数据进行检查，防止错误字符对eval造成影响
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private static string jsonString(string s)
        {
            // Walks the characters and, after each :" pair, scans the value. A double quote
            // followed by a comma or closing brace ends the value, and any other double quote is
            // replaced with ”. Example: "n":"a"b", becomes "n":"a”b",.
            char[] chars = s.ToCharArray();
            int len = chars.Length;
            for (int i = 0; i < len; i++)
            {
                if (chars[i] == ':' && chars[i + 1] == '"')
                {
                    for (int j = i + 2; j < len; j++)
                    {
                        if (chars[j] == '"')
                        {
                            if (chars[j + 1] != ',' && chars[j + 1] != '}')
                            {
                                chars[j] = '”';
                            }
                            else if (chars[j + 1] == ',' || chars[j + 1] == '}')
                            {
                                break;
                            }
                        }
                    }
                }
            }
            return new string(chars);
        }

        /// <summary>
        /// 将表格根据指定的列进行排序
        /// </summary>
        /// <param name="table"></param>
        /// <param name="sort"></param>
        /// <returns></returns>
        public DataTable TableToSort(DataTable table, string sort)
        {
            // Sets Sort on the table's DefaultView, so the caller's table keeps that sort on its
            // view afterwards, and returns a new table copied in the view's order. An empty sort
            // string keeps the current row order.
            DataView dv = table.DefaultView;
            dv.Sort = sort;
            table = dv.ToTable();
            return table;
        }

        #region Oracle事物(传入一个连接字符串默认为Web.Config中的ConStr)
        /// <summary>
        /// 在事物中执行多条语句
        /// </summary>
        /// <param name="conStr">连接字符串</param>
        /// <param name="listSql">多条SQL语句</param>
        /// <returns>全部执行成功返回true</returns>
        public bool OracleTrans(string conStr, List<string> listSql)
        {
            // Statements run in list order in one transaction; any failure rolls back everything
            // and rethrows, so the method returns true or throws, never false. An empty list
            // commits an empty transaction and returns true. The finally disposes the command and
            // closes the connection on both paths.
            OracleConnection con = new OracleConnection(conStr);
            con.Open();

            OracleTransaction tx = con.BeginTransaction();
            OracleCommand cmd = new OracleCommand();
            // The transaction and the connection must both be on the command before the first
            // ExecuteNonQuery; they are set in that order here.
            cmd.Transaction = tx;
            try
            {
                cmd.Connection = con;
                foreach (string sql in listSql)
                {
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
                tx.Commit();
                return true;
            }
            catch
            {
                tx.Rollback();
                throw;
            }
            finally
            {
                cmd.Dispose();
                con.Close();
            }
        }

        /// <summary>
        /// 在默认连接字符串中执行多条SQL语句 
        /// </summary>
        /// <param name="listSql">SQL语句链表</param>
        /// <returns>全部执行成功返回true</returns>
        public bool OracleTrans(List<string> listSql)
        {
            // Same as the overload above, using the appSettings connection string, which is null
            // unless a constructor with a key was used.
            OracleConnection con = new OracleConnection(ConStr);
            con.Open();
            OracleTransaction tx = con.BeginTransaction();
            OracleCommand cmd = new OracleCommand();
            cmd.Transaction = tx;
            try
            {
                cmd.Connection = con;
                foreach (string sql in listSql)
                {
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
                tx.Commit();
                return true;
            }
            catch
            {
                tx.Rollback();
                throw;
            }
            finally
            {
                cmd.Dispose();
                con.Close();
            }
        }

        /// <summary>
        /// 在默认连接字符串中执行多条SQL语句 
        /// </summary>
        /// <param name="listSql">SQL语句链表</param>
        /// <returns>全部执行成功返回true</returns>
        public bool OracleTrans(List<OracleModel> listSql)
        {
            // Each OracleModel supplies the SQL and optional parameters; the loop variable shadows
            // the user model field.
            OracleConnection con = new OracleConnection(ConStr);
            con.Open();
            OracleTransaction tx = con.BeginTransaction();
            OracleCommand cmd = new OracleCommand();
            cmd.Transaction = tx;
            try
            {
                cmd.Connection = con;
                foreach (OracleModel model in listSql)
                {
                    cmd.CommandText = model.StrSql;
                    // Clearing first keeps parameters of the previous statement from being bound
                    // to this one; a null Parameter runs the statement with none.
                    cmd.Parameters.Clear();
                    if (model.Parameter != null)
                    {
                        cmd.Parameters.AddRange(model.Parameter);
                    }
                    cmd.ExecuteNonQuery();
                }
                tx.Commit();
                return true;
            }
            catch
            {
                tx.Rollback();
                throw;
            }
            finally
            {
                cmd.Dispose();
                con.Close();
            }
        }
        /// <summary>
        /// Runs one query on the provider chosen by databasetype and returns a new DataSet holding
        /// one table named by the branch. A type outside the three branches returns null. Errors
        /// from opening or filling propagate, and the using blocks dispose the adapter, command and
        /// connection.
        /// </summary>
        public DataSet GetDataSet(string _Command)
        {

            if (databasetype == DataBaseTypes.Oracle)
            {
                using (OracleConnection _connection = new OracleConnection(ConStr))
                {
                    _connection.Open();
                    using (OracleCommand _oraCommand = new OracleCommand(_Command, _connection))
                    {
                        DataSet dataSet = new DataSet();
                        using (OracleDataAdapter _dataAdapter = new OracleDataAdapter(_oraCommand))
                        {
                            // The table name differs per provider, so callers reading by name must
                            // match the branch, while Tables[0] works for all three.
                            _dataAdapter.Fill(dataSet, "RHODS");
                            _connection.Close();
                            return dataSet;
                        }
                    }
                }
            }
            else if (databasetype == DataBaseTypes.Mssql)
            {
                using (SqlConnection _connection = new SqlConnection(ConStr))
                {
                    _connection.Open();
                    using (SqlCommand _oraCommand = new SqlCommand(_Command, _connection))
                    {
                        DataSet dataSet = new DataSet();
                        using (SqlDataAdapter _dataAdapter = new SqlDataAdapter(_oraCommand))
                        {
                            _dataAdapter.Fill(dataSet, "RHSDS");
                            _connection.Close();
                            return dataSet;
                        }
                    }
                }
            }
            else if (databasetype == DataBaseTypes.Mysql)
            {
                using (MySqlConnection _connection = new MySqlConnection(ConStr))
                {
                    _connection.Open();
                    using (MySqlCommand _oraCommand = new MySqlCommand(_Command, _connection))
                    {
                        DataSet dataSet = new DataSet();
                        using (MySqlDataAdapter _dataAdapter = new MySqlDataAdapter(_oraCommand))
                        {
                            _dataAdapter.Fill(dataSet, "RHYDS");
                            _connection.Close();
                            return dataSet;
                        }
                    }
                }
            }
            return null;
        }
        #endregion
    }
}
