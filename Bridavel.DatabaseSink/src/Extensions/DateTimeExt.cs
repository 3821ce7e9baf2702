/*
 * Declares an empty public class that has no members.
 */
namespace Bridavel.DatabaseSink.Extensions;

public class DateTimeExt
{
}
