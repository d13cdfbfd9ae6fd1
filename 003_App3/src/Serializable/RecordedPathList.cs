/*
 * Holds the ordered sub-paths of one recorded run on a map, computes run-wide statistics from
 * them, and persists them to a binary file plus database rows. SaveOnFile first inserts a run row
 * whose new ID becomes IdRun. Serialize then writes the version, the path count, each path
 * preceded by a sub-path database row that records its file offset, and finally the sleeping and
 * running times. Deserialize reads the same layout back, merging consecutive paths that share an
 * associated path ID. SpeedAndPosition is the per-sample record of position, speed, altitude and
 * time, with its own binary layout.
 */
using App3.Domain;
using App3.sqlite;
using GLRendering;
using MoreLinq;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using App3.Domain.JSONCommunication;

namespace App3.Serializable
{
    public class RecordedPathList : ISerializable
    {
        /// <summary>
        /// Supplies IdMap for the run row written in SaveOnFile.
        /// </summary>
        Map _map;

        /// <summary>
        /// Sub-paths in recording order; Duration, the sub-path rows in Serialize and the ID merge
        /// in Deserialize all rely on this order.
        /// </summary>
        List<RecordedPath> listRP = new List<RecordedPath>();

        public List<RecordedPath> ListPaths
        {
            get { return listRP; }
        }

        /// <summary>
        /// Database ID of the run, set by the two-argument constructor or by SaveOnFile. It is the
        /// key for PerformanceWebID and is stored in every sub-path row.
        /// </summary>
        private int _IdRun;
        private int IdRun
        {
            get { return _IdRun; }
            set { _IdRun = value; }
        }

        public TimeSpan TimeSleeping { get; set; }
        public TimeSpan TimeRunning { get; set; }

        /// <summary>
        /// Span from the first path's start to the last path's end, e.g. 10:00 to 11:30 gives 90
        /// minutes; an empty list gives zero.
        /// </summary>
        public TimeSpan Duration {get {
            if (listRP.Count < 1)                
                return new TimeSpan(0);
            return listRP[listRP.Count - 1].FinalTime - listRP[0].StartTime;
            } }
        /// <summary>
        /// Format version written as the file header; values above 1 add the trailing sleeping and
        /// running times.
        /// </summary>
        private static int serialVersionUID = 2;
        /// <summary>
        /// Cached web ID, returned when the database has no row for IdRun.
        /// </summary>
        private string performanceWebID=null;

        public RecordedPathList(Map map, int idRun)
        {
            this.IdRun = idRun;
            Initialize(map);
        }        
        public int size()
        {
            return listRP.Count;
        }
        public RecordedPath GetAt(int index)
        {
            return listRP[index];
        }
        public RecordedPathList(Map map)
        {

            Initialize(map);
        }
        public Boolean Contains(RecordedPath rp)
        {
            return listRP.Contains(rp);
        }

        /// <summary>
        /// Appends the file's paths to any already in the list, since Deserialize does not clear
        /// it.
        /// </summary>
        public void LoadFromFile(string filepath)
        {
            BinaryReader reader = new System.IO.BinaryReader(System.IO.File.OpenRead(filepath));
            this.Deserialize(reader);
            reader.Close();
        }

        /// <summary>
        /// Collects the photos held by each in-memory path, in path order; no database query
        /// happens here.
        /// </summary>
        public List<PhotoPos> GetAllPhotoFromDB()
        {
            List<PhotoPos> returnValue = new List<PhotoPos>();
            foreach (RecordedPath rp in listRP)
            {
                foreach (PhotoPos photo in rp.listPhoto)
                    returnValue.Add(photo);
            }
            return returnValue;
        }

