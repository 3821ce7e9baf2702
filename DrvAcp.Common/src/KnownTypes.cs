using System.Text.Json;

namespace Scada.Comm.Drivers.DrvAcp.Common;

/// <summary>
/// The data types a variable may have: each name maps to the ACP type's full name and the CLR type
/// of its values. An element type maps to its CLR type through the first name giving it, so BYTE
/// comes before USINT and WORD before UINT.
/// </summary>
public static class KnownTypes
{
	private const string Ns = "sinsegye.acpsharp.plcopen.";

	public static Dictionary<string, (string, Type)> Types { get; } = new()
	{
		{ DataTypeConstants.BOOL, (Ns + "BOOL", typeof(bool)) },
		{ DataTypeConstants.BYTE, (Ns + "BYTE", typeof(byte)) },
		{ DataTypeConstants.WORD, (Ns + "WORD", typeof(ushort)) },
		{ DataTypeConstants.DWORD, (Ns + "DWORD", typeof(uint)) },
		{ DataTypeConstants.LWORD, (Ns + "LWORD", typeof(ulong)) },
		{ DataTypeConstants.USINT, (Ns + "USINT", typeof(byte)) },
		{ DataTypeConstants.UINT, (Ns + "UINT", typeof(ushort)) },
		{ DataTypeConstants.UDINT, (Ns + "UDINT", typeof(uint)) },
		{ DataTypeConstants.ULINT, (Ns + "ULINT", typeof(ulong)) },
		{ DataTypeConstants.SINT, (Ns + "SINT", typeof(sbyte)) },
		{ DataTypeConstants.INT, (Ns + "INT", typeof(short)) },
		{ DataTypeConstants.DINT, (Ns + "DINT", typeof(int)) },
		{ DataTypeConstants.LINT, (Ns + "LINT", typeof(long)) },
		{ DataTypeConstants.REAL, (Ns + "REAL", typeof(float)) },
		{ DataTypeConstants.LREAL, (Ns + "LREAL", typeof(double)) },
		{ DataTypeConstants.STRING, (Ns + "STRING", typeof(string)) },
		{ "ARRAY_BOOL", (Ns + "ARRAY_BOOL", typeof(bool[])) },
		{ "ARRAY_WORD", (Ns + "ARRAY_WORD", typeof(ushort[])) },
		{ "ARRAY_DWORD", (Ns + "ARRAY_DWORD", typeof(uint[])) },
		{ "ARRAY_LWORD", (Ns + "ARRAY_LWORD", typeof(ulong[])) },
		{ "ARRAY_USINT", (Ns + "ARRAY_USINT", typeof(byte[])) },
		{ "ARRAY_UINT", (Ns + "ARRAY_UINT", typeof(ushort[])) },
		{ "ARRAY_UDINT", (Ns + "ARRAY_UDINT", typeof(uint[])) },
		{ "ARRAY_ULINT", (Ns + "ARRAY_ULINT", typeof(ulong[])) },
		{ "ARRAY_SINT", (Ns + "ARRAY_SINT", typeof(sbyte[])) },
		{ "ARRAY_INT", (Ns + "ARRAY_INT", typeof(short[])) },
		{ "ARRAY_DINT", (Ns + "ARRAY_DINT", typeof(int[])) },
		{ "ARRAY_LINT", (Ns + "ARRAY_LINT", typeof(long[])) },
		{ "ARRAY_REAL", (Ns + "ARRAY_REAL", typeof(float[])) },
		{ "ARRAY_LREAL", (Ns + "ARRAY_LREAL", typeof(double[])) },
		{ "ARRAY_STRING", (Ns + "ARRAY_STRING", typeof(string[])) },
		{ "STRUCT", (Ns + "STRUCT", typeof(JsonElement)) }
	};
}
