// Replacement for the maker's core library, which cannot be had here: the ids of the databases
// that the upgrader works with, rebuilt from what the upgrader and its migrations use.

namespace Lordaren.Core.Data
{
    /// <summary>
    /// The string ids of the databases. Each id is also the key of its connection string in the
    /// <c>DBStore</c> and of its version in the <c>VersionDbDictionary</c>.
    /// </summary>
    public static class LordarenDatabases
    {
        #region Constants

        /// <summary>The breeding infrastructure database.</summary>
        public const string InfraElevage = "InfraElevage";

        /// <summary>The breeding database.</summary>
        public const string Elevage = "Elevage";

        /// <summary>The old database that IxteMex takes its first data from.</summary>
        public const string EdeOld = "EdeOld";

        /// <summary>The database that the upgrader brings to its newest version.</summary>
        public const string IxteMex = "IxteMex";

        /// <summary>The Belterex IPG database.</summary>
        public const string BelterexIpg = "BelterexIpg";

        #endregion
    }
}
