/*
 * Reads and writes the whole contents of one text file, whose path is fixed when the service is
 * constructed.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using TextStorage;

namespace Syretec.PaD.Services
{
    public class TextFileStoreService
        : IFileStore
        , ITextStorage
        , IDisposableStore
        , IStoreService
        , IPathStore
        , IContentStore
        , IStoreOperations
    {

        readonly string path;

        public TextFileStoreService(string path)
        {
            this.path = path ?? throw new ArgumentNullException(nameof(path));
        }

        public string ReadAll()
        {
            // A missing file reads as empty text instead of throwing.
            if (!File.Exists(path))
                return string.Empty;

            return File.ReadAllText(path);
        }

        public void WriteAll(string content)
        {
            // A bare file name gives an empty directory, meaning the current directory, so no
            // folder is created in that case.
            var dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            // Overwrites any existing content, or creates the file if it does not exist.
            File.WriteAllText(path, content);
        }
    }
}
