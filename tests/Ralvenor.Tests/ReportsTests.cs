/*
 * Tests the report features against a shared TestDatabase and a temporary folder for each
 * instance. The features are a user's report list, parameter reading from .frx XML, .rtm text and
 * JSON or XML spreadsheet definitions, export of a definition's query to .xlsx, and a FastReport
 * PDF whose raw first-page content is searched. Facts write input files into _dir through Write,
 * and Dispose deletes the folder. Because the database is shared, rows carry distinct user codes
 * and queries filter by them. FastReportParameterReader keeps what its last ReadParameters call
 * stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using iTextSharp.text.pdf;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Implementation;
using Ralvenor.Infrastructure.Repository.Implementation;
using Ralvenor.Infrastructure.Services;
using Ralvenor.UI.Reports;
using Xunit;
using Path = System.IO.Path;

namespace Ralvenor.Tests
{
    /// <summary>Reports: a user's report list, the .frx/.rtm/.json parameter readers, the spreadsheet
    /// export and the FastReport PDF (through the stand-in). The windows are followed through the code.</summary>
    public class ReportsTests : IClassFixture<TestDatabase>, IDisposable
    {
        readonly TestDatabase _db;
        /// <summary>
        /// A new folder name for each instance; xUnit builds one class instance per fact, and the
        /// constructor creates the folder.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "ralvenor-reports-" + Guid.NewGuid().ToString("N"));

        public ReportsTests(TestDatabase db)
        {
            _db = db;
            Directory.CreateDirectory(_dir);
        }

        /// <summary>
        /// A recursive delete of everything the fact wrote.
        /// </summary>
        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>
        /// Writes the text to a file in _dir and returns the full path for the readers.
        /// </summary>
        string Write(string name, string text)
        {
            string path = Path.Combine(_dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Four parameters: a date; a string whose quoted expression lists options split by comma
        /// and semicolon; a string defaulting to "01"; and a boolean. Only the first two have a
        /// Description.
        /// </summary>
        const string Frx = @"<?xml version=""1.0"" encoding=""utf-8""?>
<Report>
  <Dictionary>
    <MsSqlDataConnection Name=""Connection"" ConnectionString=""""/>
    <Parameter Name=""Desde"" DataType=""System.DateTime"" Description=""Fecha desde""/>
    <Parameter Name=""Estado"" DataType=""System.String"" Expression=""&quot;Pagado, Credito;Todos&quot;"" Description=""Estado de pago""/>
    <Parameter Name=""Almacen"" DataType=""System.String"" Expression=""&quot;01&quot;""/>
    <Parameter Name=""Detallado"" DataType=""System.Boolean""/>
  </Dictionary>
</Report>";

        [Fact]
        public void UserReportList()
        {
            // LUIS's row checks the filter by user; a NULL description is allowed.
            _db.Run(@"INSERT INTO Delta.UserReportAccess (UserCode, Menu, Name, Type, Path, IsDb, Description) VALUES
                ('ANA', 'Ventas', 'Ventas del mes', 'frx', 'reports/ventas.frx', 0, 'Ventas por día'),
                ('ANA', 'Inventario', 'Existencias', 'json', 'reports/stock.json', 1, NULL),
                ('LUIS', 'Ventas', 'Otro', 'frx', 'reports/otro.frx', 0, NULL)");

            var menus = new ReportsService(new ReportsRepository(new ReportsDao(_db.ConnectionString))).GetReportMenusByUserCode("ANA");

            // Only ANA's rows, in the order they were inserted.
            Assert.Equal(new[] { "Ventas del mes", "Existencias" }, menus.Select(m => m.Name));
            Assert.Equal("reports/ventas.frx", menus[0].Path);
            Assert.Equal("Ventas por día", menus[0].Description);
            Assert.Equal("Inventario", menus[1].Menu);
            Assert.True(menus[1].IsDb);
        }

        [Fact]
        public void FrxParametersWithTypesAliasesAndOptions()
        {
            // Returns the parameters in file order and stores each one's alias and expression
            // value for later lookups by name.
            var parameters = FastReportParameterReader.ReadParameters(Write("ventas.frx", Frx));

            Assert.Equal(new[] { "Desde", "Estado", "Almacen", "Detallado" }, parameters.Select(p => p.Name));
            // DateTime gives a date picker, the name Almacen a warehouse search and Boolean a
            // check box.
            Assert.Equal(new[] { ParameterControlType.DatePicker, ParameterControlType.ComboBox, ParameterControlType.SearchWarehouse, ParameterControlType.CheckBox },
                parameters.Select(p => p.ControlType));
            Assert.Equal("System.DateTime", parameters[0].DataType);
            // The quotes around the expression are removed in the default value.
            Assert.Equal("01", parameters[2].DefaultValue);
            Assert.Equal("Fecha desde", FastReportParameterReader.GetParameterAlias("Desde"));
            // Almacen has no Description attribute, so it has no alias.
            Assert.Null(FastReportParameterReader.GetParameterAlias("Almacen"));
            Assert.Equal(new[] { "Pagado", "Credito", "Todos" },
                FastReportParameterReader.ParseValueOptions(FastReportParameterReader.GetParameterValue("Estado")));

            // A later file replaces what the earlier one stored.
            FastReportParameterReader.ReadParameters(Write("otro.frx", "<Report><Dictionary/></Report>"));
            // The empty dictionary stores nothing, and the entries from the earlier file are gone.
            Assert.Null(FastReportParameterReader.GetParameterAlias("Desde"));
            Assert.Null(FastReportParameterReader.GetParameterValue("Estado"));
        }

        [Fact]
        public void RtmParameters()
        {
            // Three TppParameter blocks: one with UserName, alias, lookup list and value; one with
            // an alias only; one with neither.
            string rtm = Write("ventas.rtm", @"object ppReport1: TppReport
  object ppParameterList1: TppParameterList
    object ppParameter1: TppParameter
      AutoSearchSettings.FieldAlias = 'Cliente'
      DataType = dtString
      LookupList.Strings = ('01=Contado', '02=Credito')
      UserName = 'CodCliente'
      Value = '0001'
    end
    object ppParameter2: TppParameter
      DataType = dtDateTime
      AutoSearchSettings.FieldAlias = 'FechaHasta'
    end
    object ppParameter3: TppParameter
      DataType = dtInteger
    end
  end
end");

            var parameters = RtmParameterReader.ReadParameters(rtm);

            // UserName wins over the alias; without it the alias names the parameter; a block with
            // neither is dropped.
            Assert.Equal(new[] { "CodCliente", "FechaHasta" }, parameters.Select(p => p.Name));
            // dtString and dtDateTime become the .NET type names.
            Assert.Equal(new[] { "System.String", "System.DateTime" }, parameters.Select(p => p.DataType));
            Assert.Equal(new[] { ParameterControlType.SearchClient, ParameterControlType.DatePicker }, parameters.Select(p => p.ControlType));
            Assert.Equal("0001", parameters[0].DefaultValue);
            // Lookup entries are kept whole, in their code=text form, without splitting at '='.
            Assert.Equal(new[] { "01=Contado", "02=Credito" }, FastReportParameterReader.ParseValueOptions(parameters[0].LookupListStrings));
        }

        [Fact]
        public void SpreadsheetDefinitionRunsItsQueryIntoAWorkbook()
        {
            // EVA's two rows and one for OTRO, which the query's user filter leaves out. Rows from
            // UserReportList can be in this shared database too.
            _db.Run(@"INSERT INTO Delta.UserReportAccess (UserCode, Menu, Name, Type, Path, IsDb, Description) VALUES
                ('EVA', 'Compras', 'Pedidos', 'frx', 'reports/pedidos.frx', 0, NULL),
                ('EVA', 'Compras', 'Recepciones', 'frx', 'reports/recepciones.frx', 0, NULL),
                ('OTRO', 'Compras', 'Ajeno', 'frx', 'reports/ajeno.frx', 0, NULL)");
            // A query with one named parameter, two declared parameters (the query doesn't use
            // Desde) and two columns that map fields to headers.
            string json = Write("accesos.json", @"{
  ""Query"": ""SELECT Name, Path FROM Delta.UserReportAccess WHERE UserCode = @Usuario ORDER BY Name"",
  ""Parameters"": [ { ""Name"": ""Usuario"", ""DataType"": ""System.String"" }, { ""Name"": ""Desde"", ""DataType"": ""System.DateTime"" } ],
  ""Columns"": [ { ""Field"": ""Name"", ""Header"": ""Reporte"" }, { ""Field"": ""Path"", ""Header"": ""Archivo"" } ]
}");

            var parameters = ExcelReportDefinitionReader.ConvertToReportParameters(ExcelReportDefinitionReader.ReadFromFile(json));
            // The name Usuario gives the user search and the DateTime type a date picker.
            Assert.Equal(new[] { ParameterControlType.SearchUser, ParameterControlType.DatePicker }, parameters.Select(p => p.ControlType));

            // Values are keyed by parameter name; the call returns the path of the workbook it
            // wrote.
            string file = new ReportManager().ExportExcelReport(json, new Dictionary<string, object> { ["Usuario"] = "EVA", ["Desde"] = "2024-01-01" }, _db.ConnectionString);

            Assert.Equal(".xlsx", Path.GetExtension(file));
            using (var workbook = new XLWorkbook(file))
            {
                // The text of each cell in each used row, header row first.
                var rows = workbook.Worksheet(1).RangeUsed().Rows().Select(r => r.Cells().Select(c => c.GetString()).ToArray()).ToList();
                Assert.Equal(new[] { "Reporte", "Archivo" }, rows[0]);
                Assert.Equal(new[] { "Pedidos", "reports/pedidos.frx" }, rows[1]);
                Assert.Equal(new[] { "Recepciones", "reports/recepciones.frx" }, rows[2]);
                // The header plus EVA's two rows ordered by Name.
                Assert.Equal(3, rows.Count);
            }
            // The workbook isn't in _dir, so it is deleted here.
            File.Delete(file);
        }

        [Fact]
        public void FastReportHelperWritesThePdf()
        {
            string pdf = Path.Combine(_dir, "ventas.pdf");

            // Parameters passed by name appear in the page content.
            new FastReportHelper().GenerarPdf(_db.ConnectionString, Write("ventas.frx", Frx), pdf, new Dictionary<string, object> { ["DOC"] = "S00000042" });

            var reader = new PdfReader(pdf);
            string text = System.Text.Encoding.Latin1.GetString(reader.GetPageContent(1));
            reader.Close();
            Assert.Contains("Reporte: ventas.frx", text);
            Assert.Contains("DOC: S00000042", text);
            Assert.Contains("ImageQuality: 75", text);

            // A PDF that can't be written (here its folder is missing) reaches the caller.
            Assert.ThrowsAny<IOException>(() => new FastReportHelper().GenerarPdf(_db.ConnectionString, Path.Combine(_dir, "ventas.frx"), Path.Combine(_dir, "temp", "ventas.pdf")));
        }

        [Fact]
        public void ReadersReportAMissingFile()
        {
            string missing = Path.Combine(_dir, "no-existe");
            // Each reader puts its own prefix on the message of a failed read.
            Assert.StartsWith("Error al leer parámetros del reporte FRX", Assert.ThrowsAny<Exception>(() => FastReportParameterReader.ReadParameters(missing + ".frx")).Message);
            Assert.StartsWith("Error al leer parámetros del reporte RTM", Assert.ThrowsAny<Exception>(() => RtmParameterReader.ReadParameters(missing + ".rtm")).Message);
            Assert.StartsWith("Error al leer la definición del reporte", Assert.ThrowsAny<Exception>(() => ExcelReportDefinitionReader.ReadFromFile(missing + ".json")).Message);
        }

        [Fact]
        public void XmlDefinitionIsReadLikeJson()
        {
            string xml = Write("accesos.xml", @"<ExcelReportDefinition>
  <Query>SELECT Name FROM Delta.UserReportAccess WHERE UserCode = @Cliente</Query>
  <Parameters><ReportParameter><Name>Cliente</Name><DataType>System.String</DataType><DefaultValue>C01</DefaultValue></ReportParameter></Parameters>
  <Columns><ExcelReportColumn><Field>Name</Field><Header>Reporte</Header></ExcelReportColumn></Columns>
</ExcelReportDefinition>");

            // Read into the same definition model as the JSON file.
            var definition = ExcelReportDefinitionReader.ReadFromFile(xml);

            Assert.StartsWith("SELECT Name", definition.Query);
            Assert.Equal("Reporte", Assert.Single(definition.Columns).Header);
            var parameter = Assert.Single(ExcelReportDefinitionReader.ConvertToReportParameters(definition));
            // DefaultValue comes from its element, and the name Cliente gives the client search.
            Assert.Equal(("Cliente", "C01", ParameterControlType.SearchClient), (parameter.Name, parameter.DefaultValue, parameter.ControlType));
        }

        [Theory]
        [InlineData("Observacion", null, ParameterControlType.TextBox)]
        [InlineData("FechaDesde", null, ParameterControlType.DatePicker)]
        [InlineData("Corte", "System.DateTime", ParameterControlType.DatePicker)]
        [InlineData("TipoDoc", null, ParameterControlType.ComboBox)]
        [InlineData("IncluirAnulados", null, ParameterControlType.CheckBox)]
        [InlineData("Resumen", "System.Boolean", ParameterControlType.CheckBox)]
        [InlineData("BuscarZona", null, ParameterControlType.Search)]
        [InlineData("Almacen", null, ParameterControlType.SearchWarehouse)]
        [InlineData("Cliente", null, ParameterControlType.SearchClient)]
        [InlineData("Articulo", null, ParameterControlType.SearchProduct)]
        [InlineData("Vendedor", null, ParameterControlType.SearchVendor)]
        [InlineData("Proveedor", null, ParameterControlType.SearchSupplier)]
        [InlineData("DOC", null, ParameterControlType.SearchDocument)]
        [InlineData("Instancia", null, ParameterControlType.SearchInstance)]
        [InlineData("Usuario", null, ParameterControlType.SearchUser)]
        [InlineData("Ref", null, ParameterControlType.SearchRef)]
        public void ControlTypeByNameAndDataType(string name, string dataType, ParameterControlType expected)
        {
            // With no type, name hints decide the control, and Observacion, with none, gets
            // TextBox. Corte and Resumen get their control from the data type alone.
            Assert.Equal(expected, FastReportParameterReader.DetermineControlType(name, dataType));
        }
    }
}
