using System.Collections.Generic;
using System.IO;
using System.Linq;
using QualeNia.AutoRegister;
using QualeNia.AutoRegister.Attributes;
using QualeNia.Interfaces;

namespace SelroTor.SchemeEditor
{
    /// <summary>
    /// Watches a folder of images, such as the images of a view the scheme editor shows; each editor
    /// gets its own.
    /// </summary>
    [RegisterAsService(Lifetime.Transient, typeof(IImageAssetsManager))]
    public class ImageAssetsManager : IImageAssetsManager
    {
        private FileSystemWatcher watcher;
        private string folderPath;

        public string[] Exts { get; } = [".png", ".jpg", ".jpeg", ".gif", ".svg", ".bmp"];

        public string ExtsDesc => "Images";

        public string ExtsFilter => $"{ExtsDesc}|{string.Join(";", Exts.Select(x => "*" + x))}";

        /// <summary>
        /// The images in the folder and its subfolders; none before StartWatch.
        /// </summary>
        public IEnumerable<string> Images => folderPath == null || !Directory.Exists(folderPath)
            ? []
            : Directory.EnumerateFiles(folderPath, "*", SearchOption.AllDirectories)
                .Where(x => Exts.Contains(Path.GetExtension(x).ToLowerInvariant()))
                .Order()
                .ToList();

        public event EventHandler<IImageAssetsManager.ImageAssetsChangedEventArgs> ImagesChanged;

        /// <summary>
        /// Creates the folder when it is missing, then reports every file added, removed or renamed in
        /// it. The watcher raises ImagesChanged on a thread of its own.
        /// </summary>
        public void StartWatch(string folderPath)
        {
            StopWatch();
            Directory.CreateDirectory(folderPath);
            this.folderPath = folderPath;
            watcher = new FileSystemWatcher(folderPath) { IncludeSubdirectories = true };
            watcher.Created += OnChanged;
            watcher.Deleted += OnChanged;
            watcher.Renamed += OnChanged;
            watcher.EnableRaisingEvents = true;
        }

        public void StopWatch()
        {
            watcher?.Dispose();
            watcher = null;
        }

        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            ImagesChanged?.Invoke(this, new IImageAssetsManager.ImageAssetsChangedEventArgs(Images));
        }
    }
}
