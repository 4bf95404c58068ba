/*
 * Persists discovered devices in the SQLite table Equipment. Every call goes through Execute or
 * Query, which open a fresh connection, bind values by position as @p0, @p1 and so on, and close
 * it again. The constructor creates the table, so an instance is ready as soon as it exists. Add
 * maps a DEVICE_BASE_INFO onto the columns, and the lookups turn rows back into Equipment through
 * Read.
 */
using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;

namespace VS802_Update.Cls
{
    /// <summary>
    /// Equipment records in the SQLite table Equipment, which is created when missing.
    /// </summary>
    public class EquipmentFactory : EquipmentBaseFactory
    {
        /// <summary>
        /// Kept for every call; no connection stays open between calls.
        /// </summary>
        private string connectionString;

        public EquipmentFactory(string connectionString)
        {
            this.connectionString = connectionString;
            // IF NOT EXISTS lets a new instance reuse an existing database file without error.
            Execute(connectionString, "CREATE TABLE IF NOT EXISTS Equipment (id INTEGER PRIMARY KEY AUTOINCREMENT, equip_type TEXT, equip_number TEXT, equip_xinghao TEXT, hardware_version TEXT, software_version TEXT, MCU_version TEXT, IP TEXT, MAC TEXT, comments TEXT, sec_code TEXT, protocol TEXT)");
        }

        public override List<Equipment> GetListByEquip_type(string equip_type)
        {
            // Exact match with no ORDER BY, so rows come back in whatever order SQLite returns
            // them.
            return Query(connectionString, Read, "SELECT * FROM Equipment WHERE equip_type = @p0", equip_type);
        }

        public override List<Equipment> GetListByEquip_number(string equip_number)
        {
            return Query(connectionString, Read, "SELECT * FROM Equipment WHERE equip_number = @p0", equip_number);
        }

        /// <summary>
        /// Removes every row but does not reset the AUTOINCREMENT counter, so later ids keep
        /// rising; failures surface as exceptions, never as false.
        /// </summary>
        public override bool Del()
        {
            Execute(connectionString, "DELETE FROM Equipment");
            return true;
        }

        /// <summary>
        /// A device reports no separate type or number, so its model and production code stand for them.
        /// </summary>
        public override void Add(DEVICE_BASE_INFO dev_info)
        {
            // The eleven values fill @p0 to @p10 strictly by position, so reordering either the
            // column list or the arguments shifts data into the wrong columns.
            Execute(connectionString, "INSERT INTO Equipment (equip_type, equip_number, equip_xinghao, hardware_version, software_version, MCU_version, IP, MAC, comments, sec_code, protocol) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10)",
                dev_info.dev_model, dev_info.sec_code, dev_info.dev_model, dev_info.hardware_version, dev_info.software_version, dev_info.mcu_version,
                dev_info.dest_ip, dev_info.mac, dev_info.comments, dev_info.sec_code, dev_info.protocol);
        }

        /// <summary>
        /// SQLite returns INTEGER as a long, hence Convert.ToInt32; "as string" turns a NULL column
        /// into null instead of throwing.
        /// </summary>
        private static Equipment Read(SqliteDataReader reader)
        {
            Equipment model = new Equipment();
            model.id = Convert.ToInt32(reader["id"]);
            model.equip_type = reader["equip_type"] as string;
            model.equip_number = reader["equip_number"] as string;
            model.equip_xinghao = reader["equip_xinghao"] as string;
            model.hardware_version = reader["hardware_version"] as string;
            model.software_version = reader["software_version"] as string;
            model.MCU_version = reader["MCU_version"] as string;
            model.IP = reader["IP"] as string;
            model.MAC = reader["MAC"] as string;
            model.comments = reader["comments"] as string;
            model.sec_code = reader["sec_code"] as string;
            model.protocol = reader["protocol"] as string;
            return model;
        }

        /// <summary>
        /// Runs sql with values bound to @p0, @p1, ... in order. Also used by Update_historyFactory.
        /// </summary>
        internal static void Execute(string connectionString, string sql, params object[] values)
        {
            // A null reader function makes Query skip reading rows, and its empty list is
            // discarded.
            Query<object>(connectionString, null, sql, values);
        }

        internal static List<T> Query<T>(string connectionString, Func<SqliteDataReader, T> read, string sql, params object[] values)
        {
            List<T> list = new List<T>();
            using (SqliteConnection conn = new SqliteConnection(connectionString))
            using (SqliteCommand cmd = new SqliteCommand(sql, conn))
            {
                conn.Open();
                // Example: values ("VS802", "2011") bind @p0 = "VS802" and @p1 = "2011", keeping
                // the values out of the SQL text.
                for (int i = 0; i < values.Length; i++)
                {
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                }
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    // The null check comes first, so statements run through Execute never step
                    // through rows and the list stays empty.
                    while (read != null && reader.Read())
                    {
                        list.Add(read(reader));
                    }
                }
            }
            return list;
        }
    }
}
