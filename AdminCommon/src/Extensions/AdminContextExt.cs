/*
 * Keeps a static admin context and project, which SetContext must store before the loaders run,
 * and uses them to read debug switches and list device types and driver view libraries. Unless the
 * ShowAllDeviceType switch is on, both listings keep only device types marked Allow.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Scada.Admin.Config;
using Scada.Admin.Project;
using Scada.Data.Entities;

namespace Scada.Admin.Extensions
{
    public static class AdminContextExt
    {
        private static IAdminContext _context;
        private static ScadaProject _project;

        public static bool ShowAllPrimaryTable => CustomOptionIsTrue("Debug", "ShowAllPrimaryTable");
        public static bool ShowSecondaryTable => CustomOptionIsTrue("Debug", "ShowSecondaryTable");
        public static bool ShowAllDeviceType => CustomOptionIsTrue("Debug", "ShowAllDeviceType");

        public static void SetContext(IAdminContext context, ScadaProject project)
        {
            _context = context;
            _project = project;
        }

        private static bool CustomOptionIsTrue(string optionName, string configName)
        {
            // Yields true only when the option group exists and its named entry equals "true" in
            // any letter case; a null context, config or options dictionary gives false.
            if ((_context?.AppConfig?.CustomOptions?.TryGetValue(optionName, out var value) ?? false) && value.TryGetValue(configName, out var optionValue))
            {
                if (optionValue?.ToLower() == "true") return true;
            }
            return false;
        }

        public static IEnumerable<DevType> LoadDevTypes()
        {
            IEnumerable<DevType> devs = _project.ConfigDatabase.DevTypeTable.Enumerate().OrderBy((dt) => dt.Name);
            if (!ShowAllDeviceType)
            {
                devs = devs.Where((x) => x.Allow);
            }
            // OrderBy is stable, so types sharing an Order value stay sorted by Name.
            return devs.OrderBy((X) => X.Order);
        }

        public static IEnumerable<FileInfo> LoadDevDrvFiles(out IEnumerable<DevType> drvs)
        {
            var libDir = new DirectoryInfo(_context.AppDirs.LibDir);
            // The out list stays empty when the directory is missing or all types are shown.
            drvs = new List<DevType>();

            if (libDir.Exists)
            {
                IEnumerable<FileInfo> devDrvFiles = libDir.EnumerateFiles("Drv*.View.dll", SearchOption.TopDirectoryOnly);
                if (!ShowAllDeviceType)
                {
                    drvs = _context.CurrentProject.ConfigDatabase.DevTypeTable.Enumerate().Where((x) => x.Allow);
                    var drvFiles = drvs.Select((x => x.Driver + ".View.dll"));
                    // Keeps a file only if its name is an allowed type's Driver plus ".View.dll",
                    // ignoring case, so Driver "DrvX" matches "drvx.view.dll".
                    devDrvFiles = devDrvFiles.Where(x => drvFiles.Contains(x.Name, StringComparer.OrdinalIgnoreCase));
                }
                return devDrvFiles;
            }
            else
            {
                return [];
            }
        }
    }
}
