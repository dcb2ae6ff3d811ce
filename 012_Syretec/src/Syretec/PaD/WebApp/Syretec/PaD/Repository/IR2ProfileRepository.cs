/*
 * Contract returning every R2Profile it holds as a list.
 */
using Syretec.PaD.Domain;
using System.Collections.Generic;

namespace Syretec.PaD.WebApp.Syretec.PaD.Repository
{
    public interface IR2ProfileRepository
    {
        List<R2Profile> SelectAll();
    }
}
