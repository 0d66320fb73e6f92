/*
 * Store build of the user service. It hands every dependency to the base UserService and supplies
 * only the hashing the base class calls. That hashing runs on the WinRT cryptography APIs, not on
 * System.Security.Cryptography.
 */
using Prinonor.Common.Sqlite.Services;
using MisaNor.Core.Services.Initialization;
using MisaNor.Core.Services;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Persistence;
using MisaNor.Core.Services.Users;
using Windows.Security.Cryptography.Core;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;

namespace MisaNor.UWP.Services.Users
{
    public class StoreUserService : UserService
    {
        // -------------------
        // --- Constructor ---
        // -------------------

        public StoreUserService(IDatabaseConnectionService connectionService, ISynchronizationService synchronizationService, IPersistenceService persistenceService, IInitializationService initializationService, Prinonor.MvvmCross.Plugins.NetworkConnection.INetworkConnection networkConnection) : base(connectionService, synchronizationService, persistenceService, initializationService, networkConnection)
        {

        }



        /// <summary>
        /// Encodes the string as UTF-8, hashes the bytes with MD5, and returns the 16-byte digest
        /// as 32 hex characters. For example, "abc" gives 900150983cd24fb0d6963f7d28e17f72. Equal
        /// inputs always give equal output.
        /// </summary>
        protected override string GetHash(string value)
        {
            var hashAlgorithm = HashAlgorithmProvider.OpenAlgorithm(HashAlgorithmNames.Md5);

            var buffer = CryptographicBuffer.ConvertStringToBinary(value, BinaryStringEncoding.Utf8);
            var hashed = hashAlgorithm.HashData(buffer);

            return CryptographicBuffer.EncodeToHexString(hashed);
        }


    }
}
