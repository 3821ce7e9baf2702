/*
 * Registers AlarmLogic with Autofac as a ModuleLogic and registers AlarmRulesDataServer so it can
 * be injected into its constructor.
 */
using Autofac;
using Scada.Server.AlarmRulesData;
using Scada.Server.Modules;

namespace Bridavel.Alarm.Logic
{
    public class AlarmModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Register logic as ModuleLogic
            builder.RegisterType<AlarmLogic>().As<ModuleLogic>();
            builder.RegisterType<AlarmRulesDataServer>();
        }
    }
}
