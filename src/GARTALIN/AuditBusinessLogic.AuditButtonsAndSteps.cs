/*
 * Works out, for one audit record, which workflow step comes next and whether a given reviewer may
 * act on it, then sets up an ASP.NET Button and HiddenFields for the page's client script. Every
 * method first reads the highest completed ITEMORDER from AUDITRECORD for the record, level and
 * unit, then looks up the AUDITPROCESSSET id for that unit and level. The four button methods find
 * the next enabled AUDITITEM step and check the reviewer against its reviewer lists plus a
 * method-specific extra rule. They then set the button's text and enabled state and store the step
 * id and record keys as HTML attributes. The step-list methods pass a StringBuilder opened with
 * "[" to a GetAuditData variant, close it with " ]", and write it and the last completed order
 * into two HiddenFields; Audits does both.
 */
using System;
using System.Text;
using System.Data.OracleClient;
using System.Data;
using System.Web.UI.WebControls;

namespace GARTALIN
{
    /// <summary>
    /// 公共函数类
    /// </summary>
    public partial class AuditBusinessLogic
    {
        /// <summary>
        /// 调剂大学生双减备案的审核
        /// </summary>
        /// <param name="userid">审核人ID</param>
        /// <param name="dc">单位</param>
        /// <param name="barcode">记录ID</param>
        /// <param name="auditrange">级别</param>
        /// <param name="adutiType">类型</param>
        /// <param name="aduitTtile">标题</param>
        /// <param name="aduitBtn">按钮</param>
        /// <param name="shbmId">被审核人部门ID</param>
        /// <param name="shghzzbm">适用岗位（职业）分类编码</param>
        /// <param name="manid">被审核人ID</param>
        /// <param name="shdzzbm">适应岗位编码</param>
        public void ConfigureAuditButtonWithDzzCheck(string userid, string dc, string barcode, int auditrange, string adutiType, string aduitTtile, Button aduitBtn, string shbmId, string shghzzbm, string shdzzbm, string manid)
        {
            // itemid is set only in the branches that leave the button enabled. It stays empty
            // when the reviewer lacks permission, when the audit is finished, or when no process
            // set exists.
            string itemid = "";
            // The level is kept as text because it is written into the button's "range" attribute
            // at the end.
            string range = auditrange.ToString();
            // The highest ITEMORDER among records with states=1 for this record, level and unit is
            // taken as the last completed step. MAX returns one row holding NULL when nothing is
            // recorded yet, so the empty-string check keeps order at 0.
            string str = string.Format("select max(a.ITEMORDER) from AUDITRECORD a where a.BARCODE='{0}' and a.states=1 and a.AUDITRANGE={1} and a.account_nuits='{2}'", EscapeSql(barcode), auditrange, EscapeSql(dc));
            // dtIno holds this single MAX row first and is later reused for the process-set
            // lookup.
            DataTable dtIno = GetDataSets(str).Tables[0];

            int order = 0;
            if (dtIno.Rows.Count >= 1 && dtIno.Rows[0][0].ToString() != "")
            {
                // Only records with states=1 count toward progress, so records in any other state
                // never raise order.
                order = int.Parse(dtIno.Rows[0][0].ToString());
            }


            // The AUDITPROCESSSET row for unit dc and this level supplies the AUDITTYPE id that
            // groups the AUDITITEM steps; if several rows match, only the first id is used. If
            // none match, the step search is skipped, the button keeps whatever Enabled and Text
            // it already had, and the attributes below are still added.
            string strParms = string.Format("select id from auditprocessset where account_units='{0}' and auditrange={1}", EscapeSql(dc), auditrange);
            dtIno = GetDataSets(strParms).Tables[0];
            if (dtIno.Rows.Count > 0)
            {
                // The search starts one past the last completed step: order 2 gives 3, and a
                // record with no completed steps starts at 1.
                int nextOrder = order + 1;

                // MIN over ITEMORDER >= next with isusing=1 skips disabled steps. For example,
                // with step 2 completed, step 3 disabled and step 4 in use, nextOrder is 3 and
                // the result is 4.
                string strTemp = string.Format("select min(ITEMORDER) from AUDITITEM where  ITEMORDER>='{0}' and isusing=1 and ACCOUNT_UNITS='{1}' and AUDITTYPE={2}", nextOrder, EscapeSql(dc), dtIno.Rows[0]["id"].ToString());
                DataTable dtTTemp = GetDataSets(strTemp).Tables[0];
                // next is the order of the step the reviewer would perform now.
                int next = 0;
                // If no active step lies at or above nextOrder, MIN returns NULL and next
                // stays 0. The lookup below then searches for order 0. When no item has order 0,
                // that lookup falls into the "审核已完成" branch.
                if (dtTTemp.Rows.Count >= 1 && dtTTemp.Rows[0][0].ToString() != "")
                {
                    next = int.Parse(dtTTemp.Rows[0][0].ToString());
                }

                // The step row is fetched by its order and process id only, so isusing and the
                // unit are not checked again here. Only the first returned row is read.
                string str2 = string.Format("select  a.audititemman, a.ItemName,a.id,p.AUDITRANGE,a.d_audititemman,a.flowrole,a.isshbm from AUDITITEM a left join AUDITPROCESSSET  p on a.AUDITTYPE=p.id where    a.ITEMORDER='{0}' and a.AUDITTYPE={1}", next, dtIno.Rows[0]["id"].ToString());
                DataTable dtI = GetDataSets(str2).Tables[0];
                if (dtI.Rows.Count >= 1)
                {
                    // Enabled is set true and then false around the text change, so the net state
                    // is a disabled button reading "没有<step name>权限". The branches below re-enable
                    // it only when the reviewer qualifies.
                    aduitBtn.Enabled = true;
                    aduitBtn.Text = "没有" + dtI.Rows[0]["ItemName"].ToString() + "权限";
                    aduitBtn.Enabled = false;
                    // userid must be one of the ids in the primary (AUDITITEMMAN) or deputy
                    // (D_AUDITITEMMAN) reviewer list.
                    if (ListContainsId(dtI.Rows[0]["AUDITITEMMAN"].ToString(), userid) || ListContainsId(dtI.Rows[0]["D_AUDITITEMMAN"].ToString(), userid))
                    {
                        StringBuilder stb = new StringBuilder();
                        // ISSHBM "1" adds the DJGL_DNZW_VALUE holder check, "2" needs only the
                        // reviewer-list match, and any other value leaves the button disabled even
                        // for a listed reviewer.
                        if (dtI.Rows[0]["ISSHBM"].ToString() == "1")
                        {
                            // shdzzbm selects the rows and dnzwid 23001 fixes the position whose
                            // holder list is read.
                            stb.AppendFormat("select nameid from DJGL_DNZW_VALUE t  where dzzid='{0}' and dnzwid='23001'", EscapeSql(shdzzbm));

                            DataTable dtUserMan = GetDataSets(stb.ToString()).Tables[0];
                            // The reviewer must be named in the nameid of the first row returned for
                            // shdzzbm with dnzwid 23001. Only that first row is checked.
                            if (dtUserMan.Rows.Count > 0 && ListContainsId(dtUserMan.Rows[0]["nameid"].ToString(), userid))
                            {
                                aduitBtn.Enabled = true;
                                aduitBtn.Text = dtI.Rows[0]["ItemName"].ToString();
                                // itemid is the AUDITITEM id of the step this reviewer may
                                // perform. It reaches the client through the itemid attribute.
                                itemid = dtI.Rows[0]["id"].ToString();
                            }
                        }
                        else if (dtI.Rows[0]["ISSHBM"].ToString() == "2")
                        {
                            // For ISSHBM "2" the reviewer-list match is the only condition, so the
                            // step is offered at once.
                            aduitBtn.Enabled = true;
                            aduitBtn.Text = dtI.Rows[0]["ItemName"].ToString();
                            itemid = dtI.Rows[0]["id"].ToString();
                        }
                    }

                }
                else
                {
                    // No AUDITITEM row exists at order next under this process, which the code
                    // treats as every step having passed. The button ends disabled with the text
                    // "审核已完成".
                    aduitBtn.Enabled = true;
                    aduitBtn.Text = "审核已完成";
                    aduitBtn.Enabled = false;
                }
            }

            // onclick returns AssayAudit's result for the title, so a false return stops the
            // button's postback in the browser. The title is inserted between single quotes as
            // given.
            aduitBtn.Attributes.Add("onclick", string.Format("return AssayAudit('{0}'); return false;", aduitTtile));
            // The remaining attributes carry the step id, level, type, record id, reviewed person
            // and department to the client script. They are added whether or not the button ended
            // enabled.
            aduitBtn.Attributes.Add("itemid", itemid);
            aduitBtn.Attributes.Add("range", range);
            aduitBtn.Attributes.Add("adutiType", adutiType);
            aduitBtn.Attributes.Add("barcode", barcode);
            aduitBtn.Attributes.Add("manid", manid);
            aduitBtn.Attributes.Add("departmentid", shbmId);
        }
         /// <summary>
        /// 引进人才考核备服
        /// </summary>
        /// <param name="userid">审核人ID</param>
        /// <param name="dc">单位</param>
        /// <param name="barcode">记录ID</param>
        /// <param name="auditrange">级别</param>
        /// <param name="adutiType">类型</param>
        /// <param name="aduitTtile">标题</param>
        /// <param name="aduitBtn">按钮</param>
        /// <param name="dzzid">组织ID</param>
        public void AuditsGHKNBF(string userid, string dc, string barcode, int auditrange, string adutiType, string aduitTtile, Button aduitBtn, string dzzid)
        {
            string itemid = "";
            string range = auditrange.ToString();
            // As in ConfigureAuditButtonWithDzzCheck, the last completed order comes from the MAX
            // of ITEMORDER over states=1 records; a NULL result leaves order at 0.
            string str = string.Format("select max(a.ITEMORDER) from AUDITRECORD a where a.BARCODE='{0}' and a.states=1 and a.AUDITRANGE={1} and a.account_nuits='{2}'", EscapeSql(barcode), auditrange, EscapeSql(dc));
            DataTable dtIno = GetDataSets(str).Tables[0];

            int order = 0;
            if (dtIno.Rows.Count >= 1 && dtIno.Rows[0][0].ToString() != "")
            {
                order = int.Parse(dtIno.Rows[0][0].ToString());
            }


            string strParms = string.Format("select id from auditprocessset where account_units='{0}' and auditrange={1}", EscapeSql(dc), auditrange);
            dtIno = GetDataSets(strParms).Tables[0];
            // Without a process-set row for dc and this level, the button is left untouched and
            // only the attributes are added.
            if (dtIno.Rows.Count > 0)
            {
                int nextOrder = order + 1;

                // MIN over enabled orders at or above nextOrder skips disabled steps; a NULL
                // result leaves next at 0.
                string strTemp = string.Format("select min(ITEMORDER) from AUDITITEM where  ITEMORDER>='{0}' and isusing=1 and ACCOUNT_UNITS='{1}' and AUDITTYPE={2}", nextOrder, EscapeSql(dc), dtIno.Rows[0]["id"].ToString());
                DataTable dtTTemp = GetDataSets(strTemp).Tables[0];
                int next = 0;
                if (dtTTemp.Rows.Count >= 1 && dtTTemp.Rows[0][0].ToString() != "")
                {
                    next = int.Parse(dtTTemp.Rows[0][0].ToString());
                }

                string str2 = string.Format("select  a.audititemman, a.ItemName,a.id,p.AUDITRANGE,a.d_audititemman,a.flowrole,a.isshbm from AUDITITEM a left join AUDITPROCESSSET  p on a.AUDITTYPE=p.id where    a.ITEMORDER='{0}' and a.AUDITTYPE={1}", next, dtIno.Rows[0]["id"].ToString());
                DataTable dtI = GetDataSets(str2).Tables[0];
                if (dtI.Rows.Count >= 1)
                {
                    aduitBtn.Enabled = true;
                    // The net effect is a disabled button with the no-permission text until the
                    // group check below succeeds.
                    aduitBtn.Text = "没有" + dtI.Rows[0]["ItemName"].ToString() + "权限";
                    aduitBtn.Enabled = false;
                    // A match in AUDITITEMMAN or D_AUDITITEMMAN is needed but is not enough here.
                    // The reviewer must also appear in a group lookup chosen by the step's order.
                    if (ListContainsId(dtI.Rows[0]["AUDITITEMMAN"].ToString(), userid) || ListContainsId(dtI.Rows[0]["D_AUDITITEMMAN"].ToString(), userid))
                    {
                        // dtUserGroup starts as an empty table and is replaced only by one of the
                        // order-specific queries below.
                        DataTable dtUserGroup = new DataTable();
                        StringBuilder stb = new StringBuilder();

                        // flowrole is matched against u_account_group.group_name, so it names the
                        // account group whose members may act at this step.
                        string flowrole = dtI.Rows[0]["flowrole"].ToString();

                        // At step order 1 the flowrole members in unit dc are narrowed to accounts
                        // listed as nameid for organization dzzid with dnzwid 1004 in
                        // UN_GHZW_VALUE.
                        if (next == 1)
                        {
                            stb.AppendFormat("select g.account_name id,u.account_fullusername name from u_account_group g  left join u_account u on u.account_name=g.account_name where g.group_name='{0}' and g.account_units='{1}' and  g.account_name in(select nameid id  from UN_GHZW_VALUE t  where dzzid='{2}' and dnzwid='1004')", EscapeSql(flowrole), EscapeSql(dc), EscapeSql(dzzid));
                            dtUserGroup = GetDataSets(stb.ToString()).Tables[0];
                        }
                        // Orders 2 and 3 run the same query: every member of the flowrole group in
                        // unit dc, without the organization filter.
                        if (next == 2)
                        {
                            stb.AppendFormat("select g.account_name id,u.account_fullusername name from u_account_group g   left join u_account u on u.account_name=g.account_name where g.account_units='{0}' and g.group_name='{1}'", EscapeSql(dc), EscapeSql(flowrole));
                            dtUserGroup = GetDataSets(stb.ToString()).Tables[0];
                        }
                        // The order-3 branch repeats the order-2 query text. For any order other
                        // than 1, 2 or 3, no query runs.
                        if (next == 3)
                        {
                            stb.AppendFormat("select g.account_name id,u.account_fullusername name from u_account_group g   left join u_account u on u.account_name=g.account_name where g.account_units='{0}' and g.group_name='{1}'", EscapeSql(dc), EscapeSql(flowrole));
                            dtUserGroup = GetDataSets(stb.ToString()).Tables[0];
                        }

                        // DataTable.Select filters in memory on the id column, which is the
                        // aliased account_name. One matching row enables the button.
                        if (dtUserGroup.Select("id='" + EscapeSql(userid) + "'").Length > 0)
                        {
                            aduitBtn.Enabled = true;
                            aduitBtn.Text = dtI.Rows[0]["ItemName"].ToString();
                            itemid = dtI.Rows[0]["id"].ToString();
                        }

                    }

                }
                else
                {
                    // There is no step row at order next, so the record counts as fully audited
                    // and the button ends disabled.
                    aduitBtn.Enabled = true;
                    aduitBtn.Text = "审核已完成";
                    aduitBtn.Enabled = false;
                }
            }

            // This method adds only five attributes and no manid or departmentid.
            aduitBtn.Attributes.Add("onclick", string.Format("return AssayAudit('{0}'); return false;", aduitTtile));
            aduitBtn.Attributes.Add("itemid", itemid);
            aduitBtn.Attributes.Add("range", range);
            aduitBtn.Attributes.Add("adutiType", adutiType);
            aduitBtn.Attributes.Add("barcode", barcode);

        }
        /// <summary>
        /// 大学生副职流动审核
        /// </summary>
        /// <param name="userid">审核人ID</param>
        /// <param name="dc">单位</param>
        /// <param name="barcode">记录ID</param>
        /// <param name="auditrange">级别</param>
        /// <param name="adutiType">类型</param>
        /// <param name="aduitTtile">标题</param>
        /// <param name="aduitBtn">按钮</param>
        /// <param name="shbmId">被审核人部门ID</param>
        /// <param name="manid">被审核人ID</param>
        public void AuditsLender(string userid, string dc, string barcode, int auditrange, string adutiType, string aduitTtile, Button aduitBtn, string shbmId, string manid)
        {
            string itemid = "";
            string range = auditrange.ToString();
            // The same last-completed-order lookup as the other methods, scoped to the record,
            // level and unit.
            string str = string.Format("select max(a.ITEMORDER) from AUDITRECORD a where a.BARCODE='{0}' and a.states=1 and a.AUDITRANGE={1} and a.account_nuits='{2}'", EscapeSql(barcode), auditrange, EscapeSql(dc));
            DataTable dtIno = GetDataSets(str).Tables[0];

            int order = 0;
            if (dtIno.Rows.Count >= 1 && dtIno.Rows[0][0].ToString() != "")
            {
                order = int.Parse(dtIno.Rows[0][0].ToString());
            }


            string strParms = string.Format("select id from auditprocessset where account_units='{0}' and auditrange={1}", EscapeSql(dc), auditrange);
            dtIno = GetDataSets(strParms).Tables[0];
            if (dtIno.Rows.Count > 0)
            {
                int nextOrder = order + 1;

                // MIN over enabled orders at or above nextOrder gives the next active step; if
                // there is none, next stays 0.
                string strTemp = string.Format("select min(ITEMORDER) from AUDITITEM where  ITEMORDER>='{0}' and isusing=1 and ACCOUNT_UNITS='{1}' and AUDITTYPE={2}", nextOrder, EscapeSql(dc), dtIno.Rows[0]["id"].ToString());
                DataTable dtTTemp = GetDataSets(strTemp).Tables[0];
                int next = 0;
                if (dtTTemp.Rows.Count >= 1 && dtTTemp.Rows[0][0].ToString() != "")
                {
                    next = int.Parse(dtTTemp.Rows[0][0].ToString());
                }

                // This query selects neither flowrole nor isshbm. Permission here depends only on
                // the reviewer lists and the U_RS_BASICINFO lookup below.
                string str2 = string.Format("select  a.audititemman, a.ItemName,a.id,p.AUDITRANGE,a.d_audititemman from AUDITITEM a left join AUDITPROCESSSET  p on a.AUDITTYPE=p.id where    a.ITEMORDER='{0}' and a.AUDITTYPE={1}", next, dtIno.Rows[0]["id"].ToString());
                DataTable dtI = GetDataSets(str2).Tables[0];
                if (dtI.Rows.Count >= 1)
                {
                    // A reviewer in neither list goes to the outer else, which leaves the button
                    // disabled with the no-permission text.
                    if (ListContainsId(dtI.Rows[0]["AUDITITEMMAN"].ToString(), userid) || ListContainsId(dtI.Rows[0]["D_AUDITITEMMAN"].ToString(), userid))
                    {

                        // The query matches man_id against userid, so the extra condition is that
                        // the reviewer has a U_RS_BASICINFO row. Any matching row enables the
                        // button.
                        string str3 = string.Format("select man_id from   U_RS_BASICINFO  where man_id='{1}'", shbmId, EscapeSql(userid));
                        DataTable ttable = GetDataSets(str3).Tables[0];
                        if (ttable.Rows.Count > 0)
                        {
                            aduitBtn.Enabled = true;
                            aduitBtn.Text = dtI.Rows[0]["ItemName"].ToString();
                            itemid = dtI.Rows[0]["id"].ToString();
                        }
                        else
                        {
                            // A listed reviewer without a U_RS_BASICINFO row ends in the same
                            // disabled no-permission state as the outer else.
                            aduitBtn.Enabled = true;
                            aduitBtn.Text = "没有" + dtI.Rows[0]["ItemName"].ToString() + "权限";
                            aduitBtn.Enabled = false;
                        }

                    }
                    else
                    {
                        aduitBtn.Enabled = true;
                        aduitBtn.Text = "没有" + dtI.Rows[0]["ItemName"].ToString() + "权限";
                        aduitBtn.Enabled = false;
                    }

                }
                else
                {
                    // No step row at order next means the audit is treated as finished; the button
                    // is left disabled.
                    aduitBtn.Enabled = true;
                    aduitBtn.Text = "审核已完成";
                    aduitBtn.Enabled = false;
                }
            }

            // Unlike AuditsGHKNBF, this method also adds the manid and departmentid attributes, as
            // ConfigureAuditButtonWithDzzCheck does.
            aduitBtn.Attributes.Add("onclick", string.Format("return AssayAudit('{0}'); return false;", aduitTtile));
            aduitBtn.Attributes.Add("itemid", itemid);
            aduitBtn.Attributes.Add("range", range);
            aduitBtn.Attributes.Add("adutiType", adutiType);
            aduitBtn.Attributes.Add("barcode", barcode);
            aduitBtn.Attributes.Add("manid", manid);
            aduitBtn.Attributes.Add("departmentid", shbmId);
        }
        /// <param name="userid">审核人ID</param>
        /// <param name="dc">单位</param>
        /// <param name="barcode">记录ID</param>
        /// <param name="auditrange">级别</param>
        /// <param name="adutiType">类型</param>
        /// <param name="aduitTtile">标题</param>
        /// <param name="aduitBtn">按钮</param>
        /// <param name="hidStepSHList">审核时流程步骤列表</param>
        /// <param name="hidStepSHcurrent">当前审核步骤</param>
        public void Audits(string userid, string dc, string barcode, int auditrange, string adutiType, string aduitTtile, Button aduitBtn, HiddenField hidStepSHList, HiddenField hidStepSHcurrent)
        {
            string itemid = "";
            string range = auditrange.ToString();
            // The last completed order found here is also written to hidStepSHcurrent at the end.
            string str = string.Format("select max(a.ITEMORDER) from AUDITRECORD a where a.BARCODE='{0}' and a.states=1 and a.AUDITRANGE={1} and a.account_nuits='{2}'", EscapeSql(barcode), auditrange, EscapeSql(dc));
            DataTable dtIno = GetDataSets(str).Tables[0];

            int order = 0;
            if (dtIno.Rows.Count >= 1 && dtIno.Rows[0][0].ToString() != "")
            {
                order = int.Parse(dtIno.Rows[0][0].ToString());
            }


            string strParms = string.Format("select id from auditprocessset where account_units='{0}' and auditrange={1}", EscapeSql(dc), auditrange);
            dtIno = GetDataSets(strParms).Tables[0];

            // stepsh collects the step list for hidStepSHList. It always starts with "[" and is
            // closed after the branches, so it becomes "[ ]" when nothing is appended.
            StringBuilder stepsh = new StringBuilder();
            stepsh.Append("[");

            if (dtIno.Rows.Count > 0)
            {
                int nextOrder = order + 1;

                string strTemp = string.Format("select min(ITEMORDER) from AUDITITEM where  ITEMORDER>='{0}' and isusing=1 and ACCOUNT_UNITS='{1}' and AUDITTYPE={2}", nextOrder, EscapeSql(dc), dtIno.Rows[0]["id"].ToString());
                DataTable dtTTemp = GetDataSets(strTemp).Tables[0];
                int next = 0;
                if (dtTTemp.Rows.Count >= 1 && dtTTemp.Rows[0][0].ToString() != "")
                {
                    next = int.Parse(dtTTemp.Rows[0][0].ToString());
                }

                // This query selects no d_audititemman, flowrole or isshbm. The permission check
                // below can use only the primary reviewer list.
                string str2 = string.Format("select  a.audititemman, a.ItemName,a.id,p.AUDITRANGE from AUDITITEM a left join AUDITPROCESSSET  p on a.AUDITTYPE=p.id where    a.ITEMORDER='{0}' and a.AUDITTYPE={1}", next, dtIno.Rows[0]["id"].ToString());
                DataTable dtI = GetDataSets(str2).Tables[0];
                if (dtI.Rows.Count > 0)
                {
                    // GetAuditData appends to stepsh only when a step row exists at order next.
                    // When the audit is finished or no process set exists, the step list stays "[
                    // ]".
                    GetAuditData(stepsh, dc, barcode, auditrange, dtIno.Rows[0]["id"].ToString());
                    // Only AUDITITEMMAN is checked here, so a reviewer named only as deputy is not
                    // accepted by this method.
                    if (ListContainsId(dtI.Rows[0]["AUDITITEMMAN"].ToString(), userid))
                    {
                        aduitBtn.Enabled = true;
                        aduitBtn.Text = dtI.Rows[0]["ItemName"].ToString();
                        itemid = dtI.Rows[0]["id"].ToString();
                    }
                    else
                    {
                        // The net result is a disabled button with the no-permission text; itemid
                        // stays empty.
                        aduitBtn.Enabled = true;
                        aduitBtn.Text = "没有" + dtI.Rows[0]["ItemName"].ToString() + "权限";
                        aduitBtn.Enabled = false;
                    }


                }
                else
                {
                    // There is no step row at order next, so the audit counts as finished; the
                    // step list is also left as "[ ]" in this case.
                    aduitBtn.Enabled = true;
                    aduitBtn.Text = "审核已完成";
                    aduitBtn.Enabled = false;
                }

            }
            // TrimEnd(',') strips trailing commas left after the last appended entry before " ]"
            // is added; for example "[a,b," becomes "[a,b ]".
            hidStepSHList.Value = stepsh.ToString().TrimEnd(',') + " ]";
            // hidStepSHcurrent holds the last completed order, not the next step. With steps 1 and
            // 2 done it is "2", while the button offers step 3 or later.
            hidStepSHcurrent.Value = order.ToString();
            aduitBtn.Attributes.Add("onclick", string.Format("return AssayAudit('{0}'); return false;", aduitTtile));
            aduitBtn.Attributes.Add("itemid", itemid);
            aduitBtn.Attributes.Add("range", range);
            aduitBtn.Attributes.Add("adutiType", adutiType);
            aduitBtn.Attributes.Add("barcode", barcode);

        }

