using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.Helpers
{
    /// <summary>
    /// Helper para leer parámetros de archivos FRX (FastReport)
    /// </summary>
    public class FastReportParameterReader
    {
        // Alias (Description) y valor (Expression) de cada parámetro del último archivo leído
        private static Dictionary<string, string> _aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        // Palabras del nombre del parámetro que deciden su control, en orden
        private static readonly (string[] Words, ParameterControlType Type)[] _controlRules =
        {
            (new[] { "FECHA", "DATE" }, ParameterControlType.DatePicker),
            (new[] { "ESTADO", "STATUS", "TIPO", "TYPE", "CATEGORIA", "CATEGORY" }, ParameterControlType.ComboBox),
            (new[] { "ALMACEN", "DEPOSITO", "WAREHOUSE" }, ParameterControlType.SearchWarehouse),
            (new[] { "CLIENT", "CUSTOMER" }, ParameterControlType.SearchClient),
            (new[] { "PRODUCTO", "ARTICULO", "ITEM", "PRODUCT" }, ParameterControlType.SearchProduct),
            (new[] { "VENDEDOR", "SELLER", "VENDOR" }, ParameterControlType.SearchVendor),
            (new[] { "PROVEEDOR", "PROVIDER", "SUPPLIER" }, ParameterControlType.SearchSupplier),
            (new[] { "DOC" }, ParameterControlType.SearchDocument),
            (new[] { "INSTANCIA", "INSTANCE" }, ParameterControlType.SearchInstance),
            (new[] { "USUARIO", "USER" }, ParameterControlType.SearchUser),
            (new[] { "REF" }, ParameterControlType.SearchRef),
            (new[] { "INCLUIR", "MOSTRAR", "INCLUDE", "SHOW" }, ParameterControlType.CheckBox),
            (new[] { "BUSCAR", "SEARCH" }, ParameterControlType.Search)
        };

        /// <summary>
        /// Lee los parámetros (elementos Parameter) de un archivo FRX y guarda su alias y su valor
        /// </summary>
        public static List<ReportParameter> ReadParameters(string frxFilePath)
        {
            _aliases.Clear();
            _values.Clear();
            var parameters = new List<ReportParameter>();

            try
            {
                foreach (var element in XDocument.Load(frxFilePath).Descendants("Parameter"))
                {
                    string name = (string)element.Attribute("Name");
                    if (string.IsNullOrEmpty(name))
                        continue;

                    string dataType = (string)element.Attribute("DataType") ?? "System.String";
                    // La expresión de un valor fijo va entre comillas: "Todos"
                    string value = ((string)element.Attribute("Expression") ?? "").Trim().Trim('"');
                    _aliases[name] = (string)element.Attribute("Description");
                    _values[name] = value;

                    parameters.Add(new ReportParameter
                    {
                        Name = name,
                        DataType = dataType,
                        DefaultValue = value,
                        ControlType = DetermineControlType(name, dataType)
                    });
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error al leer parámetros del reporte FRX: {ex.Message}", ex);
            }

            return parameters;
        }

        /// <summary>
        /// Nombre a mostrar del parámetro (su Description en el archivo), o null si no tiene
        /// </summary>
        public static string GetParameterAlias(string parameterName)
        {
            return _aliases.TryGetValue(parameterName, out string alias) ? alias : null;
        }

        /// <summary>
        /// Valor guardado del parámetro (su Expression en el archivo), o null si no tiene
        /// </summary>
        public static string GetParameterValue(string parameterName)
        {
            return _values.TryGetValue(parameterName, out string value) ? value : null;
        }

        /// <summary>
        /// Separa una lista de opciones: "Pagado, 'Credito';Todos" da Pagado, Credito y Todos
        /// </summary>
        public static List<string> ParseValueOptions(string values)
        {
            return values.Split(new[] { ',', ';', '|' })
                .Select(v => v.Trim().Trim('"', '\'').Trim())
                .Where(v => v.Length > 0)
                .ToList();
        }

        /// <summary>
        /// Determina el tipo de control: por el tipo de dato si es fecha o lógico, si no por el nombre
        /// </summary>
        public static ParameterControlType DetermineControlType(string parameterName, string dataType = null)
        {
            if (dataType == "System.DateTime")
                return ParameterControlType.DatePicker;
            if (dataType == "System.Boolean")
                return ParameterControlType.CheckBox;

            string upperName = (parameterName ?? "").ToUpper();
            foreach (var rule in _controlRules)
            {
                if (rule.Words.Any(upperName.Contains))
                    return rule.Type;
            }

            return ParameterControlType.TextBox;
        }
    }
}
