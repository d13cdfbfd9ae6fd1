/*
 * Backs a team screen hosted in a web view. It builds the page URL from the current map, the
 * visible team users, the selected room, the share-position setting and the party map product ID,
 * and it stores what the page reports back. SetVisibleUsers replaces the visible set in the
 * database and fetches profile photos. The two setters persist the room and sharing choices that
 * GetUrl reads. Script calls into the page run on the main thread.
 */
using App3.Domain.JSONCommunication;
using App3.Domain.sqlite;
using App3.Domain.Team;
using App3.Domain.Views.interfaces;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using App3.Domain.Models.DB;
using App3.sqlite;
using App3.Domain.Models;
using App3.Domain.Intefaces;

namespace App3.Domain.Controllers
{
    public class TeamSelectionController
    {
        private IJavascriptExecutor _webview;
        private IProductManager _productManager;
        public TeamSelectionController(IJavascriptExecutor webview, IProductManager productManager)
        {
            _webview = webview;
            _productManager = productManager;
        }
        public string GetUrl()
        {
            // The room ID comes from configuration, as stored by SetSelectedRoomID, and is sent as
            // "0" when none was stored.
            var _idroom = ProjectUtility.GetConfigString(ConfigurationHelper.SELECTEDROOMID);
            if (_idroom == null)
                _idroom = "0";
            string usernamelist = "";
            // Each user name is followed by '+'. For example, users a and b give "a+b+", and no
            // users give an empty string.
            foreach (var user in GetVisibleUsers())
                usernamelist += user.TeamUserName + "+";
            var _shareposition = ProjectUtility.GetConfigBool(ConfigurationHelper.SHAREMYPOSITION, false);
            // Format arguments in order: map ID, user list, room ID, share flag as 1 or 0, and the
            // party map product ID.
            return string.Format(ProjectUtility.ListUserFriends,Map.ActualMap.IdMap, usernamelist, _idroom,
                _shareposition ? 1 : 0,_productManager.GetProductIDFromProductType(PRODUCTTYPE.PARTY_MAP));
        }
        public void ShowNewNewUserQR()
        {
            // The add-friend script runs only when the party map product has been bought.
            if (ProjectUtility.GetProductIsBought(PRODUCTTYPE.PARTY_MAP) > 0)
                ProjectUtility.DeviceUtility.InvokeOnMainThread(() =>
                _webview.ExecuteJavascript(string.Format("listuserfriends.AddFriend()")), _webview);
        }
        public IEnumerable<TeamUserModel> GetVisibleUsers()
        {
            return DBTeamUserWrapper.GetVisibleUsers();
        }
        public void SetVisibleUsers(string json)
        {
            var users = JsonConvert.DeserializeObject<List<TeamUserModel>>(json);
            // Every stored user is hidden first, so users missing from the JSON end up not
            // visible.
            DBTeamUserWrapper.Instance.UpdateDBAll(new string[] { DBTeamUserTableHelper.COLUMN_NAME_Visible }, new object[] { false });
            foreach (var user in users)
            {
                var dbusers = App3.sqlite.DBbaseWrapper.FillByDataTable<TeamUserModel>
                    (DBTeamUserWrapper.Instance.GetDataWhereCustom
                    (new string[] { "*" },(DBTeamUserTableHelper.COLUMN_NAME_TeamUserID +" = "+ DBUtility.ObjectToString(user.TeamUserID))));
                // Reusing the stored row ID makes InsertOrUpdateDB update that row instead of
                // adding a duplicate for the same TeamUserID.
                if (dbusers.Count > 0)
                    user.ID = dbusers[0].ID;
                 // Each user is tied to the map loaded at call time.
                 user.MapID = Map.ActualMap.IdMap;
                DBTeamUserWrapper.Instance.InsertOrUpdateDB(user);
            }
            PhotoProfileLoader.Instance.LoadAndSaveUsersImages(users);
        }
        public void SetShareMyPosition(string value)
        {
            // The comparison ignores case, so "True" or "TRUE" enable sharing and any other text
            // disables it. A null value throws on ToLower.
            ProjectUtility.SetConfigBool(ConfigurationHelper.SHAREMYPOSITION, value.ToLower() == "true" ? true : false);
        }
        public void SetSelectedRoomID(string roomid)
        {
            ProjectUtility.SetConfigString(ConfigurationHelper.SELECTEDROOMID, roomid);
        }

    }
}