        /// <summary>
        /// 加载步骤
        /// </summary>
        /// <param name="dc">单位</param>
        /// <param name="barcode">记录ID</param>
        /// <param name="auditrange">级别</param>
        /// <param name="hidStepSHList">审核时流程步骤列表</param>
        /// <param name="hidStepSHcurrent">当前审核步骤</param> 
        public void AuditsSteps(string dc, string barcode, int auditrange, HiddenField hidStepSHList, HiddenField hidStepSHcurrent)
        {

            // Fills only the progress fields, with no reviewer check and no button. The last
            // completed order is read from states=1 records.
            string str = string.Format("select max(a.ITEMORDER) from AUDITRECORD a where a.BARCODE='{0}' and a.states=1 and a.AUDITRANGE={1} and a.account_nuits='{2}'", EscapeSql(barcode), auditrange, EscapeSql(dc));
            DataTable dtIno = GetDataSets(str).Tables[0];

            int order = 0;
            if (dtIno.Rows.Count >= 1 && dtIno.Rows[0][0].ToString() != "")
            {
                order = int.Parse(dtIno.Rows[0][0].ToString());
            }


            string strParms = string.Format("select id from auditprocessset where account_units='{0}' and auditrange={1}", EscapeSql(dc), auditrange);
            // The process id found here is the only thing GetAuditData needs besides the record
            // keys.
            dtIno = GetDataSets(strParms).Tables[0];

            StringBuilder stepsh = new StringBuilder();
            // stepsh always opens with "[" so that the closing " ]" below gives "[ ]" when nothing
            // is appended.
            stepsh.Append("[");

            if (dtIno.Rows.Count > 0)
            {
                // Unlike Audits, GetAuditData is called whenever a process set exists, so a
                // finished audit still gets its step list.
                GetAuditData(stepsh, dc, barcode, auditrange, dtIno.Rows[0]["id"].ToString());
            }
            // With no process set the list field is "[ ]", and the current order is still written.
            hidStepSHList.Value = stepsh.ToString().TrimEnd(',') + " ]";
            hidStepSHcurrent.Value = order.ToString();

        }


