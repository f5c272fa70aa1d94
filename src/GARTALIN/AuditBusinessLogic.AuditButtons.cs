/*
 * Decides, for one record identified by barcode, which approval step comes next and whether the
 * current user may act on it, then sets up an ASP.NET Button to match. The five button methods
 * share one path: read the highest completed ITEMORDER in AUDITRECORD, find the process id in
 * auditprocessset, find the lowest active AUDITITEM order above it, and load that step's row. They
 * then test the user against the step's approver lists and, in the longer overloads, against
 * department chains or database functions. Each ends by writing client attributes that page script
 * reads. ListContainsId is the exact semicolon-list test behind every permission check.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.OracleClient;
using System.Text;

namespace GARTALIN
{
    public partial class AuditBusinessLogic
    {
        /// <summary>
        /// Simplest variant: being named in the step's AUDITITEMMAN or D_AUDITITEMMAN list is
        /// enough to be granted. When no process matches the unit and range, the button's Enabled
        /// and Text are left as the caller set them and only the attributes are written, with an
        /// empty itemid.
        /// </summary>
        public void Audits(string userid, string dc, string barcode, int auditrange, string adutiType, string aduitTtile, Button aduitBtn)
        {
            // Stays empty unless the user is granted the step, so the client receives itemid=""
            // for denied, completed or unconfigured cases.
            string itemid = "";
            string range = auditrange.ToString();

            //查询当前进度
            string sql = string.Format("select max(a.ITEMORDER) from AUDITRECORD a where a.BARCODE='{0}' and a.states=1 and a.AUDITRANGE={1} and a.account_nuits='{2}'", EscapeSql(barcode), auditrange, EscapeSql(dc));
            // An aggregate query with no GROUP BY returns one row even when nothing matches; its
            // value is then DBNull, whose ToString is empty, which is why the empty test below is
            // needed before parsing.
            DataTable newData = this.GetDataSets(sql).Tables[0];
            int order = 0;
            if (newData.Rows.Count >= 1 && newData.Rows[0][0].ToString() != "")
            {
                // Example: approved records with orders 1 and 2 give order 2; with no approved
                // record order stays 0, so the step search below starts at 1.
                order = int.Parse(newData.Rows[0][0].ToString());
            }

            //获取审批流程（用审批环节的唯一值id表示审批流程）
            sql = string.Format("select id from auditprocessset where account_units='{0}' and auditrange={1}", EscapeSql(dc), auditrange);
            // Only the first row's id is used if several processes match the unit and range.
            newData = this.GetDataSets(sql).Tables[0];
            if (newData.Rows.Count > 0)
            {

                //获取下一属性（下一审批环节）
                int nextOrder = order + 1;
                // Uses >= rather than = so steps whose isusing is not 1 are skipped: with order 2
                // and step 3 switched off, min() returns 4.
                sql = string.Format("select min(ITEMORDER) from AUDITITEM where  ITEMORDER>='{0}' and isusing=1 and ACCOUNT_UNITS='{1}' and AUDITTYPE={2}", nextOrder, EscapeSql(dc), newData.Rows[0]["id"].ToString());
                DataTable otherData = this.GetDataSets(sql).Tables[0];
                int next = 0;
                if (otherData.Rows.Count >= 1 && otherData.Rows[0][0].ToString() != "")
                {
                    // If no active step remains after the current one, min() yields DBNull and
                    // next stays 0.
                    next = int.Parse(otherData.Rows[0][0].ToString());
                }

                //根据下一属性获取下一个必须要审核的审批环节的信息
                sql = string.Format("select  a.audititemman, a.ItemName,a.id,p.AUDITRANGE,a.d_audititemman from AUDITITEM a left join AUDITPROCESSSET  p on a.AUDITTYPE=p.id where    a.ITEMORDER='{0}' and a.AUDITTYPE={1}", next, newData.Rows[0]["id"].ToString());
                // This query filters neither isusing nor ACCOUNT_UNITS. With next 0 it returns a
                // row only if the process has an item whose ITEMORDER is 0; otherwise the
                // completed branch runs. The process table is replaced here, but its id was
                // already placed in the query text.
                newData = this.GetDataSets(sql).Tables[0];
                if (newData.Rows.Count >= 1)
                {
                    // Either the primary list or the D_AUDITITEMMAN list qualifies the user; both
                    // are ';'-separated id lists matched exactly.
                    if (ListContainsId(newData.Rows[0]["AUDITITEMMAN"].ToString(), userid) || ListContainsId(newData.Rows[0]["D_AUDITITEMMAN"].ToString(), userid))
                    {
                        //具备权限
                        aduitBtn.Enabled = true;
                        aduitBtn.Text = newData.Rows[0]["ItemName"].ToString();
                        // The step id is exposed to the client only on a grant, through the itemid
                        // attribute.
                        itemid = newData.Rows[0]["id"].ToString();
                    }
                    else
                    {
                        //不具备权限
                        aduitBtn.Enabled = true;
                        // Enabled is set true and then false, so the button ends disabled with a
                        // label naming the step the user lacks permission for.
                        aduitBtn.Text = "没有" + newData.Rows[0]["ItemName"].ToString() + "权限";
                        aduitBtn.Enabled = false;
                    }

                }
                else
                {
                    aduitBtn.Enabled = true;
                    // No step row for the computed order means the record's workflow has no
                    // remaining step, so the button is disabled with the completed label.
                    aduitBtn.Text = "审核已完成";
                    aduitBtn.Enabled = false;
                }
            }
            // For an ASP.NET Button, a client onclick that returns false cancels the postback, so
            // AssayAudit's return value decides whether the form submits.
            aduitBtn.Attributes.Add("onclick", string.Format("return AssayAudit('{0}'); return false;", aduitTtile));
            // These attributes are written on every path, including when no process matched, so
            // the script always finds them, possibly empty.
            aduitBtn.Attributes.Add("itemid", itemid);
            aduitBtn.Attributes.Add("range", range);
            aduitBtn.Attributes.Add("adutiType", adutiType);
            aduitBtn.Attributes.Add("barcode", barcode);
        }

        /// <summary>
        /// Same step lookup as Audits, but a listed approver must also pass a check chosen by the
        /// step's ISSHBM value: "1" consults GetOtherSHRByUserid with manid and flowrole, falling
        /// back to the shbmId department chain; "2" consults GetSHRByFlow for one flowrole value
        /// and grants directly for others. Any other ISSHBM value leaves even a listed approver
        /// denied.
        /// </summary>
        public void AuditsTravel(string userid, string dc, string barcode, int auditrange, string adutiType, string aduitTtile, Button aduitBtn, string shbmId,string manid)
        {
            string itemid = "";
            string range = auditrange.ToString();

            //查询当前进度
            string sql = string.Format("select max(a.ITEMORDER) from AUDITRECORD a where a.BARCODE='{0}' and a.states=1 and a.AUDITRANGE={1} and a.account_nuits='{2}'", EscapeSql(barcode), auditrange, EscapeSql(dc));
            DataTable newData = this.GetDataSets(sql).Tables[0];
            int order = 0;
            if (newData.Rows.Count >= 1 && newData.Rows[0][0].ToString() != "")
            {
                order = int.Parse(newData.Rows[0][0].ToString());
            }

            //获取审批流程（用审批环节的唯一值id表示审批流程）
            sql = string.Format("select id from auditprocessset where account_units='{0}' and auditrange={1}", EscapeSql(dc), auditrange);
            newData = this.GetDataSets(sql).Tables[0];
            if (newData.Rows.Count > 0)
            {

                //获取下一属性（下一审批环节）
                int nextOrder = order + 1;
                sql = string.Format("select min(ITEMORDER) from AUDITITEM where  ITEMORDER>='{0}' and isusing=1 and ACCOUNT_UNITS='{1}' and AUDITTYPE={2}", nextOrder, EscapeSql(dc), newData.Rows[0]["id"].ToString());
                DataTable otherData = this.GetDataSets(sql).Tables[0];
                int next = 0;
                if (otherData.Rows.Count >= 1 && otherData.Rows[0][0].ToString() != "")
                {
                    next = int.Parse(otherData.Rows[0][0].ToString());
                }

                //根据下一属性获取下一个必须要审核的审批环节的信息
                sql = string.Format("select  a.audititemman, a.ItemName,a.id,p.AUDITRANGE,a.d_audititemman,a.ISSHBM,a.flowrole from AUDITITEM a left join AUDITPROCESSSET  p on a.AUDITTYPE=p.id where    a.ITEMORDER='{0}' and a.AUDITTYPE={1}", next, newData.Rows[0]["id"].ToString());
                newData = this.GetDataSets(sql).Tables[0];
              
                if (newData.Rows.Count >= 1)
                {
                    //不具备权限
                    aduitBtn.Enabled = true;
                    // The denial state is set first, so every branch below that does not
                    // explicitly grant leaves the button disabled with this label.
                    aduitBtn.Text = "没有" + newData.Rows[0]["ItemName"].ToString() + "权限";
                    aduitBtn.Enabled = false;
                    if (ListContainsId(newData.Rows[0]["AUDITITEMMAN"].ToString(), userid) || ListContainsId(newData.Rows[0]["D_AUDITITEMMAN"].ToString(), userid))
                    {
                        //具备权限
                        string sql1 = "";
                        string dptCode = "";
                        DataTable otherData1 = null;
                        // ISSHBM is compared as text, so a NULL column (empty string) matches
                        // neither branch.
                        if (newData.Rows[0]["ISSHBM"].ToString() == "1")
                        {
                            string flowName = newData.Rows[0]["flowrole"].ToString();
                            // The function result is read from the single row that a select from
                            // dual returns; manid identifies whose approvers are looked up, not
                            // the current user.
                            sql1 = string.Format("select GetOtherSHRByUserid('{0}','{1}') from dual", EscapeSql(manid), flowName);
                            otherData1 = this.GetDataSets(sql1).Tables[0];
                            // A NULL or empty function result sends the check to the department
                            // chain of shbmId instead.
                            if (otherData1.Rows.Count > 0 && !string.IsNullOrEmpty(otherData1.Rows[0][0].ToString()))
                            {
                                string manId = otherData1.Rows[0][0].ToString();
                                // The returned value may hold several ';'-separated ids; the
                                // user must be one of them.
                                if (ListContainsId(manId, userid))
                                {
                                    // This query only confirms that the user exists in
                                    // U_RS_BASICINFO.
                                    sql1 = string.Format("select a.name   from U_RS_BASICINFO a where a.man_id ='{0}'", EscapeSql(userid));
                                    otherData1 = this.GetDataSets(sql1).Tables[0];
                                    if (otherData1.Rows.Count > 0)
                                    {
                                        aduitBtn.Enabled = true;
                                        aduitBtn.Text = newData.Rows[0]["ItemName"].ToString();
                                        itemid = newData.Rows[0]["id"].ToString();
                                    }
                                }
                            }
                            else
                            {
                                // Oracle hierarchical query: it starts at shbmId and, because each
                                // next row's department_code equals the prior row's dept_classno,
                                // climbs to parent departments. Example: D3 under D2 under D1
                                // gives rows D3, D2, D1.
                                sql1 = string.Format("SELECT department_code,dept_classno FROM U_RS_DEPARTMENT START WITH department_code ='{0}' CONNECT BY PRIOR  dept_classno=department_code", EscapeSql(shbmId));
                                DataTable deptdat = this.GetDataSets(sql1).Tables[0];
                                if (deptdat.Rows.Count > 0)
                                {
                                    // The walk grants on the first department in the chain where
                                    // the user is recorded and stops there; if none match, the
                                    // denial remains.
                                    for (int i = 0; i < deptdat.Rows.Count; i++)
                                    {
                                        dptCode = deptdat.Rows[i]["department_code"].ToString();

                                        sql1 = string.Format("select a.name   from U_RS_BASICINFO a where a.man_id ='{0}' and a.department_code = '{1}'", EscapeSql(userid), dptCode);
                                        otherData1 = this.GetDataSets(sql1).Tables[0];
                                        if (otherData1.Rows.Count > 0)
                                        {
                                            aduitBtn.Enabled = true;
                                            aduitBtn.Text = newData.Rows[0]["ItemName"].ToString();
                                            itemid = newData.Rows[0]["id"].ToString();
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else if (newData.Rows[0]["ISSHBM"].ToString() == "2")
                        {
                            #region
                            // Only this one flowrole value is checked against GetSHRByFlow; every
                            // other flowrole under ISSHBM "2" is granted to a listed approver
                            // without a further query.
                            if (newData.Rows[0]["flowrole"].ToString() == "厂领导审批")
                            {
                                sql1 = string.Format("select GetSHRByFlow('{0}','{1}') from dual", EscapeSql(manid), newData.Rows[0]["flowrole"].ToString());
                                DataTable shrDate = this.GetDataSets(sql1).Tables[0];
                                if (shrDate.Rows.Count > 0)
                                {
                                    // A NULL function result becomes an empty string here, for
                                    // which ListContainsId returns false and the user stays
                                    // denied.
                                    string shr = shrDate.Rows[0][0].ToString().TrimEnd(';');
                                    if (ListContainsId(shr, userid))
                                    {
                                        aduitBtn.Enabled = true;
                                        aduitBtn.Text = newData.Rows[0]["ItemName"].ToString();
                                        itemid = newData.Rows[0]["id"].ToString();
                                    }
                                }
                            }
                            else
                            {
                                // Listed approvers pass straight through for these flowrole
                                // values.
                                aduitBtn.Enabled = true;
                                aduitBtn.Text = newData.Rows[0]["ItemName"].ToString();
                                itemid = newData.Rows[0]["id"].ToString();
                            }
                            #endregion

                        }

                    }
                }
                else
                {
                    aduitBtn.Enabled = true;
                    // Reached only when no step row exists for the computed order.
                    aduitBtn.Text = "审核已完成";
                    aduitBtn.Enabled = false;
                }
            }
            aduitBtn.Attributes.Add("onclick", string.Format("return AssayAudit('{0}'); return false;", aduitTtile));
            aduitBtn.Attributes.Add("itemid", itemid);
            aduitBtn.Attributes.Add("range", range);
            aduitBtn.Attributes.Add("adutiType", adutiType);
            aduitBtn.Attributes.Add("barcode", barcode);
            // The longer overloads also pass manid and shbmId to the client, as manid and
            // departmentid.
            aduitBtn.Attributes.Add("manid", manid);
            aduitBtn.Attributes.Add("departmentid", shbmId);
        }

        /// <summary>
        /// Overload of Audits with the same ISSHBM "1" logic as AuditsTravel. ISSHBM "2" differs:
        /// for adutiType ApplyConference the user is granted when GetMeetSHR returns any non-empty
        /// string; for other types the user only has to exist in U_RS_BASICINFO.
        /// </summary>
        public void Audits(string userid, string dc, string barcode, int auditrange, string adutiType, string aduitTtile, Button aduitBtn, string shbmId, string manid)
        {
            string itemid = "";
            string range = auditrange.ToString();

            //查询当前进度
            string sql = string.Format("select max(a.ITEMORDER) from AUDITRECORD a where a.BARCODE='{0}' and a.states=1 and a.AUDITRANGE={1} and a.account_nuits='{2}'", EscapeSql(barcode), auditrange, EscapeSql(dc));
            DataTable newData = this.GetDataSets(sql).Tables[0];
            int order = 0;
            if (newData.Rows.Count >= 1 && newData.Rows[0][0].ToString() != "")
            {
                order = int.Parse(newData.Rows[0][0].ToString());
            }

            //获取审批流程（用审批环节的唯一值id表示审批流程）
            sql = string.Format("select id from auditprocessset where account_units='{0}' and auditrange={1}", EscapeSql(dc), auditrange);
            newData = this.GetDataSets(sql).Tables[0];
            if (newData.Rows.Count > 0)
            {

                //获取下一属性（下一审批环节）
                int nextOrder = order + 1;
                sql = string.Format("select min(ITEMORDER) from AUDITITEM where  ITEMORDER>='{0}' and isusing=1 and ACCOUNT_UNITS='{1}' and AUDITTYPE={2}", nextOrder, EscapeSql(dc), newData.Rows[0]["id"].ToString());
                DataTable otherData = this.GetDataSets(sql).Tables[0];
                int next = 0;
                if (otherData.Rows.Count >= 1 && otherData.Rows[0][0].ToString() != "")
                {
                    next = int.Parse(otherData.Rows[0][0].ToString());
                }

                //根据下一属性获取下一个必须要审核的审批环节的信息
                sql = string.Format("select  a.audititemman, a.ItemName,a.id,p.AUDITRANGE,a.d_audititemman,a.isshbm,a.flowrole from AUDITITEM a left join AUDITPROCESSSET  p on a.AUDITTYPE=p.id where    a.ITEMORDER='{0}' and a.AUDITTYPE={1}", next, newData.Rows[0]["id"].ToString());
                newData = this.GetDataSets(sql).Tables[0];
                if (newData.Rows.Count >= 1)
                {
                    //不具备权限
                    aduitBtn.Enabled = true;
                    aduitBtn.Text = "没有" + newData.Rows[0]["ItemName"].ToString() + "权限";
                    aduitBtn.Enabled = false;
                    if (ListContainsId(newData.Rows[0]["AUDITITEMMAN"].ToString(), userid) || ListContainsId(newData.Rows[0]["D_AUDITITEMMAN"].ToString(), userid))
                    {
                        string sql1 = "";
                        DataTable otherData1 = null;
                        if (newData.Rows[0]["ISSHBM"].ToString() == "1")
                        {
                            #region
                            string dptCode = "";
                            string flowName = newData.Rows[0]["flowrole"].ToString();
                            sql1 = string.Format("select GetOtherSHRByUserid('{0}','{1}') from dual", EscapeSql(manid), flowName);
                            otherData1 = this.GetDataSets(sql1).Tables[0];
                            if (otherData1.Rows.Count > 0 && !string.IsNullOrEmpty(otherData1.Rows[0][0].ToString()))
                            {
                                string manId = otherData1.Rows[0][0].ToString();
                                if (ListContainsId(manId, userid))
                                {
                                    sql1 = string.Format("select a.name   from U_RS_BASICINFO a where a.man_id ='{0}'", EscapeSql(userid));
                                    otherData1 = this.GetDataSets(sql1).Tables[0];
                                    if (otherData1.Rows.Count > 0)
                                    {
                                        aduitBtn.Enabled = true;
                                        aduitBtn.Text = newData.Rows[0]["ItemName"].ToString();
                                        itemid = newData.Rows[0]["id"].ToString();
                                    }
                                }
                            }
                            else
                            {
                                // The department-chain query is built into sql rather than sql1;
                                // both hold query text only and nothing later reads either.
                                sql = string.Format("SELECT department_code,dept_classno FROM U_RS_DEPARTMENT START WITH department_code ='{0}' CONNECT BY PRIOR  dept_classno=department_code", EscapeSql(shbmId));
                                DataTable deptdat = this.GetDataSets(sql).Tables[0];
                                if (deptdat.Rows.Count > 0)
                                {
                                    for (int i = 0; i < deptdat.Rows.Count; i++)
                                    {
                                        dptCode = deptdat.Rows[i]["department_code"].ToString();

                                        sql1 = string.Format("select a.name   from U_RS_BASICINFO a where a.man_id ='{0}' and a.department_code = '{1}'", EscapeSql(userid), dptCode);
                                        otherData1 = this.GetDataSets(sql1).Tables[0];
                                        if (otherData1.Rows.Count > 0)
                                        {
                                            aduitBtn.Enabled = true;
                                            aduitBtn.Text = newData.Rows[0]["ItemName"].ToString();
                                            itemid = newData.Rows[0]["id"].ToString();
                                            break;
                                        }
                                    }
                                }
                            }
                            #endregion

                        }
                        else if (newData.Rows[0]["ISSHBM"].ToString() == "2")
                        {
                            // The branch depends on the caller-supplied adutiType, not on flowrole
                            // as in the other overloads.
                            if (adutiType == "ApplyConference")
                            {
                                // Only the emptiness of GetMeetSHR's result is tested; its content
                                // is not compared with userid here.
                                string manId = GetMeetSHR(barcode, userid, "0");
                                if (!string.IsNullOrEmpty(manId))
                                {
                                    aduitBtn.Enabled = true;
                                    aduitBtn.Text = newData.Rows[0]["ItemName"].ToString();
                                    itemid = newData.Rows[0]["id"].ToString();
                                }
                            }
                            else
                            {
                                //具备权限
                                sql1 = string.Format("select man_id from   U_RS_BASICINFO  where man_id='{0}'", EscapeSql(userid));
                                DataTable manidTable = this.GetDataSets(sql1).Tables[0];
                                if (manidTable.Rows.Count > 0)
                                {
                                    aduitBtn.Enabled = true;
                                    aduitBtn.Text = newData.Rows[0]["ItemName"].ToString();
                                    itemid = newData.Rows[0]["id"].ToString();
                                }
                            }
                        }
                    }
                    else
                    {
                        //不具备权限
                        aduitBtn.Enabled = true;
                        // The else branch sets the same denial as the default above.
                        aduitBtn.Text = "没有" + newData.Rows[0]["ItemName"].ToString() + "权限";
                        aduitBtn.Enabled = false;
                    }

                }
                else
                {
                    aduitBtn.Enabled = true;
                    aduitBtn.Text = "审核已完成";
                    aduitBtn.Enabled = false;
                }
            }

            aduitBtn.Attributes.Add("onclick", string.Format("return AssayAudit('{0}'); return false;", aduitTtile));
            aduitBtn.Attributes.Add("itemid", itemid);
            aduitBtn.Attributes.Add("range", range);
            aduitBtn.Attributes.Add("adutiType", adutiType);
            aduitBtn.Attributes.Add("barcode", barcode);
            aduitBtn.Attributes.Add("manid", manid);
            aduitBtn.Attributes.Add("departmentid", shbmId);
        }

        /// <summary>
        /// Like AuditsTravel, except the ISSHBM "1" fallback walks the shbmId department chain with
        /// a stricter rule. In any department holding some of the step's listed approvers, only
        /// those people may approve. If the user is not one of them, the walk stops with a denial.
        /// A department with no listed approver accepts any person recorded in it.
        /// </summary>
        public void AuditsKQApply(string userid, string dc, string barcode, int auditrange, string adutiType, string aduitTtile, Button aduitBtn, string shbmId, string manid)
        {
            string itemid = "";
            string range = auditrange.ToString();

            //查询当前进度
            string sql = string.Format("select max(a.ITEMORDER) from AUDITRECORD a where a.BARCODE='{0}' and a.states=1 and a.AUDITRANGE={1} and a.account_nuits='{2}'", EscapeSql(barcode), auditrange, EscapeSql(dc));
            DataTable newData = this.GetDataSets(sql).Tables[0];
            int order = 0;
            if (newData.Rows.Count >= 1 && newData.Rows[0][0].ToString() != "")
            {
                order = int.Parse(newData.Rows[0][0].ToString());
            }

            //获取审批流程（用审批环节的唯一值id表示审批流程）
            sql = string.Format("select id from auditprocessset where account_units='{0}' and auditrange={1}", EscapeSql(dc), auditrange);
            newData = this.GetDataSets(sql).Tables[0];
            if (newData.Rows.Count > 0)
            {

                //获取下一属性（下一审批环节）
                int nextOrder = order + 1;
                sql = string.Format("select min(ITEMORDER) from AUDITITEM where  ITEMORDER>='{0}' and isusing=1 and ACCOUNT_UNITS='{1}' and AUDITTYPE={2}", nextOrder, EscapeSql(dc), newData.Rows[0]["id"].ToString());
                DataTable otherData = this.GetDataSets(sql).Tables[0];
                int next = 0;
                if (otherData.Rows.Count >= 1 && otherData.Rows[0][0].ToString() != "")
                {
                    next = int.Parse(otherData.Rows[0][0].ToString());
                }

                //根据下一属性获取下一个必须要审核的审批环节的信息
                sql = string.Format("select  a.audititemman, a.ItemName,a.id,p.AUDITRANGE,a.d_audititemman,a.flowrole,a.isshbm from AUDITITEM a left join AUDITPROCESSSET  p on a.AUDITTYPE=p.id where    a.ITEMORDER='{0}' and a.AUDITTYPE={1}", next, newData.Rows[0]["id"].ToString());
                newData = this.GetDataSets(sql).Tables[0];
                if (newData.Rows.Count >= 1)
                {
                    //不具备权限
                    aduitBtn.Enabled = true;
                    aduitBtn.Text = "没有" + newData.Rows[0]["ItemName"].ToString() + "权限";
                    aduitBtn.Enabled = false;
                    if (ListContainsId(newData.Rows[0]["AUDITITEMMAN"].ToString(), userid) || ListContainsId(newData.Rows[0]["D_AUDITITEMMAN"].ToString(), userid))
                    {
                        //具备权限
                        string sql1 = "";
                        DataTable otherData1 = null;
                        if (newData.Rows[0]["ISSHBM"].ToString() == "1")
                        {
                            string dptCode = "";
                            string flowName = newData.Rows[0]["flowrole"].ToString();
                            sql1 = string.Format("select GetOtherSHRByUserid('{0}','{1}') from dual", EscapeSql(manid), flowName);
                            otherData1 = this.GetDataSets(sql1).Tables[0];
                            if (otherData1.Rows.Count > 0 && !string.IsNullOrEmpty(otherData1.Rows[0][0].ToString()))
                            {
                                string manId = otherData1.Rows[0][0].ToString();
                                if (ListContainsId(manId, userid))
                                {
                                    sql1 = string.Format("select a.name   from U_RS_BASICINFO a where a.man_id ='{0}'", EscapeSql(userid));
                                    otherData1 = this.GetDataSets(sql1).Tables[0];
                                    if (otherData1.Rows.Count > 0)
                                    {
                                        aduitBtn.Enabled = true;
                                        aduitBtn.Text = newData.Rows[0]["ItemName"].ToString();
                                        itemid = newData.Rows[0]["id"].ToString();
                                    }
                                }
                            }
                            else
                            {
                                // Only AUDITITEMMAN is turned into the quoted list; D_AUDITITEMMAN
                                // entries do not restrict a department.
                                string deptId = newData.Rows[0]["AUDITITEMMAN"].ToString();
                                string[] deptIds = deptId.Split(';');
                                StringBuilder deptIdSt = new StringBuilder();
                                foreach (string id in deptIds)
                                {
                                    // Example: "A01;B02" becomes "'A01','B02',"; the trailing
                                    // comma is removed where the IN clause is built.
                                    deptIdSt.AppendFormat("'{0}',", id);
                                }
                                // The StringBuilder only formats the same upward department-chain
                                // query used by the other overloads.
                                sql1 = new StringBuilder().AppendFormat("SELECT department_code,dept_classno FROM U_RS_DEPARTMENT START WITH department_code ='{0}' CONNECT BY PRIOR  dept_classno=department_code", EscapeSql(shbmId)).ToString();
                                DataTable deptdat = this.GetDataSets(sql1).Tables[0];
                                if (deptdat.Rows.Count > 0)
                                {
                                    for (int i = 0; i < deptdat.Rows.Count; i++)
                                    {
                                        dptCode = deptdat.Rows[i]["department_code"].ToString();

                                        // Finds which listed approvers belong to the department
                                        // currently being visited.
                                        string otherSql1 = string.Format("select a.man_id   from U_RS_BASICINFO a where a.man_id in ({0}) and a.department_code = '{1}'", deptIdSt.ToString().TrimEnd(','), dptCode);
                                        DataTable deptTable = this.GetDataSets(otherSql1).Tables[0];
                                        if (deptTable.Rows.Count > 0)
                                        {
                                            string manTemp = string.Empty;
                                            for (int j = 0; j < deptTable.Rows.Count; j++)
                                            {
                                                // Joined with ';' so ListContainsId can test the
                                                // user against this department's approvers.
                                                manTemp += deptTable.Rows[j]["man_id"].ToString()+";";
                                            }
                                            if (!ListContainsId(manTemp, userid))
                                            {
                                                // break ends the whole chain walk, not just this
                                                // department, so higher departments are never tried
                                                // once a department with listed approvers excludes
                                                // the user.
                                                break;
                                            }
                                            // The user is one of this department's listed
                                            // approvers; this re-reads the user's row in the
                                            // department before granting.
                                            sql1 = string.Format("select a.name   from U_RS_BASICINFO a where a.man_id ='{0}' and a.department_code = '{1}'", EscapeSql(userid), dptCode);
                                            otherData1 = this.GetDataSets(sql1).Tables[0];
                                            if (otherData1.Rows.Count > 0)
                                            {
                                                aduitBtn.Enabled = true;
                                                aduitBtn.Text = newData.Rows[0]["ItemName"].ToString();
                                                itemid = newData.Rows[0]["id"].ToString();
                                                break;
                                            }
                                            // Without a matching row the walk moves on to the
                                            // parent department.
                                            continue;
                                        }
                                        
                                        // No listed approver belongs to this department, so any
                                        // person recorded in it is granted. Example chain D3, D2,
                                        // D1 with approver A01 in D2 and the user in D1: D3 has no
                                        // approver and no user, D2 excludes the user, so the walk
                                        // stops denied.
                                        sql1 = string.Format("select a.name   from U_RS_BASICINFO a where a.man_id ='{0}' and a.department_code = '{1}'", EscapeSql(userid), dptCode);
                                        otherData1 = this.GetDataSets(sql1).Tables[0];
                                        if (otherData1.Rows.Count > 0)
                                        {
                                            aduitBtn.Enabled = true;
                                            aduitBtn.Text = newData.Rows[0]["ItemName"].ToString();
                                            itemid = newData.Rows[0]["id"].ToString();
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else if (newData.Rows[0]["ISSHBM"].ToString() == "2")
                        {
                            #region
                            // Same single-flowrole check through GetSHRByFlow as in AuditsTravel;
                            // other flowrole values are granted to listed approvers directly.
                            if (newData.Rows[0]["flowrole"].ToString() == "厂领导审批")
                            {
                                sql1 = string.Format("select GetSHRByFlow('{0}','{1}') from dual", EscapeSql(manid), newData.Rows[0]["flowrole"].ToString());
                                DataTable shrDate = this.GetDataSets(sql1).Tables[0];
                                if (shrDate.Rows.Count > 0)
                                {
                                    string shr = shrDate.Rows[0][0].ToString().TrimEnd(';');
                                    if (ListContainsId(shr, userid))
                                    {
                                        aduitBtn.Enabled = true;
                                        aduitBtn.Text = newData.Rows[0]["ItemName"].ToString();
                                        itemid = newData.Rows[0]["id"].ToString();
                                    }
                                }
                            }
                            else
                            {
                                aduitBtn.Enabled = true;
                                aduitBtn.Text = newData.Rows[0]["ItemName"].ToString();
                                itemid = newData.Rows[0]["id"].ToString();
                            }
                            #endregion


                        }

                    }




                }
                else
                {
                    aduitBtn.Enabled = true;
                    aduitBtn.Text = "审核已完成";
                    aduitBtn.Enabled = false;
                }
            }

            aduitBtn.Attributes.Add("onclick", string.Format("return AssayAudit('{0}'); return false;", aduitTtile));
            aduitBtn.Attributes.Add("itemid", itemid);
            aduitBtn.Attributes.Add("range", range);
            aduitBtn.Attributes.Add("adutiType", adutiType);
            aduitBtn.Attributes.Add("barcode", barcode);
            aduitBtn.Attributes.Add("manid", manid);
            aduitBtn.Attributes.Add("departmentid", shbmId);
        }

        /// <summary>
        /// Handles only ISSHBM "1"; any other value leaves listed approvers denied. The check is
        /// picked by the step's order: step 1 uses the department-chain rule of AuditsKQApply, step
        /// 2 looks the user up in UN_GHZW_VALUE by shghzzbm, and step 3 in DJGL_DNZW_VALUE by
        /// shdzzbm. Steps with other orders stay denied.
        /// </summary>
        public void AuditsGHPYPX(string userid, string dc, string barcode, int auditrange, string adutiType, string aduitTtile, Button aduitBtn, string shbmId, string shghzzbm, string shdzzbm, string manid)
        {
            string itemid = "";
            string range = auditrange.ToString();

            //查询当前进度
            string sql = string.Format("select max(a.ITEMORDER) from AUDITRECORD a where a.BARCODE='{0}' and a.states=1 and a.AUDITRANGE={1} and a.account_nuits='{2}'", EscapeSql(barcode), auditrange, EscapeSql(dc));
            DataTable newData = this.GetDataSets(sql).Tables[0];
            int order = 0;
            if (newData.Rows.Count >= 1 && newData.Rows[0][0].ToString() != "")
            {
                order = int.Parse(newData.Rows[0][0].ToString());
            }

            //获取审批流程（用审批环节的唯一值id表示审批流程）
            sql = string.Format("select id from auditprocessset where account_units='{0}' and auditrange={1}", EscapeSql(dc), auditrange);
            newData = this.GetDataSets(sql).Tables[0];
            if (newData.Rows.Count > 0)
            {

                //获取下一属性（下一审批环节）
                int nextOrder = order + 1;
                sql = string.Format("select min(ITEMORDER) from AUDITITEM where  ITEMORDER>='{0}' and isusing=1 and ACCOUNT_UNITS='{1}' and AUDITTYPE={2}", nextOrder, EscapeSql(dc), newData.Rows[0]["id"].ToString());
                DataTable otherData = this.GetDataSets(sql).Tables[0];
                int next = 0;
                if (otherData.Rows.Count >= 1 && otherData.Rows[0][0].ToString() != "")
                {
                    next = int.Parse(otherData.Rows[0][0].ToString());
                }

                //根据下一属性获取下一个必须要审核的审批环节的信息
                sql = string.Format("select  a.audititemman, a.ItemName,a.id,p.AUDITRANGE,a.d_audititemman,a.flowrole,a.isshbm from AUDITITEM a left join AUDITPROCESSSET  p on a.AUDITTYPE=p.id where    a.ITEMORDER='{0}' and a.AUDITTYPE={1}", next, newData.Rows[0]["id"].ToString());
                newData = this.GetDataSets(sql).Tables[0];
                if (newData.Rows.Count >= 1)
                {
                    //不具备权限
                    aduitBtn.Enabled = true;
                    aduitBtn.Text = "没有" + newData.Rows[0]["ItemName"].ToString() + "权限";
                    aduitBtn.Enabled = false;
                    if (ListContainsId(newData.Rows[0]["AUDITITEMMAN"].ToString(), userid) || ListContainsId(newData.Rows[0]["D_AUDITITEMMAN"].ToString(), userid))
                    {
                        //具备权限
                        string sql1 = "";
                        DataTable otherData1 = null;
                        string dptCode = "";
                        // One builder is shared by the three order branches; next holds a single
                        // value, so only one branch appends a query and the text never mixes two
                        // queries.
                        StringBuilder strTemp = new StringBuilder();
                        if (newData.Rows[0]["ISSHBM"].ToString() == "1")
                        {
                            string deptId = newData.Rows[0]["AUDITITEMMAN"].ToString();
                            string[] deptIds = deptId.Split(';');
                            StringBuilder deptIdSt = new StringBuilder();
                            foreach (string id in deptIds)
                            {
                                deptIdSt.AppendFormat("'{0}',", id);
                            }
                            // next is the ITEMORDER of the step being offered, so these branches
                            // are tied to order positions 1, 2 and 3 of the process.
                            if (next == 1)
                            {
                                //科室审批人
                                strTemp.AppendFormat("SELECT department_code,dept_classno FROM U_RS_DEPARTMENT START WITH department_code ='{0}' CONNECT BY PRIOR  dept_classno=department_code", EscapeSql(shbmId));
                                DataTable deptdat = this.GetDataSets(strTemp.ToString()).Tables[0];
                                if (deptdat.Rows.Count > 0)
                                {
                                    for (int i = 0; i < deptdat.Rows.Count; i++)
                                    {
                                        dptCode = deptdat.Rows[i]["department_code"].ToString();
                                        // Same per-department approver filter as AuditsKQApply,
                                        // built from the quoted AUDITITEMMAN list.
                                        string otherSql1 = string.Format("select a.man_id   from U_RS_BASICINFO a where a.man_id in ({0}) and a.department_code = '{1}'", deptIdSt.ToString().TrimEnd(','), dptCode);
                                        DataTable deptTable = this.GetDataSets(otherSql1).Tables[0];
                                        if (deptTable.Rows.Count > 0)
                                        {
                                            // When this department has any of the listed
                                            // approvers, only those people may approve.
                                            string manTemp = string.Empty;
                                            for (int j = 0; j < deptTable.Rows.Count; j++)
                                            {
                                                manTemp += deptTable.Rows[j]["man_id"].ToString() + ";";
                                            }
                                            if (!ListContainsId(manTemp, userid))
                                            {
                                                // As in AuditsKQApply, this ends the whole walk,
                                                // leaving the denial in place.
                                                break;
                                            }
                                            //符合审核人员
                                            sql1 = string.Format("select a.name   from U_RS_BASICINFO a where a.man_id ='{0}' and a.department_code = '{1}'", EscapeSql(userid), dptCode);
                                            otherData1 = this.GetDataSets(sql1).Tables[0];
                                            if (otherData1.Rows.Count > 0)
                                            {
                                                aduitBtn.Enabled = true;
                                                aduitBtn.Text = newData.Rows[0]["ItemName"].ToString();
                                                itemid = newData.Rows[0]["id"].ToString();
                                                break;
                                            }
                                            // If the user's row is not found in this department,
                                            // the walk continues with the parent.
                                            continue;
                                        }
                                        // A department with no listed approver grants any person
                                        // recorded in it.
                                        sql1 = string.Format("select a.name   from U_RS_BASICINFO a where a.man_id ='{0}' and a.department_code = '{1}'", EscapeSql(userid), dptCode);
                                        otherData1 = this.GetDataSets(sql1).Tables[0];
                                        if (otherData1.Rows.Count > 0)
                                        {
                                            aduitBtn.Enabled = true;
                                            aduitBtn.Text = newData.Rows[0]["ItemName"].ToString();
                                            itemid = newData.Rows[0]["id"].ToString();
                                            break;
                                        }
                                    }
                                }
                            }
                            if (next == 2)
                            {
                                // The column values 1004 and 23001 are used as they stand; only
                                // the first returned row's nameid is tested.
                                strTemp.AppendFormat("select nameid from UN_GHZW_VALUE t  where dzzid='{0}' and dnzwid='1004'", EscapeSql(shghzzbm));
                                DataTable shghDate = this.GetDataSets(strTemp.ToString()).Tables[0];
                                // nameid is treated as a ';'-separated id list; the user is
                                // granted only on an exact match.
                                if (shghDate.Rows.Count > 0 && ListContainsId(shghDate.Rows[0]["nameid"].ToString(), userid))
                                {
                                    aduitBtn.Enabled = true;
                                    aduitBtn.Text = newData.Rows[0]["ItemName"].ToString();
                                    itemid = newData.Rows[0]["id"].ToString();
                                }
                            }
                            if (next == 3)
                            {
                                strTemp.AppendFormat("select nameid from DJGL_DNZW_VALUE t  where dzzid='{0}' and dnzwid='23001'", EscapeSql(shdzzbm));
                                DataTable shghDate = this.GetDataSets(strTemp.ToString()).Tables[0];
                                // Same exact-match test on the first row of the second lookup
                                // table, keyed by shdzzbm.
                                if (shghDate.Rows.Count > 0 && ListContainsId(shghDate.Rows[0]["nameid"].ToString(), userid))
                                {
                                    aduitBtn.Enabled = true;
                                    aduitBtn.Text = newData.Rows[0]["ItemName"].ToString();
                                    itemid = newData.Rows[0]["id"].ToString();
                                }
                            }
                        }


                    }
                }
                else
                {
                    aduitBtn.Enabled = true;
                    aduitBtn.Text = "审核已完成";
                    aduitBtn.Enabled = false;
                }
            }
            aduitBtn.Attributes.Add("onclick", string.Format("return AssayAudit('{0}'); return false;", aduitTtile));
            aduitBtn.Attributes.Add("itemid", itemid);
            aduitBtn.Attributes.Add("range", range);
            aduitBtn.Attributes.Add("adutiType", adutiType);
            aduitBtn.Attributes.Add("barcode", barcode);
            aduitBtn.Attributes.Add("manid", manid);
            aduitBtn.Attributes.Add("departmentid", shbmId);
        }

        /// <summary>
        /// Returns true when id equals one item of the ';'-separated list after that item is
        /// trimmed. id itself is not trimmed, and matching is exact and case-sensitive, so "A0"
        /// does not match "A01". Example: list "A01; B02;" gives items "A01", " B02" and ""; id
        /// "B02" matches the trimmed second item.
        /// </summary>
        private static bool ListContainsId(string list, string id)
        {
            if (string.IsNullOrEmpty(list) || string.IsNullOrEmpty(id))
            {
                // A null or empty list or id never matches, so NULL database values (empty
                // strings) never grant.
                return false;
            }
            // Empty items from doubled or trailing separators are kept but can never equal the
            // non-empty id.
            foreach (string item in list.Split(';'))
            {
                // Ordinal comparison makes matching case-sensitive and independent of culture.
                if (string.Equals(item.Trim(), id, StringComparison.Ordinal))
                {
                    return true;
                }
            }
            return false;
        }


    }
}
