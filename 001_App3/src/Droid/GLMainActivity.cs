/*
 * Turns pending bitmaps or raw pixel buffers into OpenGL ES textures and deletes them again, and
 * hosts the launcher activity that builds the GL surface view, its controller and navigation to
 * other screens. The texture helpers take items from the head of a pending list one at a time and
 * move each into a loaded list. The activity holds controller work back until the surface reports
 * its size: OnCreate and OnResume queue actions that SizeChanged later drains in order. Permission
 * requests store one callback per permission name, and OnRequestPermissionsResult calls it with
 * whether that permission was granted.
 */
using System;
using System.Collections.Generic;

using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Opengl;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Widget;
using App3.Domain.Intefaces;
using static App3.Domain.ProjectUtility;
using App3.Droid.Activities;
using App3.Droid.GLViews;

using App3.Domain.sqlite;
using App3.Domain.Views;
using App3.Domain.Views.interfaces;
using App3.Domain;
using static Android.Content.ClipData;
using GLRendering.GLComponents;
using GLRendering.GLComponents.Interfaces;
using Android.Graphics;
using static Android.Opengl.GLSurfaceView;
using System.Threading.Tasks;
using OpenTK.Graphics.ES20;
using System.Linq;
using App3.GLModels;
using MvvmCross;

namespace App3.Droid
{
    public class BitmapAndTextureEx : BitmapAndTexture {
        /// <summary>
        /// Passes the Android type tag to the base constructor; all texture work is done by the
        /// static helpers below, which need the GL context current on the calling thread.
        /// </summary>
        public BitmapAndTextureEx(IMultiRender iMultiRender) : base(iMultiRender, BitmapAndTexture.BATType.Android) { }

       
        /// <summary>
        /// Always works on index 0 and removes it, so the loop ends when the to-remove list is
        /// empty; an entry missing from the loaded list is simply not removed there.
        /// </summary>
        public static void RemoveTextures(List<BitmapAndTexture> listBatToRemove, List<BitmapAndTexture> listBatActuallyLoaded) {
            while (listBatToRemove.Count > 0) {
                int textureId = listBatToRemove[0].TextureID;
                GL.DeleteTextures(1, ref textureId);
                listBatActuallyLoaded.Remove(listBatToRemove[0]);
                listBatToRemove.Remove(listBatToRemove[0]);
            }
        }
        public static void RemoveTextures(List<BitmapAndTexture> listBatToRemove) {
            while (listBatToRemove.Count > 0) {
                int textureId = listBatToRemove[0].TextureID;
                GL.DeleteTextures(1, ref textureId);
                listBatToRemove.Remove(listBatToRemove[0]);
            }
        }
        /// <summary>
        /// Image entries must hold a DroidImage in UIBmp; their source bitmap is disposed after
        /// upload, and Raw entries free their buffer. Every entry moves to the loaded list,
        /// including an Image whose bitmap is null or an entry of another type, whose TextureID is
        /// then left as it was.
        /// </summary>
        public static void LoadTextures(List<BitmapAndTexture> listBatToAdd, List<BitmapAndTexture> listBatActuallyLoaded) {
            while (listBatToAdd.Count > 0) {
                if (listBatToAdd[0].TypeBitmap == BitmapAndTexture.BATType.Image) {
                    if ((listBatToAdd[0].UIBmp as DroidImage).Image != null) {
                        listBatToAdd[0].TextureID = LoadT32(listBatToAdd[0].UIBmp);
                        listBatToAdd[0].UIBmp.Dispose();
                    }
                } else if (listBatToAdd[0].TypeBitmap == BitmapAndTexture.BATType.Raw) {
                    var bat = listBatToAdd[0];
                    listBatToAdd[0].TextureID = LoadRaw(bat.buffer, bat.width, bat.height, bat.bpp);
                    bat.DisposeBuffer();
                }
                listBatActuallyLoaded.Add(listBatToAdd[0]);
                listBatToAdd.Remove(listBatToAdd[0]);
            }
        }