        /// <summary>
        /// 加载步骤
        /// </summary>
        /// <param name="dc">单位</param>
        /// <param name="barcode">记录ID</param>
        /// <param name="auditrange">级别</param>
        /// <param name="hidStepSHList">审核时流程步骤列表</param>
        /// <param name="hidStepSHcurrent">当前审核步骤</param>
        /// <param name="shbmid">部门Id</param>
        /// <param name="manid">被审核人ID</param>
        public void AuditsSteps(string dc, string barcode, int auditrange, HiddenField hidStepSHList, HiddenField hidStepSHcurrent, string shbmid, string manid)
        {

            // Same flow as the shorter AuditsSteps overload; shbmid and manid are used only as
            // extra arguments to GetAuditData.
            string str = string.Format("select max(a.ITEMORDER) from AUDITRECORD a where a.BARCODE='{0}' and a.states=1 and a.AUDITRANGE={1} and a.account_nuits='{2}'", EscapeSql(barcode), auditrange, EscapeSql(dc));
            DataTable dtIno = GetDataSets(str).Tables[0];

            int order = 0;
            if (dtIno.Rows.Count >= 1 && dtIno.Rows[0][0].ToString() != "")
            {
                order = int.Parse(dtIno.Rows[0][0].ToString());
            }


            // Only the first matching process id is passed on, as in every method here.
            string strParms = string.Format("select id from auditprocessset where account_units='{0}' and auditrange={1}", EscapeSql(dc), auditrange);
            dtIno = GetDataSets(strParms).Tables[0];

            StringBuilder stepsh = new StringBuilder();
            stepsh.Append("[");

            if (dtIno.Rows.Count > 0)
            {
                // This seven-argument GetAuditData call is the only difference from the shorter
                // overload.
                GetAuditData(stepsh, dc, barcode, auditrange, dtIno.Rows[0]["id"].ToString(), shbmid, manid);
            }
            // Trailing commas are trimmed and " ]" closes the list, so an empty result is "[ ]".
            hidStepSHList.Value = stepsh.ToString().TrimEnd(',') + " ]";
            hidStepSHcurrent.Value = order.ToString();

        }

