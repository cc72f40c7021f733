using System.IO;
using VisionExchangeApp.Services.VisionExchangeAPI;
using VisionExchangeApp.Infrastructures.FileSystem;

namespace VisionExchangeApp.Models.Infrastructures.FileSystem
{
    /// <summary>
    /// Interface of folder. Point to specific path(or file) and you can do anything about it.
    /// </summary>
    public class Folder : IFolder
    {
        private string FolderName;
                
        public Folder(string name)
        {
            FolderName = name;
        }

        /// <summary>
        /// 画像ファイルの保存
        /// </summary>
        public void Save(Stream stream, string name)
        {
            // The name is appended with no separator, so FolderName must end with a path
            // separator. An existing file is overwritten.
            using (var fileStream = File.Create(FolderName + name))
            {
                // Copying starts at the stream's current position, so a stream that has already
                // been read must be rewound by the caller.
                stream.CopyTo(fileStream);
            }
        }
    }
}
