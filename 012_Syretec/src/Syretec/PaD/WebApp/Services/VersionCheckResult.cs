/*
 * Pairs a version string with the URL from which it can be downloaded.
 */
using System;
namespace Syretec.PaD.WebApp.Services
{
    public class VersionCheckResult
    {
        public string Version { get; set; }

        public string DownloadUrl { get; set; }
    }
}
