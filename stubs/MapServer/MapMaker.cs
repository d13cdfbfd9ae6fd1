// The map maker: writes map zips with the app's own classes (App3.Path, App3.Raccordo, PathList, RaccordoList through
// protobuf-net, and the IEncryption the app registers, App3.Encryption), in the format the app's readers expect
// (Map.LoadMap, ProjectUtility.Get*FromZip). Each map is made from a few numbers: a terrain of peaks, junctions, and
// paths as point lists between junctions. Coordinates are fractions of the map, x to the east and y to the south.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using App3;
using App3.Domain;
using App3.Domain.DB;
using App3.Serializable;
using MvvmCross;
using ProtoBuf;
using ProtoBuf.Meta;

namespace Stubs
{
    public static class MapMaker
    {
        public const int GridSize = 100;
        const int TextureSize = 512;

        class Junction { public string Name; public double X, Y; }
        class Line { public string Name, Display; public Percorso Type; public int From, To; public double[] Via; }

        class Spec
        {
            public double Base;
            public double[][] Peaks; // x, y, height in metres over Base, radius
            public Junction[] Junctions; // ID = index + 1; a name starting with '_' is not shown
            public Line[] Paths; // ID = index + 1

            public double Height(double x, double y)
                => Base + Peaks.Sum(p => p[2] * Math.Exp(-((x - p[0]) * (x - p[0]) + (y - p[1]) * (y - p[1])) / (p[3] * p[3])));
        }

        static Junction J(string name, double x, double y) => new Junction { Name = name, X = x, Y = y };
        static Line L(int from, int to, Percorso type, string name, string display, params double[] via)
            => new Line { From = from, To = to, Type = type, Name = name, Display = display, Via = via };

        static readonly Dictionary<string, Spec> Specs = new Dictionary<string, Spec>(StringComparer.OrdinalIgnoreCase)
        {
            ["Arabba"] = new Spec
            {
                Base = 1550,
                Peaks = new[] { new[] { 0.5, 0.95, 1000, 0.3 }, new[] { 0.28, 0.12, 700, 0.25 }, new[] { 0.9, 0.3, 450, 0.2 } },
                Junctions = new[] { J("Arabba", 0.5, 0.5), J("Porta Vescovo", 0.5, 0.83), J("Burz", 0.3, 0.2), J("Campolongo", 0.85, 0.32), J("_mid", 0.62, 0.7) },
                Paths = new[]
                {
                    L(1, 2, Percorso.FUNIVIA, "Porta Vescovo", "Funivia"),
                    L(2, 1, Percorso.PISTANERA, "Fodom", "1 Fodom", 0.42, 0.72, 0.46, 0.6),
                    L(2, 5, Percorso.PISTAROSSA, "Arabba Sud", "2 Arabba Sud", 0.58, 0.8),
                    L(5, 1, Percorso.PISTABLUE, "Pradat", "3 Pradat", 0.58, 0.58),
                    L(1, 3, Percorso.SEGGIOVIA, "Burz", "Seggiovia"),
                    L(3, 1, Percorso.PISTABLUE, "Burz", "4 Burz", 0.36, 0.34, 0.45, 0.42),
                    L(1, 4, Percorso.SKYLIFT, "Campolongo", "Skilift"),
                    L(4, 1, Percorso.PISTAROSSA, "Campolongo", "5 Campolongo", 0.75, 0.42, 0.62, 0.46),
                }
            },
            ["Hochalm"] = new Spec
            {
                Base = 1000,
                Peaks = new[] { new[] { 0.55, 0.15, 1100, 0.4 }, new[] { 0.15, 0.3, 400, 0.2 } },
                Junctions = new[] { J("Talstation", 0.45, 0.82), J("Hochalm", 0.55, 0.2), J("Mittelstation", 0.5, 0.5) },
                Paths = new[]
                {
                    L(1, 3, Percorso.FUNIVIA, "Hochalmbahn", "Gondel"),
                    L(3, 2, Percorso.SEGGIOVIA, "Gipfelbahn", "Sessellift"),
                    L(2, 3, Percorso.PISTANERA, "Gipfelabfahrt", "1 Gipfelabfahrt", 0.63, 0.35),
                    L(2, 3, Percorso.PISTABLUE, "Almweg", "2 Almweg", 0.4, 0.3, 0.38, 0.42),
                    L(3, 1, Percorso.PISTAROSSA, "Talabfahrt", "3 Talabfahrt", 0.6, 0.66),
                }
            },
            ["Sonnberg"] = new Spec
            {
                Base = 850,
                Peaks = new[] { new[] { 0.75, 0.25, 650, 0.45 } },
                Junctions = new[] { J("Sonnberg Tal", 0.3, 0.72), J("Sonnberg", 0.7, 0.3) },
                Paths = new[]
                {
                    L(1, 2, Percorso.SKYLIFT, "Sonnberglift", "Schlepplift"),
                    L(2, 1, Percorso.PISTABLUE, "Familienabfahrt", "1 Familienabfahrt", 0.45, 0.32, 0.3, 0.5),
                    L(2, 1, Percorso.PISTAROSSA, "Sonnenhang", "2 Sonnenhang", 0.68, 0.6, 0.45, 0.72),
                }
            },
        };

