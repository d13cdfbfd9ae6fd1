using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using App3.Domain;
using App3.Domain.Intefaces;
using GLRendering.GLComponents.Interfaces;

namespace App3
{
    /// <summary>
    /// The device's services behind IDeviceUtility: files, zips and images through DroidUtilityStatic,
    /// dialogs, spinner and the UI thread through the Activity that is the given context.
    /// </summary>
    class DroidDeviceUtility : IDeviceUtility
    {
        readonly Dictionary<object, ProgressDialog> spinners = new Dictionary<object, ProgressDialog>();

        public string ExtractDBRaccAndGetFileName(string Map) => DroidUtilityStatic.ExtractDBRaccAndGetFileName(Map);
        public string ExtractDBPathAndGetFileName(string Map) => DroidUtilityStatic.ExtractDBPathAndGetFileName(Map);
        public int ReverseInt(int value) => DroidUtilityStatic.ReverseInt(value);
        public double ReverseDouble(double value) => DroidUtilityStatic.ReverseDouble(value);
        public string GetTempExternalFile(string urlfiletodownload) => DroidUtilityStatic.GetTempExternalFile(urlfiletodownload);
        public string GetImageProfileFile(string filename) => DroidUtilityStatic.GetImageProfileFile(filename);
        public string GetMapZipFile(string map) => DroidUtilityStatic.GetMapZipFile(map);
        public string GetFileFromBundle(string filename) => DroidUtilityStatic.GetFileFromBundle(filename);
        public IImage GetImageFromBytes(byte[] bufferimage) => DroidUtilityStatic.GetImageFromBytes(bufferimage);
        public IImage GetCircularClip(IImage srcImage) => DroidUtilityStatic.GetCircularClip(srcImage);
        public byte[] GetFileFromZip(string zipPath, string fileName, int offserread = 0) => DroidUtilityStatic.GetFileFromZip(zipPath, fileName, offserread);
        public IImage GetImageFromZip(string zipPath, string fileName) => DroidUtilityStatic.GetImageFromZip(zipPath, fileName);
        public IImage GetImagePercorso(Percorso percorso) => DroidUtilityStatic.GetImagePercorso(percorso);
        public string MapTableLocalPath => DroidUtilityStatic.MapTableLocalPath;
        public string GetAltitudeTextureFile(string map) => DroidUtilityStatic.GetAltitudeTextureFile(map);
        public string GetSlopeTextureFile(string map) => DroidUtilityStatic.GetSlopeTextureFile(map);
        public string GetPathsDBFile(string map) => DroidUtilityStatic.GetPathsDBFile(map);
        public string GetRaccsDBFile(string map) => DroidUtilityStatic.GetRaccsDBFile(map);
        public string GetTranslationDBFile() => DroidUtilityStatic.GetTranslationDBFile();
        public string GetTestImageFile(string str) => DroidUtilityStatic.GetTestImageFile(str);
        public IImage LoadImageFromBundle(string filename) => DroidUtilityStatic.LoadImageFromBundle(filename);
        public string GetNewRecordPathFile() => DroidUtilityStatic.GetNewRecordPathFile();
        public string GetCookieContainerFile() => DroidUtilityStatic.GetCookieContainerFile();
        public byte[] GetTextureModified(Map map) => DroidUtilityStatic.GetTextureModified(map);
        public IImage GetSlopesTexture() => DroidUtilityStatic.GetSlopesTexture();
        public IImage GetSlopesTextureWithLines() => DroidUtilityStatic.GetSlopesTextureWithLines();
        public string GetRecordPathFolder() => DroidUtilityStatic.GetRecordPathFolder();

        public string GetDBFolder()
        {
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
        }

        public IImage LoadImageFromFile(string filepath)
        {
            var bitmap = BitmapFactory.DecodeFile(filepath);
            return bitmap == null ? null : new GLModels.DroidImage { Image = bitmap };
        }

        /// <summary>
        /// No screen of the app takes photos yet.
        /// </summary>
        public Task<string> PickImageFromCamera()
        {
            throw new NotSupportedException("No camera screen");
        }

        public void ShowSpinner(object Container, string Text, bool runonUiThread = true)
        {
            Action show = () =>
            {
                HideSpinner(Container);
                spinners[Container] = ProgressDialog.Show((Activity)Container, "", Text, true);
            };
            if (runonUiThread)
                InvokeOnMainThread(show, Container);
            else
                show();
        }

        public void HideSpinner(object Container)
        {
            if (spinners.TryGetValue(Container, out var dialog))
            {
                spinners.Remove(Container);
                InvokeOnMainThread(dialog.Dismiss, Container);
            }
        }

        public Task<AlertDialogResult> DisplayYESNODialog(object context, string dialogTitle, string dialogMessage, string dialogPositiveBtnLabel, string dialogNegativeBtnLabel)
        {
            var result = new TaskCompletionSource<AlertDialogResult>();
            InvokeOnMainThread(() =>
            {
                new AlertDialog.Builder((Activity)context)
                    .SetTitle(dialogTitle)
                    .SetMessage(dialogMessage)
                    .SetPositiveButton(dialogPositiveBtnLabel, (s, e) => result.TrySetResult(AlertDialogResult.YES))
                    .SetNegativeButton(dialogNegativeBtnLabel, (s, e) => result.TrySetResult(AlertDialogResult.NO))
                    .SetCancelable(false)
                    .Show();
            }, context);
            return result.Task;
        }

        public void DisplayMessageDialog(object context, string dialogTitle, string dialogMessage, Action dismissedAction = null)
        {
            InvokeOnMainThread(() =>
            {
                var dialog = new AlertDialog.Builder((Activity)context)
                    .SetTitle(dialogTitle)
                    .SetMessage(dialogMessage)
                    .SetPositiveButton("OK", (s, e) => { })
                    .Create();
                if (dismissedAction != null)
                    dialog.SetOnDismissListener(new Droid.OnDismissListener(dismissedAction));
                dialog.Show();
            }, context);
        }

        public void ShowImagePreview(object context, string Title, string filepath)
        {
            var image = new Android.Widget.ImageView((Activity)context);
            image.SetImageBitmap(BitmapFactory.DecodeFile(filepath));
            InvokeOnMainThread(() => new AlertDialog.Builder((Activity)context).SetTitle(Title).SetView(image).SetPositiveButton("OK", (s, e) => { }).Show(), context);
        }

        public void InvokeOnMainThread(Action action, object context)
        {
            ((Activity)context).RunOnUiThread(action);
        }

        public string GetLanguage()
        {
            return Java.Util.Locale.Default.ToString();
        }
    }
}
