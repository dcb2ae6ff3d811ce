namespace Syretec.LpWan.Configurator.Docs
{
    /// <summary>A generated document to download.</summary>
    public class DocFileResult
    {
        /// <summary>
        /// Content holds the whole file in memory; FileName and ContentType go with it to the
        /// download.
        /// </summary>
        public DocFileResult(string fileName, string contentType, byte[] content)
        {
            FileName = fileName;
            ContentType = contentType;
            Content = content;
        }

        public string FileName { get; }
        public string ContentType { get; }
        public byte[] Content { get; }
    }
}
