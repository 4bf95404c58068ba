/*
 * Abstract contract for device-record storage: query by type or by number, delete, and add a
 * record built from a DEVICE_BASE_INFO.
 */
using System.Collections.Generic;


namespace VS802_Update.Cls
{
    public abstract class EquipmentBaseFactory
    {
        public abstract List<Equipment> GetListByEquip_type(string equip_type);
        public abstract List<Equipment> GetListByEquip_number(string equip_number);
        public abstract bool Del();
        public abstract void Add(DEVICE_BASE_INFO dev_info);




   }
}
