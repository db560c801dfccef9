/*
 * Opens SQLite databases through NHibernate and decides, per file, whether the mapped schema is
 * valid, needs an in-place update or must be created from scratch. Both public entry points go
 * through one private builder, which configures NHibernate from a mapping assembly and returns a
 * session factory. The main database also gets default rows when it is newly created, and a
 * version migration on every start, both handled by DatabaseFactoryUtils. The protection-periods
 * database gets neither and is only wrapped.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Daldario.VIIS.Logging;
using Model.ProtectionPeriods;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Dialect;
using NHibernate.Driver;
using NHibernate.Tool.hbm2ddl;
using Persistence.NHibernateDatabase.Scheme.Models.Boards;
using SecurityParams;

namespace Persistence.NHibernateDatabase.Manager
{
    public class DatabaseFactory
    {
        /// <summary>
        /// Throws HibernateException when the mapped tables or columns do not match the database
        /// file; the builder relies on that exception to choose between updating and creating.
        /// </summary>
        private static void ValidateSchema(NHibernate.Cfg.Configuration config)
        {
            new SchemaValidator(config).Validate();
        }

        public static ISessionFactory CreateMainDb(string databasePath, ISecurityParametersProvider securityParametersProvider, IComponentLogger logger)
        {
            var sessionFactory = StartNHibernateSession(databasePath, typeof(Board).Assembly, logger, out var needToPopulateWithDefaultValues);
            logger.Debug($"Creating default values provider. Will populate database with default values: {needToPopulateWithDefaultValues}");
            var defaultValueProvider = new DatabaseFactoryUtils(securityParametersProvider, logger);
            // The flag is true only when the builder had to create the schema, so an existing
            // database never receives default rows here.
            if (needToPopulateWithDefaultValues)
            {
                defaultValueProvider.PopulateDatabaseWithDefaultValues(sessionFactory);
            }
            // Runs on every start, including right after population; it compares the stored flat
            // version with the current one and does nothing when they match.
            defaultValueProvider.FinishMigration(sessionFactory);
            return sessionFactory;
        }

        public static IProtectionPeriodsSessionFactory CreateProtectionPeriodsDb(string databasePath, IComponentLogger logger)
        {
            // The populate flag is discarded, so this database gets no default rows and no version
            // migration.
            return new ProtectionPeriodsSessionFactory(StartNHibernateSession(databasePath, typeof(AgentProtectionPeriod).Assembly, logger, out var _));
        }

        private static ISessionFactory StartNHibernateSession(string databasePath, Assembly assembly, IComponentLogger logger, out bool needToPopulateWithDefaultValues)
        {
            var cfg = new NHibernate.Cfg.Configuration();
            // Pooling keeps up to 1000 connections for this connection string; Version=3 selects
            // the SQLite 3 file format.
            var cs = "Data Source=" + databasePath + ";Version=3;Pooling=True;Max Pool Size=1000";
            // query.substitutions rewrites the true and false literals in HQL queries to 1 and 0,
            // which SQLite stores as integers.
            var map = new Dictionary<string, string>
            {
                ["dialect"] = typeof(SQLiteDialect).AssemblyQualifiedName,
                ["connection.driver_class"] = typeof(SQLite20Driver).AssemblyQualifiedName,
                ["connection.connection_string"] = cs,
                ["query.substitutions"] = "true=1;false=0",
                ["show_sql"] = "false",
                ["prepare_sql"] = "true",
            };

            cfg.SetProperties(map);
            // Loads the embedded mappings from the given assembly, which decide which tables this
            // factory validates and creates.
            cfg.AddAssembly(assembly);

            needToPopulateWithDefaultValues = false;
            // Existence is checked before validation so the catch block can tell an outdated
            // existing file from a missing one.
            var oldDbFound = File.Exists(databasePath);
            try
            {
                ValidateSchema(cfg);
                oldDbFound = false;
            }
            catch (HibernateException ex)
            {
                if (oldDbFound)
                {
                    logger.Info(ex, "Old database found. Schema update will be performed.");
                    var update = new SchemaUpdate(cfg);
                    // Neither echoes the script nor skips execution: missing tables and columns
                    // are added and existing data is kept.
                    update.Execute(false, true);
                }
                else
                {
                    logger.Info("Will create new database according to NHibernate");
                    logger.Debug("Begin creating database according to schema");
                    // Creates the schema without console output. Only this branch sets the
                    // populate flag, because the new tables are empty.
                    new SchemaExport(cfg)
                        .Create(false, true);
                    logger.Debug("End creating database according to schema");
                    needToPopulateWithDefaultValues = true;
                }
            }
            var result = cfg.BuildSessionFactory();
            logger.Debug("Session factory creation complete");
            return result;
        }
    }
}