        /// <summary>
        /// 加载步骤（会议）
        /// </summary>
        /// <param name="dc">单位</param>
        /// <param name="barcode">记录ID</param>
        /// <param name="auditrange">级别</param>
        /// <param name="hidStepSHList">审核时流程步骤列表</param>
        /// <param name="hidStepSHcurrent">当前审核步骤</param>
        /// <param name="shbmid">部门Id</param>
        /// <param name="manid">被审核人ID</param>
        public void AuditsStepsMeet(string dc, string barcode, int auditrange, HiddenField hidStepSHList, HiddenField hidStepSHcurrent, string shbmid, string shr, string manid)
        {

            // Same flow as AuditsSteps, but the list is built by GetAuditDataMeet. shbmid, shr and
            // manid are used only as its arguments.
            string str = string.Format("select max(a.ITEMORDER) from AUDITRECORD a where a.BARCODE='{0}' and a.states=1 and a.AUDITRANGE={1} and a.account_nuits='{2}'", EscapeSql(barcode), auditrange, EscapeSql(dc));
            DataTable dtIno = GetDataSets(str).Tables[0];

            int order = 0;
            if (dtIno.Rows.Count >= 1 && dtIno.Rows[0][0].ToString() != "")
            {
                order = int.Parse(dtIno.Rows[0][0].ToString());
            }


            string strParms = string.Format("select id from auditprocessset where account_units='{0}' and auditrange={1}", EscapeSql(dc), auditrange);
            dtIno = GetDataSets(strParms).Tables[0];

            StringBuilder stepsh = new StringBuilder();
            stepsh.Append("[");

            if (dtIno.Rows.Count > 0)
            {
                // shr is passed between shbmid and manid, in the order GetAuditDataMeet takes
                // them.
                GetAuditDataMeet(stepsh, dc, barcode, auditrange, dtIno.Rows[0]["id"].ToString(), shbmid, shr, manid);
            }
            hidStepSHList.Value = stepsh.ToString().TrimEnd(',') + " ]";
            // The current-step field gets the last completed order whether or not a process set
            // was found.
            hidStepSHcurrent.Value = order.ToString();

        }

