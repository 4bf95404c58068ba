/*
 * Pins the exact text produced by Common's result and error lines, by the byte formatting helpers,
 * and by the ToString of DEVICE_INFO, DEVICE_BASE_INFO and Equipment.strequip_number. Each
 * assertion compares whole strings, so changing a separator, a field order or a default breaks
 * them.
 */
using System.Collections.Generic;
using VS802_Update.Cls;
using Xunit;

namespace VS802_Update.Tests
{
    public class CommonTests
    {
        [Fact]
        public void ResultLinesNameTheUpdatedDevicesAndTheErrors()
        {
            var devices = new List<DEVICE_INFO>
            {
                new DEVICE_INFO { dest_ip = "192.168.1.10", result = true },
                new DEVICE_INFO { dest_ip = "192.168.1.11", result = false },
                new DEVICE_INFO { dest_ip = "192.168.1.12", result = true },
            };
            // Only devices with result true appear, in list order and each followed by ";", so .11
            // is left out.
            Assert.Equal("UpdateSuccess:192.168.1.10;192.168.1.12;", Common.PrintVS802UpdateResult(devices));

            var baseDevices = new List<DEVICE_BASE_INFO>
            {
                new DEVICE_BASE_INFO { dest_ip = "10.0.0.1" },
                new DEVICE_BASE_INFO { dest_ip = "10.0.0.2" },
            };
            // DEVICE_BASE_INFO carries no result, so every entry is listed.
            Assert.Equal("UpdateSuccess:10.0.0.1;10.0.0.2;", Common.PrintVS802UpdateResult(baseDevices));

            // Error codes: 1 for IP, 2 for port, 3 for cancel; the plain error line has no code.
            Assert.Equal("UpdateError:1", Common.PrintUpdateErrorByIP());
            Assert.Equal("UpdateError:2", Common.PrintUpdateErrorByPort());
            Assert.Equal("UpdateError:3", Common.PrintUpdateErrorByCancel());
            Assert.Equal("UpdateError", Common.PrintUpdateError());
        }

        [Fact]
        public void BytesAndRecordsAreFormatted()
        {
            byte[] bytes = { 0x01, 0xAE, 0x00, 0xCF };
            // Starts at index 1 and takes three bytes as uppercase hex with no separator: AE, 00,
            // CF.
            Assert.Equal("AE00CF", Common.ToHexString2(bytes, 1, 3));
            // Takes the first two bytes, each followed by a space.
            Assert.Equal("01 AE ", Common.ByteToString(bytes, 2));
            // Ten digits are grouped 4-4-2 with dashes.
            Assert.Equal("1234-5678-90", new Equipment { equip_number = "1234567890" }.strequip_number);

            var info = new DEVICE_INFO
            {
                cid = new byte[] { 0xB0, 0x01, 0x0A, 0xFF },
                version = "V.1.1.1",
                dev_model = "VS800-SA",
                sec_code = "20110606",
                local_port = 8000,
                dest_addr = new byte[] { 1, 2, 3, 4, 5, 171 },
                dest_ip = "192.168.1.10",
                result = true,
                progress = 100,
            };
            // cid is hex, while dest_addr is decimal with at least two digits per byte and no
            // separator (1 gives 01, 171 gives 171). Unset stat and try_count show their defaults.
            Assert.Equal("cid=B0010AFF; version=V.1.1.1; dev_model=VS800-SA; sec_code=20110606; local_port=8000; "
                + "dest_addr=0102030405171; dest_ip=192.168.1.10; stat=STA_IDEL; result=True; progress=100; try_count=0; ",
                info.ToString());

            var baseInfo = new DEVICE_BASE_INFO
            {
                dest_addr = new byte[] { 0, 17, 34, 51, 68, 85 },
                dest_ip = "192.168.1.10",
                mac = "00-11-22-33-44-55",
                software_version = "V2.0",
                hardware_version = "H1",
            };
            // Here dest_addr is plain decimal separated by spaces, and the fields are joined by
            // commas with none at the end.
            Assert.Equal("dest_addr=0 17 34 51 68 85,dest_ip=192.168.1.10,mac=00-11-22-33-44-55,software_version=V2.0,hardware_version=H1",
                baseInfo.ToString());
        }
    }
}
