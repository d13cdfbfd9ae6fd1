/*
 * Static Android helpers that resolve where the app stores its files and turn resources, assets
 * and zip entries into bitmaps or byte arrays for the GL layer. Most path getters combine the
 * app's Personal folder with a map name, so a map called Alps maps to Alps.zip, AlpsPaths.db and
 * AlpsRaccs.db. The extract methods read an entry out of the map zip through GetFileFromZip and
 * write it to the matching path getter's file. The texture builders read the current map from
 * Map.ActualMap, so that map must be loaded before they are called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using App3.Domain;
using GLRendering.GLComponents;
using GLRendering.GLComponents.Interfaces;
using Java.Util;
using Java.Util.Zip;

namespace App3
{
	static class DroidUtilityStatic
	{

		/// <summary>
		/// Takes the last segment of the URL's path, not its query, so a URL whose path is
		/// /maps/area.zip gives area.zip inside the app's external Downloads folder; a path ending
		/// in a slash gives an empty name and so the folder itself.
		/// </summary>
		public static string GetTempExternalFile(string urlfiletodownload)
		{
			var fileName = System.Linq.Enumerable.Last(Android.Net.Uri.Parse(urlfiletodownload).Path.Split('/'));
			return System.IO.Path.Combine(Android.App.Application.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryDownloads).AbsolutePath, fileName);
		}




		/// <summary>
		/// Apro il file contenente i messaggi di log
		/// </summary>
		/// <returns></returns>
        public static string GetLogFile()
		{
			string filename = "Log.txt";
			// Uses the public Downloads folder rather than the app's private storage;
			// CreateDirectory does nothing when the folder already exists, so calling this
			// repeatedly is harmless.
			string path = System.IO.Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath, "3DskiTracks");
			System.IO.Directory.CreateDirectory(path);
			return System.IO.Path.Combine(path, filename);
		}

		/// <summary>
		/// DecodeByteArray works on the whole buffer, from offset 0 to its full length.
		/// </summary>
		public static GLRendering.GLComponents.Interfaces.IImage GetImageFromBytes(byte[] bufferimage)
		{
			return new GLModels.DroidImage { Image = Android.Graphics.BitmapFactory.DecodeByteArray(bufferimage, 0, bufferimage.Length) };
		}

		/// <summary>
		/// srcImage must be a DroidImage, because its Bitmap is read directly; the result is a new
		/// bitmap of the same size.
		/// </summary>
		public static GLRendering.GLComponents.Interfaces.IImage GetCircularClip(GLRendering.GLComponents.Interfaces.IImage srcImage)
		{
			var sourceBitmap = Android.Graphics.Bitmap.CreateBitmap(srcImage.Size.Width, srcImage.Size.Height, Android.Graphics.Bitmap.Config.Argb8888);
			var canvas = new Canvas(sourceBitmap);
			var paint = new Paint();
			var rect = new Rect(0, 0, srcImage.Size.Width, srcImage.Size.Height);
			paint.AntiAlias = true;
			// Clears to fully transparent, so only the circle drawn next has any alpha.
			canvas.DrawARGB(0, 0, 0, 0);
			// The centre and radius use integer division, so a 101-pixel-wide image gets centre 50
			// and radius 50; the radius comes from the width alone.
			canvas.DrawCircle(srcImage.Size.Width / 2, srcImage.Size.Height / 2,
			srcImage.Size.Width / 2, paint);
			// SrcIn keeps source pixels only where the circle already set destination alpha,
			// leaving everything outside the circle transparent.
			paint.SetXfermode(new Android.Graphics.PorterDuffXfermode(Android.Graphics.PorterDuff.Mode.SrcIn));
			canvas.DrawBitmap((srcImage as GLModels.DroidImage).Image, rect, rect, paint);
			canvas.Dispose();
			paint.Dispose();
			return new GLModels.DroidImage { Image = sourceBitmap };
		}

		/// <summary>
		/// Renders any Drawable into a new ARGB bitmap that the caller then owns.
		/// </summary>
		public static Bitmap DrawableToBitmap(Android.Graphics.Drawables.Drawable drawable)
		{
			Bitmap bitmap = null;

			// Drawables with no intrinsic size, such as plain colour drawables, report -1, which
			// would be an invalid bitmap size.
			if (drawable.IntrinsicWidth <= 0 || drawable.IntrinsicHeight <= 0)
			{
				bitmap = Bitmap.CreateBitmap(1, 1, Bitmap.Config.Argb8888);
				// Single color bitmap will be created of 1x1 pixel
			}
			else
			{
				bitmap = Bitmap.CreateBitmap(drawable.IntrinsicWidth, drawable.IntrinsicHeight, Bitmap.Config.Argb8888);
			}

			var canvas = new Canvas(bitmap);
			// Bounds must match the canvas, or the drawable would draw at its own bounds, possibly
			// zero-sized.
			drawable.SetBounds(0, 0, canvas.Width, canvas.Height);
			drawable.Draw(canvas);
			return bitmap;
		}

		/// <summary>
		/// Looks the image up as a drawable resource by its name without the extension, so blue.png
		/// resolves to the drawable named blue. A missing name gives identifier 0, the lookup
		/// throws, and the catch returns null.
		/// </summary>
		public static IImage LoadImageFromBundle(string filename)
		{
			try
			{
				var drawable = Application.Context.Resources.GetDrawable(Application.Context.Resources.GetIdentifier(System.IO.Path.GetFileNameWithoutExtension(filename), "drawable", Application.Context.PackageName));
				var bitmap = DrawableToBitmap(drawable);
				drawable.Dispose();
				return new GLModels.DroidImage { Image = bitmap };
			}
			catch (Exception) { }
			return null;
		}

		public static IImage GetImagePercorso(Percorso tipopercorso)
		{
			string filename = "";
			// Enum values with no case here leave filename empty, and the method returns null.
			switch (tipopercorso)
			{
				case Percorso.Blu:					
					filename = "blue.png";
					break;
				case Percorso.Rosso:
					filename = "red.png";
					break;
				case Percorso.Nero:
					filename = "black.png";
					break;
				case Percorso.Funivia:
					filename = "funivia.png";
					break;
				case Percorso.Seggiovia:
					filename = "seggiovia.png";
					break;
				case Percorso.Skilift:
					filename = "skilift.png";
					break;
						
			}
			if (filename == "")
			{
				return null;
			}
			return LoadImageFromBundle(filename);
		}

        /// <summary>
		/// Copio su una directory scrivibile il file (la directory scrivibile è cache della app)
		/// il file non è rimovibile in quanto è dentro l'installazione
		/// utilizzarlo dopo nel seguente modo
		/// <![CDATA[
		///TextReader sr = new StreamReader(DroidUtilityStatic.GetFileFromBundle("DescrittoriGraph.xml"));
		/// ]]>
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public static string GetFileFromBundle(string filename)
		{
			// Deletes and recopies on every call, so the copy in the Personal folder always
			// matches the packaged asset.
			var externalfile = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), filename);
			System.IO.File.Delete(externalfile);
			using (Stream input = Android.App.Application.Context.Assets.Open(filename))
			{
				using (FileStream output = System.IO.File.Create(externalfile))
				{
					input.CopyTo(output);
				}
			}
			return externalfile;
		}

		/// <summary>
		/// File zip della mappa
		/// </summary>
		/// <param name="map"></param>
		/// <returns></returns>
		public static string GetMapZipFile(string map)
		{
			// Only builds the path; it does not check whether the zip exists.
			var externalfile = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), map + ".zip");
			return externalfile;
		}

		/// <summary>
		/// File immagine del profilo utente
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public static string GetImageProfileFile(string filename)
		{
			var externalfile = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), filename);
			return externalfile;
		}

		/// <summary>
		/// returns the cookie container file
		/// </summary>
		/// <returns></returns>
		public static string GetCookieContainerFile()
		{
			return System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), "cookiecontainer.dat");
		}

		public static string GetAltitudeTextureFile(string map)
		{
			var externalfile = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), map + "_AltitudeTexture.png");
			return externalfile;
		}

		public static string GetSlopeTextureFile(string map)
		{
			var externalfile = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), map + "_SlopeTexture.png");
			return externalfile;
		}


		public static string GetPathsDBFile(string map)
		{
			var externalfile = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), map + "Paths.db");
			return externalfile;
		}

		public static string GetRaccsDBFile(string map)
		{
			var externalfile = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), map + "Raccs.db");
			return externalfile;
		}

		/// <summary>
		/// Apro il file contenente le traduzioni
		/// Il file è protetto, e non viene sovrascritto se no viene resettata la traduzione
		/// </summary>
		/// <returns></returns>
		public static string GetTranslationDBFile()
		{
			// Unlike GetFileFromBundle, this copies the asset only when no file exists yet, so a
			// translation database already on disk is kept.
			var path = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), "3DskiTracks");
			System.IO.Directory.CreateDirectory(path);
			var filename = System.IO.Path.Combine(path, "Translation.db");
			if (!System.IO.File.Exists(filename))
			{
				System.IO.File.Delete(filename);
				using (Stream input = Android.App.Application.Context.Assets.Open("Translation.db"))
				{
					using (FileStream output = System.IO.File.Create(filename))
					{
						input.CopyTo(output);
					}
				}
			}
			return filename;
		}



		/// <summary>
		/// Apro il file contenente le immagini di test da utilizzare nel profiler
		/// </summary>
		/// <returns></returns>
		public static string GetTestImageFile(string str)
		{
			var filename = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), string.Format("testimage{0}.png", str));
			return filename;
		}




		/// <summary>
		/// Ritorna la cartella del path
		/// </summary>
		/// <returns></returns>
		public static string GetRecordPathFolder()
		{
			string path = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), "RecordedPaths");

			// The folder is created on first use, so callers can write into the returned path
			// directly.
			if (!System.IO.Directory.Exists(path))
			{
				System.IO.Directory.CreateDirectory(path);
			}
			return path;
		}

		public static string GetNewRecordPathFile()
		{
			// The name is a timestamp, where hh is a 12-hour value, followed by the current map's
			// IdMap and the .pth extension; Map.ActualMap must be set.
			string filename = System.IO.Path.Combine(GetRecordPathFolder(), System.DateTime.Now.ToString("dd_MM_yy_hh_mm_ss_ID") + Map.ActualMap.IdMap.ToString() + ".pth");
			return filename;
		}

		/// <summary>
		/// zip unzip
		/// </summary>
		/// <param name="SrcFile"></param>
		/// <param name="DstFile"></param>
		/// <param name="BufferSize"></param>
		public static void UnZip(string SrcFile, string DstFile, int BufferSize)
		{
			// Extracts only the first entry of the archive into the folder DstFile; any further
			// entries are ignored.
			Stream fi = new System.IO.FileStream(SrcFile, FileMode.Open, FileAccess.Read);
			Java.Util.Zip.ZipInputStream zip = new Java.Util.Zip.ZipInputStream(fi);
			Java.Util.Zip.ZipEntry ze = zip.NextEntry;
			// Adding the trailing separator before normalising means a sibling folder such as
			// DstFileX cannot pass the prefix test below.
			string destinationPrefix = System.IO.Path.GetFullPath(DstFile + System.IO.Path.DirectorySeparatorChar);
			string destinationPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(DstFile, ze.Name));
			// Rejects entry names like ../x that would resolve outside DstFile, closing both
			// streams before throwing.
			if (!destinationPath.StartsWith(destinationPrefix, StringComparison.Ordinal))
			{
				zip.Close();
				fi.Close();
				throw new IOException("Zip entry is outside of the destination folder: " + ze.Name);
			}
			Stream fo = new System.IO.FileStream(destinationPath, FileMode.Create, FileAccess.Write);
			byte[] inBuffer = new byte[BufferSize];
			int inByte;
			do
			{
				// Reads continue until Read returns no bytes, which marks the end of the current
				// entry's data.
				inByte = zip.Read(inBuffer, 0, inBuffer.Length);
				if (inByte > 0)
				{
					fo.Write(inBuffer, 0, inByte);
				}
			} while (inByte > 0);

			zip.Close();
			fo.Close();
			fi.Close();
		}


		/// <summary>
		/// zip file
		/// </summary>
		/// <param name="SrcFile"></param>
		/// <param name="DstFile"></param>
		/// <param name="BufferSize"></param>
		public static void Zip(string SrcFile, string DstFile, int BufferSize)
		{
			Stream fi = new System.IO.FileStream(SrcFile, FileMode.Open, FileAccess.Read);
			Stream fo = new System.IO.FileStream(DstFile, FileMode.Create, FileAccess.Write);
			Java.Util.Zip.ZipOutputStream zip = new Java.Util.Zip.ZipOutputStream(fo);
			byte[] inBuffer = new byte[BufferSize];
			// The archive holds a single entry named after the source file's name, with no folder
			// part.
			Java.Util.Zip.ZipEntry ze = new Java.Util.Zip.ZipEntry(System.IO.Path.GetFileName(SrcFile));
			zip.PutNextEntry(ze);
			int inByte;
			do
			{
				inByte = fi.Read(inBuffer, 0, inBuffer.Length);
				// The last pass writes zero bytes, which adds nothing to the entry.
				zip.Write(inBuffer, 0, inByte);
			} while (inByte > 0);

			zip.Close();
			fo.Close();
			fi.Close();
		}

		/// <summary>
		/// extract the byte array of file from zip path and
		/// </summary>
		/// <param name="zipPath"></param>
		/// <param name="fileName"></param>
		public static byte[] GetFileFromZip(string zipPath, string fileName, int offserread = 0)
		{

			byte[] bytes = null;
			if (!System.IO.File.Exists(zipPath))
			{
				return null;
			}
			ZipFile zipFile = new ZipFile(zipPath);
			IEnumeration enumeration = zipFile.Entries();
			Java.Util.Zip.ZipEntry textFile = null;
			while (enumeration.HasMoreElements)
			{
				Java.Util.Zip.ZipEntry ze = (Java.Util.Zip.ZipEntry)enumeration.NextElement();
				// Names are compared case-insensitively, and the loop does not stop early, so if
				// several entries match, the last one wins.
				if (ze.Name.ToLower() == fileName.ToLower())
				{
					textFile = ze;
				}
			}
			if (textFile != null)
			{
				Stream input = zipFile.GetInputStream(textFile);
				bytes = new byte[textFile.Size - offserread];
				// The skipped prefix is read into a scratch buffer and then discarded.
				byte[] byteread = new byte[offserread];
				input.Read(byteread, 0, byteread.Length);
				int totalBytesRemaining = bytes.Length;
				while (totalBytesRemaining > 0)
				{
					// Read may return fewer bytes than asked, so the write position advances by
					// what was actually read until the buffer is full.
					totalBytesRemaining -= input.Read(bytes, bytes.Length - totalBytesRemaining, totalBytesRemaining);
				}
				input.Close();
			}
			zipFile.Close();
			return bytes;
		}

		public static GLRendering.GLComponents.Interfaces.IImage GetImageFromZip(string zipPath, string fileName)
		{
			byte[] bytes = GetFileFromZip(zipPath, fileName);
			if (bytes == null)
			{
				return null;
			}
			// Decodes with BitmapFactory; bytes that are not an image give a DroidImage whose
			// Image is null, not an exception here.
			MemoryStream ms = new MemoryStream(bytes);
			return new GLModels.DroidImage { Image = Android.Graphics.BitmapFactory.DecodeStream(ms) };
		}



		/// <summary>
		/// Copies Paths.db from the map's zip to GetPathsDBFile(Map), replacing any earlier copy,
		/// and returns null when the zip or the entry is missing.
		/// </summary>
		public static string ExtractDBPathAndGetFileName(string Map)
		{
			string zipPath = GetMapZipFile(Map);
			string fileName = "Paths.db";
			byte[] fileToBytes = GetFileFromZip(zipPath, fileName);
			if (fileToBytes == null)
			{
				return null;
			}

			var dbfilename = DroidUtilityStatic.GetPathsDBFile(Map);
			System.IO.File.Delete(dbfilename);

			using (BinaryWriter writer = new BinaryWriter(System.IO.File.Create(dbfilename)))
			{
				writer.Write(fileToBytes);
			}
			return dbfilename;
		}


		/// <summary>
		/// Same steps as ExtractDBPathAndGetFileName, but for the Raccs.db entry and the
		/// GetRaccsDBFile path.
		/// </summary>
		public static string ExtractDBRaccAndGetFileName(string Map)
		{
			string zipPath = GetMapZipFile(Map);
			string fileName = "Raccs.db";
			byte[] fileToBytes = GetFileFromZip(zipPath, fileName);
			if (fileToBytes == null)
			{
				return null;
			}

			var dbfilename = DroidUtilityStatic.GetRaccsDBFile(Map);
			System.IO.File.Delete(dbfilename);
			using (BinaryWriter writer = new BinaryWriter(System.IO.File.Create(dbfilename)))
			{
				writer.Write(fileToBytes);
			}
			return dbfilename;
		}



		


		public static IImage GetSlopesTexture()
		{
			// Each pixel is read as one little-endian Int32 in ARGB form, so the slopes map must
			// hold at least Width times Height times 4 bytes.
			byte[] slopesMap = ProjectUtility.GetSlopesMap(Map.ActualMap.Width, Map.ActualMap.Height);
			var width = Map.ActualMap.Width;
			var height = Map.ActualMap.Height;
			int[] pixelcolor = new int[height * width];

			using (BinaryReader reader = new BinaryReader(new MemoryStream(slopesMap)))
			{
				for (int i = 0; i < pixelcolor.Length; i++)
				{
					pixelcolor[i] = reader.ReadInt32();
				}
			}
			// Pixels fill the bitmap row by row from the top left, width pixels per row.
			var bmp = Bitmap.CreateBitmap(pixelcolor, width, height, Bitmap.Config.Argb8888);
			return new GLModels.DroidImage { Image = bmp };
		}
		

        	public static IImage GetSlopesTextureWithLines()
		{
			// A PNG cached from an earlier call is reused; only when it is absent or fails to
			// decode is the image rebuilt and saved again.
			string filepath = GetSlopeTextureFile(Map.ActualMap.MapName);
			if (System.IO.File.Exists(filepath))
			{
				try
				{
					return new GLModels.DroidImage { Image = BitmapFactory.DecodeFile(filepath) };
				}
				catch { }
			}



			var layer1 = (GetEqualAltitudeImageMask() as GLModels.DroidImage).Image;
			var layer2 = (GetSlopesTexture() as GLModels.DroidImage).Image;
			var width = Map.ActualMap.Width;
			var height = Map.ActualMap.Height;
			Android.Graphics.Bitmap bmOverlay = Android.Graphics.Bitmap.CreateBitmap(width, height, Android.Graphics.Bitmap.Config.Argb8888);
			Android.Graphics.Canvas canvas = new Android.Graphics.Canvas(bmOverlay);
			// Slopes are drawn first and the contour dots on top, so the translucent dots tint the
			// slope colours rather than being covered by them.
			canvas.DrawBitmap(layer2, 0, 0, null);
			canvas.DrawBitmap(layer1, 0, 0, null);
			canvas.Dispose();

			using (var stream = System.IO.File.Create(filepath))
			{
				// Saving to the cache path means later calls for the same map name skip the
				// rebuild.
				bmOverlay.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, stream);
			}

			return new GLModels.DroidImage { Image = bmOverlay };
		}

		public static IImage GetEqualAltitudeImageMask()
		{
			// Null levels are skipped below; each point is drawn as a one-pixel-radius dot.
			var levels = ProjectUtility.SegmentMapLevels();
			var width = Map.ActualMap.Width;
			var height = Map.ActualMap.Height;
			Android.Graphics.Bitmap bmOverlay = Android.Graphics.Bitmap.CreateBitmap(width, height, Android.Graphics.Bitmap.Config.Argb8888);
			Android.Graphics.Canvas canvas = new Android.Graphics.Canvas(bmOverlay);

			Paint paint = new Paint(PaintFlags.AntiAlias);
			paint.SetStyle(Paint.Style.Fill);
			// Smooths out edges of what is drawn without affecting shape.

			// You can change the color and opacity here.
			paint.Color = Android.Graphics.Color.Argb(35, 255, 255, 255);


			foreach (var level in levels)
			{
				if (level == null)
				{
					continue;
				}
				foreach (var s in level)
				{
					// X and Y are swapped here: the point's Y becomes the horizontal canvas
					// position and its X the vertical one.
					canvas.DrawCircle(s.Y, s.X, 1, paint);

				}
			}

			canvas.Dispose();
			return new GLModels.DroidImage { Image = bmOverlay };
		}


		/// <summary>
		/// used to correctly visualize texture with altitude representation
		/// </summary>
		/// <param name="filepath"></param>
		public static byte[] CreateAltitudeTexture(string filepath)
		{
			Map map = Map.ActualMap;
			double intv = map.MaxAltitude - map.MinAltitude;
			// Four bytes per pixel, stored as R, G, B, A, filled backwards from the last byte.
			byte[] buffercolor = new byte[map.Width * map.Height * 4];
			int lenburreder = map.Height * map.Width * 4 - 1;
			for (int i = 0; i < map.Height; i++)
			{
				for (int j = 0; j < map.Width; j++)
				{
					// Elevation is scaled into six bands. For example, with minimum 1000, maximum
					// 2200 and elevation 1500, the value is 0.25 times 6, which is 1.5, giving
					// band 1. Only the maximum altitude reaches 6.
					double ccol = ((map.GetElevation(map.Width - 1 - j, i) - map.MinAltitude) / intv) * 6.0f;

					byte r = 0;
					byte g = 0;
					byte b = 0;
					byte a = 255;
					// Any band not listed keeps the defaults, which are opaque black.
					switch ((int)(ccol))
					{
						case 0:
							r = 46;
							g = 80;
							b = 200;
							break;
						case 1:
							r = 60;
							g = 136;
							b = 184;
							break;
						case 2:
							r = 104;
							g = 182;
							b = 56;
							break;
						case 3:
							r = 190;
							g = 184;
							b = 0;
							break;
						case 4:
							r = 198;
							g = 120;
							b = 40;
							break;
						case 5:
							r = 192;
							g = 10;
							b = 15;
							break;
						case 6:
							a = 255;
							r = 0;
							g = 0;
							b = 0;
							break;
					}
					// Writing from the end, together with sampling column Width-1-j, leaves
					// columns in their own order but flips the rows: output row r holds elevation
					// row Height-1-r.
					buffercolor[lenburreder--] = a;
					buffercolor[lenburreder--] = b; //B
					buffercolor[lenburreder--] = g; //G
					buffercolor[lenburreder--] = r; //R

				}
			}
			BinaryWriter bw = new BinaryWriter(System.IO.File.Create(filepath));
			bw.Write(buffercolor, 0, buffercolor.Length);
			bw.Close();
			return buffercolor;
		}

		public static byte[] GetTextureModified(Map map)
		{
			string filepath = GetAltitudeTextureFile(map.MapName);

			// The file is deleted just before the existence check, so the branch that calls
			// CreateAltitudeTexture is taken and the texture is rebuilt from the current map.
			System.IO.File.Delete(filepath);

			if (System.IO.File.Exists(filepath) == false)
			{
				return CreateAltitudeTexture(filepath);
			}

			BinaryReader reader = new BinaryReader(System.IO.File.OpenRead(filepath));
			byte[] bytes = new byte[map.Width * map.Height * 4];
			reader.Read(bytes, 0, bytes.Length);
			reader.Close();
			return bytes;
		}


		/// <summary>
		/// Reverses the byte order of the 8-byte value, for data written with the opposite
		/// endianness.
		/// </summary>
		public static double ReverseDouble(double dataF)
		{
			byte[] data = BitConverter.GetBytes(dataF);
			// method 1
			byte swap = data[0];
			data[0] = data[7];
			data[7] = swap;

			swap = data[1];
			data[1] = data[6];
			data[6] = swap;

			swap = data[2];
			data[2] = data[5];
			data[5] = swap;

			swap = data[3];
			data[3] = data[4];
			data[4] = swap;
			return BitConverter.ToDouble(data, 0);
		}

		/// <summary>
		/// For example, 1 stored little-endian as 01 00 00 00 becomes 00 00 00 01, which reads back
		/// as 16777216.
		/// </summary>
		public static int ReverseInt(int dataF)
		{
			byte[] data = BitConverter.GetBytes(dataF);
			// method 1
			byte swap = data[0];
			data[0] = data[3];
			data[3] = swap;

			swap = data[1];
			data[1] = data[2];
			data[2] = swap;

			return BitConverter.ToInt32(data, 0);
		}



		public static string MapTableLocalPath
		{
			get { return System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MapsTable2_e.txt"); }
		}


        /// <summary>
        /// A static dictionary shared by every caller; no method here reads or writes it.
        /// </summary>
        public static Dictionary<string, WeakReference> ListWeak = new Dictionary<string, WeakReference>(); 



		/// <summary>
		/// Walks the view tree depth-first, giving every TextView, including subclasses such as
		/// buttons, the typeface in its normal style. Exceptions are swallowed, so a failure
		/// part-way leaves some views unchanged.
		/// </summary>
		public static void OverrideFonts(Android.Content.Context context, Android.Views.View v, Android.Graphics.Typeface typeFace)
		{
			try
			{
				if (v is Android.Views.ViewGroup)
				{
					Android.Views.ViewGroup vg = (Android.Views.ViewGroup)v;
					for (int i = 0; i < vg.ChildCount; i++)
					{
						Android.Views.View child = vg.GetChildAt(i);
						OverrideFonts(context, child, typeFace);
					}
				}
				else if (v is Android.Widget.TextView)
				{
					((Android.Widget.TextView)v).SetTypeface(typeFace, Android.Graphics.TypefaceStyle.Normal);
				}
			}
			catch (Exception)
			{
			}
		}

	}
}
