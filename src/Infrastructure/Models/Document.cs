/*
 * Holds a document header, its money totals and its lines as plain properties. The full
 * constructor copies every argument and stamps the creation time. The parameterless one leaves
 * everything for the caller to fill.
 */
using System.Collections.Generic;

namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Documento (orden, cargo, descargo o venta) con sus líneas.
    /// </summary>
    public class Document
    {
        public string DocumentNumber { get; set; }
        public string Type { get; set; }
        public string Descrip { get; set; }
        public string Notes { get; set; }
        public string CustomerCode { get; set; }
        public string SellerCode { get; set; }
        public string WarehouseCode { get; set; }
        public decimal Total { get; set; }
        public decimal TaxBase { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal Exempt { get; set; }
        public decimal Cash { get; set; }
        public decimal Credit { get; set; }
        public decimal Balance { get; set; }
        public decimal Factor { get; set; }
        public System.DateTime date { get; set; }
        public System.DateTime ExpirationDate { get; set; }
        public string UserCode { get; set; }
        /// <summary>
        /// Starts as an empty list, so a document built with the parameterless constructor can take
        /// lines at once. The full constructor replaces it with whatever list it receives,
        /// including null.
        /// </summary>
        public List<DocumentItems> items { get; set; } = new List<DocumentItems>();

        public Document() { }

        public Document(string documentNumber, string type, string descrip, string notes, string customerCode, string sellerCode,
            string warehouseCode, decimal total, decimal taxBase, decimal taxAmount, decimal exempt, decimal cash, decimal credit,
            decimal balance, decimal factor, List<DocumentItems> items, string userCode)
        {
            DocumentNumber = documentNumber;
            Type = type;
            Descrip = descrip;
            Notes = notes;
            CustomerCode = customerCode;
            SellerCode = sellerCode;
            WarehouseCode = warehouseCode;
            Total = total;
            TaxBase = taxBase;
            TaxAmount = taxAmount;
            Exempt = exempt;
            Cash = cash;
            Credit = credit;
            Balance = balance;
            Factor = factor;
            // "this" is required because the parameter items hides the property of the same name.
            this.items = items;
            UserCode = userCode;
            // date is set to the moment of construction. ExpirationDate is not set and stays
            // DateTime.MinValue.
            date = System.DateTime.Now;
        }
    }
}
