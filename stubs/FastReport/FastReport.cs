// Stand-in for FastReport (the FastReport .NET reporting engine), which is not served: only the
// members Ralvenor calls (src/Helpers/FastReportHelper.cs, and the namespaces that
// src/UI/Purchases/InventoryCharge.xaml.cs and src/UI/Reports import). A reporting engine is not
// rebuilt: Load reads the .frx file (XML) and its connections, Prepare lists the report's file name
// and the parameter values set, and PDFSimpleExport writes those lines, one a line, to a plain PDF
// with iTextSharp.LGPLv2.Core.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using FastReport.Data;
using FastReport.Export.PdfSimple;

namespace FastReport
{
    /// <summary>What the report's objects share: the report they belong to (a member cannot be
    /// named as its own class, so Report reaches itself through here).</summary>
    public abstract class Base
    {
        public Report Report => this as Report;
    }

    public class Report : Base, IDisposable
    {
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        private string fileName;
        private List<string> prepared = new List<string>();

        public Data.Dictionary Dictionary { get; } = new Data.Dictionary();
        public bool StoreInResources { get; set; } = true;

        /// <summary>Reads the .frx file: a missing file throws FileNotFoundException, a file that
        /// is not XML throws XmlException. The file's SQL Server connections replace the ones in
        /// the dictionary.</summary>
        public void Load(string path)
        {
            var frx = XDocument.Load(path);
            Dictionary.Connections.Clear();
            foreach (var c in frx.Descendants("MsSqlDataConnection"))
                Dictionary.Connections.Add(new MsSqlDataConnection { ConnectionString = (string)c.Attribute("ConnectionString") });
            fileName = Path.GetFileName(path);
        }

        public void SetParameterValue(string name, object value) => parameters[name] = value;

        public void Prepare() =>
            prepared = parameters.Select(p => $"{p.Key}: {p.Value}").Prepend("Reporte: " + fileName).ToList();

        public void Export(PDFSimpleExport export, string path) => export.Write(prepared, path);

        public void Dispose() { }
    }
}

namespace FastReport.Data
{
    public class MsSqlDataConnection
    {
        public string ConnectionString { get; set; }
    }

    public class Dictionary
    {
        public List<MsSqlDataConnection> Connections { get; } = new List<MsSqlDataConnection>();
    }
}

namespace FastReport.Utils
{
    public static class Config
    {
        /// <summary>Kept for the program to set; the stand-in runs no report scripts.</summary>
        public static bool EnableScriptSecurity { get; set; } = true;
    }

    public static class RegisteredObjects
    {
        /// <summary>The stand-in knows one connection type, MsSqlDataConnection, so registering
        /// one changes nothing.</summary>
        public static void AddConnection(Type connectionType, string name) { }
    }
}

namespace FastReport.Export.PdfSimple
{
    public class PDFSimpleExport : IDisposable
    {
        internal void Write(IEnumerable<string> lines, string path)
        {
            using var stream = new FileStream(path, FileMode.Create);
            var doc = new iTextSharp.text.Document();
            iTextSharp.text.pdf.PdfWriter.GetInstance(doc, stream);
            doc.Open();
            foreach (var line in lines)
                doc.Add(new iTextSharp.text.Paragraph(line));
            doc.Close();
        }

        public void Dispose() { }
    }
}

namespace FastReport.Engine
{
    // InventoryCharge imports this namespace and uses nothing from it.
    internal static class Unused { }
}
