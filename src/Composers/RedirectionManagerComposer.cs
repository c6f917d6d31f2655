using Microsoft.Extensions.DependencyInjection;
using Umbraco.Cms.Core.Composing;
using Umbraco.Cms.Core.DependencyInjection;
using RedirectionManager.Core.Sections;
using RedirectionManager.Core.Services;

namespace RedirectionManager.Core.Composers
{
    /// <summary>
    /// Adds the Redirection Manager section to the back office and registers the redirect service.
    /// </summary>
    public class RedirectionManagerComposer : IComposer
    {
        /// <inheritdoc />
        public void Compose(IUmbracoBuilder builder)
        {
            builder.AddSection<RedirectionManagerSection>();
            builder.Services.AddTransient<IRedirectService, RedirectService>();
        }
    }
}
