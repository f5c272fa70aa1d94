/*
 * Gives a test database rows that go away with it. Add inserts a row from an object's properties
 * and Track records it, and Dispose deletes each tracked row by matching all of its properties.
 * Every statement opens its own MySqlConnection from the MyConn setting and binds values as
 * parameters named after the properties. Key hands out the random numbers that tests build names
 * and ids from.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using GARTALIN;
using MySql.Data.MySqlClient;

namespace Tests
{
    /// <summary>
    /// Rows a test makes in the project's MariaDB, written with parameters straight through
    /// MySql.Data, and deleted again when the test is done.
    /// </summary>
    public sealed class Rows : IDisposable
    {
        public static readonly string OraConn = ConfigurationManager.AppSettings["OraConn"];
        public static readonly string MyConn = ConfigurationManager.AppSettings["MyConn"];
        private static readonly Random random = new Random();
        private readonly List<Tuple<string, object>> made = new List<Tuple<string, object>>();

        /// <summary>A number no other test uses.</summary>
        public static int Key()
        {
            // Random is not thread-safe, so calls are serialized; keys run from 100000 up to
            // int.MaxValue - 1.
            lock (random)
            {
                return random.Next(100000, int.MaxValue);
            }
        }

        public static AuditBusinessLogic Logic(DataBaseTypes type = DataBaseTypes.Oracle)
        {
            // Oracle uses the OraConn setting name; any other type uses MyConn.
            return new AuditBusinessLogic(type, type == DataBaseTypes.Oracle ? "OraConn" : "MyConn");
        }

        /// <summary>Inserts one row whose columns are the properties of values.</summary>
        public Rows Add(string table, object values)
        {
            var props = values.GetType().GetProperties();
            // For new { id = 5, pid = "F5" } this runs insert into FILELIST (`id`,`pid`) values
            // (@id,@pid).
            Exec(string.Format("insert into {0} ({1}) values ({2})", table,
                string.Join(",", props.Select(p => "`" + p.Name + "`")), string.Join(",", props.Select(p => "@" + p.Name))), values);
            return Track(table, values);
        }

        /// <summary>Deletes, when the test is done, the rows of table that match values.</summary>
        public Rows Track(string table, object values)
        {
            // Only records the match; deletion waits for Dispose. A record with fewer properties,
            // such as add_user alone, removes every row carrying that value.
            made.Add(Tuple.Create(table, values));
            return this;
        }

        public static object Scalar(string sql, object values = null)
        {
            using (var con = new MySqlConnection(MyConn))
            using (var cmd = Command(con, sql, values))
            {
                con.Open();
                return cmd.ExecuteScalar();
            }
        }

        private static void Exec(string sql, object values)
        {
            using (var con = new MySqlConnection(MyConn))
            using (var cmd = Command(con, sql, values))
            {
                con.Open();
                cmd.ExecuteNonQuery();
            }
        }

        private static MySqlCommand Command(MySqlConnection con, string sql, object values)
        {
            var cmd = new MySqlCommand(sql, con);
            if (values != null)
            {
                foreach (var p in values.GetType().GetProperties())
                {
                    // Each property name becomes the @name that sql must use.
                    cmd.Parameters.AddWithValue("@" + p.Name, p.GetValue(values));
                }
            }
            return cmd;
        }

        public void Dispose()
        {
            foreach (var row in made)
            {
                var props = row.Item2.GetType().GetProperties();
                // <=> is MySQL's null-safe equality, so a null property matches a NULL column;
                // deletes run in the order the rows were tracked.
                Exec(string.Format("delete from {0} where {1}", row.Item1,
                    string.Join(" and ", props.Select(p => "`" + p.Name + "` <=> @" + p.Name))), row.Item2);
            }
        }
    }
}
