// Stand-in for the base SCADA platform's web application: the services it gives controllers and
// plugins, over the configuration database and the server connection.
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Scada.Data.Entities;
using Scada.Log;
using Scada.Web.Plugins;

namespace Scada.Web.Services
{
    public interface IWebContext
    {
        ILog Log { get; }
        WebDirs AppDirs { get; }
        ConfigDatabase ConfigDatabase { get; }
    }

    public class WebContext : IWebContext
    {
        public WebContext(WebDirs appDirs, ILog log)
        {
            AppDirs = appDirs;
            Log = log;
            ConfigDatabase = ConfigDatabase.Load(appDirs.ConfigDir);
        }

        public ILog Log { get; }
        public WebDirs AppDirs { get; }
        public ConfigDatabase ConfigDatabase { get; }
    }

    /// <summary>
    /// Gives the server client.
    /// </summary>
    public interface IClientAccessor
    {
        IWebInteraction ScadaClient { get; }
    }

    public class ClientAccessor(IWebInteraction scadaClient) : IClientAccessor
    {
        public IWebInteraction ScadaClient => scadaClient;
    }

    /// <summary>
    /// The user of the current request.
    /// </summary>
    public interface IUserContext
    {
        /// <summary>
        /// The signed-in user as the server knows it, or null.
        /// </summary>
        User UserEntity { get; }
        TimeZoneInfo TimeZone { get; }
    }

    /// <summary>
    /// Takes the user's ID from the request's name identifier claim.
    /// </summary>
    public class UserContext(IHttpContextAccessor httpContextAccessor, IClientAccessor clientAccessor) : IUserContext
    {
        private User userEntity;

        public User UserEntity
        {
            get
            {
                if (userEntity == null &&
                    int.TryParse(httpContextAccessor.HttpContext?.User.FindFirstValue(ClaimTypes.NameIdentifier), out int userID))
                {
                    userEntity = clientAccessor.ScadaClient.GetUserByID(userID);
                }
                return userEntity;
            }
        }

        public TimeZoneInfo TimeZone => TimeZoneInfo.Local;
    }

    /// <summary>
    /// Writes user actions to the audit log.
    /// </summary>
    public interface IAuditLog
    {
    }

    public class AuditLog : IAuditLog
    {
    }

    /// <summary>
    /// Tells what a user may do.
    /// </summary>
    public interface IAccessRightsControl
    {
        bool CanAccessView(int userID, int viewID);
    }

    /// <summary>
    /// An enabled user may open a view when the rights table gives it to the user's role.
    /// </summary>
    public class AccessRightsControl(IWebContext webContext, IClientAccessor clientAccessor) : IAccessRightsControl
    {
        public bool CanAccessView(int userID, int viewID)
        {
            User user = clientAccessor.ScadaClient.GetUserByID(userID);
            return user is { Enabled: true } &&
                webContext.ConfigDatabase.RightTable.Any(r => r.RoleID == user.RoleID && r.ViewID == viewID);
        }
    }

    /// <summary>
    /// Loads views.
    /// </summary>
    public interface IViewLoader
    {
        bool GetView<T>(int viewID, bool throwOnError, out T view, out string errMsg) where T : BaseView, new();
    }

    /// <summary>
    /// Finds the view in the view table and loads it from its file in the views directory.
    /// </summary>
    public class ViewLoader(IWebContext webContext) : IViewLoader
    {
        public bool GetView<T>(int viewID, bool throwOnError, out T view, out string errMsg) where T : BaseView, new()
        {
            view = null;
            try
            {
                View viewEntity = webContext.ConfigDatabase.ViewTable.FirstOrDefault(v => v.ViewID == viewID) ??
                    throw new KeyNotFoundException($"View {viewID} not found.");
                using FileStream stream = File.OpenRead(Path.Combine(webContext.AppDirs.ViewDir, viewEntity.Path));
                T loaded = new();
                loaded.LoadView(stream);
                view = loaded;
                errMsg = null;
                return true;
            }
            catch (Exception ex)
            {
                if (throwOnError)
                    throw;
                errMsg = ex.Message;
                return false;
            }
        }
    }
}

namespace Scada.Web.Plugins
{
    /// <summary>
    /// A view loaded from its file; CnlNumList holds the channels it shows.
    /// </summary>
    public abstract class BaseView
    {
        public List<int> CnlNumList { get; } = [];

        protected void AddCnlNum(int cnlNum)
        {
            if (cnlNum > 0 && !CnlNumList.Contains(cnlNum))
                CnlNumList.Add(cnlNum);
        }

        public abstract void LoadView(Stream stream);
    }
}
