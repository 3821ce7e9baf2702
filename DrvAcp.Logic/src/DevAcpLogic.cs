/*
 * Polls variables from an ACP PLC client and writes commands back to it, converting between the
 * library's IPlcOpenType wrappers and the host's tag values. The constructor loads the ACP library
 * and the line's connection options. OnCommLineStart then loads the device config, builds the
 * command lookup, generates source for a pair of classes per struct variable and compiles them
 * into _customizeAssembly. Session reads each configured variable on every poll, unpacking arrays
 * and structs by reflection, while SendCommand finds the write config by command code and builds a
 * wrapper through ConvertDataType. Each struct pair shares a name stem: the _ACP class holds the
 * wire fields, and the _CS class lists the same names as plain properties for JSON.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Scada.Comm.Config;
using Scada.Comm.Devices;
using Scada.Comm.Drivers.DrvAcp.Common;
using Scada.Comm.Extensions;
using Scada.Comm.Lang;
using Scada.Data.Models;
using Scada.Lang;
using sinsegye.acpsharp.plcopen;

namespace Scada.Comm.Drivers.DrvAcp.Logic
{
    public partial class DevAcpLogic : DeviceLogic
    {
        private readonly AcpClientHelper _helper;
        /// <summary>
        /// Command lookup by command code, filled by InitCommandMaps from write configs and also
        /// from readable tags.
        /// </summary>
        private Dictionary<string, WriteConfig> cmdByCode;
        /// <summary>
        /// Filled by InitCommandMaps from positive command numbers; FindCommandConfig does not
        /// consult it.
        /// </summary>
        private Dictionary<int, WriteConfig> cmdByNum;
        /// <summary>
        /// Created empty in the constructor and filled when OnCommLineStart loads the device config
        /// file.
        /// </summary>
        private AcpDeviceConfig config;
        /// <summary>
        /// Source of the non-struct wrapper types, looked up by the type name KnownTypes gives.
        /// </summary>
        private readonly Assembly _acpAssembly;
        private Assembly _customizeAssembly; //动态编译的类的程序集

        public DevAcpLogic(ICommContext commContext, ILineContext lineContext, DeviceConfig deviceConfig)
            : base(commContext, lineContext, deviceConfig)
        {
            //sinsegye.acpsharp.dll这个程序集不会随构建过程复制过去，所以这里要手工拷贝过去
            string acpDllPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Drv", "sinsegye.acpsharp.dll");

            // Without the file, construction stops here and the helper and device config are left
            // unset.
            if (!File.Exists(acpDllPath))
            {   
                Console.WriteLine("DLL 未找到: " + acpDllPath);
                return;
            }

            _acpAssembly = Assembly.LoadFrom(acpDllPath);

            AcpLineConfig acpLineConfig = new AcpLineConfig();    
            // Connection options come from the line config file named after the comm line number,
            // so every device on the line loads the same file.
            acpLineConfig.Load(Storage, AcpLineConfig.GetFileName(LineContext.CommLineNum), out string loadError);
            
            config = new AcpDeviceConfig();
            _helper = new AcpClientHelper(acpLineConfig.ConnectionOptions);
            // Commands are enabled, and the device is marked as not requiring a connection from
            // the comm line.
            CanSendCommands = true;
            ConnectionRequired = false;
        }

        // 读取数据,定时执行
        public override void Session()
        {
            try
            {
                base.Session();

                //Acp读取变量
                foreach (ReadConfig readConfig in config.ReadConfigs)
                {

                    string dataType = string.Empty;
                    if (readConfig.IsStruct)
                    {
                        // Struct variables use the generated wrapper class; for example, VarName
                        // Main.Motor gives Main_Motor_ACP.
                        dataType = readConfig.VarName.Replace(".", "_") + "_ACP";
                    }
                    else
                    {
                        // Other variables map their data type code through KnownTypes, whose first
                        // item is the ACP wrapper type name.
                        dataType = KnownTypes.Types[readConfig.DataType].Item1;
                    }


                    // A variable whose wrapper cannot be created is skipped, and its tag is not
                    // set this poll.
                    var success = CreateInstance(dataType, readConfig.IsArray, readConfig.IsStruct, readConfig.DataLen, out IPlcOpenType plcOpenValue, out string error);
                    if (!success)
                    {
                        continue;
                    }

                    // A failed read makes the tag undefined instead of publishing whatever the
                    // freshly created instance holds.
                    _helper.Client.ReadVar(readConfig.VarName, plcOpenValue, out string readError);
                    if (readError != null)
                    {
                        Log.WriteLine("Acp ReadVar Error {0}:{1}", readConfig.VarName, readError);
                        DeviceData.Set(readConfig.TagCode, null, 0);
                        continue;
                    }
                    if (readConfig.IsArray)
                    {
                        var type = plcOpenValue.GetType();
                        // Array elements are taken from the wrapper's non-public
                        // _oneDimensionalItems field; if that field is absent, no value is set for
                        // the tag.
                        var fieldInfo = type.GetField("_oneDimensionalItems", BindingFlags.Instance | BindingFlags.NonPublic);
                        if (fieldInfo != null)
                        {
                            // The second KnownTypes item serves here as the CLR array type. It is
                            // created with the element count as its length and filled from each
                            // item's GetValue.
                            var cliType = KnownTypes.Types[readConfig.DataType].Item2;
                            var _oneDimensionalItems = new List<object>(((IPlcOpenType[])fieldInfo.GetValue(plcOpenValue)).Select(f => f.GetValue()));
                            Array array = (Array)Activator.CreateInstance(cliType, new object[] { _oneDimensionalItems.Count });
                            for (int i = 0; i < _oneDimensionalItems.Count; i++)
                            {
                                array.SetValue(_oneDimensionalItems[i], i);
                            }

                            DeviceData.Set(readConfig.TagCode, array);
                        }
                    }
                    else if (readConfig.IsStruct)
                    {

                        // The _CS companion supplies the property list, and each property is
                        // filled from the same-named public field of the read wrapper, which the
                        // generated classes keep in step.
                        Type csharpCustom = _customizeAssembly.GetType(readConfig.VarName.Replace(".", "_") + "_CS");
                        var acpCustom = plcOpenValue.GetType();
                        var obj = Activator.CreateInstance(csharpCustom);
                        foreach (var property in csharpCustom.GetProperties())
                        {
                            var propertyValue = (acpCustom.GetField(property.Name).GetValue(plcOpenValue) as IPlcOpenType);
                            property.SetValue(obj, propertyValue.GetValue());
                        }

                        // Serializing and reparsing turn the object into a JsonElement, so a
                        // struct tag holds a JSON object keyed by field name.
                        var json = System.Text.Json.JsonSerializer.Serialize(obj);
                        System.Text.Json.JsonElement elementBody = System.Text.Json.JsonDocument.Parse(json).RootElement;
                        DeviceData.Set(readConfig.TagCode, elementBody);
                    }

                    else
                    {
                        // Scalars are stored as the wrapper's own GetValue result.
                        DeviceData.Set(readConfig.TagCode, plcOpenValue.GetValue());
                    }
                }

                // FinishRequest, FinishSession and the polling delay run only when every variable
                // has been processed; an exception skips them and is rethrown to the caller.
                FinishRequest();
                FinishSession();
                SleepPollingDelay();
            }
            catch (Exception ex)
            {
                Log.WriteLine("ACP Session Error:{0}", ex);
                // The exception is rethrown after logging, so the caller decides how a failed
                // session is handled.
                throw;
            }
        }

        //根据设备的数据采集配置创建设备的数据点层级信息，用于前端创建TagGroup,采集数据以及Web端界面的显示
        public override void InitDeviceTags()
        {
            // Each read config becomes its own group, named by DisplayName and holding a single
            // tag with code TagCode; the order of ReadConfigs sets the group order.
            foreach (ReadConfig readConfig in config.ReadConfigs)
            {
                TagGroup tagGroup = new(readConfig.DisplayName);
                tagGroup.AddTag(readConfig.TagCode, readConfig.DisplayName);
                DeviceTags.AddGroup(tagGroup);
            }
        }

        public override void SendCommand(TeleCommand cmd)
        {
            base.SendCommand(cmd);

            // With no client, the command is only logged, but FinishCommand still runs below.
            if (_helper.Client == null)
            {
                Log.WriteLine(Locale.IsRussian ?
                    "Ошибка: соединение с Acp-сервером не установлено" :
                    "Error: connection with the Acp server is not established");
            }

            else
            {
                // Lookup is by command code only, so a command carrying just a number is reported
                // as invalid.
                if (!FindCommandConfig(cmd, out WriteConfig writeConfig))
                {
                    Log.WriteLine(CommPhrases.InvalidCommand);
                }
                else
                {
                    var dataTypeCode = writeConfig.DataType;
                    object obj = null;
                    if (writeConfig.IsArray)
                    {
                        // Array payloads are kept as text and parsed as a JSON array later, in
                        // ConvertDataType.
                        obj = JsonElementExtension.ConvertToItem(cmd.Payload, typeof(string));
                    }
                    else
                    {
                        // Other payloads convert to the data type's CLR type; for structs,
                        // ConvertDataType casts the result to a JsonElement.
                        obj = JsonElementExtension.ConvertToItem(cmd.Payload, KnownTypes.Types[dataTypeCode].Item2);
                    }

                    string dataType = string.Empty;
                    if (writeConfig.IsStruct)
                    {
                        // Struct names follow the same pattern as in Session, so reads and writes
                        // of one variable use the same generated class.
                        dataType = writeConfig.VarName.Replace(".", "_") + "_ACP";
                    }
                    else
                    {
                        dataType = KnownTypes.Types[dataTypeCode].Item1;
                    }

                    var success = ConvertDataType(dataType, obj, writeConfig.IsArray,writeConfig.IsStruct, writeConfig.DataLen, out IPlcOpenType plcOpenType, out string error);
                    if (success)
                    {
                        _helper.Client.WriteVar(writeConfig.VarName, plcOpenType, out string writeError);
                        // WriteVar reports failure through writeError, which is logged without
                        // stopping the command.
                        if (writeError != null)
                        {
                            Log.WriteLine(writeError);
                        }
                    }
                    else
                    {
                        Log.WriteLine("Acp WriteVar Error {0}:{1}", writeConfig.VarName, error);
                    }
                }
            }

            // Runs on every path, including a missing client or an unknown command.
            FinishCommand();
        }

        // 根据名字查找指令
        private bool FindCommandConfig(TeleCommand cmd, out WriteConfig writeConfig)
        {
            // Fails on a null map, an empty code or an unknown code, and logs the same message in
            // each case.
            if (cmdByCode != null && !string.IsNullOrEmpty(cmd.CmdCode) && cmdByCode.TryGetValue(cmd.CmdCode, out writeConfig))
                return true;

            Log.WriteError("FindCommandConfig err");
            writeConfig = null;
            return false;
        }

        /// <summary>
        /// 转换数据类型
        /// </summary>
        /// <param name="plcdataType">原始数据类型</param>
        /// <param name="val">值</param>
        /// <param name="plcOpenType">目标数据类型</param>
        /// <param name="error">错误提示</param>
        private bool ConvertDataType(string plcdataType, object val, bool isArray,bool isStruct, int length, out IPlcOpenType plcOpenType, out string error)
        {
            plcOpenType = null;
            error = null;

            // An empty type name is rejected before any type lookup.
            if (string.IsNullOrEmpty(plcdataType))
            {
                error = Scada.Comm.Lang.CommPhrases.InvalidCommand;
                return false;
            }

            // 2. 通过反射获取目标数据类型
            Type targetClrType;
            // Struct wrappers exist only in the compiled custom assembly; other types come from
            // the ACP library.
            if (isStruct)
            {
                targetClrType = _customizeAssembly.GetType(plcdataType);
            }
            else
            {
                targetClrType = _acpAssembly.GetType(plcdataType);
            }


            if (targetClrType == null)
            {
                error = $"dataType {plcdataType} 不支持";
                return false;
            }

            try
            {
                // 4. 检查是否实现了 IPlcOpenType 接口
                if (typeof(IPlcOpenType).IsAssignableFrom(targetClrType))
                {
                    object createObj;
                    if (isStruct)
                    {
                        // The cast throws if the payload is not a JsonElement, and the catch below
                        // turns that into an error result.
                        var json = (System.Text.Json.JsonElement)val;

                        // The _ACP suffix is swapped for _CS to find the companion class whose
                        // properties list the fields to fill; an ACP inside the name stays.
                        var csharpCustom = _customizeAssembly.GetType(plcdataType[..^"ACP".Length] + "CS");
                        var csharpObj = Activator.CreateInstance(csharpCustom) ?? throw new Exception("实例化 CsharpCustom 失败");

                        var obj = Activator.CreateInstance(targetClrType) ?? throw new Exception("实例化 targetClrType 失败");
                        // Properties with no matching JSON key are skipped, so their fields keep
                        // the instance set by the generated initializer.
                        foreach (var prop in csharpCustom.GetProperties())
                        {
                            {
                                // JSON keys are matched to the property name as the read side
                                // gives it, else to the lower-cased name.
                                if (json.TryGetProperty(prop.Name, out var element) || json.TryGetProperty(prop.Name.ToLower(), out element))
                                {
                                    // Any conversion failure throws out of this loop, so a partly
                                    // filled struct is never returned.
                                    JsonAssignmentHelper.SetPropertyValue(prop, element, targetClrType, obj);
                                }
                            }
                        }

                        plcOpenType = obj as IPlcOpenType;
                    }
                    else if (isArray)
                    {
                        createObj = Activator.CreateInstance(targetClrType,new object[] {1600,length });

                        // The CLR array type is the first KnownTypes entry whose wrapper name
                        // matches; First throws if none does, and the catch turns that into an
                        // error.
                        var arrayClrType= KnownTypes.Types.Where(f => f.Value.Item1 == plcdataType).First().Value.Item2;

                        // val is the string kept by SendCommand, parsed here as a JSON array of
                        // that CLR type.
                        var values = (Array)System.Text.Json.JsonSerializer.Deserialize(val.ToString(), arrayClrType);

                        var arrType = values.GetType().GetElementType();
                        // The element wrapper type is found by reverse lookup from the CLR element
                        // type, again taking the first match.
                        var typeName = KnownTypes.Types.Where(f => f.Value.Item2 == arrType).First().Value.Item1;
                        var acpType = _acpAssembly.GetType(typeName);

                        IPlcOpenType[] array = (IPlcOpenType[])Array.CreateInstance(acpType,length);
                        // The wrapper array always has the configured length. With length 4 and
                        // payload [1,2], items 0 and 1 get the values, items 2 and 3 stay as fresh
                        // instances, and any values past the length are dropped.
                        for (int i = 0; i < length; i++)
                        {
                            var iplcOpenType = Activator.CreateInstance(acpType) as IPlcOpenType;

                            if (i < values.Length)
                            {
                                iplcOpenType.WriteValue(values.GetValue(i));
                            }
                            array[i] = iplcOpenType;
                        }

                        plcOpenType = createObj as IPlcOpenType;
                        // The filled element array is written into the outer wrapper in one call.
                        plcOpenType?.WriteValue(array);

                    }
                    else
                    {
                        createObj = Activator.CreateInstance(targetClrType);
                        plcOpenType = createObj as IPlcOpenType;
                        plcOpenType?.WriteValue(val);
                    }

                    return plcOpenType != null;
                }
                else
                {
                    error = $"类型 {plcdataType} 不是 IPlcOpenType，无法包装";
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any reflection, JSON or write failure ends here, with its message as the error
                // text.
                error = "创建实例时发生错误: " + ex.Message;
                return false;
            }
        }

        // 初始化指令表
        private void InitCommandMaps()
        {
            // Both maps are rebuilt from scratch, so a reload replaces earlier entries.
            cmdByCode = new Dictionary<string, WriteConfig>();
            cmdByNum = new Dictionary<int, WriteConfig>();
            foreach (var item in config.WriteConfig)
            {
                // Only positive numbers are indexed, and for duplicate numbers or codes the first
                // config wins.
                if (item.CmdNum > 0 && !cmdByNum.ContainsKey(item.CmdNum))
                    cmdByNum.Add(item.CmdNum, item);
                if (!string.IsNullOrEmpty(item.CmdCode) && !cmdByCode.ContainsKey(item.CmdCode))
                    cmdByCode.Add(item.CmdCode, item);
            }

            // Readable tags become writable by their tag code unless a write config already took
            // that code. The new entry copies type, array flag, length and variable name from the
            // read config.
            foreach (var item in config.ReadConfigs)
            {
                if (!string.IsNullOrEmpty(item.TagCode) && !cmdByCode.ContainsKey(item.TagCode))
                    cmdByCode.Add(item.TagCode, new WriteConfig
                    {
                        Id = item.Id,
                        DisplayName = item.DisplayName,
                        CmdCode = item.TagCode,
                        DataType = item.DataType,
                        IsArray = item.IsArray,
                        DataLen = item.DataLen,
                        VarName= item.VarName,
                    });
            }
        }


        public override void OnCommLineStart()
        {
            // Natasha is preheated before any compilation, since BuilderCustomizeAssembly uses its
            // builder.
            NatashaManagement.Preheating<NatashaDomainCreator>();
            // If the device config fails to load, no command maps, sources or custom assembly are
            // built.
            var success = config.Load(Storage, AcpDeviceConfig.GetFileName(DeviceNum), out string loadError);
            if (success)
            {
                // DynamicClass must collect the sources before BuilderCustomizeAssembly compiles
                // them.
                InitCommandMaps();
                DynamicClass();
                BuilderCustomizeAssembly();
            }
        }


        public void DynamicClass()
        {
            // Write configs are processed first, so when a variable appears in both lists, the
            // write-side source is the one compiled.
            foreach (var item in config.WriteConfig)
            {
                // Class names replace dots with underscores, as SendCommand looks them up, so a
                // variable both read and written shares one pair of classes.
                if (!dynamicClass.ContainsKey(item.VarName.Replace(".", "_") + "_CS") && item.DataType == "STRUCT")
                {
                    StringBuilder cs = new StringBuilder();
                    StringBuilder acp = new StringBuilder();

                    foreach (var dataItem in item.Fields)
                    {
                        // Each member is a field, as GetField looks it up, created with an empty
                        // instance so the struct never holds a null field.
                        acp.AppendLine($"public required {KnownTypes.Types[dataItem.DataType].Item1} {dataItem.VarName.Replace(".", "_")} = new ();");
                        // The _CS property takes its CLR type from KnownTypes, matching the types
                        // that JSON conversion and GetValue use for each field.
                        cs.AppendLine($"public required {KnownTypes.Types[dataItem.DataType].Item2.FullName} {dataItem.VarName.Replace(".", "_")} {{ get; set; }}");
                    }

                    string sourceCS = $@"
                    public class {item.VarName.Replace(".", "_")}_CS 
                    {{
                        {cs}
                    }}";

                    string sourceAcp = $@"
                    public class {item.VarName.Replace(".", "_")}_ACP : STRUCT
                    {{
                        {acp}
                    }}";

                    // Both entries are stored under keys equal to their class names, and the _CS
                    // key is the one checked above.
                    dynamicClass.Add(item.VarName.Replace(".", "_") + "_CS", sourceCS);
                    dynamicClass.Add(item.VarName.Replace(".", "_") + "_ACP", sourceAcp);
                }
            }

            foreach (var item in config.ReadConfigs)
            {
                // Read-side structs not already generated from a write config get the same pair of
                // classes.
                if (!dynamicClass.ContainsKey(item.VarName.Replace(".", "_") + "_CS") && item.DataType == "STRUCT")
                {
                    StringBuilder cs = new StringBuilder();
                    StringBuilder acp = new StringBuilder();

                    foreach (var dataItem in item.Fields)
                    {
                        // Unlike on the write side, these fields are not required, though each
                        // still starts with a new instance.
                        acp.AppendLine($"public {KnownTypes.Types[dataItem.DataType].Item1} {dataItem.VarName.Replace(".", "_")} = new();");
                        cs.AppendLine($"public required {KnownTypes.Types[dataItem.DataType].Item2.FullName} {dataItem.VarName.Replace(".", "_")} {{ get; set; }}");
                    }

                    string sourceCS = $@"
                    public class {item.VarName.Replace(".", "_")}_CS 
                    {{
                        {cs}
                    }}";

                    string sourceAcp = $@"
                    public class {item.VarName.Replace(".", "_")}_ACP : sinsegye.acpsharp.plcopen.STRUCT
                    {{
                        {acp}
                    }}";

                    dynamicClass.Add(item.VarName.Replace(".", "_") + "_CS", sourceCS);
                    dynamicClass.Add(item.VarName.Replace(".", "_") + "_ACP", sourceAcp);
                }
            }

        }

        /// <summary>
        /// Generated source keyed by class name; it persists across calls, so a class already
        /// present is never added twice.
        /// </summary>
        private Dictionary<string, string> dynamicClass = new Dictionary<string, string>();
        public void BuilderCustomizeAssembly()
        {
            string acpDllPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Drv", "sinsegye.acpsharp.dll");

            var builder = new AssemblyCSharpBuilder("CustomAssembly");
            // 使用默认加载上下文
            var loadContext = builder.UseDefaultLoadContext().LoadContext;
            // The ACP library is referenced from the same file the constructor loaded, so
            // generated classes can derive from STRUCT and use its wrapper types.
            var acpReference = Microsoft.CodeAnalysis.MetadataReference.CreateFromFile(acpDllPath);
            // 添加程序集引用
            loadContext.AddReferences(typeof(sinsegye.acpsharp.plcopen.STRUCT).Assembly.GetName(), acpReference);
            // Compilation events go only to the console.
            builder.LogCompilationEvent += (log) =>
            {
                Console.WriteLine(log);
            };

            builder.GetException();

            builder.UseRandomLoadContext();
            builder.UseSmartMode();
            // All collected classes compile together into one assembly.
            foreach (var item in dynamicClass)
            {
                builder.Add(item.Value);
            }

            // The result replaces any earlier custom assembly; Session and ConvertDataType look up
            // struct types here by name.
            _customizeAssembly = builder.GetAssembly();
        }
    }


    /// <summary>
    /// Fills one field of a generated _ACP struct instance from a JSON value, using the matching
    /// _CS property's type to read the JSON.
    /// </summary>
    public static class JsonAssignmentHelper
    {
        public static void SetPropertyValue(PropertyInfo prop, System.Text.Json.JsonElement value, Type acpCustom, object target)
        {
            try
            {
                Type targetType = prop.PropertyType;
                object converted;

                // The property type picks the JsonElement getter, which throws if the JSON kind or
                // range does not fit, such as 300 for a byte. Types outside this list throw
                // NotSupportedException, and null strings inside a string array become empty
                // strings.
                converted = targetType switch
                {
                    Type t when t == typeof(string) => value.GetString(),
                    Type t when t == typeof(int) => value.GetInt32(),
                    Type t when t == typeof(short) => value.GetInt16(),
                    Type t when t == typeof(long) => value.GetInt64(),
                    Type t when t == typeof(uint) => value.GetUInt32(),
                    Type t when t == typeof(ushort) => value.GetUInt16(),
                    Type t when t == typeof(ulong) => value.GetUInt64(),
                    Type t when t == typeof(byte) => value.GetByte(),
                    Type t when t == typeof(sbyte) => value.GetSByte(),
                    Type t when t == typeof(float) => value.GetSingle(),
                    Type t when t == typeof(double) => value.GetDouble(),
                    Type t when t == typeof(bool) => value.GetBoolean(),

                    // 基础类型数组支持
                    Type t when t == typeof(string[]) => value.EnumerateArray().Select(e => e.GetString() ?? "").ToArray(),
                    Type t when t == typeof(int[]) => value.EnumerateArray().Select(e => e.GetInt32()).ToArray(),
                    Type t when t == typeof(float[]) => value.EnumerateArray().Select(e => e.GetSingle()).ToArray(),

                    _ => throw new NotSupportedException($"未支持的类型: {targetType.FullName}")
                };


                // A fresh wrapper of the field's declared type receives the converted value and
                // replaces the field, so the initializer's instance is discarded.
                var acpField= acpCustom.GetField(prop.Name);
                var acpStruct = Activator.CreateInstance(acpField.FieldType);
                if (acpStruct != null && acpStruct is sinsegye.acpsharp.plcopen.IPlcOpenType)
                {
                    (acpStruct as sinsegye.acpsharp.plcopen.IPlcOpenType).WriteValue(converted);
                }

                acpCustom.GetField(prop.Name).SetValue(target, acpStruct);
            }
            catch (Exception ex)
            {
                // A conversion failure is logged and passed on, so the struct is not written.
                Console.WriteLine($"赋值错误: 属性={prop.Name}, 类型={prop.PropertyType}, 错误={ex.Message}");
                throw;
            }
        }
    }




}
