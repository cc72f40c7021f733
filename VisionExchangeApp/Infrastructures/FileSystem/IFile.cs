/*
 * A file written from text or a stream and read back as text.
 */
using System.IO;

namespace VisionExchangeApp.Infrastructures.FileSystem
{
    public interface IFile
    {
        void Save(string text);
        void Save(Stream stream);
        string Load();
    }
}
