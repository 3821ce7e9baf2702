/*
 * Message carrying the name of a tool to invoke.
 */
namespace QualeNia.Messages.ToolMessages;

public class InvokeToolMessage(string tool)
{
    public string Tool { get; set; } = tool;
}
