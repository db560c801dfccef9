/*
 * Three constant key strings; being const, their values are compiled into callers, which must be
 * rebuilt after a change.
 */
namespace Persistence.NHibernateDatabase.Scheme.Models.TreeStorage
{
    public static class SimpleStorageKeys
    {
        public const string EncryptionKeyPart = "RequestTracePrefix";
        public const string ServiceVersion = "ViisLaVersion";
        public const string ServiceFlatVersion = "ViisLaFlatVersion";
    }
}
