using App3.Domain.Models.DB;
using App3.JsonCommunication;
using GLRendering.GLComponents;
using GLRendering.GLComponents.Interfaces;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace App3.Domain.Team
{
    /// <summary>
    /// The team members' photos: downloaded once into files, and made into round textures for the
    /// renderer set in Multirender.
    /// </summary>
    public class PhotoProfileLoader
    {
        public static PhotoProfileLoader Instance { get; } = new PhotoProfileLoader();

        private readonly Dictionary<string, BitmapAndTexture> _textures = new Dictionary<string, BitmapAndTexture>();

        public IMultiRender Multirender { get; set; }

        /// <summary>
        /// Forgets the textures, which belong to the previous renderer.
        /// </summary>
        public void Reset()
        {
            lock (_textures)
                _textures.Clear();
        }

        public async Task LoadAndSaveUsersImages(List<TeamUserModel> users)
        {
            foreach (var user in users)
                await LoadAndSaveUserImage(user);
        }

        /// <summary>
        /// Null when the user has no photo.
        /// </summary>
        public async Task<BitmapAndTexture> GetImageFromUser(TeamUserModel user)
        {
            lock (_textures)
                if (_textures.TryGetValue(user.TeamUserID, out var bat))
                    return bat;
            var path = await LoadAndSaveUserImage(user);
            if (path == null)
                return null;
            var image = ProjectUtility.DeviceUtility.GetImageFromBytes(File.ReadAllBytes(path));
            var texture = new BitmapAndTexture(ProjectUtility.DeviceUtility.GetCircularClip(image), Multirender);
            lock (_textures)
                _textures[user.TeamUserID] = texture;
            return texture;
        }

        /// <summary>
        /// Downloads the photo unless its file is there already; gives the file, or null.
        /// </summary>
        private async Task<string> LoadAndSaveUserImage(TeamUserModel user)
        {
            var path = ProjectUtility.GetUserTeamImageFilePath(user.ID);
            if (File.Exists(path))
                return path;
            var photo = await JSInfo.GetUserTeamPhoto(user.TeamUserID);
            if (photo == null || photo.Length == 0)
                return null;
            File.WriteAllBytes(path, photo);
            return path;
        }
    }
}
