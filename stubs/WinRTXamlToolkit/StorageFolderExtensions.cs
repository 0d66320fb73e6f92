// Stand-in for WinRTXamlToolkit.IO.Extensions.StorageFolderExtensions: whether a folder holds a sub-folder or a file of
// a given name.
using System;
using System.Threading.Tasks;
using Windows.Storage;

namespace WinRTXamlToolkit.IO.Extensions
{
    public static class StorageFolderExtensions
    {
        public static async Task<bool> ContainsFolderAsync(this StorageFolder folder, string name)
        {
            return await folder.TryGetItemAsync(name) is StorageFolder;
        }

        public static async Task<bool> ContainsFileAsync(this StorageFolder folder, string name)
        {
            return await folder.TryGetItemAsync(name) is StorageFile;
        }
    }
}
