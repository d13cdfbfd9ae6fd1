/*
 * Data types for recorded GPS tracks and their binary and protobuf persistence. LngLat, PathList,
 * PointSurrogate and RaccordoList are protobuf contracts, and LngLat also writes itself by hand
 * through BinaryWriter. RecordedPath collects SpeedAndPosition samples in order. As each sample
 * arrives through AddSpeedAndPos, it updates running sums, minimum and maximum speed and altitude,
 * and the distance covered, and means are derived on request from those sums. Its Serialize and
 * Deserialize must keep the same field order, and photos go to the photo table rather than into
 * the stream.
 */
using App3.Domain;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

using System.Linq;
using App3.sqlite;

namespace App3.Serializable
{
	[ProtoBuf.ProtoContract]
	public struct LngLat : ISerializable
	{
		public LngLat(double longitude, double latitude)
		{
			Longitude = longitude;
			Latitude = latitude;
		}

		[ProtoBuf.ProtoMember(1)]
		public double Longitude { get; set; }

		[ProtoBuf.ProtoMember(2)]
		public double Latitude { get; set; }

		/// <summary>
		/// Hand-written layout is longitude then latitude, two doubles or 16 bytes; Deserialize
		/// reads them back in the same order.
		/// </summary>
		public void Serialize(BinaryWriter stream)
		{
			stream.Write(Longitude);
			stream.Write(Latitude);
		}

		public void Deserialize(BinaryReader stream)
		{
			Longitude = stream.ReadDouble();
			Latitude = stream.ReadDouble();
		}
	}

	[ProtoBuf.ProtoContract]
	public class PathList
	{
		public PathList() { }

		public PathList(Path[] ListPath)
		{
			this.ListPath = ListPath;
		}

		[ProtoBuf.ProtoMember(1)]
		public Path[] ListPath { get; set; }
	}

	// A simple surrogate struct for System.Drawing.PointF
	[ProtoBuf.ProtoContract]
	public struct PointSurrogate
	{
		/// <summary>
		/// Assigning this first satisfies the struct definite-assignment rule before the
		/// auto-properties are set; Z is left at 0.
		/// </summary>
		public PointSurrogate(float x, float y) { this = new PointSurrogate(); X = x; Y = y; }
		[ProtoBuf.ProtoMember(1)]
		public float X { get; set; }

		[ProtoBuf.ProtoMember(2)]
		public float Y { get; set; }

		/// <summary>
		/// Neither conversion touches Z, and PointF has no Z, so a round trip through PointF drops
		/// it.
		/// </summary>
		[ProtoBuf.ProtoMember(3)]
		public float Z { get; set; }

		// User-defined conversion from PointSurrogate to PointF
		public static implicit operator PointF(PointSurrogate surrogate)
		{
			return new PointF(surrogate.X, surrogate.Y);
		}

		// User-defined conversion from PointF to PointSurrogate
		public static implicit operator PointSurrogate(PointF point)
		{
			return new PointSurrogate(point.X, point.Y);
		}
	}

	[ProtoBuf.ProtoContract]
	public class RaccordoList
	{
		public RaccordoList() { }

		public RaccordoList(Raccordo[] ListRaccordo)
		{
			this.ListRaccordo = ListRaccordo;
		}

		[ProtoBuf.ProtoMember(1)]
		public Raccordo[] ListRaccordo { get; set; }
	}

	/// <summary>
	/// Not a protobuf contract; RecordedPath persists these through the photo table instead.
	/// </summary>
	public struct PhotoPos
	{
		public String Filepath;
		public LngLat Pos;

		public PhotoPos(String Filepath, LngLat Pos)
		{
			this.Filepath = Filepath;
			this.Pos = Pos;
		}
	}

	public class RecordedPath
	{
		private const int version = 1;
		public int? IDPathAssociated { get; set; }

		public DateTime StartTime;
		public DateTime FinalTime;
		/// <summary>
		/// Samples in recording order; distance is summed over consecutive pairs of this list.
		/// </summary>
		List<SpeedAndPosition> listSP = new List<SpeedAndPosition>();
		public List<PhotoPos> listPhoto = new List<PhotoPos>();
		private Percorso _tipoPercorso = Percorso.PISTABLUE;
		private string _pathNameAssociated = "";

		/// <summary>
		/// Used as accumulators: _sumSpeed only carries speed, and _sumAltitude only carries
		/// altitude.
		/// </summary>
		SpeedAndPosition _sumSpeed;
		SpeedAndPosition _sumAltitude;

		private float _distanceTraveled;

		SpeedAndPosition _maxSpeed; // the bigger the better
		SpeedAndPosition _minSpeed; // the lower the better
		SpeedAndPosition _maxAltitude; // the bigger the better
		SpeedAndPosition _minAltitude; // the lower the better

