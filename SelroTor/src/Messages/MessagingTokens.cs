/*
 * Holds string tokens that identify messages.
 */
namespace SelroTor.Messages
{
    public static class MessagingTokens
    {
        /// <summary>
        /// nameof makes the value equal to the constant's own name.
        /// </summary>
        public const string MessageRolesUpdated = nameof(MessageRolesUpdated);
    }
}
