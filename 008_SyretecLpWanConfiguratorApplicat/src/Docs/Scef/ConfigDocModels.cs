using System.Collections.Generic;
using System.IO;

namespace Syretec.LpWan.Configurator.Docs.Scef
{
    /// <summary>
    /// Configurations is enumerated once, when the workbook is built.
    /// </summary>
    public class ConfigDocGenModel
    {
        public ConfigDocGenModel(IEnumerable<ConfigurationGenDto> configurations)
        {
            Configurations = configurations;
        }

        public IEnumerable<ConfigurationGenDto> Configurations { get; }
    }

    /// <summary>
    /// The parser sets Position on Stream, so it must be seekable.
    /// </summary>
    public class ConfigDocParseModel
    {
        public ConfigDocParseModel(Stream stream)
        {
            Stream = stream;
        }

        public Stream Stream { get; }
    }

    public interface IConfigDocGen
    {
        DocFileResult Generate(ConfigDocGenModel model);
    }

    public interface IConfigDocTemplateGen
    {
        DocFileResult Generate();
    }

    public interface IConfigDocParser
    {
        IEnumerable<ConfigurationParseDto> Parse(ConfigDocParseModel model);
    }
}
