/// <summary>
/// The plate status IDE module; its name is the key of the module's language dictionary.
/// </summary>
public static class PlateStatusModule
{
}
