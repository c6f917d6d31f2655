// Stand-in for part of Umbraco.Cms.Infrastructure 13 (persistence), which the registry does not serve:
// an NPoco database on PostgreSQL through Npgsql.
using System;
using NPoco;
using Npgsql;

namespace Umbraco.Cms.Infrastructure.Persistence
{
    public interface IUmbracoDatabase : IDatabase
    {
    }

    public class UmbracoDatabase : Database, IUmbracoDatabase
    {
        public UmbracoDatabase(string connectionString)
            : base(connectionString, NPoco.DatabaseType.PostgreSQL, NpgsqlFactory.Instance)
        {
        }
    }

    public interface ISqlContext
    {
        Sql<ISqlContext> Sql();
    }

    public class SqlContext : ISqlContext
    {
        public Sql<ISqlContext> Sql() => new(this);
    }
}

namespace Umbraco.Cms.Infrastructure.Persistence.DatabaseAnnotations
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyColumnAttribute : Attribute
    {
        public bool AutoIncrement { get; set; }

        public int IdentitySeed { get; set; } = 1;
    }
}
