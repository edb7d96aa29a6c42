/*
 * Exposes document operations to callers by passing each one, arguments unchanged, to the
 * IDocument repository given at construction, so every result and exception comes from the layers
 * below.
 */
using System;
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Repository.Interfaces;

namespace Ralvenor.Infrastructure.Services
{
    /// <summary>
    /// Passes document calls to the repository.
    /// </summary>
    public class DocumentService
    {
        /// <summary>
        /// Only part of IDocument is reachable through this service: payment inserts, listing all
        /// documents, balances, deletes and updates have no method here.
        /// </summary>
        private readonly IDocument _repo;

        public DocumentService(IDocument repo)
        {
            _repo = repo;
        }

        /// <summary>
        /// AddDocument and AddDocumentCom map to Insert and InsertCom and return the repository's
        /// bool unchanged.
        /// </summary>
        public bool AddDocument(Document document)
        {
            return _repo.Insert(document);
        }

        public bool AddDocumentCom(Document document)
        {
            return _repo.InsertCom(document);
        }

        public void AdvanceCorrelative(string type)
        {
            _repo.AdvanceCorrelative(type);
        }

        public List<Document> GetSales(string name)
        {
            return _repo.FindSales(name);
        }

        public Document GetDocumentById(string number, string type)
        {
            return _repo.FindById(number, type);
        }

        public List<Document> GetDocumentsByName(string name, DateTime from, DateTime to)
        {
            return _repo.FindByName(name, from, to);
        }

        public List<Document> FindPendingOrders(string name, DateTime from, DateTime to)
        {
            return _repo.FindPendingOrders(name, from, to);
        }

        public bool CloseOrder(Document originalOrder, List<DocumentItems> itemsToClose, string warehouseCode, string userCode)
        {
            // The warehouse code and user code travel with the order and its items in one call,
            // and the bool result is returned as is.
            return _repo.CloseOrder(originalOrder, itemsToClose, warehouseCode, userCode);
        }

        public bool InsertDischarge(Document document, string warehouseCode)
        {
            return _repo.InsertDischarge(document, warehouseCode);
        }
    }
}
