/*
 * Keeps one marker button per team user, keyed by TeamUserID, with the user's profile photo as its
 * texture. CreateMarkerIfNotExist builds a marker the first time a user is seen and refreshes its
 * photo on every call. GetMarker and Markers read the markers that exist, and Contains tests
 * whether a rendered object is one of them. Multirender must be set before markers are created,
 * since new markers and the photo loader both use it.
 */
using App3.Domain.Models.DB;
using App3.Domain.sqlite;
using App3.Domain.Team;
using GLRendering.GLComponents;
using GLRendering.GLComponents.Interfaces;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace App3.Domain.GLExtension
{
    public class GLTeamUserMarker
    {
        private IMultiRender _multirender;
        private SizeF _SizeMarker;
        /// <summary>
        /// Both collections hold the same markers: the set backs Contains, and the dictionary backs
        /// lookups by ID.
        /// </summary>
        Dictionary<string, GL2DButtonAndPosition> _markers = new Dictionary<string, GL2DButtonAndPosition>();
        HashSet<GL2DButtonAndPosition> _hashsetMarkers = new HashSet<GL2DButtonAndPosition>();

        public GLTeamUserMarker(SizeF SizeMarker)
        {
            this._SizeMarker = SizeMarker;
        }

        public IMultiRender Multirender
        {
            get
            {
                return this._multirender;
            }
            set
            {
                this._multirender = value;
                // The singleton loader is reset and then bound to the same renderer as the
                // markers.
                PhotoProfileLoader.Instance.Reset();
                PhotoProfileLoader.Instance.Multirender = value;
            }
        }

        public bool Contains(IGLBase glbase)
        {
            return Enumerable.Contains<IGLBase>(_hashsetMarkers, glbase);
        }

        public async Task<GL2DButtonAndPosition> CreateMarkerIfNotExist(TeamUserModel user)
        {
            string id = user.TeamUserID;
            if (!this._markers.ContainsKey(user.TeamUserID))
            {
                GL2DButtonAndPosition marker = new GL2DButtonAndPosition(Multirender);
                marker.Initialize(1, 1, 0);
                // New markers get a fixed starting position and the size given to the constructor.
                marker.Destination = new RectangleF(new PointF(-1.2f, 0.7f), new SizeF(_SizeMarker.Width, _SizeMarker.Height));

                this._markers[id] = marker;
                this._hashsetMarkers.Add(marker);
            }

            // This also runs for existing markers, so each call reloads the photo and replaces the
            // texture.
            BitmapAndTexture batuser = await PhotoProfileLoader.Instance.GetImageFromUser(user);
            this._markers[id].SetBitmatAndTexture(batuser, false, null, 0);
            return this._markers[id];
        }

        /// <summary>
        /// Tenta de pegar o marker, caso ele ainda não tenha sido adicionado na lista, retorna nulo, pois o marcador ainda não foi criado,
        /// é preciso chamar o CreateMarkerIfNotExist para de fato criar e pegar o Marker
        /// </summary>
        public GL2DButtonAndPosition GetMarker(TeamUserModel user)
        {
            if (!this._markers.ContainsKey(user.TeamUserID))
                return null;
            else
                return this._markers[user.TeamUserID];
        }

        public IEnumerable<GL2DButtonAndPosition> Markers
        {
            get
            {
                // A lazy view: it reflects later additions, and adding a marker while it is being
                // enumerated throws.
                return this._markers.Select(p => p.Value);
            }
        }
    }
}
