using System.IO;
using Microsoft.AspNetCore.Http;
using Syretec.LpWan.Configurator.Application.Commands;

namespace Syretec.LpWan.Configurator.WebApp.Adapters
{
    /// <summary>An uploaded form file as the commands' IFile.</summary>
    public class FormFile2IFileAdapater : IFile
    {
        private readonly IFormFile _formFile;

        public FormFile2IFileAdapater(IFormFile formFile)
        {
            _formFile = formFile;
        }

        /// <summary>
        /// Name is the form field the file came in; FileName is the name the client sent.
        /// </summary>
        public long Length => _formFile.Length;
        public string Name => _formFile.Name;
        public string FileName => _formFile.FileName;

        /// <summary>
        /// Copies the whole upload into target synchronously.
        /// </summary>
        public void CopyTo(Stream target)
        {
            _formFile.CopyTo(target);
        }
    }
}