        /// <summary>
        /// 加载步骤
        /// </summary>
        /// <param name="dc">单位</param>
        /// <param name="barcode">记录ID</param>
        /// <param name="auditrange">级别</param>
        /// <param name="hidStepSHList">审核时流程步骤列表</param>
        /// <param name="hidStepSHcurrent">当前审核步骤</param>
        /// <param name="shbmid">部门Id</param>
        /// <param name="manid">被审核人ID</param>
        public void AuditsStepsByKQ(string dc, string barcode, int auditrange, HiddenField hidStepSHList, HiddenField hidStepSHcurrent, string shbmid, string manid)
        {

            // Same flow as AuditsSteps, with the list built by GetAuditDataByKQ from the process
            // id, shbmid and manid.
            string str = string.Format("select max(a.ITEMORDER) from AUDITRECORD a where a.BARCODE='{0}' and a.states=1 and a.AUDITRANGE={1} and a.account_nuits='{2}'", EscapeSql(barcode), auditrange, EscapeSql(dc));
            DataTable dtIno = GetDataSets(str).Tables[0];

            int order = 0;
            if (dtIno.Rows.Count >= 1 && dtIno.Rows[0][0].ToString() != "")
            {
                order = int.Parse(dtIno.Rows[0][0].ToString());
            }


            string strParms = string.Format("select id from auditprocessset where account_units='{0}' and auditrange={1}", EscapeSql(dc), auditrange);
            dtIno = GetDataSets(strParms).Tables[0];

            StringBuilder stepsh = new StringBuilder();
            stepsh.Append("[");

            if (dtIno.Rows.Count > 0)
            {
                // When no process set exists this call is skipped and the list stays "[ ]".
                GetAuditDataByKQ(stepsh, dc, barcode, auditrange, dtIno.Rows[0]["id"].ToString(), shbmid, manid);
            }
            hidStepSHList.Value = stepsh.ToString().TrimEnd(',') + " ]";
            hidStepSHcurrent.Value = order.ToString();

        }

