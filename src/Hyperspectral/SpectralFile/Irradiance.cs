/*
 * Reads and writes a comma-separated log of per-line irradiance readings, each with an exposure
 * time and a system timestamp. FromText skips one header row, turns each remaining row into an
 * IrradianceItem and stores the items sorted by LineIndex. ToString writes the same five columns
 * back under a fixed header, and Save accepts only a ".e" file name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Hyperspectral.SpectralFile
{
    public class Irradiance
    {
        public List<IrradianceItem> Items { get; } = new List<IrradianceItem>();
        public static Irradiance FromFile(string fileName)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException("文件不存在");
            if (Path.GetExtension(fileName) != ".e")
                throw new FormatException("文档格式错误");
            return FromText(File.ReadAllText(fileName));
        }

        public static Irradiance FromText(string text)
        {
            var irradiance = new Irradiance();
            IEnumerable<string> lines = text.Split(new string[] { "\n", "\n\r" }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.TrimEnd('\r'));
            // Needs a header and at least one data row once empty lines are removed; a header
            // alone raises FormatException.
            if (lines.Count() < 2)
                throw new FormatException("文档格式错误");

            // The first line is skipped as a header without checking its content.
            var items = lines.Skip(1);
            var itemTemps = new List<IrradianceItem>();
            foreach (var line in items)
            {
                var x = line.Split(',');
                // Each row needs at least five comma fields; extra fields are ignored, and a field
                // that fails to parse leaves that value at 0.
                if (x.Length < 5)
                    throw new FormatException("文档格式错误");
                var item = new IrradianceItem();
                if (int.TryParse(x[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var lineIndex))
                    item.LineIndex = lineIndex;
                if (float.TryParse(x[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var irradianceValue))
                    item.IrradianceValue = irradianceValue;
                if (int.TryParse(x[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out var exposureTime))
                    item.ExposureTime = exposureTime;
                if (long.TryParse(x[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out var unixTime))
                    item.SysUnixTime = unixTime;
                if (int.TryParse(x[4], NumberStyles.Integer, CultureInfo.InvariantCulture, out var microseconds))
                    item.SysMicroseconds = microseconds;
                itemTemps.Add(item);
            }
            // OrderBy is stable, so rows sharing a LineIndex keep their file order.
            irradiance.Items.AddRange(itemTemps.OrderBy(item => item.LineIndex));
            return irradiance;
        }
        public static void Save(string fileName,Irradiance irradiance)
        {
            try
            {
                // The extension is checked before the writer is created, so a wrong name never
                // creates or truncates a file.
                if (Path.GetExtension(fileName) != ".e")
                    throw new FormatException("文档格式错误");
                using (StreamWriter sw = new StreamWriter(fileName, false, new UTF8Encoding(false)))
                {
                    sw.Write(irradiance.ToString());
                }
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("Lines,Irradiance,ExposureTime,SysUnixTime,SysMicroseconds");
            for (int i = 0; i < Items.Count; i++)
            {
                // Invariant formatting lets FromText's InvariantCulture parsing read the same
                // values back.
                sb.AppendLine(FormattableString.Invariant($"{Items[i].LineIndex},{Items[i].IrradianceValue},{Items[i].ExposureTime},{Items[i].SysUnixTime},{Items[i].SysMicroseconds}"));

            }
            return sb.ToString();
        }
        public class IrradianceItem
        {
            public int LineIndex { get; set; }
            public float IrradianceValue{ get; set; }
            public int ExposureTime { get; set; }
            public long SysUnixTime { get; set; }
            public int SysMicroseconds { get; set; }
        }
    }
}