        /// <summary>
        /// Returns -1 without touching the database or the file when no paths remain after
        /// trimming; otherwise returns the new run ID.
        /// </summary>
        public int SaveOnFile(string filepath, string name="")
        {
            if (listRP.Count > 0)
                RemoveIfInconsistent(listRP[listRP.Count- 1]);
            if (listRP.Count == 0)
                return -1;
            DBRecordedPathWrapper dbWrapper = DBRecordedPathWrapper.Instance;
            // IdRun must be assigned before Serialize, because each sub-path row written there
            // stores this.IdRun as its run ID. The stop time is the moment of saving, and only the
            // file name, not its directory, is stored.
            this.IdRun = (int)dbWrapper.NewRecord(
                 new string[] { DBRecordedPathHelper.COLUMN_NAME_DATETIME_START, DBRecordedPathHelper.COLUMN_NAME_DATETIME_STOP, DBRecordedPathHelper.COLUMN_NAME_FILEPATH,DBRecordedPathHelper.COLUMN_NAME_IDMAP,DBRecordedPathHelper.COLUMN_NAME_NOME },
                 new object[] { this.listRP[0].StartTime,System.DateTime.Now,System.IO.Path.GetFileName(filepath),_map.IdMap,name }
                  );
            BinaryWriter writer = new System.IO.BinaryWriter(System.IO.File.Create(filepath));

            // Takes the same instance lock as AddRP, so no path is appended while the list is
            // being written.
            lock (this){
                Serialize(writer);
            }
            writer.Close();
            return IdRun;
            
        }
        /// <summary>
        /// The getter queries the stored web ID for IdRun on every access and falls back to the
        /// cached value when no row matches. The setter caches any value but writes only non-null
        /// values to the database.
        /// </summary>
        public string PerformanceWebID {
            get {
                var datatable=DBRecordedPathWrapper.Instance.
                    GetSomeDataFromID(new string[] { DBRecordedPathHelper.COLUMN_NAME_PERFORMANCE_WEBID },IdRun);
                if(datatable.Rows.Count>0)
                    performanceWebID = DBUtility.checkString(datatable.Rows[0][DBRecordedPathHelper.COLUMN_NAME_PERFORMANCE_WEBID]);
                return performanceWebID;
            }
            set { 
                performanceWebID = value;
                if (value != null)
                    DBRecordedPathWrapper.Instance.
                    UpdateWhereID(IdRun, new string[] { DBRecordedPathHelper.COLUMN_NAME_PERFORMANCE_WEBID },
                        new object[] { value });
                    } 
        }

        /// <summary>
        /// Uploads only when no web ID is stored yet, so calls after a successful upload send
        /// nothing. The returned GUID is persisted through the PerformanceWebID setter.
        /// </summary>
        public async Task PublishPerformance()
        {
            if (String.IsNullOrEmpty(this.PerformanceWebID))
            {
                string PerformanceGuid = await PerformanceRequest.SendPerformance(this);
                PerformanceWebID = PerformanceGuid;
            }
        }

        

        private void Initialize(Map map)
        {
            _map = map;
        }


        /// <summary>
        /// Ignores a path already in the list. Before appending, the current last path is dropped
        /// if it holds fewer than five points. A short tail is therefore discarded only when a
        /// newer path arrives or the run is saved.
        /// </summary>
        public void AddRP(RecordedPath rp)
        {
            lock (this)
            {
                if (!listRP.Contains(rp))
                {
                    if (listRP.Count > 0)
                        RemoveIfInconsistent(listRP[listRP.Count - 1]);
                    listRP.Add(rp);

                }
            }
        }
        /// <summary>
        /// A path with 0 to 4 points is removed; one with 5 or more stays.
        /// </summary>
        void RemoveIfInconsistent(RecordedPath rp)
        {
            if (rp.size() < 5)
            {
                listRP.Remove(rp);
            }
        }

