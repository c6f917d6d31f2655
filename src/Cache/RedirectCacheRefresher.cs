using System;
using Umbraco.Cms.Core.Cache;

namespace RedirectionManager.Core.Cache
{
    /// <summary>
    /// Clears the cached rule list on each server when the rules change.
    /// </summary>
    public class RedirectCacheRefresher : ICacheRefresher
    {
        private readonly AppCaches _appCaches;

        /// <inheritdoc />
        public RedirectCacheRefresher(AppCaches appCaches)
        {
            _appCaches = appCaches;
        }

        /// <inheritdoc />
        public Guid RefresherUniqueId => Guid.Parse("93552f6b-ddc9-42d8-8490-6b642a6e5598");

        /// <inheritdoc />
        public string Name => "Redirection Manager Cache Refresher";

        /// <inheritdoc />
        public void RefreshAll() => _appCaches.RuntimeCache.Clear("RedirectionManager.AllRedirects");

        /// <inheritdoc />
        public void Refresh(int id) => RefreshAll();

        /// <inheritdoc />
        public void Refresh(Guid id) => RefreshAll();

        /// <inheritdoc />
        public void Remove(int id) => RefreshAll();
    }
}
