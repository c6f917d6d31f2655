/*
 * Adds a nullable integer priority column to redirectManagerRedirects and then sets every existing
 * redirect's priority to 9999 in the same run. The backfill happens only when the column is newly
 * created. If the table is missing nothing happens, and if the column already exists the step just
 * logs and skips, so a rerun never overwrites priorities that were set later.
 */
using System;
using Microsoft.Extensions.Logging;
using NPoco;
using RedirectionManager.Core.Models;
using Umbraco.Cms.Infrastructure.Migrations;
using Umbraco.Cms.Infrastructure.Persistence;
using Umbraco.Cms.Infrastructure.Scoping;
using Umbraco.Extensions;

namespace RedirectionManager.Core.Migrations
{
    /// <summary>
    /// The migration to update the redirect DB with a default prioity.
    /// </summary>
    public class AddPriorityColumnColumn : MigrationBase
    {
        /// <summary>
        /// Opens the database scope used to read and rewrite the existing rows once the new column
        /// is in place.
        /// </summary>
        private readonly IScopeProvider _scopeProvider;

        /// <inheritdoc />
        public AddPriorityColumnColumn(IMigrationContext context, IScopeProvider scopeProvider)
            : base(context)
        {
            _scopeProvider = scopeProvider;
        }

        /// <inheritdoc />
        protected override void Migrate()
        {
            Logger.LogDebug("Running migration {MigrationStep}", "AddPriorityColumn");

            if (TableExists("redirectManagerRedirects"))
            {
                Logger.LogDebug("Running migration {MigrationStep}", "Column priority being added to the Site Table");

                if (ColumnExists("redirectManagerRedirects", "priority") == false)
                {
                    Create
                    .Column("priority")
                    .OnTable("redirectManagerRedirects")
                    .AsInt32()
                    .Nullable()
                    .Do();

                    // The column has to be created before this query runs. The Redirect model maps
                    // a priority column and Select<Redirect>() lists the mapped columns, so the
                    // query would otherwise name a column that does not exist.
                    using (var scope = _scopeProvider.CreateScope())
                    {
                        Sql<ISqlContext> sql = scope.SqlContext.Sql().Select<Redirect>();

                        // Call the From method to construct the FROM clause using the "redirectManagerRedirects" table name
                        sql = sql.From<Redirect>();

                        // Execute the query
                        IUmbracoDatabase? database = scope.Database;
                        var allRedirects = database.Fetch<Redirect>(sql);

                        // Each row is written back on its own, one update per redirect, so the
                        // cost grows with the size of the table. An empty table produces no
                        // updates.
                        foreach (Redirect redirect in allRedirects)
                        {
                            redirect.Priority = 9999;
                            database.Update(redirect);
                        }

                        // Without Complete the scope is rolled back when it is disposed, and the
                        // 9999 values written above would be lost.
                        scope.Complete();
                    }
                }
                else
                {
                    Logger.LogDebug("The column priority in the table {DbTable} already exists, skipping", "redirectManagerRedirects");
                }
            }
        }
    }
}
