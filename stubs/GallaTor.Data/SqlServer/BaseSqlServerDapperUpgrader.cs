// Replacement for the maker's data framework, which cannot be had here: brings a database to its
// newest version by running its upgrade steps in order.

using System;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace GallaTor.Data.SqlServer
{
    /// <summary>
    /// Upgrades a database step by step: the step that starts from version N is the
    /// <typeparamref name="TUpdater"/> named <c>MigrateNNNNToMMMM</c>, with M = N + 1, in the
    /// assembly that <see cref="DefineRunningAssembly"/> gives.
    /// </summary>
    /// <typeparam name="TWorker">The class that talks to the server.</typeparam>
    /// <typeparam name="TUpdater">The base class of the steps.</typeparam>
    public abstract class BaseSqlServerDapperUpgrader<TWorker, TUpdater>
        where TWorker : SqlServerDapperWorker
        where TUpdater : BaseSqlServerDapperUpdater
    {
        #region Fields

        private readonly string dbId;

        private readonly IServiceProvider serviceProvider;

        private readonly int commandTimeout;

        private readonly VersionDbDictionary dbDic;

        private readonly ILogger logger;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the upgrader of the database <paramref name="dbId"/>. Its steps' commands run
        /// with <paramref name="commandTimeout"/> seconds each, and the versions are read from
        /// and written into <paramref name="dbDic"/>.
        /// </summary>
        protected BaseSqlServerDapperUpgrader(string dbId, IServiceProvider serviceProvider, int commandTimeout, VersionDbDictionary dbDic)
        {
            this.dbId = dbId;
            this.serviceProvider = serviceProvider;
            this.commandTimeout = commandTimeout;
            this.dbDic = dbDic;
            this.logger = serviceProvider.GetService<ILoggerFactory>()?.CreateLogger(this.GetType()) ?? NullLogger.Instance;
        }

        #endregion

        #region Public methods

        /// <summary>The assembly that holds the upgrade steps.</summary>
        public abstract Assembly DefineRunningAssembly();

        /// <summary>
        /// Runs the steps from the version that the database holds, writing the version reached
        /// after each step into the database and into the <see cref="VersionDbDictionary"/>.
        /// </summary>
        /// <returns>The version reached.</returns>
        /// <exception cref="InvalidOperationException">A neighbour database is below the version that a step needs.</exception>
        public int Upgrade()
        {
            TWorker worker = ActivatorUtilities.GetServiceOrCreateInstance<TWorker>(this.serviceProvider);
            Type[] updaterTypes = this.DefineRunningAssembly().GetTypes()
                .Where(type => !type.IsAbstract && typeof(TUpdater).IsAssignableFrom(type))
                .ToArray();

            int version = worker.ReadVersion(this.dbId);
            this.dbDic[this.dbId] = version;

            while (true)
            {
                string stepName = $"Migrate{version:0000}To{version + 1:0000}";
                Type updaterType = updaterTypes.FirstOrDefault(type => type.Name == stepName);
                if (updaterType == null)
                {
                    return version;
                }

                TUpdater updater = (TUpdater)ActivatorUtilities.CreateInstance(this.serviceProvider, updaterType);
                foreach (var requirement in updater.NeighborDbRequirements)
                {
                    this.dbDic.TryGetValue(requirement.Key, out int neighborVersion);
                    if (neighborVersion < requirement.Value)
                    {
                        throw new InvalidOperationException(
                            $"{stepName} needs {requirement.Key} at version {requirement.Value} or later, and it is at version {neighborVersion}.");
                    }
                }

                updater.Run(worker, this.commandTimeout);
                version++;
                worker.WriteVersion(this.dbId, version);
                this.dbDic[this.dbId] = version;
                this.logger.LogInformation("{DbId} is at version {Version}", this.dbId, version);
            }
        }

        #endregion
    }
}
