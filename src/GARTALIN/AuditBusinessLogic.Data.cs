/*
 * Runs SQL text against a database chosen by the class's databasetype field, using the ConStr
 * connection string, and returns the results as DataSets, DataTables, booleans, scalars or ids.
 * The query helpers branch three ways on databasetype. Each opens a fresh Oracle, SQL Server or
 * MySQL connection per call and fills a DataSet through the matching adapter. Parameters arrive as
 * OracleParameter objects and are copied by name and value into the other providers' commands. The
 * non-query, scalar and id helpers work only through Oracle connections, and the login and
 * user-name methods build bound queries against u_account and read their rows through
 * GetDataTable. No connection is kept between calls, so the methods can be called in any order.
 */
using System;
using System.Data;
using System.Configuration;
using System.Data.OracleClient;
using System.Data.SqlClient;
using System.Data.Odbc;
using System.Text.RegularExpressions;

namespace GARTALIN
{
    public partial class AuditBusinessLogic
    {

        /// <summary>
        /// Fills and returns the whole DataSet, which holds one table named after the provider
        /// branch taken. Returns null when databasetype matches none of the three cases. parameter
        /// must be non-null: the Oracle branch adds the array itself, and the other branches loop
        /// over it.
        /// </summary>
        public DataSet GetDataSet(string _Command, OracleParameter[] parameter)
        {
            if (databasetype == DataBaseTypes.Oracle)
            {


                using (OracleConnection con = new OracleConnection(ConStr))
                {
                    con.Open();
                    using (OracleCommand cmd = new OracleCommand(_Command, con))
                    {
                        DataSet ds = new DataSet();

                        // On Oracle the caller's OracleParameter objects are attached to the
                        // command directly, so their declared OracleType and direction are kept.
                        cmd.Parameters.AddRange(parameter);
                        using (OracleDataAdapter da = new OracleDataAdapter(cmd))
                        {
                            // Fill creates the result table under the name passed here; callers
                            // that index Tables[0] do not depend on that name.
                            da.Fill(ds, "RHODS");
                            con.Close();
                            return ds;
                        }
                    }
                }
            }
            else if (databasetype == DataBaseTypes.Mssql)
            {
                using (SqlConnection con = new SqlConnection(ConStr))
                {
                    con.Open();
                    using (SqlCommand cmd = new SqlCommand(_Command, con))
                    {
                        DataSet ds = new DataSet();

                        // For SQL Server each OracleParameter contributes only its ParameterName
                        // and Value, and AddWithValue infers the SQL Server type from the value,
                        // so the declared OracleType is not carried over. The name is used exactly
                        // as given, prefix included, so the SQL text must use placeholders with
                        // the same names.
                        foreach (OracleParameter p in parameter) { cmd.Parameters.AddWithValue(p.ParameterName, p.Value); }
                        using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                        {
                            da.Fill(ds, "RHSDS");
                            con.Close();
                            return ds;
                        }
                    }
                }
            }
            else if (databasetype == DataBaseTypes.Mysql)
            {
                using (MySql.Data.MySqlClient.MySqlConnection con = new MySql.Data.MySqlClient.MySqlConnection(ConStr))
                {
                    con.Open();
                    using (MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand(_Command, con))
                    {
                        DataSet ds = new DataSet();

                        // Same name-and-value copy as the SQL Server branch, with the MySQL
                        // provider inferring each type from its value.
                        foreach (OracleParameter p in parameter) { cmd.Parameters.AddWithValue(p.ParameterName, p.Value); }
                        using (MySql.Data.MySqlClient.MySqlDataAdapter da = new MySql.Data.MySqlClient.MySqlDataAdapter(cmd))
                        {
                            da.Fill(ds, "RHYDS");
                            con.Close();
                            return ds;
                        }
                    }
                }
            }

            // Reached only when databasetype is none of Oracle, Mssql or Mysql; callers get null
            // rather than an empty DataSet.
            return null;
        }

