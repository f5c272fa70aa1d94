/*
 * Builds audit-flow step text and answers audit-permission questions for a document identified by
 * barcode, audit range and unit code. The GetAuditData methods read the active AUDITITEM steps for
 * a unit and audit type in item order. They match each step to an approved AUDITRECORD row by item
 * order and append one fragment per step to a StringBuilder the caller passes in. AuditPower and
 * AuditsOLD take the highest approved item order, find the next active step and check whether the
 * user is listed on it. The remaining members look up approvers, group membership and SMS
 * recipients, and format decimal strings; several of them assign the shared ConStr before
 * querying.
 */
using System;
using System.Text;
using System.Web.UI.WebControls;
using System.Data;
using System.Web;

namespace GARTALIN
{
    public partial class AuditBusinessLogic
    {
        #region 通过勾深款审核级别
        /// <summary>
        /// Appends one fragment per active step of type audid in unit dc. A step with an approved
        /// record shows that reviewer's name. Otherwise the candidates come from a group query
        /// chosen by the step's order (1, 2 or 3). A candidate is kept only when its account id
        /// appears in the step's audititemman list. For any other order, dtyuan keeps the rows of
        /// the last query that ran, or stays the empty initial table.
        /// </summary>
        private void GetAuditDataByGHKNBF(StringBuilder strJson, string dc, string barcode, int auditrange, string audid, string dzzid)
        {
            // itemorder is aliased as sorts so both tables can be matched on the same column. The
            // empty shr and shrsh columns give the loop somewhere to write the computed names back
            // into each row.
            string sql = string.Format(@"select itemorder,itemname,audititemman,itemorder as sorts,'' shr,'' shrsh,isshbm,flowrole,isshbm from AUDITITEM where  isusing=1 and ACCOUNT_UNITS='{0}' and AUDITTYPE='{1}' order by ITEMORDER asc", EscapeSql(dc), EscapeSql(audid));
            DataTable dt = GetDataSets(sql).Tables[0];

            // Loads only approved (states=1) records for this barcode, range and unit. Their item
            // order is aliased as sorts so that dt1.Select can find the record for a step.
            string sql1 = string.Format(@"select a.AUDITTIME,b.ITEMNAME,t.name,'' as name2, a.auditopinion,a.states,a.itemorder as sorts from AUDITRECORD a left join AUDITITEM b on b.id=a.ITEMID left join U_RS_BASICINFO t on t.man_id=a.REVIEWER  where states=1 and a.barcode='{0}' and a.AUDITRANGE={1} and a.account_nuits='{2}' ", EscapeSql(barcode), auditrange, EscapeSql(dc));
            DataTable dt1 = GetDataSets(sql1).Tables[0];

            string[] userStr;

            StringBuilder sb;
            string ReceiveMan = "";
            int sorts = 0;
            DataTable dtyuan = new DataTable();
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // sorts later decides which candidate query runs. Convert.ToInt32 throws if
                    // itemorder holds non-numeric text.
                    sorts = Convert.ToInt32(dr["itemorder"].ToString());
                    sb = new StringBuilder();
                    strJson.Append("{");
                    // When several approved records share the same order, only the first returned
                    // is used.
                    DataRow[] drs = dt1.Select(string.Format("sorts= {0} ", Convert.ToInt32(dr["sorts"].ToString())));
                    if (drs.Length > 0)
                    {
                        dr["shrsh"] = drs[0]["name"].ToString();
                        sb.AppendFormat("{0},", dr["shrsh"].ToString());
                    }

                    // sb stays empty only when no approved record matched. Even an empty reviewer
                    // name leaves a comma behind, so it still counts as approved.
                    if (sb.Length == 0)
                    {

                        // For example, "u1;u2;" splits into "u1", "u2" and "", so ReceiveMan
                        // becomes "u1;u2;;". That string is what ListContainsId checks later.
                        userStr = dr["audititemman"].ToString().Split(';');
                        sb = new StringBuilder();
                        ReceiveMan = "";
                        foreach (string user in userStr)
                        {
                            sb.AppendFormat("'{0}',", user);
                            ReceiveMan += user + ";";
                        }
                        string flowrole = dr["flowrole"].ToString();
                        string isshbm = dr["isshbm"].ToString();

                        StringBuilder sbUser = new StringBuilder();
                        // Order 1 also limits the group to accounts listed in UN_GHZW_VALUE for
                        // dzzid with dnzwid '1004'. Orders 2 and 3 run the same group query
                        // without that limit.
                        if (sorts == 1)
                        {
                            sbUser.AppendFormat(@"select g.account_name id,u.account_fullusername name from u_account_group g  left join u_account u on u.account_name=g.account_name where g.group_name='{0}' and g.account_units='{1}' and  g.account_name in(select nameid id  from UN_GHZW_VALUE t  where dzzid='{2}' and dnzwid='1004')", EscapeSql(flowrole), EscapeSql(dc), EscapeSql(dzzid));
                            dtyuan = GetDataSets(sbUser.ToString()).Tables[0];
                        }
                        if (sorts == 2)
                        {
                            sbUser.AppendFormat(@"select g.account_name id,u.account_fullusername name from u_account_group g   left join u_account u on u.account_name=g.account_name where g.account_units='{0}' and g.group_name='{1}'", EscapeSql(dc), EscapeSql(flowrole));
                            dtyuan = GetDataSets(sbUser.ToString()).Tables[0];
                        }
                        if (sorts == 3)
                        {
                            sbUser.AppendFormat(@"select g.account_name id,u.account_fullusername name from u_account_group g   left join u_account u on u.account_name=g.account_name where g.account_units='{0}' and g.group_name='{1}'", EscapeSql(dc), EscapeSql(flowrole));
                            dtyuan = GetDataSets(sbUser.ToString()).Tables[0];
                        }
                        // Starts a fresh list, so only names that pass the check below reach
                        // StepUser.
                        sb = new StringBuilder();
                        foreach (DataRow dr2 in dtyuan.Rows)
                        {
                            // The names shown are the members of the role group whose ids also
                            // appear in the step's configured user list.
                            if (ListContainsId(ReceiveMan, dr2["id"].ToString()))
                            {
                                sb.AppendFormat("{0},", dr2["name"].ToString());
                            }
                        }
                    }

                    dr["shr"] = sb.ToString().TrimEnd(',');
                    // Produces text such as {StepNum:2,StepText:"...",StepUser:"A,B" }, with
                    // unquoted keys. The next line adds a trailing comma after every step, the
                    // last one included.
                    strJson.AppendFormat("StepNum:{0},StepText:\"{1}\",StepUser:\"{2}\"", new string[] { dr["itemorder"].ToString(), dr["itemname"].ToString(), dr["shr"].ToString() });
                    strJson.Append(" },");
                }
            }
        }
        #endregion

        #region 出差费审核
        /// <summary>
        /// Works like the method above, but a step with no approved record resolves its approvers
        /// by isshbm. With "1", the database function GetOtherSHRByUserid is tried first; if it
        /// returns nothing, the department chain is walked upward from shbmid. With "2", one
        /// specific flowrole goes through GetSHRByFlow, and any other flowrole lists every
        /// configured user.
        /// </summary>
        private void GetAuditDataByTravel(StringBuilder strJson, string dc, string barcode, int auditrange, string audid, string shbmid, string manid)
        {
            string sql = string.Format(@"select itemorder,itemname,audititemman,itemorder as sorts,'' shr,'' shrsh,isshbm,flowrole from AUDITITEM where  isusing=1 and ACCOUNT_UNITS='{0}' and AUDITTYPE='{1}' order by ITEMORDER asc", EscapeSql(dc), EscapeSql(audid));
            DataTable dt = GetDataSets(sql).Tables[0];

            string sql1 = string.Format(@"select a.AUDITTIME,b.ITEMNAME,t.name,'' as name2, a.auditopinion,a.states,a.itemorder as sorts from AUDITRECORD a left join AUDITITEM b on b.id=a.ITEMID left join U_RS_BASICINFO t on t.man_id=a.REVIEWER  where states=1 and a.barcode='{0}' and a.AUDITRANGE={1} and a.account_nuits='{2}' ", EscapeSql(barcode), auditrange, EscapeSql(dc));
            DataTable dt1 = GetDataSets(sql1).Tables[0];

            string[] userStr;

            StringBuilder sb, sb2;
            DataTable dtyuan = null;
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    sb = new StringBuilder();
                    strJson.Append("{");
                    // An approved record with the same order as the step fills sb with the
                    // reviewer name, and the lookup below is skipped.
                    DataRow[] drs = dt1.Select(string.Format("sorts= {0} ", Convert.ToInt32(dr["sorts"].ToString())));
                    if (drs.Length > 0)
                    {
                        dr["shrsh"] = drs[0]["name"].ToString();
                        sb.AppendFormat("{0},", dr["shrsh"].ToString());
                    }

                    if (sb.Length == 0)
                    {

                        // sb collects the raw ids in quotes and sb2 the escaped ids, for use in IN
                        // lists. If no later branch replaces sb, StepUser shows these quoted ids,
                        // e.g. 'u1','u2'.
                        userStr = dr["audititemman"].ToString().Split(';');
                        sb = new StringBuilder();
                        sb2 = new StringBuilder();
                        foreach (string user in userStr)
                        {
                            sb.AppendFormat("'{0}',", user);
                            sb2.AppendFormat("'{0}',", EscapeSql(user));
                        }
                        string isshbm = dr["isshbm"].ToString();
                        if (isshbm == "1")//部门主管
                        {
                            string shbmids = "";
                            string flowrole = dr["flowrole"].ToString();
                            // The function is called through dual with manid and flowrole. A
                            // non-empty result is treated as one man_id and takes precedence over
                            // the department search.
                            string sbsql = string.Format("select GetOtherSHRByUserid('{0}','{1}') from dual", EscapeSql(manid), EscapeSql(flowrole));
                            dtyuan = GetDataSets(sbsql).Tables[0];
                            if (dtyuan.Rows.Count > 0 && !string.IsNullOrEmpty(dtyuan.Rows[0][0].ToString()))
                            {
                                // sb is reset before the name lookup. If that man_id has no
                                // U_RS_BASICINFO row, StepUser ends up empty.
                                sb = new StringBuilder();
                                string otherSHR = "";
                                otherSHR = dtyuan.Rows[0][0].ToString();
                                DataTable dtName = this.GetDataSets(string.Format(@"select a.name   from U_RS_BASICINFO a where a.man_id='{0}' ", EscapeSql(otherSHR))).Tables[0];
                                if (dtName.Rows.Count > 0)
                                {
                                    sb = new StringBuilder();
                                    foreach (DataRow drname in dtName.Rows)
                                    {
                                        sb.AppendFormat("{0},", drname[0].ToString());
                                    }

                                }
                            }
                            else
                            {
                                // START WITH ... CONNECT BY PRIOR dept_classno=department_code
                                // walks from shbmid up through each parent department. So the
                                // first row is shbmid itself and later rows are its ancestors.
                                sbsql = string.Format("SELECT department_code,dept_classno FROM U_RS_DEPARTMENT START WITH department_code ='{0}' CONNECT BY PRIOR  dept_classno=department_code", EscapeSql(shbmid));
                                DataTable dtShbmids = this.GetDataSets(sbsql).Tables[0];
                                if (dtShbmids.Rows.Count > 0)
                                {
                                    // Stops at the nearest department that holds any configured
                                    // user. For example, with D3 under D2 under D1 and users only
                                    // in D2 and D1, only the D2 names are shown. If no department
                                    // matches, sb keeps the quoted ids.
                                    for (int shbmidsI = 0; shbmidsI < dtShbmids.Rows.Count; shbmidsI++)
                                    {
                                        shbmids = dtShbmids.Rows[shbmidsI]["department_code"].ToString();
                                        sbsql = string.Format(@"select a.name   from U_RS_BASICINFO a where a.man_id in ({0}) and a.department_code = '{1}'", sb2.ToString().TrimEnd(','), EscapeSql(shbmids));
                                        dtyuan = GetDataSets(sbsql).Tables[0];
                                        if (dtyuan.Rows.Count > 0)
                                        {
                                            sb = new StringBuilder();
                                            foreach (DataRow dr2 in dtyuan.Rows)
                                            {
                                                sb.AppendFormat("{0},", dr2[0].ToString());
                                            }

                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else if (isshbm == "2")
                        {
                            // Only this one flowrole value goes through GetSHRByFlow; every other
                            // isshbm "2" step lists the configured users directly.
                            if (dr["flowrole"].ToString() == "厂领导审批")
                            {
                                //获取当前部门领导的上级
                                sb = new StringBuilder();
                                string sbsql = string.Format("select GetSHRByFlow('{0}','{1}') from dual", EscapeSql(manid), EscapeSql(dr["flowrole"].ToString()));
                                dtyuan = GetDataSets(sbsql).Tables[0];
                                if (dtyuan.Rows.Count > 0)
                                {
                                    string SecManid = dtyuan.Rows[0][0].ToString();
                                    // A result such as "M01;" becomes "M01" before
                                    // GetUserNameByID. If that lookup returns no row, the raw id
                                    // itself is shown.
                                    string name = SecManid.TrimEnd(';');
                                    sbsql = string.Format("select GetUserNameByID('{0}') from dual", EscapeSql(name));
                                    dtyuan = GetDataSets(sbsql).Tables[0];
                                    if (dtyuan.Rows.Count > 0)
                                    {
                                        name = dtyuan.Rows[0][0].ToString();
                                    }
                                    sb.AppendFormat("{0},", name);
                                }
                                
                            }
                            else
                            {
                                StringBuilder sbUser = new StringBuilder();
                                // The IN list is sb2 with its trailing comma removed, e.g.
                                // 'u1','u2'.
                                sbUser.AppendFormat(@"select a.name   from U_RS_BASICINFO a where a.man_id in ({0}) ", sb2.ToString().TrimEnd(','));
                                dtyuan = GetDataSets(sbUser.ToString()).Tables[0];
                                sb = new StringBuilder();
                                foreach (DataRow dr2 in dtyuan.Rows)
                                {
                                    sb.AppendFormat("{0},", dr2[0].ToString());
                                }
                            }
                        }

                    }

                    dr["shr"] = sb.ToString().TrimEnd(',');
                    strJson.AppendFormat("StepNum:{0},StepText:\"{1}\",StepUser:\"{2}\"", new string[] { dr["itemorder"].ToString(), dr["itemname"].ToString(), dr["shr"].ToString() });
                    strJson.Append(" },");
                }
            }
        }
        #endregion

        #region 借款单审核
        /// <summary>
        /// Builds the same per-step fragments for a third kind of audit flow. Steps with no
        /// approved record list the names of the configured users. With isshbm "1" the list is
        /// limited to departments sharing the first two characters of shbmid. With isshbm "2" there
        /// is no department limit.
        /// </summary>
        private void GetAuditDataLender(StringBuilder strJson, string dc, string barcode, int auditrange, string audid, string shbmid, string shuserid)
        {
            string sql = string.Format(@"select itemorder,itemname,audititemman,itemorder as sorts,'' shr,'' shrsh,isshbm from AUDITITEM where  isusing=1 and ACCOUNT_UNITS='{0}' and AUDITTYPE='{1}' order by ITEMORDER asc", EscapeSql(dc), EscapeSql(audid));
            DataTable dt = GetDataSets(sql).Tables[0];

            string sql1 = string.Format(@"select a.AUDITTIME,b.ITEMNAME,t.name,'' as name2, a.auditopinion,a.states,a.itemorder as sorts from AUDITRECORD a left join AUDITITEM b on b.id=a.ITEMID left join U_RS_BASICINFO t on t.man_id=a.REVIEWER  where states=1 and a.barcode='{0}' and a.AUDITRANGE={1} and a.account_nuits='{2}' ", EscapeSql(barcode), auditrange, EscapeSql(dc));
            DataTable dt1 = GetDataSets(sql1).Tables[0];

            string[] userStr;

            StringBuilder sb;
            DataTable dtyuan = null;
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    sb = new StringBuilder();
                    strJson.Append("{");
                    DataRow[] drs = dt1.Select(string.Format("sorts= {0} ", Convert.ToInt32(dr["sorts"].ToString())));
                    if (drs.Length > 0)
                    {
                        dr["shrsh"] = drs[0]["name"].ToString();
                        sb.AppendFormat("{0},", dr["shrsh"].ToString());
                    }

                    if (sb.Length == 0)
                    {

                        userStr = dr["audititemman"].ToString().Split(';');
                        sb = new StringBuilder();
                        foreach (string user in userStr)
                        {
                            // Here sb itself holds the escaped, quoted ids and becomes the IN list
                            // below.
                            sb.AppendFormat("'{0}',", EscapeSql(user));
                        }
                        string isshbm = dr["isshbm"].ToString();
                        // Starting from an empty table means any isshbm other than "1" or "2"
                        // gives an empty StepUser.
                        dtyuan = new DataTable();
                        if (isshbm == "1")
                        {
                            StringBuilder sbUser = new StringBuilder();
                            // shbmid must be at least two characters long, or Substring throws
                            // ArgumentOutOfRangeException. For example, "0103" gives
                            // department_code like '01%'.
                            sbUser.AppendFormat(@"select a.name,a.man_id   from U_RS_BASICINFO a where a.man_id in ({0}) and (a.department_code like '{1}%' ) ", sb.ToString().TrimEnd(','), EscapeSql(shbmid.Substring(0, 2)));
                            dtyuan = GetDataSets(sbUser.ToString()).Tables[0];
                        }
                        else if (isshbm == "2")
                        {
                            StringBuilder sbUser = new StringBuilder();
                            sbUser.AppendFormat(@"select a.name,a.man_id   from U_RS_BASICINFO a where a.man_id in ({0})", sb.ToString().TrimEnd(','));
                            dtyuan = GetDataSets(sbUser.ToString()).Tables[0];
                        }
                        // Each name is appended followed by a comma. A name equal to the row's
                        // shrsh value is wrapped in the green em marker, written with 《 》
                        // characters.
                        sb = new StringBuilder();
                        foreach (DataRow dr2 in dtyuan.Rows)
                        {
                            if (dr["shrsh"].ToString() == dr2[0].ToString())
                            {
                                sb.AppendFormat(" 《em style='color:green;'》{0}《/em》,", dr2[0].ToString());
                            }
                            else
                            {
                                sb.AppendFormat("{0},", dr2[0].ToString());
                            }
                        }
                    }

                    dr["shr"] = sb.ToString().TrimEnd(',');
                    strJson.AppendFormat("StepNum:{0},StepText:\"{1}\",StepUser:\"{2}\"", new string[] { dr["itemorder"].ToString(), dr["itemname"].ToString(), dr["shr"].ToString() });
                    strJson.Append(" },");
                }
            }
        }
        #endregion

        #region 审核流程历史
        /// <summary>
        /// Appends only the step number and step name for each active step of audid in dc, with no
        /// approver information and no lookup of records.
        /// </summary>
        private void GetAuditData(StringBuilder strJson, string dc, string audid)
        {
            string sql = string.Format(@"select itemorder,itemname from AUDITITEM where  isusing=1 and ACCOUNT_UNITS='{0}' and AUDITTYPE='{1}' order by ITEMORDER asc", EscapeSql(dc), EscapeSql(audid));
            DataTable dt = GetDataSets(sql).Tables[0];
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    strJson.Append("{");
                    strJson.AppendFormat("StepNum:{0},StepText:\"{1}\"", new string[] { dr["itemorder"].ToString(), dr["itemname"].ToString() });
                    strJson.Append(" },");
                }
            }
        }
        #endregion

        #region 获取一级单位
        /// <summary>
        /// Walks up the department chain from department_code and returns the code of the ancestor
        /// that has no parent. For example, D3 → D2 → D1, where D1 has a null dept_classno, returns
        /// "D1". Returns "" when department_code is not found.
        /// </summary>
        public string GetFDepartment_Code(string department_code)
        {
            string str = "";
            StringBuilder strbuilder = new StringBuilder();
            strbuilder.AppendFormat("select department_code from (SELECT department_code,dept_classno FROM U_RS_DEPARTMENT START WITH department_code ='{0}' CONNECT BY PRIOR  dept_classno=department_code ) where dept_classno is null", EscapeSql(department_code));
            DataTable dt = GetDataSets(strbuilder.ToString()).Tables[0];
            if (dt.Rows.Count > 0)
            {
                str = dt.Rows[0]["department_code"].ToString();
            }

            return str;
        }
        #endregion

        #region 判断是否有审核权限
        /// <summary>
        /// Sets the shared ConStr, then sets the button and hidden fields according to the user's
        /// right to approve the next step. The process set here is looked up with auditrange 10,
        /// while the approved-record query uses the auditrange argument. If no process set is
        /// found, the controls are left unchanged.
        /// </summary>
        private void AuditsOLD(string conStr, string userid, string dc, string barcode, int auditrange, Button aduitBtn, HiddenField hiditemid, HiddenField hidrange)
        {
            ConStr = conStr;

            // max() returns one row even when nothing is approved; its null value reads as an
            // empty string, so Itemorder stays 0.
            string Sqlmax = string.Format("select max(a.ITEMORDER) from AUDITRECORD a where a.BARCODE='{0}' and a.states=1 and a.AUDITRANGE={1} and a.account_nuits='{2}'", EscapeSql(barcode), auditrange, EscapeSql(dc));
            DataSet dsMax = GetDataSets(Sqlmax);
            int Itemorder = 0;
            if (dsMax.Tables[0].Rows.Count >= 1 && dsMax.Tables[0].Rows[0][0].ToString() != "")
                Itemorder = int.Parse(dsMax.Tables[0].Rows[0][0].ToString());

            string SqlProcessSet = "select * from auditprocessset where account_units='" + EscapeSql(dc) + "' and auditrange=10";
            DataSet dsProcessSet = GetDataSets(SqlProcessSet);
            if (dsProcessSet.Tables[0].Rows.Count > 0)
            {
                //'找到下一个应该审核的内容
                int NextIorder;
                NextIorder = Itemorder + 1;
                // Taking min over orders >= next skips gaps. For example, with max approved 2 and
                // active orders 1, 2 and 4, the next is 3 and min gives 4. When no step remains,
                // min is null and Iorder stays 0.
                string SqlAuditSet = "select min(ITEMORDER) from AUDITITEM where  ITEMORDER>=" + NextIorder + " and isusing=1 and ACCOUNT_UNITS='" + EscapeSql(dc) + "' and AUDITTYPE=" + dsProcessSet.Tables[0].Rows[0]["id"].ToString();
                DataSet dsAuditSet = GetDataSets(SqlAuditSet);
                int Iorder = 0;
                if (dsAuditSet.Tables[0].Rows.Count >= 1 && dsAuditSet.Tables[0].Rows[0][0].ToString() != "")
                    Iorder = int.Parse(dsAuditSet.Tables[0].Rows[0][0].ToString());
                // Iorder 0 normally matches no item, which leads to the completed branch below.
                string sqlget = "select a.*,p.AUDITRANGE from AUDITITEM a left join AUDITPROCESSSET  p on a.AUDITTYPE=p.id where    a.ITEMORDER=" + Iorder + " and a.AUDITTYPE=" + dsProcessSet.Tables[0].Rows[0]["id"].ToString() + " ";
                DataSet dsget = GetDataSets(sqlget);

                if (dsget.Tables[0].Rows.Count >= 1)
                {
                    // On success, the button shows the step name and stays enabled. hiditemid
                    // receives the item id and hidrange the process range the page needs to record
                    // the approval.
                    if (ListContainsId(dsget.Tables[0].Rows[0]["AUDITITEMMAN"].ToString(), userid))
                    {
                        aduitBtn.Enabled = true;
                        aduitBtn.Text = dsget.Tables[0].Rows[0]["ItemName"].ToString();
                        hiditemid.Value = dsget.Tables[0].Rows[0]["id"].ToString();
                        hidrange.Value = dsget.Tables[0].Rows[0]["AUDITRANGE"].ToString();
                        return;
                    }
                    // The button ends up disabled, labelled as lacking permission for this step.
                    aduitBtn.Enabled = true;
                    aduitBtn.Text = "没有" + dsget.Tables[0].Rows[0]["ItemName"].ToString() + "权限";
                    aduitBtn.Enabled = false;

                }
                else
                {
                    // No step remains after the highest approved order, so the button is disabled
                    // and labelled as completed.
                    aduitBtn.Enabled = true;
                    aduitBtn.Text = "审核已完成";
                    aduitBtn.Enabled = false;
                }
            }
        }

        /// <summary>
        /// 判断当前登录用户在当前审核环节是否有权限
        /// </summary>
        /// <param name="conStr"></param>
        /// <param name="userid">当前登录用户ID</param>
        /// <param name="dc">单位</param>
        /// <param name="barcode">审核对象</param>
        /// <param name="auditrange">流程范围</param>
        public int AuditPower(string conStr, string userid, string dc, string barcode, int auditrange)
        {
            // Sets ConStr and returns 1 when userid is listed on the next step after the highest
            // approved one. Returns 2 when no step remains. Returns 0 when the user is not listed
            // or when no process set exists for dc and auditrange. The next step is found the same
            // way as in AuditsOLD, but with the auditrange argument.
            int power = 0;
            ConStr = conStr;
            string Sqlmax = string.Format("select max(a.ITEMORDER) from AUDITRECORD a where a.BARCODE='{0}' and a.states=1 and a.AUDITRANGE={1} and a.account_nuits='{2}'", EscapeSql(barcode), auditrange, EscapeSql(dc));
            DataSet dsMax = GetDataSets(Sqlmax);
            int Itemorder = 0;
            if (dsMax.Tables[0].Rows.Count >= 1 && dsMax.Tables[0].Rows[0][0].ToString() != "")
                Itemorder = int.Parse(dsMax.Tables[0].Rows[0][0].ToString());

            string SqlProcessSet = "select * from auditprocessset where account_units='" + EscapeSql(dc) + "' and auditrange=" + auditrange;
            DataSet dsProcessSet = GetDataSets(SqlProcessSet);
            if (dsProcessSet.Tables[0].Rows.Count > 0)
            {
                //'找到下一个应该审核的内容
                int NextIorder;
                NextIorder = Itemorder + 1;
                string SqlAuditSet = "select min(ITEMORDER) from AUDITITEM where  ITEMORDER>=" + NextIorder + " and isusing=1 and ACCOUNT_UNITS='" + EscapeSql(dc) + "' and AUDITTYPE=" + dsProcessSet.Tables[0].Rows[0]["id"].ToString();
                DataSet dsAuditSet = GetDataSets(SqlAuditSet);
                int Iorder = 0;
                if (dsAuditSet.Tables[0].Rows.Count >= 1 && dsAuditSet.Tables[0].Rows[0][0].ToString() != "")
                    Iorder = int.Parse(dsAuditSet.Tables[0].Rows[0][0].ToString());
                string sqlget = "select a.*,p.AUDITRANGE from AUDITITEM a left join AUDITPROCESSSET  p on a.AUDITTYPE=p.id where    a.ITEMORDER=" + Iorder + " and a.AUDITTYPE=" + dsProcessSet.Tables[0].Rows[0]["id"].ToString() + " ";
                DataSet dsget = GetDataSets(sqlget);
                if (dsget.Tables[0].Rows.Count >= 1)
                {
                    if (ListContainsId(dsget.Tables[0].Rows[0]["AUDITITEMMAN"].ToString(), userid))
                    {
                        power = 1;
                    }
                    else
                    {
                        power = 0;
                    }


                }
                else
                {
                    power = 2;
                }
            }
            return power;
        }

        public int AuditPower(string userid, string dc, string barcode, int auditrange)
        {
            // Same result codes as the overload above, but ConStr is left unchanged, so the
            // queries run on the connection string already set.
            int power = 0;

            string Sqlmax = string.Format("select max(a.ITEMORDER) from AUDITRECORD a where a.BARCODE='{0}' and a.states=1 and a.AUDITRANGE={1} and a.account_nuits='{2}'", EscapeSql(barcode), auditrange, EscapeSql(dc));
            DataSet dsMax = GetDataSets(Sqlmax);
            int Itemorder = 0;
            if (dsMax.Tables[0].Rows.Count >= 1 && dsMax.Tables[0].Rows[0][0].ToString() != "")
                Itemorder = int.Parse(dsMax.Tables[0].Rows[0][0].ToString());

            string SqlProcessSet = "select * from auditprocessset where account_units='" + EscapeSql(dc) + "' and auditrange=" + auditrange;
            DataSet dsProcessSet = GetDataSets(SqlProcessSet);
            if (dsProcessSet.Tables[0].Rows.Count > 0)
            {
                //'找到下一个应该审核的内容
                int NextIorder;
                NextIorder = Itemorder + 1;
                string SqlAuditSet = "select min(ITEMORDER) from AUDITITEM where  ITEMORDER>=" + NextIorder + " and isusing=1 and ACCOUNT_UNITS='" + EscapeSql(dc) + "' and AUDITTYPE=" + dsProcessSet.Tables[0].Rows[0]["id"].ToString();
                DataSet dsAuditSet = GetDataSets(SqlAuditSet);
                int Iorder = 0;
                if (dsAuditSet.Tables[0].Rows.Count >= 1 && dsAuditSet.Tables[0].Rows[0][0].ToString() != "")
                    Iorder = int.Parse(dsAuditSet.Tables[0].Rows[0][0].ToString());
                string sqlget = "select a.*,p.AUDITRANGE from AUDITITEM a left join AUDITPROCESSSET  p on a.AUDITTYPE=p.id where    a.ITEMORDER=" + Iorder + " and a.AUDITTYPE=" + dsProcessSet.Tables[0].Rows[0]["id"].ToString() + " ";
                DataSet dsget = GetDataSets(sqlget);
                if (dsget.Tables[0].Rows.Count >= 1)
                {
                    if (ListContainsId(dsget.Tables[0].Rows[0]["AUDITITEMMAN"].ToString(), userid))
                    {
                        power = 1;
                    }
                    else
                    {
                        power = 0;
                    }

                }
                else
                {
                    power = 2;
                }
            }
            return power;
        }
        #endregion

        #region 获取审核备注
        /// <summary>
        /// 获取审核备注
        /// </summary>
        /// <param name="barcode"></param>
        /// <returns></returns>
        public DataTable GetAuditBZ(string barcode, string dc, int auditrange)
        {
            // Returns one column, shr, holding the reviewer ids of the approved records for this
            // barcode, unit and range, in item order.
            string sql = string.Format("select t.REVIEWER as shr from auditrecord t WHERE t.BARCODE='{0}' and ACCOUNT_NUITS='{1}'and AUDITRANGE={2} and  t.states=1 ORDER BY t.ITEMORDER  ", EscapeSql(barcode), EscapeSql(dc), auditrange);
            DataTable dt = GetDataTable(sql);
            return dt;
        }
        #endregion

        #region 取得当前环节审核人
        /// <summary>
        /// Returns the AUDITITEMMAN entry of step iorder split on ';', without dropping empty
        /// parts. For example, "a;b;" yields "a", "b" and "". Returns an empty array when the
        /// process set or the step is missing.
        /// </summary>
        public string[] AuditSHR(int iorder, string dc, int auditrange)
        {
            string SqlProcessSet = "select * from auditprocessset where account_units='" + EscapeSql(dc) + "' and auditrange=" + auditrange;
            DataSet dsProcessSet = GetDataSets(SqlProcessSet);
            if (dsProcessSet.Tables[0].Rows.Count > 0)
            {
                //'找到下一个应该审核的内容
                string sqlget = "select a.*,p.AUDITRANGE from AUDITITEM a left join AUDITPROCESSSET  p on a.AUDITTYPE=p.id where    a.ITEMORDER=" + iorder + " and a.AUDITTYPE=" + dsProcessSet.Tables[0].Rows[0]["id"].ToString() + " ";
                DataSet dsget = GetDataSets(sqlget);

                if (dsget.Tables[0].Rows.Count >= 1)
                {
                    string name = dsget.Tables[0].Rows[0]["AUDITITEMMAN"].ToString();
                    string[] names = name.Split(';');
                    return names;

                }
                else
                {
                    return new string[0];
                }
            }
            else
            {
                return new string[0];
            }
        }
        #endregion

        #region 取得会议室申请流程内审核人
        /// <summary>
        /// 取得会议室申请流程内审核人
        /// </summary>
        /// <param name="barcode">流程ID</param>
        /// <param name="shrid">审核人Id</param>
        /// <param name="flag">是>会议室预约权限人则flag=“0"否则flag=“1"</param>
        /// <returns></returns>
        public string GetMeetSHR(string barcode, string shrid, string flag)
        {
            // First reads the room value stored for barcode, then the approver configured for that
            // room under module type Set_MeetRoom and the fixed unit "ZH". Returns "" when either
            // lookup finds nothing.
            string shr1 = "";
            string shr = "";
            string sqlsb = string.Format(@"select  datavalue  from pub_listdata where listid='{0}' and basicdatacode='ConferenceHysmc'", EscapeSql(barcode));//取得会议室
            DataSet ddm = GetDataSets(sqlsb);
            if (ddm.Tables[0].Rows.Count > 0)
            {
                string ddmValue = ddm.Tables[0].Rows[0]["datavalue"].ToString();
                 //查询审批人
                string sql = string.Format("select s.moduleid value,s.modulename text,shr,b.name from U_BASEINFO s left join u_rs_basicinfo b on s.shr=b.man_id WHERE MODULETYPE='{0}' and s.ACCOUNT_UNITS='{1}' and Moduleid='{2}' order by moduleid", "Set_MeetRoom", "ZH", EscapeSql(ddmValue));
                DataTable dt1 = GetDataSets(sql).Tables[0];
                if (dt1.Rows.Count > 0)
                {
                    shr1 = dt1.Rows[0]["shr"].ToString();
                    shr = dt1.Rows[0]["name"].ToString();
                    //判断会议室是否存在审批人
                    //如果存在且不等于登录用户则不显示
                    if (shr1 == shrid)
                    {
                        return shr;
                    }
                    else
                    {
                        if (flag == "0")
                        {
                            shr = "";
                        }
                        else
                        {
                            return shr;
                        }
                    }
                }

            }
            return shr;
        }
        #endregion
        #region 判断用户是否有此下审核权限

        /// <summary>
        /// Checks the logged-in user and unit held in model. Returns true when that account belongs
        /// to group gName in its unit.
        /// </summary>
        public bool GetUserPower(string gName)
        {
            DataTable dt = GetDataSets(string.Format(@"select t.group_name from u_account_group t  where t.account_name='{0}'and t.account_units='{1}' and t.group_name='{2}'", EscapeSql(model.MLogin_User_ID), EscapeSql(model.MAccount_Units), EscapeSql(gName))).Tables[0];
            if (dt.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same check for an explicit user and unit instead of the login held in model.
        /// </summary>
        public bool GetUserPower(string gName, string userid, string dc)
        {
            DataTable dt = GetDataSets(string.Format(@"select t.group_name from u_account_group t  where t.account_name='{0}'and t.account_units='{1}' and t.group_name='{2}'", EscapeSql(userid), EscapeSql(dc), EscapeSql(gName))).Tables[0];
            if (dt.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }
        #endregion

        #region 系统提醒短信
        public DataTable GetMessageInfo(string conStr, string objectname, string dc)
        {
            // Sets ConStr, then selects the man_id and phone of people in unit dc. Each must have
            // an active phone row (use=1) and a U_SECOBJS entry for objectname with permissions
            // above 15.
            ConStr = conStr;
            DataTable dt = GetDataSets(string.Format(@"select t.man_id, d.tell
  from U_RS_BASICINFO t
 inner join HHW_YGDH d
    on t.man_id = d.man_id
 inner join U_SECOBJS a
    on a.itemname = t.man_id
 where a.objectname = '{0}' and d.use=1 and t.dc_id='{1}'
   and a.permissions > 15", EscapeSql(objectname), EscapeSql(dc))).Tables[0];
            // Clone copies only the schema. Rows with a blank phone are left out, so the caller
            // gets an empty table, not null, when nobody qualifies.
            DataTable nDt = dt.Clone();
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    if (dr["tell"].ToString().Trim() != "")
                    {
                        nDt.Rows.Add(dr.ItemArray);
                    }
                }
            }
            return nDt;
        }
        #endregion


        #region 关闭进程
        /// <summary>
        /// Kills every process named EXCEL whose main window title does not contain "Microsoft
        /// Excel"; a process with no window has an empty title and is killed. Any exception is
        /// swallowed, so the loop may stop partway without reporting it.
        /// </summary>
        public static void KillExcelProcess()
        {
            try
            {
                //调用系统进程,关闭excel进程
                System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName("EXCEL");
                if (processes == null || processes.Length <= 0) return;
                for (int i = 0; i < processes.Length; i++)
                {
                    if (processes[i] == null) continue;
                    if (!processes[i].MainWindowTitle.Contains("Microsoft Excel"))
                    {
                        processes[i].Kill();
                    }
                }
            }
            catch { }
        }
        #endregion
        #region Type
        /// <summary>
        /// The object overloads return formatted text. ToNumber2(string) returns a decimal, so a
        /// string argument to ToNumber2 selects the decimal overload, not the string one.
        /// </summary>
        public string ToNumber(object o)
        {
            return ToNumbers(o, 0);
        }
        public string ToNumber2(object o)
        {
            return ToNumbers(o, 2);
        }
        public decimal ToNumber2(string o)
        {
            return ToNumber(o, 2);
        }

        public string ToNumberStr2(string o)
        {
            return ToNumbers(o, 2);
        }

        public string ToNumberStr3(string o)
        {
            return ToNumbers(o, 3);
        }


        public string ToNumber3(object o)
        {
            return ToNumbers(o, 3);
        }
        public decimal ToNumber(string s)
        {
            return ToNumbers(0, s);
        }
        public decimal ToNumber(string s, int digits)
        {
            return ToNumbers(digits, s);
        }
        public decimal ToNumber3(string s)
        {
            return ToNumbers(3, s);
        }
        /// <summary>
        /// Returns blank input unchanged, and the parsed text unchanged for a types value other
        /// than 0, 2 or 3. For example, "3.14159" with types 2 gives "3.14". A null o throws on
        /// ToString, and non-numeric text throws FormatException.
        /// </summary>
        string ToNumbers(object o, int types)
        {
            string s = o.ToString();
            if (s.Trim() != "")
            {
                decimal val = Convert.ToDecimal(s);
                switch (types)
                {
                    case 0: s = string.Format("{0:F0}", val); break;
                    case 2: s = string.Format("{0:F2}", val); break;
                    case 3: s = string.Format("{0:F3}", val); break;
                }
            }
            return s;
        }
        /// <summary>
        /// Formats the value to the given number of decimals and parses it back, so the result is
        /// rounded. For example, "1.23456" with types 3 gives 1.235. Blank input gives 0, and any
        /// other types value returns the full parsed value.
        /// </summary>
        decimal ToNumbers(int types, object o)
        {
            string s = o.ToString();
            decimal val = new decimal(0);
            if (s.Trim() != "")
            {
                decimal v = Convert.ToDecimal(s);
                switch (types)
                {
                    case 0: s = string.Format("{0:F0}", v); break;
                    case 2: s = string.Format("{0:F2}", v); break;
                    case 3: s = string.Format("{0:F3}", v); break;
                }
                val = Convert.ToDecimal(s);

            }
            return val;
        }

        #endregion
    }
}
