/*
 * A folder that saves a stream under a given name.
 */
using System.IO;

namespace VisionExchangeApp.Infrastructures.FileSystem
{
    public interface IFolder
    {
        void Save(Stream stream, string name);
    }
}
