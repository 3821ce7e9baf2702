// Stand-in for the base SCADA platform: the communicator's common phrases the drivers write to their logs.
namespace Scada.Comm.Lang
{
    public static class CommPhrases
    {
        public static string InvalidCommand { get; set; } = "Error: invalid command";
    }
}
