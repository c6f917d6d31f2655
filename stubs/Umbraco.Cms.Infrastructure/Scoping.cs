// Stand-in for part of Umbraco.Cms.Infrastructure 13 (scoping), which the registry does not serve:
// a scope is one connection with a transaction, committed on Dispose after Complete() and rolled
// back otherwise.
using System;
using Umbraco.Cms.Infrastructure.Persistence;

namespace Umbraco.Cms.Infrastructure.Scoping
{
    public interface IScopeProvider
    {
        IScope CreateScope();
    }

    public interface IScope : IDisposable
    {
        IUmbracoDatabase Database { get; }

        ISqlContext SqlContext { get; }

        void Complete();
    }

    public class ScopeProvider : IScopeProvider
    {
        private readonly string _connectionString;

        public ScopeProvider(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Each call opens its own connection and transaction, with no ambient scope, unlike
        /// Umbraco, where a scope created inside another joins the outer transaction.
        /// </summary>
        public IScope CreateScope() => new Scope(new UmbracoDatabase(_connectionString));

        private sealed class Scope : IScope
        {
            private bool _completed;

            public Scope(UmbracoDatabase database)
            {
                Database = database;
                database.BeginTransaction();
            }

            public IUmbracoDatabase Database { get; }

            public ISqlContext SqlContext { get; } = new SqlContext();

            public void Complete() => _completed = true;

            public void Dispose()
            {
                if (_completed)
                {
                    Database.CompleteTransaction();
                }
                else
                {
                    Database.AbortTransaction();
                }

                Database.Dispose();
            }
        }
    }
}
