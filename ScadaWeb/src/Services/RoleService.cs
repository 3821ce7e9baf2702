/*
 * Reads roles from StaticDataContext.Role and filters them in memory. It returns the enabled roles
 * among the requested IDs as (ID, name, default page) tuples. When none qualify, it falls back to
 * the role with ID 2.
 */
using DataBaseStorage;
using Scada.Data.Entities;

namespace Scada.Web.Services;

public class RoleService(StaticDataContext context)
{
    // 返回不可变集合
    public IReadOnlyList<Role> Roles => context.Role.AsReadOnly();

    /// <summary>
    /// 根据角色id获取角色列表
    /// </summary>
    /// <param name="roleIds"></param>
    /// <returns></returns>
    public List<(int RoleId, string RoleName, string DefaultPage)> GetRoleList(params int[] roleIds)
    {
        // 1. 在内存里筛选
        var roleInfo = Roles.Where(x => roleIds.Contains(x.ID))
                            .Where(x => x.Enabled)
                            .ToList();

        // The fallback does not check Enabled. Example: with ids 5 and 7, where 5 is disabled and
        // 7 does not exist, the result is the single role with ID 2. Calling with no ids also
        // reaches this fallback.
        if (!roleInfo.Any())
            roleInfo.Add(Roles.Where(x => x.ID == 2).FirstOrDefault());

        return roleInfo.Select(x => (x.ID, x.Name, x.DefaultPage))
                       .ToList();
    }
}
