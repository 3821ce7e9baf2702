namespace FrameProvider.Common
{
    /// <summary>
    /// Interface for a frame provider that provides raw frame data.
    /// </summary>
    public interface IFrameProvider : IDisposable
    {
        /// <summary>
        /// Gets the next frame.
        /// </summary>
        /// <param name="targetWidth">Optional target width. If 0, use original.</param>
        /// <param name="targetHeight">Optional target height. If 0, use original.</param>
        /// <returns>The raw frame data.</returns>
        ReadOnlyMemory<byte> GetNextFrame(int targetWidth = 0, int targetHeight = 0);
    }
}
