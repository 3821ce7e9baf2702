namespace XvisualControls.Args
{
    /// <summary>
    /// Raised before a pager moves to another page; a handler sets AllowChange to false to stay.
    /// </summary>
    public class PageChangingEventArgs(int oldPage, int newPage) : EventArgs
    {
        public int OldPage { get; } = oldPage;
        public int NewPage { get; } = newPage;
        public bool AllowChange { get; set; } = true;
    }
}