		public RecordedPath()
		{
			StartTime = DateTime.Now;

			_sumSpeed = new SpeedAndPosition() { speed = 0 };
			_maxSpeed = new SpeedAndPosition() { speed = 0 };
			// Minimums start at 9999 so the first lower sample replaces them; with no samples,
			// GetMinSpeed and GetMinAltitude report 9999.
			_minSpeed = new SpeedAndPosition() { speed = 9999 };
			_minAltitude = new SpeedAndPosition() { altitude = 9999 };
			_sumAltitude = new SpeedAndPosition() { altitude = 0 };
			_maxAltitude = new SpeedAndPosition() { altitude = 0 };
		}

		/// <summary>
		/// Set only by Deserialize and used by LoadPhotoFromDB to find this track's photos;
		/// Serialize takes its own idSubRun argument instead.
		/// </summary>
		int idSubRun;

		/// <summary>
		/// Field order here must match Deserialize exactly. A null IDPathAssociated is written as
		/// -1, so after reading it comes back as -1 rather than null. Photos are not in the stream:
		/// each call inserts every photo into the photo table under idSubRun and idRun.
		/// </summary>
		public void Serialize(BinaryWriter bw, int idSubRun, int idRun)
		{
			bw.Write(idSubRun);
			bw.Write(listSP.Count);
			foreach(var sp in listSP)
				sp.Serialize(bw);
			if(IDPathAssociated != null) bw.Write(IDPathAssociated.Value);
			else bw.Write(-1);
			bw.Write(StartTime.ToBinary());
			bw.Write(FinalTime.ToBinary());

			_sumSpeed.Serialize(bw);
			_sumAltitude.Serialize(bw);
			_maxSpeed.Serialize(bw);
			_minSpeed.Serialize(bw);
			_maxAltitude.Serialize(bw);
			_minAltitude.Serialize(bw);
			bw.Write((int)_tipoPercorso);
			bw.Write(_pathNameAssociated);
			bw.Write(_distanceTraveled);
			SavePhotoOnDB(idSubRun, idRun);
		}

		/// <summary>
		/// Samples and photos read here are appended after any already held by this instance.
		/// </summary>
		public void Deserialize(BinaryReader br)
		{
			this.idSubRun = br.ReadInt32();
			var count = br.ReadInt32();
			for(var i = 0;i<count;i++)
			{
				var sp = new SpeedAndPosition();
				sp.Deserialize(br);
				listSP.Add(sp);
			}

			IDPathAssociated = br.ReadInt32();
			StartTime = DateTime.FromBinary(br.ReadInt64());
			FinalTime = DateTime.FromBinary(br.ReadInt64());

			_sumSpeed.Deserialize(br);
			_sumAltitude.Deserialize(br);
			_maxSpeed.Deserialize(br);
			_minSpeed.Deserialize(br);
			_maxAltitude.Deserialize(br);
			_minAltitude.Deserialize(br);
			_tipoPercorso = (Percorso)br.ReadInt32();
			_pathNameAssociated = br.ReadString();
			_distanceTraveled = br.ReadSingle();
			LoadPhotoFromDB();
		}

		public void AddPhoto(String filepath)
		{
			// The photo is tagged with the last sample's position, or (0, 0) if nothing has been
			// recorded yet.
			var cur = GetLastPosition();
			var pos = new LngLat(0, 0);
			if(cur != null) pos = cur.GetPosition();
			listPhoto.Add(new PhotoPos(filepath, pos));
		}


		public Percorso getTipoPercorso()
		{
			return _tipoPercorso;
		}

		private void SavePhotoOnDB(int idSubRun, int idRun)
		{
			for(var i = 0;i<listPhoto.Count;i++)
			{
				App3.sqlite.DBPhotoWrapper.Instance.InsertPhoto(listPhoto[i].Pos, listPhoto[i].Filepath, idSubRun, idRun);
			}
		}

		private void LoadPhotoFromDB()
		{
			// Fetches path, latitude and longitude of photos whose sub-run id equals idSubRun.
			// LngLat takes longitude first, hence the LNG column before LAT.
			var tempList = App3.sqlite.DBPhotoWrapper.Instance.GetDataWhereCustom(
				new[] { App3.sqlite.DBPhotoHelper.COLUMN_NAME_LAT,
					App3.sqlite.DBPhotoHelper.COLUMN_NAME_LNG,
					App3.sqlite.DBPhotoHelper.COLUMN_NAME_PATH },
				App3.sqlite.DBPhotoHelper.COLUMN_NAME_IDSUBRUN + " = " +
				idSubRun);
			foreach (System.Data.DataRow row in tempList.Rows)
			{
				listPhoto.Add(new PhotoPos(
										App3.sqlite.DBUtility.checkString(row[App3.sqlite.DBPhotoHelper.COLUMN_NAME_PATH]),
										new LngLat(
											App3.sqlite.DBUtility.checkDouble(row[App3.sqlite.DBPhotoHelper.COLUMN_NAME_LNG]),
											App3.sqlite.DBUtility.checkDouble(row[App3.sqlite.DBPhotoHelper.COLUMN_NAME_LAT])
											)));
			}
		}