        /// <summary>
        /// 加载步骤根据定级任职岗位（职业）类编码
        /// </summary>
        /// <param name="dc">单位</param>
        /// <param name="barcode">记录ID</param>
        /// <param name="auditrange">级别</param>
        /// <param name="hidStepSHList">审核时流程步骤列表</param>
        /// <param name="hidStepSHcurrent">当前审核步骤</param>
        /// <param name="shbmid">部门Id</param>
        /// <param name="manid">被审核人ID</param>
        /// <param name="shghzzbm">适应岗位分类编码</param> 
        /// <param name="shdzzbm">适应岗位编码</param>
        public void AuditsStepsByPYPX(string dc, string barcode, int auditrange, HiddenField hidStepSHList, HiddenField hidStepSHcurrent, string shbmid, string shghzzbm, string shdzzbm, string manid)
        {

            // Same flow as AuditsSteps, with the list built by GetAuditDataByGHPYPX, which also
            // receives shghzzbm and shdzzbm.
            string str = string.Format("select max(a.ITEMORDER) from AUDITRECORD a where a.BARCODE='{0}' and a.states=1 and a.AUDITRANGE={1} and a.account_nuits='{2}'", EscapeSql(barcode), auditrange, EscapeSql(dc));
            DataTable dtIno = GetDataSets(str).Tables[0];

            int order = 0;
            if (dtIno.Rows.Count >= 1 && dtIno.Rows[0][0].ToString() != "")
            {
                order = int.Parse(dtIno.Rows[0][0].ToString());
            }


            string strParms = string.Format("select id from auditprocessset where account_units='{0}' and auditrange={1}", EscapeSql(dc), auditrange);
            dtIno = GetDataSets(strParms).Tables[0];

            StringBuilder stepsh = new StringBuilder();
            stepsh.Append("[");

            if (dtIno.Rows.Count > 0)
            {
                // The three codes shbmid, shghzzbm and shdzzbm are passed through unchanged,
                // together with manid.
                GetAuditDataByGHPYPX(stepsh, dc, barcode, auditrange, dtIno.Rows[0]["id"].ToString(), shbmid, shghzzbm, shdzzbm, manid);
            }
            hidStepSHList.Value = stepsh.ToString().TrimEnd(',') + " ]";
            hidStepSHcurrent.Value = order.ToString();

        }



