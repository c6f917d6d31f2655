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
            Assert.Empty(service.GetAll());

            service.Insert(Rule("Old"));

            Assert.Equal("Old", Assert.Single(service.GetAll()).Name);
        }

        [Fact]
        public void SearchByPage_SortsByPriority_InEitherDirection()
        {
            var service = Service();
            service.Insert(Rule("x3", priority: 3));
            service.Insert(Rule("x1", priority: 1));
            service.Insert(Rule("x2", priority: 2));

            Assert.Equal(new[] { 1, 2, 3 }, service.SearchByPage("x", 1, 10, "priority").Records!.Select(r => r.Priority));
            Assert.Equal(new[] { 3, 2, 1 }, service.SearchByPage("x", 1, 10, "priority", "desc").Records!.Select(r => r.Priority));
        }

        [Fact]
        public void DeleteId_RemovesFromGetAllAtOnce()
        {
            var service = Service("A", "B");

            service.Delete(service.GetAll()[0].Id);

            Assert.Equal("B", Assert.Single(service.GetAll()).Name);
        }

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
            using var database = new UmbracoDatabase(StandInHost.ConnectionString);
            database.Execute(sql);
        }

        private static List<T> Query<T>(string sql)
        {
            using var database = new UmbracoDatabase(StandInHost.ConnectionString);
            return database.Fetch<T>(sql);
        }

        private static Redirect Rule(string name, string source = "/from", string destination = "/to", int priority = 9999) =>
            new() { Name = name, Source = source, Destination = destination, Priority = priority };
    }
}