		public void setTipoPercorso(Percorso tipoPercorso)
		{
			_tipoPercorso = tipoPercorso;
		}

		public void AddRecordedPathinQueue(RecordedPath rp)
		{
			// Goes through AddSpeedAndPos, so sums, extremes and distance are all updated,
			// including the segment from this path's last sample to rp's first.
			var pathentry = rp.GetAllSpeedsAndPos();

			foreach(var sp in pathentry)
				AddSpeedAndPos(sp);
		}

		public void AddSpeedAndPos(SpeedAndPosition speedandpos)
		{
			// The first sample adds no distance. Later ones add the helper's distance from the
			// previous last sample to the new one. For speeds 10, 30 and 20, the sum becomes 60,
			// max 30, min 10, and GetMeanSpeed later gives 20.
			if(listSP.Count > 0) _distanceTraveled += ProjectUtility.getDistanzaPercorsaFromCoordinate(new LngLat[]{ listSP[listSP.Count - 1].GetPosition(),
				speedandpos.GetPosition()});
			_sumSpeed.speed += speedandpos.GetSpeed();
			_sumAltitude.altitude += speedandpos.getAltitude();

			if(speedandpos.GetSpeed() > _maxSpeed.speed) _maxSpeed.speed = speedandpos.GetSpeed();
			if(speedandpos.GetSpeed() < _minSpeed.speed) _minSpeed.speed = speedandpos.GetSpeed();

			if(speedandpos.getAltitude() > _maxAltitude.altitude) _maxAltitude.altitude = speedandpos.getAltitude();
			if(speedandpos.getAltitude() < _minAltitude.altitude) _minAltitude.altitude = speedandpos.getAltitude();

			listSP.Add(speedandpos);
		}

		public int size()
		{
			return listSP.Count;
		}

		/// <summary>
		/// Returns the live list, so changes made through it alter this path without updating the
		/// running statistics.
		/// </summary>
		public List<SpeedAndPosition> GetAllSpeedsAndPos()
		{
			return listSP;
		}

		public SpeedAndPosition get(int index)
		{
			return listSP[index];
		}

		public SpeedAndPosition GetMeanSpeed()
		{
			// Divides the running sum by the current sample count; samples added through
			// AddRecordedPathAtEnd or AtStart raise the count without adding to the sum.
			return new SpeedAndPosition() { speed = (_sumSpeed.speed / listSP.Count) };
		}

		public SpeedAndPosition GetSumSpeed()
		{
			return _sumSpeed;
		}

		public SpeedAndPosition GetSumAltitude()
		{
			return _sumAltitude;
		}

		public SpeedAndPosition GetMaxSpeed()
		{
			return _maxSpeed;
		}

		public SpeedAndPosition GetMinSpeed()
		{
			return _minSpeed;
		}

		public SpeedAndPosition GetMeanAltitude()
		{
			return new SpeedAndPosition() { altitude = (_sumAltitude.altitude / listSP.Count) };
		}

		public SpeedAndPosition GetMaxAltitude()
		{
			return _maxAltitude;
		}

		public SpeedAndPosition GetMinAltitude()
		{
			return _minAltitude;
		}

		public SpeedAndPosition GetLastPosition()
		{
			if(listSP.Count == 0) return null;
			return listSP[listSP.Count - 1];
		}

		public SpeedAndPosition GetFirstPosition()
		{
			// Unlike GetLastPosition, an empty path throws here instead of returning null.
			return listSP[0];
		}

		public void SetPath(int id, string pathName)
		{
			IDPathAssociated = id;
			_pathNameAssociated = pathName;
		}

		public string pathName => _pathNameAssociated;

		/// <summary>
		/// Copies samples only; sums, extremes and distance are not updated.
		/// </summary>
		public void AddRecordedPathAtEnd(RecordedPath rp)
		{
			for(var i = 0;i<rp.listSP.Count;i++)
			{
				listSP.Add(rp.listSP[i]);
			}
		}

		public void AddRecordedPathAtStart(RecordedPath rp)
		{
			// Walking rp backwards while inserting at 0 keeps rp's order: rp [a, b] before this
			// [c] gives [b, c], then [a, b, c].
			for(var i = rp.listSP.Count - 1;i >= 0;i--)
			{
				listSP.Insert(0, rp.listSP[i]);
			}
		}

		public double[] GetSpeeds()
		{
			// One value per sample, in recording order, converted to double.
			return listSP.Select(sp => (double)sp.GetSpeed()).ToArray();
		}

		public double[] GetAltitudes()
		{
			return listSP.Select(sp => (double)sp.getAltitude()).ToArray();
		}

		public float GetDistanceTraveled()
		{
			return _distanceTraveled;
		}

	}
}