        /// <summary>
        /// Registers App3.Encryption as the app's IEncryption, unless something already did. ProjectUtility is not touched:
        /// its Domain is fixed, from APP3_SERVER, when it is first used, which may come after the server started.
        /// </summary>
        static void RegisterServices()
        {
            if (!Mvx.IoCProvider.CanResolve<IEncryption>())
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IEncryption, App3.Encryption>();
            lock (Specs)
                if (!Map.ProtobufInitialized)
                {
                    RuntimeTypeModel.Default.Add(typeof(PointF), false).SetSurrogate(typeof(PointSurrogate));
                    Map.ProtobufInitialized = true;
                }
        }

        /// <summary>
        /// The zip of a catalogue row: Nome.sfcE, Nome.date, Nome.tpts, data.rchE, data.pthE, sfondo.jpg, sfondowhite.jpg.
        /// </summary>
        public static byte[] Make(MapModel row)
        {
            RegisterServices();
            var spec = Specs[row.Nome];
            var enc = Mvx.IoCProvider.Resolve<IEncryption>();
            double w = row.Width, h = row.Height;
            var lines = spec.Paths.Select(p => new[] { spec.Junctions[p.From - 1].X, spec.Junctions[p.From - 1].Y }
                .Concat(p.Via).Concat(new[] { spec.Junctions[p.To - 1].X, spec.Junctions[p.To - 1].Y }).ToArray()).ToArray();

            var sfc = BigEndian(bw =>
            {
                bw.Write(Be(row.Width));
                bw.Write(Be(row.Height));
                for (int y = 0; y < row.Height; y++)
                    for (int x = 0; x < row.Width; x++)
                        bw.Write(Be(spec.Height(x / w, y / h)));
            });

            // Nearest path of each cell, in metres: pistes first (the table for going down), then lifts (going up).
            double mx = (row.EST - row.OVEST) * 111320 * Math.Cos(row.NORD * Math.PI / 180), my = (row.NORD - row.SUD) * 110540;
            var date = BigEndian(bw =>
            {
                foreach (var up in new[] { false, true })
                    for (int y = 0; y < row.Height; y++)
                        for (int x = 0; x < row.Width; x++)
                        {
                            int best = 0;
                            double bestd = double.MaxValue;
                            for (int i = 0; i < lines.Length; i++)
                            {
                                if (IsLift(spec.Paths[i].Type) != up) continue;
                                double d = Distance(lines[i], x / w, y / h, mx, my);
                                if (d < bestd) { bestd = d; best = i + 1; }
                            }
                            bw.Write(Be(best));
                        }
            });

            // Trees below the top of the forest and away from the paths, on a jittered lattice; a and s are left 0.
            var rnd = new Random(row.ID);
            var trees = new List<Point>();
            for (int y = 2; y < row.Height; y += 4)
                for (int x = 2; x < row.Width; x += 4)
                {
                    int tx = x + rnd.Next(-1, 2), ty = y + rnd.Next(-1, 2);
                    if (spec.Height(tx / w, ty / h) < spec.Base + 350 && lines.All(l => Distance(l, tx / w, ty / h, mx, my) > 80))
                        trees.Add(new Point(tx, ty));
                }
            var tpts = BigEndian(bw =>
            {
                bw.Write(Be(trees.Count * 2));
                foreach (var t in trees) { bw.Write(Be(t.X)); bw.Write(Be(t.Y)); bw.Write(0); bw.Write(0); }
            });

            var raccs = spec.Junctions.Select((j, i) =>
            {
                var r = new Raccordo { ID = i + 1, Name = j.Name };
                Set(r, "Position", new LngLat(row.OVEST + j.X * (row.EST - row.OVEST), row.NORD + j.Y * (row.SUD - row.NORD)));
                return r;
            }).ToArray();
            var paths = spec.Paths.Select((p, i) =>
            {
                var path = new App3.Path();
                Set(path, "ID", i + 1);
                Set(path, "PathName", p.Name);
                Set(path, "NameDisplay", p.Display);
                Set(path, "StartRaccordoID", p.From);
                Set(path, "EndRaccordoID", p.To);
                Set(path, "_ScreenPath", Enumerable.Range(0, lines[i].Length / 2).Select(k => new PointF((float)lines[i][2 * k] * 512, (float)lines[i][2 * k + 1] * 512)).ToArray());
                path.SetTipoPercorso(p.Type);
                return path;
            }).ToArray();

            return Zip(new Dictionary<string, byte[]>
            {
                [row.Nome + ".sfcE"] = enc.Encrypt(sfc),
                [row.Nome + ".date"] = enc.Encrypt(date),
                [row.Nome + ".tpts"] = tpts,
                ["data.rchE"] = enc.Encrypt(Proto(new RaccordoList(raccs))),
                ["data.pthE"] = enc.Encrypt(Proto(new PathList(paths))),
                ["sfondo.jpg"] = Texture(spec, lines, false),
                ["sfondowhite.jpg"] = Texture(spec, lines, true),
            });
        }

