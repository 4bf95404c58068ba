/*
 * Abstract contract for update-history storage: list all records, filter by type, number, a date
 * range and a selected index, delete with no parameters, and add a record built from a
 * DEVICE_INFO.
 */
using System;
using System.Collections.Generic;


namespace VS802_Update.Cls
{
    public abstract class Update_historytBaseFactory
    {
        public abstract List<Update_history> GetList();
        public abstract List<Update_history> GetListBy(string devTypeValue, string search_number, DateTime datetime1, DateTime datetime2, int upgrade_result_comboboxSelectedIndex);
        public abstract List<Update_history> GetListByEquip_type(string equip_type);
        public abstract List<Update_history> GetListByEquip_number(string equip_number);
        public abstract bool Del_exceed_5000_records();
        public abstract void Add(DEVICE_INFO dev_info);




   }
}
