/*
 * Logs update attempts in the SQLite table Update_history, reusing EquipmentFactory's Execute and
 * Query for connections and binding. Add stamps each row with the local time as fixed-width
 * "yyyy-MM-dd HH:mm:ss" text and a result word. GetListBy filters on those same strings, so
 * comparing the text orders times correctly. Del_exceed_5000_records trims the table by id to the
 * newest 5000 rows.
 */
using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;

namespace VS802_Update.Cls
{
    /// <summary>
    /// Update history records in the SQLite table Update_history, which is created when missing.
    /// Lists come newest first.
    /// </summary>
    public class Update_historyFactory : Update_historytBaseFactory
    {
        /// <summary>
        /// Stored in the success column and matched by GetListBy; changing either word stops old
        /// rows from matching.
        /// </summary>
        private const string Success = "成功";
        private const string Failure = "失败";
        private string connectionString;

        public Update_historyFactory(string connectionString)
        {
            this.connectionString = connectionString;
            EquipmentFactory.Execute(connectionString, "CREATE TABLE IF NOT EXISTS Update_history (id INTEGER PRIMARY KEY AUTOINCREMENT, equip_type TEXT, equip_number TEXT, old_version TEXT, new_version TEXT, time TEXT, success TEXT)");
        }

        public override List<Update_history> GetList()
        {
            return EquipmentFactory.Query(connectionString, Read, "SELECT * FROM Update_history ORDER BY id DESC");
        }

        /// <summary>
        /// An empty type or number matches any. upgrade_result_comboboxSelectedIndex 0 matches every
        /// result, 1 successes and 2 failures.
        /// </summary>
        public override List<Update_history> GetListBy(string devTypeValue, string search_number, DateTime datetime1, DateTime datetime2, int upgrade_result_comboboxSelectedIndex)
        {
            // Example: index 1 gives Success and 2 gives Failure; any other value, such as 0 or 3,
            // gives "", which switches the result filter off through @p4 = ''.
            string result = upgrade_result_comboboxSelectedIndex == 1 ? Success : upgrade_result_comboboxSelectedIndex == 2 ? Failure : "";
            // Null type and number become "", so they match everything: instr with an empty needle
            // returns 1. A NULL equip_number makes instr NULL, so that row never matches. Both
            // time bounds are inclusive. Example: number "0602" matches "2011060602" but not
            // "2011060601".
            return EquipmentFactory.Query(connectionString, Read,
                "SELECT * FROM Update_history WHERE (@p0 = '' OR equip_type = @p0) AND instr(equip_number, @p1) > 0 AND time >= @p2 AND time <= @p3 AND (@p4 = '' OR success = @p4) ORDER BY id DESC",
                devTypeValue ?? "", search_number ?? "", datetime1.ToString("yyyy-MM-dd HH:mm:ss"), datetime2.ToString("yyyy-MM-dd HH:mm:ss"), result);
        }

        public override List<Update_history> GetListByEquip_type(string equip_type)
        {
            return EquipmentFactory.Query(connectionString, Read, "SELECT * FROM Update_history WHERE equip_type = @p0 ORDER BY id DESC", equip_type);
        }

        public override List<Update_history> GetListByEquip_number(string equip_number)
        {
            return EquipmentFactory.Query(connectionString, Read, "SELECT * FROM Update_history WHERE equip_number = @p0 ORDER BY id DESC", equip_number);
        }

        public override bool Del_exceed_5000_records()
        {
            // The subquery picks the 5000 highest ids and every other row is deleted; with 5003
            // rows the three oldest go, and with 5000 or fewer nothing changes.
            EquipmentFactory.Execute(connectionString, "DELETE FROM Update_history WHERE id NOT IN (SELECT id FROM Update_history ORDER BY id DESC LIMIT 5000)");
            return true;
        }

        /// <summary>
        /// old_version is the board's version before the update, new_version the package's.
        /// </summary>
        public override void Add(DEVICE_INFO dev_info)
        {
            // The time comes from the local clock at insert, and the bool result becomes one of
            // the two stored words.
            EquipmentFactory.Execute(connectionString, "INSERT INTO Update_history (equip_type, equip_number, old_version, new_version, time, success) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                dev_info.dev_model, dev_info.sec_code, dev_info.software_version, dev_info.version,
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), dev_info.result ? Success : Failure);
        }

        /// <summary>
        /// Same pattern as EquipmentFactory.Read; time comes back as the stored text, not as a
        /// DateTime.
        /// </summary>
        private static Update_history Read(SqliteDataReader reader)
        {
            Update_history model = new Update_history();
            model.id = Convert.ToInt32(reader["id"]);
            model.equip_type = reader["equip_type"] as string;
            model.equip_number = reader["equip_number"] as string;
            model.old_version = reader["old_version"] as string;
            model.new_version = reader["new_version"] as string;
            model.time = reader["time"] as string;
            model.success = reader["success"] as string;
            return model;
        }
    }
}