        public LngLat TotalmaxSpeedPosition
        {
            get
            {
                // MoreLinq MaxBy can yield several tied maxima; FirstOrDefault takes the one from
                // the earliest path.
                SpeedAndPosition maxSp = listRP.Select(rp => rp.GetMaxSpeed()).MaxBy(x => x.speed).FirstOrDefault();
                return maxSp.position;
            }
        }
        public LngLat TotalminSpeedPosition
        {
            get
            {
                SpeedAndPosition minSp = listRP.Select(rp => rp.GetMinSpeed()).MinBy(x => x.speed).FirstOrDefault();
                return minSp.position;
            }
        }
        public double TotalmaxSlope
        {
            // Slopes are computed over the samples of all paths concatenated in list order.
            get { return ProjectUtility.GetPendenzeFromElevations(GetTotalSpeedsAndPos()).Max(x => x); }
        }
        public LngLat TotalmaxAltitudePosition
        {
            get
            {
                SpeedAndPosition maxSp = listRP.Select(rp => rp.GetMaxAltitude()).MaxBy(x => x.altitude).FirstOrDefault();
                return maxSp.position;
            }
        }
        public LngLat TotalminAltitudePosition
        {
            get
            {
                SpeedAndPosition minSp = listRP.Select(rp => rp.GetMinAltitude()).MinBy(x => x.altitude).FirstOrDefault();
                return minSp.position;
            }
        }

        public int GetNPaths()
        {
            // Counts paths typed PISTABLUE, PISTAROSSA or PISTANERA; every other type is excluded.
            return listRP.Count(rp => rp.getTipoPercorso() == Percorso.PISTABLUE || rp.getTipoPercorso() == Percorso.PISTAROSSA || rp.getTipoPercorso() == Percorso.PISTANERA);
        }
        public int GetNPathsBlue()
        {
            return listRP.Count(x => x.getTipoPercorso() == Percorso.PISTABLUE);
        }
        public int GetNPathsRed()
        {
            return listRP.Count(x => x.getTipoPercorso() == Percorso.PISTAROSSA);
        }
        public int GetNPathsBlack()
        {
            return listRP.Count(x => x.getTipoPercorso() == Percorso.PISTANERA);
        }
        public int GetNPathsCableways()
        {
            // Sum of the SEGGIOVIA, FUNIVIA and SKYLIFT counts; each path has one type, so none is
            // counted twice.
            int returnValue = listRP.Count(x => x.getTipoPercorso() == Percorso.SEGGIOVIA);
            returnValue += listRP.Count(x => x.getTipoPercorso() == Percorso.FUNIVIA);
            returnValue += listRP.Count(x => x.getTipoPercorso() == Percorso.SKYLIFT);
            return returnValue;
        }
        public float GetDislevelTraveled()
        {
            float dislivello = 0;
            foreach (RecordedPath rp in listRP)
            {
                if (rp.getTipoPercorso() == Percorso.PISTABLUE || rp.getTipoPercorso() == Percorso.PISTAROSSA || rp.getTipoPercorso() == Percorso.PISTANERA)
                {
                    // The drop is the first altitude minus the last and is added only when
                    // positive. A path from 2100 to 1800 adds 300, while one ending higher adds
                    // nothing.
                    float disl = rp.GetFirstPosition().altitude - rp.GetLastPosition().altitude;
                    if (disl > 0)
                        dislivello += disl;
                }
            }
            return dislivello;
        }
        public float GetDistanceTraveled()
        {
            float returnvalue = 0;
            foreach (RecordedPath rp in listRP)
                returnvalue += rp.GetDistanceTraveled();
            return returnvalue;
        }
        public float GetTotalMeanSpeed()
        {
            float returnvalue = 0;
            foreach (RecordedPath rp in listRP)
                returnvalue += rp.GetMeanSpeed().speed;
            // Unweighted mean of the per-path mean speeds, so a short path weighs as much as a
            // long one. With no paths this is 0f/0 and yields NaN.
            return returnvalue / listRP.Count;
        }
        public float GetTotalMaxSpeed()
        {
            // Enumerable.Max throws InvalidOperationException when there are no paths; the same
            // holds for the other total min and max methods.
            float returnvalue = listRP.Select(rp => rp.GetMaxSpeed()).Max(x => x.speed);
            return returnvalue;
        }
        public float GetTotalMinSpeed()
        {
            float returnvalue = listRP.Select(rp => rp.GetMinSpeed()).Min(x => x.speed);
            return returnvalue;
        }
        public float GetTotalMeanAltitude()
        {
            float returnvalue = 0;
            foreach (RecordedPath rp in listRP)
                returnvalue += rp.GetMeanAltitude().altitude;
            return returnvalue / listRP.Count;
        }
        public float GetTotalMaxAltitude()
        {
            float returnvalue = listRP.Select(rp => rp.GetMaxAltitude()).Max(x => x.altitude);
            return returnvalue;
        }
        public float GetTotalMinAltitude()
        {
            float returnvalue = listRP.Select(rp => rp.GetMinAltitude()).Min(x => x.altitude);
            return returnvalue;
        }