        /// <summary>
        /// 调剂大学生
        /// </summary>
        /// <param name="dc">单位</param>
        /// <param name="barcode">记录ID</param>
        /// <param name="auditrange">级别</param>
        /// <param name="hidStepSHList">审核时流程步骤列表</param>
        /// <param name="hidStepSHcurrent">当前审核步骤</param>
        /// <param name="shbmid">部门Id</param>
        /// <param name="manid">被审核人ID</param>
        /// <param name="shghzzbm">适应岗位分类编码</param> 
        /// <param name="shdzzbm">适应岗位编码</param>
        public void LoadAuditStepsByPartyRecord(string dc, string barcode, int auditrange, HiddenField hidStepSHList, HiddenField hidStepSHcurrent, string shbmid, string shghzzbm, string shdzzbm, string manid)
        {

            // Same flow as AuditsStepsByPYPX, but the list is built by GetAuditDataByDJZBSJ with
            // the same pass-through arguments.
            string str = string.Format("select max(a.ITEMORDER) from AUDITRECORD a where a.BARCODE='{0}' and a.states=1 and a.AUDITRANGE={1} and a.account_nuits='{2}'", EscapeSql(barcode), auditrange, EscapeSql(dc));
            DataTable dtIno = GetDataSets(str).Tables[0];

            int order = 0;
            if (dtIno.Rows.Count >= 1 && dtIno.Rows[0][0].ToString() != "")
            {
                order = int.Parse(dtIno.Rows[0][0].ToString());
            }


            string strParms = string.Format("select id from auditprocessset where account_units='{0}' and auditrange={1}", EscapeSql(dc), auditrange);
            dtIno = GetDataSets(strParms).Tables[0];

            StringBuilder stepsh = new StringBuilder();
            stepsh.Append("[");

            if (dtIno.Rows.Count > 0)
            {
                // Only the first process id for unit dc and this level is used.
                GetAuditDataByDJZBSJ(stepsh, dc, barcode, auditrange, dtIno.Rows[0]["id"].ToString(), shbmid, shghzzbm, shdzzbm, manid);
            }
            hidStepSHList.Value = stepsh.ToString().TrimEnd(',') + " ]";
            hidStepSHcurrent.Value = order.ToString();

        }

