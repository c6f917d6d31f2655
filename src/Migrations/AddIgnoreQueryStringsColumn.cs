/*
 * Adds a nullable boolean ignoreQuery column to the redirectManagerRedirects table. If the table
 * is missing it does nothing. If the column is already there it only logs, so running the step
 * again leaves the schema unchanged.
 */
using Microsoft.Extensions.Logging;
using Umbraco.Cms.Infrastructure.Migrations;

namespace RedirectionManager.Core.Migrations
{
    /// <summary>
    /// The add redirect ignore query string column migration.
    /// </summary>
    public class AddIgnoreQueryStringsColumn : MigrationBase
    {
        /// <inheritdoc />
        public AddIgnoreQueryStringsColumn(IMigrationContext context)
            : base(context)
        {
        }

        /// <inheritdoc />
        protected override void Migrate()
        {
            Logger.LogDebug("Running migration {MigrationStep}", nameof(AddIgnoreQueryStringsColumn));

            if (TableExists("redirectManagerRedirects"))
            {
                Logger.LogDebug("Running migration {MigrationStep}", "Column deployBlocked being added to the Site Table");

                // This existence check keeps the step repeatable, because creating a column that
                // already exists would make the database raise an error and stop the migration.
                if (ColumnExists("redirectManagerRedirects", "ignoreQuery") == false)
                {
                    // Making the column nullable lets it be added to a table that already holds
                    // rows, without supplying a default value for them.
                    Create
                        .Column("ignoreQuery")
                        .OnTable("redirectManagerRedirects")
                        .AsBoolean()
                        .Nullable()
                        .Do();
                }
                else
                {
                    Logger.LogDebug("The column ignoreQuery in the table {DbTable} already exists, skipping", "redirectManagerRedirects");
                }
            }
        }
    }
}
