/*
 * Builds the step list shown for an approval document. Each method loads the active audit items of
 * one account unit and audit type in item order, and the finished (states=1) review records for a
 * barcode and audit range. For each item it appends one object to the caller's StringBuilder,
 * holding the step number, the step name and the people for that step. A step that already has a
 * finished record shows that reviewer's name. Otherwise the method turns the step's
 * semicolon-separated man_id list into names by a rule chosen by isshbm, and in some methods by
 * flowrole or item order: a delegate lookup, a walk up the department chain, meeting reviewers, or
 * organisation post tables. Every appended object ends in " },", so strJson is left with a
 * trailing comma.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Web;

namespace GARTALIN
{
    /// <summary>
    /// 业务逻辑类
    /// </summary>
    public partial class AuditBusinessLogic
    {
        /// <summary>
        /// 正常流程审批
        /// </summary>
        /// <param name="strJson"></param>
        /// <param name="dc"></param>
        /// <param name="barcode"></param>
        /// <param name="auditrange"></param>
        private void GetAuditData(StringBuilder strJson, string dc, string barcode, int auditrange, string audid)
        {

            // Loads the active steps (isusing=1) of audit type audid for unit dc, sorted by
            // ITEMORDER. itemorder is returned a second time as sorts so it can be matched against
            // records. The empty shr and shrsh columns are scratch slots that the loop fills for
            // each row.
            string sql = string.Format("select itemorder,itemname,audititemman,itemorder as sorts,'' shr,'' shrsh from AUDITITEM where "
           + " isusing=1 and ACCOUNT_UNITS='{0}' and AUDITTYPE='{1}' order by ITEMORDER asc", EscapeSql(dc), EscapeSql(audid));
            // Only the first result table is read. Its rows drive the loop and decide the order of
            // the output objects.
            DataTable dtUserName = GetDataSets(sql).Tables[0];
            // Loads the finished review records for this barcode and audit range in unit dc, with
            // the reviewer's name taken from the left join. auditrange is an int and is formatted
            // in without quotes; the other values go through EscapeSql and are placed between
            // quotes. Only the name and sorts columns are read below.
            sql = string.Format("select a.AUDITTIME,b.ITEMNAME,t.name,'' as name2, a.auditopinion,a.states,a.itemorder as sorts"
                    + " from AUDITRECORD a left join AUDITITEM b on b.id=a.ITEMID"
                    + " left join U_RS_BASICINFO t on t.man_id=a.REVIEWER "
                    + " where states=1 and a.barcode='{0}' and a.AUDITRANGE={1} and a.account_nuits='{2}' ", EscapeSql(barcode), auditrange, EscapeSql(dc));
            DataTable tempDT = GetDataSets(sql).Tables[0];
            string[] shrarrays;
            StringBuilder sbshr;
            DataTable dtyuan=null;
            // With no active steps nothing is appended, and strJson stays as the caller passed it.
            if (dtUserName.Rows.Count > 0)
            {
                DataRow[] drTemp;
                // Each step appends exactly one object, so the output order follows ITEMORDER.
                foreach (DataRow drUserName in dtUserName.Rows)
                {
                    sbshr = new StringBuilder();
                    strJson.Append("{");

                    // A finished record is matched to a step by order number, not by item id.
                    // Convert.ToInt32 throws a FormatException if the step's itemorder is empty or
                    // not an integer.
                    drTemp = tempDT.Select(string.Format("sorts= {0} ", Convert.ToInt32(drUserName["sorts"].ToString())));
                    // The record query has no ORDER BY. If several finished records share this
                    // order number, the one used is whichever row the database returned first.
                    if (drTemp.Length > 0)
                    {
                        drUserName["shrsh"] = drTemp[0]["name"].ToString();

                        // A finished step shows only its reviewer. If the reviewer has no
                        // U_RS_BASICINFO row, name is DBNull and ToString gives "". sbshr then
                        // holds just ",", which is still non-empty, so the fallback below is
                        // skipped and StepUser ends up empty.
                        sbshr.AppendFormat("{0},", drUserName["shrsh"].ToString());
                    }

                    // Reached only when no finished record matched this step, so the step lists
                    // the people configured for it.
                    if (sbshr.Length == 0)
                    {
                        // audititemman holds man_ids separated by semicolons. Example:
                        // "1001;1002;" splits into "1001", "1002" and "", and the loop builds
                        // "'1001','1002','',".
                        shrarrays = drUserName["audititemman"].ToString().Split(';');
                        sbshr = new StringBuilder();
                        foreach (string s in shrarrays)
                        {
                            sbshr.AppendFormat("'{0}',", EscapeSql(s));
                        }
                        // TrimEnd drops only the final comma, so the example becomes in
                        // ('1001','1002',''). In Oracle '' is NULL and matches no row, so an empty
                        // audititemman yields no names.
                        sql = string.Format("select a.name   from U_RS_BASICINFO a where a.man_id in ({0})", sbshr.ToString().TrimEnd(','));
                        dtyuan =GetDataSets(sql).Tables[0];
                        // The quoted id list is replaced by the names found, each followed by a
                        // comma.
                        sbshr = new StringBuilder();
                        // There is one entry per returned row, in whatever order the database
                        // returns them, because the query has no ORDER BY.
                        foreach (DataRow dr in dtyuan.Rows)
                        {
                            // A name equal to the step's shrsh value is wrapped in the green 《em》
                            // marker; other names are written plain.
                            if (drUserName["shrsh"].ToString() == dr[0].ToString())
                            {
                                sbshr.AppendFormat(" 《em style='color:green;'》{0}《/em》,", dr[0].ToString());
                            }
                            else
                                sbshr.AppendFormat("{0},", dr[0].ToString());
                        }
                    }
                    // Trimming the last comma turns "A,B," into "A,B". The row is only scratch:
                    // the value is read back on the next line.
                    drUserName["shr"] = sbshr.ToString().TrimEnd(',');

                    // Keys are written without quotes, so the text takes the form of a JavaScript
                    // object literal rather than strict JSON. The values are inserted as they are.
                    strJson.AppendFormat("StepNum:{0},StepText:\"{1}\",StepUser:\"{2}\"", drUserName["itemorder"].ToString(), drUserName["itemname"].ToString(), drUserName["shr"].ToString());

                    // Each object ends with " },", and this method does not trim the comma after
                    // the last step.
                    strJson.Append(" },");
                }
            }
        }


        /// <summary>
        /// 规划批样审批
        /// </summary>
        /// <param name="strJson"></param>
        /// <param name="dc"></param>
        /// <param name="barcode"></param>
        /// <param name="auditrange"></param>
        private void GetAuditData(StringBuilder strJson, string dc, string barcode, int auditrange, string audid, string shbmid, string manid)
        {

            // Same step query as GetAuditData, plus isshbm, which chooses how names are resolved,
            // and flowrole, which is passed to the delegate lookup.
            string sql = string.Format("select itemorder,itemname,audititemman,itemorder as sorts,'' shr,'' shrsh,isshbm,flowrole from AUDITITEM where "
           + " isusing=1 and ACCOUNT_UNITS='{0}' and AUDITTYPE='{1}' order by ITEMORDER asc", EscapeSql(dc), EscapeSql(audid));
            DataTable dtUserName = GetDataSets(sql).Tables[0];
            // Same finished-record query as GetAuditData; only name and sorts are read.
            sql = string.Format("select a.AUDITTIME,b.ITEMNAME,t.name,'' as name2, a.auditopinion,a.states,a.itemorder as sorts"
                    + " from AUDITRECORD a left join AUDITITEM b on b.id=a.ITEMID"
                    + " left join U_RS_BASICINFO t on t.man_id=a.REVIEWER "
                    + " where states=1 and a.barcode='{0}' and a.AUDITRANGE={1} and a.account_nuits='{2}' ", EscapeSql(barcode), auditrange, EscapeSql(dc));
            DataTable tempDT = GetDataSets(sql).Tables[0];
            string[] shrarrays;
            StringBuilder sbshr;
            DataTable dtyuan=null;
            if (dtUserName.Rows.Count > 0)
            {
                DataRow[] drTemp;
                foreach (DataRow drUserName in dtUserName.Rows)
                {
                    sbshr = new StringBuilder();
                    strJson.Append("{");

                    // The step is matched by order number as in GetAuditData. A finished step
                    // shows its reviewer and skips every lookup below.
                    drTemp = tempDT.Select(string.Format("sorts= {0} ", Convert.ToInt32(drUserName["sorts"].ToString())));
                    if (drTemp.Length > 0)
                    {
                        drUserName["shrsh"] = drTemp[0]["name"].ToString();

                        sbshr.AppendFormat("{0},", drUserName["shrsh"].ToString());
                    }

                    if (sbshr.Length == 0)
                    {
                        // The quoted man_id list built here stays in sbshr until a branch replaces
                        // it. The department query below reads it as SQL.
                        shrarrays = drUserName["audititemman"].ToString().Split(';');
                        sbshr = new StringBuilder();
                        foreach (string s in shrarrays)
                        {
                            sbshr.AppendFormat("'{0}',", EscapeSql(s));
                        }
                        // isshbm "1" resolves a delegate first and then walks the departments; "2"
                        // lists every configured name. Any other value leaves sbshr holding the
                        // quoted ids, so StepUser shows text such as '1001','1002'.
                        string isshbm = drUserName["isshbm"].ToString();
                        //是本部门审核
                        if (isshbm == "1")
                        {
                            StringBuilder sbsql = new StringBuilder();
                            string depid = "";
                            string flowrole = drUserName["flowrole"].ToString();
                            //根据userid查询是否有委托

                            sql = string.Format("select GetOtherSHRByUserid('{0}','{1}') from dual", EscapeSql(manid), EscapeSql(flowrole));


                            // Calls the database function GetOtherSHRByUserid with manid and the
                            // step's flowrole. A non-empty result is used as a single man_id.
                            dtyuan = GetDataSets(sql).Tables[0];
                            if (dtyuan.Rows.Count > 0 && !string.IsNullOrEmpty(dtyuan.Rows[0][0].ToString()))
                            {
                                // Once a delegate is found the configured list is dropped. If the
                                // delegate has no U_RS_BASICINFO row, StepUser is empty.
                                sbshr = new StringBuilder();
                                string depschr = dtyuan.Rows[0][0].ToString();
                                DataTable dtu =GetDataSets(string.Format("select a.name   from U_RS_BASICINFO a where a.man_id='{0}' ", EscapeSql(depschr))).Tables[0];
                                if (dtu.Rows.Count > 0)
                                {
                                    sbshr = new StringBuilder();
                                    foreach (DataRow dr in dtu.Rows)
                                    {
                                        sbshr.AppendFormat("{0},", dr[0].ToString());
                                    }
                                }
                            }

                            else
                            {
                                // This Oracle hierarchical query starts at department shbmid and
                                // follows dept_classno upward. Each next row is the department
                                // whose code equals the previous row's dept_classno, so the rows
                                // run from shbmid up to the top.
                                sbsql.AppendFormat("SELECT department_code,dept_classno FROM U_RS_DEPARTMENT START WITH department_code ='{0}' CONNECT BY PRIOR  dept_classno=department_code", EscapeSql(shbmid));
                                DataTable dtemp = GetDataSets(sbsql.ToString()).Tables[0];
                                // If the chain returns no rows, or no department in it contains a
                                // configured person, sbshr keeps the quoted ids and they become
                                // StepUser.
                                if (dtemp.Rows.Count > 0)
                                {

                                    // Departments are tried nearest first. Example: shbmid D3 has
                                    // parent D2 and top D1, and configured people sit only in D2
                                    // and D1. The loop finds nobody in D3, lists the D2 people,
                                    // and stops there, so D1 is never queried.
                                    for (int i = 0; i < dtemp.Rows.Count; i++)
                                    {
                                        depid = dtemp.Rows[i]["department_code"].ToString();
                                        // sbshr still holds the quoted id list here, because it is
                                        // replaced only just before the break.
                                        sql = string.Format("select a.name   from U_RS_BASICINFO a where a.man_id in ({0}) and a.department_code = '{1}'", sbshr.ToString().TrimEnd(','), EscapeSql(depid));


                                        dtyuan = GetDataSets(sql).Tables[0];
                                        if (dtyuan.Rows.Count > 0)
                                        {
                                            sbshr = new StringBuilder();
                                            foreach (DataRow dr in dtyuan.Rows)
                                            {
                                                if (drUserName["shrsh"].ToString() == dr[0].ToString())
                                                {
                                                    sbshr.AppendFormat(" 《em style='color:green;'》{0}《/em》,", dr[0].ToString());
                                                }
                                                else
                                                    sbshr.AppendFormat("{0},", dr[0].ToString());
                                            }
                                            // The break is needed: on a further pass the query
                                            // would read the names just written into sbshr in
                                            // place of ids.
                                            break;

                                        }

                                    }
                                }
                            }
                        }

                        else if (isshbm == "2")
                        {
                            // isshbm "2" lists every configured person whatever their department,
                            // with the same green marker rule.
                            sql = string.Format("select a.name   from U_RS_BASICINFO a where a.man_id in ({0}) ", sbshr.ToString().TrimEnd(','));
                            dtyuan = GetDataSets(sql).Tables[0];
                            sbshr = new StringBuilder();
                            foreach (DataRow dr in dtyuan.Rows)
                            {
                                if (drUserName["shrsh"].ToString() == dr[0].ToString())
                                {
                                    sbshr.AppendFormat(" 《em style='color:green;'》{0}《/em》,", dr[0].ToString());
                                }
                                else
                                    sbshr.AppendFormat("{0},", dr[0].ToString());
                            }
                        }
                    }
                    drUserName["shr"] = sbshr.ToString().TrimEnd(',');

                    // Same output shape and trailing comma as GetAuditData.
                    strJson.AppendFormat("StepNum:{0},StepText:\"{1}\",StepUser:\"{2}\"", drUserName["itemorder"].ToString(), drUserName["itemname"].ToString(), drUserName["shr"].ToString());

                    strJson.Append(" },");
                }
            }
        }
        /// <summary>
        /// 规划批样会议审批
        /// </summary>
        /// <param name="strJson"></param>
        /// <param name="dc"></param>
        /// <param name="barcode"></param>
        /// <param name="auditrange"></param>
        private void GetAuditDataMeet(StringBuilder strJson, string dc, string barcode, int auditrange, string audid, string shbmid, string shrid, string manid)
        {

            // Same step query as the planning sample method. shrid is read only by the meeting
            // branch.
            string sql = string.Format("select itemorder,itemname,audititemman,itemorder as sorts,'' shr,'' shrsh,isshbm,flowrole from AUDITITEM where "
           + " isusing=1 and ACCOUNT_UNITS='{0}' and AUDITTYPE='{1}' order by ITEMORDER asc", EscapeSql(dc), EscapeSql(audid));
            DataTable dtUserName = GetDataSets(sql).Tables[0];
            sql = string.Format("select a.AUDITTIME,b.ITEMNAME,t.name,'' as name2, a.auditopinion,a.states,a.itemorder as sorts"
                    + " from AUDITRECORD a left join AUDITITEM b on b.id=a.ITEMID"
                    + " left join U_RS_BASICINFO t on t.man_id=a.REVIEWER "
                    + " where states=1 and a.barcode='{0}' and a.AUDITRANGE={1} and a.account_nuits='{2}' ", EscapeSql(barcode), auditrange, EscapeSql(dc));
            // Same finished-record query; a matching record again overrides every lookup for its
            // step.
            DataTable tempDT = GetDataSets(sql).Tables[0];
            string[] shrarrays;
            StringBuilder sbshr;
            DataTable dtyuan = null;
            if (dtUserName.Rows.Count > 0)
            {
                DataRow[] drTemp;
                foreach (DataRow drUserName in dtUserName.Rows)
                {
                    sbshr = new StringBuilder();
                    strJson.Append("{");

                    // Converting sorts throws on an empty or non-integer itemorder, as in
                    // GetAuditData.
                    drTemp = tempDT.Select(string.Format("sorts= {0} ", Convert.ToInt32(drUserName["sorts"].ToString())));
                    if (drTemp.Length > 0)
                    {
                        drUserName["shrsh"] = drTemp[0]["name"].ToString();

                        sbshr.AppendFormat("{0},", drUserName["shrsh"].ToString());
                    }

                    if (sbshr.Length == 0)
                    {
                        shrarrays = drUserName["audititemman"].ToString().Split(';');
                        sbshr = new StringBuilder();
                        foreach (string s in shrarrays)
                        {
                            sbshr.AppendFormat("'{0}',", EscapeSql(s));
                        }
                        // isshbm "1" follows the same delegate-then-department rules as the
                        // planning sample method, and "2" takes the meeting reviewers. Any other
                        // value keeps the quoted ids as StepUser.
                        string isshbm = drUserName["isshbm"].ToString();
                        //是本部门审核
                        if (isshbm == "1")
                        {
                            StringBuilder sbsql = new StringBuilder();
                            string depid = "";
                            string flowrole = drUserName["flowrole"].ToString();
                            //根据userid查询是否有委托

                            sql = string.Format("select GetOtherSHRByUserid('{0}','{1}') from dual", EscapeSql(manid), EscapeSql(flowrole));


                            // This is the delegate lookup on manid and flowrole. A non-empty first
                            // value is looked up as a man_id, and the names found replace the
                            // configured list.
                            dtyuan = GetDataSets(sql).Tables[0];
                            if (dtyuan.Rows.Count > 0 && !string.IsNullOrEmpty(dtyuan.Rows[0][0].ToString()))
                            {
                                sbshr = new StringBuilder();
                                string depschr = dtyuan.Rows[0][0].ToString();
                                DataTable dtu = GetDataSets(string.Format("select a.name   from U_RS_BASICINFO a where a.man_id='{0}' ", EscapeSql(depschr))).Tables[0];
                                if (dtu.Rows.Count > 0)
                                {
                                    sbshr = new StringBuilder();
                                    foreach (DataRow dr in dtu.Rows)
                                    {
                                        sbshr.AppendFormat("{0},", dr[0].ToString());
                                    }
                                }
                            }

                            else
                            {
                                // Same upward department walk from shbmid, using the quoted id
                                // list still held in sbshr.
                                sbsql.AppendFormat("SELECT department_code,dept_classno FROM U_RS_DEPARTMENT START WITH department_code ='{0}' CONNECT BY PRIOR  dept_classno=department_code", EscapeSql(shbmid));
                                DataTable dtemp = GetDataSets(sbsql.ToString()).Tables[0];
                                if (dtemp.Rows.Count > 0)
                                {

                                    // Departments are tried nearest first, and the first
                                    // department that contains any configured person supplies all
                                    // the names.
                                    for (int i = 0; i < dtemp.Rows.Count; i++)
                                    {
                                        depid = dtemp.Rows[i]["department_code"].ToString();
                                        sql = string.Format("select a.name   from U_RS_BASICINFO a where a.man_id in ({0}) and a.department_code = '{1}'", sbshr.ToString().TrimEnd(','), EscapeSql(depid));


                                        dtyuan = GetDataSets(sql).Tables[0];
                                        if (dtyuan.Rows.Count > 0)
                                        {
                                            sbshr = new StringBuilder();
                                            foreach (DataRow dr in dtyuan.Rows)
                                            {
                                                if (drUserName["shrsh"].ToString() == dr[0].ToString())
                                                {
                                                    sbshr.AppendFormat(" 《em style='color:green;'》{0}《/em》,", dr[0].ToString());
                                                }
                                                else
                                                    sbshr.AppendFormat("{0},", dr[0].ToString());
                                            }
                                            // The break stops the next pass from using the names
                                            // now in sbshr as ids.
                                            break;

                                        }

                                    }
                                }
                            }

                        }
                        else if (isshbm == "2")
                        {
                            //是会议审核
                            string ishy = GetMeetSHR(barcode, shrid, "1");
                            // The GetMeetSHR result is used as-is. The comma added here is trimmed
                            // again below, and the string is not split or looked up, so an empty
                            // result gives an empty StepUser.
                            sbshr = new StringBuilder();

                            sbshr.AppendFormat("{0},", ishy);
                        }
                    }
                    drUserName["shr"] = sbshr.ToString().TrimEnd(',');

                    strJson.AppendFormat("StepNum:{0},StepText:\"{1}\",StepUser:\"{2}\"", drUserName["itemorder"].ToString(), drUserName["itemname"].ToString(), drUserName["shr"].ToString());

                    strJson.Append(" },");
                }
            }
        }
        /// <summary>
        /// 中层领导干部考勤管理审批
        /// </summary>
        /// <param name="strJson"></param>
        /// <param name="dc"></param>
        /// <param name="barcode"></param>
        /// <param name="auditrange"></param>
        private void GetAuditDataByKQ(StringBuilder strJson, string dc, string barcode, int auditrange, string audid, string shbmid, string manid)
        {

            // The select list names isshbm twice. flowrole is read both by the delegate lookup and
            // by the factory-leader rule in the "2" branch.
            string sql = string.Format("select itemorder,itemname,audititemman,itemorder as sorts,'' shr,'' shrsh,isshbm,flowrole,isshbm from AUDITITEM where "
           + " isusing=1 and ACCOUNT_UNITS='{0}' and AUDITTYPE='{1}' order by ITEMORDER asc", EscapeSql(dc), EscapeSql(audid));
            DataTable dtUserName = GetDataSets(sql).Tables[0];
            sql = string.Format("select a.AUDITTIME,b.ITEMNAME,t.name,'' as name2, a.auditopinion,a.states,a.itemorder as sorts"
                    + " from AUDITRECORD a left join AUDITITEM b on b.id=a.ITEMID"
                    + " left join U_RS_BASICINFO t on t.man_id=a.REVIEWER "
                    + " where states=1 and a.barcode='{0}' and a.AUDITRANGE={1} and a.account_nuits='{2}' ", EscapeSql(barcode), auditrange, EscapeSql(dc));
            DataTable tempDT = GetDataSets(sql).Tables[0];
            string[] shrarrays;
            // sbman holds a second copy of the quoted id list that is never reset. The department
            // and list queries read it, so they still get ids after sbshr has been replaced.
            StringBuilder sbshr,sbman;
            DataTable dtyuan = null;
            if (dtUserName.Rows.Count > 0)
            {
                DataRow[] drTemp;
                foreach (DataRow drUserName in dtUserName.Rows)
                {
                    sbshr = new StringBuilder();
                    strJson.Append("{");

                    // The finished-record match works as in the other methods, and a match skips
                    // every lookup below.
                    drTemp = tempDT.Select(string.Format("sorts= {0} ", Convert.ToInt32(drUserName["sorts"].ToString())));
                    if (drTemp.Length > 0)
                    {
                        drUserName["shrsh"] = drTemp[0]["name"].ToString();

                        sbshr.AppendFormat("{0},", drUserName["shrsh"].ToString());
                    }

                    if (sbshr.Length == 0)
                    {
                        // Both builders receive the same quoted ids. For example, "1001;1002"
                        // gives "'1001','1002'," in each.
                        shrarrays = drUserName["audititemman"].ToString().Split(';');
                        sbshr = new StringBuilder();
                        sbman = new StringBuilder();
                        foreach (string s in shrarrays)
                        {
                            sbshr.AppendFormat("'{0}',", EscapeSql(s));
                            sbman.AppendFormat("'{0}',", EscapeSql(s));
                        }
                        string isshbm = drUserName["isshbm"].ToString();
                        string flowrole = drUserName["flowrole"].ToString();

                        //是本部门审核
                        if (isshbm == "1")
                        {
                            StringBuilder sbsql = new StringBuilder();
                            string depid = "";

                            //根据userid查询是否有委托
                            sql = string.Format("select GetOtherSHRByUserid('{0}','{1}') from dual", EscapeSql(manid), EscapeSql(flowrole));


                            // This is the same delegate lookup on manid and flowrole as in the
                            // other methods. A non-empty first value replaces the configured list
                            // with that person's name.
                            dtyuan = GetDataSets(sql).Tables[0];
                            if (dtyuan.Rows.Count > 0 && !string.IsNullOrEmpty(dtyuan.Rows[0][0].ToString()))
                            {
                                sbshr = new StringBuilder();
                                string depschr = dtyuan.Rows[0][0].ToString();
                                DataTable dtu = GetDataSets(string.Format("select a.name   from U_RS_BASICINFO a where a.man_id='{0}' ", EscapeSql(depschr))).Tables[0];
                                if (dtu.Rows.Count > 0)
                                {
                                    sbshr = new StringBuilder();
                                    foreach (DataRow dr in dtu.Rows)
                                    {
                                        sbshr.AppendFormat("{0},", dr[0].ToString());
                                    }
                                }
                            }

                            else
                            {
                                // Same upward walk over U_RS_DEPARTMENT starting at shbmid,
                                // nearest department first.
                                sbsql.AppendFormat("SELECT department_code,dept_classno FROM U_RS_DEPARTMENT START WITH department_code ='{0}' CONNECT BY PRIOR  dept_classno=department_code", EscapeSql(shbmid));
                                DataTable dtemp = GetDataSets(sbsql.ToString()).Tables[0];
                                if (dtemp.Rows.Count > 0)
                                {
                                    for (int i = 0; i < dtemp.Rows.Count; i++)
                                    {
                                        depid = dtemp.Rows[i]["department_code"].ToString();
                                        // This query reads sbman rather than sbshr. Unlike the
                                        // other methods, names here are listed plain, without the
                                        // green marker.
                                        sql = string.Format("select a.name   from U_RS_BASICINFO a where a.man_id in ({0}) and a.department_code = '{1}'", sbman.ToString().TrimEnd(','), EscapeSql(depid));


                                        dtyuan = GetDataSets(sql).Tables[0];
                                        if (dtyuan.Rows.Count > 0)
                                        {
                                            sbshr = new StringBuilder();
                                            foreach (DataRow dr in dtyuan.Rows)
                                            {
                                                sbshr.AppendFormat("{0},", dr[0].ToString());
                                            }
                                            // The first department with any configured person
                                            // wins. If none matches, sbshr still holds the quoted
                                            // ids, which then become StepUser.
                                            break;

                                        }

                                    }
                                }
                            }

                        }

                        else if (isshbm == "2")
                        {
                            // This branch applies only to the flowrole "厂领导审批". In that case the
                            // configured man_id list is ignored and the person comes from
                            // GetSHRByFlow.
                            if (drUserName["flowrole"].ToString() == "厂领导审批")
                            {
                                sbshr = new StringBuilder();
                                // GetSHRByFlow is called with manid and the flowrole. Trailing
                                // semicolons are stripped from its first value before it goes to
                                // GetUserNameByID, so "1001;" becomes "1001".
                                sql = string.Format("select GetSHRByFlow('{0}','{1}') from dual", EscapeSql(manid), EscapeSql(drUserName["flowrole"].ToString()));
                                DataTable dtshr= GetDataSets(sql).Tables[0];
                                if (dtshr.Rows.Count > 0)
                                {
                                    string depschr = dtshr.Rows[0][0].ToString();
                                    string userid = depschr.TrimEnd(';');
                                    sql = string.Format("select GetUserNameByID('{0}') from dual", EscapeSql(userid));
                                    DataTable dts = GetDataSets(sql).Tables[0];
                                    // If the name lookup returns no row, the id itself is shown.
                                    // If GetSHRByFlow returns no row, sbshr stays empty and
                                    // StepUser is empty.
                                    if (dts.Rows.Count > 0)
                                        userid = dts.Rows[0][0].ToString();
                                    sbshr.AppendFormat("{0},", userid);
                                }
                            }
                            else
                            {
                                // For any other flowrole with isshbm "2", every configured person
                                // is listed by name, plain.
                                sql = string.Format("select a.name   from U_RS_BASICINFO a where a.man_id in ({0}) ", sbman.ToString().TrimEnd(','));
                                dtyuan = GetDataSets(sql).Tables[0];
                                sbshr = new StringBuilder();
                                foreach (DataRow dr in dtyuan.Rows)
                                {
                                    sbshr.AppendFormat("{0},", dr[0].ToString());
                                }
                            }
                        }
                    }
                    drUserName["shr"] = sbshr.ToString().TrimEnd(',');

                    strJson.AppendFormat("StepNum:{0},StepText:\"{1}\",StepUser:\"{2}\"", drUserName["itemorder"].ToString(), drUserName["itemname"].ToString(), drUserName["shr"].ToString());

                    strJson.Append(" },");
                }
            }
        }
        /// <summary>
        /// 干部培养培训管理审批
        /// </summary>
        /// <param name="strJson"></param>
        /// <param name="dc"></param>
        /// <param name="barcode"></param>
        /// <param name="auditrange"></param>
        private void GetAuditDataByGHPYPX(StringBuilder strJson, string dc, string barcode, int auditrange, string audid, string shbmid,string shghzzbm,string shdzzbm, string manid)
        {

            // Same step query as the attendance method. Here isshbm, together with the item order,
            // chooses the lookup.
            string sql = string.Format("select itemorder,itemname,audititemman,itemorder as sorts,'' shr,'' shrsh,isshbm,flowrole,isshbm from AUDITITEM where "
           + " isusing=1 and ACCOUNT_UNITS='{0}' and AUDITTYPE='{1}' order by ITEMORDER asc", EscapeSql(dc), EscapeSql(audid));
            DataTable dtUserName = GetDataSets(sql).Tables[0];
            sql = string.Format("select a.AUDITTIME,b.ITEMNAME,t.name,'' as name2, a.auditopinion,a.states,a.itemorder as sorts"
                    + " from AUDITRECORD a left join AUDITITEM b on b.id=a.ITEMID"
                    + " left join U_RS_BASICINFO t on t.man_id=a.REVIEWER "
                    + " where states=1 and a.barcode='{0}' and a.AUDITRANGE={1} and a.account_nuits='{2}' ", EscapeSql(barcode), auditrange, EscapeSql(dc));
            DataTable tempDT = GetDataSets(sql).Tables[0];
            string[] shrarrays;
            StringBuilder sbshr,sbman;
            // sorts holds the step's order number. For "1" steps it selects the lookup: order 1
            // uses the department hierarchy, order 2 the shghzzbm organisation, and order 3 the
            // shdzzbm organisation.
            int sorts=0;
            DataTable dtyuan = null;
            if (dtUserName.Rows.Count > 0)
            {
                DataRow[] drTemp;
                foreach (DataRow drUserName in dtUserName.Rows)
                {
                    // sorts is parsed from itemorder before the record match. Convert.ToInt32
                    // throws if itemorder is empty or not an integer.
                    sorts = Convert.ToInt32(drUserName["itemorder"].ToString());
                    sbshr = new StringBuilder();
                    strJson.Append("{");

                    // A finished record for this order number overrides all three order-based
                    // lookups.
                    drTemp = tempDT.Select(string.Format("sorts= {0} ", Convert.ToInt32(drUserName["sorts"].ToString())));
                    if (drTemp.Length > 0)
                    {
                        drUserName["shrsh"] = drTemp[0]["name"].ToString();

                        sbshr.AppendFormat("{0},", drUserName["shrsh"].ToString());
                    }

                    if (sbshr.Length == 0)
                    {
                        shrarrays = drUserName["audititemman"].ToString().Split(';');
                        sbshr = new StringBuilder();
                        sbman = new StringBuilder();
                        foreach (string s in shrarrays)
                        {
                            sbshr.AppendFormat("'{0}',", EscapeSql(s));
                            sbman.AppendFormat("'{0}',", EscapeSql(s));
                        }
                        // Only isshbm "1" is resolved here. Any other value, or an order number
                        // outside 1 to 3, leaves the quoted ids as StepUser.
                        string isshbm = drUserName["isshbm"].ToString();

                        //是本部门审核
                        if (isshbm == "1")
                        {
                            StringBuilder sbsql = new StringBuilder();
                            string depid = "";

                            // The three order checks are separate ifs, but only one can match
                            // because sorts has a single value per step. sbsql is therefore filled
                            // by one query only.
                            if (sorts == 1)
                            {
                                // Order 1 walks up the department chain from shbmid, as in the
                                // other methods.
                                sbsql.AppendFormat("SELECT department_code,dept_classno FROM U_RS_DEPARTMENT START WITH department_code ='{0}' CONNECT BY PRIOR  dept_classno=department_code", EscapeSql(shbmid));
                                DataTable dtemp = GetDataSets(sbsql.ToString()).Tables[0];
                                if (dtemp.Rows.Count > 0)
                                {
                                    for (int i = 0; i < dtemp.Rows.Count; i++)
                                    {
                                        depid = dtemp.Rows[i]["department_code"].ToString();
                                        sql = string.Format("select a.name   from U_RS_BASICINFO a where a.man_id in ({0}) and a.department_code = '{1}'", sbman.ToString().TrimEnd(','), EscapeSql(depid));


                                        dtyuan = GetDataSets(sql).Tables[0];
                                        if (dtyuan.Rows.Count > 0)
                                        {
                                            sbshr = new StringBuilder();
                                            foreach (DataRow dr in dtyuan.Rows)
                                            {
                                                sbshr.AppendFormat("{0},", dr[0].ToString());
                                            }
                                            // The first department containing a configured person
                                            // supplies all the names, and the walk stops there.
                                            break;

                                        }

                                    }
                                }
                            }
                            if (sorts == 2)
                            {
                                // Order 2 takes the name from UN_GHZW_VALUE for organisation
                                // shghzzbm with the fixed dnzwid. Only the first row is used, and
                                // there is no ORDER BY. With no row, the quoted ids remain.
                                sbsql.AppendFormat("select nameid,name from UN_GHZW_VALUE t  where dzzid='{0}' and dnzwid='1004'",EscapeSql(shghzzbm));
                                DataTable dtemp = GetDataSets(sbsql.ToString()).Tables[0];
                                if (dtemp.Rows.Count > 0)
                                {

                                    sbshr = new StringBuilder();
                                    
                                        sbshr.AppendFormat("{0},", dtemp.Rows[0]["name"].ToString());
                                   
                                }
                            }
                            if (sorts == 3)
                            {
                                // Order 3 applies the same first-row rule to DJGL_DNZW_VALUE for
                                // organisation shdzzbm. The configured man_id list is not
                                // consulted.
                                sbsql.AppendFormat("select nameid,name from DJGL_DNZW_VALUE t  where dzzid='{0}' and dnzwid='23001'", EscapeSql(shdzzbm));
                                DataTable dtemp = GetDataSets(sbsql.ToString()).Tables[0];
                                if (dtemp.Rows.Count > 0)
                                {

                                    sbshr = new StringBuilder();

                                    sbshr.AppendFormat("{0},", dtemp.Rows[0]["name"].ToString());
                                }
                            }
                        }
                    }
                    // The result is trimmed and written as in GetAuditData, giving one object per
                    // step with a trailing comma.
                    drUserName["shr"] = sbshr.ToString().TrimEnd(',');

                    strJson.AppendFormat("StepNum:{0},StepText:\"{1}\",StepUser:\"{2}\"", drUserName["itemorder"].ToString(), drUserName["itemname"].ToString(), drUserName["shr"].ToString());

                    strJson.Append(" },");
                }
            }
        }

        /// <summary>
        /// 党建工作开展
        /// </summary>
        /// <param name="strJson"></param>
        /// <param name="dc"></param>
        /// <param name="barcode"></param>
        /// <param name="auditrange"></param>
        private void GetAuditDataByDJZBSJ(StringBuilder strJson, string dc, string barcode, int auditrange, string audid, string shbmid, string shghzzbm, string shdzzbm, string manid)
        {

            // Same step query as the training method; isshbm alone chooses the lookup.
            string sql = string.Format("select itemorder,itemname,audititemman,itemorder as sorts,'' shr,'' shrsh,isshbm,flowrole,isshbm from AUDITITEM where "
           + " isusing=1 and ACCOUNT_UNITS='{0}' and AUDITTYPE='{1}' order by ITEMORDER asc", EscapeSql(dc), EscapeSql(audid));
            DataTable dtUserName = GetDataSets(sql).Tables[0];
            sql = string.Format("select a.AUDITTIME,b.ITEMNAME,t.name,'' as name2, a.auditopinion,a.states,a.itemorder as sorts"
                    + " from AUDITRECORD a left join AUDITITEM b on b.id=a.ITEMID"
                    + " left join U_RS_BASICINFO t on t.man_id=a.REVIEWER "
                    + " where states=1 and a.barcode='{0}' and a.AUDITRANGE={1} and a.account_nuits='{2}' ", EscapeSql(barcode), auditrange, EscapeSql(dc));
            DataTable tempDT = GetDataSets(sql).Tables[0];
            string[] shrarrays;
            StringBuilder sbshr, sbman;
            int sorts = 0;
            DataTable dtyuan = null;
            if (dtUserName.Rows.Count > 0)
            {
                DataRow[] drTemp;
                foreach (DataRow drUserName in dtUserName.Rows)
                {
                    // Convert.ToInt32 throws if the step's itemorder is empty or not an integer.
                    sorts = Convert.ToInt32(drUserName["itemorder"].ToString());
                    sbshr = new StringBuilder();
                    strJson.Append("{");

                    // A finished record for the step's order number overrides both lookups below.
                    drTemp = tempDT.Select(string.Format("sorts= {0} ", Convert.ToInt32(drUserName["sorts"].ToString())));
                    if (drTemp.Length > 0)
                    {
                        drUserName["shrsh"] = drTemp[0]["name"].ToString();

                        sbshr.AppendFormat("{0},", drUserName["shrsh"].ToString());
                    }

                    if (sbshr.Length == 0)
                    {
                        shrarrays = drUserName["audititemman"].ToString().Split(';');
                        sbshr = new StringBuilder();
                        sbman = new StringBuilder();
                        foreach (string s in shrarrays)
                        {
                            sbshr.AppendFormat("'{0}',", EscapeSql(s));
                            sbman.AppendFormat("'{0}',", EscapeSql(s));
                        }
                        // isshbm "1" reads the party-organisation post table for shdzzbm, whatever
                        // the order number. "2" lists every configured name, and any other value
                        // keeps the quoted ids.
                        string isshbm = drUserName["isshbm"].ToString();

                        //是本部门审核
                        if (isshbm == "1")
                        {
                            StringBuilder sbsql = new StringBuilder();
                           
                           
                                // Only the first row's name is used, and there is no ORDER BY.
                                // With no row, sbshr keeps the quoted id list.
                                sbsql.AppendFormat("select nameid,name from DJGL_DNZW_VALUE t  where dzzid='{0}' and dnzwid='23001'", EscapeSql(shdzzbm));
                                DataTable dtemp = GetDataSets(sbsql.ToString()).Tables[0];
                                if (dtemp.Rows.Count > 0)
                                {

                                    sbshr = new StringBuilder();

                                    sbshr.AppendFormat("{0},", dtemp.Rows[0]["name"].ToString());
                                }
                            
                        }
                        else if (isshbm == "2")
                        {
                            // This reads the untouched id copy in sbman and lists the names plain,
                            // each followed by a comma.
                            sql = string.Format("select a.name   from U_RS_BASICINFO a where a.man_id in ({0}) ", sbman.ToString().TrimEnd(','));
                            dtyuan = GetDataSets(sql).Tables[0];
                            sbshr = new StringBuilder();
                            foreach (DataRow dr in dtyuan.Rows)
                            {
                                sbshr.AppendFormat("{0},", dr[0].ToString());
                            }
                        }
                    }
                    // The trim and output are the same as in GetAuditData: one object per step,
                    // ending in " },".
                    drUserName["shr"] = sbshr.ToString().TrimEnd(',');

                    strJson.AppendFormat("StepNum:{0},StepText:\"{1}\",StepUser:\"{2}\"", drUserName["itemorder"].ToString(), drUserName["itemname"].ToString(), drUserName["shr"].ToString());

                    strJson.Append(" },");
                }
            }
        }

        
    }
}
