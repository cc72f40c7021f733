/*
 * Hands out the configuration file and the download folder as abstractions.
 */
namespace VisionExchangeApp.Infrastructures.FileSystem
{
    public interface IFileSystem
    {
        IFile GetConfigFile();
        IFolder GetDownloadFolder();
    }
}
