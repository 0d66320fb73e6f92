// The platform's stand-in for 007 StoreUserService: the same MD5 hash (lower-case hex of the UTF-8 bytes) with
// .NET's MD5 instead of WinRT's HashAlgorithmProvider.
using System;
using System.Security.Cryptography;
using System.Text;
using MisaNor.Core.Services.Initialization;
using MisaNor.Core.Services.Persistence;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Users;
using Prinonor.Common.Sqlite.Services;
using Prinonor.MvvmCross.Plugins.NetworkConnection;

namespace MisaNor.Host.Services
{
    public class HostUserService : UserService
    {
        public HostUserService(IDatabaseConnectionService connectionService, ISynchronizationService synchronizationService, IPersistenceService persistenceService, IInitializationService initializationService, INetworkConnection networkConnection) : base(connectionService, synchronizationService, persistenceService, initializationService, networkConnection)
        {
        }

        protected override string GetHash(string value)
        {
            return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(value)));
        }
    }
}
