/*
 * Declares shared ACP enums for device run states, the unified result codes, id groups and system
 * device states. Every enum here puts an invalid or failed value at 0, so a field that was never
 * set reads as that value and never as a working state or as success.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace AcpIdl.Enumdef {

  #region Enums
  /// <summary>
  ///*
  ///*相机状态
  ///</summary>
  public enum DeviceState {
    /// <summary>
    /// Because this is 0, an unset device-state field decodes as DeviceInvalid and not as
    /// DeviceStop.
    /// </summary>
    [pbr::OriginalName("DEVICE_INVALID")] DeviceInvalid = 0,
    [pbr::OriginalName("DEVICE_RUNNING")] DeviceRunning = 1,
    [pbr::OriginalName("DEVICE_STOP")] DeviceStop = 2,
    [pbr::OriginalName("DEVICE_WAITING")] DeviceWaiting = 3,
  }

  /// <summary>
  ///*
  ///*ACP统一返回定义
  ///</summary>
  public enum Errors {
    /// <summary>
    /// Success is 1, not 0. A check that treats 0 as success, or a default Errors value, gets
    /// AcpErrFailed, so test for AcpErrOk explicitly.
    /// </summary>
    [pbr::OriginalName("ACP_ERR_FAILED")] AcpErrFailed = 0,
    [pbr::OriginalName("ACP_ERR_OK")] AcpErrOk = 1,
    /// <summary>
    /// Codes 2 through 26 each name a specific failure, and only 1 means success, so any value
    /// other than AcpErrOk is an error.
    /// </summary>
    [pbr::OriginalName("ACP_ERR_NORTIME")] AcpErrNortime = 2,
    [pbr::OriginalName("ACP_ERR_ALLOCLOCKEDMEM")] AcpErrAlloclockedmem = 3,
    [pbr::OriginalName("ACP_ERR_WRONGRECEIVEHMSG")] AcpErrWrongreceivehmsg = 4,
    [pbr::OriginalName("ACP_ERR_TARGETPORTNOTFOUND")] AcpErrTargetportnotfound = 5,
    [pbr::OriginalName("ACP_ERR_TARGETMACHINENOTFOUND")] AcpErrTargetmachinenotfound = 6,
    [pbr::OriginalName("ACP_ERR_UNKNOWNCMDID")] AcpErrUnknowncmdid = 7,
    [pbr::OriginalName("ACP_ERR_BADTASKID")] AcpErrBadtaskid = 8,
    [pbr::OriginalName("ACP_ERR_NOIO")] AcpErrNoio = 9,
    [pbr::OriginalName("ACP_ERR_PORTNOTCONNECTED")] AcpErrPortnotconnected = 10,
    [pbr::OriginalName("ACP_ERR_INVALIDAMSLENGTH")] AcpErrInvalidamslength = 11,
    [pbr::OriginalName("ACP_ERR_INVALIDAMSNETID")] AcpErrInvalidamsnetid = 12,
    [pbr::OriginalName("ACP_ERR_PORTALREADYCONNECTED")] AcpErrPortalreadyconnected = 13,
    [pbr::OriginalName("ACP_ERR_AMSSYNC_TIMEOUT")] AcpErrAmssyncTimeout = 14,
    [pbr::OriginalName("ACP_ERR_AMSSYNC_AMSERROR")] AcpErrAmssyncAmserror = 15,
    [pbr::OriginalName("ACP_ERR_NOMEMORY")] AcpErrNomemory = 16,
    [pbr::OriginalName("ACP_ERR_TCPSEND")] AcpErrTcpsend = 17,
    [pbr::OriginalName("ACP_ERR_HOSTUNREACHABLE")] AcpErrHostunreachable = 18,
    [pbr::OriginalName("ACP_ERR_INVALIDAMSFRAGMENT")] AcpErrInvalidamsfragment = 19,
    [pbr::OriginalName("ACP_ERR_TLSSEND")] AcpErrTlssend = 20,
    [pbr::OriginalName("ACP_ERR_ACCESSDENIED")] AcpErrAccessdenied = 21,
    [pbr::OriginalName("ACP_ERR_SERIALIZED")] AcpErrSerialized = 22,
    [pbr::OriginalName("ACP_ERR_DESERIALIZED")] AcpErrDeserialized = 23,
    [pbr::OriginalName("ACP_ERR_ALREADYEXISTS")] AcpErrAlreadyexists = 24,
    [pbr::OriginalName("ACP_ERR_UNINITIALIZED")] AcpErrUninitialized = 25,
    /// <summary>
    /// At 26 this is the highest code; a received number above it has no named member and stays a
    /// plain integer cast to Errors.
    /// </summary>
    [pbr::OriginalName("ACP_ERR_IDGROUPNOTFOUND")] AcpErrIdgroupnotfound = 26,
  }

  /// <summary>
  ///*
  ///*代表每个id组（命名空间）；在写接口时，需要在消息中标记组（命名空间）  
  ///*特别地：IGR_INVALIDA是非法组
  ///</summary>
  public enum Idgroups {
    /// <summary>
    /// This invalid group is the only member, so any nonzero group value has no name in this enum.
    /// </summary>
    [pbr::OriginalName("IGR_INVALID")] IgrInvalid = 0,
  }

  /// <summary>
  ///* 系统设备状态定义
  ///</summary>
  public enum States {
    /// <summary>
    /// Zero again marks the invalid state, and the values run from 0 to 19 without gaps.
    /// </summary>
    [pbr::OriginalName("STATE_INVALID")] StateInvalid = 0,
    [pbr::OriginalName("STATE_IDLE")] StateIdle = 1,
    [pbr::OriginalName("STATE_RESET")] StateReset = 2,
    [pbr::OriginalName("STATE_INIT")] StateInit = 3,
    /// <summary>
    /// Members are matched on the wire by number only, so Tart here is value 4 and its C# name has
    /// no effect on encoding; JSON output uses the schema name in the attribute.
    /// </summary>
    [pbr::OriginalName("STATE_START")] Tart = 4,
    [pbr::OriginalName("STATE_RUN")] StateRun = 5,
    [pbr::OriginalName("STATE_STOP")] Top = 6,
    [pbr::OriginalName("STATE_SAVECONFIG")] Aveconfig = 7,
    [pbr::OriginalName("STATE_LOADCONFIG")] StateLoadconfig = 8,
    [pbr::OriginalName("STATE_POWERFAILURE")] StatePowerfailure = 9,
    [pbr::OriginalName("STATE_POWERGOOD")] StatePowergood = 10,
    [pbr::OriginalName("STATE_ERROR")] StateError = 11,
    [pbr::OriginalName("STATE_SHUTDOWN")] Hutdown = 12,
    [pbr::OriginalName("STATE_SUSPEND")] Uspend = 13,
    [pbr::OriginalName("STATE_RESUME")] StateResume = 14,
    [pbr::OriginalName("STATE_CONFIG")] StateConfig = 15,
    [pbr::OriginalName("STATE_RECONFIG")] StateReconfig = 16,
    [pbr::OriginalName("STATE_STOPPING")] Topping = 17,
    [pbr::OriginalName("STATE_INCOMPATIBLE")] StateIncompatible = 18,
    [pbr::OriginalName("STATE_EXCEPTION")] StateException = 19,
  }

  #endregion

}

#endregion Designer generated code
