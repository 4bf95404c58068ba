/*
 * Update lifecycle of a device: idle, then updating, then finished.
 */
namespace VS802_Update.Cls
{
    /// <summary>
    /// 设备升级的不同状态
    /// </summary>
    public enum DEVICE_STATE
    {
        STA_IDEL = 0,
        STA_UPDATING,
        STA_FINISHED,
    };
}
