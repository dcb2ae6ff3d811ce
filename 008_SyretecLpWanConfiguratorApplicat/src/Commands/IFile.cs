/*
 * Exposes a file's length, two names, and copying its content into a given stream.
 */
using System;
using System.IO;

namespace Syretec.LpWan.Configurator.Application.Commands
{
    public interface IFile
    {
        Int64 Length { get; }
        String Name { get; }
        String FileName { get; }
        void CopyTo(Stream target);
    }
}
