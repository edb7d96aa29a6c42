/*
 * Reads and writes documents in a SQL Server database that keeps them in two groups of tables:
 * SAOPEI headers with SAITEMOPI lines, and Documents headers with DocumentItems lines. The read
 * methods map columns onto Document and DocumentItems through aliases, filling fields the tables
 * lack with fixed zeros, empty strings or nulls. Where lines are wanted, they are loaded with a
 * second query and attached to their headers in memory. The multi-row write methods open their own
 * SqlConnection and transaction, run their writes on it and commit only at the end, so a failure
 * undoes every row written by that call. CloseOrder and InsertDischarge also move stock and take
 * document numbers from the SACORRELSIS counters. Errors surface differently per method: a message
 * box and false, a silent false, or a rethrown exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using System.Windows.Ink;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Helpers;
using System.Data;
using Ralvenor.Infrastructure.Persistence.Interfaces;
using System.Data.SqlClient;

namespace Ralvenor.Infrastructure.Persistence.Implementation
{
    /// <summary>
    /// Implements IDocumentsDao. Its only state is the connection string and one DatabaseOperations
    /// helper. Each write method that needs a transaction opens its own connection, so calls never
    /// share a transaction with each other.
    /// </summary>
    public class DocumentDao: IDocumentsDao
    {
        /// <summary>
        /// Connection string given to every SqlConnection created here and to every _dbOps call. It
        /// is set once in the constructor and never reassigned.
        /// </summary>
        private readonly string _connStr;
        /// <summary>
        /// Helper for single-statement reads and updates. It receives _connStr, not an open
        /// connection or transaction, so its statements run outside the transactions opened in this
        /// class.
        /// </summary>
        private DatabaseOperations _dbOps = new DatabaseOperations();

        /// <summary>
        /// Stores the string without opening or checking it. A bad connection string only shows up
        /// when the first method runs.
        /// </summary>
        public DocumentDao(string connStr)
        {
            _connStr = connStr;
        }

        /// <summary>
        /// Removes Documents header rows that match both number and type, using Dapper's Execute,
        /// which opens the closed connection for the call. Matching zero rows raises no error.
        /// DocumentItems rows are left untouched.
        /// </summary>
        public void Delete(string Number, string Type)
        {
            var sql = "DELETE FROM Documents WHERE DocumentNumber = @Number AND Type = @Type";
            using (var conn = new SqlConnection(_connStr))
            {
                conn.Execute(sql, new { Number, Type });
            }

        }

        /// <summary>
        /// Returns every SAOPEI header with TipoOpI 'S'. NumeroD, Respon, CodClie, CodUbic, Monto,
        /// FechaE and CodUsua are read; SellerCode is an empty string, Notes is null and every
        /// money field is a literal 0. The items list is not set here, and the empty parameter
        /// object matches SQL that has no parameters.
        /// </summary>
        public List<Document> FindAll()
        {
            var sql =
                      @"
                        SELECT 
	                        NumeroD AS DocumentNumber,
	                        TipoOpI	AS Type,
	                        Respon  AS Descrip,
	                        Null	AS Notes,
	                        CodClie AS CustomerCode,
	                        ''		AS SellerCode,
	                        CodUbic AS WarehouseCode,
	                        Monto	AS Total,
	                        0		AS Factor,
	                        0		AS TaxBase,
	                        0		AS TaxAmount,
	                        0		AS Exempt,
	                        0		As Cash,
	                        0		AS Credit,
	                        0		AS Balance,
	                        FechaE  AS date,
	                        CodUsua AS UserCode
                        FROM SAOPEI P
                        WHERE TipoOpI = 'S' ";
            return _dbOps.ExecuteList<Document>(_connStr, sql, new { });
        }

        /// <summary>
        /// Reads the Documents table, not SAOPEI. It returns the customer's documents whose Balance
        /// is strictly above 0, so balances of 0 or below are left out. The LEFT JOIN keeps
        /// documents whose seller has no Sellers row, and SellerCode then comes back null. Lines
        /// are not loaded.
        /// </summary>
        public List<Document> FindAllDocumentWithBalance(string CustomerCode)
        {
            var sql = @"SELECT
	                                        DocumentNumber, 
	                                        Type, 
	                                        Descrip, 
	                                        CustomerCode, 
	                                        l.SellerCode AS SellerCode,
	                                        WarehouseCode, 
	                                        Total,
	                                        Factor, 
	                                        TaxBase,
	                                        TaxAmount,
	                                        Exempt,
	                                        Cash,
	                                        Credit,
	                                        Balance,
	                                        Date
                                        FROM Documents s
                                        LEFT JOIN Sellers L ON L.SellerCode = S.SellerCode
                                        WHERE CustomerCode = @Code AND Balance > 0";
            // The SQL names its parameter @Code, so the customer code is passed under that name
            // rather than as CustomerCode.
            return _dbOps.ExecuteList<Document>(_connStr, sql, new { Code = CustomerCode });
        }

        /// <summary>
        /// Loads one SAOPEI header and its SAITEMOPI lines in two queries. The header query filters
        /// on the number and a fixed TipoOpI 'S'; the Type argument is used only in the line query.
        /// Each line carries NroLinea as its Id.
        /// </summary>
        public Document FindById(string Number, string Type)
        {
            // 1. Buscar encabezado
            var doc = _dbOps.ExecuteObject<Document>(
                _connStr,
                @"
                        SELECT 
	                        NumeroD AS DocumentNumber,
	                        TipoOpI	AS Type,
	                        Respon  AS Descrip,
	                        Null	AS Notes,
	                        CodClie AS CustomerCode,
	                        ''		AS SellerCode,
	                        CodUbic AS WarehouseCode,
	                        Monto	AS Total,
	                        0		AS Factor,
	                        0		AS TaxBase,
	                        0		AS TaxAmount,
	                        0		AS Exempt,
	                        0		As Cash,
	                        0		AS Credit,
	                        0		AS Balance,
	                        FechaE  AS date,
                                FechaV  AS ExpirationDate,
	                        CodUsua AS UserCode
                        FROM SAOPEI P
                        WHERE TipoOpI = 'S' AND NumeroD = @num ",
                new { num = Number }
            );

            // No matching header: null is returned at once and the line query never runs, so
            // callers must check for null before using the document.
            if (doc == null)
                return null;

            // 2. Buscar items
            var items = _dbOps.ExecuteList<DocumentItems>(
                _connStr,
                @"
                            SELECT 
                              s.NumeroD AS DocumentNumber,
                              s.TipoOpI AS Type,
                              s.CodItem AS Code,
                              s.NroLinea AS Id,
                              s.Descrip1,
                              s.Descrip2, 
                              s.Descrip3, 
                              s.Descrip4, 
                              s.Descrip5, 
                              s.Descrip6, 
                              s.Descrip7, 
                              s.Descrip8, 
                              s.Descrip9, 
                              s.Descrip10, 
                              s.Costo AS Cost,
                              s.Precio AS Price,
                              s.Cantidad AS Quantity,
                              s.EsServ AS IsService ,
                              0 AS IsTax ,
                              0 as IsVehicle 
                             FROM SAITEMOPI s WHERE s.NumeroD = @num AND s.TipoOpI = @type",
                new { num = Number, type = Type }
            );

            // 3. Armar el objeto final
            doc.items = items;

            return doc;
        }
        /// <summary>
        /// Searches SAOPEI headers with TipoOpI 'S' whose FechaE lies between from and to, both
        /// ends included. When name is given, results are narrowed to headers whose Respon or
        /// NumeroD contains it, and each header then gets its lines. Because the text is joined
        /// into the LIKE pattern inside SQL, % or _ in name act as wildcards.
        /// </summary>
        public List<Document> FindByName(string name, DateTime from, DateTime to)
        {
            var sql =
            @"
            SET DATEFORMAT YMD; 
                     SELECT 
	                        NumeroD AS DocumentNumber,
	                        TipoOpI	AS Type,
	                        Respon  AS Descrip,
	                        Null	AS Notes,
	                        CodClie AS CustomerCode,
	                        ''		AS SellerCode,
	                        CodUbic AS WarehouseCode,
	                        Monto	AS Total,
	                        0		AS Factor,
	                        0		AS TaxBase,
	                        0		AS TaxAmount,
	                        0		AS Exempt,
	                        0		As Cash,
	                        0		AS Credit,
	                        0		AS Balance,
	                        FechaE  AS date,
                            FechaV  AS ExpirationDate,
	                        CodUsua AS UserCode
                        FROM SAOPEI S
                WHERE (s.[fechae] BETWEEN @From AND @To) 
                AND TipoOpI = 'S'
                AND (
                    @Name = '' OR @Name IS NULL OR 
                    s.Respon LIKE '%' + @Name + '%' OR 
                    s.NumeroD LIKE '%' + @Name + '%' OR
                    Respon LIKE '%' + @Name + '%'
                )
                ";

            // A null name becomes "", which the @Name = '' test treats as match-all. From and To
            // travel as typed DateTime parameters, so SET DATEFORMAT in the SQL does not change
            // how they are read.
            var parameters = new { Name = name ?? "", From = from, To = to };

            var list = _dbOps.ExecuteList<Ralvenor.Infrastructure.Models.Document>(_connStr, sql, parameters);

            // With no headers there is nothing to attach lines to, so the line query is skipped
            // and the empty list is returned.
            if (list.Count == 0) return list;

            // Collects the numbers found so that one query fetches the lines of all headers
            // together, instead of one query per header. Repeated numbers do no harm, since IN
            // ignores duplicates.
            var nums = list.Select(d => d.DocumentNumber).ToList();

            var allItems = _dbOps.ExecuteList<DocumentItems>(
                _connStr,
  @" 
SET DATEFORMAT YMD; 
SELECT 
                              s.NumeroD AS DocumentNumber,
                              s.TipoOpI AS Type,
                              s.CodItem AS Code,
                              s.NroLinea AS Id,
                              s.Descrip1,
                              s.Descrip2, 
                              s.Descrip3, 
                              s.Descrip4, 
                              s.Descrip5, 
                              s.Descrip6, 
                              s.Descrip7, 
                              s.Descrip8, 
                              s.Descrip9, 
                              s.Descrip10, 
                              s.Costo AS Cost,
                              s.Precio AS Price,
                              s.Cantidad AS Quantity,
                              s.EsServ AS IsService ,
                              0 AS IsTax ,
                              0 as IsVehicle 
                             FROM SAITEMOPI s  WHERE NumeroD IN @nums AND TipoOpI = 'S'",
                new { nums }
            );

            // Lines are grouped onto their header in memory by matching number and type. Each
            // header scans the whole line list, so the work grows with headers times lines. A
            // header with no lines gets an empty list, not null.
            foreach (var doc in list)
            {
                doc.items = allItems
                    .Where(i => i.DocumentNumber == doc.DocumentNumber && i.Type == doc.Type)
                    .ToList();
            }

            return list;
        }

        /// <summary>
        /// Writes one SAOPEI header and its SAITEMOPI lines in a single transaction. Respon is not
        /// d.Descrip: it is the Descrip of the SSUSRS row for d.UserCode, and CodUbic2 is the
        /// WarehouseCode entry of Obledex.PlanningConfig. On any exception everything rolls back, a
        /// message box shows the error, and false is returned; true means the header and every line
        /// were committed.
        /// </summary>
        public bool Insert(Document d)
        {
            using (var conn = new SqlConnection(_connStr))
            {
                // The connection must be open before BeginTransaction. Every SqlCommand below is
                // built with conn and tx, so its work belongs to this transaction.
                conn.Open();

                using (var tx = conn.BeginTransaction())
                {
                    try
                    {
                        // Insert encabezado (SAOPEI)
                        var sqlHeader =
                            @"SET DATEFORMAT YMD; 
                                            INSERT INTO SAOPEI 
                                            (NumeroD, TipoOpI, Respon, CodClie,
                                            CodUbic,CodUbic2, Monto, CodUsua, Codsucu, fechae, fechav)
                                            VALUES 
                                            (@DocumentNumber, @Type, @Descrip, @CustomerCode,
                                            @WarehouseCode, @WarehouseCode2, @Total, @UserCode, '00000', getdate(), @Arrival)";

                        using (var cmd = new SqlCommand(sqlHeader, conn, tx))
                        {
                            // Both lookups go through _dbOps on separate connections, outside tx,
                            // and run before the header insert. When either yields null, the
                            // parameters below send DBNull instead.
                            var warehouseCode = _dbOps.ExecuteScalar<string>(_connStr,"SELECT TOP 1 ConfigValue FROM Obledex.PlanningConfig WHERE ConfigKey = 'WarehouseCode'",
                                new {d.WarehouseCode});
                            var descript = _dbOps.ExecuteScalar<string>(_connStr, "SELECT TOP 1 Descrip FROM SSUSRS WHERE CodUsua = @UserCode",
                                new{d.UserCode});
                            cmd.Parameters.AddWithValue("@DocumentNumber", d.DocumentNumber);
                            cmd.Parameters.AddWithValue("@Type", d.Type);
                            // Falling back to DBNull.Value is needed because AddWithValue with a
                            // C# null leaves the parameter without a value, and SqlClient then
                            // fails the command. Total and UserCode are passed as they are.
                            cmd.Parameters.AddWithValue("@Descrip", (object)descript ?? DBNull.Value);
                            cmd.Parameters.AddWithValue("@CustomerCode", d.CustomerCode ?? (object)DBNull.Value);
                            cmd.Parameters.AddWithValue("@WarehouseCode", d.WarehouseCode ?? (object)DBNull.Value);
                            cmd.Parameters.AddWithValue("@WarehouseCode2", warehouseCode ?? (object)DBNull.Value);
                            cmd.Parameters.AddWithValue("@Total", d.Total);
                            cmd.Parameters.AddWithValue("@UserCode", d.UserCode);
                            // The caller's date goes into fechav. fechae comes from getdate() in
                            // the SQL, so it reflects the server clock, not the client's.
                            cmd.Parameters.AddWithValue("@Arrival", d.date);
                            
                            cmd.ExecuteNonQuery();
                        }

                        // Insert items (SAITEMOPI)

                        var sqlItems =
                @"SET DATEFORMAT YMD;  INSERT INTO SAITEMOPI
                (NumeroD, TipoOpI, CodItem, Descrip1, Descrip2, Descrip3, 
                Descrip4, Descrip5, Descrip6, Descrip7, Descrip8, Descrip9, 
                Descrip10, Costo, Precio, Cantidad, EsServ, NroLinea, CodSucu)
                VALUES
                (@DocumentNumber, @Type, @Code, @Descrip1, @Descrip2, @Descrip3,
                @Descrip4, @Descrip5, @Descrip6, @Descrip7, @Descrip8, @Descrip9,
                @Descrip10, @Cost, @Price, @Quantity, @IsService, @NroLinea, '00000')";

                        // One command with typed parameters is prepared once and reused for every
                        // line. Only the parameter values change on each pass of the loop.
                        using (var cmd = new SqlCommand(sqlItems, conn, tx))
                        {
                            cmd.Parameters.Add("@DocumentNumber", System.Data.SqlDbType.NVarChar);
                            cmd.Parameters.Add("@Type", System.Data.SqlDbType.NVarChar);
                            cmd.Parameters.Add("@Code", System.Data.SqlDbType.NVarChar);
                            cmd.Parameters.Add("@Descrip1", System.Data.SqlDbType.NVarChar);
                            cmd.Parameters.Add("@Descrip2", System.Data.SqlDbType.NVarChar);
                            cmd.Parameters.Add("@Descrip3", System.Data.SqlDbType.NVarChar);
                            cmd.Parameters.Add("@Descrip4", System.Data.SqlDbType.NVarChar);
                            cmd.Parameters.Add("@Descrip5", System.Data.SqlDbType.NVarChar);
                            cmd.Parameters.Add("@Descrip6", System.Data.SqlDbType.NVarChar);
                            cmd.Parameters.Add("@Descrip7", System.Data.SqlDbType.NVarChar);
                            cmd.Parameters.Add("@Descrip8", System.Data.SqlDbType.NVarChar);
                            cmd.Parameters.Add("@Descrip9", System.Data.SqlDbType.NVarChar);
                            cmd.Parameters.Add("@Descrip10", System.Data.SqlDbType.NVarChar);
                            cmd.Parameters.Add("@Cost", System.Data.SqlDbType.Decimal);
                            cmd.Parameters.Add("@Price", System.Data.SqlDbType.Decimal);
                            cmd.Parameters.Add("@Quantity", System.Data.SqlDbType.Decimal);
                            cmd.Parameters.Add("@IsService", System.Data.SqlDbType.Bit);
                            cmd.Parameters.Add("@NroLinea", System.Data.SqlDbType.Int);

                            // Line numbers are assigned here, starting at 1 and following the
                            // order of d.items, so three items become NroLinea 1, 2 and 3. Any Id
                            // already on the items is ignored.
                            var nroLinea = 1;

                            // Number and type come from each item, not from d, so the caller must
                            // set them to match the header for the lines to belong to it. A null
                            // items list throws inside the try and rolls back the header too. An
                            // empty list commits the header alone.
                            foreach (var item in d.items)
                            {
                                cmd.Parameters["@DocumentNumber"].Value = item.DocumentNumber;
                                cmd.Parameters["@Type"].Value = item.Type;
                                cmd.Parameters["@Code"].Value = (object)item.Code ?? DBNull.Value;
                                cmd.Parameters["@Descrip1"].Value = (object)item.Descrip1 ?? DBNull.Value;
                                cmd.Parameters["@Descrip2"].Value = (object)item.Descrip2 ?? DBNull.Value;
                                cmd.Parameters["@Descrip3"].Value = (object)item.Descrip3 ?? DBNull.Value;
                                cmd.Parameters["@Descrip4"].Value = (object)item.Descrip4 ?? DBNull.Value;
                                cmd.Parameters["@Descrip5"].Value = (object)item.Descrip5 ?? DBNull.Value;
                                cmd.Parameters["@Descrip6"].Value = (object)item.Descrip6 ?? DBNull.Value;
                                cmd.Parameters["@Descrip7"].Value = (object)item.Descrip7 ?? DBNull.Value;
                                cmd.Parameters["@Descrip8"].Value = (object)item.Descrip8 ?? DBNull.Value;
                                cmd.Parameters["@Descrip9"].Value = (object)item.Descrip9 ?? DBNull.Value;
                                cmd.Parameters["@Descrip10"].Value = (object)item.Descrip10 ?? DBNull.Value;
                                cmd.Parameters["@Cost"].Value = item.Cost;
                                cmd.Parameters["@Price"].Value = item.Price;
                                cmd.Parameters["@Quantity"].Value = item.Quantity;
                                cmd.Parameters["@IsService"].Value = item.IsService;
                                cmd.Parameters["@NroLinea"].Value = nroLinea;

                                nroLinea++;

                                cmd.ExecuteNonQuery();
                            }
                        }

                        // Commit happens only after the header and all lines succeeded, so a
                        // failure on, say, the third line leaves neither the header nor the first
                        // two lines.
                        tx.Commit();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // Rollback runs before the modal message box, so locks are not held while
                        // the dialog waits for the user. The caller then learns of the failure
                        // only through the false return.
                        tx.Rollback();
                        System.Windows.MessageBox.Show("Error al insertar el documento: " + ex.Message, "Error", System.Windows.MessageBoxButton.OK,
    System.Windows.MessageBoxImage.Error);
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Records a payment as one Documents header; no lines are written and the Date column is
        /// not in the column list. A failure rolls back and is rethrown wrapped in a new Exception
        /// whose InnerException is the original. Unlike Insert and InsertCom, the caller therefore
        /// gets an exception rather than false.
        /// </summary>
        public bool InsertPayment(Document d)
        {
            using (var conn = new SqlConnection(_connStr))
            {
                conn.Open();

                using (var tx = conn.BeginTransaction())
                {
                    try
                    {
                        // Insert encabezado (Documents)
                        var sqlHeader =
                            @"INSERT INTO Documents 
                            (DocumentNumber, Type, Descrip, CustomerCode, SellerCode,
                            WarehouseCode, Total, TaxBase, TaxAmount, Exempt, Cash, 
                            Credit, Balance, Factor, UserCode)
                            VALUES 
                            (@DocumentNumber, @Type, @Descrip, @CustomerCode, @SellerCode,
                            @WarehouseCode, @Total, @TaxBase, @TaxAmount, @Exempt, @Cash,
                            @Credit, @Balance, @Factor, @UserCode)";

                        using (var cmd = new SqlCommand(sqlHeader, conn, tx))
                        {
                            cmd.Parameters.AddWithValue("@DocumentNumber", d.DocumentNumber);
                            // The type is fixed to "COB", so any Type the caller put on d is
                            // ignored.
                            cmd.Parameters.AddWithValue("@Type", "COB");
                            cmd.Parameters.AddWithValue("@Descrip", (object)d.Descrip ?? DBNull.Value);
                            cmd.Parameters.AddWithValue("@CustomerCode", d.CustomerCode ?? (object)DBNull.Value);
                            cmd.Parameters.AddWithValue("@SellerCode", d.SellerCode ?? (object)DBNull.Value);
                            cmd.Parameters.AddWithValue("@WarehouseCode", d.WarehouseCode ?? (object)DBNull.Value);
                            cmd.Parameters.AddWithValue("@Total", d.Total);
                            cmd.Parameters.AddWithValue("@TaxBase", d.TaxBase);
                            cmd.Parameters.AddWithValue("@TaxAmount", d.TaxAmount);
                            cmd.Parameters.AddWithValue("@Exempt", d.Exempt);
                            cmd.Parameters.AddWithValue("@Cash", d.Cash);
                            cmd.Parameters.AddWithValue("@Credit", d.Credit);
                            cmd.Parameters.AddWithValue("@Balance", d.Balance);
                            cmd.Parameters.AddWithValue("@Factor", d.Factor);
                            cmd.Parameters.AddWithValue("@UserCode", d.UserCode);
                            
                            cmd.ExecuteNonQuery();
                        }

                        tx.Commit();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        tx.Rollback();
                        throw new Exception("Error al insertar el documento: " + ex.Message, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Writes a Documents header and its DocumentItems lines in one transaction. Type comes
        /// from d, and each line's number and type come from the item itself. Unlike Insert, no
        /// line number is assigned, and IsTax and IsVehicle are stored. Any exception rolls back
        /// and returns false without a message or exception, so the caller learns only that it
        /// failed.
        /// </summary>
        public bool InsertCom(Document d)
        {
            using (var conn = new SqlConnection(_connStr))
            {
                conn.Open();

                using (var tx = conn.BeginTransaction())
                {
                    try
                    {
                        // Insert encabezado (Documents)
                        var sqlHeader =
                            @"INSERT INTO Documents 
                    (DocumentNumber, Type, Descrip, CustomerCode, SellerCode,
                    WarehouseCode, Total, TaxBase, TaxAmount, Exempt, Cash, 
                    Credit, Balance, Factor, UserCode)
                    VALUES 
                    (@DocumentNumber, @Type, @Descrip, @CustomerCode, @SellerCode,
                    @WarehouseCode, @Total, @TaxBase, @TaxAmount, @Exempt, @Cash,
                    @Credit, @Balance, @Factor, @UserCode)";

                        using (var cmd = new SqlCommand(sqlHeader, conn, tx))
                        {
                            cmd.Parameters.AddWithValue("@DocumentNumber", d.DocumentNumber);
                            cmd.Parameters.AddWithValue("@Type", d.Type);
                            cmd.Parameters.AddWithValue("@Descrip", (object)d.Descrip ?? DBNull.Value);
                            cmd.Parameters.AddWithValue("@CustomerCode", d.CustomerCode ?? (object)DBNull.Value);
                            cmd.Parameters.AddWithValue("@SellerCode", d.SellerCode ?? (object)DBNull.Value);
                            cmd.Parameters.AddWithValue("@WarehouseCode", d.WarehouseCode ?? (object)DBNull.Value);
                            cmd.Parameters.AddWithValue("@Total", d.Total);
                            cmd.Parameters.AddWithValue("@TaxBase", d.TaxBase);
                            cmd.Parameters.AddWithValue("@TaxAmount", d.TaxAmount);
                            cmd.Parameters.AddWithValue("@Exempt", d.Exempt);
                            cmd.Parameters.AddWithValue("@Cash", d.Cash);
                            cmd.Parameters.AddWithValue("@Credit", d.Credit);
                            cmd.Parameters.AddWithValue("@Balance", d.Balance);
                            cmd.Parameters.AddWithValue("@Factor", d.Factor);
                            cmd.Parameters.AddWithValue("@UserCode", d.UserCode);

                            cmd.ExecuteNonQuery();
                        }

                        // Insert items (DocumentItems)
                        var sqlItems =
                @"INSERT INTO DocumentItems
                    (DocumentNumber, Type, Code, Descrip1, Descrip2, Descrip3, 
                    Descrip4, Descrip5, Descrip6, Descrip7, Descrip8, Descrip9, 
                    Descrip10, Cost, Price, Quantity, IsService, IsTax, IsVehicle)
                    VALUES
                    (@DocumentNumber, @Type, @Code, @Descrip1, @Descrip2, @Descrip3,
                    @Descrip4, @Descrip5, @Descrip6, @Descrip7, @Descrip8, @Descrip9,
                    @Descrip10, @Cost, @Price, @Quantity, @IsService, @IsTax, @IsVehicle)";

                        // Same reuse as in Insert: parameters are declared once with their types
                        // and refilled for each item before ExecuteNonQuery.
                        using (var cmd = new SqlCommand(sqlItems, conn, tx))
                        {
                            cmd.Parameters.Add("@DocumentNumber", System.Data.SqlDbType.NVarChar);
                            cmd.Parameters.Add("@Type", System.Data.SqlDbType.NVarChar);
                            cmd.Parameters.Add("@Code", System.Data.SqlDbType.NVarChar);
                            cmd.Parameters.Add("@Descrip1", System.Data.SqlDbType.NVarChar);
                            cmd.Parameters.Add("@Descrip2", System.Data.SqlDbType.NVarChar);
                            cmd.Parameters.Add("@Descrip3", System.Data.SqlDbType.NVarChar);
                            cmd.Parameters.Add("@Descrip4", System.Data.SqlDbType.NVarChar);
                            cmd.Parameters.Add("@Descrip5", System.Data.SqlDbType.NVarChar);
                            cmd.Parameters.Add("@Descrip6", System.Data.SqlDbType.NVarChar);
                            cmd.Parameters.Add("@Descrip7", System.Data.SqlDbType.NVarChar);
                            cmd.Parameters.Add("@Descrip8", System.Data.SqlDbType.NVarChar);
                            cmd.Parameters.Add("@Descrip9", System.Data.SqlDbType.NVarChar);
                            cmd.Parameters.Add("@Descrip10", System.Data.SqlDbType.NVarChar);
                            cmd.Parameters.Add("@Cost", System.Data.SqlDbType.Decimal);
                            cmd.Parameters.Add("@Price", System.Data.SqlDbType.Decimal);
                            cmd.Parameters.Add("@Quantity", System.Data.SqlDbType.Decimal);
                            cmd.Parameters.Add("@IsService", System.Data.SqlDbType.Bit);
                            cmd.Parameters.Add("@IsTax", System.Data.SqlDbType.Bit);
                            cmd.Parameters.Add("@IsVehicle", System.Data.SqlDbType.Bit);

                            // A null items list throws and is caught, which rolls back the header.
                            // An empty list commits the header with no lines.
                            foreach (var item in d.items)
                            {
                                cmd.Parameters["@DocumentNumber"].Value = item.DocumentNumber;
                                cmd.Parameters["@Type"].Value = item.Type;
                                cmd.Parameters["@Code"].Value = (object)item.Code ?? DBNull.Value;
                                cmd.Parameters["@Descrip1"].Value = (object)item.Descrip1 ?? DBNull.Value;
                                cmd.Parameters["@Descrip2"].Value = (object)item.Descrip2 ?? DBNull.Value;
                                cmd.Parameters["@Descrip3"].Value = (object)item.Descrip3 ?? DBNull.Value;
                                cmd.Parameters["@Descrip4"].Value = (object)item.Descrip4 ?? DBNull.Value;
                                cmd.Parameters["@Descrip5"].Value = (object)item.Descrip5 ?? DBNull.Value;
                                cmd.Parameters["@Descrip6"].Value = (object)item.Descrip6 ?? DBNull.Value;
                                cmd.Parameters["@Descrip7"].Value = (object)item.Descrip7 ?? DBNull.Value;
                                cmd.Parameters["@Descrip8"].Value = (object)item.Descrip8 ?? DBNull.Value;
                                cmd.Parameters["@Descrip9"].Value = (object)item.Descrip9 ?? DBNull.Value;
                                cmd.Parameters["@Descrip10"].Value = (object)item.Descrip10 ?? DBNull.Value;
                                cmd.Parameters["@Cost"].Value = item.Cost;
                                cmd.Parameters["@Price"].Value = item.Price;
                                cmd.Parameters["@Quantity"].Value = item.Quantity;
                                cmd.Parameters["@IsService"].Value = item.IsService;
                                cmd.Parameters["@IsTax"].Value = item.IsTax;
                                cmd.Parameters["@IsVehicle"].Value = item.IsVehicle;
                                
                                cmd.ExecuteNonQuery();
                            }
                        }

                        tx.Commit();
                        return true;
                    }
                    catch (Exception)
                    {
                        tx.Rollback();
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Advances the type's next number in Correlative, the row Sales reads it from.
        /// </summary>
        public void AdvanceCorrelative(string Type)
        {
            // A single UPDATE outside any transaction. A type with no Correlative row updates
            // nothing and raises no error, and each call advances the value by one, so two calls
            // add two.
            _dbOps.ExecuteNonQuery(_connStr, "UPDATE Correlative SET value = value + 1 WHERE field = @Type", new { Type });
        }

        /// <summary>
        /// Lists the sales documents (FAC, NEV, PRE, DEV) in Documents whose number or customer
        /// contains the text; an empty text lists them all. Header only.
        /// </summary>
        public List<Document> FindSales(string name)
        {
            // Only number, type, description, total and date are selected, so the other Document
            // fields keep their defaults and items is not loaded.
            var sql = @"SELECT DocumentNumber, Type, Descrip, Total, Date
                        FROM Documents
                        WHERE Type IN ('FAC', 'NEV', 'PRE', 'DEV')
                        AND (DocumentNumber LIKE '%' + @Name + '%' OR Descrip LIKE '%' + @Name + '%')";
            // A null name is replaced with "" because '%' + NULL + '%' yields NULL in SQL Server
            // and would match nothing. With "" the pattern is '%%', which matches any non-null
            // DocumentNumber or Descrip.
            return _dbOps.ExecuteList<Document>(_connStr, sql, new { Name = name ?? "" });
        }

        /// <summary>
        /// Lists open orders. These are SAOPEI headers with TipoOpI 'S', CodSucu '00000' and
        /// IsClose = 0, issued between from and to inclusive, optionally filtered by text in Respon
        /// or NumeroD. Each must have at least one line still pending, meaning Cantidad minus
        /// CantidadA is above 0. Each header returned carries only its pending lines.
        /// </summary>
        public List<Document> FindPendingOrders(string name, DateTime from, DateTime to)
        {
            var sql = @"
            SET DATEFORMAT YMD;
            SELECT 
                P.NumeroD   AS DocumentNumber,
                P.TipoOpI   AS Type,
                P.Respon    AS Descrip,
                NULL        AS Notes,
                P.CodClie   AS CustomerCode,
                ''          AS SellerCode,
                P.CodUbic   AS WarehouseCode,
                P.Monto     AS Total,
                0           AS Factor,
                0           AS TaxBase,
                0           AS TaxAmount,
                0           AS Exempt,
                0           AS Cash,
                0           AS Credit,
                0           AS Balance,
                P.FechaE    AS date,
                P.FechaV    AS ExpirationDate,
                P.CodUsua   AS UserCode
            FROM SAOPEI P
            WHERE P.TipoOpI = 'S'
              AND P.CodSucu = '00000'
              AND (P.FechaE BETWEEN @From AND @To)
              AND (
                  @Name = '' OR @Name IS NULL OR 
                  P.Respon LIKE '%' + @Name + '%' OR 
                  P.NumeroD LIKE '%' + @Name + '%'
              )
              AND  EXISTS (
                  SELECT 1 FROM SAITEMOPI I 
                  WHERE I.NumeroD = P.NumeroD 
                    AND I.TipoOpI = 'S' 
                    AND (I.Cantidad - I.CantidadA) > 0
              )
              AND P.IsClose = 0
";

            // A null name becomes "", which makes the @Name = '' branch match every header.
            var parameters = new { Name = name ?? "", From = from, To = to };

            var list = _dbOps.ExecuteList<Document>(_connStr, sql, parameters);

            // No qualifying order: the line query is skipped and the empty list is returned.
            if (list.Count == 0) return list;

            var nums = list.Select(d => d.DocumentNumber).ToList();

            // Quantity is mapped to the remaining amount, with CantidadA as ClosedQuantity and
            // Cantidad as OriginalQuantity. With Cantidad 10 and CantidadA 4, a line reads
            // Quantity 6, ClosedQuantity 4 and OriginalQuantity 10, while a line at 10 and 10 is
            // left out. CloseOrder adds the Quantity it receives to CantidadA, so passing these
            // lines unchanged closes them fully.
            var allItems = _dbOps.ExecuteList<DocumentItems>(
                _connStr,
                @"
SET DATEFORMAT YMD; 
            SELECT 
                s.NumeroD       AS DocumentNumber,
                s.TipoOpI       AS Type,
                s.CodItem       AS Code,
                s.NroLinea       AS Id,
                s.Descrip1,
                s.Descrip2, s.Descrip3, s.Descrip4, s.Descrip5,
                s.Descrip6, s.Descrip7, s.Descrip8, s.Descrip9, s.Descrip10,
                s.Costo         AS Cost,
                s.Precio        AS Price,
                (s.Cantidad - s.CantidadA) AS Quantity,
                s.CantidadA     AS ClosedQuantity,
                s.Cantidad      AS OriginalQuantity,
                s.EsServ        AS IsService,
                0               AS IsTax,
                0               AS IsVehicle
            FROM SAITEMOPI s 
            WHERE s.NumeroD IN @nums 
              AND s.TipoOpI = 'S'
              AND (s.Cantidad - s.CantidadA) > 0",
                new { nums }
            );

            // Lines are matched on number only; both queries fix TipoOpI to 'S', so types cannot
            // differ. The header filter already required a pending line, so unless rows change
            // between the two queries, each header gets a non-empty list.
            foreach (var doc in list)
            {
                doc.items = allItems
                    .Where(i => i.DocumentNumber == doc.DocumentNumber)
                    .ToList();
            }

            return list;
        }

        /// <summary>
        /// Closes production on an open order in one transaction with three parts. First it adds
        /// each closed quantity to CantidadA on the order's SAITEMOPI line. Then it posts a 'P'
        /// document with Signo -1 that consumes the closed items' components from
        /// ProductBillOfMaterials, and then an 'O' document with Signo 1 that adds the finished
        /// items to stock. The two new documents are numbered from the PrxDesc and PrxCargo
        /// counters. Any exception rolls back every step, shows a message box and returns false.
        /// </summary>
        public bool CloseOrder(Document originalOrder, List<DocumentItems> itemsToClose, string warehouseCode, string userCode)
        {
            using (var conn = new SqlConnection(_connStr))
            {
                conn.Open();
                using (var tx = conn.BeginTransaction())
                {
                    try
                    {
                        // 1. Actualizar cantidades cerradas en SAITEMOPI
                        foreach (var item in itemsToClose)
                        {
                            // The line is found by order number, TipoOpI 'S', item code and
                            // NroLinea, which is the Id each line carries when read by
                            // FindPendingOrders. If no row matches, nothing changes and no error
                            // is raised, and the documents below are still posted for that item.
                            // UpdatedAt is stamped with the server time.
                            var updateItemsSql = @"
SET DATEFORMAT YMD; 
                        UPDATE SAITEMOPI 
                        SET CantidadA = CantidadA + @ClosingQty,
                            UpdatedAt = GETDATE()
                        WHERE NumeroD = @DocNum 
                          AND TipoOpI = 'S' 
                          AND CodItem = @Code
                          AND NroLinea = @NroLinea";
                            using (var cmd = new SqlCommand(updateItemsSql, conn, tx))
                            {
                                // item.Quantity is the amount being closed now, so a line with
                                // CantidadA 4 closing 6 more ends with CantidadA 10.
                                cmd.Parameters.AddWithValue("@ClosingQty", item.Quantity);
                                cmd.Parameters.AddWithValue("@DocNum", originalOrder.DocumentNumber);
                                cmd.Parameters.AddWithValue("@Code", item.Code);
                                cmd.Parameters.AddWithValue("@NroLinea", item.Id);
                                cmd.ExecuteNonQuery();
                            }
                        }

                        // 2. Generar Descargo (Producción 'P')
                        string descargoNum;
                        // The descargo number is read from the PrxDesc counter inside the
                        // transaction and padded to eight digits, so a value of 42 becomes
                        // "00000042". The counter is only advanced near the end of this method,
                        // after every line has been written, so both the read and the increment
                        // must stay in this transaction. If either step moves outside it, a
                        // rollback would leave the counter and the documents out of step. The read
                        // locks the row until the commit, so a second closing at the same moment
                        // waits here and then reads the advanced value.
                        using (var cmd = new SqlCommand("SELECT TOP 1 CAST(ValueInt AS VARCHAR(20)) FROM SACORRELSIS WITH (UPDLOCK, HOLDLOCK) WHERE fieldname = 'PrxDesc'", conn, tx))
                        {
                            // If no PrxDesc row exists, ExecuteScalar returns null and
                            // Convert.ToInt32 turns it into 0, giving the number "00000000".
                            descargoNum = Convert.ToInt32(cmd.ExecuteScalar()).ToString("D8");
                        }

                        var sqlDescHeader = @"
SET DATEFORMAT YMD; 
                    INSERT INTO SAOPEI 
                        (TipoOpI, NumeroD, Signo, CodSucu, CodUsua, Respon,
                         CodUbic, Monto, FechaE, FechaT)
                    VALUES 
                        ('P', @DocNum, -1, '00000', @User, @Respon,
                         @Warehouse, @Total, GETDATE(), GETDATE())";
                        // The header starts with Monto 0 because the total is known only after
                        // every component line is written; the UPDATE after the loop sets it.
                        // FechaE and FechaT both take the server time.
                        using (var cmd = new SqlCommand(sqlDescHeader, conn, tx))
                        {
                            cmd.Parameters.AddWithValue("@DocNum", descargoNum);
                            cmd.Parameters.AddWithValue("@User", userCode);
                            // Respon holds "Cierre OProd " followed by the order number, the same
                            // text later written on the charge header.
                            cmd.Parameters.AddWithValue("@Respon", "Cierre OProd " + originalOrder.DocumentNumber);
                            cmd.Parameters.AddWithValue("@Warehouse", warehouseCode);
                            cmd.Parameters.AddWithValue("@Total", 0m);
                            cmd.ExecuteNonQuery();
                        }

                        // lineNum lives outside the item loop, so component lines are numbered 1,
                        // 2, 3 and on across all closed items rather than restarting for each
                        // item. totalCostoDescargo gathers every component's cost for the header.
                        int lineNum = 1;
                        decimal totalCostoDescargo = 0m;

                        // Procesar componentes del BOM para Descargo
                        foreach (var item in itemsToClose)
                        {
                            // Components of the closed item come from
                            // OBLEDEX.ProductBillOfMaterials. An item with no rows there adds no
                            // discharge lines and consumes nothing.
                            var sqlBom = @"
                                SELECT ComponentItemCode, Quantity 
                                FROM OBLEDEX.ProductBillOfMaterials 
                                WHERE ParentItemCode = @ParentCode";
                            
                            DataTable dtBom;
                            // The query runs on conn with tx. A command on a connection with a
                            // pending local transaction must be given that transaction, or
                            // SqlClient throws.
                            using (var cmdBom = new SqlCommand(sqlBom, conn, tx))
                            {
                                cmdBom.Parameters.AddWithValue("@ParentCode", item.Code);
                                using (var adBom = new SqlDataAdapter(cmdBom))
                                {
                                    dtBom = new DataTable();
                                    adBom.Fill(dtBom);
                                }
                            }

                            foreach (DataRow bomRow in dtBom.Rows)
                            {
                                string compCode = bomRow["ComponentItemCode"].ToString();
                                decimal compQtyUnit = Convert.ToDecimal(bomRow["Quantity"]);
                                // The quantity per unit of the finished item is multiplied by the
                                // closed quantity, so 2.5 per unit with 4 closed gives 10 of that
                                // component.
                                decimal totalCompQty = compQtyUnit * item.Quantity;

                                // Descontar de Comprometido en SAEXIS
                                var updateExcomSql = @"
                    SET DATEFORMAT YMD; 
                            UPDATE SAEXIS 
                            SET CantCom = CantCom - @Qty,
                                UpdatedAt = GETDATE()
                            WHERE CodProd = @Code 
                              AND CodUbic = @Warehouse 
                              AND CodSucu = '00000'";
                                // CantCom is lowered by the full component amount for this
                                // warehouse and CodSucu '00000'. Without a matching SAEXIS row the
                                // update changes nothing.
                                using (var cmd = new SqlCommand(updateExcomSql, conn, tx))
                                {
                                    cmd.Parameters.AddWithValue("@Qty", totalCompQty);
                                    cmd.Parameters.AddWithValue("@Code", compCode);
                                    cmd.Parameters.AddWithValue("@Warehouse", warehouseCode);
                                    cmd.ExecuteNonQuery();
                                }

                                // Leer existencia actual
                                decimal exist_actual = 0m;
                                decimal existU_actual = 0m;
                                
                                var sqlExist = @"
                            SELECT ISNULL(Existen,0), ISNULL(ExUnidad,0) 
                            FROM SAEXIS WITH (NOLOCK)
                            WHERE CodProd = @Code 
                              AND CodUbic = @Warehouse 
                              AND CodSucu = '00000'";
                                // Stock is read before the stored procedure runs, so ExistAnt and
                                // ExistAntU on the line record the stock as it stood before this
                                // discharge; reading it afterwards would store the reduced figure.
                                // A missing row leaves both at 0.
                                using (var cmd = new SqlCommand(sqlExist, conn, tx))
                                {
                                    cmd.Parameters.AddWithValue("@Code", compCode);
                                    cmd.Parameters.AddWithValue("@Warehouse", warehouseCode);
                                    using (var dr = cmd.ExecuteReader())
                                    {
                                        if (dr.Read())
                                        {
                                            exist_actual = dr.GetDecimal(0);
                                            existU_actual = dr.GetDecimal(1);
                                        }
                                    }
                                }

                                // Descontar de Existencia
                                var updateInv = @"
                            SET DATEFORMAT YMD; 
                            EXEC TR_ADM_UPDATE_EXISTENCIAS 
                                '00000', @Code, @Warehouse, @Qty, 0, @Fecha";
                                // The procedure receives the negative component quantity, -10 in
                                // the example above, so the component is taken out of stock.
                                using (var cmd = new SqlCommand(updateInv, conn, tx))
                                {
                                    cmd.Parameters.AddWithValue("@Code", compCode);
                                    cmd.Parameters.AddWithValue("@Warehouse", warehouseCode);
                                    cmd.Parameters.AddWithValue("@Qty", -totalCompQty);
                                    cmd.Parameters.AddWithValue("@Fecha", DateTime.Now);
                                    cmd.ExecuteNonQuery();
                                }

                                // Costo del componente
                                decimal costComp = 0m;
                                var sqlCost = @"
                            SELECT ISNULL(CostAct, 0) 
                            FROM SAPROD WITH (NOLOCK) 
                            WHERE CodProd = @Code";
                                using (var cmd = new SqlCommand(sqlCost, conn, tx))
                                {
                                    cmd.Parameters.AddWithValue("@Code", compCode);
                                    // A component with no SAPROD row gives a null scalar and keeps
                                    // cost 0. Its quantity still moves, but it adds nothing to the
                                    // line or header totals.
                                    object val = cmd.ExecuteScalar();
                                    if (val != null && val != DBNull.Value) 
                                        costComp = Convert.ToDecimal(val);
                                }

                                // A cost of 3 with 10 units gives a line total of 30, which is
                                // added to the running header total.
                                decimal lineTotalCost = costComp * totalCompQty;
                                totalCostoDescargo += lineTotalCost;

                                var sqlInsertItem = @"
                            SET DATEFORMAT YMD; 
                            INSERT INTO SAITEMOPI 
                                (CodSucu, TipoOpI, NumeroD, NroLinea, FechaE,
                                 CodItem, CodUbic, Signo, Descrip1, Cantidad,
                                 Costo, NroUnicoL, TotalItem, ExistAnt, ExistAntU)
                            VALUES 
                                ('00000', 'P', @DocNum, @LineNum, GETDATE(),
                                 @Code, @Warehouse, -1, @Descrip, @Qty,
                                 @Cost, 0, @Total, @ExistAnt, @ExistAntU)";
                                using (var cmd = new SqlCommand(sqlInsertItem, conn, tx))
                                {
                                    cmd.Parameters.AddWithValue("@DocNum", descargoNum);
                                    cmd.Parameters.AddWithValue("@LineNum", lineNum++);
                                    cmd.Parameters.AddWithValue("@Code", compCode);
                                    cmd.Parameters.AddWithValue("@Warehouse", warehouseCode);
                                    cmd.Parameters.AddWithValue("@Descrip", "BOM-" + item.Code + " OProd:" + originalOrder.DocumentNumber);
                                    cmd.Parameters.AddWithValue("@Qty", totalCompQty);
                                    cmd.Parameters.AddWithValue("@Cost", costComp);
                                    cmd.Parameters.AddWithValue("@Total", lineTotalCost);
                                    cmd.Parameters.AddWithValue("@ExistAnt", exist_actual);
                                    cmd.Parameters.AddWithValue("@ExistAntU", existU_actual);
                                    
                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }

                        // Actualizar Monto del Descargo
                        var updateDescMonto = @"
                    UPDATE SAOPEI SET Monto = @Total 
                    WHERE NumeroD = @DocNum AND TipoOpI = 'P' AND CodSucu = '00000'";
                        // Once all component costs are summed, the header's Monto is replaced with
                        // the total; components costing 30 and 12.5 give 42.5. The WHERE repeats
                        // the 'P' type and CodSucu used when the header was inserted.
                        using (var cmd = new SqlCommand(updateDescMonto, conn, tx))
                        {
                            cmd.Parameters.AddWithValue("@Total", totalCostoDescargo);
                            cmd.Parameters.AddWithValue("@DocNum", descargoNum);
                            cmd.ExecuteNonQuery();
                        }

                        // Incrementar correlativo PrxDesc
                        var updatePrx = @"
                    UPDATE SACORRELSIS 
                    SET VALUEINT = VALUEINT + 1 
                    WHERE FIELDNAME = 'PrxDesc'";
                        using (var cmd = new SqlCommand(updatePrx, conn, tx))
                        {
                            cmd.ExecuteNonQuery();
                        }

                        // 3. Generar Cargo (TipoOpI 'O' por Correlativo PrxCargo)
                        string cargoNum;
                        // Same pattern as the descargo: the cargo number comes from the PrxCargo
                        // counter, read under a lock held to the commit, is padded with "D8", and the
                        // counter is incremented only after the cargo header and lines have been inserted.
                        using (var cmd = new SqlCommand("SELECT TOP 1 CAST(ValueInt AS VARCHAR(20)) FROM SACORRELSIS WITH (UPDLOCK, HOLDLOCK) WHERE fieldname = 'PrxCargo'", conn, tx))
                        {
                            // A PrxCargo value of 1234 gives the charge number "00001234".
                            cargoNum = Convert.ToInt32(cmd.ExecuteScalar()).ToString("D8");
                        }

                        // Because it sums Price times Quantity of the closed items, the charge is
                        // valued at price while the discharge above is valued at component cost.
                        decimal totalCostoCargo = 0m; // Calculado como Price * Qty de los items cerrados

                        var sqlCargoHeader = @"
                    SET DATEFORMAT YMD; 
                    INSERT INTO SAOPEI 
                        (TipoOpI, NumeroD, Signo, CodSucu, CodUsua, Respon,
                         CodUbic, Monto, FechaE, FechaT)
                    VALUES 
                        ('S', @DocNum, 1, '00000', @User, @Respon,
                         @Warehouse, @Total, GETDATE(), GETDATE())";
                        
                        // Convertimos la consulta anterior a 'O'
                        sqlCargoHeader = sqlCargoHeader.Replace("'S'", "'O'");

                        // The Replace above has turned the quoted 'S' in the VALUES list into 'O',
                        // so this header is written with TipoOpI 'O' and Signo 1. No other quoted
                        // 'S' appears in that string. Monto starts at 0 and is set after the lines
                        // are written.
                        using (var cmd = new SqlCommand(sqlCargoHeader, conn, tx))
                        {
                            cmd.Parameters.AddWithValue("@DocNum", cargoNum);
                            cmd.Parameters.AddWithValue("@User", userCode);
                            cmd.Parameters.AddWithValue("@Respon", "Cierre OProd " + originalOrder.DocumentNumber);
                            cmd.Parameters.AddWithValue("@Warehouse", warehouseCode);
                            cmd.Parameters.AddWithValue("@Total", 0m);
                            cmd.ExecuteNonQuery();
                        }

                        // Charge lines are numbered from 1, independently of the discharge lines.
                        int cargoLineNum = 1;
                        // One charge line is written per closed item, without going through the
                        // bill of materials, so the finished item itself enters stock in the
                        // closed quantity.
                        foreach (var item in itemsToClose)
                        {
                            // Leer existencia actual
                            decimal exist_actual = 0m;
                            decimal existU_actual = 0m;

                            var sqlExist = @"
                        SELECT ISNULL(Existen,0), ISNULL(ExUnidad,0) 
                        FROM SAEXIS WITH (NOLOCK)
                        WHERE CodProd = @Code 
                          AND CodUbic = @Warehouse 
                          AND CodSucu = '00000'";
                            // As in the discharge, stock is read before the procedure runs so that
                            // ExistAnt holds the earlier figure. A product with no SAEXIS row in
                            // this warehouse reads 0.
                            using (var cmd = new SqlCommand(sqlExist, conn, tx))
                            {
                                cmd.Parameters.AddWithValue("@Code", item.Code);
                                cmd.Parameters.AddWithValue("@Warehouse", warehouseCode);
                                using (var dr = cmd.ExecuteReader())
                                {
                                    if (dr.Read())
                                    {
                                        exist_actual = dr.GetDecimal(0);
                                        existU_actual = dr.GetDecimal(1);
                                    }
                                }
                            }

                            // Incrementar Existencia
                            var updateInv = @" SET DATEFORMAT YMD;  
                        EXEC TR_ADM_UPDATE_EXISTENCIAS 
                            '00000', @Code, @Warehouse, @Qty, 0, @Fecha";
                            using (var cmd = new SqlCommand(updateInv, conn, tx))
                            {
                                cmd.Parameters.AddWithValue("@Code", item.Code);
                                cmd.Parameters.AddWithValue("@Warehouse", warehouseCode);
                                // A positive quantity adds the finished item to stock, the
                                // opposite sign from the component discharge.
                                cmd.Parameters.AddWithValue("@Qty", item.Quantity);
                                cmd.Parameters.AddWithValue("@Fecha", DateTime.Now);
                                cmd.ExecuteNonQuery();
                            }

                            // Totals
                            decimal lineTotalCost = item.Price * item.Quantity;
                            // A price of 12 with 5 units closed gives 60, which is added to the
                            // charge total.
                            totalCostoCargo += lineTotalCost;

                            var sqlInsertItem = @"SET DATEFORMAT YMD;  
                        INSERT INTO SAITEMOPI 
                            (CodSucu, TipoOpI, NumeroD, NroLinea, FechaE,
                             CodItem, CodUbic, Signo, Descrip1, Cantidad,
                             Costo, Precio, NroUnicoL, TotalItem, ExistAnt, ExistAntU)
                        VALUES 
                            ('00000', 'O', @DocNum, @LineNum, GETDATE(),
                             @Code, @Warehouse, 1, @Descrip, @Qty,
                             @Cost, @Price, 0, @Total, @ExistAnt, @ExistAntU)";
                            using (var cmd = new SqlCommand(sqlInsertItem, conn, tx))
                            {
                                cmd.Parameters.AddWithValue("@DocNum", cargoNum);
                                cmd.Parameters.AddWithValue("@LineNum", cargoLineNum++);
                                cmd.Parameters.AddWithValue("@Code", item.Code);
                                cmd.Parameters.AddWithValue("@Warehouse", warehouseCode);
                                cmd.Parameters.AddWithValue("@Descrip", item.Descrip1 ?? "");
                                cmd.Parameters.AddWithValue("@Qty", item.Quantity);
                                // Costo takes the item's own Cost, while TotalItem is Price times
                                // Quantity rather than Cost times Quantity.
                                cmd.Parameters.AddWithValue("@Cost", item.Cost);
                                cmd.Parameters.AddWithValue("@Price", item.Price);
                                cmd.Parameters.AddWithValue("@Total", lineTotalCost);
                                cmd.Parameters.AddWithValue("@ExistAnt", exist_actual);
                                cmd.Parameters.AddWithValue("@ExistAntU", existU_actual);
                                
                                cmd.ExecuteNonQuery();
                            }
                        }

                        // Actualizar Monto del Cargo
                        var updateCargoMonto = @"
                    UPDATE SAOPEI SET Monto = @Total 
                    WHERE NumeroD = @DocNum AND TipoOpI = 'O' AND CodSucu = '00000'";
                        // The charge header's Monto becomes the sum of its line totals; lines of
                        // 60 and 40 give 100.
                        using (var cmd = new SqlCommand(updateCargoMonto, conn, tx))
                        {
                            cmd.Parameters.AddWithValue("@Total", totalCostoCargo);
                            cmd.Parameters.AddWithValue("@DocNum", cargoNum);
                            cmd.ExecuteNonQuery();
                        }

                        // Incrementar correlativo PrxCargo
                        var updatePrxCargo = @"
                    UPDATE SACORRELSIS 
                    SET VALUEINT = VALUEINT + 1 
                    WHERE FIELDNAME = 'PrxCargo'";
                        using (var cmd = new SqlCommand(updatePrxCargo, conn, tx))
                        {
                            cmd.ExecuteNonQuery();
                        }

                        // One commit covers the order-line updates, both documents, their totals
                        // and both counter increments together.
                        tx.Commit();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // Rollback undoes both counter increments and releases their locks, so the
                        // next closing reads the same numbers again.
                        tx.Rollback();
                        System.Windows.MessageBox.Show("Error al cerrar la orden: " + ex.Message, "Error", System.Windows.MessageBoxButton.OK,
        System.Windows.MessageBoxImage.Error);
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Posts a stock discharge ('P', sign -1). Like CloseOrder, it reads PrxDesc under a lock
        /// held to the commit, stamps that number on the document and increments PrxDesc at the end.
        /// </summary>
        public bool InsertDischarge(Document d, string warehouseCode)
        {
            // Nothing is written until every line passes the stock check, and the check and the
            // posting share one connection and transaction.
            using (var conn = new SqlConnection(_connStr))
            {
                conn.Open();

                using (var tx = conn.BeginTransaction())
                {
                    try
                    {
                        // Validar existencia antes de procesar
                        foreach (var item in d.items)
                        {
                            // Stock is read for the item in the given warehouse and CodSucu
                            // '00000'. A missing row or null value leaves it at 0, so any positive
                            // quantity then fails the check.
                            decimal existActual = 0;
                            var sqlExist = @" SET DATEFORMAT YMD; 
                        SELECT ISNULL(Existen, 0) 
                        FROM SAEXIS WITH (NOLOCK) 
                        WHERE CodProd = @Code 
                          AND CodUbic = @Warehouse 
                          AND CodSucu = '00000'";
                            using (var cmd = new SqlCommand(sqlExist, conn, tx))
                            {
                                cmd.Parameters.AddWithValue("@Code", item.Code);
                                cmd.Parameters.AddWithValue("@Warehouse", warehouseCode);
                                object val = cmd.ExecuteScalar();
                                if (val != null && val != DBNull.Value)
                                    existActual = Convert.ToDecimal(val);
                            }

                            // A line fails only when stock is below the quantity; equal amounts
                            // pass, so stock 5 against quantity 5 is accepted. Stock 3.5 against 5
                            // stops here, with both values shown to two decimals.
                            if (existActual < item.Quantity)
                            {
                                // Nothing has been written yet. Rolling back before the modal
                                // warning releases the transaction while the user reads it, and
                                // the method returns false without reaching the catch.
                                tx.Rollback();
                                System.Windows.MessageBox.Show(
                                    "Existencia insuficiente para '" + item.Code + "' (" + item.Descrip1 + ").\n" +
                                    string.Format("Existencia en depósito {0}: {1:N2}\n", warehouseCode, existActual) +
                                    string.Format("Cantidad a descargar: {0:N2}", item.Quantity),
                                    "Existencia Insuficiente",
                                    System.Windows.MessageBoxButton.OK,
                                    System.Windows.MessageBoxImage.Warning
                                );
                                return false;
                            }
                        }

                        // The number the screen showed may have been taken by another station
                        // since; the one read here, locked to the commit, is the one saved.
                        using (var cmd = new SqlCommand("SELECT TOP 1 ValueInt FROM SACORRELSIS WITH (UPDLOCK, HOLDLOCK) WHERE fieldname = 'PrxDesc'", conn, tx))
                        {
                            // The number set on d.DocumentNumber stays on the caller's object even
                            // if a later step fails and the transaction rolls back. A counter
                            // value of 7 gives "00000007".
                            d.DocumentNumber = Convert.ToInt32(cmd.ExecuteScalar()).ToString("D8");
                        }

                        // Cabecera SAOPEI (TipoOpI = 'P' = Producción/Requisición, Signo = -1)
                        var sqlHeader =
                            @"
                    SET DATEFORMAT YMD; 
                    INSERT INTO SAOPEI 
                        (TipoOpI, NumeroD, Signo, CodSucu, CodUsua, Respon,
                         CodUbic, Monto, FechaE, FechaT)
                    VALUES 
                        ('P', @DocNum, -1, '00000', @User, @Respon,
                         @Warehouse, @Total, GETDATE(), GETDATE())";

                        // Monto is d.Total as supplied by the caller; it is not recomputed from
                        // the lines written below. When d.Descrip is null, Respon gets the fixed
                        // text "Descargo de merma".
                        using (var cmd = new SqlCommand(sqlHeader, conn, tx))
                        {
                            cmd.Parameters.AddWithValue("@DocNum", d.DocumentNumber);
                            cmd.Parameters.AddWithValue("@User", d.UserCode);
                            cmd.Parameters.AddWithValue("@Respon", d.Descrip ?? "Descargo de merma");
                            cmd.Parameters.AddWithValue("@Warehouse", warehouseCode);
                            cmd.Parameters.AddWithValue("@Total", d.Total);
                            cmd.ExecuteNonQuery();
                        }

                        // Ítems SAITEMOPI
                        int lineNum = 1;
                        // Lines are numbered from 1 in the order of d.items.
                        foreach (var item in d.items)
                        {
                            // Leer existenia actual antes
                            decimal exist_actual = 0m;
                            decimal existU_actual = 0m;
                            
                            var sqlExist = @"
                        SELECT ISNULL(Existen,0), ISNULL(ExUnidad,0) 
                        FROM SAEXIS WITH (NOLOCK)
                        WHERE CodProd = @Code 
                          AND CodUbic = @Warehouse 
                          AND CodSucu = '00000'";
                            // Read again, now with ExUnidad as well, just before this line's stock
                            // change, so ExistAnt and ExistAntU hold the stock as it stood before
                            // this line.
                            using (var cmd = new SqlCommand(sqlExist, conn, tx))
                            {
                                cmd.Parameters.AddWithValue("@Code", item.Code);
                                cmd.Parameters.AddWithValue("@Warehouse", warehouseCode);
                                using (var dr = cmd.ExecuteReader())
                                {
                                    if (dr.Read())
                                    {
                                        exist_actual = dr.GetDecimal(0);
                                        existU_actual = dr.GetDecimal(1);
                                    }
                                }
                            }

                            // Actualizar inventario
                            var updateInv = @"SET DATEFORMAT YMD;  
                        EXEC TR_ADM_UPDATE_EXISTENCIAS 
                            '00000', @Code, @Warehouse, @Qty, 0, @Fecha";
                            using (var cmd = new SqlCommand(updateInv, conn, tx))
                            {
                                cmd.Parameters.AddWithValue("@Code", item.Code);
                                cmd.Parameters.AddWithValue("@Warehouse", warehouseCode);
                                // The negative quantity removes the item from stock through the
                                // same procedure CloseOrder uses.
                                cmd.Parameters.AddWithValue("@Qty", -item.Quantity);
                                cmd.Parameters.AddWithValue("@Fecha", DateTime.Now);
                                cmd.ExecuteNonQuery();
                            }

                            // Insertar ítem en SAITEMOPI
                            var sqlItem = @"SET DATEFORMAT YMD;  
                        INSERT INTO SAITEMOPI 
                            (CodSucu, TipoOpI, NumeroD, NroLinea, FechaE,
                             CodItem, CodUbic, Signo, Descrip1, Cantidad,
                             Costo, Precio, NroUnicoL, TotalItem, 
                             ExistAnt, ExistAntU)
                        VALUES 
                            ('00000', 'P', @DocNum, @LineNum, GETDATE(),
                             @Code, @Warehouse, -1, @Descrip, @Qty,
                             @Cost, @Price, 0, @Total, 
                             @ExistAnt, @ExistAntU)";
                            using (var cmd = new SqlCommand(sqlItem, conn, tx))
                            {
                                cmd.Parameters.AddWithValue("@DocNum", d.DocumentNumber);
                                cmd.Parameters.AddWithValue("@LineNum", lineNum++);
                                cmd.Parameters.AddWithValue("@Code", item.Code);
                                cmd.Parameters.AddWithValue("@Warehouse", warehouseCode);
                                cmd.Parameters.AddWithValue("@Descrip", item.Descrip1 ?? "");
                                cmd.Parameters.AddWithValue("@Qty", item.Quantity);
                                cmd.Parameters.AddWithValue("@Cost", item.Cost);
                                cmd.Parameters.AddWithValue("@Price", item.Price);
                                // TotalItem is Price times Quantity, for example 4.5 times 2 gives
                                // 9.
                                cmd.Parameters.AddWithValue("@Total", item.Price * item.Quantity);
                                cmd.Parameters.AddWithValue("@ExistAnt", exist_actual);
                                cmd.Parameters.AddWithValue("@ExistAntU", existU_actual);
                                
                                cmd.ExecuteNonQuery();
                            }
                        }

                        // Actualizar correlativo PrxDesc
                        var updatePrx = @"SET DATEFORMAT YMD;  
                    UPDATE SACORRELSIS 
                    SET VALUEINT = VALUEINT + 1 
                    WHERE FIELDNAME = 'PrxDesc'";
                        // PrxDesc is advanced in the same transaction that locked it, so the
                        // number just used is consumed only if everything commits.
                        using (var cmd = new SqlCommand(updatePrx, conn, tx))
                        {
                            cmd.ExecuteNonQuery();
                        }

                        tx.Commit();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // Any failure after the check, such as an error from the stock procedure,
                        // rolls back the header, the lines and the counter, shows an error box and
                        // returns false.
                        tx.Rollback();
                        System.Windows.MessageBox.Show("Error al insertar descargo: " + ex.Message, "Error", System.Windows.MessageBoxButton.OK,
        System.Windows.MessageBoxImage.Error);
                        return false;
                    }
                }
            }
        }

    }
}
