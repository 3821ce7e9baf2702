namespace Scada.Comm.Drivers.DrvAcp.Common;

/// <summary>
/// Members are numbered from 0 in declaration order. GTYPE3_BOOL is 0 and GTYPE3_MAX_TYPE is 50, so
/// inserting or moving a member shifts every later value. Default and Struct are pinned at 99 and
/// 100, leaving 51 to 98 unused.
/// </summary>
public enum AcpDataTypeEnum
{
	GTYPE3_BOOL,
	GTYPE3_BIT,
	GTYPE3_BYTE,
	GTYPE3_WORD,
	GTYPE3_DWORD,
	GTYPE3_LWORD,
	GTYPE3_SINT,
	GTYPE3_INT,
	GTYPE3_DINT,
	GTYPE3_LINT,
	GTYPE3_USINT,
	GTYPE3_UINT,
	GTYPE3_UDINT,
	GTYPE3_ULINT,
	GTYPE3_REAL,
	GTYPE3_LREAL,
	GTYPE3_STRING,
	GTYPE3_WSTRING,
	GTYPE3_TIME,
	GTYPE3_DATE,
	GTYPE3_DATEANDTIME,
	GTYPE3_TIMEOFDAY,
	GTYPE3_POINTER,
	GTYPE3_REFERENCE,
	GTYPE3_SUBRANGE,
	GTYPE3_ENUM,
	GTYPE3_ARRAY,
	GTYPE3_PARAMS,
	GTYPE3_USERDEF,
	GTYPE3_NONE,
	GTYPE3_ANY,
	GTYPE3_ANYBIT,
	GTYPE3_ANYDATE,
	GTYPE3_ANYINT,
	GTYPE3_ANYNUM,
	GTYPE3_ANYREAL,
	GTYPE3_LAZY,
	GTYPE3_LTIME,
	GTYPE3_BITCONST,
	GTYPE3_UXINT,
	GTYPE3_XWORD,
	GTYPE3_XINT,
	GTYPE3_XSRTING,
	GTYPE3_VARLENARRAY,
	GTYPE3_ANYSTRING,
	GTYPE3_VECTOR,
	GTYPE3_LDATE,
	GTYPE3_LDATEANDTIME,
	GTYPE3_LTIMEOFDAY,
	GTYPE3_INTERFACE,
	GTYPE3_MAX_TYPE,
	Default = 99,
	Struct = 100
}

/// <summary>
/// These literals are the plain names WriteConfig compares DataType against. Every one except BYTE
/// has an ARRAY_ counterpart there.
/// </summary>
public static class DataTypeConstants
{
	
	/// <summary>
	/// bool
	/// </summary>
	public const string BOOL = "BOOL";
	
	/// <summary>
	/// BE 2bits
	/// </summary>
	public const string BYTE = "BYTE";
	
	/// <summary>
	/// BE 2bits
	/// </summary>
	public const string WORD = "WORD";
	
	/// <summary>
	/// BE 4bits
	/// </summary>
	public const string DWORD = "DWORD";
	
	/// <summary>
	/// BE 8bits
	/// </summary>
	public const string LWORD = "LWORD";

	/// <summary>
	/// LE 1bit
	/// </summary>
	public const string USINT = "USINT";
	
	/// <summary>
	/// LE 2bits
	/// </summary>
	public const string UINT = "UINT";
	
	/// <summary>
	/// LE 4bits
	/// </summary>
	public const string UDINT = "UDINT";
	
	/// <summary>
	/// LE 8bits
	/// </summary>
	public const string ULINT = "ULINT";
	
	/// <summary>
	/// BE 1bit
	/// </summary>
	public const string SINT = "SINT";
	
	/// <summary>
	/// BE 2bits
	/// </summary>
	public const string INT = "INT";
	
	/// <summary>
	/// BE 4bits
	/// </summary>
	public const string DINT = "DINT";
	
	/// <summary>
	/// BE 8bits
	/// </summary>
	public const string LINT = "LINT";
	
	/// <summary>
	/// 单精度
	/// </summary>
	public const string REAL = "REAL";
	
	/// <summary>
	/// 双精度
	/// </summary>
	public const string LREAL = "LREAL";
	
	public const string STRING = "STRING";
}
