using System.IO;

namespace VisionExchangeApp.Infrastructures.FileSystem
{
    /// <summary>
    /// A file at a fixed path; Load throws while the file does not exist yet.
    /// </summary>
    public class File : IFile
    {
        private readonly string _path;

        public File(string path)
        {
            _path = path;
        }

        public void Save(string text)
        {
            System.IO.File.WriteAllText(_path, text);
        }

        public void Save(Stream stream)
        {
            using (var file = System.IO.File.Create(_path))
            {
                stream.CopyTo(file);
            }
        }

        public string Load()
        {
            return System.IO.File.ReadAllText(_path);
        }
    }
}
