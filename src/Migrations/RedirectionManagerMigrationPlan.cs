using Umbraco.Cms.Core.Packaging;

namespace RedirectionManager.Core.Migrations
{
    /// <summary>
    /// The package's migrations, in the order they run.
    /// </summary>
    public class RedirectionManagerMigrationPlan : PackageMigrationPlan
    {
        /// <inheritdoc />
        public RedirectionManagerMigrationPlan()
            : base("RedirectionManager")
        {
        }

        /// <inheritdoc />
        protected override void DefinePlan()
        {
            To<AddRedirectTable>("redirectionmanager-add-redirect-table");
            To<AddIgnoreQueryStringsColumn>("redirectionmanager-add-ignore-query");

            // This step reads through the Redirect model, which maps ignoreQuery, so it comes after that column.
            To<AddPriorityColumnColumn>("redirectionmanager-add-priority");
            To<UpdateSourceDestinationRedirectLength>("redirectionmanager-widen-source-destination");
        }
    }
}