        /// <summary>
        /// 得到数据集DataTable
        /// </summary>
        /// <param name="_Command"></param>
        /// <returns></returns>
        public DataTable GetDataTable(string _Command)
        {

            // Same three-way dispatch as GetDataSet, but without parameters: the command text runs
            // as given, so any values must already be written into the SQL. Only the first table
            // of the filled DataSet is returned.
            if (databasetype == DataBaseTypes.Oracle)
            {

                using (OracleConnection con = new OracleConnection(ConStr))
                {
                    con.Open();
                    using (OracleCommand cmd = new OracleCommand(_Command, con))
                    {
                        DataSet ds = new DataSet();

                        using (OracleDataAdapter da = new OracleDataAdapter(cmd))
                        {
                            da.Fill(ds, "RHODS");
                            con.Close();
                            // A select that matches nothing still yields a table with its columns
                            // and zero rows, so an empty result comes back as an empty table
                            // rather than an error.
                            return ds.Tables[0];
                        }
                    }
                }
            }
            else if (databasetype == DataBaseTypes.Mssql)
            {
                using (SqlConnection con = new SqlConnection(ConStr))
                {
                    con.Open();
                    using (SqlCommand cmd = new SqlCommand(_Command, con))
                    {
                        DataSet ds = new DataSet();


                        using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                        {
                            da.Fill(ds, "RHSDS");
                            con.Close();
                            return ds.Tables[0];
                        }
                    }
                }
            }
            else if (databasetype == DataBaseTypes.Mysql)
            {
                using (MySql.Data.MySqlClient.MySqlConnection con = new MySql.Data.MySqlClient.MySqlConnection(ConStr))
                {
                    con.Open();
                    using (MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand(_Command, con))
                    {
                        DataSet ds = new DataSet();


                        using (MySql.Data.MySqlClient.MySqlDataAdapter da = new MySql.Data.MySqlClient.MySqlDataAdapter(cmd))
                        {
                            da.Fill(ds, "RHYDS");
                            con.Close();
                            return ds.Tables[0];
                        }
                    }
                }
            }

            // Unmatched databasetype gives null; callers such as CheckUser read Rows without a
            // null check, so databasetype must be one of the three supported values.
            return null;
        }
        /// <summary>
        /// Parameterized form used by CheckUser, GetUserName and GetUserNames; it binds parameters
        /// the same way as GetDataSet and returns only the first table.
        /// </summary>
        public DataTable GetDataTable(string _Command, OracleParameter[] parameter)
        {

            if (databasetype == DataBaseTypes.Oracle)
            {

                using (OracleConnection con = new OracleConnection(ConStr))
                {
                    con.Open();
                    using (OracleCommand cmd = new OracleCommand(_Command, con))
                    {
                        DataSet ds = new DataSet();

                        cmd.Parameters.AddRange(parameter);
                        using (OracleDataAdapter da = new OracleDataAdapter(cmd))
                        {
                            da.Fill(ds, "RHODS");
                            con.Close();
                            return ds.Tables[0];
                        }
                    }
                }
            }
            else if (databasetype == DataBaseTypes.Mssql)
            {
                using (SqlConnection con = new SqlConnection(ConStr))
                {
                    con.Open();
                    using (SqlCommand cmd = new SqlCommand(_Command, con))
                    {
                        DataSet ds = new DataSet();

                        // Copied by name and value, as in GetDataSet, so the OracleType declared
                        // by the caller is not used here.
                        foreach (OracleParameter p in parameter) { cmd.Parameters.AddWithValue(p.ParameterName, p.Value); }
                        using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                        {
                            da.Fill(ds, "RHSDS");
                            con.Close();
                            return ds.Tables[0];
                        }
                    }
                }
            }
            else if (databasetype == DataBaseTypes.Mysql)
            {
                using (MySql.Data.MySqlClient.MySqlConnection con = new MySql.Data.MySqlClient.MySqlConnection(ConStr))
                {
                    con.Open();
                    using (MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand(_Command, con))
                    {
                        DataSet ds = new DataSet();

                        foreach (OracleParameter p in parameter) { cmd.Parameters.AddWithValue(p.ParameterName, p.Value); }
                        using (MySql.Data.MySqlClient.MySqlDataAdapter da = new MySql.Data.MySqlClient.MySqlDataAdapter(cmd))
                        {
                            da.Fill(ds, "RHYDS");
                            con.Close();
                            return ds.Tables[0];
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 得到数据集DataTable
        /// </summary>
        /// <param name="_Command"></param>
        /// <returns></returns>
        public DataTable GetDataTable(string _Command, string sort)
        {
            // After filling, the first table and the caller's sort string are handed to
            // TableToSort, and its result is returned in place of the raw table; sort is not
            // inspected in this method.
            if (databasetype == DataBaseTypes.Oracle)
            {

                using (OracleConnection con = new OracleConnection(ConStr))
                {
                    con.Open();
                    using (OracleCommand cmd = new OracleCommand(_Command, con))
                    {
                        DataSet ds = new DataSet();

                        using (OracleDataAdapter da = new OracleDataAdapter(cmd))
                        {
                            da.Fill(ds, "RHODS");
                            con.Close();
                            return TableToSort(ds.Tables[0], sort);
                        }
                    }
                }
            }
            else if (databasetype == DataBaseTypes.Mssql)
            {
                using (SqlConnection con = new SqlConnection(ConStr))
                {
                    con.Open();
                    using (SqlCommand cmd = new SqlCommand(_Command, con))
                    {
                        DataSet ds = new DataSet();

                        using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                        {
                            da.Fill(ds, "RHSDS");
                            con.Close();
                            return TableToSort(ds.Tables[0], sort);
                        }
                    }
                }
            }
            else if (databasetype == DataBaseTypes.Mysql)
            {
                using (MySql.Data.MySqlClient.MySqlConnection con = new MySql.Data.MySqlClient.MySqlConnection(ConStr))
                {
                    con.Open();
                    using (MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand(_Command, con))
                    {
                        DataSet ds = new DataSet();

                        using (MySql.Data.MySqlClient.MySqlDataAdapter da = new MySql.Data.MySqlClient.MySqlDataAdapter(cmd))
                        {
                            da.Fill(ds, "RHYDS");
                            con.Close();
                            return TableToSort(ds.Tables[0], sort);
                        }
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Combines the parameter binding of the two-argument overload with the TableToSort step of
        /// the sort overload.
        /// </summary>
        public DataTable GetDataTable(string _Command, OracleParameter[] parameter, string sort)
        {

            if (databasetype == DataBaseTypes.Oracle)
            {

                using (OracleConnection con = new OracleConnection(ConStr))
                {
                    con.Open();
                    using (OracleCommand cmd = new OracleCommand(_Command, con))
                    {
                        DataSet ds = new DataSet();

                        cmd.Parameters.AddRange(parameter);
                        using (OracleDataAdapter da = new OracleDataAdapter(cmd))
                        {
                            da.Fill(ds, "RHODS");
                            con.Close();
                            return TableToSort(ds.Tables[0], sort);
                        }
                    }
                }
            }
            else if (databasetype == DataBaseTypes.Mssql)
            {
                using (SqlConnection con = new SqlConnection(ConStr))
                {
                    con.Open();
                    using (SqlCommand cmd = new SqlCommand(_Command, con))
                    {
                        DataSet ds = new DataSet();

                        foreach (OracleParameter p in parameter) { cmd.Parameters.AddWithValue(p.ParameterName, p.Value); }
                        using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                        {
                            da.Fill(ds, "RHSDS");
                            con.Close();
                            return TableToSort(ds.Tables[0], sort);
                        }
                    }
                }
            }
            else if (databasetype == DataBaseTypes.Mysql)
            {
                using (MySql.Data.MySqlClient.MySqlConnection con = new MySql.Data.MySqlClient.MySqlConnection(ConStr))
                {
                    con.Open();
                    using (MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand(_Command, con))
                    {
                        DataSet ds = new DataSet();

                        foreach (OracleParameter p in parameter) { cmd.Parameters.AddWithValue(p.ParameterName, p.Value); }
                        using (MySql.Data.MySqlClient.MySqlDataAdapter da = new MySql.Data.MySqlClient.MySqlDataAdapter(cmd))
                        {
                            da.Fill(ds, "RHYDS");
                            con.Close();
                            return TableToSort(ds.Tables[0], sort);
                        }
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// 判断sql语句是否存在记录
        /// </summary>
        /// <param name="_Command"></param>
        /// <returns></returns>
        public Boolean Exists(string _Command)
        {

            // Reads only the first column of the first row as text and answers false when it is
            // exactly "0", so the query is expected to return a count. Example: a count of 3 reads
            // as "3" and gives true. Any other value also gives true, including a DBNull cell,
            // whose text is "".
            if (databasetype == DataBaseTypes.Oracle)
            {

                using (OracleConnection con = new OracleConnection(ConStr))
                {
                    con.Open();
                    using (OracleCommand cmd = new OracleCommand(_Command, con))
                    {
                        DataSet ds = new DataSet();

                        using (OracleDataAdapter da = new OracleDataAdapter(cmd))
                        {
                            da.Fill(ds, "RHODS");
                            con.Close();
                            // A query that returns no rows makes Rows[0] throw
                            // IndexOutOfRangeException instead of producing false.
                            if (ds.Tables[0].Rows[0][0].ToString() == "0")
                            {
                                return false;
                            }
                            else
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            else if (databasetype == DataBaseTypes.Mssql)
            {
                using (SqlConnection con = new SqlConnection(ConStr))
                {
                    con.Open();
                    using (SqlCommand cmd = new SqlCommand(_Command, con))
                    {
                        DataSet ds = new DataSet();


                        using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                        {
                            da.Fill(ds, "RHSDS");
                            con.Close();
                            if (ds.Tables[0].Rows[0][0].ToString() == "0")
                            {
                                return false;
                            }
                            else
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            else if (databasetype == DataBaseTypes.Mysql)
            {
                using (MySql.Data.MySqlClient.MySqlConnection con = new MySql.Data.MySqlClient.MySqlConnection(ConStr))
                {
                    con.Open();
                    using (MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand(_Command, con))
                    {
                        DataSet ds = new DataSet();
                        using (MySql.Data.MySqlClient.MySqlDataAdapter da = new MySql.Data.MySqlClient.MySqlDataAdapter(cmd))
                        {
                            da.Fill(ds, "RHYDS");
                            con.Close();
                            if (ds.Tables[0].Rows[0][0].ToString() == "0")
                            {
                                return false;
                            }
                            else
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            // Unmatched databasetype also reports false, the same answer as a count of zero.
            return false;
        }


        /// <summary>
        /// 判断sql语句是否存在记录
        /// </summary>
        /// <param name="_Command">sql语句</param>
        /// <param name="parameter">参数数组</param>
        /// <returns></returns>
        public Boolean Exists(string _Command, OracleParameter[] parameter)
        {

            // Same first-cell test as the single-argument Exists, with the parameter array bound
            // per provider as in GetDataSet.
            if (databasetype == DataBaseTypes.Oracle)
            {

                using (OracleConnection con = new OracleConnection(ConStr))
                {
                    con.Open();
                    using (OracleCommand cmd = new OracleCommand(_Command, con))
                    {
                        DataSet ds = new DataSet();

                        cmd.Parameters.AddRange(parameter);
                        using (OracleDataAdapter da = new OracleDataAdapter(cmd))
                        {
                            da.Fill(ds, "RHODS");
                            con.Close();
                            if (ds.Tables[0].Rows[0][0].ToString() == "0")
                            {
                                return false;
                            }
                            else
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            else if (databasetype == DataBaseTypes.Mssql)
            {
                using (SqlConnection con = new SqlConnection(ConStr))
                {
                    con.Open();
                    using (SqlCommand cmd = new SqlCommand(_Command, con))
                    {
                        DataSet ds = new DataSet();

                        foreach (OracleParameter p in parameter) { cmd.Parameters.AddWithValue(p.ParameterName, p.Value); }
                        using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                        {
                            da.Fill(ds, "RHSDS");
                            con.Close();
                            if (ds.Tables[0].Rows[0][0].ToString() == "0")
                            {
                                return false;
                            }
                            else
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            else if (databasetype == DataBaseTypes.Mysql)
            {
                using (MySql.Data.MySqlClient.MySqlConnection con = new MySql.Data.MySqlClient.MySqlConnection(ConStr))
                {
                    con.Open();
                    using (MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand(_Command, con))
                    {
                        DataSet ds = new DataSet();

                        foreach (OracleParameter p in parameter) { cmd.Parameters.AddWithValue(p.ParameterName, p.Value); }
                        using (MySql.Data.MySqlClient.MySqlDataAdapter da = new MySql.Data.MySqlClient.MySqlDataAdapter(cmd))
                        {
                            da.Fill(ds, "RHYDS");
                            con.Close();
                            if (ds.Tables[0].Rows[0][0].ToString() == "0")
                            {
                                return false;
                            }
                            else
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        #region 执行SQL语句
        /// <summary>
        /// Works on Oracle whatever databasetype says. Returns true only when the statement reports
        /// at least one affected row. False covers both a failed Open and a statement that touched
        /// no rows, while an exception during execution reaches the caller.
        /// </summary>
        public bool ExecuteNonQuery(string sql)
        {
            OracleConnection conn = new OracleConnection(ConStr);
            try
            {
                // A newly built connection starts Closed, so this opens it; the Broken branch
                // closes before reopening.
                if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                else if (conn.State == System.Data.ConnectionState.Broken)
                {
                    conn.Close();
                    conn.Open();
                }
            }
            catch
            {
                // Any failure to open, such as an unreachable server or a bad connection string,
                // becomes false instead of an exception.
                return false;
            }
            try
            {
                OracleCommand cmd = new OracleCommand(sql, conn);
                // ExecuteNonQuery returns the affected-row count: an update matching 2 rows gives
                // 2 and true, and one matching none gives 0 and false.
                if (cmd.ExecuteNonQuery() > 0) return true;
                else return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs on every path after a successful open, including when the command throws,
                // so the connection is always closed.
                conn.Close();
            }
        }

        /// <summary>
        /// Parameterized Oracle-only variant: failures both on open and during execution reach the
        /// caller as exceptions, and the using blocks close the connection.
        /// </summary>
        public bool ExecuteNonQuery(string sql, OracleParameter[] parameter)
        {
            using (OracleConnection conn = new OracleConnection(ConStr))
            {
                conn.Open();
                using (OracleCommand cmd = new OracleCommand(sql, conn))
                {
                    cmd.Parameters.AddRange(parameter);
                    if (cmd.ExecuteNonQuery() > 0) return true;
                    else return false;
                }
            }
        }

        /// <summary>
        /// Returns the first column of the first row. The result is null when the query returns no
        /// rows and DBNull.Value when that cell is null, so callers must test for both before
        /// converting.
        /// </summary>
        public Object ExecuteScalar(string sql, OracleParameter[] parameter)
        {
            using (OracleConnection conn = new OracleConnection(ConStr))
            {
                conn.Open();
                using (OracleCommand cmd = new OracleCommand(sql, conn))
                {
                    cmd.Parameters.AddRange(parameter);
                    return cmd.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Unparameterized form of ExecuteScalar with the same null and DBNull result rules.
        /// </summary>
        public Object ExecuteScalar(string sql)
        {
            using (OracleConnection conn = new OracleConnection(ConStr))
            {
                conn.Open();
                using (OracleCommand cmd = new OracleCommand(sql, conn))
                {
                    return cmd.ExecuteScalar();
                }
            }
        }

        #endregion


        /// <summary>
        /// Computes the next id as the column's current maximum plus one. Both names are checked by
        /// IsSqlName before being written into the SQL text, because identifiers cannot be passed
        /// as bind parameters.
        /// </summary>
        public int GetMaxid(string pkID, string tableName)
        {
            using (OracleConnection Conn = new OracleConnection(ConStr))
            {

                if (!IsSqlName(pkID))
                    throw new ArgumentException("Invalid column name.", "pkID");
                if (!IsSqlName(tableName))
                    throw new ArgumentException("Invalid table name.", "tableName");
                // Example: pkID "id" and tableName "orders" produce "select  max(id) as pkid from
                // orders ".
                string Str = string.Format("select  max({0}) as pkid from {1} ", pkID, tableName);
                Conn.Open();
                using (OracleDataAdapter da = new OracleDataAdapter(Str, Conn))
                {

                    DataSet ds = new DataSet();
                    da.Fill(ds);
                    // max over an empty table or an all-null column yields DBNull, whose text is
                    // "", so the first id is 1; otherwise a max of 41 returns 42. A max beyond the
                    // int range throws OverflowException in Convert.ToInt32.
                    string pkid = ds.Tables[0].Rows[0]["pkid"].ToString();
                    if (pkid == "")
                        return 1;
                    return Convert.ToInt32(pkid) + 1;
                }

            }
        }

        /// <summary>
        /// Accepts a name of one or two parts joined by a single dot. Each part is either an
        /// unquoted identifier that starts with an ASCII letter and continues with letters, digits,
        /// _, $ or #, or any non-empty double-quoted text without inner quotes. Surrounding
        /// whitespace is allowed. Examples: "orders" and hr."My Table" pass, while "order items",
        /// "1col", "a.b.c" and null fail.
        /// </summary>
        private static bool IsSqlName(string name)
        {
            return name != null && Regex.IsMatch(name,
                "^\\s*(?:[A-Za-z][A-Za-z0-9_$#]*|\"[^\"]+\")(?:\\.(?:[A-Za-z][A-Za-z0-9_$#]*|\"[^\"]+\"))?\\s*$");
        }

        //根据表名 从序列取新编号 防止并发
        public int GetNewid(string pkID, string tableName)
        {
            // Unlike GetMaxid, the id comes from an Oracle sequence picked by exact,
            // case-sensitive table name. nextval gives each call its own number, and that number
            // is returned as is, without adding one.
            using (OracleConnection Conn = new OracleConnection(ConStr))
            {
                string Str = "";
                if (tableName == "matrectrans")
                {
                    Str = string.Format(@"select  matrectransseq.nextval as pkid from dual ", pkID, tableName);
                }
                else if (tableName == "matusetrans")
                {
                    Str = string.Format(@"select matusetransseq.nextval as pkid from dual ", pkID, tableName);
                }

                Conn.Open();
                using (OracleDataAdapter da = new OracleDataAdapter(Str, Conn))
                {

                    DataSet ds = new DataSet();
                    da.Fill(ds);
                    // A null pkid reads as "" and maps to 1, as in GetMaxid.
                    string pkid = ds.Tables[0].Rows[0]["pkid"].ToString();
                    if (pkid == "")
                        return 1;
                    return Convert.ToInt32(pkid);
                }

            }
        }



        /// <summary>
        /// 得到指定的数据集
        /// </summary>
        /// <param name="_Command"></param>
        /// <returns></returns>
        private DataSet GetDataSets(string _Command)
        {
            // Oracle-only fill through ConStr into a table named "RHDS". The connection is not
            // opened here, and a data adapter given a closed connection opens it for Fill and
            // closes it again afterwards.
            using (OracleConnection con = new OracleConnection(ConStr))
            {
                using (OracleCommand cmd = new OracleCommand(_Command, con))
                {
                    DataSet ds = new DataSet();

                    using (OracleDataAdapter da = new OracleDataAdapter(cmd))
                    {
                        da.Fill(ds, "RHDS");
                        con.Close();
                        return ds;
                    }
                }
            }

        }
        //执行sql语句
        #region sql
        private Boolean ExecuteNonQuerys(string sql)
        {
            // Reads its connection string from the OraConn application setting rather than ConStr.
            // Every failure, whether on open or during execution, is reported as false, so callers
            // cannot tell an error from a statement that changed no rows.
            OracleConnection conn = new OracleConnection(ConfigurationManager.AppSettings["OraConn"].ToString());
            try
            {
                if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                else if (conn.State == System.Data.ConnectionState.Broken)
                {
                    conn.Close();
                    conn.Open();
                }
            }
            catch
            {
                return false;
            }
            try
            {
                OracleCommand cmd = new OracleCommand(sql, conn);
                if (cmd.ExecuteNonQuery() > 0) return true;
                else return false;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                // Closes the connection on both the success and the failure path after opening.
                conn.Close();
            }

        }


        #endregion
        //登录检查
        public Boolean CheckUser(string UserName, string UserPwd)
        {

            // Matches the account by name and password through the :account_name and :account_pwd
            // bind variables. The expiry date comes back as yyyy-mm-dd text so that DateTime.Parse
            // below can read it.
            string str = string.Format("select account_name, to_char(account_expirydate,'yyyy-mm-dd') as expirydate, account_noexpiry,account_units_id from u_account  where  account_name=:account_name and   account_pwd=:account_pwd", UserName, UserPwd);
            OracleParameter[] parameter =
            {
                new OracleParameter(":account_name", OracleType.NVarChar),
                    new OracleParameter(":account_pwd",OracleType.NVarChar)
            };

            // Values are assigned after construction because this OracleParameter constructor
            // takes only a name and an OracleType.
            parameter[0].Value = UserName; parameter[1].Value = UserPwd;
            DataTable oo = GetDataTable(str, parameter);
            // No matching row means the name or password did not match; this returns false, the
            // same answer as an expired account.
            if (oo.Rows.Count > 0)
            {
                // The column names here differ in case from the select list, but DataTable name
                // lookup falls back to a case-insensitive match, so they still resolve. Only an
                // account_noexpiry of exactly "1" triggers the date check; any other value,
                // including null, logs in without one.
                if (oo.Rows[0]["Account_NoExpiry"].ToString() == "1")//普通用户是否过有效期
                {
                    // The date text parses to midnight at the start of that day, so the check
                    // passes up to the day before expiry and fails once the expiry day has begun.
                    // A null expiry date gives "", and DateTime.Parse then throws FormatException.
                    if (DateTime.Parse(oo.Rows[0]["ExpiryDate"].ToString()) >= DateTime.Now)     //有效期内            
                        return true;
                    else
                        return false;
                }
                else
                    return true;
            }
            else
                return false;
        }
        //用户全名
        public string GetUserName(string UserName)
        {

            // Returns account_fullusername for an exact account_name, or "" when no row matches;
            // if several rows share the name, the first row returned wins.
            string str = string.Format("select account_fullusername as username from u_account  where  account_name=:account_name", UserName);
            OracleParameter[] parameter =
            {
                new OracleParameter(":account_name", OracleType.NVarChar)
            };
            parameter[0].Value = UserName;
            DataTable dt = GetDataTable(str, parameter);
            if (dt.Rows.Count > 0)
                return dt.Rows[0]["username"].ToString();
            else
                return "";
        }
        /// <summary>
        /// Resolves a comma-separated list of account names to their full names in one query and
        /// joins the results with commas. Each name gets its own numbered placeholder and
        /// parameter, so there are as many bind variables as list entries.
        /// </summary>
        public string GetUserNames(string UserNames)
        {
            string fullNames = "";
            // Entries are not trimmed, so "u1, u2" looks up "u1" and " u2"; an empty input string
            // produces a single empty name.
            string[] names = UserNames.Split(',');
            string[] holders = new string[names.Length];
            OracleParameter[] parameter = new OracleParameter[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                // Example: "u1,u2" gives the placeholders :account_name0 and :account_name1 and
                // the clause in (:account_name0,:account_name1).
                holders[i] = ":account_name" + i;
                parameter[i] = new OracleParameter(holders[i], OracleType.NVarChar);
                parameter[i].Value = names[i];
            }
            string str = string.Format("select account_fullusername as username from u_account  where  account_name in  ({0})", string.Join(",", holders));
            DataTable dt = GetDataTable(str, parameter);
            if (dt.Rows.Count > 0)
            {
                string separator = "";
                // Full names are appended in the order the rows come back, which need not follow
                // the input order. A name listed twice still matches once, and names without an
                // account are absent, so the output can have fewer entries than the input.
                foreach (DataRow dr in dt.Rows)
                {
                    fullNames += separator + dr["username"].ToString();
                    // The separator starts empty and becomes a comma after the first name, so the
                    // result has no leading or trailing comma.
                    separator = ",";
                }

            }
            // Stays "" when no account matches.
            return fullNames;
        }

    }
}
