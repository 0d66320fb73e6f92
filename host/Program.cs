// The platform's stand-in for 007 App.xaml.cs (the UWP app's launch): starts the program on this machine from the
// console. Usage: MisaNor.Host [--data <folder>]; the backend is GlobalConstants.BaseUrl (env MISANOR_BACKEND_URL).
using System;
using System.IO;
using System.Threading.Tasks;

namespace MisaNor.Host
{
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            var dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".misanor");
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--data")
                {
                    dataFolder = args[i + 1];
                }
            }

            var setup = new HostSetup(dataFolder);
            setup.Initialize();
            await setup.StartAsync();
            return 0;
        }
    }
}
