/*
 * Declares global-namespace enums for pixel depth, image source, image file type, image-watch
 * requests and how a frame is transmitted.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;

#region Enums
public enum DepthType {
  /// <summary>
  /// Zero is Depth8U, so an unset depth decodes as this value.
  /// </summary>
  [pbr::OriginalName("DEPTH_8U")] Depth8U = 0,
  [pbr::OriginalName("DEPTH_8S")] Depth8S = 1,
  [pbr::OriginalName("DEPTH_16U")] Depth16U = 2,
  [pbr::OriginalName("DEPTH_16S")] Depth16S = 3,
  [pbr::OriginalName("DEPTH_32S")] Depth32S = 4,
  [pbr::OriginalName("DEPTH_32F")] Depth32F = 5,
  [pbr::OriginalName("DEPTH_64F")] Depth64F = 6,
}

public enum ImageSourceType {
  [pbr::OriginalName("Src_File")] SrcFile = 0,
  [pbr::OriginalName("Src_Camera")] SrcCamera = 1,
}

public enum ImageType {
  [pbr::OriginalName("Img_Bmp")] ImgBmp = 0,
  [pbr::OriginalName("Img_Jpeg")] ImgJpeg = 1,
  [pbr::OriginalName("Img_Png")] ImgPng = 2,
}

public enum ImageWatchReqType {
  [pbr::OriginalName("getWidList")] GetWidList = 0,
  [pbr::OriginalName("subWid")] SubWid = 1,
}

public enum TransmitType {
  /// <summary>
  /// AcpImagePlayer.OnFrame branches on these two values and ignores any other, and because
  /// Compressed is 0 an unset field takes the compressed path.
  /// </summary>
  [pbr::OriginalName("Compressed")] Compressed = 0,
  [pbr::OriginalName("Raw")] Raw = 1,
}

#endregion

#endregion Designer generated code