        /// <summary>
        /// The app's bundled background.zip: background.sfc (not encrypted), a ring of mountains around the map in the centre.
        /// </summary>
        public static byte[] MakeBackground()
        {
            const int n = 64;
            var sfc = BigEndian(bw =>
            {
                bw.Write(Be(n));
                bw.Write(Be(n));
                for (int y = 0; y < n; y++)
                    for (int x = 0; x < n; x++)
                    {
                        double dx = x / (n - 1.0) - 0.5, dy = y / (n - 1.0) - 0.5, r = Math.Sqrt(dx * dx + dy * dy);
                        double ring = Math.Max(0, Math.Min(1, (r - 0.06) / 0.3));
                        bw.Write(Be(ring * (1400 + 500 * Math.Sin(x * 0.4) * Math.Cos(y * 0.3))));
                    }
            });
            return Zip(new Dictionary<string, byte[]> { ["background.sfc"] = sfc });
        }

        static bool IsLift(Percorso t) => t == Percorso.FUNIVIA || t == Percorso.SEGGIOVIA || t == Percorso.SKYLIFT;

        /// <summary>
        /// Distance in metres from (x, y) to a polyline given as x0, y0, x1, y1, ... in map fractions.
        /// </summary>
        static double Distance(double[] line, double x, double y, double mx, double my)
        {
            double best = double.MaxValue;
            for (int k = 0; k + 3 < line.Length; k += 2)
            {
                double ax = line[k] * mx, ay = line[k + 1] * my, bx = line[k + 2] * mx - ax, by = line[k + 3] * my - ay;
                double px = x * mx - ax, py = y * my - ay;
                double t = Math.Max(0, Math.Min(1, (px * bx + py * by) / (bx * bx + by * by)));
                best = Math.Min(best, Math.Sqrt((px - t * bx) * (px - t * bx) + (py - t * by) * (py - t * by)));
            }
            return best;
        }

