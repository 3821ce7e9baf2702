/*
 * Builds and holds one process-wide AutoMapper mapper from Profile subclasses found by reflection.
 * Initialize scans every assembly loaded in the current AppDomain, and RegisterModules scans only
 * the assemblies passed in. Both append the profiles they find to the shared list and then rebuild
 * the configuration from the whole list, so profiles added earlier stay mapped. GetMapper throws
 * until one of them has run.
 */
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ScadaMapping
{
    public static class AutoMapperService
    {
        private static readonly List<Assembly> _loadedAssemblies = new List<Assembly>(); // 存储已加载的程序集
        private static MapperConfiguration _mapperConfiguration;
        private static IMapper _mapper;
        private static List<Profile> _profiles = new List<Profile>();

        /// <summary>
        /// 获取Mapper
        /// </summary>
        public static IMapper GetMapper()
        {
            if (_mapper == null)
                throw new InvalidOperationException("AutoMapper 未初始化，请先调用 Initialize() 方法。");
            return _mapper;
        }

        /// <summary>
        /// 初始化 AutoMapper
        /// </summary>
        public static void Initialize()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            _profiles.AddRange(GetProfilesFromAssemblies(assemblies));

            _mapperConfiguration = new MapperConfiguration(cfg => { cfg.AddProfiles(_profiles); });

            // Replacing _mapper does not change an IMapper a caller already holds; that caller
            // keeps the earlier configuration.
            _mapper = _mapperConfiguration.CreateMapper();
        }

        /// <summary>
        /// 动态注册模块
        /// </summary>
        public static void RegisterModules(params Assembly[] assemblies)
        {
            _profiles.AddRange(GetProfilesFromAssemblies(assemblies));

            _mapperConfiguration = new MapperConfiguration(cfg => { cfg.AddProfiles(_profiles); });

            _mapper = _mapperConfiguration.CreateMapper();
        }

        /// <summary>
        /// 注册映射配置文件
        /// </summary>
        private static void RegisterProfiles(IMapperConfigurationExpression cfg, Assembly[] assemblies)
        {
            // 显示所有传过来的程序集
            Console.WriteLine(String.Join(",", assemblies.Select(x => x.FullName)));

            // Uses the same type filter as GetProfilesFromAssemblies, but passes types to cfg so
            // that AutoMapper constructs them, instead of creating instances here.
            var profileTypes = assemblies
                .SelectMany(a => a.GetTypes())
                .Where(t =>
                           typeof(Profile).IsAssignableFrom(t) && !t.IsAbstract && t.IsClass)
                .Where(t => t.GetConstructor(Type.EmptyTypes) != null)
                .ToList();

            foreach (var profileType in profileTypes)
            {
                cfg.AddProfile(profileType);
            }
        }

        /// <summary>
        /// Creates one new instance of each concrete class deriving from Profile that has a public
        /// parameterless constructor; classes without one are skipped. An empty array gives an
        /// empty list, and if GetTypes throws for any assembly, no list is returned.
        /// </summary>
        public static List<Profile> GetProfilesFromAssemblies(Assembly[] assemblies)
        {
            return assemblies
                .SelectMany(a => a.GetTypes())
                .Where(t =>
                           typeof(Profile).IsAssignableFrom(t) && !t.IsAbstract && t.IsClass)
                .Where(t => t.GetConstructor(Type.EmptyTypes) != null)
                .Select(t => (Profile)Activator.CreateInstance(t))
                .ToList();
        }
    }
}
