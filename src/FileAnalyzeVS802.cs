/*
 * Splits an update package into files under the application's temp folder. For upgrade_type 0,
 * Analyze_all_files reads fixed offsets of the package to extract the bootloader, recovery image,
 * partition table, app info and app image. It then passes the FAT image, which starts at 0x400000,
 * to the native Fat_analyze.dll. File_analyze mounts each partition, and Creat_folder and
 * Creat_file walk its directory tree and copy every file out under temp\files. The native calls
 * take no handles, so they act on whatever was last mounted or opened, and the order init, mount,
 * open, read, close has to be kept. For upgrade_type 1 the whole package is copied unchanged.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;

namespace VS802_Update.Cls
{
   public class FileAnalyzeVS802
    {
        #region 引入外部fat解析文件
        /// <summary>
        /// Called first, from File_analyze, with the whole FAT image, its length and the first 396
        /// bytes of the partition table, before any partition is mounted.
        /// </summary>
        [DllImport("Fat_analyze.dll", EntryPoint = "Fatfs_Lib_Init", CallingConvention = CallingConvention.Cdecl)]
        public static extern FRESULT Fatfs_Lib_Init(byte[] fatfs, uint len, byte[] partition);
        [DllImport("Fat_analyze.dll", EntryPoint = "f_mount", CallingConvention = CallingConvention.Cdecl)]
        public static extern FRESULT f_mount(string path);
        [DllImport("Fat_analyze.dll", EntryPoint = "f_opendir", CallingConvention = CallingConvention.Cdecl)]
        public static extern FRESULT f_opendir(string path);
        [DllImport("Fat_analyze.dll", EntryPoint = "f_open", CallingConvention = CallingConvention.Cdecl)]
        public static extern FRESULT f_open(string path);
        [DllImport("Fat_analyze.dll", EntryPoint = "f_read", CallingConvention = CallingConvention.Cdecl)]
        public static extern FRESULT f_read(byte[] buff, uint btr, ref uint br);
        /// <summary>
        /// Each call fills the name and attribute buffers with one directory entry, plus its name
        /// length and file length; Creat_folder keeps calling it until the result is not FR_OK.
        /// </summary>
        [DllImport("Fat_analyze.dll", EntryPoint = "f_readdir_extern", CallingConvention = CallingConvention.Cdecl)]
        public static extern FRESULT f_readdir_extern(byte[] names, byte[] atr, ref uint name_len, ref uint file_len);
        [DllImport("Fat_analyze.dll", EntryPoint = "f_closedir", CallingConvention = CallingConvention.Cdecl)]
        public static extern FRESULT f_closedir();
        [DllImport("Fat_analyze.dll", EntryPoint = "f_close", CallingConvention = CallingConvention.Cdecl)]
        public static extern FRESULT f_close();

        //fat信息结构体
       public struct FATFS
        {
            public byte fs_type;	/* FAT32/16/12 */
            public byte drv;		/* Physical drive number */
            public byte n_fats;		/* Number of FAT copies */
            public byte wflag;		/* win[] flag (b0:dirty) */
            public byte fsi_flag;	/* FSINFO flags (b7:disabled, b0:dirty) */
            public ushort id;			/* File system mount ID */
            public ushort n_rootdir;	/* Number of root directory entries (0 on FAT32) */
            public ushort csize;		/* Cluster size [sectors] */
            public ushort ssize;
            public uint last_clst;	/* Last allocated cluster */
            public uint free_clst;	/* Number of free clusters */
            public uint cdir;			/* Current directory start cluster (0:root) */
            public uint n_fatent;		/* Number of FAT entries (= number of clusters + 2) */
            public uint fsize;		/* Sectors per FAT */
            public uint volbase;		/* Volume start sector */
            public uint fatbase;		/* FAT start sector */
            public uint dirbase;		/* Root directory start sector (FAT32:Cluster#) */
            public uint database;		/* Data start sector */
            public uint winsect;		/* Current sector appearing in the win[] */
            public byte[] win;	/* Disk access window for Directory/FAT */
        }

       /// <summary>
       /// Result codes of the native calls. Only FR_OK is tested; any other value is treated as a
       /// failure, or as the end of the listing while a directory is being read.
       /// </summary>
       public enum FRESULT
       {
           FR_OK = 0, /* (0) Succeeded */
           FR_DISK_ERR, /* (1) A hard error occured in the low level disk I/O layer */
           FR_INT_ERR, /* (2) Assertion failed */
           FR_NOT_READY, /* (3) The physical drive cannot work */
           FR_NO_FILE, /* (4) Could not find the file */
           FR_NO_PATH, /* (5) Could not find the path */
           FR_INVALID_NAME, /* (6) The path name format is invalid */
           FR_DENIED, /* (7) Acces denied due to prohibited access or directory full */
           FR_EXIST, /* (8) Acces denied due to prohibited access */
           FR_INVALID_OBJECT, /* (9) The file/directory object is invalid */
           FR_WRITE_PROTECTED, /* (10) The physical drive is write protected */
           FR_INVALID_DRIVE, /* (11) The logical drive number is invalid */
           FR_NOT_ENABLED, /* (12) The volume has no work area */
           FR_NO_FILESYSTEM, /* (13) There is no valid FAT volume on the physical drive */
           FR_MKFS_ABORTED, /* (14) The f_mkfs() aborted due to any probrem */
           FR_TIMEOUT, /* (15) Could not get a grant to access the volume within defined period */
           FR_LOCKED, /* (16) The operation is rejected according to the file shareing policy */
           FR_NOT_ENOUGH_CORE, /* (17) LFN working buffer could not be allocated */
           FR_TOO_MANY_OPEN_FILES, /* (18) Too many opened files (> FF_FS_LOCK) */
           FR_INVALID_PARAMETER, /* (19) Given parameter is invalid */
       };
        #endregion
             
        /// <summary>
        /// Returns false with error set as soon as any read comes up short, and an empty error on
        /// success. Other upgrade_type values extract nothing but still return true.
        /// </summary>
        public bool Analyze_all_files(string path, bool bootloaderflag, bool recoveryflag, int upgrade_type, out string error)
        {
            //删除文件包分离文件夹下的所有文件和文件夹
            DeleteFolder(baseDirectory + @"temp\loader");
            // Clearing both output folders first keeps leftovers from an earlier package out of
            // this run. Directory.GetFileSystemEntries throws if either folder does not exist, so
            // both must exist before the call.
            DeleteFolder(baseDirectory + @"temp\files");

            // Layout read on the partial path: bootloader at 0 (0x10000 bytes), file table at
            // 0x10200, partition table at 0x11000 (0x1000 bytes), recovery data at 0x13000, app
            // info at 0xFF000 (0x1000 bytes, whose first four bytes hold the app length), app
            // image at 0x100000, and the FAT image from 0x400000 to the end.
            if (upgrade_type == 0)
            {
                full_update_flag = false;                                     //部分升级
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    //按顺序依次获取各文件大小，从而获取偏移地址
                    //获取bootloader.bin
                    if (bootloaderflag) //是否升级bootloader
                    {
                        //获取bootloader.bin
                        byte[] loader_buf = new byte[0x10000];
                        fs.Seek(0, SeekOrigin.Begin);
                        int readlen1 = fs.Read(loader_buf, 0, 0x10000);
                        // A short read means the package is smaller than the bootloader region,
                        // and the whole analysis fails with strError1.
                        if (readlen1 < 0x10000)
                        {
                            fs.Close();
                            error = strError1;
                            return false;
                        }
                        string bootloader_path = baseDirectory + @"temp\loader\" + "bootloader" + ".bin";
                        FileStream bootloader_fs = new FileStream(bootloader_path, FileMode.Create);
                        BinaryWriter bootloader_w = new BinaryWriter(bootloader_fs);
                        bootloader_w.Write(loader_buf);
                        bootloader_w.Close();
                        bootloader_fs.Close();
                    }
                    if (recoveryflag) //是否升级RECOVERY
                    {
                        // At 0x10200 a uint32 entry count (read with BitConverter) is followed by
                        // 32-byte entries: bytes 0-3 hold a length and bytes 16-31 a zero-padded
                        // name.
                        fs.Seek(0x10200, SeekOrigin.Begin);
                        byte[] Filenum_buf = new byte[4];
                        int numlen = fs.Read(Filenum_buf, 0, 4);
                        if (numlen < 4)
                        {
                            fs.Close();
                            error = strError1;
                            return false;
                        }
                        uint FileNum = BitConverter.ToUInt32(Filenum_buf, 0);

                        System.Console.WriteLine("文件个数 ：  " + FileNum);

                        uint Filelen = 0;
                        fs.Seek(0x10204, SeekOrigin.Begin);
                        // 32 bytes per entry, so a count of 3 reads 96 bytes starting at 0x10204.
                        byte[] FilenumMsg_buf = new byte[32 * FileNum];
                        if (fs.Read(FilenumMsg_buf, 0, 32 * (int)FileNum) < 32 * FileNum)
                        {
                            fs.Close();
                            error = strError1;
                            return false;
                        }

                        for (int i = 0; i < FileNum; i++)
                        {
                            byte[] Name_buf = new byte[16];
                            Array.Copy(FilenumMsg_buf, 16 + 32 * i, Name_buf, 0, 16);
                            string FileName = Encoding.Default.GetString(Name_buf);

                            // Names are padded with zero bytes, so they are trimmed before
                            // comparing. The first entry named RECOVERY supplies the length and
                            // ends the search; if none matches, Filelen stays 0 and an empty
                            // recovery.bin is written.
                            if (FileName.Trim('\0') == "RECOVERY")
                            {
                                byte[] Len_buf = new byte[4];
                                Array.Copy(FilenumMsg_buf, 32 * i, Len_buf, 0, 4);
                                Filelen = BitConverter.ToUInt32(Len_buf, 0);
                                break;
                            }
                        }

                        byte[] recovery_buf = new byte[Filelen];
                        // Recovery data always starts at 0x13000, whichever table entry matched;
                        // the entry only supplies the length.
                        fs.Seek(0x13000, SeekOrigin.Begin);
                        int readlen = fs.Read(recovery_buf, 0, (int)Filelen);
                        if (readlen < Filelen)
                        {
                            fs.Close();
                            error = strError1;
                            return false;
                        }
                        string recovery_path = baseDirectory + @"temp\loader\" + "recovery" + ".bin";
                        FileStream recovery_fs = new FileStream(recovery_path, FileMode.Create);
                        BinaryWriter recovery_w = new BinaryWriter(recovery_fs);
                        recovery_w.Write(recovery_buf);
                        recovery_w.Close();
                        recovery_fs.Close();
                    }

                    //获取分区信息表partition_table.bin
                    byte[] partition_buf = new byte[0x1000];
                    // The partition table is read even when neither flag is set, because
                    // File_analyze needs it to find the partitions.
                    fs.Seek(0x11000, SeekOrigin.Begin);
                    int readlen2 = fs.Read(partition_buf, 0, 0x1000);
                    if (readlen2 < 0x1000)
                    {
                        fs.Close();
                        error = strError1;
                        return false;
                    }
                    string partition_path = baseDirectory + @"temp\loader\" + "partition_table" + ".bin";
                    FileStream partition_fs = new FileStream(partition_path, FileMode.Create);
                    BinaryWriter partition_w = new BinaryWriter(partition_fs);
                    partition_w.Write(partition_buf);

                    partition_w.Close();
                    partition_fs.Close();

                    //写入FATFS信息app_info.bin
                    byte[] app_buf = new byte[0x1000];
                    // The whole 0x1000-byte app info block is saved as is, then read again below
                    // for its first four bytes.
                    fs.Seek(0xFF000, SeekOrigin.Begin);
                    int readlen3 = fs.Read(app_buf, 0, 0x1000);
                    if (readlen3 < 0x1000)
                    {
                        fs.Close();
                        error = strError1;
                        return false;
                    }
                    string appinfo_path = baseDirectory + @"temp\files\" + "app_info" + ".bin";
                    FileStream appinfo_fs = new FileStream(appinfo_path, FileMode.Create);
                    BinaryWriter appinfo_w = new BinaryWriter(appinfo_fs);
                    appinfo_w.Write(app_buf);

                    appinfo_w.Close();
                    appinfo_fs.Close();


                    //获取APP.bin
                    fs.Seek(0xFF000, SeekOrigin.Begin);
                    byte[] filesize_buf = new byte[4];
                    int readlen4 = fs.Read(filesize_buf, 0, 4);
                    if (readlen4 < 4)
                    {
                        fs.Close();
                        error = strError1;
                        return false;
                    }
                    // The first four bytes at 0xFF000 give the app image length, so a value of
                    // 0x20000 reads 0x20000 bytes starting at 0x100000.
                    uint Filesize = BitConverter.ToUInt32(filesize_buf, 0);
                    byte[] app1_buf = new byte[Filesize];
                    fs.Seek(0x100000, SeekOrigin.Begin);
                    int readlen5 = fs.Read(app1_buf, 0, (int)Filesize);
                    if (readlen5 < Filesize)
                    {
                        fs.Close();
                        error = strError1;
                        return false;
                    }
                    string app_path = baseDirectory + @"temp\files\" + "app" + ".bin";
                    FileStream app_fs = new FileStream(app_path, FileMode.Create);
                    BinaryWriter app_w = new BinaryWriter(app_fs);
                    app_w.Write(app1_buf);
                    app_w.Close();
                    app_fs.Close();

                    //获取APP1.bin
                    FileInfo f_info = new FileInfo(path);
                    // Everything from 0x400000 to end of file is the FAT disk image. A package
                    // shorter than 0x400000 is rejected.
                    long f_length = f_info.Length - 0x400000;
                    if (f_length < 0)
                    {
                        fs.Close();
                        error = strError1;
                        return false;
                    }
                    byte[] fatfs_buf = new byte[f_length];
                    fs.Seek(0x400000, SeekOrigin.Begin);
                    int readlen6 = fs.Read(fatfs_buf, 0, (int)f_length);
                    if (readlen6 < f_length)
                    {
                        fs.Close();
                        error = strError1;
                        return false;
                    }

                    fs.Close();

                    //解析文件
                    if (!File_analyze(partition_buf, fatfs_buf, out error))
                    {
                        return false;
                    }
                }
            }
            else if (upgrade_type == 1)
            {
                // DeleteFolder above has already emptied temp\files, so File.Copy, which does not
                // overwrite, finds no earlier VS802_Full_Update.bin in the way.
                full_update_flag = true;
                File.Copy(path, baseDirectory + @"temp\files\VS802_Full_Update.bin");
            }

            error = string.Empty;
            return true;
        }
        /// <summary>
        /// 删除文件夹下的所有文件和文件夹
        /// </summary>
        /// <param name="dir"></param>
        public void DeleteFolder(string dir)
        {
            // Read-only files have that attribute cleared first, because File.Delete refuses
            // read-only files.
            foreach (string d in Directory.GetFileSystemEntries(dir))
            {
                if (File.Exists(d))
                {
                    FileInfo fi = new FileInfo(d);
                    if (fi.Attributes.ToString().IndexOf("ReadOnly") != -1)
                        fi.Attributes = FileAttributes.Normal;
                    File.Delete(d);//直接删除其中的文件  
                }
                else
                {
                    DirectoryInfo d1 = new DirectoryInfo(d);
                    // Empty subfolders are removed. Non-empty ones are only emptied by the
                    // recursive call and stay in place, and dir itself is never deleted.
                    if (d1.GetFiles().Length == 0 && d1.GetDirectories().Length == 0)
                    {
                        Directory.Delete(d);
                    }
                    else
                    {
                        DeleteFolder(d1.FullName);////递归删除子文件夹
                    }
                }
            }
        }
        /// <summary>
        /// 解析文件
        /// </summary>
        /// <param name="fatfs"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public bool File_analyze(byte[] partition, byte[] fatfs, out string error)
        {
            // Only the first 396 bytes of the partition table go to the native init; partition
            // must hold at least that many bytes or Array.Copy throws.
            byte[] buff = new byte[396];
            Array.Copy(partition, 0, buff, 0, 396);
            try
            {
                if (Fatfs_Lib_Init(fatfs, (uint)fatfs.Length, buff) != FRESULT.FR_OK)
                {
                    error = strError2;
                    return false;
                }
            }
            catch
            {
                error = strError2;
                return false;
            }

            // Byte 51 holds the partition count, and each partition's two-byte drive name starts
            // at 53 + 34*i, so the second partition's name is bytes 87 and 88.
            int path_cnt = partition[51];                    //获取分区信息表中记录的分区个数
            string[] path_name = new string[path_cnt];       //获取分区的盘符
            byte[] path_byte = new byte[2];
            for (int i = 0; i < path_cnt; i++)
            {
                try
                {
                    Array.Copy(partition, 53 + 34 * i, path_byte, 0, 2);
                    path_name[i] = Encoding.Default.GetString(path_byte);
                    // Removing ':' and turning '/' into '\' makes a name such as "1:" into folder
                    // "1" under temp\files.
                    Directory.CreateDirectory(baseDirectory + "temp\\files\\" + path_name[i].Replace(":", "").Replace("/", "\\"));          //创建磁盘

                    // Each partition is mounted just before its tree is walked, so the walk reads
                    // from the partition mounted most recently.
                    FRESULT fret = f_mount(path_name[i]);            //挂载并读取磁盘
                    if (fret != FRESULT.FR_OK)
                    {
                        error = strError2;
                        return false;
                    }

                    if (!Creat_folder(path_name[i], out error))
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, for example from an invalid folder name, is returned as its
                    // full text and stops the loop over partitions.
                    error = ex.ToString();
                    return false;
                }
            }

            error = string.Empty;
            return true;
        }
        /// <summary>
        /// 创建目录及其下所有文件
        /// </summary>
        /// <param name="path"></param>
        /// <param name="error"></param>
        /// <returns></returns>
       private bool Creat_folder(string path,out string error)
        {
            // Every entry is read into lists and the directory is closed before any recursion. The
            // native library tracks one open directory with no handle, so reopening a subdirectory
            // mid-listing would take over the reads.
            FRESULT ret = f_opendir(path);      //打开目录
            byte[] name_buff = new byte[256];
            byte[] atr_buff = new byte[2];
            UInt32 name_len = 0;
            UInt32 file_len = 0;
            ret = f_readdir_extern(name_buff, atr_buff, ref name_len, ref file_len);

            List<string> get_name = new List<string>();
            List<string> get_attr = new List<string>();
            List<UInt32> get_len = new List<UInt32>();

            while (ret == FRESULT.FR_OK)
            {
                string dir_name = Encoding.Default.GetString(name_buff, 0, (int)name_len);
                // Only the first attribute byte is used: a byte that decodes to "1" marks a
                // directory, and any other value marks a file.
                string dir_atr = Encoding.Default.GetString(atr_buff, 0, 1);

                get_name.Add(dir_name);
                get_attr.Add(dir_atr);
                get_len.Add(file_len);
                ret = f_readdir_extern(name_buff, atr_buff, ref name_len, ref file_len);
            }
            f_closedir();

            for (int i = 0; i < get_name.Count; i++)
            {
                if (get_attr[i].Equals("1"))
                {
                    // For partition "1:" and entry "cfg", tmp_path is temp\files\1:\cfg, which
                    // becomes temp\files\1\cfg once ':' is removed.
                    string tmp_path = local_path + "\\" + path + "\\" + get_name[i];
                    string dir_path = baseDirectory + tmp_path.Replace(":", "").Replace("/", "\\");
                    // Entry names come from the image, so a name containing ".." could resolve
                    // outside temp\files; such a path ends the whole analysis with strError1.
                    if (!IsInsideFilesFolder(dir_path))
                    {
                        error = strError1;
                        return false;
                    }
                    Directory.CreateDirectory(dir_path);
                    // The native path keeps '/' separators, such as "1:/cfg", while the local
                    // folder uses '\'.
                    if (!Creat_folder(path + "/" + get_name[i], out error))
                    {
                        return false;
                    }
                }
                else
                {
                    string file_name = path + "/" + get_name[i];
                    // The file size recorded in the directory listing decides how many bytes
                    // Creat_file reads and expects.
                    if (!Creat_file(file_name, get_len[i], out error))
                    {
                        return false;
                    }
                }
            }
            error = string.Empty;
            return true;
        }
       /// <summary>
       /// 创建文件
       /// </summary>
       /// <param name="file_name"></param>
       /// <param name="file_size"></param>
       /// <param name="error"></param>
       /// <returns></returns>
       private bool Creat_file(string file_name, UInt32 file_size, out string error)
        {
            FRESULT ret = FRESULT.FR_DISK_ERR;
            try
            {
                // An exception thrown by the native call is caught here, and the file is closed
                // before returning its text as the error.
                ret = f_open(file_name);       //打开文件
            }
            catch (Exception ex)
            {
                f_close();
                error = ex.ToString();
                return false;
            }

            if (ret == FRESULT.FR_OK)
            {
                try
                {
                    // The buffer is sized from the listing, and the file counts as read only when
                    // f_read returns FR_OK and exactly file_size bytes.
                    byte[] data = new byte[file_size];
                    uint data_len = 0;

                    try
                    {
                        ret = f_read(data, file_size, ref data_len);
                    }
                    catch
                    {
                        f_close();
                        error = strError2;
                        return false;
                    }
                    if (ret == FRESULT.FR_OK && data_len == file_size)
                    {
                        string path = local_path + "\\" + file_name;
                        string out_path = baseDirectory + path.Replace(":", "").Replace("/", "\\");
                        if (!IsInsideFilesFolder(out_path))
                        {
                            f_close();
                            error = strError1;
                            return false;
                        }
                        // FileMode.Create overwrites any existing file of the same name.
                        using (FileStream fs = new FileStream(out_path, FileMode.Create))
                        {
                            BinaryWriter w = new BinaryWriter(fs);
                            w.Write(data, 0, (int)file_size);

                            w.Close();
                            fs.Close();
                        }

                        // Every branch after f_open calls f_close, so each return leaves no file
                        // open in the native library before the next f_open.
                        f_close();
                    }
                    else
                    {
                        f_close();
                        // The message reports bytes read next to the expected size, to show a
                        // short read apart from a failed open.
                        error = file_name + "读取出错 read_len ：" + data_len + " file_size" + file_size;
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    f_close();
                    error = ex.ToString();
                    return false;
                }
            }
            else
            {
                f_close();
                error = file_name + "打开出错";
                return false;
            }

            error = string.Empty;
            return true;
        }

       /// <summary>
       /// The trailing directory separator keeps a sibling such as "temp\files2" from matching the
       /// "temp\files" prefix. Case is ignored to match Windows paths.
       /// </summary>
       private bool IsInsideFilesFolder(string target)
       {
           // GetFullPath resolves ".." segments before the comparison, so "temp\files\..\x" is
           // checked as "temp\x" and rejected.
           string root = Path.GetFullPath(baseDirectory + local_path).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
           string full = Path.GetFullPath(target);
           return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
       }

        /// <summary>
        /// Relative to baseDirectory and used both for output paths and for the containment check,
        /// so it has to match the literal temp\files paths used in Analyze_all_files and
        /// File_analyze.
        /// </summary>
        public string local_path = "temp\\files";
        private string strError1 = "解析错误！";
        private string strError2 = "解析文件失败！";
        /// <summary>
        /// Set by Analyze_all_files: false for the partial split, true for the full copy, and left
        /// unchanged for any other upgrade_type.
        /// </summary>
        public bool full_update_flag = false;

        /// <summary>
        /// The application base directory, which ends with a separator, so plain string
        /// concatenation builds the temp paths.
        /// </summary>
        public string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
   }
}
