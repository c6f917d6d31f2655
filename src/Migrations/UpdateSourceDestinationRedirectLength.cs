/*
 * Widens the source and destination columns of redirectManagerRedirects to nullable strings of up
 * to 4000 characters. When the table does not exist it only logs and skips.
 */
using Microsoft.Extensions.Logging;
using Umbraco.Cms.Infrastructure.Migrations;

namespace RedirectionManager.Core.Migrations
{
    /// <summary>
    /// The class that updates the source and destination definition.
    /// </summary>
    public class UpdateSourceDestinationRedirectLength : MigrationBase
    {
        /// <inheritdoc />
        public UpdateSourceDestinationRedirectLength(IMigrationContext context)
            : base(context)
        {
        }

        /// <inheritdoc />
        protected override void Migrate()
        {
            Logger.LogDebug("Running migration {MigrationStep}", "Update Source and Destination Redirect Length");

            if (TableExists("redirectManagerRedirects"))
            {
                // There is no column check here, so a rerun simply applies the same definition
                // again. Each column is altered in its own statement.
                Alter.Table("redirectManagerRedirects")
                    .AlterColumn("source")
                    .AsString(4000)
                    .Nullable()
                    .Do();

                // Destination gets the same length and nullability as source, so both keep the
                // same size limit.
                Alter.Table("redirectManagerRedirects")
                    .AlterColumn("destination")
                    .AsString(4000)
                    .Nullable()
                    .Do();
            }
            else
            {
                Logger.LogDebug("The database table {DbTable} does not exist, skipping", "redirectManagerRedirects");
            }
        }
    }
}
