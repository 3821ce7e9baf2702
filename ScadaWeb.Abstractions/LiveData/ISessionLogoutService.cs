namespace ScadaWeb.Abstractions.LiveData
{
    /// <summary>
    /// Told when a session logs out, to let go of what it holds for that session.
    /// </summary>
    public interface ISessionLogoutService
    {
        Task LogoutAsync(string sessionId);
    }
}
