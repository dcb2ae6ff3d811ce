/*
 * Pairs a version string with its URL, both as plain strings.
 */
namespace Syretec.LpWan.Configurator.Application.Queries
{
    using System;

    public class VersionUrl
    {
        public string Version { get; set; }
        public string Url { get; set; }
    }
}
