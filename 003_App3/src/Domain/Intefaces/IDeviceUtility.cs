/*
 * Declares the platform services the shared app code relies on: resolving local paths for maps,
 * databases, textures, temporary and recorded files; loading images from bytes, bundles, files or
 * zip archives, and clipping them; and showing spinners, dialogs and image previews, picking
 * camera photos and running actions on the main thread. Each member returns a path, bytes or an
 * IImage, or acts on a caller-supplied context object whose type the interface leaves open.
 */
using System.Threading.Tasks;
using GLRendering.GLComponents.Interfaces;

namespace App3.Domain.Intefaces
{
    public interface IDeviceUtility
    {
        string ExtractDBRaccAndGetFileName(string Map);

        string ExtractDBPathAndGetFileName(string Map);

        int ReverseInt (int value);

        double ReverseDouble(double value);

        string GetTempExternalFile(string urlfiletodownload);

        string GetImageProfileFile(string filename);

        string GetMapZipFile(string map);

        string GetFileFromBundle(string filename);

        IImage GetImageFromBytes(byte[] bufferimage);

        IImage GetCircularClip(IImage srcImage);

        /// <summary>
        /// The read offset is optional and defaults to 0, so a call without it starts at the
        /// beginning of the entry.
        /// </summary>
        byte[] GetFileFromZip(string zipPath, string fileName, int offserread = 0);

        IImage GetImageFromZip(string zipPath, string fileName);
        IImage GetImagePercorso(Percorso percorso);

        string MapTableLocalPath { get; }

	    string GetAltitudeTextureFile(string map);

	    string GetSlopeTextureFile(string map);

		string GetPathsDBFile(string map);

		string GetRaccsDBFile(string map);

		string GetTranslationDBFile();

        string GetDBFolder();

        string GetTestImageFile(string str);

        IImage LoadImageFromBundle(string filename);

        IImage LoadImageFromFile(string filepath);

        string GetNewRecordPathFile();

        string GetCookieContainerFile();

        Task<string> PickImageFromCamera();

        /// <summary>
        /// Unless the caller passes false, the spinner is requested on the UI thread.
        /// </summary>
        void ShowSpinner(object Container, string Text, bool runonUiThread = true);

        void HideSpinner(object Container);

        Task<AlertDialogResult> DisplayYESNODialog(object context, string dialogTitle, string dialogMessage,
            string dialogPositiveBtnLabel, string dialogNegativeBtnLabel);
        /// <summary>
        /// The dismiss callback is optional and defaults to null.
        /// </summary>
        void DisplayMessageDialog(object context, string dialogTitle, string dialogMessage, System.Action dismissedAction = null);

        void ShowImagePreview(object context, string Title, string filepath);

        byte[] GetTextureModified(Map map);

        IImage GetSlopesTexture();

        IImage GetSlopesTextureWithLines();

        string GetRecordPathFolder();

        void InvokeOnMainThread(System.Action action, object context);

        string GetLanguage();
    }
}
