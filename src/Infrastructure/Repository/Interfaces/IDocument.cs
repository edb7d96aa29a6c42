/*
 * Declares the document repository, where a single document is addressed by the pair of its number
 * and its type string.
 */
using System;
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.Infrastructure.Repository.Interfaces
{
    public interface IDocument
    {
        bool Insert(Document document);
        bool InsertPayment(Document d);
        bool InsertCom(Document document);
        Document FindById(string Number, string Type);
        List<Document> FindAll();
        List<Document> FindAllDocumentWithBalance(string CustomerCode);
        /// <summary>
        /// Filters by a DateTime range, from and to, in addition to the name, as FindPendingOrders
        /// also does.
        /// </summary>
        List<Document> FindByName(string name, DateTime from, DateTime to);
        void Update(Document document);
        void Delete(string Number, string Type);

        List<Document> FindPendingOrders(string name, DateTime from, DateTime to);
        /// <summary>
        /// Takes the original order, the subset of its items to close, a warehouse code and a user
        /// code, and reports success as a bool.
        /// </summary>
        bool CloseOrder(Document originalOrder, List<DocumentItems> itemsToClose, string warehouseCode, string userCode);
        bool InsertDischarge(Document d, string warehouseCode);
        /// <summary>
        /// Takes only a document type string, with no number, so the correlative it advances is
        /// chosen by type alone.
        /// </summary>
        void AdvanceCorrelative(string Type);
        List<Document> FindSales(string name);
    }
}
