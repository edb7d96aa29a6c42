/*
 * Implements IDocument by forwarding each document call, arguments unchanged, to the IDocumentsDao
 * given at construction, so return values, including the bool results of inserts and CloseOrder,
 * come straight from the DAO.
 */
using System;
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Interfaces;
using Ralvenor.Infrastructure.Repository.Interfaces;

namespace Ralvenor.Infrastructure.Repository.Implementation
{
    public class DocumentRepository : IDocument
    {
        private readonly IDocumentsDao _dao;

        public DocumentRepository(IDocumentsDao dao) { _dao = dao; }
        public bool Insert(Document document) => _dao.Insert(document);
        public bool InsertPayment(Document d) => _dao.InsertPayment(d);
        public bool InsertCom(Document document) => _dao.InsertCom(document);
        public Document FindById(string Number, string Type) => _dao.FindById(Number, Type);
        public List<Document> FindAll() => _dao.FindAll();
        public List<Document> FindAllDocumentWithBalance(string CustomerCode) => _dao.FindAllDocumentWithBalance(CustomerCode);
        public List<Document> FindByName(string name, DateTime from, DateTime to) => _dao.FindByName(name, from, to);
        /// <summary>
        /// Update is the one member with no DAO counterpart: IDocumentsDao declares no update, so
        /// this always throws NotSupportedException and never reaches the store.
        /// </summary>
        public void Update(Document document) => throw new NotSupportedException("DocumentDao no actualiza documentos.");
        public void Delete(string Number, string Type) => _dao.Delete(Number, Type);
        public List<Document> FindPendingOrders(string name, DateTime from, DateTime to) => _dao.FindPendingOrders(name, from, to);
        /// <summary>
        /// The original order, the items to close, the warehouse code and the user code go through
        /// together as one call; any checks on them happen in the DAO.
        /// </summary>
        public bool CloseOrder(Document originalOrder, List<DocumentItems> itemsToClose, string warehouseCode, string userCode) => _dao.CloseOrder(originalOrder, itemsToClose, warehouseCode, userCode);
        public bool InsertDischarge(Document d, string warehouseCode) => _dao.InsertDischarge(d, warehouseCode);
        public void AdvanceCorrelative(string Type) => _dao.AdvanceCorrelative(Type);
        public List<Document> FindSales(string name) => _dao.FindSales(name);
    }
}
