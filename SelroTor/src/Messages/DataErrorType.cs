/*
 * Error codes for missing storage settings. Each value is set explicitly, so a code keeps its
 * number if members are reordered.
 */
namespace SelroTor.Messages
{
    public enum DataErrorType
    {
        StatisticalStorageAddressNull = 0,   // 统计库数据库地址不能为空
        StatisticalStoragePortNull = 1,   // 统计库数据库端口不能为空
        StatisticalStorageDataBaseNull = 2,   // 统计库数据库不能为空
        RealTimeStoringAddressNull = 3,   // 实时库数据库地址不能为空
        RealTimeStoringDataBaseNull = 4,   // 实时库数据库不能为空
    }
}
