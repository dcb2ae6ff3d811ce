/*
 * Loads the full list of R2 profiles by reading all stored content through the injected store and
 * passing it to the injected serializer. Both collaborators are required at construction, and each
 * call reads the store again.
 */
using System;
using System.Collections.Generic;

namespace R2ProfileStorage;

internal class FileR2ProfileRepository : Syretec.PaD.WebApp.Syretec.PaD.Repository.IR2ProfileRepository
{
    private readonly IDisposableStore _fileStorageHelper;

    private readonly DtoSerialization.IDtoSerializer<List<Syretec.PaD.Domain.R2Profile>> _data;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public FileR2ProfileRepository(IDisposableStore fileStorageHelper, DtoSerialization.IDtoSerializer<List<Syretec.PaD.Domain.R2Profile>> data)
    {
        _fileStorageHelper = fileStorageHelper ?? throw new ArgumentNullException("File storage helper is null.");
        _data = data ?? throw new ArgumentNullException("Data is null.");
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public List<Syretec.PaD.Domain.R2Profile> SelectAll()
    {
        // A null deserialization result becomes an empty list, so callers never receive null.
        return _data.Deserialize(_fileStorageHelper.ReadAll()) ?? new List<Syretec.PaD.Domain.R2Profile>();
    }
}