        /// <summary>
        /// 引进人才考核备服
        /// </summary>
        /// <param name="dc">单位</param>
        /// <param name="barcode">记录ID</param>
        /// <param name="auditrange">级别</param>
        /// <param name="hidStepSHList">审核时流程步骤列表</param>
        /// <param name="hidStepSHcurrent">当前审核步骤</param>
        /// <param name="dzzid">组织ID</param>
        public void AuditsStepsByKNBF(string dc, string barcode, int auditrange, HiddenField hidStepSHList, HiddenField hidStepSHcurrent, string dzzid)
        {

            // Same flow as AuditsSteps, with the list built by GetAuditDataByGHKNBF from the
            // process id and the organization id dzzid. It pairs with the AuditsGHKNBF button
            // method.
            string str = string.Format("select max(a.ITEMORDER) from AUDITRECORD a where a.BARCODE='{0}' and a.states=1 and a.AUDITRANGE={1} and a.account_nuits='{2}'", EscapeSql(barcode), auditrange, EscapeSql(dc));
            DataTable dtIno = GetDataSets(str).Tables[0];

            int order = 0;
            if (dtIno.Rows.Count >= 1 && dtIno.Rows[0][0].ToString() != "")
            {
                order = int.Parse(dtIno.Rows[0][0].ToString());
            }


            string strParms = string.Format("select id from auditprocessset where account_units='{0}' and auditrange={1}", EscapeSql(dc), auditrange);
            dtIno = GetDataSets(strParms).Tables[0];

            StringBuilder stepsh = new StringBuilder();
            stepsh.Append("[");

            if (dtIno.Rows.Count > 0)
            {
                // dzzid is the same organization id that AuditsGHKNBF uses to filter order-1
                // reviewers.
                GetAuditDataByGHKNBF(stepsh, dc, barcode, auditrange, dtIno.Rows[0]["id"].ToString(), dzzid);
            }
            hidStepSHList.Value = stepsh.ToString().TrimEnd(',') + " ]";
            hidStepSHcurrent.Value = order.ToString();

        }

        /// <summary>
        /// 加载步骤
        /// </summary>
        /// <param name="dc">单位</param>
        /// <param name="barcode">记录ID</param>
        /// <param name="auditrange">级别</param>
        /// <param name="hidStepSHList">审核时流程步骤列表</param>
        /// <param name="hidStepSHcurrent">当前审核步骤</param>
        /// <param name="shbmid">部门Id</param>
        /// <param name="manid">被审核人ID</param>
        public void AuditsStepsByTravel(string dc, string barcode, int auditrange, HiddenField hidStepSHList, HiddenField hidStepSHcurrent, string shbmid, string manid)
        {

            // Same flow as AuditsSteps, with the list built by GetAuditDataByTravel from the
            // process id, shbmid and manid.
            string str = string.Format("select max(a.ITEMORDER) from AUDITRECORD a where a.BARCODE='{0}' and a.states=1 and a.AUDITRANGE={1} and a.account_nuits='{2}'", EscapeSql(barcode), auditrange, EscapeSql(dc));
            DataTable dtIno = GetDataSets(str).Tables[0];

            int order = 0;
            if (dtIno.Rows.Count >= 1 && dtIno.Rows[0][0].ToString() != "")
            {
                order = int.Parse(dtIno.Rows[0][0].ToString());
            }


            string strParms = string.Format("select id from auditprocessset where account_units='{0}' and auditrange={1}", EscapeSql(dc), auditrange);
            dtIno = GetDataSets(strParms).Tables[0];

            StringBuilder stepsh = new StringBuilder();
            stepsh.Append("[");

            if (dtIno.Rows.Count > 0)
            {
                // When no process set matches, this call is skipped and the list stays "[ ]".
                GetAuditDataByTravel(stepsh, dc, barcode, auditrange, dtIno.Rows[0]["id"].ToString(), shbmid, manid);
            }
            hidStepSHList.Value = stepsh.ToString().TrimEnd(',') + " ]";
            hidStepSHcurrent.Value = order.ToString();

        }


        /// <summary>
        /// 加载步骤
        /// </summary>
        /// <param name="dc">单位</param>
        /// <param name="barcode">记录ID</param>
        /// <param name="auditrange">级别</param>
        /// <param name="hidStepSHList">审核时流程步骤列表</param>
        /// <param name="hidStepSHcurrent">当前审核步骤</param>
        /// <param name="shbmid">部门Id</param>
        /// <param name="shuserid">审核人ID</param>
        public void AuditsStepsLender(string dc, string barcode, int auditrange, HiddenField hidStepSHList, HiddenField hidStepSHcurrent, string shbmid, string shuserid)
        {

            // Same flow as AuditsSteps, with the list built by GetAuditDataLender. Its last
            // argument is the reviewer id shuserid rather than a reviewed person's id.
            string str = string.Format("select max(a.ITEMORDER) from AUDITRECORD a where a.BARCODE='{0}' and a.states=1 and a.AUDITRANGE={1} and a.account_nuits='{2}'", EscapeSql(barcode), auditrange, EscapeSql(dc));
            DataTable dtIno = GetDataSets(str).Tables[0];

            int order = 0;
            if (dtIno.Rows.Count >= 1 && dtIno.Rows[0][0].ToString() != "")
            {
                order = int.Parse(dtIno.Rows[0][0].ToString());
            }


            string strParms = string.Format("select id from auditprocessset where account_units='{0}' and auditrange={1}", EscapeSql(dc), auditrange);
            dtIno = GetDataSets(strParms).Tables[0];

            StringBuilder stepsh = new StringBuilder();
            stepsh.Append("[");

            if (dtIno.Rows.Count > 0)
            {
                // shbmid and shuserid are passed through unchanged after the process id.
                GetAuditDataLender(stepsh, dc, barcode, auditrange, dtIno.Rows[0]["id"].ToString(), shbmid, shuserid);
            }
            hidStepSHList.Value = stepsh.ToString().TrimEnd(',') + " ]";
            // As in every step-list method, the current field is the last completed order, "0"
            // when nothing is completed yet.
            hidStepSHcurrent.Value = order.ToString();

        }
    }
}
