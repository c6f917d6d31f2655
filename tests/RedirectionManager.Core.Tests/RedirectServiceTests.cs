using System;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using RedirectionManager.Core.Models;
using RedirectionManager.Core.Services;
using Umbraco.Cms.Core.Sections;
using Umbraco.Cms.Infrastructure;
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

        private static IServiceProvider Start(bool dropTable = true)
        {
            if (dropTable)
            {
                Sql("DROP TABLE IF EXISTS \"redirectManagerRedirects\"");
            }

            return StandInHost.Start(StandInHost.ConnectionString, typeof(IRedirectService).Assembly);
        }

        private static void Sql(string sql)
        {
            using var database = new Umbraco.Cms.Infrastructure.Persistence.UmbracoDatabase(StandInHost.ConnectionString);
            database.Execute(sql);
        }

        private static Redirect Rule(string name, string source = "/from", string destination = "/to", int priority = 9999) =>
            new() { Name = name, Source = source, Destination = destination, Priority = priority };
    }
}
