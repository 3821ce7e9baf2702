/*
 * Gives the host access to the event center through IEventCenterFacade. Each call resolves the
 * service or the repository from the host's scope. Adds and buffer reads go through
 * EventLogService; queries go straight to the repository.
 */
using Autofac;
using Scada.Contract.EventCenter.Dto;
using Scada.Data.Models.EventLogDomain;
using Scada.Server.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Bridavel.EventCenter.DataBase;

namespace Bridavel.EventCenter.Services
{
    /// <summary>
    /// EventCenter 模块对宿主暴露的唯一门面类
    /// </summary>
    internal sealed class EventCenterFacade : IEventCenterFacade
    {
        private readonly EventCenterScopeHost _host;

        /// <summary>依赖宿主注入，而非直接拿 Autofac 容器</summary>
        public EventCenterFacade(EventCenterScopeHost host) => _host = host;

        /// <summary>直接解析仓储</summary>
        private EventLogRepository Repo => _host.Scope.Resolve<EventLogRepository>();
        /// <summary>
        /// The host's Start must already have run, because Scope is only assigned there.
        /// </summary>
        private EventLogService Svc => _host.Scope.Resolve<EventLogService>();
        #region implements of IEventCenterFacade

        /// <summary>
        /// Publishes through the service, so the event enters the recent buffer and the database.
        /// </summary>
        public async Task<Guid> AddAsync(EventLog evt)
           => await Svc.PublishAsync(evt);
        /// <summary>
        /// Queries read the database, not the buffer, so they reach every stored event and not just
        /// the last 5000.
        /// </summary>
        public async Task<PagedResult<EventLog>> QueryAsync(QueryEventLogRequest options)
            => await Repo.QueryAsync(options);

        /// <summary>
        /// Both read methods serve only the in-memory buffer; max defaults to 5000, the buffer
        /// length.
        /// </summary>
        public Task<(List<EventLog> Events, bool IsInitial)> ReadSinceAsync(Guid? fromEventId, int max = 5000)
           => Svc.ReadSinceAsync(fromEventId, max);

        public Task<List<EventLog>> ReadRecentAsync(Guid? fromEventId, int max = 5000)
            => Svc.ReadRecentAsync(fromEventId, max);
        #endregion
    }
}
