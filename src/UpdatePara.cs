/*
 * Holds the settings of one update run as plain get/set properties over private fields. It does no
 * validation, and gives no defaults beyond the field types, so every reference property starts
 * null until assigned.
 */
using System.Collections.Generic;

namespace VS802_Update.Cls
{
    public class UpdatePara
    {
        private string devicetype;
        private string version;
        private string filepath;
        private int upgraded_type;
        private bool broadcastflag;
        private bool bootloaderflag;
        private bool recoveryflag;
        private List<Equipment> updatelist;

        public string Devleixing {
            get { return devicetype;}
            set {devicetype = value;}
        }
        public string Version_file {
            get {return version;}
            set {version = value;}
        }
        public string UpadateFilePath
        {
            get { return  filepath;}
            set { filepath = value;}
        }
        /// <summary>
        /// Stored as given; FileAnalyzeVS802.Analyze_all_files treats 0 as a partial split and 1 as
        /// a full copy, and extracts nothing for any other value.
        /// </summary>
        public int UpadateUpgrade_type
        {
            get { return upgraded_type; }
            set { upgraded_type = value; }
        }
        public bool BroadcastFlag
        {
            get { return broadcastflag; }
            set { broadcastflag = value; }
        }
        /// <summary>
        /// Together with RecoveryFlag, this matches a flag parameter of Analyze_all_files that
        /// decides whether bootloader.bin or recovery.bin is extracted.
        /// </summary>
        public bool BootloaderFlag
        {
            get { return bootloaderflag; }
            set { bootloaderflag = value; }
        }
        public bool RecoveryFlag
        {
            get { return recoveryflag; }
            set { recoveryflag = value; }
        }
        /// <summary>
        /// The list reference is stored as given, so changes made through it later are seen by
        /// every holder of this object.
        /// </summary>
        public List<Equipment> Updatelist
        {
            get { return updatelist; }
            set { updatelist = value; }
        }
    }
}
