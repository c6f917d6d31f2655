/*
 * Provides paging, searching, single lookup and write operations over the redirect table. List
 * reads go through GetAll, which keeps the whole table in the runtime cache under one key.
 * GetByPage and SearchByPage sort and slice that in-memory list rather than querying the database.
 * GetItem skips the cache and reads one row directly. Insert, Update and both Delete overloads
 * write inside a completed scope, then request a distributed cache refresh under a fixed refresher
 * id once the scope has closed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using NPoco;
using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Cache;
using Umbraco.Cms.Core.Events;
using Umbraco.Cms.Infrastructure.Persistence;
using Umbraco.Cms.Infrastructure.Scoping;
using Umbraco.Extensions;
using RedirectionManager.Core.Models;

namespace RedirectionManager.Core.Services
{
    /// <inheritdoc cref="IRedirectService" />
    public class RedirectService : IRedirectService
    {
        private readonly IScopeProvider _scopeProvider;
        /// <summary>
        /// Runtime cache that GetAll uses to hold the complete redirect list.
        /// </summary>
        private readonly IAppPolicyCache _runtimeCache;
        /// <summary>
        /// Used by every write method to ask all servers to refresh after a change.
        /// </summary>
        private readonly DistributedCache _distributedCache;
        /// <summary>
        /// Passed as the lifetime of the cached list: 0 hours, 0 minutes and 3600 seconds, which is
        /// one hour.
        /// </summary>
        private TimeSpan cacheTimeout = new(0, 0, 3600);

        /// <inheritdoc />
        public RedirectService(IScopeProvider scopeProvider, AppCaches appCaches, DistributedCache distributedCache)
        {
            _scopeProvider = scopeProvider;
            _runtimeCache = appCaches.RuntimeCache;
            _distributedCache = distributedCache;
        }

        /// <inheritdoc />
        public PagedResults GetByPage(int pageNumber, int setSize = 10, string orderField = "priority", string orderDirection = "asc")
        {
            // The offset comes from a one-based page number. For example, page 3 with setSize 10
            // gives (3 - 1) * 10 = 20, so records 21 to 30 are returned. A page of 0 or below
            // would give a negative offset, so it is clamped to 0 and the first page is returned,
            // while CurrentPage still reports the number that was passed in.
            var offsetValue = (pageNumber - 1) * setSize;
            if (pageNumber < 1)
            {
                offsetValue = 0;
            }

            // Create a new instance of the PagedResults object
            var results = new PagedResults();

            IEnumerable<Redirect> allResults = GetAll();

            Direction direction = Direction.Ascending;
            // Any value other than exactly "desc" sorts ascending, and that includes "DESC".
            if (orderDirection == "desc")
            {
                direction = Direction.Descending;
            }

            // If orderField matches none of these names, the list keeps the order GetAll returned
            // it in.
            if (orderField == "name")
            {
                allResults = allResults.OrderBy(r => r.Name, direction);
            }
            else if (orderField == "redirectType")
            {
                allResults = allResults.OrderBy(r => r.RedirectType, direction);
            }
            else if (orderField == "source")
            {
                allResults = allResults.OrderBy(r => r.Source, direction);
            }
            else if (orderField == "destination")
            {
                allResults = allResults.OrderBy(r => r.Destination, direction);
            }
            else if (orderField == "priority")
            {
                allResults = allResults.OrderBy(r => r.Priority, direction);
            }

            // Materialising the list here means the sort runs once, instead of again for each of
            // the Count and Skip passes below.
            allResults = allResults.ToList();

            // Populate the PagedResults object with the relevant results
            results.CurrentPage = pageNumber;
            results.SetSize = setSize;
            // This counts every redirect, not just the current page, so callers can work out how
            // many pages exist.
            results.TotalRecords = allResults.Count();
            // A page beyond the end produces an empty sequence rather than an error.
            results.Records = allResults.Skip(offsetValue).Take(setSize);

            return results;
        }

        /// <inheritdoc />
        public PagedResults SearchByPage(string searchTerms, int pageNumber, int setSize = 10, string orderField = "name", string orderDirection = "asc")
        {
            var offsetValue = (pageNumber - 1) * setSize;
            if (pageNumber < 1)
            {
                offsetValue = 0;
            }

            // Create a new instance of the PagedResults object
            var results = new PagedResults();

            // A match is a case-insensitive substring test against name, source or destination. A
            // null field counts as no match because of the == true comparison. Redirect type is
            // not searched.
            var searchResults = GetAll().Where(redirect =>
                redirect.Name?.InvariantContains(searchTerms) == true
                || redirect.Source?.InvariantContains(searchTerms) == true
                || redirect.Destination?.InvariantContains(searchTerms) == true).ToList();

            Direction direction = Direction.Ascending;
            if (orderDirection == "desc")
            {
                direction = Direction.Descending;
            }

            if (orderField == "name")
            {
                searchResults = searchResults.OrderBy(r => r.Name, direction).ToList();
            }
            else if (orderField == "redirectType")
            {
                searchResults = searchResults.OrderBy(r => r.RedirectType, direction).ToList();
            }
            else if (orderField == "source")
            {
                searchResults = searchResults.OrderBy(r => r.Source, direction).ToList();
            }
            else if (orderField == "destination")
            {
                searchResults = searchResults.OrderBy(r => r.Destination, direction).ToList();
            }
            else if (orderField == "priority")
            {
                searchResults = searchResults.OrderBy(r => r.Priority, direction).ToList();
            }

            results.CurrentPage = pageNumber;
            results.SetSize = setSize;
            // This is the number of matches, not the size of the table.
            results.TotalRecords = searchResults.Count();
            results.Records = searchResults.Skip(offsetValue).Take(setSize);

            return results;
        }

        /// <inheritdoc />
        public List<Redirect> GetAll()
        {
            try
            {
                // All rules are cached under one key for an hour. Insert, Update and both Deletes
                // refresh it through the distributed cache so every server reloads from the table.
                return _runtimeCache.GetCacheItem("RedirectionManager.AllRedirects", () =>
                {
                    // The factory runs only when the cache key is missing or has expired. It opens
                    // its own scope and fetches every row.
                    using (var scope = _scopeProvider.CreateScope())
                    {
                        IUmbracoDatabase database = scope.Database;
                        Sql<ISqlContext> sql = scope.SqlContext.Sql().Select<Redirect>();

                        // Call the From method to construct the FROM clause using the "redirectManagerRedirects" table name
                        sql = sql.From<Redirect>();
                        // Completing the scope before Fetch still leaves the query inside it,
                        // because the using block disposes the scope only after the return value
                        // has been produced.
                        scope.Complete();

                        // Execute the query and return the results
                        return database
                            .Fetch<Redirect>(sql);
                    }
                }, cacheTimeout) ?? new List<Redirect>();
            }
            catch (Exception)
            {
                // Any failure, whether in the cache or in the query, yields an empty list. Callers
                // therefore see no redirects instead of an exception, and the paging methods
                // report TotalRecords as 0.
                return new List<Redirect>();
            }
        }

        /// <inheritdoc />
        public Redirect? GetItem(int redirectId)
        {
            // Reads straight from the table rather than the cached list, and returns null when no
            // row has this id.
            using (var scope = _scopeProvider.CreateScope())
            {
                IUmbracoDatabase database = scope.Database;
                Sql<ISqlContext> sql = scope.SqlContext.Sql().Select<Redirect>();

                // Call the From method to construct the FROM clause using the "redirectManagerRedirects" table name
                sql = sql.From<Redirect>().Where<Redirect>(r => r.Id == redirectId);
                scope.Complete();

                return database.Fetch<Redirect>(sql).FirstOrDefault();
            }
        }

        /// <inheritdoc />
        public Redirect Insert(Redirect record)
        {
            using (var scope = _scopeProvider.CreateScope())
            {
                // The same record object that was inserted is returned to the caller.
                scope.Database.Insert(record);
                scope.Complete();
            }

            // The refresh is requested only after the scope has been completed and disposed, so
            // other servers reload once the write has finished.
            _distributedCache.RefreshAll(Guid.Parse("93552f6b-ddc9-42d8-8490-6b642a6e5598"));

            return record;
        }

        /// <inheritdoc />
        public Redirect Update(int redirectId, Redirect record)
        {
            using (var scope = _scopeProvider.CreateScope())
            {
                // The row updated is the one whose key is redirectId, not necessarily record.Id.
                // All mapped columns of the record overwrite the stored values, priority included.
                scope.Database.Update(record, redirectId);
                scope.Complete();
            }

            _distributedCache.RefreshAll(Guid.Parse("93552f6b-ddc9-42d8-8490-6b642a6e5598"));

            return record;
        }

        /// <inheritdoc />
        public void Delete(int recordId)
        {
            using (var scope = _scopeProvider.CreateScope())
            {
                scope.Database.Delete<Redirect>(recordId);
                scope.Complete();
            }

            _distributedCache.RefreshAll(Guid.Parse("93552f6b-ddc9-42d8-8490-6b642a6e5598"));
        }

        /// <inheritdoc />
        public void Delete(int[] ids)
        {
            using (var scope = _scopeProvider.CreateScope())
            {
                IUmbracoDatabase database = scope.Database;
                // All ids are deleted within one scope and are committed together when Complete
                // runs. An empty array deletes nothing but still triggers the refresh below.
                foreach (var id in ids)
                {
                    database.Delete<Redirect>(id);
                }

                scope.Complete();
            }

            // A single refresh covers the whole batch, rather than one refresh per deleted id.
            _distributedCache.RefreshAll(Guid.Parse("93552f6b-ddc9-42d8-8490-6b642a6e5598"));
        }
    }
}
