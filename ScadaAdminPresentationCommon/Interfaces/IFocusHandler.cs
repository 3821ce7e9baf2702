namespace ScadaAdminPresentationCommon.Interfaces
{
    /// <summary>
    /// A view that can move the keyboard focus to one of its named elements.
    /// </summary>
    public interface IFocusHandler
    {
        void TryFocus(string target);
    }
}