        public List<double> GetTotalSpeeds()
        {
            List<double> returnList = listRP.SelectMany(rp => rp.GetSpeeds()).ToList<double>();
            return returnList;
        }


        public List<SpeedAndPosition> GetTotalSpeedsAndPos()
        {
            List<SpeedAndPosition> returnList = listRP.SelectMany(rp => rp.GetAllSpeedsAndPos()).ToList<SpeedAndPosition>();
            return returnList;
        }

        public List<LngLat> GetTotalLngLats()
        {
            List<LngLat> returnList = listRP.SelectMany(rp => rp.GetAllSpeedsAndPos()).
                Select(sp => sp.position).
                ToList<LngLat>();
            return returnList;
        }
        public List<double> GetTotalAltitudes()
        {
            List<double> returnList = listRP.SelectMany(rp => rp.GetAltitudes()).
                ToList<double>();
            return returnList;
        }
        public List<double> GetTotalSlopes()
        {
            return ProjectUtility.GetPendenzeFromElevations(GetTotalSpeedsAndPos()).ToList();
        }

        /// <summary>
        /// Merges every path with at most nThreashold points into a neighbour. It is appended to
        /// the end of the previous path, or, when it is the first path, prepended to the next one.
        /// The short path is then removed, and i is decremented so the element that slid into its
        /// slot is checked too. A lone short path with no neighbour is removed without being
        /// merged. Example: with threshold 3 and sizes 10, 2, 8, the second path joins the first,
        /// and the loop next examines the former third path at index 1.
        /// </summary>
        public void FiltraPercorsi(int nThreashold)
        {
            for (int i = 0; i < listRP.Count; i++)
            {
                RecordedPath rp = listRP[i];
                if (listRP[i].size() <= nThreashold)
                {
                    if (i > 0)
                        listRP[i - 1].AddRecordedPathAtEnd(rp);
                    else
                        if (i + 1 < listRP.Count)
                        listRP[i + 1].AddRecordedPathAtStart(rp);
                    listRP.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// Each sub-path row records the stream position just before that path's bytes, so the path
        /// can be located in the file by offset. The new row ID is then passed into the path's own
        /// serialization.
        /// </summary>
        public void Serialize(BinaryWriter bw)
        {
            bw.Write(serialVersionUID);

            bw.Write(listRP.Count);

            foreach (var rp in listRP)
            {
                DBSubRecordedPathWrapper dbWrapper = DBSubRecordedPathWrapper.Instance;
                int IdSubPath =(int)dbWrapper.NewRecord(
                    new string[] 
                    { 
                        DBSubRecordedPathHelper.COLUMN_NAME_FILEPOS,
                        DBSubRecordedPathHelper.COLUMN_NAME_PATHID,
                        DBSubRecordedPathHelper.COLUMN_NAME_RUNID,
                        DBSubRecordedPathHelper.COLUMN_NAME_TIME_START,
                        DBSubRecordedPathHelper.COLUMN_NAME_TIME_ELAPSED
                    },
                    new object[] 
                    { 
                        bw.BaseStream.Position,
                        rp.IDPathAssociated,
                        this.IdRun,
                        rp.StartTime, 
                        (rp.get(rp.size()-1).GetTimeDetected()-rp.StartTime).TotalSeconds
                    }
                    );
                rp.Serialize(bw, IdSubPath, this.IdRun);
            }
            // True for the current version 2, so new files end with two doubles holding
            // milliseconds.
            if (serialVersionUID > 1)
            {
                bw.Write(TimeSleeping.TotalMilliseconds);
                bw.Write(TimeRunning.TotalMilliseconds);
            }
        }

        /// <summary>
        /// Piste count per hour over Duration, rounded to two decimals: 6 paths in 90 minutes gives
        /// 6 / 90 * 60 = 4.0.
        /// </summary>
        public double GetSlopesAtH()
        {
            return Math.Round(((double)this.GetNPaths()) / (this.Duration.TotalMinutes) * 60, 2);
        }

        public void Deserialize(BinaryReader br)
        {
            // The header version is read into a local that shadows the static field, so the file's
            // own version decides whether the trailing times are read.
            float serialVersionUID = br.ReadInt32();

            int size = br.ReadInt32();
            for (int i = 0; i < size; i++)
            {
                RecordedPath newRecPath = new RecordedPath();
                newRecPath.Deserialize(br);
                // Consecutive records with the same associated path ID are joined into the
                // previous path, so the list can end up shorter than the stored count.
                if (i > 0 && newRecPath.IDPathAssociated == listRP[listRP.Count-1].IDPathAssociated)
                {
                    
                    listRP[listRP.Count - 1].AddRecordedPathinQueue(newRecPath);
                    
                }
                else
                    listRP.Add(newRecPath);
            }
            if (serialVersionUID > 1)
            {
                TimeSleeping = TimeSpan.FromMilliseconds(br.ReadDouble());
                TimeRunning = TimeSpan.FromMilliseconds(br.ReadDouble());
            }
        }

    }

    public class SpeedAndPosition : ISerializable
    {
        public LngLat position;
        public float speed;
        public float altitude;
        public DateTime timeDetected;
        public float getAltitude()
        {
            return altitude;
        }
        public void setAltitude(float altitude)
        {
            this.altitude = altitude;
        }


        /// <summary>
        /// Creates the LngLat up front so Deserialize can fill it in place.
        /// </summary>
        public SpeedAndPosition()
        {
            position = new LngLat();
        }
        public SpeedAndPosition(double longitude, double latitude, float sp, DateTime time, float altitude)
        {
            timeDetected = time;
            position = new LngLat(longitude,latitude);
            this.speed = sp;
            this.altitude = altitude;
        }
        public LngLat GetPosition()
        {
            return position;
        }
        public void SetPosition(LngLat pos)
        {
            position = pos;
        }
        public float GetSpeed()
        {
            return speed;
        }
        public void SetSpeed(float sp)
        {
            speed = sp;
        }
        public void SetTimeDetected(DateTime time)
        {
            timeDetected = time;
        }
        public DateTime GetTimeDetected()
        {
            return timeDetected;
        }
        /// <summary>
        /// Layout: speed and altitude as 4-byte floats, then time as the 8-byte DateTime.ToBinary
        /// value, which keeps the DateTimeKind, then the position. Deserialize must read in exactly
        /// this order.
        /// </summary>
        public void Serialize(BinaryWriter stream)
        {            
            stream.Write(speed);
            stream.Write(altitude);
            stream.Write(timeDetected.ToBinary());
            position.Serialize(stream);
        }
        public void Deserialize(BinaryReader stream)
        {            
            speed = stream.ReadSingle();
            altitude = stream.ReadSingle();
            timeDetected = DateTime.FromBinary(stream.ReadInt64());
            position.Deserialize(stream);
        }

    }
}
