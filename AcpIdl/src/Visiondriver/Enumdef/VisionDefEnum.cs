/*
 * Declares the camera acquisition mode and the camera control commands.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Visiondriver.Enumdef {

  #region Enums
  public enum AcquisitionMode {
    [pbr::OriginalName("AcquisitionModeSingle")] Single = 0,
    [pbr::OriginalName("AcquisitionModeContinuous")] Continuous = 1,
  }

  public enum CameraCtlType {
    /// <summary>
    /// Init is 0, so an unset control command decodes as Init and not as Play or Pause.
    /// </summary>
    [pbr::OriginalName("Init")] Init = 0,
    [pbr::OriginalName("Uninit")] Uninit = 1,
    [pbr::OriginalName("Play")] Play = 2,
    [pbr::OriginalName("Pause")] Pause = 3,
  }

  #endregion

}

#endregion Designer generated code
