namespace Scada.Comm.Drivers.DrvAcp.View.ViewModels
{
    /// <summary>
    /// Gives the view models the device views share; each is created on first access and kept for
    /// the process.
    /// </summary>
    public static class ViewModelLocatorCustom
    {
        private static DeviceConfigViewModel _deviceConfigVm;

        public static DeviceConfigViewModel DeviceConfigVm => _deviceConfigVm ??= new DeviceConfigViewModel();
    }
}
