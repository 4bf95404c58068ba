/*
 * Serializable data object for one device record, built from get/set properties over private
 * fields with no validation. The only computed member is strequip_number, which reformats the
 * device number for display.
 */
using System;

namespace VS802_Update.Cls
{
	/// <summary>
	/// 实体类Equipment 。(属性说明自动提取数据库字段的描述信息)
	/// </summary>
	[Serializable]
	public class Equipment
	{
		#region Model
        /// <summary>
        /// Backs both equip_number and the derived strequip_number.
        /// </summary>
        private string _equip_number;     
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
		/// <summary>
		/// 设备编号
		/// </summary>
		public string equip_number
		{
			set{ _equip_number=value;}
			get{return _equip_number;}
		}

        /// <summary>
        /// Splits the number into groups of 4, 4 and 2 characters, so "2011060601" gives
        /// "2011-0606-01". Characters after the tenth are dropped, and a null value or one shorter
        /// than ten characters makes Substring throw.
        /// </summary>
        public string strequip_number {
            get
            {
                return _equip_number.Substring(0, 4) + "-" + _equip_number.Substring(4, 4) + "-" + _equip_number.Substring(8, 2);
 }
        }

        private string _equip_xinghao;
		/// <summary>
		/// 设备型号
		/// </summary>
		public string equip_xinghao
		{
            set { _equip_xinghao = value; }
            get { return _equip_xinghao; }
		}

        private string _hardware_version;
        /// <summary>
        /// 硬件版本
        /// </summary>
        public string hardware_version
        {
            set { _hardware_version = value; }
            get { return _hardware_version; }
        }

        private string _software_version;
		/// <summary>
		/// 软件版本
		/// </summary>
		public string software_version
		{
			set{ _software_version=value;}
			get{return _software_version;}
		}

        private string _MCU_version;
        /// <summary>
        /// MCU版本
        /// </summary>
        public string MCU_version
        {
            set { _MCU_version = value; }
            get { return _MCU_version; }
        }

        private string _IP;
		/// <summary>
        /// 设备IP
		/// </summary>
		public string IP
		{
			set{ _IP=value;}
			get{return _IP;}
		}

        private string _MAC;
		/// <summary>
        /// 设备物理地址
		/// </summary>
		public string MAC
		{
			set{ _MAC=value;}
			get{return _MAC;}
		}

        private string _comments;
		/// <summary>
        /// 备注
		/// </summary>
        public string comments
		{
            set { _comments = value; }
            get { return _comments; }
		}

        private string _sec_code;
        /// <summary>
        /// 生产日期
        /// </summary>
        public string sec_code
        {
            set { _sec_code = value; }
            get { return _sec_code; }
        }

       private string _protocol;
        /// <summary>
        /// 设备通信协议
        /// </summary>
       public string protocol
       {
           set { _protocol = value; }
           get { return _protocol; }
       }

		#endregion Model

	}
}
