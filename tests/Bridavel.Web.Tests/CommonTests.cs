/*
 * Checks two shared services: the video config store, which falls back to defaults in a folder
 * without its file and round-trips a saved config, and the mapper, which maps with the profiles
 * found at start-up.
 */
using ScadaMapping;
using ScadaMapping.Profiles;
using VideoProvider.Common.Config;

namespace Bridavel.Web.Tests;

public class CommonTests
{
    [Fact]
    public void VideoConfig_LoadsFile_OrDefaults()
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        // A fresh temporary folder has no config file yet, so Load gives a default config that is
        // disabled.
        Assert.False(ConfigManager.Load(dir).Enabled);

        ConfigManager.Save(dir, new VideoProviderConfig { Enabled = true, AcpConfigs = [new() { Sn = "CAM1", Address = "127.0.0.1" }] });
        Assert.Contains("\"controlDevice\"", File.ReadAllText(Path.Combine(dir, ConfigManager.ConfigFileName)));
        var config = ConfigManager.Load(dir);
        Assert.True(config.Enabled);
        Assert.Equal("CAM1", Assert.Single(config.AcpConfigs).Sn);
    }

    [Fact]
    public void Mapper_FindsProfilesInLoadedAssemblies()
    {
        AutoMapperService.Initialize();
        var dest = AutoMapperService.GetMapper().Map<DestinationModel>(new SourceModel { Id = 4, Name = "n" });
        Assert.Equal((4, "n"), (dest.Id, dest.Name));

        AutoMapperService.RegisterModules(typeof(ExampleProfile).Assembly);
        Assert.NotNull(AutoMapperService.GetMapper().Map<DestinationModel>(new SourceModel()));
    }
}
