// Stand-in for the app's web server, and the map maker's command line:
//   mono MapServer.exe make [assetsDir] [mapsDir]  writes arabba.zip (map 59) and background.zip into the app's Assets
//                                                  (default: 001_App3/Assets above this program) and every catalogue
//                                                  map as <Nome>.zip into mapsDir (default: data/MapsNew here)
//   mono MapServer.exe serve [port]                prints the base URL, then serves until killed (port 0: a free one)
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace Stubs
{
    static class Program
    {
        const int BundledMap = 59;

        static int Main(string[] args)
        {
            var command = args.FirstOrDefault();
            if (command == "make")
            {
                var assets = args.Length > 1 ? args[1] : FindAssets();
                var mapsDir = args.Length > 2 ? args[2] : Path.Combine(Catalogue.DefaultDataDir, "MapsNew");
                Directory.CreateDirectory(mapsDir);
                foreach (var map in Catalogue.Load(Catalogue.DefaultDataDir).Maps)
                {
                    var zip = MapMaker.Make(map);
                    Write(Path.Combine(mapsDir, map.Nome + ".zip"), zip);
                    if (map.ID == BundledMap)
                        Write(Path.Combine(assets, "arabba.zip"), zip);
                }
                Write(Path.Combine(assets, "background.zip"), MapMaker.MakeBackground());
                return 0;
            }
            if (command == "serve")
            {
                var server = MapServer.Start(args.Length > 1 ? int.Parse(args[1]) : 0);
                Console.WriteLine(server.Url);
                Thread.Sleep(Timeout.Infinite);
            }
            Console.Error.WriteLine("usage: MapServer.exe make [assetsDir] [mapsDir] | serve [port]");
            return 2;
        }

        static void Write(string file, byte[] bytes)
        {
            File.WriteAllBytes(file, bytes);
            Console.WriteLine("{0} ({1} bytes)", file, bytes.Length);
        }

        /// <summary>
        /// The nearest 001_App3/Assets above this program.
        /// </summary>
        static string FindAssets()
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var assets = Path.Combine(dir.FullName, "001_App3", "Assets");
                if (Directory.Exists(assets))
                    return assets;
            }
            throw new DirectoryNotFoundException("001_App3/Assets not found above " + AppDomain.CurrentDomain.BaseDirectory);
        }
    }
}
