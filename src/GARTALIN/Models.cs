/*
 * Plain data types for the library: the kind of database, the logged-in user's id, unit and name,
 * and one SQL statement with its Oracle parameters to run inside a transaction.
 */
using System.Data.OracleClient;

namespace GARTALIN
{
    /// <summary>
    /// 数据库类型（未指定时为Oracle）
    /// </summary>
    public enum DataBaseTypes
    {
        /// <summary>
        /// Oracle is first, so it is value 0 and the default of any field of this type that is
        /// never set.
        /// </summary>
        Oracle,
        Mssql,
        Mysql
    }

    /// <summary>
    /// 登录用户信息（取自Cookie）
    /// </summary>
    public class RHUserModel
    {
        public string MLogin_User_ID { get; set; }
        public string MAccount_Units { get; set; }
        public string MUserFName { get; set; }
    }

    /// <summary>
    /// 事务中执行的一条SQL语句及其参数
    /// </summary>
    public class OracleModel
    {
        public string StrSql { get; set; }
        public OracleParameter[] Parameter { get; set; }
    }
}
