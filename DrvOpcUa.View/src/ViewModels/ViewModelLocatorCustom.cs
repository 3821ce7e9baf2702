/*
 * Builds one Microsoft dependency-injection container in its static constructor, holding the
 * AutoMapper profiles and the driver's view models. It exposes each view model through a static
 * property that resolves it lazily and keeps the result. Every registration is transient, but the
 * caching means each property returns the same instance for the life of the process, and different
 * properties return different objects. A view model's constructor runs on first access to its
 * property, so anything it needs, such as the IOCHelper language manager, must already be
 * available then.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Scada.Comm.Drivers.DrvOpcUa.View.Profiles;
using Scada.Comm.Drivers.DrvOpcUa.View.ViewModels.UserControls;
using Scada.Comm.Drivers.DrvOpcUa.View.ViewModels;

namespace Scada.Comm.Drivers.DrvOpcUa.View.ViewModels
{

    public static class ViewModelLocatorCustom
    {
        private static readonly IServiceProvider _serviceProvider;

        static ViewModelLocatorCustom()
        {
            var services = new ServiceCollection();

            // Add AutoMapper profiles
            services.AddAutoMapper(typeof(DrvOpcUaViewMapperProfile));

            // Register ViewModels
            services.AddTransient<DeviceConfigViewModel>();

            services.AddTransient<EditingOptionsViewModel>();
            services.AddTransient<NodeAttrViewModel>();
            services.AddTransient<SecurityOptionsViewModel>();

            services.AddTransient<CtrlCommandViewModel>();
            services.AddTransient<CtrlEmptyItemViewModel>();
            services.AddTransient<CtrlItemViewModel>();
            services.AddTransient<CtrlSubscriptionViewModel>();

            // Resolving these types straight from _serviceProvider would give a new instance each
            // time; only the properties below share one.
            _serviceProvider = services.BuildServiceProvider();
        }

        private static DeviceConfigViewModel? _deviceConfigVm;
        /// <summary>
        /// The ??= resolves only on the first access; later calls return the stored instance.
        /// </summary>
        public static DeviceConfigViewModel DeviceConfigVm => _deviceConfigVm ??= _serviceProvider.GetRequiredService<DeviceConfigViewModel>();

        private static EditingOptionsViewModel? _EditingOptionsVm;
        public static EditingOptionsViewModel EditingOptionsVm => _EditingOptionsVm ??= _serviceProvider.GetRequiredService<EditingOptionsViewModel>();


        private static NodeAttrViewModel? _NodeAttrVm;
        public static NodeAttrViewModel NodeAttrVm => _NodeAttrVm ??= _serviceProvider.GetRequiredService<NodeAttrViewModel>();

        private static SecurityOptionsViewModel? _SecurityOptionsVm;
        public static SecurityOptionsViewModel SecurityOptionsVm => _SecurityOptionsVm ??= _serviceProvider.GetRequiredService<SecurityOptionsViewModel>();

        private static CtrlCommandViewModel? _CtrlCommandVm;
        public static CtrlCommandViewModel CtrlCommandVm => _CtrlCommandVm ??= _serviceProvider.GetRequiredService<CtrlCommandViewModel>();

        private static CtrlEmptyItemViewModel? _CtrlEmptyItemVm;
        /// <summary>
        /// The property is spelled CtrlEmptyItemVM, unlike the Vm suffix of its siblings, so
        /// callers must use that exact name.
        /// </summary>
        public static CtrlEmptyItemViewModel CtrlEmptyItemVM => _CtrlEmptyItemVm ??= _serviceProvider.GetRequiredService<CtrlEmptyItemViewModel>();

        private static CtrlItemViewModel? _CtrlItemVm;
        public static CtrlItemViewModel CtrlItemVm => _CtrlItemVm ??= _serviceProvider.GetRequiredService<CtrlItemViewModel>();

        private static CtrlSubscriptionViewModel? _CtrlSubscriptionVm;
        public static CtrlSubscriptionViewModel CtrlSubscriptionVm => _CtrlSubscriptionVm ??= _serviceProvider.GetRequiredService<CtrlSubscriptionViewModel>();
    }
}
