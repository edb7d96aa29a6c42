/*
 * Declares the data operations on documents, each identified by a number together with a type,
 * that DocumentRepository forwards to.
 */
using System;
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.Infrastructure.Persistence.Interfaces
{
    /// <summary>
    /// Document data-access contract; documents are keyed by number and type.
    /// </summary>
    public interface IDocumentsDao
    {
        /// <summary>
        /// The insert methods, CloseOrder and InsertDischarge report their outcome as a bool;
        /// Delete and AdvanceCorrelative return nothing.
        /// </summary>
        bool Insert(Document document);
        bool InsertPayment(Document d);
        bool InsertCom(Document document);
        Document FindById(string Number, string Type);
        List<Document> FindAll();
        List<Document> FindAllDocumentWithBalance(string CustomerCode);
        /// <summary>
        /// FindByName and FindPendingOrders take a text filter plus a from/to date range.
        /// </summary>
        List<Document> FindByName(string name, DateTime from, DateTime to);
        void Delete(string Number, string Type);
        List<Document> FindPendingOrders(string name, DateTime from, DateTime to);
        bool CloseOrder(Document originalOrder, List<DocumentItems> itemsToClose, string warehouseCode, string userCode);
        bool InsertDischarge(Document d, string warehouseCode);
        void AdvanceCorrelative(string Type);
        List<Document> FindSales(string name);
    }
}
