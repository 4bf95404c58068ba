/*
 * Builds an update request from the command line, stores one device record per IP argument in the
 * SQLite file beside the executable, then reads those records back by device type. It then splits
 * the package into the temp folders and prints each device's IP. It exits with 2 for too few
 * arguments, 1 when the package cannot be split, and 0 otherwise.
 */
using System;
using System.IO;
using VS802_Update.Cls;

namespace VS802_Update.Example
{
    /// <summary>
    /// Splits an update package for the devices given on the command line:
    /// Example.exe package 0|1 device_type device_ip...
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // Needs the package, the mode, the type and at least one IP; "pkg 0 VS802" alone gets
            // the usage line.
            if (args.Length < 4)
            {
                Console.WriteLine("Example.exe <package> <0|1> <device type> <device IP>...");
                return 2;
            }
            UpdatePara para = new UpdatePara();
            para.UpadateFilePath = args[0];
            // int.Parse throws on a non-numeric mode; per the analyzer tests, 0 splits the package
            // and 1 copies it whole.
            para.UpadateUpgrade_type = int.Parse(args[1]);
            para.Devleixing = args[2];
            para.BootloaderFlag = true;
            para.RecoveryFlag = true;

            // 记录发现的设备
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            EquipmentBaseFactory equipment = new EquipmentFactory("Data Source=" + baseDirectory + "VS802_Update.db");
            equipment.Del();
            for (int i = 3; i < args.Length; i++)
            {
                DEVICE_BASE_INFO dev_info = new DEVICE_BASE_INFO();
                dev_info.dev_model = para.Devleixing;
                dev_info.dest_ip = args[i];
                equipment.Add(dev_info);
            }
            para.Updatelist = equipment.GetListByEquip_type(para.Devleixing);

            // 分离升级包
            Directory.CreateDirectory(baseDirectory + @"temp\loader");
            // Both folders must exist before the analyzer writes into them; CreateDirectory leaves
            // existing ones alone.
            Directory.CreateDirectory(baseDirectory + @"temp\files");
            string error;
            FileAnalyzeVS802 analyzer = new FileAnalyzeVS802();
            if (!analyzer.Analyze_all_files(para.UpadateFilePath, para.BootloaderFlag, para.RecoveryFlag, para.UpadateUpgrade_type, out error))
            {
                Console.WriteLine(error);
                Common.PrintUpdateError();
                Console.WriteLine();
                return 1;
            }
            foreach (Equipment e in para.Updatelist)
            {
                Console.WriteLine(e.IP);
            }
            return 0;
        }
    }
}