        /// <summary>
        /// Generates and binds a new texture, sets linear filtering, uploads the bytes and builds
        /// mipmaps. The later ClampToEdge calls replace the Repeat wrap mode set just before.
        /// GetError reads and clears the GL error flag without checking it.
        /// </summary>
        static int LoadRaw(byte[] imageData, int width, int height, int bpp) {
			GL.GetError();
            GL.GenTextures(1, out int textureId);
            GL.GetError();
            GL.BindTexture(TextureTarget.Texture2D, textureId);
            GL.GetError();

            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)All.Repeat);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)All.Repeat);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)All.Linear);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)All.Linear);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)All.ClampToEdge);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)All.ClampToEdge);
			GL.GetError();


            // bpp counts bytes per pixel: 4 selects RGBA and any other value is treated as RGB, so
            // a 64x32 RGBA buffer must hold 64*32*4 = 8192 bytes and a 10x10 RGB one 300 bytes.
            if (bpp == 4)
            {
                // passing rgba.
                 GL.TexImage2D(All.Texture2D, 0, All.Rgba, width, height, 0, All.Rgba, All.UnsignedByte, imageData);
            }
            else
            {
                // passing rgb
                GL.TexImage2D(All.Texture2D, 0, All.Rgb, width, height, 0, All.Rgb, All.UnsignedByte, imageData);
            }

			GL.GenerateMipmap(TextureTarget.Texture2D);
			GL.GetError();

			return textureId;
        }

        /// <summary>
        /// Same texture setup as LoadRaw, but GLUtils.TexImage2D takes the pixel format from the
        /// Android bitmap. The bitmap is flipped first because GL texture rows start at the bottom
        /// while bitmap rows start at the top; the flipped copy is disposed here, the source by the
        /// caller.
        /// </summary>
        static int LoadT32(IImage image) {
            GL.GetError();
            GL.GenTextures(1, out int textureId);
            GL.GetError();
            GL.BindTexture(TextureTarget.Texture2D, textureId);
            GL.GetError();

            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)All.Repeat);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)All.Repeat);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)All.Linear);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)All.Linear);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)All.ClampToEdge);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)All.ClampToEdge);
            GL.GetError();

            Android.Graphics.Bitmap flipped = flipY((image as DroidImage).Image);

            GLUtils.TexImage2D((int)TextureTarget.Texture2D, 0, flipped, 0);

            flipped.Dispose();

            return textureId;
        }

        /// <summary>
        /// A scale of (1, -1) mirrors the rows; CreateBitmap returns a new bitmap of the same size,
        /// and filtering is off since a pure flip needs no resampling.
        /// </summary>
        static Bitmap flipY(Bitmap src) {
            // create new matrix for transformation
            // including vertical flip
            var matrix = new Android.Graphics.Matrix();
            matrix.PreScale(1, -1);

            // return transformed image
            return Bitmap.CreateBitmap(src, 0, 0, src.Width, src.Height,
                          matrix, false);
        }
    }



    /// <summary>
    /// Launcher activity locked to portrait; SingleTop reuses the instance when it is already on
    /// top instead of creating another.
    /// </summary>
    [Activity(Label = "3DSkitracks", MainLauncher = true, Icon = "@mipmap/ic_launcher", RoundIcon = "@mipmap/ic_launcher_round", Theme = "@android:style/Theme.Holo.Light.NoActionBar", 
          ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTop )]
    public class GLMainActivity : Activity, IMainView, ISizeReceiver
    {
        /// <summary>
        /// Keyed by permission name; a new request for the same permission replaces the earlier
        /// callback.
        /// </summary>
        Dictionary<string, Action<bool>> ActionAfterPermission;
        MultiRenderSurfaceView mGLView;
        /// <summary>
        /// Created in OnCreate; OnPause and OnResume switch its BackGroundMode.
        /// </summary>
        public GLMainController _MainController;
        ILocationManager locManager;


        /// <summary>
        /// Must run before any AskPermission call, because it creates the callback dictionary. In
        /// debug builds it asks for storage permission and, once granted, streams the error log to
        /// a file on a background task.
        /// </summary>
        void SetupApp() {
            ActionAfterPermission = new Dictionary<string, Action<bool>>();

            if (ProjectUtility.Debug()) {
                AskExternalStoragePermissions((ok) => {
                    if (ok == false)
                        return;
                    Task.Run(() => {
                        WriteLogCat();
                    });

                });
            }
        }

        /// <summary>
        /// Recreates the log file empty, clears the logcat buffer, then copies the error-level
        /// logcat output line by line, flushing each line. ReadLine blocks until the process stream
        /// ends, which is why it runs on a Task.
        /// </summary>
        void WriteLogCat() {
            Java.Lang.Runtime.GetRuntime().Exec("logcat *:w");

            var fileError = new Java.IO.File(DroidUtilityStatic.GetLogFile());
            if (fileError.Exists())
                fileError.Delete();
            fileError.CreateNewFile();

            var writerError = new Java.IO.BufferedWriter(new Java.IO.FileWriter(fileError));

            Java.Lang.Runtime.GetRuntime().Exec("logcat -c -v time");
            var readerError = new Java.IO.BufferedReader(new Java.IO.InputStreamReader(
                                Java.Lang.Runtime.GetRuntime().Exec("logcat *:e").InputStream));
            string lineError = "";
            while ((lineError = readerError.ReadLine()) != null) {
                writerError.Write(lineError + "\n");
                writerError.Flush();
            }
            writerError.Close();
        }

        /// <summary>
        /// Starts a never-ending background loop that prints the liveness of each weak reference
        /// every two seconds, sets up permissions and services, then builds the view and controller
        /// and queues DidAppear for the first size report.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            Task.Run(async () => {
                while (true) {
                    // Count is read again on each pass, so entries added meanwhile are picked up.
                    for (int i = 0; i < DroidUtilityStatic.ListWeak.Count; i++) {
                        var item = DroidUtilityStatic.ListWeak.ElementAt(i);
                        System.Console.WriteLine(item.Key + " is alive:" + item.Value.IsAlive);
                    }
                    await Task.Delay(2000);
                }
            });
            SetupApp();

            locManager = Mvx.Resolve<ILocationManager>();

            base.OnCreate(bundle);


            IEncryption encryption = Mvx.IoCProvider.Resolve<IEncryption>();

            string encrypted = encryption.EncryptString("ciao");
            string decrypted = encryption.DecryptString(encrypted);




            // The controller takes the view, so the view is built first.
            mGLView = new MultiRenderSurfaceView(this);
            _MainController = new GLMainController(this, mGLView);

            mGLView.Initialize(25, 1, 0, 60, 30, false);
            mGLView.ActualStatus = Status.Loading;
            SetContentView(mGLView);
            // DidAppear waits until the surface has a size; SizeChanged runs it.
            actionToDoOnSizeChanged.Enqueue(() => {
                _MainController.DidAppear();
            });

        }

        protected override void OnStart() {
            base.OnStart();
        }
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // Only request code 0 is handled, the code AskPermission uses. Each permission is
            // matched to its grant result by index, and a throwing callback is swallowed so the
            // rest still run.
            if (requestCode == 0) {
                for (int i = 0; i < permissions.Length; i++) {
                    try {
                        if (ActionAfterPermission.ContainsKey(permissions[i]))
                            ActionAfterPermission[permissions[i]](grantResults[i] == Permission.Granted);
                    } catch {

                    }
                }
            }
        }

        void AskAccessLocationPermissions(Action<bool> action, string messageExplanation = "")
        {
            AskPermission(action, "android.permission.ACCESS_FINE_LOCATION", messageExplanation);
        }
        void AskExternalStoragePermissions(Action<bool> action, string messageExplanation = "") {
            AskPermission(action, "android.permission.WRITE_EXTERNAL_STORAGE", messageExplanation);
        }

        /// <summary>
        /// When already granted, the callback runs on the UI thread with true and nothing is
        /// stored. Otherwise the callback is stored and the request made; with an explanation, both
        /// wait until the dialog's action runs.
        /// </summary>
        void AskPermission(Action<bool> action, string permission, string messageExplanation = "") {
            if (CheckSelfPermission(permission) == Android.Content.PM.Permission.Granted) {
                RunOnUiThread(() => {
                    action(true);
                });
                return;
            }

            // Should we show an explanation?
            if (messageExplanation != "") {
                DeviceUtility.DisplayMessageDialog(this, DBLanguageWrapper.Translate("Info"), DBLanguageWrapper.Translate(messageExplanation), () => {
                    ActionAfterPermission[permission] = action;
                    RequestPermissions(new[] { permission }, 0);
                });
            }
            else {
                ActionAfterPermission[permission] = action;
                RequestPermissions(new[] { permission }, 0);
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            _MainController.BackGroundMode = true;
        }

        /// <summary>
        /// On first start the queue still holds DidAppear, so rightNow is appended after it:
        /// OnCreate queues DidAppear, OnResume sees Count 1 and queues rightNow, and SizeChanged
        /// runs both in that order. Once the queue is empty, later resumes run rightNow at once.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();
            Action rightNow = async () => {
                _MainController.BackGroundMode = false;
                await _MainController.CheckMap();
                _MainController.MapSelected();
            };
            if (actionToDoOnSizeChanged.Count > 0) {
                actionToDoOnSizeChanged.Enqueue(rightNow);
            }
            else {
                rightNow();
            }
        }

       

        /// <summary>
        /// Requires Map.ActualMap to be set; otherwise a dialog is shown and nothing is started.
        /// </summary>
        public void LaunchToTheMap() {
            if (Map.ActualMap == null) {
                DeviceUtility.DisplayMessageDialog(this, DBLanguageWrapper.Translate("No map selected"), DBLanguageWrapper.Translate("You need to select a map before"));
                return;
            }
            var intent = new Intent(this, typeof(GLMapActivity));
            // ReorderToFront brings an existing instance of the activity to the front instead of
            // starting a new one.
            intent.AddFlags(ActivityFlags.ReorderToFront);
            StartActivity(intent);
        }

        public void LaunchSelectMap() {
            // The map selection screen opens whether or not location was granted; location updates
            // start only when it was.
            AskAccessLocationPermissions((ok) => {
                if (ok)
                    locManager.StartLocationUpdate();
                var intent = new Intent(this, typeof(SelectMapActivity));
                intent.AddFlags(ActivityFlags.ReorderToFront);
                StartActivity(intent);
            }, DBLanguageWrapper.Translate("3DSkitracks need your position to help you find nearest ski resorts"));
        }

        public void LaunchLogin() {
            var intent = new Intent(this, typeof(LoginActivity));
            intent.AddFlags(ActivityFlags.ReorderToFront);
            StartActivity(intent);
        }

        public void LaunchTermOfUse() {
            var intent = new Intent(this, typeof(TermsOfUseWebActivity));
            intent.AddFlags(ActivityFlags.ReorderToFront);
            StartActivity(intent);
        }


        public void BeforeLoadMap() {
        }

        public void AfterLoadMap() {
        }
        Queue<Action> actionToDoOnSizeChanged = new Queue<Action>();

        /// <summary>
        /// Drains the queue in first-in order; actions queued during the drain also run in this
        /// call, and later calls with an empty queue do nothing.
        /// </summary>
        public void SizeChanged(System.Drawing.Size size) {
            while (actionToDoOnSizeChanged.Count > 0)
                actionToDoOnSizeChanged.Dequeue()();
        }

        /// <summary>
        /// Passes the map id as an extra and starts the activity for a result with request code 0.
        /// </summary>
        public void LaunchDownloadFreeMap(int idmap) {
            Intent myIntent = new Intent(this, typeof(FreeMapActivity));
            myIntent.PutExtra(FreeMapActivity.FREEMAP_ID, idmap);
            myIntent.AddFlags(ActivityFlags.ReorderToFront);
            StartActivityForResult(myIntent, 0);
        }
    }

    /// <summary>
    /// Wraps a .NET Action so it can be handed to Android as a dialog dismiss listener; the
    /// Java.Lang.Object base is needed for Android to call into it.
    /// </summary>
    public sealed class OnDismissListener : Java.Lang.Object, IDialogInterfaceOnDismissListener
    {
        readonly Action action;

        public OnDismissListener(Action action)
        {
            this.action = action;
        }
        public void OnDismiss(IDialogInterface dialog)
        {
            action();
        }
    }
}