        /// <summary>
        /// The map's colour texture (forest to snow, shaded from the north-west) or its white one, with the paths drawn on.
        /// </summary>
        static byte[] Texture(Spec spec, double[][] lines, bool white)
        {
            double lo = spec.Base, hi = spec.Base + spec.Peaks.Max(p => p[2]), e = 1.0 / TextureSize;
            var pixels = new int[TextureSize * TextureSize];
            for (int y = 0; y < TextureSize; y++)
                for (int x = 0; x < TextureSize; x++)
                {
                    double fx = x * e, fy = y * e, z = spec.Height(fx, fy);
                    double shade = Math.Max(0.6, Math.Min(1, 0.9 + (z - spec.Height(fx - e, fy - e)) / 40));
                    double t = Math.Max(0, Math.Min(1, (z - lo) / (hi - lo) * 2.5 - 0.6));
                    var c = white ? new[] { 235, 238, 242 } : new[] { (int)(40 + 215 * t), (int)(90 + 165 * t), (int)(45 + 210 * t) };
                    pixels[y * TextureSize + x] = Color.FromArgb((int)(c[0] * shade), (int)(c[1] * shade), (int)(c[2] * shade)).ToArgb();
                }
            using (var bmp = new Bitmap(TextureSize, TextureSize, PixelFormat.Format32bppArgb))
            {
                var data = bmp.LockBits(new Rectangle(0, 0, TextureSize, TextureSize), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
                bmp.UnlockBits(data);
                using (var g = Graphics.FromImage(bmp))
                {
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    for (int i = 0; i < lines.Length; i++)
                    {
                        var type = spec.Paths[i].Type;
                        var color = type == Percorso.PISTABLUE ? Color.RoyalBlue : type == Percorso.PISTAROSSA ? Color.Red : type == Percorso.PISTANERA ? Color.Black : Color.DimGray;
                        using (var pen = new Pen(color, IsLift(type) ? 2 : 4))
                            g.DrawLines(pen, Enumerable.Range(0, lines[i].Length / 2).Select(k => new PointF((float)lines[i][2 * k] * TextureSize, (float)lines[i][2 * k + 1] * TextureSize)).ToArray());
                    }
                }
                using (var ms = new MemoryStream())
                {
                    bmp.Save(ms, ImageFormat.Jpeg);
                    return ms.ToArray();
                }
            }
        }

        static void Set(object o, string property, object value)
            => o.GetType().GetProperty(property, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(o, value);

        static byte[] Proto<T>(T value)
        {
            using (var ms = new MemoryStream())
            {
                Serializer.Serialize(ms, value);
                return ms.ToArray();
            }
        }

        // The app reads ints and doubles in big-endian order (IDeviceUtility.ReverseInt/ReverseDouble).
        static byte[] Be(int v) => Enumerable.Reverse(BitConverter.GetBytes(v)).ToArray();
        static byte[] Be(double v) => Enumerable.Reverse(BitConverter.GetBytes(v)).ToArray();

        static byte[] BigEndian(Action<BinaryWriter> write)
        {
            using (var ms = new MemoryStream())
            {
                using (var bw = new BinaryWriter(ms))
                    write(bw);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// A zip of the given entries with a fixed time stamp, so the same data gives the same bytes.
        /// </summary>
        static byte[] Zip(Dictionary<string, byte[]> entries)
        {
            using (var ms = new MemoryStream())
            {
                using (var zip = new ZipArchive(ms, ZipArchiveMode.Create))
                    foreach (var e in entries)
                    {
                        var entry = zip.CreateEntry(e.Key);
                        entry.LastWriteTime = new DateTimeOffset(2020, 1, 1, 0, 0, 0, TimeSpan.Zero);
                        using (var s = entry.Open())
                            s.Write(e.Value, 0, e.Value.Length);
                    }
                return ms.ToArray();
            }
        }
    }
}
