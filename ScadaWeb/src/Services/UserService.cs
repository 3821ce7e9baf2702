/*
 * Exposes users from StaticDataContext.User as a read-only list and finds a user by exact name.
 */
using DataBaseStorage;
using Scada.Data.Entities;

namespace Scada.Web.Services
{
    public class UserService
    {
        private readonly StaticDataContext _dataContext;
        public UserService(StaticDataContext context)
        {
            _dataContext= context; 
        }


        // 返回不可变集合
        public IReadOnlyList<User> Users => _dataContext.User.AsReadOnly();



        /// <summary>
        /// string.Equals on two strings is ordinal and case-sensitive, so "admin" does not match
        /// "Admin". Returns null when no user matches.
        /// </summary>
        public User? FindByName(string username)
        {
            // 对 IReadOnlyList<T> / List<T> 都可用
            return this.Users.FirstOrDefault(s =>
                           string.Equals(s.Name, username));
        }
    }
}
