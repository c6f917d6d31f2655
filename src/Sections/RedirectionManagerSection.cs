using Umbraco.Cms.Core.Sections;

namespace RedirectionManager.Core.Sections
{
    /// <summary>
    /// Section for the redirect dashboard.
    /// </summary>
    /// <seealso cref="Umbraco.Cms.Core.Sections.ISection" />
    public class RedirectionManagerSection : ISection
    {
        /// <inheritdoc />
        public string Alias => "redirectionManager";

        /// <inheritdoc />
        public string Name => "Redirection Manager";
    }
}
