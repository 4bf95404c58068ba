/*
 * Per-device record used while an update runs. It pairs a board's identifiers and address with
 * mutable progress fields (stat, result, progress, try_count), and ToString dumps most fields as
 * one "name=value; " line.
 */
namespace VS802_Update.Cls
{
    /// <summary>
    /// 设备升级过程中所用记录信息的数据结构
    /// </summary>
   
    public class DEVICE_INFO
    {
        public byte[] cid = new byte[4];            // ender(0xB0) + len(2 bytes) + B001(cmd) == MAC(6 bytes) + Check0(1 byte) + Xor(1 byte)
        public string version;                      // VC++ 写的上位机显示的固件版本V.1.1.1
        public string dev_model;                    // 板卡型号 VS800-SA
        public string sec_code;                     // 投产日期 20110606
        public ushort local_port;                   // 板卡远端固件升级程序端口
        public byte[] dest_addr = new byte[6];      // 板卡MAC
        public string dest_ip;                      // 板卡ip
        /// <summary>
        /// Starts in STA_IDEL. result stays false until set, and Common.PrintVS802UpdateResult
        /// lists only devices whose result is true.
        /// </summary>
        public DEVICE_STATE stat = DEVICE_STATE.STA_IDEL;// 板卡升级状态
        public bool result = false;                 // 板卡升级最终结果
        public int progress = 0;                    // 升级进度1->100%
        public int try_count = 0;                   // 错误重发计数
        public string protocol = "V0.0";            // 设备通信协议类型
        public string software_version;             // 板卡软件版本


        public override string ToString()
        {
            string str = string.Empty;
            // The four cid bytes are printed as eight hex digits run together, so
            // {0x01,0x02,0x0A,0xFF} gives "cid=01020AFF; ".
            str = str + string.Format("cid={0}{1}{2}{3}; ", cid[0].ToString("X2"), cid[1].ToString("X2"), cid[2].ToString("X2"), cid[3].ToString("X2"));
            str = str + string.Format("version={0}; ", version);
            str = str + string.Format("dev_model={0}; ", dev_model);
            str = str + string.Format("sec_code={0}; ", sec_code);
            str = str + string.Format("local_port={0}; ", local_port);
            // Address bytes use D2, which is decimal padded to two digits, so 0xAB prints as 171
            // and the bytes run together with no separator; protocol and software_version are not
            // printed.
            str = str + string.Format("dest_addr={0}{1}{2}{3}{4}{5}; ", dest_addr[0].ToString("D2"), dest_addr[1].ToString("D2"), dest_addr[2].ToString("D2"), dest_addr[3].ToString("D2"), dest_addr[4].ToString("D2"), dest_addr[5].ToString("D2"));
            str = str + string.Format("dest_ip={0}; ", dest_ip);
            str = str + string.Format("stat={0}; ", stat);
            str = str + string.Format("result={0}; ", result);
            str = str + string.Format("progress={0}; ", progress);
            str = str + string.Format("try_count={0}; ", try_count);
            return str;
        }
    }
}
