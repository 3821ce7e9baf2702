/*
 * Loads text resources embedded in the executing assembly and exposes the default xsv template as
 * a static property. The template is read once, on first access, by a Lazy wrapper that calls
 * ReadEmbeddedResource.
 */
using System;
using System.IO;
using System.Reflection;

namespace Scada.Admin.App.FileTemplates
{
    /// <summary>
    /// 读取文件模板类
    /// </summary>
    public class TemplateReader
    {

        /// <summary>
        /// 默认 xsv 模板
        /// </summary>
        public static string xsvTemplate => xsvTemplateLazy.Value;


        /// <summary>
        /// Lazy keeps the first result, so the resource stream is opened only once per process,
        /// however often xsvTemplate is read.
        /// </summary>
        private static Lazy<string> xsvTemplateLazy = new Lazy<string>(() => ReadEmbeddedResource("Scada.Admin.App.FileTemplates.default.xsv"));


        /// <summary>
        /// 读取嵌入式资源
        /// </summary>
        public static string ReadEmbeddedResource(string resourceName)
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    throw new Exception("Resource not found.");
                }

                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
