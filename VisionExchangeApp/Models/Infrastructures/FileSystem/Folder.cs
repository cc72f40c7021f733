/*
 * Writes a stream to a new file in the folder given at construction, never replacing an existing
 * one: if the name is taken, a counter goes before the extension, so "a.txt" becomes "a(1).txt",
 * then "a(2).txt".
 */
using VisionExchangeApp.Infrastructures.FileSystem;
using System.IO;

namespace VisionExchangeApp.Models.Infrastructures.FileSystem
{
    public class Folder : IFolder
    {
        string FolderName;
        public Folder(string name)
        {
            FolderName = name; 
        }

        public void Save(Stream stream, string name)
        {
            var path = Path.Combine(FolderName, name);
            var index = 1;
            while(File.Exists(path))
            {
                // Each candidate is built from the original name, so counters do not pile up as in
                // "a(1)(2).txt".
                var rootName = Path.GetFileNameWithoutExtension(name);
                var extension = Path.GetExtension(name);
                path = Path.Combine(FolderName, $"{rootName}({index++}){extension}");
            }
            using (var file = File.Create(path))
            {
                stream.CopyTo(file);
            }
        }
    }
}
