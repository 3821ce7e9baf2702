/*
 * Declares PLC data-type codes, the response kinds of a symbol subscription, and whether a
 * subscription request adds or removes a symbol. GTypeClass3 lays its 51 values out in contiguous
 * ranges for the simple kinds, so some kinds can be classified with a range check. SubRespType
 * carries both the outcome of a subscribe or delete call and pushed data, so a receiver tells them
 * apart by this value alone.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Subplc {

  #region Enums
  /// <summary>
  ///* PLC类型
  ///</summary>
  public enum GTypeClass3 {
    /// <summary>
    ///*  G_TYP_BOOL 
    ///*  G_TYP_BIT 
    ///</summary>
    [pbr::OriginalName("GTYPE3_BOOL")] Gtype3Bool = 0,
    /// <summary>
    /// Values 0 and 1 are the bit types, and 0 is also what an unset type field reads as, so an
    /// unset field looks like Gtype3Bool.
    /// </summary>
    [pbr::OriginalName("GTYPE3_BIT")] Gtype3Bit = 1,
    /// <summary>
    ///*  G_TYP_BYTE 
    ///*  G_TYP_WORD 
    ///*  G_TYP_DWORD 
    ///*  G_TYP_LWORD
    ///</summary>
    [pbr::OriginalName("GTYPE3_BYTE")] Gtype3Byte = 2,
    /// <summary>
    /// The byte-to-lword group occupies 2 through 5, so 2..5 is the range check for it.
    /// </summary>
    [pbr::OriginalName("GTYPE3_WORD")] Gtype3Word = 3,
    [pbr::OriginalName("GTYPE3_DWORD")] Gtype3Dword = 4,
    [pbr::OriginalName("GTYPE3_LWORD")] Gtype3Lword = 5,
    /// <summary>
    ///*   G_TYP_SINT 
    ///*   G_TYP_INT 
    ///*   G_TYP_DINT 
    ///*   G_TYP_LINT
    ///</summary>
    [pbr::OriginalName("GTYPE3_SINT")] Gtype3Sint = 6,
    /// <summary>
    /// Signed integers occupy 6 through 9 and unsigned ones 10 through 13, so 6..13 covers this
    /// whole integer block.
    /// </summary>
    [pbr::OriginalName("GTYPE3_INT")] Gtype3Int = 7,
    [pbr::OriginalName("GTYPE3_DINT")] Gtype3Dint = 8,
    [pbr::OriginalName("GTYPE3_LINT")] Gtype3Lint = 9,
    /// <summary>
    ///*   G_TYP_USINT
    ///*   G_TYP_UINT 
    ///*   G_TYP_UDINT 
    ///*   G_TYP_ULINT 
    ///</summary>
    [pbr::OriginalName("GTYPE3_USINT")] Gtype3Usint = 10,
    /// <summary>
    /// Each unsigned member sits exactly 4 above its signed counterpart: Sint 6 pairs with Usint
    /// 10, and Lint 9 pairs with Ulint 13.
    /// </summary>
    [pbr::OriginalName("GTYPE3_UINT")] Gtype3Uint = 11,
    [pbr::OriginalName("GTYPE3_UDINT")] Gtype3Udint = 12,
    [pbr::OriginalName("GTYPE3_ULINT")] Gtype3Ulint = 13,
    /// <summary>
    ///*   G_TYP_REAL 
    ///*   G_TYP_LREAL 
    ///</summary>
    [pbr::OriginalName("GTYPE3_REAL")] Gtype3Real = 14,
    /// <summary>
    /// Reals take 14 and 15, and strings take 16 and 17.
    /// </summary>
    [pbr::OriginalName("GTYPE3_LREAL")] Gtype3Lreal = 15,
    /// <summary>
    ///*   G_TYP_STRING 
    ///*   G_TYP_WSTRING 
    ///</summary>
    [pbr::OriginalName("GTYPE3_STRING")] Gtype3String = 16,
    [pbr::OriginalName("GTYPE3_WSTRING")] Gtype3Wstring = 17,
    /// <summary>
    ///*   G_TYP_TIME 
    ///*   G_TYP_DATE 
    ///*   G_TYP_DATEANDTIME 
    ///*   G_TYP_TIMEOFDAY 
    ///</summary>
    [pbr::OriginalName("GTYPE3_TIME")] Gtype3Time = 18,
    /// <summary>
    /// Time and date types take 18 through 21, but Gtype3Ltime is at 37 and Gtype3Ldate,
    /// Gtype3Ldateandtime and Gtype3Ltimeofday are at 46 to 48, so a check on 18..21 misses them.
    /// </summary>
    [pbr::OriginalName("GTYPE3_DATE")] Gtype3Date = 19,
    [pbr::OriginalName("GTYPE3_DATEANDTIME")] Gtype3Dateandtime = 20,
    [pbr::OriginalName("GTYPE3_TIMEOFDAY")] Gtype3Timeofday = 21,
    /// <summary>
    ///*   G_TYP_POINTER 
    ///*   G_TYP_REFERENCE 
    ///*   G_TYP_SUBRANGE 
    ///*   G_TYP_ENUM 
    ///*   G_TYP_ARRAY 
    ///*   G_TYP_PARAMS 
    ///*   G_TYP_USERDEF 
    ///*   G_TYP_NONE 
    ///*   G_TYP_ANY 
    ///*   G_TYP_ANYBIT 
    ///*   G_TYP_ANYDATE 
    ///*   G_TYP_ANYINT 
    ///*   G_TYP_ANYNUM 
    ///*   G_TYP_ANYREAL 
    ///*   G_TYP_LAZY 
    ///*   G_TYP_LTIME 
    ///*   G_TYP_BITCONST 
    ///*   G_TYP_UXINT 
    ///*   G_TYP_XWORD 
    ///*   G_TYP_XINT 
    ///*   G_TYP_XSRTING 
    ///*   G_TYP_VARLENARRAY 
    ///*   G_TYP_ANYSTRING 
    ///*   G_TYP_VECTOR 
    ///*   G_TYP_LDATE 
    ///*   G_TYP_LDATEANDTIME 
    ///*   G_TYP_LTIMEOFDAY 
    ///*   G_TYP_INTERFACE 
    ///*   G_TYP_MAX_TYPE 
    ///</summary>
    [pbr::OriginalName("GTYPE3_POINTER")] Gtype3Pointer = 22,
    /// <summary>
    /// From 22 to 50 the members follow the order of the comment above and are not split into
    /// kinds, so they must be classified by exact value.
    /// </summary>
    [pbr::OriginalName("GTYPE3_REFERENCE")] Gtype3Reference = 23,
    [pbr::OriginalName("GTYPE3_SUBRANGE")] Gtype3Subrange = 24,
    [pbr::OriginalName("GTYPE3_ENUM")] Gtype3Enum = 25,
    [pbr::OriginalName("GTYPE3_ARRAY")] Gtype3Array = 26,
    [pbr::OriginalName("GTYPE3_PARAMS")] Gtype3Params = 27,
    [pbr::OriginalName("GTYPE3_USERDEF")] Gtype3Userdef = 28,
    [pbr::OriginalName("GTYPE3_NONE")] Gtype3None = 29,
    [pbr::OriginalName("GTYPE3_ANY")] Gtype3Any = 30,
    [pbr::OriginalName("GTYPE3_ANYBIT")] Gtype3Anybit = 31,
    [pbr::OriginalName("GTYPE3_ANYDATE")] Gtype3Anydate = 32,
    [pbr::OriginalName("GTYPE3_ANYINT")] Gtype3Anyint = 33,
    [pbr::OriginalName("GTYPE3_ANYNUM")] Gtype3Anynum = 34,
    [pbr::OriginalName("GTYPE3_ANYREAL")] Gtype3Anyreal = 35,
    [pbr::OriginalName("GTYPE3_LAZY")] Gtype3Lazy = 36,
    [pbr::OriginalName("GTYPE3_LTIME")] Gtype3Ltime = 37,
    [pbr::OriginalName("GTYPE3_BITCONST")] Gtype3Bitconst = 38,
    /// <summary>
    /// Gtype3Uxint, Gtype3Xword and Gtype3Xint take 39 to 41, outside the 6..13 integer block, so
    /// integer range checks do not include them.
    /// </summary>
    [pbr::OriginalName("GTYPE3_UXINT")] Gtype3Uxint = 39,
    [pbr::OriginalName("GTYPE3_XWORD")] Gtype3Xword = 40,
    [pbr::OriginalName("GTYPE3_XINT")] Gtype3Xint = 41,
    [pbr::OriginalName("GTYPE3_XSRTING")] Gtype3Xsrting = 42,
    [pbr::OriginalName("GTYPE3_VARLENARRAY")] Gtype3Varlenarray = 43,
    [pbr::OriginalName("GTYPE3_ANYSTRING")] Gtype3Anystring = 44,
    [pbr::OriginalName("GTYPE3_VECTOR")] Gtype3Vector = 45,
    [pbr::OriginalName("GTYPE3_LDATE")] Gtype3Ldate = 46,
    [pbr::OriginalName("GTYPE3_LDATEANDTIME")] Gtype3Ldateandtime = 47,
    [pbr::OriginalName("GTYPE3_LTIMEOFDAY")] Gtype3Ltimeofday = 48,
    [pbr::OriginalName("GTYPE3_INTERFACE")] Gtype3Interface = 49,
    /// <summary>
    /// At 50 this is the last value, so the enum runs from 0 to 50 with no gaps; a received number
    /// above 50 stays a plain integer cast to GTypeClass3.
    /// </summary>
    [pbr::OriginalName("GTYPE3_MAX_TYPE")] Gtype3MaxType = 50,
  }

  /// <summary>
  ///*
  ///* 同步订阅结果+订阅数据返回结构定义
  ///</summary>
  public enum SubRespType {
    /// <summary>
    /// Zero is the failure case, so an unset response type reads as failed; 1 and 2 confirm a
    /// subscribe and a delete, and 3 marks a data push.
    /// </summary>
    [pbr::OriginalName("subscribefailed")] Subscribefailed = 0,
    [pbr::OriginalName("subscribeok")] Subscribeok = 1,
    [pbr::OriginalName("subscribedelok")] Subscribedelok = 2,
    [pbr::OriginalName("subscribedata")] Subscribedata = 3,
  }

  /// <summary>
  ///*
  ///* 订阅的符号类型：add增加符号/del删除符号
  ///</summary>
  public enum SymbolSubType {
    /// <summary>
    /// Add is 0, so a request whose type field is left unset decodes as adding a symbol.
    /// </summary>
    [pbr::OriginalName("add")] Add = 0,
    [pbr::OriginalName("del")] Del = 1,
  }

  #endregion

}

#endregion Designer generated code
