// Replacement of System.Data.OracleClient, written for this project: Oracle's native client and
// an Oracle server can't be had here. It holds only the members the library calls and hands the
// work to MariaDB through MySql.Data: the setting's connection string (Data Source, User Id,
// Password, Database, Port, ...) goes to MySqlConnection as written, each session runs in
// sql_mode=ORACLE, ":name" placeholders are bound as parameters, and the
// "START WITH ... CONNECT BY PRIOR a=b" walk is answered by a recursive query.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using MySql.Data.MySqlClient;

namespace System.Data.OracleClient
{
    public enum OracleType
    {
        NVarChar,
        VarChar,
        DateTime
    }

    public sealed class OracleParameter
    {
        /// <summary>The type is not kept: MariaDB converts the bound value to the column's type.</summary>
        public OracleParameter(string name, OracleType oracleType)
        {
            ParameterName = name;
        }

        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    public sealed class OracleParameterCollection : List<OracleParameter>
    {
    }

    public sealed class OracleConnection : IDisposable
    {
        internal readonly MySqlConnection Inner;

        public OracleConnection(string connectionString)
        {
            Inner = new MySqlConnection(connectionString);
        }

        public ConnectionState State
        {
            get { return Inner.State; }
        }

        public void Open()
        {
            Inner.Open();
            Run("SET SESSION sql_mode='ORACLE'");
        }

        internal void Run(string sql)
        {
            using (MySqlCommand cmd = new MySqlCommand(sql, Inner))
            {
                cmd.ExecuteNonQuery();
            }
        }

        public void Close()
        {
            Inner.Close();
        }

        /// <summary>
        /// Started with START TRANSACTION: MySql.Data's own BEGIN reads as a PL/SQL block in Oracle mode.
        /// </summary>
        public OracleTransaction BeginTransaction()
        {
            Run("START TRANSACTION");
            return new OracleTransaction(this);
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }

    public sealed class OracleTransaction
    {
        private readonly OracleConnection connection;

        internal OracleTransaction(OracleConnection connection)
        {
            this.connection = connection;
        }

        public void Commit()
        {
            connection.Run("COMMIT");
        }

        public void Rollback()
        {
            connection.Run("ROLLBACK");
        }
    }

    public sealed class OracleCommand : IDisposable
    {
        // A ':name' placeholder, or a quoted literal or identifier that is left as it stands.
        private static readonly Regex Placeholder = new Regex("'(?:[^']|'')*'|\"[^\"]*\"|:([A-Za-z_][A-Za-z0-9_$#]*)");

        // SELECT cols FROM t START WITH cond CONNECT BY PRIOR a = b
        private static readonly Regex ConnectBy = new Regex(
            @"SELECT\s+(?<cols>[^()]+?)\s+FROM\s+(?<t>\w+)\s+START\s+WITH\s+(?<cond>.+?)\s+CONNECT\s+BY\s+PRIOR\s+(?<a>\w+)\s*=\s*(?<b>\w+)",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private readonly OracleParameterCollection parameters = new OracleParameterCollection();

        public OracleCommand()
        {
        }

        public OracleCommand(string commandText, OracleConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public string CommandText { get; set; }
        public OracleConnection Connection { get; set; }
        public OracleTransaction Transaction { get; set; }

        public OracleParameterCollection Parameters
        {
            get { return parameters; }
        }

        public int ExecuteNonQuery()
        {
            using (MySqlCommand cmd = ToMySql())
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public object ExecuteScalar()
        {
            using (MySqlCommand cmd = ToMySql())
            {
                return cmd.ExecuteScalar();
            }
        }

        public void Dispose()
        {
        }

        internal MySqlCommand ToMySql()
        {
            string sql = ConnectBy.Replace(CommandText, m => string.Format(
                "WITH RECURSIVE connect_by AS (SELECT {1}.*, 1 AS connect_by_level FROM {1} WHERE {2}"
                + " UNION ALL SELECT {1}.*, connect_by.connect_by_level + 1 FROM {1} JOIN connect_by ON {1}.{4} = connect_by.{3})"
                + " SELECT {0} FROM connect_by {1} ORDER BY connect_by_level",
                m.Groups["cols"].Value, m.Groups["t"].Value, m.Groups["cond"].Value, m.Groups["a"].Value, m.Groups["b"].Value));
            sql = Placeholder.Replace(sql, m => m.Groups[1].Success ? "@" + m.Groups[1].Value : m.Value);
            MySqlCommand cmd = new MySqlCommand(sql, Connection.Inner);
            foreach (OracleParameter p in parameters)
            {
                cmd.Parameters.AddWithValue("@" + p.ParameterName.TrimStart(':'), p.Value ?? DBNull.Value);
            }
            return cmd;
        }
    }

    public sealed class OracleDataAdapter : IDisposable
    {
        private readonly OracleCommand selectCommand;

        public OracleDataAdapter(OracleCommand selectCommand)
        {
            this.selectCommand = selectCommand;
        }

        public OracleDataAdapter(string selectCommandText, OracleConnection connection)
            : this(new OracleCommand(selectCommandText, connection))
        {
        }

        /// <summary>
        /// Opens the connection when it is closed and closes it again afterwards, as a data
        /// adapter does.
        /// </summary>
        public int Fill(DataSet dataSet, string srcTable = "Table")
        {
            OracleConnection con = selectCommand.Connection;
            bool opened = con.State != ConnectionState.Open;
            if (opened)
            {
                con.Open();
            }
            try
            {
                using (MySqlCommand cmd = selectCommand.ToMySql())
                using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                {
                    return da.Fill(dataSet, srcTable);
                }
            }
            finally
            {
                if (opened)
                {
                    con.Close();
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
