/*
 * Writes error records to T_SYS_ERRORLOG and works out the audit workflow state of documents
 * identified by barcode, using the AUDITRECORD, AUDITPROCESSSET and AUDITITEM tables. For each
 * barcode, the highest approved step (max ITEMORDER with states=1) comes from AUDITRECORD, the
 * account's process id for an audit range comes from AUDITPROCESSSET, and step names and the
 * AUDITITEMMAN user lists come from AUDITITEM. The ref AuditData overloads relabel or delete rows
 * of the caller's table in place. The returning overload writes a label plus a 待办/在办/已办 status and
 * can filter rows. Audits sets up a web Button for the next step. Overloads that take conStr
 * assign it to ConStr before issuing any query.
 */
using System;
using System.Data;
using System.Data.OracleClient;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Excel = Microsoft.Office.Interop.Excel;
using System.Drawing.Printing;

namespace GARTALIN
{
    public partial class AuditBusinessLogic
    {
        #region 用户登录后写入系统日志
        /// <summary>
        /// 获取IP地址
        /// </summary>
        private string IPAddress
        {
            // Uses the X-Forwarded-For header when it is present, otherwise REMOTE_ADDR. The
            // header value is taken verbatim, so behind chained proxies it can hold a
            // comma-separated list rather than one address.
            get
            {
                string ip;
                // Reads HttpContext.Current, so this only works during a web request; outside one
                // Current is null and the access throws.
                HttpRequest r = HttpContext.Current.Request;
                if (string.IsNullOrEmpty(r.ServerVariables["HTTP_X_FORWARDED_FOR"]))
                    ip = r.ServerVariables["REMOTE_ADDR"];
                else
                    ip = r.ServerVariables["HTTP_X_FORWARDED_FOR"];
                // Last fallback, used when neither server variable gave a value.
                if (ip == null || ip == "")
                    ip = r.UserHostAddress;
                return ip;
            }
        }
        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubles each single quote so a value can sit inside a '...' SQL literal, e.g. a'b
            // becomes a''b; null is returned as null.
            return value == null ? null : value.Replace("'", "''");
        }
        /// <summary>
        /// 记录程序错误日志
        /// </summary>
        public void WriteErrorLog(string className, string ffm, string czr, string errorLog)
        {
            //将错误信息保存到T_SYS_ERRORLOG这个表中
            string sql = "insert into T_SYS_ERRORLOG(IPADDRESS,CZLM,FFM,LOG,ADD_USER,ADD_TIME) values(:IPADDRESS,:CZLM,:FFM,:LOG,:ADD_USER,:ADD_TIME)";
            // Array indexes 0 to 5 are filled below by position, so reordering this array means
            // reordering the assignments as well.
            OracleParameter[] PARMS = new OracleParameter[]{
                    new OracleParameter(":IPADDRESS",OracleType.VarChar),
                    new OracleParameter(":CZLM",OracleType.VarChar),
                    new OracleParameter(":FFM",OracleType.VarChar),
                    new OracleParameter(":LOG",OracleType.VarChar),
                    new OracleParameter(":ADD_USER",OracleType.VarChar),
                    new OracleParameter(":ADD_TIME",OracleType.DateTime)};
            // Client address of the current request, taken from IPAddress, so this logger needs an
            // HttpContext.
            PARMS[0].Value = IPAddress;
            PARMS[1].Value = className;
            PARMS[2].Value = ffm;
            PARMS[3].Value = errorLog;
            PARMS[4].Value = czr;
            // The timestamp is the server's local time, supplied as a formatted string to the
            // DateTime parameter.
            PARMS[5].Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            ExecuteNonQuery(sql, PARMS);
        }
        /// <summary>
        ///  记录程序错误日志
        /// </summary>
        public void WriteErrorLog(Exception exceptions, string czr)
        {
            // TargetSite is filled only for an exception that has actually been thrown; for one
            // that was created but never thrown it is null and this line throws
            // NullReferenceException.
            string className = exceptions.TargetSite.DeclaringType.Name;
            string ffm = exceptions.TargetSite.Name;
            // Only the message is stored; the stack trace and inner exceptions are not written to
            // the log.
            string errorLog = exceptions.Message;
            //将错误信息保存到T_SYS_ERRORLOG这个表中
            string sql = "insert into T_SYS_ERRORLOG(IPADDRESS,CZLM,FFM,LOG,ADD_USER,ADD_TIME) values(:IPADDRESS,:CZLM,:FFM,:LOG,:ADD_USER,:ADD_TIME)";
            // Same insert and parameter layout as the other overload, but the class and method
            // names come from the exception instead of the caller.
            OracleParameter[] PARMS = new OracleParameter[]{
                    new OracleParameter(":IPADDRESS",OracleType.VarChar),
                    new OracleParameter(":CZLM",OracleType.VarChar),
                    new OracleParameter(":FFM",OracleType.VarChar),
                    new OracleParameter(":LOG",OracleType.VarChar),
                    new OracleParameter(":ADD_USER",OracleType.VarChar),
                    new OracleParameter(":ADD_TIME",OracleType.DateTime)};
            PARMS[0].Value = IPAddress;
            PARMS[1].Value = className;
            PARMS[2].Value = ffm;
            PARMS[3].Value = errorLog;
            PARMS[4].Value = czr;
            PARMS[5].Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            ExecuteNonQuery(sql, PARMS);
        }
        #endregion

