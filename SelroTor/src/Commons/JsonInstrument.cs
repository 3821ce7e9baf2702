/*
 * Saves lists of struct templates and material lists to JSON files and loads them back with
 * Newtonsoft.Json, one export and one import method per list type. The class holds no state, so
 * the methods can be called in any order on any instance. The export methods write indented JSON,
 * leave out null members and write dates as "yyyy-MM-dd HH:mm:ss". The import methods skip JSON
 * members the model lacks. Export failures become a false return and import failures a null
 * return; the exception itself is never passed on.
 */
using Newtonsoft.Json;
using System.IO;
using SelroTor.Models;

namespace SelroTor.Commons
{
    public class JsonInstrument
    {
        public JsonInstrument() { }

       
        /// <summary>
        /// 导出结构体到Json文件
        /// </summary>
        /// <param name="path"></param>
        /// <param name="structTemplates"></param>
        /// <returns></returns>
        public bool ExportStructTemplateToJson(string path, List<StructTemplateModel> structTemplates)
        {
            // Starts true and only the catch clears it, so false means serializing, creating the
            // directory or writing threw.
            bool IsDone = true;
            try
            {
                // The date format has no fraction or offset, so milliseconds and zone information
                // are lost on a round trip.
                var settings = new JsonSerializerSettings
                {
                    Formatting = Formatting.Indented,
                    NullValueHandling = NullValueHandling.Ignore,
                    DateFormatString = "yyyy-MM-dd HH:mm:ss"
                };
                string json = JsonConvert.SerializeObject(structTemplates, settings);

                // 确保目录存在
                var directory = Path.GetDirectoryName(path);
                // A bare file name has no directory part, so nothing is created and the file lands
                // in the current directory.
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                // An existing file is overwritten in full.
                File.WriteAllText(path, json);
             }
            catch (Exception ex) 
            {
                // The exception is dropped, so callers learn only that the export failed, not why.
                IsDone = false;
            }
            return IsDone;
        }

        /// <summary>
        /// 从Json文件导入结构体
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public List<StructTemplateModel> ImportStructTemplateFromJson(string path)
        {
            try
            {
                // A missing or unreadable file throws here, and the catch below turns that into
                // null.
                string json = File.ReadAllText(path);
                // Null values in the file are skipped rather than assigned, so those properties
                // keep whatever value the model gives them when it is created.
                var settings = new JsonSerializerSettings
                {
                    MissingMemberHandling = MissingMemberHandling.Ignore,
                    NullValueHandling = NullValueHandling.Ignore,
                    DateParseHandling = DateParseHandling.DateTime
                };
                // Dates are read back as DateTime, to match the format the export writes.
                return JsonConvert.DeserializeObject<List<StructTemplateModel>>(json, settings);
             
            }
            catch (Exception ex) 
            {
                // Null covers both a missing file and malformed JSON, so callers cannot tell these
                // apart.
                return null;
            }
        }

        /// <summary>
        /// 导出材料列表到Json文件
        /// </summary>
        /// <param name="path"></param>
        /// <param name="materialListModels"></param>
        /// <returns></returns>
        public bool ExportMaterialListToJson(string path, List<MaterialListModel> materialListModels)
        {
            bool IsDone = true;
            try
            {
                var settings = new JsonSerializerSettings
                {
                    Formatting = Formatting.Indented,
                    NullValueHandling = NullValueHandling.Ignore,
                    DateFormatString = "yyyy-MM-dd HH:mm:ss"
                };
                string json = JsonConvert.SerializeObject(materialListModels, settings);

                // 确保目录存在
                var directory = Path.GetDirectoryName(path);
                // Same rules as the template export: a bare file name creates no directory, and an
                // existing file is overwritten.
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                File.WriteAllText(path, json);
            }
            catch (Exception ex)
            {
                IsDone = false;
            }
            return IsDone;
        }
        /// <summary>
        /// 从Json文件中导入材料列表
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public List<MaterialListModel> ImportMaterialListFromJson(string path)
        {
            try
            {
                string json = File.ReadAllText(path);
                var settings = new JsonSerializerSettings
                {
                    MissingMemberHandling = MissingMemberHandling.Ignore,
                    NullValueHandling = NullValueHandling.Ignore,
                    DateParseHandling = DateParseHandling.DateTime
                };
                return JsonConvert.DeserializeObject<List<MaterialListModel>>(json, settings);

            }
            catch (Exception ex)
            {
                // As with template import, the cause of the failure is discarded.
                return null;
            }
        }

    }
}
