/*
 * Loads one terrain map and answers position, elevation and nearest-path queries on it. The
 * constructor runs LoadMap on a worker task while a second task creates the shared MapBackground
 * once, waits for both, publishes the instance as Map.ActualMap and only then throws if loading
 * failed. LoadMap reads the map's database row, then the elevation grid, the nearest-path tables,
 * the tree points and the protobuf-serialized junctions and paths. Junctions must be loaded before
 * paths because Path.LoadPath looks up its start junction. Positions convert between
 * longitude/latitude, normalized 0..1 coordinates and grid cells, with _NO as origin and
 * LngLatsize as extent.
 */
using App3.Domain;
using App3.Serializable;
using App3.sqlite;
using App3.Domain.Intefaces;
using GLComponents.Models;

using MvvmCross;
using ProtoBuf;
using ProtoBuf.Meta;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace App3
{
    public class Map
    {
        /// <summary>
        /// Assigned at the end of the constructor before the load-failure check, so it refers to
        /// the newest instance even when that constructor throws.
        /// </summary>
        public static Map ActualMap;
        /// <summary>
        /// Shared by every Map: the constructor creates it only while it is still null, so later
        /// maps reuse the first background.
        /// </summary>
        public static MapBackground MapBackground;
        public string MapName = "";
        public string MapDisplayName = "";
        public string MapDisplayNameShort
        {
            get {
                // Names longer than 18 characters become 16 characters plus "..", e.g. a
                // 20-character name shows as 18 characters; names of 17 or 18 characters are
                // returned whole.
                if (MapDisplayName.Length>18)
                    return MapDisplayName.Substring(0,16) + "..";
                else
                    return MapDisplayName;
            }
        }
        public int Width;
        public int Height;
        /// <summary>
        /// Computed as _SE minus _NO, so Heigth is negative when the south edge lies below the
        /// north edge; every conversion divides by it, so _NO still maps to 0 and _SE to 1.
        /// </summary>
        public DSize LngLatsize;
        public LngLat _NO;
        public LngLat _SE;

        /// <summary>
        /// Resolved from the MvvmCross container on every access rather than cached.
        /// </summary>
        public static IDeviceUtility DomainUtility { get => Mvx.IoCProvider.Resolve<IDeviceUtility>(); }

        public IOTK OTK { get => Mvx.IoCProvider.Resolve<IOTK>(); }
        /// <summary>
        /// Running extremes filled by LoadFromBinary; because the maximum starts at 0, a grid with
        /// no positive value keeps 0 and a max position at cell 0.
        /// </summary>
        double _maxAltitude = 0;
        double _minAltitude = 999999999999;
        
        private Elevation _altitudes;
        private Dictionary<int, Path> _listPath;
        private Dictionary<int, Raccordo> _listRaccs;

        private int idMap = 0;

        LngLat maxAltitudePosition;

        private int countryIndex;

        public static bool ProtobufInitialized = false;

        public double MaxSlope { get; set; } = 100.0;

        /// <summary>
        /// Nearest-path id per grid cell, one table per direction, both read lazily from halves of
        /// one buffer by LoadNeareastPathsTables.
        /// </summary>
        MapElementsTable MapElementsTableIncreasing = new MapElementsTable();
        MapElementsTable MapElementsTableDecreasing = new MapElementsTable();
        /// <summary>
        /// Any exception from LoadMap is swallowed inside the task and reported only after both
        /// tasks finish, as a generic "Map not Loaded" exception.
        /// </summary>
        public Map(int idMap)
        {

            this.idMap = idMap;
            bool notLoaded = false;
            var loadTask = Task.Run(() =>
            {
                try
                {
                    LoadMap();
                }
                catch(Exception e)
                {
                    notLoaded = true;
                }
            });
            var backgroundTask =Task.Run(() =>
            {
                if (MapBackground == null)
                {
                    MapBackground = new MapBackground();
                   
                }
            });
            // Both tasks must complete before the instance is published, so ActualMap never points
            // at a half-loaded map or a missing background.
            Task.WaitAll(loadTask, backgroundTask);
            ActualMap = this;
            if (notLoaded)
                throw new Exception("Map not Loaded");
        }

        public Elevation Altitudes { get { return _altitudes; } }

        public int IdMap { get => idMap; set => idMap = value; }

        public LngLat GetNO()
        {
            return _NO;
        }
        public LngLat GetSE()
        {
            return _SE;
        }
       
        public float[] ScreenBuffer
        {
            get { return _altitudes.ScreenElevation; }
        }
        public LngLat MaxAltitudePosition { get => maxAltitudePosition;}
        public double MaxAltitude { get => _maxAltitude; }
        public double MinAltitude { get => _minAltitude; }

        public List<Path> GetPaths()
        {
            // Returns a copy of the values taken under a lock on this instance; the other lookups
            // below do not lock.
            lock (this)
            {
                return _listPath.Values.ToList();
            }
        }
        public Path GetPathFromID(int id)
        {
            // Dictionary indexer, so an unknown id throws KeyNotFoundException instead of
            // returning null.
            return _listPath[id];
        }
        public List<Raccordo> GetRaccs()
        {
            return _listRaccs.Values.ToList();
        }
        public Raccordo GetRaccFromID(int id)
        {
            return _listRaccs[id];
        }
        /// <summary>
        /// Skips junctions whose name is empty or starts with an underscore; every other junction
        /// is returned in dictionary order.
        /// </summary>
        public List<Raccordo> GetRaccsToShow()
        {
            List<Raccordo> list = new List<Raccordo>();
            foreach(var t in _listRaccs)
            {
                var name = t.Value.Name;
                if (name.Length>0)
                {
                    if (name[0] == '_')
                    { continue; }
                }
                else
                {
                    continue;
                }
                list.Add(t.Value);
            }
            return list;
        }
        public int CountryIndex
        {
            get
            {
                return countryIndex;
            }
        }
        public double VerticalExaggeration { get; set; }
        /// <summary>
        /// Runs on the constructor's worker task. The order matters: VerticalExaggeration must be
        /// set before LoadFromBinary passes it to Elevation, and LoadFromBinary sets Width and
        /// Height, which LoadNeareastPathsTables uses to size its tables.
        /// </summary>
        private void LoadMap()
        {

            // Only the first row of the returned table is read; an empty table makes the indexer
            // throw, and the constructor turns that into "Map not Loaded".
            DataTable table = DBMapWrapper.Instance.GetAllDataFromID(idMap);

            double ON_Longitude = DBUtility.checkDouble(table.Rows[0][DbMapHelper.COLUMN_NAME_OVEST]);
            double SE_Longitude = DBUtility.checkDouble(table.Rows[0][DbMapHelper.COLUMN_NAME_EST]);
            double NO_Latitude = DBUtility.checkDouble(table.Rows[0][DbMapHelper.COLUMN_NAME_NORD]);
            double SE_Latitude = DBUtility.checkDouble(table.Rows[0][DbMapHelper.COLUMN_NAME_SUD]);
            VerticalExaggeration = DBUtility.checkDouble(table.Rows[0][DbMapHelper.COLUMN_NAME_VFACTOR]);

            _NO = new LngLat(ON_Longitude, NO_Latitude);
            _SE = new LngLat(SE_Longitude, SE_Latitude);
            LngLatsize = new DSize(_SE.Longitude - _NO.Longitude, _SE.Latitude - _NO.Latitude);
            countryIndex = DBUtility.checkInt(table.Rows[0][DbMapHelper.COLUMN_NAME_COUNTRY]);
            
            MapName =DBUtility.checkString( table.Rows[0][DbMapHelper.COLUMN_NAME_NOME]);
            MapDisplayName = DBUtility.checkString(table.Rows[0][DbMapHelper.COLUMN_NAME_NOME_TO_DISPLAY]);
            LoadFromBinary(ProjectUtility.GetMapSfcFromZip(MapName));
            LoadNeareastPathsTables(ProjectUtility.GetIncreaingDecreaingTableFromZip(MapName));
            LoadTreePoints(ProjectUtility.GetTreePointsFromZip(MapName));

            int oldIdMap = DBUtility.checkInt(table.Rows[0][DbMapHelper.COLUMN_NAME_IDMAPCopia]);
            // A stored value of -1 means the map uses its own id.
            oldIdMap = oldIdMap == -1 ? idMap : oldIdMap;
            // The PointF surrogate is added to the protobuf default model only for the first map
            // loaded; the static flag makes later maps skip the registration.
            if(!ProtobufInitialized)
                RuntimeTypeModel.Default.Add(typeof(PointF), false).SetSurrogate(typeof(App3.Serializable.PointSurrogate));
            ProtobufInitialized = true;
            MemoryStream stRacc = new MemoryStream(ProjectUtility.GetRaccordiFile(MapName));
            RaccordoList raccordolist = Serializer.Deserialize<RaccordoList>(stRacc);
            stRacc.Close();

            _listRaccs = new Dictionary<int, Raccordo>();
            // When two junctions share an ID, the first one read is kept and later ones are
            // dropped.
            foreach (var t in raccordolist.ListRaccordo) if (!_listRaccs.ContainsKey(t.ID)) _listRaccs.Add(t.ID, t);


            MemoryStream stPath = new MemoryStream(ProjectUtility.GetPathsFile(MapName));
            PathList pathsList = Serializer.Deserialize<PathList>(stPath);
            stPath.Close();

            foreach(var t in pathsList.ListPath)
            {
                // Must be set before LoadPath: the Path property initializer copied the static
                // Map.ActualMap during deserialization, and at that point it still refers to the
                // previous map or null, because this instance is published only after the
                // constructor's tasks finish.
                t.ActualMap = this;
                t.LoadPath();
            }

            DataTable dt = DBPathWrapper.Instance.GetAllPathIDFromMapID(oldIdMap);

            _listPath = new Dictionary<int, Path>();
            // Duplicate path IDs keep the first path, but every deserialized path, kept or not,
            // has already registered itself on its start junction in the loop above.
            foreach (var t in pathsList.ListPath) if (!_listPath.ContainsKey(t.ID)) _listPath.Add(t.ID, t);
        }


        /// <summary>
        /// Reads two header ints (width, height) and then Width*Height doubles in row-major order,
        /// storing each elevation and tracking min, max and the index of the first maximum. The
        /// index becomes a cell as (index % Width, index / Width): with Width 512, index 1030 gives
        /// cell (6, 2), which GetLngLatFromPoint then turns into a longitude/latitude.
        /// </summary>
        public void LoadFromBinary(Byte[] buffer)
        {
            var stream = new MemoryStream(buffer);
            BinaryReader br = new BinaryReader(stream);


            Width = DomainUtility.ReverseInt(br.ReadInt32());
            Height = DomainUtility.ReverseInt(br.ReadInt32());
            _altitudes = new Elevation(Width, Height, (float)VerticalExaggeration);
            int length = Width * Height;
            int maxAltitudeIndex = 0;
            for (int i = 0; i < length; i++)
            { 
                double value = DomainUtility.ReverseDouble(br.ReadDouble());
                _altitudes.SetElevation(i, value);
                // Strict comparison keeps the first cell that reaches the maximum.
                if (value > _maxAltitude)
                {
                    maxAltitudeIndex = i;
                    _maxAltitude = value;
				}
                if (value < _minAltitude) _minAltitude = value;
            }
            PointF maxAltitudeScreenPosition = new PointF(maxAltitudeIndex % Width, maxAltitudeIndex / Width);
            maxAltitudePosition = GetLngLatFromPoint(maxAltitudeScreenPosition);
            br.Close();

            _altitudes.CalculateScreenPoints();
        }

        public List<Point> Treepoints { get; set; } 
        /// <summary>
        /// The header count is divided by two to give the number of records, each of four ints: x
        /// and y are kept, while the next two are read only to advance the reader. A count of 10
        /// therefore reads 5 records of 16 bytes. A null buffer leaves Treepoints unset.
        /// </summary>
        private void LoadTreePoints(Byte[] buffer)
        {
            if (buffer == null)
                return;
            var stream = new MemoryStream(buffer);
            BinaryReader br = new BinaryReader(stream);
            int length = DomainUtility.ReverseInt(br.ReadInt32());
            Treepoints = new List<Point>();
            int size = length/2;
            for (int i = 0; i < size; i++)
            {
                int x = DomainUtility.ReverseInt(br.ReadInt32());
                int y = DomainUtility.ReverseInt(br.ReadInt32());
                int a = br.ReadInt32();
                int s = br.ReadInt32();
                Treepoints.Add(new Point(x,y));
            }
            br.Close();
        }
        /// <summary>
        /// The decreasing table reads from offset 0 and the increasing table from half the buffer
        /// length; both readers wrap the same MemoryStream, which works because each lookup sets
        /// the stream position before reading.
        /// </summary>
        private void LoadNeareastPathsTables(Byte[] buffer)
        {
            var stream = new MemoryStream(buffer);
            
            MapElementsTableDecreasing.Initialize(Width, Height);
            MapElementsTableDecreasing.SetMemoryStream(stream,0);

            MapElementsTableIncreasing.Initialize(Width, Height);
            MapElementsTableIncreasing.SetMemoryStream(stream,buffer.Length / 2);
        }

        /// <summary>
        /// Converts a grid cell to longitude/latitude: with Width 512, x = 256 gives _NO.Longitude
        /// plus half the longitude span.
        /// </summary>
        private LngLat GetLngLatFromPoint(PointF point)
        {
            return new LngLat((double)point.X / (double)Width * LngLatsize.Width + _NO.Longitude,
                         (double)point.Y / (double)Height * LngLatsize.Heigth + _NO.Latitude
                         );
        }
        /// <summary>
        /// Unlike GetLngLatFromPoint, expects coordinates already normalized to 0..1, so 0.5 is
        /// halfway across the map.
        /// </summary>
        public LngLat GetLngLat(PointF point)
        {
            return new LngLat(point.X * LngLatsize.Width + _NO.Longitude,
                              point.Y * LngLatsize.Heigth + _NO.Latitude);
        }
        /// <summary>
        /// Inverse of GetLngLatFromPoint with truncation, clamped into the grid, so a longitude
        /// east of _SE maps to column Width - 1 and one west of _NO to column 0.
        /// </summary>
        private Point GetPointFromLngLat(LngLat LngLat)
        {
            Point nearestPoint = new Point((int)((LngLat.Longitude - _NO.Longitude) / LngLatsize.Width * Width),
             (int)((LngLat.Latitude - _NO.Latitude) / LngLatsize.Heigth * Height));
            int x = nearestPoint.X;
            int y = nearestPoint.Y;
            if (!(x < Width)) x = Width - 1;
            if (!(y < Height)) y = Height - 1;
            if (x < 0) x = 0;
            if (y < 0) y = 0;
            return new Point(x,y);
        }
        public int GetNearestPath(bool increasing, LngLat LngLat)
        {
            Point point = GetPointFromLngLat(LngLat);

            if(increasing)
            return MapElementsTableIncreasing.getMapElement(point.X, point.Y);
            else
                return MapElementsTableDecreasing.getMapElement(point.X, point.Y);

        }
        /// <summary>
        /// Takes normalized 0..1 coordinates and scales them to grid cells by truncation before the
        /// table lookup.
        /// </summary>
        public int GetNearestPath(bool increasing, float x, float y)
        {
            Point point = new Point((int)((double)x * Width), (int)((double)y * Height));
            if (increasing)
                return MapElementsTableIncreasing.getMapElement(point.X, point.Y);
            else
                return MapElementsTableDecreasing.getMapElement(point.X, point.Y);

        }

        /// <summary>
        /// Normalized coordinates are truncated to a cell and clamped, so values at or past 1 read
        /// the last row or column.
        /// </summary>
        public float GetScreenElevation(float x,float y)
        {
            int xx = (int)(x *Width);
            int yy = (int)(y*Height);
            if (!(xx < Width)) xx = Width - 1;
            if (!(yy<Height)) yy = Height - 1;
            if (xx < 0) xx = 0;
            if (yy < 0) yy = 0;
            return (float)_altitudes.GetScreenElevation(xx, yy);
        }
        /// <summary>
        /// Takes grid coordinates, not normalized ones: they are clamped to the grid and then
        /// truncated to integers.
        /// </summary>
        public float GetElevation(float xx, float yy)
        {
            if (xx >= Width) xx = Width - 1;
            if (yy >= Height) yy = Height - 1;
            if (xx < 0) xx = 0;
            if (yy < 0) yy = 0;
            return (float)_altitudes.GetElevation((int)xx, (int)yy);
        }

        /// <summary>
        /// Unlike GetScreenElevation, a position outside the grid is not clamped; it yields 0, as
        /// does any exception from the elevation lookup.
        /// </summary>
        public float GetScreenElevationFromLngLat(LngLat LngLat)
        {

            Point nearestPoint = new Point((int)((LngLat.Longitude - _NO.Longitude) / LngLatsize.Width * Width), (int)((LngLat.Latitude - _NO.Latitude) / LngLatsize.Heigth * Height));
            try
            {
                if (nearestPoint.X >= 0 && nearestPoint.X < Width && nearestPoint.Y >= 0 && nearestPoint.Y < Height)
                    return  (float)_altitudes.GetScreenElevation(nearestPoint.X, nearestPoint.Y);
            }
            catch {

            }
            return 0f;
        }

        public IVector3 GetScreenPointFromLngLat(LngLat LngLat)
        {
            float height = GetScreenElevationFromLngLat( LngLat);

            // Math.Abs keeps x and y in 0..1 even when the latitude span is negative; z is the
            // screen elevation of the nearest cell.
            var retVector_ = OTK.CreateVector3((float)Math.Abs((LngLat.Longitude - _NO.Longitude) / LngLatsize.Width) , (float)Math.Abs((LngLat.Latitude - _NO.Latitude) / LngLatsize.Heigth) , height);

            return retVector_;
        }
        /// <summary>
        /// Positions that fall outside the grid, or whose lookup throws, return 0.
        /// </summary>
        public float GetElevationFromLngLat(LngLat LngLat)
        {
            Point nearestPoint = new Point((int)((LngLat.Longitude - _NO.Longitude) / LngLatsize.Width * Width), (int)((LngLat.Latitude - _NO.Latitude) / LngLatsize.Heigth * Height));
            try
            {
                if (nearestPoint.X > 0 && nearestPoint.X < Width && nearestPoint.Y > 0 && nearestPoint.Y < Height)
                    return  (float)_altitudes.GetElevation(nearestPoint.X, nearestPoint.Y);
            }catch
            {

            }
            return 0;
        }


        /// <summary>
        /// Lazily caches one int per cell: the first request for a cell seeks to offset + index*4
        /// in the shared stream, reads and byte-reverses an int, and stores it. With w = 512, cell
        /// (3, 2) has index 1027 and is read at offset + 4108.
        /// </summary>
        class MapElementsTable
		{
            int w;
            int h;
            BinaryReader mstream;
            int offset;
            int?[] matrix;
            public void Initialize(int w,int h)
            {
                this.w = w;
                this.h = h;
                matrix = new Int32?[w * h];
			}

            public void SetMemoryStream(MemoryStream mstream, int offset)
            {
                this.mstream = new BinaryReader(mstream);
                this.offset = offset;
			}

            public int getMapElement(int x,int y)
            {
                int index = x + y * w;
                if (!matrix[index].HasValue)
                {
                    mstream.BaseStream.Position = offset;
                    mstream.BaseStream.Position += index*4;
                    matrix[index] = DomainUtility.ReverseInt(mstream.ReadInt32());
                }
                return matrix[index].Value;
            }
		}
    }
    /// <summary>
    /// Background surface shared by all maps: an 8-byte header (width, height) followed by one
    /// double per cell, read on demand. GetFloatValueFromIndex seeks to 8 + index*8 and returns
    /// value / 4000 * AmplFactor, so index 0 reads byte 8, and a value of 2000 with AmplFactor 1
    /// gives 0.5. Any read error yields 0.
    /// </summary>
    public class MapBackground : GLRendering.GLComponents.IVectorSource
    {
        public int Width;
        public int Height;

        BinaryReader _br;
        public IDeviceUtility DomainUtility { get => Mvx.IoCProvider.Resolve<IDeviceUtility>(); }
        public MapBackground()
        {
            OpenBinary(ProjectUtility.getBackgroundSurface());
        }


        void OpenBinary(Byte[] buffer)
        {
            // The reader is created once; a second call keeps the first buffer.
            if (_br == null)
            {
                _br = new BinaryReader(new MemoryStream(buffer));
                Width = DomainUtility.ReverseInt(_br.ReadInt32());
                Height = DomainUtility.ReverseInt(_br.ReadInt32());
            }
        }

        public float AmplFactor { get; set; }
        public float GetFloatValueFromIndex(int index)
        {
            try
            {
                _br.BaseStream.Position = 8 + index * 8;
                var value = DomainUtility.ReverseDouble(_br.ReadDouble());
                return (float)(value / 4000.0 * AmplFactor);
            }
            catch
            {
                return 0;
            }
        }
        public int Length
        {
            get { return Width * Height; }
        }
    }

    /// <summary>
    /// Serialized path: _ScreenPath stores points in a 0..512 grid, and the unserialized _path of
    /// longitude/latitude is rebuilt from it by LoadPath.
    /// </summary>
    [ProtoContract]
    public class Path : InTheMap
    {
        LngLat[] _path;

        [ProtoMember(1)]
        PointF[] _ScreenPath { get; set; }

        [ProtoMember(2)]
        public int ID { get; set; }

        [ProtoMember(3)]
        string NameDisplay { get; set; } = " ";

        [ProtoMember(4)]
        int StartRaccordoID { get; set; }
        [ProtoMember(5)]
        int EndRaccordoID { get; set; }

        [ProtoMember(6)]
        string PathName { get; set; } = " ";

        [ProtoMember(7)]
        private Percorso TipoPercorso { get; set; }

        private bool selectionEnabled = true;

        Raccordo startR;
        Raccordo endR;

        /// <summary>
        /// The initializer captures the static map at construction time; Map.LoadMap overwrites it
        /// before calling LoadPath.
        /// </summary>
        public Map ActualMap { get; set; } = Map.ActualMap;

        public Path()
        {

        }
        public Path(List<LngLat> coords, Map map)
        {
            LoadPath(coords);
        }
        public bool SelectionEnabled
        {
            get { return selectionEnabled; }
            set { selectionEnabled = value; }
        }
        public GLRendering.GLComponents.BitmapAndTexture batButton { get; set; }
        public GLRendering.GLComponents.GLPath GLPath { get; set; }
        public GLRendering.GLComponents.GLBase GLTag { get; set; }
        /// <summary>
        /// Registers this path as starting at its start junction, so junctions must be loaded
        /// first, and converts each stored point by dividing by 512 and mapping the normalized
        /// point through ActualMap.GetLngLat.
        /// </summary>
        public void LoadPath()
        {
            Raccordo Start = ActualMap.GetRaccFromID(StartRaccordoID);
            Start.addStartingPath(this);
            _path = new LngLat[_ScreenPath.Length];
            _path = _ScreenPath.Select((item) => ( ActualMap.GetLngLat(new PointF(item.X / 512f, item.Y / 512f)))).ToArray();
        }
        public void LoadPath(List<LngLat> coords)
        {
            _path = coords.ToArray();
            _path = ProjectUtility.InterpolationLngLat(_path, 50);
        }

        /// <summary>
        /// An empty NameDisplay gives PathName. Otherwise NameDisplay is used only when its first
        /// character parses as an int, e.g. "3A" returns "3A", while the default " " falls back to
        /// PathName.
        /// </summary>
        public string GetName()
        {
            if (NameDisplay == "")
                return PathName;
            else
            {
                int i;
                bool isint = int.TryParse(NameDisplay.Substring(0, 1), out i);
                if (isint == true)
                    return NameDisplay;
                else
                    return PathName;
            }
        }
        public string PathNameShort
        {
            get {
                var name = GetName();
                // Names longer than 6 characters keep 4 characters plus "..", e.g. "Panorama"
                // becomes "Pano..".
                if(name.Length>6)
                {
                    return name.Substring(0,4) + "..";
                }
                return name;
            }

        }

        /// <summary>
        /// Same rule as GetName, except that a NameDisplay not starting with a digit is appended,
        /// e.g. PathName "Alpha" and NameDisplay "Top" give "Alpha-Top".
        /// </summary>
        public string GetNameComplete()
        {
            if (NameDisplay == "")
                return PathName;
            else
            {
                int i;
                bool isint = int.TryParse(NameDisplay.Substring(0, 1), out i);
                if (isint == true)
                    return NameDisplay;
                else
                    return PathName + "-" + NameDisplay;
            }
        }
        public GLRendering.GLComponents.Interfaces.IImage GetLogoPath()
        {
            return ProjectUtility.DeviceUtility.GetImagePercorso(TipoPercorso);
            
        }
        public Raccordo getStartRaccordo()
        {
           
            // Looks up the junction by ID on the map each time rather than returning the value
            // stored by setStartRaccordo.
            return ActualMap.GetRaccFromID(StartRaccordoID);
        }
        public Raccordo getEndRaccordo()
        {
            
            return ActualMap.GetRaccFromID(EndRaccordoID);
        }

        public void setStartRaccordo(Raccordo racc)
        {
            startR = racc;
        }
        public void setEndRaccordo(Raccordo racc)
        {
            endR = racc;
        }
        public Percorso GetTipoPercorso()
        {
            return TipoPercorso;
        }

        public void SetTipoPercorso(Percorso tipopercorso)
        {
            TipoPercorso = tipopercorso;
        }

        public GLComponents.Interfaces.IColor GetColorPath()
        {
            // White is the fallback for any type not listed in the switch.
            GLComponents.Interfaces.IColor color = ProjectUtility.ColorFactory.FromRGBA(255, 255, 255, 255);

            switch (GetTipoPercorso())
            {

                case Percorso.PISTABLUE:
                    color = ProjectUtility.GetBlueGraphColor();
                    break;
                case Percorso.PISTAROSSA:
                    color = ProjectUtility.GetRedGraphColor();
                    break;
                case Percorso.PISTANERA:
                    color = ProjectUtility.ColorFactory.FromRGBA(0, 0, 0, 255);
                    break;
                case Percorso.FUNIVIA:
                case Percorso.SEGGIOVIA:
                case Percorso.SKYLIFT:
                case Percorso.USERPATH:
                    color = ProjectUtility.ColorFactory.FromColor(System.Drawing.Color.GreenYellow);
                    break;
            }
            return color;
        }


        /// <summary>
        /// Normalizes a path point to 0..1 relative to the map corners, taking absolute values and
        /// capping at 1, so a point halfway along the longitude span gives x = 0.5.
        /// </summary>
        private PointF GetPathPoint(int i)
        {
            float x = (float)Math.Abs((_path[i].Longitude - ActualMap._NO.Longitude) / ActualMap.LngLatsize.Width);
            x = x> 1 ? 1 : x;
            float y = (float)Math.Abs((_path[i].Latitude - ActualMap._NO.Latitude) / ActualMap.LngLatsize.Heigth);
            y = y > 1 ? 1 : y;

            return new PointF(x, y);
        }
        public PointF GetMediumScreenPoint()
        {
            // Uses the middle index, e.g. index 2 for a 5-point path.
            return GetPathPoint(_path.Length / 2);
        }
        public PointF[] GetScreenPath()
        {
            PointF[] outpath = new PointF[_path.Length];
            for (int i = 0; i < _path.Length; i++)
            {
                outpath[i] = GetPathPoint(i);
            }
            return outpath;
        }

        public LngLat[] getPathCoord()
        {
            return _path;
        }

        public double[] getPathAltitudes()
        {
            return ProjectUtility.GetAltitudeFromCoords(15, 100, _path);
        }
        /// <summary>
        /// Rounds the elevation of the first point to whole units; an empty path returns 0.
        /// </summary>
        public double getFirstAltitude()
        {
            if (_path.Length != 0)
            {
                double altitude = Math.Round(ActualMap.GetElevationFromLngLat(_path[0]));
                return (float)altitude;
            }
            return 0;
        }
        public double getLastAltitude()
        {
            if (_path.Length != 0)
            {
                double altitude = Math.Round(ActualMap.GetElevationFromLngLat(_path[(_path.Length - 1)]));
                return (float)altitude;
            }
            return 0;
        }
        public float GetLenghtInMeters()
        {
            return (float)Math.Round(ProjectUtility.getDistanzaPercorsaFromCoordinate(_path), 2);
        }
        /// <summary>
        /// Reads a count and then one longitude/latitude pair of doubles per point into a new
        /// array; the local array shadows the field, so this path's own coordinates are not
        /// changed.
        /// </summary>
        public LngLat[] LoadPathFromBinary(string MapName, string PathName)
        {
            Byte[] buffer = ProjectUtility.GetPathPthFromZip(MapName, PathName);
            BinaryReader br = new BinaryReader(new MemoryStream(buffer));
            int N = ProjectUtility.DeviceUtility.ReverseInt(br.ReadInt32());
            LngLat[] _path = new LngLat[N];
            
            for (int i = 0; i < N; i++)
            {
                _path[i] = new LngLat();
                _path[i].Longitude = ProjectUtility.DeviceUtility.ReverseDouble(br.ReadDouble());
                _path[i].Latitude = ProjectUtility.DeviceUtility.ReverseDouble(br.ReadDouble());
            }
            br.Close();
            return _path;
        }
    }
    /// <summary>
    /// Serialized junction between paths; StartingPaths is filled by Path.LoadPath, and both lists
    /// are created in the constructor.
    /// </summary>
    [ProtoContract]
    public class Raccordo : InTheMap
    {
        public List<Path> StartingPaths;
        public List<Path> EndingPaths;

        [ProtoMember(1)]
        public int ID { get; set; }
        [ProtoMember(2)]
        public String Name { get; set; }
        [ProtoMember(3)]
        LngLat Position { get; set; }
        public GLRendering.GLComponents.GLBase GLTag { get; set; }
        public GLRendering.GLComponents.BitmapAndTexture batButton { get; set; }

        public bool SelectionEnabled
        {
            get { return selectionEnabled; }
            set { selectionEnabled = value; }
        }

        private bool selectionEnabled = true;

        public Raccordo()
        {
            StartingPaths = new List<Path>();
            EndingPaths = new List<Path>();
        }

        public LngLat GetLngLat()
        {
            return Position;
        }

        public void addStartingPath(Path path)
        {
            StartingPaths.Add(path);
        }
        public void addEndingPath(Path path)
        {
            EndingPaths.Add(path);
        }
        PointF mediumpoint;
        public PointF GetMediumScreenPoint()
        {
            // Uses the static Map.ActualMap rather than a map of its own, and keeps the normalized
            // x and y of the resulting vector, dropping the elevation.
            var screenPoint = Map.ActualMap.GetScreenPointFromLngLat(Position);
            mediumpoint = new PointF(screenPoint.X, screenPoint.Y);
            return mediumpoint;
        }
    }



}