        #region 数据审核权限
        /// <summary>
        /// 获取审核之后的数据状态(肉蛋奶)
        /// </summary>
        /// <param name="dt">原始数据</param>
        /// <param name="conStr">连接字符串</param>
        /// <param name="userid">当前用户</param>
        /// <param name="dc">账套ID</param>
        /// <param name="barcode">条码</param>
        /// <param name="auditrange">审核类型范围</param>
        /// <param name="itemname">状态</param>
        /// <param name="shtype">全部、已办、在办、待办</param>
        public void AuditData(ref DataTable dt, string conStr, string userid, string dc, string barcode, int auditrange, string itemname, string shtype, string itname)
        {
            // ConStr is assigned before the first query; apart from this, the method matches the
            // overload without conStr step for step.
            ConStr = conStr;
            // dc is spliced into quoted literals in every query below, so it is escaped once here.
            // Each barcode is escaped per query, auditrange is an int, and the process id is read
            // from the database.
            dc = EscapeSql(dc);
            // dt2 is a snapshot used only to read barcodes. Rows are removed from dt during the
            // loop, and because removal only affects rows after i, index i in dt2 still names the
            // same record in dt.
            DataTable dt2 = dt.Copy();
            string bar = "";
            if (shtype == "0")//全部
            {
                #region
                // The loop walks from the last row to the first so that RemoveAt(i) in the
                // filtering branches only shifts rows that were already visited.
                for (int i = dt2.Rows.Count - 1; i >= 0; i--)
                {
                    // A DBNull barcode becomes an empty string, so such rows are skipped and left
                    // unchanged in every branch.
                    bar = dt2.Rows[i][barcode].ToString();
                    if (bar != string.Empty)//判断数据是否为空
                    {
                        // MAX over an empty set still returns one row holding NULL, so Rows[0][0]
                        // exists, and its ToString() is empty when the barcode has no approved
                        // record.
                        string sql = string.Format("select max(a.ITEMORDER) from AUDITRECORD a where a.BARCODE='{0}' and a.AUDITRANGE={1} and a.account_nuits='{2}' and a.states=1", EscapeSql(bar), auditrange, dc);
                        DataSet dsg = GetDataSets(sql);
                        int count = 0;
                        if (dsg.Tables[0].Rows[0][0].ToString() != "")
                        {
                            count = int.Parse(dsg.Tables[0].Rows[0][0].ToString());
                        }
                        else
                        {
                            // No approved step yet: the row gets the caller's itname and the
                            // remaining lookups for it are skipped.
                            dt.Rows[i][itemname] = itname;
                            continue;
                        }
                        //获取修改的业务类型
                        string sql1 = string.Format("select * from auditprocessset where account_units='{0}' and auditrange={1}",dc, auditrange);
                        DataSet dst = GetDataSets(sql1);
                        // When no process is configured for this account and range, the row keeps
                        // its original label.
                        if (dst.Tables[0].Rows.Count > 0 && dsg.Tables[0].Rows[0][0].ToString() != "")
                        {
                            // Fetches the name of the step the barcode last passed; e.g. count 3
                            // reads the AUDITITEM row with ITEMORDER 3 under this process. This
                            // query does not filter on isusing or account.
                            string sql2 = "select a.itemname  from AUDITITEM a where a.ITEMORDER=" + count + " and a.AUDITTYPE=" + dst.Tables[0].Rows[0]["id"].ToString() + " ";
                            DataSet dss = GetDataSets(sql2);
                            if (dss.Tables[0].Rows.Count > 0)
                            {
                                dt.Rows[i][itemname] = "已" + dss.Tables[0].Rows[0]["itemname"];
                            }
                            else
                            {
                                // Reached when the recorded step number has no matching AUDITITEM
                                // row.
                                dt.Rows[i][itemname] = "未知状态";
                            }

                        }
                    }
                }
                #endregion
            }
            else if (shtype == "1")//已办
            {
                #region
                // This branch keeps only rows whose next pending step lists userid in AUDITITEMMAN
                // and removes the other rows that have a barcode. Rows are left untouched when no
                // process is configured.
                for (int i = dt2.Rows.Count - 1; i >= 0; i--)
                {
                    bar = dt2.Rows[i][barcode].ToString();
                    if (bar != string.Empty)//判断数据是否为空
                    {
                        string sql = string.Format("select max(a.ITEMORDER) from AUDITRECORD a where a.BARCODE='{0}' and a.AUDITRANGE={1} and a.account_nuits='{2}' and a.states=1", EscapeSql(bar), auditrange, dc);
                        DataSet dsg = GetDataSets(sql);
                        int count = 0;
                        // Unlike branch 0, there is no continue here: a barcode with no approved
                        // record is treated as being at step 0 and goes on to the next-step
                        // lookup.
                        if (dsg.Tables[0].Rows[0][0].ToString() != "")
                        {
                            count = int.Parse(dsg.Tables[0].Rows[0][0].ToString());
                        }
                        //获取修改的业务类型
                        string sql1 = string.Format("select * from auditprocessset where account_units='{0}' and auditrange={1}",dc, auditrange);
                        DataSet dst = GetDataSets(sql1);
                        if (dst.Tables[0].Rows.Count > 0)
                        {
                            // Finds the next enabled step after the current one and skips disabled
                            // orders. With enabled orders 1, 3 and 5 and count 2, nextOrder is 3
                            // and next becomes 3. With count 5 nothing qualifies and next stays 0.
                            int nextOrder = count + 1;
                            //获取此业务的下一流程号
                            string sql3 = "select min(ITEMORDER) from AUDITITEM where  ITEMORDER>=" + nextOrder + " and isusing=1 and account_units='" + dc + "' and AUDITTYPE=" + dst.Tables[0].Rows[0]["id"].ToString();
                            DataSet dsv = GetDataSets(sql3);
                            int next = 0;
                            if (dsv.Tables[0].Rows.Count >= 1 && dsv.Tables[0].Rows[0][0].ToString() != "")
                            {
                                next = int.Parse(dsv.Tables[0].Rows[0][0].ToString());
                            }
                            // Loads the next step together with its process's AUDITRANGE. When
                            // next is 0, a row is found only if an item with ITEMORDER 0 exists,
                            // so a barcode past the last enabled step is removed below unless such
                            // an item exists.
                            string sql4 = "select a.*,p.AUDITRANGE from AUDITITEM a left join AUDITPROCESSSET p on a.AUDITTYPE=p.id where a.ITEMORDER=" + next + " and a.AUDITTYPE=" + dst.Tables[0].Rows[0]["id"].ToString() + " ";
                            DataSet dsx = GetDataSets(sql4);
                            if (dsx.Tables[0].Rows.Count >= 1)
                            {
                                // The next step's AUDITITEMMAN value is checked with
                                // ListContainsId for userid; a match keeps the row.
                                if (ListContainsId(dsx.Tables[0].Rows[0]["AUDITITEMMAN"].ToString(), userid))
                                {
                                    // True only when the barcode has an approved record; otherwise
                                    // the kept row gets itname.
                                    if (dsg.Tables[0].Rows[0][0].ToString() != "")
                                    {

                                        string sql2 = "select a.itemname  from AUDITITEM a where a.ITEMORDER=" + count + " and a.AUDITTYPE=" + dst.Tables[0].Rows[0]["id"].ToString() + " ";
                                        DataSet dss = GetDataSets(sql2);
                                        if (dss.Tables[0].Rows.Count > 0)
                                        {
                                            dt.Rows[i][itemname] = "已" + dss.Tables[0].Rows[0]["itemname"];
                                        }
                                        else
                                        {
                                            // A recorded step number with no AUDITITEM row gives
                                            // itname here, not 未知状态 as in branch 0.
                                            dt.Rows[i][itemname] = itname;
                                        }

                                    }
                                    else
                                    {
                                        dt.Rows[i][itemname] = itname;
                                    }
                                }
                                else
                                {
                                    // Removing at index i is valid because only rows after i have
                                    // been removed so far.
                                    dt.Rows.RemoveAt(i);
                                }

                            }
                            else
                            {

                                // No AUDITITEM row exists for the next step, which includes the
                                // case where no enabled step follows the current one.
                                dt.Rows.RemoveAt(i);
                            }
                        }

                    }
                }
                #endregion
            }
            else if (shtype == "2")//待办
            {
                #region
                // The inverse of branch 1: a row is removed when userid appears in the next step's
                // AUDITITEMMAN, and kept and labelled otherwise. Rows with no next step are
                // removed here as well.
                for (int i = dt2.Rows.Count - 1; i >= 0; i--)
                {
                    bar = dt2.Rows[i][barcode].ToString();
                    if (bar != string.Empty)//判断数据是否为空
                    {
                        string sql = string.Format("select max(a.ITEMORDER) from AUDITRECORD a where a.BARCODE='{0}' and a.AUDITRANGE={1} and a.account_nuits='{2}' and a.states=1", EscapeSql(bar), auditrange, dc);
                        DataSet dsg = GetDataSets(sql);
                        int count = 0;
                        if (dsg.Tables[0].Rows[0][0].ToString() != "")
                        {
                            count = int.Parse(dsg.Tables[0].Rows[0][0].ToString());
                        }
                        else
                        {
                            // Sets itname but does not continue, so the row is still checked
                            // against the steps from 1 onward and may be removed.
                            dt.Rows[i][itemname] = itname;
                        }

                        //获取修改的业务类型
                        string sql1 = string.Format("select * from auditprocessset where account_units='{0}' and auditrange={1}", dc, auditrange);
                        DataSet dst = GetDataSets(sql1);
                        if (dst.Tables[0].Rows.Count > 0)
                        {
                            //获取此业务的流程号
                            int nextOrder = count + 1;
                            string sql3 = "select min(ITEMORDER) from AUDITITEM where  ITEMORDER>=" + nextOrder + " and isusing=1 and account_units='" + dc + "' and AUDITTYPE=" + dst.Tables[0].Rows[0]["id"].ToString();
                            DataSet dsv = GetDataSets(sql3);
                            int next = 0;
                            if (dsv.Tables[0].Rows.Count >= 1 && dsv.Tables[0].Rows[0][0].ToString() != "")
                            {
                                next = int.Parse(dsv.Tables[0].Rows[0][0].ToString());
                            }
                            string sql4 = "select a.*,p.AUDITRANGE from AUDITITEM a left join AUDITPROCESSSET p on a.AUDITTYPE=p.id where a.ITEMORDER=" + next + " and a.AUDITTYPE=" + dst.Tables[0].Rows[0]["id"].ToString() + " ";
                            DataSet dsx = GetDataSets(sql4);
                            if (dsx.Tables[0].Rows.Count >= 1)
                            {
                                if (ListContainsId(dsx.Tables[0].Rows[0]["AUDITITEMMAN"].ToString(), userid))
                                {
                                    dt.Rows.RemoveAt(i);
                                }
                                else
                                {
                                    // When there is no approved record, the label set above stays
                                    // itname.
                                    if (dsg.Tables[0].Rows[0][0].ToString() != "")
                                    {
                                        string sql2 = "select a.itemname  from AUDITITEM a where a.ITEMORDER=" + count + " and a.AUDITTYPE=" + dst.Tables[0].Rows[0]["id"].ToString() + " ";
                                        DataSet dss = GetDataSets(sql2);
                                        if (dss.Tables[0].Rows.Count > 0)
                                        {
                                            dt.Rows[i][itemname] = "已" + dss.Tables[0].Rows[0]["itemname"];
                                        }
                                        else
                                        {
                                            dt.Rows[i][itemname] = itname;
                                        }
                                    }
                                }
                            }
                            else
                            {

                                // No AUDITITEM row was found at order next, so the row is dropped,
                                // as in branch 1.
                                dt.Rows.RemoveAt(i);
                            }

                        }

                    }
                }
                #endregion
            }
            else if (shtype == "3")//在办
            {
                #region
                // Same labelling as branch 0 with no filtering. The only difference is that a step
                // number with no matching item yields itname instead of 未知状态.
                for (int i = dt2.Rows.Count - 1; i >= 0; i--)
                {
                    bar = dt2.Rows[i][barcode].ToString();
                    if (bar != string.Empty)//判断数据是否为空
                    {
                        string sql = string.Format("select max(a.ITEMORDER) from AUDITRECORD a where a.BARCODE='{0}' and a.AUDITRANGE={1} and a.account_nuits='{2}' and a.states=1", EscapeSql(bar), auditrange, dc);
                        DataSet dsg = GetDataSets(sql);
                        int count = 0;
                        if (dsg.Tables[0].Rows[0][0].ToString() != "")
                        {
                            count = int.Parse(dsg.Tables[0].Rows[0][0].ToString());
                        }
                        else
                        {
                            dt.Rows[i][itemname] = itname;
                            continue;
                        }
                        //获取修改的业务类型
                        string sql1 = string.Format("select * from auditprocessset where account_units='{0}' and auditrange={1}", dc,auditrange);
                        DataSet dst = GetDataSets(sql1);
                        if (dst.Tables[0].Rows.Count > 0 && dsg.Tables[0].Rows[0][0].ToString() != "")
                        {
                            string sql2 = "select a.itemname  from AUDITITEM a where a.ITEMORDER=" + count + " and a.AUDITTYPE=" + dst.Tables[0].Rows[0]["id"].ToString() + " ";
                            DataSet dss = GetDataSets(sql2);
                            if (dss.Tables[0].Rows.Count > 0)
                            {
                                dt.Rows[i][itemname] = "已" + dss.Tables[0].Rows[0]["itemname"];
                            }
                            else
                            {
                                dt.Rows[i][itemname] = itname;
                            }

                        }
                    }
                }
                #endregion
            }
        }
        /// <summary>
        /// 获取审核之后的数据状态(肉蛋奶)
        /// </summary>
        /// <param name="dt">原始数据</param>
        /// <param name="userid">当前用户</param>
        /// <param name="dc">账套ID</param>
        /// <param name="barcode">条码</param>
        /// <param name="auditrange">审核类型范围</param>
        /// <param name="itemname">状态</param>
        /// <param name="shtype">全部、已办、在办、待办</param>
        public void AuditData(ref DataTable dt, string userid, string dc, string barcode, int auditrange, string itemname, string shtype, string itname)
        {
            // Unlike the overload above, ConStr is left as it is; otherwise every branch below
            // repeats that overload step for step.
            dc = EscapeSql(dc);
            DataTable dt2 = dt.Copy();
            string bar = "";
            if (shtype == "0")//全部
            {
                #region
                for (int i = dt2.Rows.Count - 1; i >= 0; i--)
                {
                    bar = dt2.Rows[i][barcode].ToString();
                    if (bar != string.Empty)//判断数据是否为空
                    {
                        string sql = string.Format("select max(a.ITEMORDER) from AUDITRECORD a where a.BARCODE='{0}' and a.AUDITRANGE={1} and a.account_nuits='{2}' and a.states=1", EscapeSql(bar), auditrange, dc);
                        DataSet dsg = GetDataSets(sql);
                        int count = 0;
                        if (dsg.Tables[0].Rows[0][0].ToString() != "")
                        {
                            count = int.Parse(dsg.Tables[0].Rows[0][0].ToString());
                        }
                        else
                        {
                            dt.Rows[i][itemname] = itname;
                            continue;
                        }
                        //获取修改的业务类型
                        string sql1 = string.Format("select * from auditprocessset where account_units='{0}' and auditrange={1}", dc, auditrange);
                        DataSet dst = GetDataSets(sql1);
                        if (dst.Tables[0].Rows.Count > 0 && dsg.Tables[0].Rows[0][0].ToString() != "")
                        {
                            string sql2 = "select a.itemname  from AUDITITEM a where a.ITEMORDER=" + count + " and a.AUDITTYPE=" + dst.Tables[0].Rows[0]["id"].ToString() + " ";
                            DataSet dss = GetDataSets(sql2);
                            if (dss.Tables[0].Rows.Count > 0)
                            {
                                dt.Rows[i][itemname] = "已" + dss.Tables[0].Rows[0]["itemname"];
                            }
                            else
                            {
                                dt.Rows[i][itemname] = "未知状态";
                            }

                        }
                    }
                }
                #endregion
            }
            else if (shtype == "1")//已办
            {
                #region
                // Example: with enabled steps 1, 2 and 3, a barcode approved through step 1 has
                // next step 2. The row survives only if userid is in step 2's AUDITITEMMAN, and it
                // is then labelled 已 plus the name of step 1.
                for (int i = dt2.Rows.Count - 1; i >= 0; i--)
                {
                    bar = dt2.Rows[i][barcode].ToString();
                    if (bar != string.Empty)//判断数据是否为空
                    {
                        string sql = string.Format("select max(a.ITEMORDER) from AUDITRECORD a where a.BARCODE='{0}' and a.AUDITRANGE={1} and a.account_nuits='{2}' and a.states=1", EscapeSql(bar), auditrange, dc);
                        DataSet dsg = GetDataSets(sql);
                        int count = 0;
                        // A missing record keeps count at 0, so the next-step search below starts
                        // at ITEMORDER 1.
                        if (dsg.Tables[0].Rows[0][0].ToString() != "")
                        {
                            count = int.Parse(dsg.Tables[0].Rows[0][0].ToString());
                        }
                        //获取修改的业务类型
                        string sql1 = string.Format("select * from auditprocessset where account_units='{0}' and auditrange={1}",dc, auditrange);
                        DataSet dst = GetDataSets(sql1);
                        if (dst.Tables[0].Rows.Count > 0)
                        {
                            int nextOrder = count + 1;
                            //获取此业务的下一流程号
                            string sql3 = "select min(ITEMORDER) from AUDITITEM where  ITEMORDER>=" + nextOrder + " and isusing=1 and account_units='" + dc + "' and AUDITTYPE=" + dst.Tables[0].Rows[0]["id"].ToString();
                            DataSet dsv = GetDataSets(sql3);
                            int next = 0;
                            if (dsv.Tables[0].Rows.Count >= 1 && dsv.Tables[0].Rows[0][0].ToString() != "")
                            {
                                next = int.Parse(dsv.Tables[0].Rows[0][0].ToString());
                            }
                            string sql4 = "select a.*,p.AUDITRANGE from AUDITITEM a left join AUDITPROCESSSET p on a.AUDITTYPE=p.id where a.ITEMORDER=" + next + " and a.AUDITTYPE=" + dst.Tables[0].Rows[0]["id"].ToString() + " ";
                            DataSet dsx = GetDataSets(sql4);
                            if (dsx.Tables[0].Rows.Count >= 1)
                            {
                                if (ListContainsId(dsx.Tables[0].Rows[0]["AUDITITEMMAN"].ToString(), userid))
                                {
                                    if (dsg.Tables[0].Rows[0][0].ToString() != "")
                                    {

                                        string sql2 = "select a.itemname  from AUDITITEM a where a.ITEMORDER=" + count + " and a.AUDITTYPE=" + dst.Tables[0].Rows[0]["id"].ToString() + " ";
                                        DataSet dss = GetDataSets(sql2);
                                        if (dss.Tables[0].Rows.Count > 0)
                                        {
                                            dt.Rows[i][itemname] = "已" + dss.Tables[0].Rows[0]["itemname"];
                                        }
                                        else
                                        {
                                            dt.Rows[i][itemname] = itname;
                                        }

                                    }
                                    else
                                    {
                                        dt.Rows[i][itemname] = itname;
                                    }
                                }
                                else
                                {
                                    dt.Rows.RemoveAt(i);
                                }

                            }
                            else
                            {

                                dt.Rows.RemoveAt(i);
                            }
                        }

                    }
                }
                #endregion
            }
            else if (shtype == "2")//待办
            {
                #region
                // Example with enabled steps 1, 2 and 3: a barcode with no approved record is at
                // count 0 and its next step is 1. The row is dropped when userid is in step 1's
                // list; otherwise it is kept with itname.
                for (int i = dt2.Rows.Count - 1; i >= 0; i--)
                {
                    bar = dt2.Rows[i][barcode].ToString();
                    if (bar != string.Empty)//判断数据是否为空
                    {
                        string sql = string.Format("select max(a.ITEMORDER) from AUDITRECORD a where a.BARCODE='{0}' and a.AUDITRANGE={1} and a.account_nuits='{2}' and a.states=1", EscapeSql(bar), auditrange, dc);
                        DataSet dsg = GetDataSets(sql);
                        int count = 0;
                        if (dsg.Tables[0].Rows[0][0].ToString() != "")
                        {
                            count = int.Parse(dsg.Tables[0].Rows[0][0].ToString());
                        }
                        else
                        {
                            dt.Rows[i][itemname] = itname;
                        }

                        //获取修改的业务类型
                        string sql1 = string.Format("select * from auditprocessset where account_units='{0}' and auditrange={1}", dc, auditrange);
                        DataSet dst = GetDataSets(sql1);
                        if (dst.Tables[0].Rows.Count > 0)
                        {
                            //获取此业务的流程号
                            int nextOrder = count + 1;
                            string sql3 = "select min(ITEMORDER) from AUDITITEM where  ITEMORDER>=" + nextOrder + " and isusing=1 and account_units='" + dc + "' and AUDITTYPE=" + dst.Tables[0].Rows[0]["id"].ToString();
                            DataSet dsv = GetDataSets(sql3);
                            int next = 0;
                            if (dsv.Tables[0].Rows.Count >= 1 && dsv.Tables[0].Rows[0][0].ToString() != "")
                            {
                                next = int.Parse(dsv.Tables[0].Rows[0][0].ToString());
                            }
                            string sql4 = "select a.*,p.AUDITRANGE from AUDITITEM a left join AUDITPROCESSSET p on a.AUDITTYPE=p.id where a.ITEMORDER=" + next + " and a.AUDITTYPE=" + dst.Tables[0].Rows[0]["id"].ToString() + " ";
                            DataSet dsx = GetDataSets(sql4);
                            if (dsx.Tables[0].Rows.Count >= 1)
                            {
                                if (ListContainsId(dsx.Tables[0].Rows[0]["AUDITITEMMAN"].ToString(), userid))
                                {
                                    dt.Rows.RemoveAt(i);
                                }
                                else
                                {
                                    if (dsg.Tables[0].Rows[0][0].ToString() != "")
                                    {
                                        string sql2 = "select a.itemname  from AUDITITEM a where a.ITEMORDER=" + count + " and a.AUDITTYPE=" + dst.Tables[0].Rows[0]["id"].ToString() + " ";
                                        DataSet dss = GetDataSets(sql2);
                                        if (dss.Tables[0].Rows.Count > 0)
                                        {
                                            dt.Rows[i][itemname] = "已" + dss.Tables[0].Rows[0]["itemname"];
                                        }
                                        else
                                        {
                                            dt.Rows[i][itemname] = itname;
                                        }
                                    }
                                }
                            }
                            else
                            {

                                dt.Rows.RemoveAt(i);
                            }

                        }

                    }
                }
                #endregion
            }
            else if (shtype == "3")//在办
            {
                #region
                for (int i = dt2.Rows.Count - 1; i >= 0; i--)
                {
                    bar = dt2.Rows[i][barcode].ToString();
                    if (bar != string.Empty)//判断数据是否为空
                    {
                        string sql = string.Format("select max(a.ITEMORDER) from AUDITRECORD a where a.BARCODE='{0}' and a.AUDITRANGE={1} and a.account_nuits='{2}' and a.states=1", EscapeSql(bar), auditrange, dc);
                        DataSet dsg = GetDataSets(sql);
                        int count = 0;
                        if (dsg.Tables[0].Rows[0][0].ToString() != "")
                        {
                            count = int.Parse(dsg.Tables[0].Rows[0][0].ToString());
                        }
                        else
                        {
                            dt.Rows[i][itemname] = itname;
                            continue;
                        }
                        //获取修改的业务类型
                        string sql1 = string.Format("select * from auditprocessset where account_units='{0}' and auditrange={1}", dc, auditrange);
                        DataSet dst = GetDataSets(sql1);
                        // The second condition repeats the check made above the continue, so at
                        // this point only the process lookup decides.
                        if (dst.Tables[0].Rows.Count > 0 && dsg.Tables[0].Rows[0][0].ToString() != "")
                        {
                            string sql2 = "select a.itemname  from AUDITITEM a where a.ITEMORDER=" + count + " and a.AUDITTYPE=" + dst.Tables[0].Rows[0]["id"].ToString() + " ";
                            DataSet dss = GetDataSets(sql2);
                            if (dss.Tables[0].Rows.Count > 0)
                            {
                                dt.Rows[i][itemname] = "已" + dss.Tables[0].Rows[0]["itemname"];
                            }
                            else
                            {
                                dt.Rows[i][itemname] = itname;
                            }

                        }
                    }
                }
                #endregion
            }
        }
        /// <summary>
        /// 获取审核之后的数据状态(通用)
        /// </summary>
        /// <param name="dt">原始数据</param>
        /// <param name="userid">当前用户</param>
        /// <param name="dc">账套ID</param>
        /// <param name="barcode">条码</param>
        /// <param name="auditrange">审核类型范围</param>
        /// <param name="itemname">状态</param>
        /// <param name="shtype">全部、已办、在办、待办</param>
        public DataTable AuditData(DataTable dt, string userid, string dc, string barcode, int auditrange, string itemname, string shztname, string shtype, string itname)
        {
            #region
            // An empty table is returned unchanged, before any database work.
            if (dt.Rows.Count == 0)
                return dt;

            dc = EscapeSql(dc);
            // 获取当前账套审核流程的状态
            string authProcessSql = string.Format("select id  from auditprocessset where account_units='{0}' and auditrange={1}", dc, auditrange);
            DataTable authProcessTable = GetDataTable(authProcessSql);
            // With no process configured, rows come back without labels or status, and no
            // filtering is applied even when shtype asks for one.
            if (authProcessTable.Rows.Count == 0)
                return dt;

            // 获取审核最后一条记录
            string curStateSql = string.Format(
                "select  a.itemorder, a.itemname,a.audititemman  from AUDITITEM a where a.account_units='{0}' and  a.AUDITTYPE={1} and isusing=1"
                , dc, authProcessTable.Rows[0]["id"].ToString());
            // Loads the enabled steps (isusing=1) for this account and process once. The sort
            // argument orders them by itemorder descending, so row 0 is the last step.
            DataTable curStateTable = GetDataTable(curStateSql, "itemorder desc");

            // With no enabled steps, the table is returned unfiltered and unlabelled.
            if (curStateTable.Rows.Count == 0)
                return dt;

            // endItemOrder is the highest enabled step; a barcode whose record reaches it counts
            // as 已办.
            int endItemOrder = int.Parse(curStateTable.Rows[0]["itemorder"].ToString());

            // 获取最后审核状态
            DataRow[] rows;
            // Clone copies only the schema, giving an empty table with the same columns to collect
            // the filtered rows.
            DataTable newDt = dt.Clone();
            object recordOrderObj;
            int recordOrder = 0;
            // Labels and statuses are written into dt's own rows, so the caller's table is changed
            // even when a filtered copy is returned.
            foreach (DataRow row in dt.Rows) 
            {
                // Rows with an empty barcode get neither a label nor a status, so they never pass
                // a status filter.
                if (row[barcode].ToString() != "")
                {                    
                    #region 获取单据审核状态(在函数获取)
                    // ExecuteScalar returns the single MAX value; the check below covers both a
                    // null reference and a DBNull, which prints as an empty string.
                    recordOrderObj = ExecuteScalar(string.Format("select max(a.ITEMORDER) from AUDITRECORD a where a.BARCODE='{0}' and a.AUDITRANGE={1} and a.account_nuits='{2}' and a.states=1",
                                        EscapeSql(row[barcode].ToString()), auditrange, dc));
                    
                    if (recordOrderObj == null || recordOrderObj.ToString()=="")
                    {
                        // Treated as step 0, so the status depends on the first enabled step.
                        recordOrder = 0;
                        row[itemname] = itname;
                        // DataTable.Select with a sort argument returns the matching rows in that
                        // order, so rows[0] is the lowest enabled step above recordOrder.
                        rows = curStateTable.Select(string.Format("itemorder>{0} ",recordOrder ), " itemorder asc");
                        if (rows.Length > 0)
                        {
                            // If userid is in that step's audititemman list the status is 待办,
                            // otherwise 在办. With no enabled step above, the status column is left
                            // as it was.
                            if (ListContainsId(rows[0]["audititemman"].ToString(), userid))
                            {
                                row[shztname] = "待办";
                            }
                            else
                            {
                                row[shztname] = "在办";
                            }

                        }

                        continue;
                    }
                    
                    recordOrder = int.Parse(recordOrderObj.ToString());  
                    #endregion
                    #region 获取处理状态
                    // Only enabled steps are in curStateTable, so a record that points at a
                    // disabled step ends up as 未知状态.
                    rows = curStateTable.Select(string.Format("itemorder={0}",recordOrder));
                    if (rows.Length > 0)
                        row[itemname] = "已" + rows[0]["itemname"].ToString();
                    else
                    {
                        row[itemname] = "未知状态";
                        // continue leaves shztname untouched for such rows, so they drop out of
                        // any status filter.
                        continue;
                    }
                    #endregion
                    #region 处理待办在办状态 
                    // Worked case: enabled steps 1, 2 and 4 give endItemOrder 4. recordOrder 4 is
                    // 已办. recordOrder 2 looks at step 4 next and gives 待办 or 在办 depending on
                    // whether userid is in step 4's list.
                    if (recordOrder >= endItemOrder)
                    {
                        row[shztname] = "已办";
                    }
                     else
                    {
                        rows = curStateTable.Select(string.Format("itemorder>{0} ", recordOrder), " itemorder asc");
                        if (rows.Length > 0)
                        {
                            if (ListContainsId(rows[0]["audititemman"].ToString(), userid))
                            {
                                row[shztname] = "待办";
                            }
                            else
                            {
                                row[shztname] = "在办";
                            }

                        }
                    }

                    #endregion
                }
            }
            #region 根据状态过滤
            // Here shtype is compared with the status words themselves, not with the codes "0" to
            // "3" used by the ref overloads; 全部 returns dt with all rows.
            if (shtype != "全部")
            {
                // Builds a filter of the form column='value'; e.g. with shtype 待办 it selects the
                // rows whose shztname column equals 待办. Rows whose status was never set do not
                // match.
                rows = dt.Select(string.Format("{0}='{1}'",shztname,shtype));
                // ItemArray copies the values into new rows of newDt, because a DataRow cannot be
                // added to a second table.
                foreach (DataRow row in rows)
                    newDt.Rows.Add(row.ItemArray);

                return newDt;
            }
            #endregion

            return dt;
            #endregion
        }       
        #endregion

