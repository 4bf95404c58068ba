/*
 * Round-trips records through EquipmentFactory and Update_historyFactory, used through their base
 * types, on a fresh SQLite file per test. The constructors create the tables, and Dispose deletes
 * the file. The checks cover column mapping, filtering, ordering and pruning.
 */
using System;
using System.IO;
using System.Linq;
using VS802_Update.Cls;
using Xunit;

namespace VS802_Update.Tests
{
    public class StoreTests : IDisposable
    {
        private readonly string file = Path.Combine(Path.GetTempPath(), "vs802_" + Guid.NewGuid().ToString("N") + ".db");
        /// <summary>
        /// Each store call opens the file by this path, and the first call creates it.
        /// </summary>
        private string connectionString => "Data Source=" + file;

        public void Dispose()
        {
            // File.Delete does not throw when the file was never created.
            File.Delete(file);
        }

        [Fact]
        public void EquipmentIsFoundByTypeAndNumberAndDeleted()
        {
            EquipmentBaseFactory store = new EquipmentFactory(connectionString);
            // Every field differs, so the assertion below catches any shifted column; dev_model
            // fills both type and equip_xinghao, and sec_code fills both number and sec_code.
            store.Add(new DEVICE_BASE_INFO { dev_model = "VS802", sec_code = "2011060601", dest_ip = "192.168.1.10", mac = "00-11-22-33-44-55",
                hardware_version = "H1", software_version = "V1.0", mcu_version = "M1", comments = "hall", protocol = "V1.0" });
            store.Add(new DEVICE_BASE_INFO { dev_model = "VS800-SA", sec_code = "2011060602", dest_ip = "192.168.1.11" });

            Equipment byType = store.GetListByEquip_type("VS802").Single();
            Assert.Equal(new[] { "VS802", "2011060601", "VS802", "H1", "V1.0", "M1", "192.168.1.10", "00-11-22-33-44-55", "hall", "2011060601", "V1.0" },
                new[] { byType.equip_type, byType.equip_number, byType.equip_xinghao, byType.hardware_version, byType.software_version, byType.MCU_version,
                    byType.IP, byType.MAC, byType.comments, byType.sec_code, byType.protocol });
            Equipment byNumber = store.GetListByEquip_number("2011060602").Single();
            Assert.Equal("192.168.1.11", byNumber.IP);
            // AUTOINCREMENT gives the two rows different ids.
            Assert.NotEqual(byType.id, byNumber.id);

            // After Del both lookups come back empty.
            Assert.True(store.Del());
            Assert.Empty(store.GetListByEquip_type("VS802"));
            Assert.Empty(store.GetListByEquip_number("2011060602"));
        }

        [Fact]
        public void HistoryIsFilteredByResultTimeAndNumber()
        {
            Update_historytBaseFactory store = new Update_historyFactory(connectionString);
            store.Add(new DEVICE_INFO { dev_model = "VS802", sec_code = "2011060601", software_version = "V1.0", version = "V2.0", result = true });
            store.Add(new DEVICE_INFO { dev_model = "VS802", sec_code = "2011060602", software_version = "V1.1", version = "V2.0", result = false });
            // A window from a minute before to a minute after now covers both timestamps taken
            // with DateTime.Now by Add.
            DateTime from = DateTime.Now.AddMinutes(-1), to = DateTime.Now.AddMinutes(1);

            Update_history success = store.GetListBy("VS802", "", from, to, 1).Single();
            Assert.Equal(new[] { "2011060601", "V1.0", "V2.0" }, new[] { success.equip_number, success.old_version, success.new_version });
            Update_history failure = store.GetListBy("", "", from, to, 2).Single();
            Assert.Equal("2011060602", failure.equip_number);
            Assert.NotEqual(success.success, failure.success);
            Assert.Equal(2, store.GetListBy("", "", from, to, 0).Count);
            // A window ending at from lies before both inserts, so nothing matches.
            Assert.Empty(store.GetListBy("", "", from.AddDays(-1), from, 0));
            Assert.Empty(store.GetListBy("VS800-SA", "", from, to, 0));
            // "0602" is a substring of the second number only.
            Assert.Equal("2011060602", store.GetListBy("", "0602", from, to, 0).Single().equip_number);
            // GetList is newest first, so the second Add comes first.
            Assert.Equal(new[] { "2011060602", "2011060601" }, store.GetList().Select(h => h.equip_number));
        }

        [Fact]
        public void PruningKeepsTheNewest5000Records()
        {
            Update_historytBaseFactory store = new Update_historyFactory(connectionString);
            // sec_code "0" to "5002" ends up in equip_number, in insertion order.
            for (int i = 0; i < 5003; i++)
            {
                store.Add(new DEVICE_INFO { sec_code = i.ToString() });
            }

            Assert.True(store.Del_exceed_5000_records());
            var numbers = store.GetList().Select(h => h.equip_number).ToList();
            Assert.Equal(5000, numbers.Count);
            // The newest row, "5002", comes first and the oldest survivor is "3"; "0", "1" and "2"
            // were pruned.
            Assert.Equal("5002", numbers.First());
            Assert.Equal("3", numbers.Last());
        }
    }
}
