using System.IO;
using Android.App;
using VisionExchangeApp.Models.Infrastructures.FileSystem;

namespace VisionExchangeApp.Infrastructures.FileSystem
{
    /// <summary>
    /// The config file lives in the app's files folder; downloads go to the shared Pictures folder.
    /// </summary>
    public class FileSystem : IFileSystem
    {
        private const string ConfigFileName = "config.dat";

        public IFile GetConfigFile()
        {
            return new File(Path.Combine(Application.Context.FilesDir.AbsolutePath, ConfigFileName));
        }

        public IFolder GetDownloadFolder()
        {
            var path = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures).AbsolutePath;
            Directory.CreateDirectory(path);
            return new Folder(path);
        }
    }
}
