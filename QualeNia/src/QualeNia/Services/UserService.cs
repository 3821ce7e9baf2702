/*
 * Pages User records with an optional name filter and keeps a deep copy of each page, so an edited
 * list can later be compared against it. Saving runs inserts, soft deletes and column-limited
 * updates through one FreeSql unit of work. Users with IDs below 100 are never deleted and have
 * fewer updatable columns.
 */
using DataBaseStorage;
using DocumentStorage.Page;
using Force.DeepCloner;
using FreeSql;
using KellermanSoftware.CompareNetObjects;
using Scada.Data.Entities;
using QualeNia.AutoRegister;
using QualeNia.AutoRegister.Attributes;

namespace QualeNia.Services;

/// <summary>
/// 用户服务
/// </summary>
/// <param name="context"></param>
[RegisterAsService(Lifetime.Transient)]
public class UserService(StaticDataContext context) : BaseStaticDataService<User>(context)
{
    private readonly CompareLogic compareLogic = new();
    public List<User>? LastQueryResult { get; private set; }

    public async Task<PageResult<User>> Query(int pageIndex, int pageSize, string? userName = null)
    {
        Predicate<User>? predicate = null;
        if (!string.IsNullOrWhiteSpace(userName))
        {
            // Users with a null Name always match; other users match when Name contains the text,
            // compared case-sensitively.
            predicate = x => x.Name == null || x.Name.Contains(userName);
        }
        var page = await base.LoadPageAsync(pageIndex, pageSize, predicate);
        // The deep copy keeps later edits to the returned items from changing the snapshot that
        // CompareWithLastQuery reads.
        LastQueryResult = page.Items.DeepClone();
        return page;
    }

    public bool CompareWithLastQuery(List<User> items)
    {
        // When no query has run yet, any list is reported as different.
        if (LastQueryResult == null) { return false; }
        return compareLogic.Compare(LastQueryResult, items).AreEqual;
    }
    /// <summary>
    /// 判断指定角色是否被引用
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public bool VerifyRoleCitedbyId(int id)
    {
        bool res = false;
        // This loads every non-deleted user synchronously and returns true if any Roles list
        // contains id.
        var list = repo.Select.Where(x => x.IsDeleted == false).ToListAsync().GetAwaiter().GetResult();
        foreach (var item in list)
        {
            if (item.Roles.FindIndex(s => s == id) != -1)
            {
                res = true;
            }
        }
        return res;
    }

    public async Task SubmitPageAsync(List<User>? newItems = null,
                                      List<User>? deleteItems = null,
                                      List<User>? updateItems = null)
    {
        using var uow = repo.Orm.CreateUnitOfWork();
        // Every command runs through the unit of work's repository, so a failure rolls them all back.
        var uowRepo = uow.GetRepository<User>();
        try
        {
            if (newItems != null && newItems.Any())
            {
                await uowRepo.InsertAsync(newItems);
            }
            // 对 ID >= 100 的数据进行删除操作
            List<int>? toDelete = deleteItems?.Where(x => x.ID >= 100).Select(x => x.ID).ToList();
            // Deletion is soft: matching rows only get IsDeleted set, so for deleteItems with IDs
            // 5 and 120 only row 120 is marked.
            if (toDelete != null && toDelete.Any())
            {
                await uowRepo.UpdateDiy.Where(x => toDelete.Contains(x.ID))
                        .Set(x => x.IsDeleted, true)
                        .ExecuteAffrowsAsync();
            }
            // Users with ID 100 or more may also change Enabled and RolesStr, along with password,
            // description and display name.
            if (updateItems != null && updateItems.Select(x => x.ID).Where(x => x >= 100).Any())
            {
                await uowRepo.UpdateDiy.SetSource(updateItems.Where(x => x.ID >= 100))
                        .UpdateColumns(x => new
                        {
                            x.Enabled,
                            x.Password,
                            x.Descr,
                            x.RolesStr,
                            x.DisplayName
                        })
                        .ExecuteAffrowsAsync();
            }
            // For IDs below 100, only Password, Descr and DisplayName are written, so their
            // enabled state and roles stay as stored.
            if (updateItems != null && updateItems.Select(x => x.ID).Where(x => x < 100).Any())
            {
                await uowRepo.UpdateDiy.SetSource(updateItems.Where(x => x.ID < 100))
                    .UpdateColumns(x => new
                    {
                        x.Password,
                        x.Descr,
                        x.DisplayName,
                    }).ExecuteAffrowsAsync();
            }

            // The commit is reached only when every step has finished without throwing.
            uow.Commit();
        }
        catch (System.Exception)
        {
            uow.Rollback();
            throw;
        }
    }
}
