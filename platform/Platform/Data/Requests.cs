/*
 * Carries caller identity, transaction, filter, sort and paging into Repository, and manages a
 * database transaction for each request. BeginTransaction either joins the transaction already on
 * the request or starts a new one for the tenant. The returned RequestTransaction rolls back on
 * dispose only if it started the transaction. So a using block that calls CommitTransaction first
 * leaves nothing to roll back.
 */
namespace Ellano.Platform.Data
{
    using System;
    using System.Data;
    using Ellano.Data.Expressions;
    using Ellano.Data.Sorting;
    using Ellano.Security.Principal;

    public class BaseRequest
    {
        public AppIdentity Identity { get; set; }

        /// <summary>
        /// Kept out of JSON so a serialized request never carries a live transaction object.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public IDbTransaction Transaction { get; set; }
    }

    public class SelectRequest : BaseRequest
    {
        private Exp filter;

        public SelectRequest()
        {
        }

        public SelectRequest(IDbTransaction transaction)
        {
            Transaction = transaction;
        }

        public SortList Sort { get; private set; }
        public int Offset { get; private set; }
        public int MaxResults { get; private set; }

        /// <summary>
        /// Called with no argument it reads the filter; called with an argument it replaces it.
        /// Null means no where clause.
        /// </summary>
        public Exp Filter()
        {
            return filter;
        }

        public void Filter(Exp exp)
        {
            filter = exp;
        }

        public void SetPaging(int offset, int maxResults)
        {
            Offset = offset;
            MaxResults = maxResults;
        }

        public void SortBy(SortList sortList)
        {
            Sort = sortList;
        }

        public static SelectRequest FromRequest(BaseRequest request)
        {
            return new SelectRequest(request.Transaction) { Identity = request.Identity };
        }
    }

    public class ActionRequest : BaseRequest
    {
        public static ActionRequest FromRequest(BaseRequest request)
        {
            return new ActionRequest { Identity = request.Identity, Transaction = request.Transaction };
        }

        public RequestTransaction BeginTransaction()
        {
            // A transaction whose connection is gone counts as no transaction, so a new one is
            // started.
            if (Transaction != null && Transaction.Connection != null)
                return new RequestTransaction(this, false);
            Transaction = Repository.DbContext.BeginTransaction(Identity.TenantId.ToString());
            return new RequestTransaction(this, true);
        }

        public void CommitTransaction(bool closeConnection = true)
        {
            if (Transaction == null || Transaction.Connection == null)
                return;
            var connection = Transaction.Connection;
            Transaction.Commit();
            // Passing false keeps the connection open for more work.
            if (closeConnection)
                connection.Close();
            Transaction = null;
        }

        public void RollbackTransaction()
        {
            if (Transaction == null || Transaction.Connection == null)
                return;
            var connection = Transaction.Connection;
            Transaction.Rollback();
            connection.Close();
            Transaction = null;
        }
    }

    public class RequestTransaction : IDisposable
    {
        private readonly ActionRequest request;

        public RequestTransaction(ActionRequest request, bool startedLocal)
        {
            this.request = request;
            StartedLocal = startedLocal;
        }

        public bool StartedLocal { get; private set; }

        public void Dispose()
        {
            // After a commit, Transaction is null, so this rollback returns without doing
            // anything.
            if (StartedLocal)
                request.RollbackTransaction();
        }
    }
}
