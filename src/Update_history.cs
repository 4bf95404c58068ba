/*
 * Serializable record of one update attempt: device type and number, firmware versions before and
 * after, time and result, each as a get/set property over a private field. Time and result are
 * kept as strings, so this class checks no date format or result value.
 */
using System;

namespace VS802_Update.Cls
{
	/// <summary>
	/// 实体类Update_history 。(属性说明自动提取数据库字段的描述信息)
	/// </summary>
	[Serializable]
	public class Update_history
	{
		#region Model
        private int _id;
		public int id
		{
			set{ _id=value;}
			get{return _id;}
		}
        private string _equip_type;
		/// <summary>
        /// 设备类型
		/// </summary>
        public string equip_type
		{
            set { _equip_type = value; }
            get { return _equip_type; }
		}

        private string _equip_number;
		/// <summary>
		/// 设备编号
		/// </summary>
		public string equip_number
		{
			set{ _equip_number=value;}
			get{return _equip_number;}
		}

        private string _old_version;
		/// <summary>
		/// 升级前固件版本
		/// </summary>
		public string old_version
        {
            set { _old_version = value; }
            get { return _old_version; }
        }

        private string _new_version;
        /// <summary>
        /// 升级后固件版本
        /// </summary>
        public string new_version
        {
            set { _new_version = value; }
            get { return _new_version; }
        }

        /// <summary>
        /// Holds whatever text is assigned; no date parsing or formatting happens in this class.
        /// </summary>
        private string _time;
		/// <summary>
		/// 升级时间
		/// </summary>
		public string time
		{
			set{ _time=value;}
			get{return _time;}
		}
        private string _success;
		/// <summary>
		/// 升级结果
		/// </summary>
		public string success
		{
			set{ _success=value;}
			get{return _success;}
		}
		#endregion Model

	}
}
