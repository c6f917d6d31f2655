// Stand-in for the part of Umbraco's web host that boots a package, which the registry does not
// serve: Core's UmbracoBuilder over a ServiceCollection, the package's composers, then its
// package migration plans, on one server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Umbraco.Cms.Core.Cache;
using Umbraco.Cms.Core.Composing;
using Umbraco.Cms.Core.DependencyInjection;
using Umbraco.Cms.Core.Logging;
using Umbraco.Cms.Core.Manifest;
using Umbraco.Cms.Core.Packaging;
using Umbraco.Cms.Core.Sync;
using Umbraco.Cms.Infrastructure.Migrations;
using Umbraco.Cms.Infrastructure.Persistence;
using Umbraco.Cms.Infrastructure.Scoping;

namespace Umbraco.Cms.Infrastructure
{
    public static class StandInHost
    {
        public static string ConnectionString =>
            Environment.GetEnvironmentVariable("REDIRECTION_MANAGER_DB") ?? "Host=localhost;Username=postgres;Password=postgres;Database=postgres";

        public static IServiceProvider Start(string connectionString, Assembly package)
        {
            var services = new ServiceCollection();
            // Types are looked for in the package assembly alone, while Umbraco's host scans every
            // loaded assembly that references Umbraco, so only the package's composers run.
            var typeLoader = new TypeLoader(
                new TypeFinder(NullLogger<TypeFinder>.Instance, new PackageAssembly(package), Array.Empty<string>(), null),
                NullLogger<TypeLoader>.Instance,
                new[] { package });
            var builder = new UmbracoBuilder(
                services,
                new ConfigurationBuilder().Build(),
                typeLoader,
                NullLoggerFactory.Instance,
                new NoopProfiler(),
                AppCaches.Create(new DictionaryAppCache()),
                null);
            services.AddSingleton<IScopeProvider>(new ScopeProvider(connectionString));
            services.AddSingleton<IServerMessenger, LocalServerMessenger>();
            services.AddSingleton<IManifestParser, NoManifestParser>();
            builder.AddComposers();
            builder.Build();
            var provider = services.BuildServiceProvider();

            // Every step of every plan runs on each Start, each on its own connection without a
            // transaction, unlike Umbraco, which stores each plan's reached state and runs only
            // the steps after it.
            foreach (var plan in package.GetTypes().Where(t => t.IsSubclassOf(typeof(PackageMigrationPlan)) && !t.IsAbstract))
            {
                foreach (var step in ((MigrationPlan)Activator.CreateInstance(plan)!).Steps)
                {
                    using var database = new UmbracoDatabase(connectionString);
                    var context = new MigrationContext(database, NullLogger.Instance);
                    ((MigrationBase)ActivatorUtilities.CreateInstance(provider, step, context)).Run();
                }
            }

            return provider;
        }

        private sealed class PackageAssembly : IAssemblyProvider
        {
            public PackageAssembly(Assembly package) => Assemblies = new[] { package };

            public IEnumerable<Assembly> Assemblies { get; }
        }

        // One server: each queued refresh goes straight to its refresher.
        private sealed class LocalServerMessenger : IServerMessenger
        {
            public void Sync()
            {
            }

            public void SendMessages()
            {
            }

            public void QueueRefresh<TPayload>(ICacheRefresher refresher, TPayload[] payload) =>
                ((IPayloadCacheRefresher<TPayload>)refresher).Refresh(payload);

            public void QueueRefresh<T>(ICacheRefresher refresher, Func<T, int> getNumericId, params T[] instances) =>
                QueueRefresh(refresher, instances.Select(getNumericId).ToArray());

            public void QueueRefresh<T>(ICacheRefresher refresher, Func<T, Guid> getGuidId, params T[] instances) =>
                QueueRefresh(refresher, instances.Select(getGuidId).ToArray());

            public void QueueRemove<T>(ICacheRefresher refresher, Func<T, int> getNumericId, params T[] instances) =>
                QueueRemove(refresher, instances.Select(getNumericId).ToArray());

            public void QueueRemove(ICacheRefresher refresher, params int[] numericIds) =>
                Array.ForEach(numericIds, refresher.Remove);

            public void QueueRefresh(ICacheRefresher refresher, params int[] numericIds) =>
                Array.ForEach(numericIds, refresher.Refresh);

            public void QueueRefresh(ICacheRefresher refresher, params Guid[] guidIds) =>
                Array.ForEach(guidIds, refresher.Refresh);

            public void QueueRefreshAll(ICacheRefresher refresher) => refresher.RefreshAll();
        }

        private sealed class NoManifestParser : IManifestParser
        {
            public string AppPluginsPath { get; set; } = string.Empty;

            public CompositePackageManifest CombinedManifest { get; } = new(
                Array.Empty<Umbraco.Cms.Core.PropertyEditors.IDataEditor>(),
                Array.Empty<Umbraco.Cms.Core.PropertyEditors.IDataEditor>(),
#pragma warning disable CS0618 // the manifest's constructor still takes grid editors
                Array.Empty<Umbraco.Cms.Core.PropertyEditors.GridEditor>(),
#pragma warning restore CS0618
                Array.Empty<ManifestContentAppDefinition>(),
                Array.Empty<ManifestDashboard>(),
                Array.Empty<ManifestSection>(),
                new Dictionary<BundleOptions, IReadOnlyList<ManifestAssets>>(),
                new Dictionary<BundleOptions, IReadOnlyList<ManifestAssets>>());

            /// <summary>
            /// Parsing throws and GetManifests is empty, unlike Umbraco's parser, which reads
            /// package.manifest files under App_Plugins.
            /// </summary>
            public PackageManifest ParseManifest(string text) => throw new NotSupportedException("This host has no manifests.");

            public IEnumerable<PackageManifest> GetManifests() => Array.Empty<PackageManifest>();
        }
    }
}
