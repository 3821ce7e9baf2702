using System.Collections.Generic;

namespace Bridavel.DatabaseSink.Interfaces;

/// <summary>
/// Resolves FreeSql instances either by key or by entity type, so different entities may live in
/// different databases.
/// </summary>
internal interface IFreeSqlManager
{
    /// <summary>
    /// 获取指定 Key 的实例
    /// </summary>
    IFreeSql Get(string key);

    /// <summary>
    /// [核心] 根据 Entity 类型获取对应的 FreeSql 实例
    /// </summary>
    IFreeSql Get<T>() where T : class;

    /// <summary>
    /// 获取所有 FreeSql 实例的只读字典
    /// </summary>
    IReadOnlyDictionary<string, IFreeSql> GetAll();
}
