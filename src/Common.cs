/*
 * Static helpers that turn byte arrays into uppercase hex text and build the short status strings
 * reported after an update. Every Print method writes its string to the console without a newline
 * and also returns it. Success strings list device IPs, and most error strings end in a numeric
 * code after the colon.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace VS802_Update.Cls
{
    public class Common
    {
        /// <summary>
        /// Reads len bytes starting at offset, each as two uppercase hex digits with no separator,
        /// so {0xAE,0x00,0xCF} gives "AE00CF"; a null array gives an empty string, while offset+len
        /// past the array end throws.
        /// </summary>
        public static string ToHexString2(byte[] bytes, int offset, int len) // 0xae00cf => "AE00CF" 
        {
            string hexString = string.Empty;
            if (bytes != null)
            {
                StringBuilder strB = new StringBuilder();

                for (int i = 0; i < len; i++)
                {
                    strB.Append(bytes[i + offset].ToString("X2"));
                }
                hexString = strB.ToString();
            }
            return hexString;
        }

        /// <summary>
        /// Only devices whose result is true are appended, each IP followed by ';', so two
        /// successes give "UpdateSuccess:ip1;ip2;" and none gives just "UpdateSuccess:".
        /// </summary>
        public static string PrintVS802UpdateResult(List<DEVICE_INFO> dev_info_list)
        {
            string strResult = "UpdateSuccess:";

            foreach (DEVICE_INFO info in dev_info_list) {
                if (info.result)
                {
                    strResult += info.dest_ip + ";";
                }
            }
            Console.Write(strResult);
            return strResult;
        }
        /// <summary>
        /// This overload has no result field to check, so every device in the list is reported as a
        /// success.
        /// </summary>
        public static string PrintVS802UpdateResult(List<DEVICE_BASE_INFO> dev_base_info_list)
        {
            string strResult = "UpdateSuccess:";

            foreach (DEVICE_BASE_INFO info in dev_base_info_list)
            {
                strResult += info.dest_ip + ";";
            }
            Console.Write(strResult);
            return strResult;
        }

       
        /// <summary>
        /// Codes 1, 2 and 3 tell IP, port and cancel failures apart, while PrintUpdateError carries
        /// no code at all.
        /// </summary>
        public static string PrintUpdateErrorByIP() {
            string strResult = "UpdateError:1";
            Console.Write(strResult);
            return strResult;
        }
        public static string PrintUpdateErrorByPort()
        {
            string strResult = "UpdateError:2";
            Console.Write(strResult);
            return strResult;
        }
        public static string PrintUpdateErrorByCancel()
        {
            string strResult = "UpdateError:3";
            Console.Write(strResult);
            return strResult;
        }
        public static string PrintUpdateError()
        {
            string strResult = "UpdateError";
            Console.Write(strResult);
            return strResult;
        }

        /// <summary>
        /// Unlike ToHexString2, reading always starts at index 0 and each byte is followed by a
        /// space, so {0x01,0xFF} with len 2 gives "01 FF ".
        /// </summary>
        public static string ByteToString(byte[] InBytes, int len)
        {
            string StringOut = "";
            for (int i = 0; i < len; i++)
            {
                StringOut = StringOut + String.Format("{0:X2} ", InBytes[i]);
            }
            return StringOut;
        }
    }
}
