/*
 * Integration tests that boot the package against the PostgreSQL database named by
 * StandInHost.ConnectionString and drive IRedirectService from end to end. Each test calls Start,
 * directly or through Service, which by default drops the rules table so the package migrations
 * rebuild it empty, then seeds rules through the service. Sql and Query open their own connections
 * and go around the service, so they can check the schema, plant old-style rows or change rows
 * behind the cache. Each Start builds a new provider over a new DictionaryAppCache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using RedirectionManager.Core.Migrations;
using RedirectionManager.Core.Models;
using RedirectionManager.Core.Services;
using Umbraco.Cms.Core.Sections;
using Umbraco.Cms.Infrastructure;
using Umbraco.Cms.Infrastructure.Migrations;
using Umbraco.Cms.Infrastructure.Persistence;
using Xunit;

namespace RedirectionManager.Core.Tests
{
    // The tests share one database, so they sit in one class and run one at a time, each from a dropped table.
    public class RedirectServiceTests
    {
        [Fact]
        public void Start_RegistersSectionAndService_AndInsertShowsInGetAllAtOnce()
        {
            var provider = Start();
            Assert.Contains(provider.GetRequiredService<SectionCollection>(), s => s.Alias == "redirectionManager");
            var service = provider.GetRequiredService<IRedirectService>();
            // The table was just rebuilt, so nothing comes back, and this read also fills the
            // cache.
            Assert.Empty(service.GetAll());

            // Insert refreshes the cached rules, so the next GetAll sees the rule although an
            // empty list was cached a moment before.
            service.Insert(Rule("Old"));

            Assert.Equal("Old", Assert.Single(service.GetAll()).Name);
        }

        [Fact]
        public void Install_CreatesEightColumns_AndSourceAndDestinationHold4000Characters()
        {
            var service = Service();
            // The table's name is stored with its mixed case, as the quoted names in this file
            // show, so it is matched here with that exact case.
            var columns = Query<string>("SELECT column_name FROM information_schema.columns WHERE table_name = 'redirectManagerRedirects'");
            var expected = new[] { "id", "name", "redirectType", "source", "sourceFormat", "destination", "ignoreQuery", "priority" };
            Assert.Equal(expected.OrderBy(c => c), columns.OrderBy(c => c));

            // One slash plus 3999 letters gives 4000 characters, exactly the widened length, so
            // reading it back whole shows nothing was cut.
            var longUrl = "/" + new string('a', 3999);
            var rule = service.Insert(Rule("Long", longUrl, longUrl));

            Assert.Equal(longUrl, service.GetItem(rule.Id)!.Destination);
            Assert.Equal(longUrl, service.GetItem(rule.Id)!.Source);
        }

        [Fact]
        public void Upgrade_GivesOldRowsTheNewColumnsOnce()
        {
            // Builds the table as only the first migration leaves it, then plants two rows with no
            // priority or ignoreQuery to fill, as an older install would hold.
            Sql("DROP TABLE IF EXISTS \"redirectManagerRedirects\"");
            using (var database = new UmbracoDatabase(StandInHost.ConnectionString))
            {
                new AddRedirectTable(new MigrationContext(database, NullLogger.Instance)).Run();
            }

            Sql("INSERT INTO \"redirectManagerRedirects\" (\"name\", \"source\", \"destination\") VALUES ('A', '/a', '/x'), ('B', '/b', '/y')");

            // Start runs every step again, the table step included, so the rows survive only if
            // that step leaves an existing table alone, and the later steps must give them
            // priority 9999 and ignoreQuery false.
            Start(dropTable: false);
            Assert.Equal(2, Query<long>("SELECT COUNT(*) FROM \"redirectManagerRedirects\" WHERE \"priority\" = 9999 AND \"ignoreQuery\" = false").Single());
            Assert.Equal(2, Query<long>("SELECT COUNT(*) FROM information_schema.columns WHERE table_name = 'redirectManagerRedirects' AND character_maximum_length = 4000").Single());

            Sql("UPDATE \"redirectManagerRedirects\" SET \"priority\" = 5, \"ignoreQuery\" = true WHERE \"name\" = 'A'");
            // concat_ws joins each row into one space-separated string, so a whole row compares as
            // one value.
            const string ReadRows = "SELECT concat_ws(' ', \"id\", \"name\", \"source\", \"destination\", \"ignoreQuery\", \"priority\") FROM \"redirectManagerRedirects\" ORDER BY \"id\"";
            var rows = Query<string>(ReadRows);
            // A second run over upgraded rows must leave the values set above, 5 and true, as they
            // are.
            Start(dropTable: false);

            Assert.Equal(rows, Query<string>(ReadRows));
        }

        [Fact]
        public void GetByPage_SortsThenPages_WithTheTotal()
        {
            var service = Service("B", "E", "A", "D", "C");

            // Sorted by name descending the rules are E, D, C, B, A; page 2 of size 2 skips two
            // and takes C, B, while the total still counts all 5.
            var page = service.GetByPage(2, 2, "name", "desc");

            Assert.Equal(new[] { "C", "B" }, page.Records!.Select(r => r.Name));
            Assert.Equal(5, page.TotalRecords);
        }

        [Fact]
        public void SearchByPage_MatchesNameSourceOrDestinationInAnyCase_WithTheTotalOfMatches()
        {
            var service = Service();
            service.Insert(Rule("Summer SALE"));
            service.Insert(Rule("Old shop", "/Sale/old"));
            service.Insert(Rule("Outlet", "/outlet", "/new-sAle"));
            service.Insert(Rule("Contact", "/contact", "/about"));

            // Three rules match in different cases: Summer SALE by name, Old shop by source,
            // Outlet by destination; in the default name order they are Old shop, Outlet, Summer
            // SALE, so page 1 of size 2 keeps the first two while the total is 3.
            var page = service.SearchByPage("sale", 1, 2);

            Assert.Equal(new[] { "Old shop", "Outlet" }, page.Records!.Select(r => r.Name));
            Assert.Equal(3, page.TotalRecords);
        }

        [Fact]
        public void SearchByPage_SortsByPriority_InEitherDirection()
        {
            var service = Service();
            service.Insert(Rule("x3", priority: 3));
            service.Insert(Rule("x1", priority: 1));
            service.Insert(Rule("x2", priority: 2));

            // Every name contains x, so all three match and only the sort decides the order.
            Assert.Equal(new[] { 1, 2, 3 }, service.SearchByPage("x", 1, 10, "priority").Records!.Select(r => r.Priority));
            Assert.Equal(new[] { 3, 2, 1 }, service.SearchByPage("x", 1, 10, "priority", "desc").Records!.Select(r => r.Priority));
        }

        [Fact]
        public void InsertGetItemUpdate_SaveAndReadEveryColumn_AndUpdateRefreshesGetAll()
        {
            var service = Service();
            var rule = service.Insert(new Redirect { Name = "N", RedirectType = "301", Source = "/s", SourceFormat = "url", Destination = "/d", IgnoreQuery = true, Priority = 3 });
            // Serializing both sides compares every property at once, including the Id that Insert
            // filled in.
            Assert.Equal(JsonConvert.SerializeObject(rule), JsonConvert.SerializeObject(service.GetItem(rule.Id)));
            Assert.Single(service.GetAll());

            var changed = new Redirect { Id = rule.Id, Name = "M", RedirectType = "302", Source = "/t", SourceFormat = "regex", Destination = "/e", IgnoreQuery = false, Priority = 4 };
            service.Update(rule.Id, changed);

            Assert.Equal(JsonConvert.SerializeObject(changed), JsonConvert.SerializeObject(service.GetItem(rule.Id)));
            Assert.Equal("M", Assert.Single(service.GetAll()).Name);
            // The rebuilt table holds only this rule, so any other id gives null.
            Assert.Null(service.GetItem(rule.Id + 1));
        }

        [Fact]
        public void DeleteIds_RemovesFromGetAllAtOnce_AndIgnoresMissingOrRepeatedIds()
        {
            var service = Service("A", "B", "C");
            var all = service.GetAll();

            // The list names the first rule twice and -1, which no row has; the call must not
            // throw on either, and only C is left.
            service.Delete(new[] { all[0].Id, all[1].Id, all[0].Id, -1 });

            Assert.Equal("C", Assert.Single(service.GetAll()).Name);
        }

        [Fact]
        public void DeleteId_RemovesFromGetAllAtOnce()
        {
            var service = Service("A", "B");

            service.Delete(service.GetAll()[0].Id);

            Assert.Equal("B", Assert.Single(service.GetAll()).Name);
        }

        [Fact]
        public void GetAll_IsCached_UntilAWriteThroughTheServiceRefreshesIt()
        {
            var service = Service("A");
            Assert.Single(service.GetAll());

            // This row goes straight to the table, so the list cached by the line above still
            // holds one rule.
            Sql("INSERT INTO \"redirectManagerRedirects\" (\"name\") VALUES ('Behind')");
            Assert.Single(service.GetAll());

            // Insert refreshes the cache, so the next read sees A, the planted row and B.
            service.Insert(Rule("B"));
            Assert.Equal(3, service.GetAll().Count);
        }

        [Fact]
        public void Paging_PageBelowOneGivesTheFirstPage_AndAnUnknownOrderFieldKeepsTheCachedOrder()
        {
            var service = Service("C", "A", "B");

            // Inserted as C, A, B and sorted by name they are A, B, C; page 0 still yields the
            // first two, while CurrentPage echoes the 0 that was asked for.
            var page = service.GetByPage(0, 2, "name");
            Assert.Equal(new[] { "A", "B" }, page.Records!.Select(r => r.Name));
            Assert.Equal(0, page.CurrentPage);
            // An empty search text is contained in every name, so all rules match, and page -1
            // behaves like page 0.
            var search = service.SearchByPage(string.Empty, -1, 2);
            Assert.Equal(new[] { "A", "B" }, search.Records!.Select(r => r.Name));
            Assert.Equal(-1, search.CurrentPage);

            // An unknown field leaves the rules in GetAll's order, which here is the insertion
            // order C, A, B.
            Assert.Equal(new[] { "C", "A", "B" }, service.GetByPage(1, 10, "unknown").Records!.Select(r => r.Name));
            Assert.Equal(new[] { "C", "A", "B" }, service.SearchByPage(string.Empty, 1, 10, "unknown").Records!.Select(r => r.Name));
        }

        [Fact]
        public void GetAll_WithoutTheTable_ReturnsAnEmptyList()
        {
            var service = Service();
            // Nothing has read the rules since this Start built a new cache, so the read below
            // goes to the missing table and GetAll has to turn that failure into an empty list.
            Sql("DROP TABLE \"redirectManagerRedirects\"");

            Assert.Empty(service.GetAll());
        }

        /// <summary>
        /// Dropping the table first lets the migrations rebuild it empty; the upgrade test passes
        /// false to keep the rows it planted.
        /// </summary>
        private static IServiceProvider Start(bool dropTable = true)
        {
            if (dropTable)
            {
                Sql("DROP TABLE IF EXISTS \"redirectManagerRedirects\"");
            }

            return StandInHost.Start(StandInHost.ConnectionString, typeof(IRedirectService).Assembly);
        }

        private static IRedirectService Service(params string[] names)
        {
            var service = Start().GetRequiredService<IRedirectService>();
            foreach (var name in names)
            {
                service.Insert(Rule(name));
            }

            return service;
        }

        private static void Sql(string sql)
        {
            // Each helper opens its own connection outside any scope, so its statement takes
            // effect at once and the service's cache is not told.
            using var database = new UmbracoDatabase(StandInHost.ConnectionString);
            database.Execute(sql);
        }

        private static List<T> Query<T>(string sql)
        {
            using var database = new UmbracoDatabase(StandInHost.ConnectionString);
            return database.Fetch<T>(sql);
        }

        /// <summary>
        /// The default priority, 9999, is the value the upgrade gives old rows.
        /// </summary>
        private static Redirect Rule(string name, string source = "/from", string destination = "/to", int priority = 9999) =>
            new() { Name = name, Source = source, Destination = destination, Priority = priority };
    }
}
