using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Syretec.LpWan.Configurator.Docs.Scef;

namespace Syretec.LpWan.Configurator.Docs.Excel.Scef
{
    /// <summary>The columns of the configurations workbook (row 1 holds their titles).</summary>
    internal static class ConfigExcelColumns
    {
        public const string ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
        public const string Sheet = "Configurations";
        /// <summary>
        /// Order matters: the parser reads the first three columns by position, and the import
        /// template holds only those three.
        /// </summary>
        public static readonly string[] Titles = { "ExternalId", "NotificationDestination", "Duration", "ScsAsId", "ConfigId" };

        public static DocFileResult Save(XLWorkbook workbook, string fileName)
        {
            // ToArray copies the bytes, so the result outlives the stream.
            using (var ms = new MemoryStream())
            {
                workbook.SaveAs(ms);
                return new DocFileResult(fileName, ContentType, ms.ToArray());
            }
        }

        public static IXLWorksheet NewSheet(XLWorkbook workbook, int columns)
        {
            var sheet = workbook.Worksheets.Add(Sheet);
            // columns must not exceed Titles.Length. Row 1 is the header.
            for (int i = 0; i < columns; i++) sheet.Cell(1, i + 1).Value = Titles[i];
            return sheet;
        }
    }

    /// <summary>The current configurations as a workbook.</summary>
    public class ConfigExcelGen : IConfigDocGen
    {
        public DocFileResult Generate(ConfigDocGenModel model)
        {
            using (var workbook = new XLWorkbook())
            {
                var sheet = ConfigExcelColumns.NewSheet(workbook, ConfigExcelColumns.Titles.Length);
                // Data starts under the header row.
                int row = 2;
                foreach (var c in model.Configurations)
                {
                    sheet.Cell(row, 1).Value = c.ExternalId;
                    sheet.Cell(row, 2).Value = c.NotificationDestination;
                    sheet.Cell(row, 3).Value = c.Duration;
                    sheet.Cell(row, 4).Value = c.ScsAsId;
                    sheet.Cell(row, 5).Value = c.ConfigId;
                    row++;
                }
                return ConfigExcelColumns.Save(workbook, "configurations.xlsx");
            }
        }
    }

    /// <summary>The empty import template: the columns an import reads.</summary>
    public class ConfigExcelTemplateGen : IConfigDocTemplateGen
    {
        public DocFileResult Generate()
        {
            using (var workbook = new XLWorkbook())
            {
                // Only the three columns an import reads; ScsAsId and ConfigId are not imported.
                ConfigExcelColumns.NewSheet(workbook, 3);
                return ConfigExcelColumns.Save(workbook, "configurations-template.xlsx");
            }
        }
    }

    /// <summary>Reads the rows of an imported workbook (ExternalId, NotificationDestination, Duration).</summary>
    public class ConfigExcelParser : IConfigDocParser
    {
        public IEnumerable<ConfigurationParseDto> Parse(ConfigDocParseModel model)
        {
            // Rewound so a stream left at its end is read from the start.
            model.Stream.Position = 0;
            using (var workbook = new XLWorkbook(model.Stream))
            {
                // Only the first sheet is read, whatever its name.
                var sheet = workbook.Worksheets.First();
                // RowsUsed skips empty rows, and row 1, the header, is dropped. Empty cells give
                // empty strings. ToList runs before the workbook is disposed.
                return sheet.RowsUsed().Where(r => r.RowNumber() > 1).Select(r => new ConfigurationParseDto
                {
                    ExternalId = r.Cell(1).GetString().Trim(),
                    NotificationDestination = r.Cell(2).GetString().Trim(),
                    Duration = r.Cell(3).GetString().Trim()
                }).ToList();
            }
        }
    }
}
