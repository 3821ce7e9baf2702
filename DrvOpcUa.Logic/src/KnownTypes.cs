namespace Scada.Comm.Drivers.DrvOpcUa
{
    /// <summary>
    /// The data types an item or a command can have, keyed by the full name of the .NET type that
    /// holds their values; structures are Opc.Ua.ExtensionObject.
    /// </summary>
    public static class KnownTypes
    {
        public static Dictionary<string, Type> Types { get; } = new[]
        {
            typeof(bool), typeof(sbyte), typeof(byte), typeof(short), typeof(ushort), typeof(int), typeof(uint),
            typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(string), typeof(DateTime),
            typeof(Guid), typeof(Opc.Ua.ExtensionObject)
        }.ToDictionary(type => type.FullName);
    }
}