        #region 录入页面小条码方法
        /// <summary>
        /// 录入页面小条码方法
        /// </summary>
        public void Audits(string conStr, string userid,string dc, string barcode, int auditrange,string adutiType,string aduitTtile,Button aduitBtn)
        {
            #region
            // adutiTypeCode stays empty unless userid may act on the next step. auditrangeCode
            // starts as the passed range and is replaced by the process's AUDITRANGE only in that
            // case.
            string adutiTypeCode = "";
            string auditrangeCode = auditrange.ToString();
            // ConStr is assigned before the first query, as in the conStr overload of AuditData.
            ConStr = conStr;
            dc = EscapeSql(dc);
            //字段二 获取当前流程步骤
            string sql = string.Format("select max(a.ITEMORDER) from AUDITRECORD a where a.BARCODE='{0}' and a.states=1 and a.AUDITRANGE={1} and a.account_nuits='{2}'", EscapeSql(barcode), auditrange, dc);
            // MAX yields one row; an empty value means nothing is approved yet, so itemOrder stays
            // 0.
            DataTable dt = GetDataSets(sql).Tables[0];
            int itemOrder = 0;
            if (dt.Rows.Count >= 1 && dt.Rows[0][0].ToString() != "")
            {
                itemOrder = int.Parse(dt.Rows[0][0].ToString());
            }
            string sql1 = string.Format("select id from auditprocessset where account_units='{0}' and auditrange={1}", dc, auditrange);
            dt = GetDataSets(sql1).Tables[0];
            // Without a process for this account and range, the button's Enabled and Text are left
            // as they were; only the attributes at the end are added.
            if (dt.Rows.Count > 0)
            {
                int nextOrder = itemOrder + 1;
                //字段一 获取当前业务类型的流程最大值
                string sql2 = string.Format("select min(ITEMORDER) from AUDITITEM where  ITEMORDER>='{0}' and isusing=1 and ACCOUNT_UNITS='{1}' and AUDITTYPE={2}", nextOrder, dc, dt.Rows[0]["id"].ToString());
                DataTable dsa = GetDataSets(sql2).Tables[0];
                int next = 0;
                if (dsa.Rows.Count >= 1 && dsa.Rows[0][0].ToString() != "")
                {
                    next = int.Parse(dsa.Rows[0][0].ToString());
                }
                //字段三 根据上面两个个字段 把业务名字和类型赋值到按钮上
                string sql3 = string.Format("select a.ItemName,a.id,a.AUDITITEMMAN,p.AUDITRANGE from AUDITITEM a left join AUDITPROCESSSET  p on a.AUDITTYPE=p.id where    a.ITEMORDER='{0}' and a.AUDITTYPE={1}", next, dt.Rows[0]["id"].ToString());
                dt = GetDataSets(sql3).Tables[0];
                if (dt.Rows.Count >= 1)
                {
                    // The button becomes the action for that step and carries the step's id and
                    // range in the attributes added below.
                    if (ListContainsId(dt.Rows[0]["AUDITITEMMAN"].ToString(), userid))
                    {
                        aduitBtn.Enabled = true;
                        aduitBtn.Text = dt.Rows[0]["ItemName"].ToString();
                        adutiTypeCode = dt.Rows[0]["id"].ToString();
                        auditrangeCode = dt.Rows[0]["AUDITRANGE"].ToString();
                    }
                    else
                    {
                        // Enabled is set true and then false, so the net result is a disabled
                        // button whose text names the step the user lacks permission for.
                        aduitBtn.Enabled = true;
                        aduitBtn.Text = "没有" + dt.Rows[0]["ItemName"].ToString() + "权限";
                        aduitBtn.Enabled = false;
                    }

                }
                else
                {
                    // No AUDITITEM row exists at order next, which covers next being 0 when no
                    // enabled step follows; the button shows 审核已完成 and is disabled.
                    aduitBtn.Enabled = true;
                    aduitBtn.Text = "审核已完成";
                    aduitBtn.Enabled = false;
                }
            }
            // The click handler returns the result of the client-side AssayAudit call with
            // aduitTtile, so a false return cancels the postback.
            aduitBtn.Attributes.Add("onclick", string.Format("return AssayAudit('{0}');",aduitTtile));
            // These attributes render on the button element as HTML attributes holding the step
            // id, range, type and barcode; itemid is empty when the user cannot act on the next
            // step.
            aduitBtn.Attributes.Add("itemid", adutiTypeCode);
            aduitBtn.Attributes.Add("range", auditrangeCode);
            aduitBtn.Attributes.Add("adutiType", adutiType);
            aduitBtn.Attributes.Add("barcode", barcode);
            #endregion
        }
        #endregion
    }
}
