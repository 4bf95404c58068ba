/*
 * Plain record of one device's identity and version strings, with a six-byte address array
 * allocated up front. ToString prints the six address bytes as space-separated decimal numbers,
 * then the IP, MAC and software and hardware versions.
 */
namespace VS802_Update.Cls
{
    public class DEVICE_BASE_INFO
    {

        public string dev_model;                    //设备型号
        public string sec_code;                     //投产日期
        public string dest_ip;                      //设备IP
        public string software_version;             //软件版本
        public string hardware_version;             //硬件版本
        public string mcu_version;                  //MCU版本
        /// <summary>
        /// ToString indexes elements 0 to 5, so assigning a shorter array makes it throw.
        /// </summary>
        public byte[] dest_addr = new byte[6];      //设备物理地址
        public string mac;                          //mac地址
        public string note;
        public string comments;
        public string protocol;

        public int search_version;

        public override string ToString()
        {
            return string.Format("dest_addr={0} {1} {2} {3} {4} {5},dest_ip={6},mac={7},software_version={8},hardware_version={9}",
                dest_addr[0], dest_addr[1], dest_addr[2], dest_addr[3], dest_addr[4], dest_addr[5],
                dest_ip, mac, software_version, hardware_version);
        }
    }
}
