/*
 * Declares the enumerations of the vision driver's protobuf schema, which messages carry as
 * integers on the wire. Each OriginalName attribute keeps the schema's spelling, which
 * Google.Protobuf uses when mapping names, such as in JSON, while the C# member name may be
 * recased or shortened.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Visiondriver.Enumdef {

  /// <summary>
  /// Success is the zero member, so a message whose error field was never set reads as Success, not
  /// Failed.
  /// </summary>
  public enum Error {
    [pbr::OriginalName("Success")] Success = 0,
    [pbr::OriginalName("Failed")] Failed = 1,
  }

  /// <summary>
  /// An unset format field decodes as Unknown, its zero member.
  /// </summary>
  public enum PixelFormat {
    [pbr::OriginalName("Unknown")] Unknown = 0,
    [pbr::OriginalName("RGB8")] Rgb8 = 1,
    [pbr::OriginalName("RGB16")] Rgb16 = 2,
    [pbr::OriginalName("BGR8")] Bgr8 = 3,
    [pbr::OriginalName("BGR16")] Bgr16 = 4,
    [pbr::OriginalName("Mono8")] Mono8 = 5,
    [pbr::OriginalName("Mono16")] Mono16 = 6,
    [pbr::OriginalName("BayerRG8")] BayerRg8 = 7,
    [pbr::OriginalName("BayerBG8")] BayerBg8 = 8,
    [pbr::OriginalName("BayerGB8")] BayerGb8 = 9,
    [pbr::OriginalName("BayerGR8")] BayerGr8 = 10,
    [pbr::OriginalName("BayerRG16")] BayerRg16 = 11,
    [pbr::OriginalName("BayerBG16")] BayerBg16 = 12,
    [pbr::OriginalName("BayerGB16")] BayerGb16 = 13,
    [pbr::OriginalName("BayerGR16")] BayerGr16 = 14,
  }

  /// <summary>
  /// TriggerOn, not TriggerOff, holds zero and so is what an unset trigger field reads as.
  /// </summary>
  public enum TriggerMode {
    [pbr::OriginalName("TriggerOn")] TriggerOn = 0,
    [pbr::OriginalName("TriggerOff")] TriggerOff = 1,
  }

  /// <summary>
  /// The C# names drop the ExposureAuto prefix that the schema names keep, so text and JSON forms
  /// use the prefixed spelling.
  /// </summary>
  public enum ExposureAuto {
    [pbr::OriginalName("ExposureAutoOff")] Off = 0,
    [pbr::OriginalName("ExposureAutoOnce")] Once = 1,
    [pbr::OriginalName("ExposureAutoContinuous")] Continuous = 2,
  }

  public enum GainAuto {
    [pbr::OriginalName("GainAutoOff")] Off = 0,
    [pbr::OriginalName("GainAutoOnce")] Once = 1,
    [pbr::OriginalName("GainAutoContinuous")] Continuous = 2,
  }

  /// <summary>
  /// NullStatus at zero lets an unset status be told apart from Idle or Running.
  /// </summary>
  public enum CameraStatus {
    [pbr::OriginalName("NULL_STATUS")] NullStatus = 0,
    [pbr::OriginalName("INITIALIZING")] Initializing = 1,
    [pbr::OriginalName("IDLE")] Idle = 2,
    [pbr::OriginalName("RUNNING")] Running = 3,
    [pbr::OriginalName("PAUSED")] Paused = 4,
    [pbr::OriginalName("STOPPING")] Stopping = 5,
    [pbr::OriginalName("DISCONNECTED")] Disconnected = 6,
    [pbr::OriginalName("ERROR_STATUS")] ErrorStatus = 7,
  }

  public enum DrvType {
    [pbr::OriginalName("MindVision")] MindVision = 0,
    [pbr::OriginalName("HikVision")] HikVision = 1,
    [pbr::OriginalName("DhVision")] DhVision = 2,
    [pbr::OriginalName("Gige")] Gige = 3,
    [pbr::OriginalName("other")] Other = 4,
  }

}

#endregion Designer generated code
