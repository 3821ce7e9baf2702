/*
 * Contract for a service that watches a folder for image files, exposes the current paths and
 * accepted extensions, and raises ImagesChanged with a path list.
 */
namespace QualeNia.Interfaces
{
    public interface IImageAssetsManager
    {
        /// <summary>
        /// 监视的文件夹下的所有图片路径
        /// </summary>
        IEnumerable<string> Images { get; }
        void StartWatch(string folderPath);
        void StopWatch();
        string[] Exts { get; }
        string ExtsDesc { get; }
        string ExtsFilter { get; }
        event EventHandler<ImageAssetsChangedEventArgs> ImagesChanged;
        /// <summary>
        /// This event payload holds the image paths given by the raiser.
        /// </summary>
        class ImageAssetsChangedEventArgs : EventArgs
        {
            public ImageAssetsChangedEventArgs(IEnumerable<string> images)
            {
                this.Images = images;
            }
            public IEnumerable<string> Images { get; }
        }
    }
}
