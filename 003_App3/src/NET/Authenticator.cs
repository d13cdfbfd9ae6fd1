/*
 * Client for an account and statistics web service. Each public call builds a URL-encoded form
 * with addParam: an Action name, the stored user id and session through AddSessionInfo where
 * needed, then its own arguments. STRequestPost posts the form on a background task and parses the
 * length-prefixed reply into a keyvaluecollection. Login state (logged flag, mail, encrypted
 * password, name, session, id) lives in the app configuration through ProjectUtility; Login and
 * CreateAccount write it, and Logout and CleanConfiguration clear it. Any request failure becomes
 * a RESULT of NOTVALID, and most callers answer NOTVALID by calling Logout. Performance replies
 * become PerformanceItem dictionaries keyed by PerformanceKey, whose names are also the form keys.
 */
using App3.Domain;
using App3.Statistics;
using App3.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using static App3.NET.Authenticator;
namespace App3.NET
{
    public static class Authenticator
    {
        /// <summary>
        /// Configuration keys under which the login state is stored; Login, Logout,
        /// CleanConfiguration and the getters below all go through these same keys.
        /// </summary>
        private static string ID_PREFS = "brbtgtr";
        private static string SESSION_PREFS = "hth";
        private static string NAME_PREFS = "qewr";
        private static string MAIL_PREFS = "dsxfbg";
        private static string PASSWORD_PREFS = "gbtrh";
        private static string LOGGED_PREFS = "sfd";
        private static string ISFACEBOOK_PREFS = "ehrtht";
        //
        public static string action_LOGIN_NORMAL = "Login";
        /// <summary>
        /// Each request built in this class carries one of these values in its Action form field.
        /// </summary>
        public static string action_LOGIN_FB = "LoginFB";
        public static string action_LOGIN_GG = "LoginGG";
        public static string action_CREATEACCOUNT = "CreateAccount";
        public static string action_VALIDATEACCOUNT = "ValidateAccount";
        public static string action_ADDFRIEND = "AddFriend";
        public static string action_GETFRIENDSLIST = "GetFriendsList";
        public static string action_DELETEFRIEND = "DeleteFriend";
        public static string action_DELETEACCOUNT = "DeleteAccount";
        public static string action_ACCEPTFRIEND = "AcceptFriend";
        public static string action_SENDPOSITION = "SendPosition";
        public static string action_GETPOSITION = "GetPosition";
        public static string action_SHAREPATH = "SharePath";
        public static string action_SIGNALDIFFERENTNAME = "DifferentName";
        public static string action_PASSWORDFORGOT = "PasswordForgot";
        public const string action_ADDCREDITS = "AddCredits";
        public const string action_ADDMAPBOUGHT = "AddMapBought";
        public const string action_GETMAPBOUGHT = "GetMapBought";
        public const string action_GETCREDITSAVAILABLE = "GetCredits";
        public const string action_REMOVE1CREDIT = "Remove1Credit";
        public const string action_UPLOADPERFORMANCE = "UploadPerformance";
        public const string action_GETBESTPERFORMANCES = "GetBestPerformances";
        public const string action_GETBESTPERFORMANCESForEachMeasuring = "GBPFHM";
        //
        private static string addParam(string str, string key, string value)
        {
            // A null value drops the pair entirely, while an empty string is still added as
            // "key=". Only the value is URL-encoded; the key is appended as is. Example:
            // addParam("", "Action", "Login") gives "Action=Login", and then adding key [Mail]
            // with value "a b" gives "Action=Login&[Mail]=a+b".
            if (value == null)
                return str;
            if (str.Length>0)
              str += "&";
            str += key + "=" + WebUtility.UrlEncode(value);
            return str;
        }
        /// <summary>
        /// Runs the whole exchange on a thread-pool task and never faults. Every exception,
        /// including the 3000 ms timeout, a network error or a reply that cannot be parsed, ends up
        /// as RESULT=NOTVALID in the returned collection.
        /// </summary>
        private static Task<keyvaluecollection> STRequestPost(string strparameters)
        {
            Task<keyvaluecollection> t =
                Task<keyvaluecollection>.Run(() =>
                {
                    keyvaluecollection ret = new keyvaluecollection();
                    try
                    {
                        // A request that carries the [Session] key is answered locally with
                        // NOTLOGGEDIN when the logged flag is off, so no network call is made. The
                        // test is a plain substring search over the encoded form.
                        if (strparameters.Contains(UserTableHelper.Column_name_Session))
                            if (!isLoggedIn())
                            {
                                ret.Add(new keyvalue(ResultHelper.RESULT, ResultHelper.NOTLOGGEDIN));
                                return ret;
                            }

                        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(urlST);
                        string postData = strparameters;
                        byte[] bytepar = Encoding.UTF8.GetBytes(postData);
                        request.Method = "POST";
                        request.ContentType = "application/x-www-form-urlencoded";
                        request.ContentLength = bytepar.Length;
                        request.Timeout = 3000;
                        using (var stream = request.GetRequestStream())
                        {
                            stream.Write(bytepar, 0, bytepar.Length);
                        }
                        using var response = (HttpWebResponse)request.GetResponse();   // closed: it held one of the two connections to the host
                        var streamResponse = new StreamReader(response.GetResponseStream());
                        var reader = new BinaryReader(streamResponse.BaseStream);
                        // The reply begins with a four-byte integer, passed through
                        // ProjectUtility.ReverseInt, that gives the number of payload bytes to
                        // read next.
                        int length = ProjectUtility.ReverseInt(reader.ReadInt32());
                        byte[] pref = reader.ReadBytes(length);   // the reply may come in several parts
                        // The payload is decoded as ASCII and split into key=value pairs joined by
                        // '&'; values are not URL-decoded.
                        string strres = Encoding.ASCII.GetString(pref);
                        ret.DeserializeFromString(strres);
                    }
                    catch (Exception)
                    {
                        // Add replaces an existing RESULT, so a partly parsed reply that already
                        // held RESULT=OK still reports NOTVALID.
                        ret.Add(
                          new keyvalue(ResultHelper.RESULT, ResultHelper.NOTVALID)
                          );
                    }
                    return ret;
                });
            return t;
        }
        /// <summary>
        /// Empty measurements are still sent: a null double? formats as an empty string, which
        /// addParam keeps, so the key goes out with no value. A NOTVALID reply, which includes any
        /// transport failure, clears the stored login.
        /// </summary>
        public static async Task<keyvaluecollection> UploadPerformance(int nslopes,double? km, double? maxspeed, double? meanspeed,
            double? slopesperh,
            double? effectivetime,double? timeratio,
             double? dislivel)

        {
            string paramsenc = "";
            paramsenc = addParam(paramsenc, "Action", action_UPLOADPERFORMANCE);
            AddSessionInfo(ref paramsenc);
            paramsenc = addParam(paramsenc, PerformanceTableHelper.Column_name_KMMAXSPEED, maxspeed.ToString());
            paramsenc = addParam(paramsenc, PerformanceTableHelper.Column_name_KMMEANSPEED, meanspeed.ToString());
            paramsenc = addParam(paramsenc, PerformanceTableHelper.Column_name_KMI, km.ToString());
            // Uses the id of the map currently in Map.ActualMap, so the upload is tied to whatever
            // map is active when the method is called.
            paramsenc = addParam(paramsenc, PerformanceTableHelper.Column_name_IDMap, Map.ActualMap.IdMap.ToString());
            paramsenc = addParam(paramsenc, PerformanceTableHelper.Column_name_NSLOPESI, nslopes.ToString());
            paramsenc = addParam(paramsenc, PerformanceTableHelper.Column_name_SLOPES_AT_HI, slopesperh.ToString());
            paramsenc = addParam(paramsenc, PerformanceTableHelper.Column_name_EFFECTIVETIME_HI, effectivetime.ToString());
            paramsenc = addParam(paramsenc, PerformanceTableHelper.Column_name_TIMERATIOI, timeratio.ToString());
            paramsenc = addParam(paramsenc, PerformanceTableHelper.Column_name_DISLIVELLOTOT_MI, dislivel.ToString());
            keyvaluecollection kv = await STRequestPost(paramsenc);
            if (kv.IsNotValid())
                Logout();
            return kv;
        }
        /// <summary>
        /// Returns null after NOTVALID (which also logs out) and after NOT OK. On OK it returns one
        /// entry for each of the eight measurements. Any other result returns an empty dictionary.
        /// </summary>
        public static async Task<Dictionary<PerformanceKey, PerformanceItem>> GetBestPerformanceForEachMeasurement()
        {
            string paramsenc = "";
            paramsenc = addParam(paramsenc, "Action", action_GETBESTPERFORMANCESForEachMeasuring);
            paramsenc = addParam(paramsenc, PerformanceTableHelper.Column_name_IDMap, Map.ActualMap.IdMap.ToString());
            keyvaluecollection kv = await STRequestPost(paramsenc);
            if (kv.IsNotValid())
            {
                Logout();
                return null;
            }
            if (kv.IsNotOk())
                return null;
            Dictionary<PerformanceKey, PerformanceItem> dict = new Dictionary<PerformanceKey, PerformanceItem>();
            List<Dictionary<PerformanceKey, PerformanceItem>> dictlist = new List<Dictionary<PerformanceKey, PerformanceItem>>();
            try
            {
			if (kv.IsOk())
			{
				ExtractpfhmList(dict, kv, PerformanceKey.EFFECTIVETIME_H);
				ExtractpfhmList(dict, kv, PerformanceKey.KM);
				ExtractpfhmList(dict, kv, PerformanceKey.MAXSPEED);
				ExtractpfhmList(dict, kv, PerformanceKey.MEANSPEED);
				ExtractpfhmList(dict, kv, PerformanceKey.NSLOPES);
				ExtractpfhmList(dict, kv, PerformanceKey.SLOPES_AT_H);
				ExtractpfhmList(dict, kv, PerformanceKey.TIMERATIO);
				ExtractpfhmList(dict, kv, PerformanceKey.DISLIVELLOTOT_M);
			}
            }
            catch
            {
                kv.Add(new keyvalue(ResultHelper.RESULT, ResultHelper.NOTVALID));
            }
            return dict;
        }

        /// <summary>
        /// Reads the value stored under the enum name, swaps commas for dots and parses with en-US
        /// rules; a missing or unparsable value becomes 0. Example: "12,5" becomes 12.5. The swap
        /// matters because en-US with NumberStyles.Any would read the comma as a thousands
        /// separator.
        /// </summary>
        private static void ExtractpfhmList(Dictionary<PerformanceKey, PerformanceItem> dict, keyvaluecollection kv,PerformanceKey pkey)
        {
            string strvalue = kv.getValueFromKey(pkey.ToString())?.Replace(",",".");
            double db = 0;
            if (strvalue != null)
                double.TryParse(strvalue, NumberStyles.Any,new CultureInfo("en-US"), out db);
            dict.Add(pkey,
                new PerformanceItem(pkey) { DoubleValue = db }
                );
        }

        /// <summary>
        /// For each measurement the reply carries a '|'-separated column of values, one per record;
        /// these are pivoted into one dictionary per record. NOTVALID logs out and, like any result
        /// other than OK, yields an empty list.
        /// </summary>
        public static async Task<List<Dictionary<PerformanceKey, PerformanceItem>>> GetBestPerformances(PerformanceKey key,int nrecMax)
        {
            string paramsenc = "";
            paramsenc = addParam(paramsenc, "Action", action_GETBESTPERFORMANCES);
            paramsenc = addParam(paramsenc, PerformanceTableHelper.Column_name_IDMap, Map.ActualMap.IdMap.ToString());
            paramsenc = addParam(paramsenc, PerformanceTableHelper.Column_name_PERFORMANCE_KEY, key.ToString());
            paramsenc = addParam(paramsenc, PerformanceTableHelper.Column_name_MAX_REC, nrecMax.ToString());
            keyvaluecollection kv = await STRequestPost(paramsenc);
            List<Dictionary<PerformanceKey, PerformanceItem>> dictlist = new List<Dictionary<PerformanceKey, PerformanceItem>>();
            if (kv.IsNotValid())
            {
                Logout();
                return dictlist;
            }
            if (!kv.IsOk())
                return dictlist;
            // If a measurement is missing from the reply, Split runs on null and throws. The empty
            // catch then stops processing, and the records hold only the keys handled so far.
            try
            {
                ExtractSubStrings(dictlist, PerformanceKey.EFFECTIVETIME_H, kv);
                ExtractSubStrings(dictlist, PerformanceKey.KM, kv);
                ExtractSubStrings(dictlist, PerformanceKey.MAXSPEED, kv);
                ExtractSubStrings(dictlist, PerformanceKey.MEANSPEED, kv);
                ExtractSubStrings(dictlist, PerformanceKey.NSLOPES, kv);
                ExtractSubStrings(dictlist, PerformanceKey.SLOPES_AT_H, kv);
                ExtractSubStrings(dictlist, PerformanceKey.TIMERATIO, kv);
                ExtractSubStrings(dictlist, PerformanceKey.DISLIVELLOTOT_M, kv);
                ExtractSubStrings(dictlist, PerformanceKey.USER_NAME, kv);
            }
            catch { }
            return dictlist;
        }

        private static void ExtractSubStrings(List<Dictionary<PerformanceKey, PerformanceItem>> list,
            PerformanceKey key, keyvaluecollection kv)
        {
            string keystr = key.ToString();
            // User names come back under the plain key Name, not under the enum name.
            if (key == PerformanceKey.USER_NAME)
                keystr = "Name";
            string[] substr = kv.getValueFromKey(keystr).Split('|');
            // The last split piece is skipped, so a trailing '|' is expected. Example: "10.5|8|"
            // splits into three pieces and yields two records, holding 10.5 and 8.
            for (int i = 0; i < substr.Length - 1; i++)
            {
                // Grows the list on demand, so record i exists whichever key is processed first.
                while (list.Count - 1 < i)
                    list.Add(new Dictionary<PerformanceKey, PerformanceItem>());
                double db = 0;
                // Values that parse as numbers are rounded to two decimals; other values, such as
                // user names, are kept as StringValue. A name that reads as a number is stored as
                // DoubleValue instead.
                if (double.TryParse(substr[i].Replace(',', '.'), NumberStyles.Any, new CultureInfo("en-US"), out db))
                {
                    db = Math.Round(db, 2);
                    list[i].Add(key,
                        new PerformanceItem(key) { DoubleValue = db }
                        );
                }
                else
                {
                    list[i].Add(key,
                        new PerformanceItem(key) { StringValue= substr[i] }
                        );
                }
            }
        }
        /// <summary>
        /// Starts the request without awaiting it, then stores the mail and encrypted password at
        /// once, whatever the server answers; the caller awaits the returned task. No session is
        /// sent, so the logged-in check in STRequestPost does not apply.
        /// </summary>
        public static Task<keyvaluecollection> CreateAccount(string name,string mail,string password)
        {
            string paramsenc = "";
            paramsenc = addParam(paramsenc, "Action", action_CREATEACCOUNT);
            paramsenc = addParam(paramsenc, UserTableHelper.Column_name_Name, name);
            paramsenc = addParam(paramsenc, UserTableHelper.Column_name_Mail, mail);
            paramsenc = addParam(paramsenc, "Password", password);
            Task<keyvaluecollection> reqtask = STRequestPost(paramsenc);
            ProjectUtility.SetConfigString(MAIL_PREFS, mail);
            ProjectUtility.SetConfigString(PASSWORD_PREFS, ProjectUtility.Encryption.EncryptString(password));
            return reqtask;
        }
        /// <summary>
        /// Adds the stored user id and session. A missing id formats as an empty string and is
        /// still sent. A missing session is dropped by addParam, so the not-logged-in shortcut in
        /// STRequestPost is not triggered.
        /// </summary>
        private static void AddSessionInfo(ref string paramsenc)
        {
            paramsenc = addParam(paramsenc, UserTableHelper.Column_name_ID, GetID().ToString());
            paramsenc = addParam(paramsenc, UserTableHelper.Column_name_Session, GetSession());
        }
        /// <summary>
        /// Same pattern as the calls that follow: action, session info, arguments, then Logout on
        /// NOTVALID. The full reply is returned for the caller to inspect.
        /// </summary>
        public static async Task<keyvaluecollection> AddCredits(int ncredits)
        {
            string paramsenc = "";
            paramsenc = addParam(paramsenc, "Action", action_ADDCREDITS);
            AddSessionInfo(ref paramsenc);
            paramsenc = addParam(paramsenc, CreditsTableHelper.Column_name_NCREDITS, ncredits.ToString());
            keyvaluecollection kv = await STRequestPost(paramsenc);
            if (kv.IsNotValid())
                Logout();
            return kv;
        }
        public static async Task<keyvaluecollection> GetCredits()
        {
            string paramsenc = "";
            paramsenc = addParam(paramsenc, "Action", action_GETCREDITSAVAILABLE);
            AddSessionInfo(ref paramsenc);
            keyvaluecollection kv = await STRequestPost(paramsenc);
            if (kv.IsNotValid())
                Logout();
            return kv;
        }
        public static async Task<keyvaluecollection> SetMapBought(int mapid)
        {
            string paramsenc = "";
            paramsenc = addParam(paramsenc, "Action", action_ADDMAPBOUGHT);
            paramsenc = addParam(paramsenc, MapAcquiredTableHelper.Column_name_MAPID, mapid.ToString());
            AddSessionInfo(ref paramsenc);
            keyvaluecollection kv = await STRequestPost(paramsenc);
            if (kv.IsNotValid())
                Logout();
            return kv;
        }
        public static async Task<keyvaluecollection> GetMapIsBought(int mapid)
        {
            string paramsenc = "";
            paramsenc = addParam(paramsenc, "Action", action_GETMAPBOUGHT);
            paramsenc = addParam(paramsenc, MapAcquiredTableHelper.Column_name_MAPID, mapid.ToString());
            AddSessionInfo(ref paramsenc);
            keyvaluecollection kv = await STRequestPost(paramsenc);
            if (kv.IsNotValid())
                Logout();
            return kv;
        }
        public static async Task<keyvaluecollection> Remove1Credit()
        {
            string paramsenc = "";
            paramsenc = addParam(paramsenc, "Action", action_REMOVE1CREDIT);
            AddSessionInfo(ref paramsenc);
            keyvaluecollection kv = await STRequestPost(paramsenc);
            if(kv.IsNotValid())
                Logout();
            return kv;
        }
        /// <summary>
        /// Sends the mail and the plain password. Stored state changes only as described in the
        /// branches below.
        /// </summary>
        public static async Task<keyvaluecollection> Login(string mail, string password)
        {
            string paramsenc = "";
            paramsenc = addParam(paramsenc, "Action",action_LOGIN_NORMAL);
            paramsenc = addParam(paramsenc, UserTableHelper.Column_name_Mail, mail);
            paramsenc = addParam(paramsenc, "Password", password);
            keyvaluecollection kv = await STRequestPost(paramsenc);
            keyvalue kvalue = kv.getKeyValueFromKey(ResultHelper.RESULT);
            // A reply without RESULT is turned into NOTVALID and marks the user logged out.
            if (kvalue == null)
            {
                ProjectUtility.SetConfigBool(LOGGED_PREFS, false);
                kv.Add(new keyvalue(ResultHelper.RESULT, ResultHelper.NOTVALID));
                return kv;
            }                
            string strres = kvalue.value;
            // Only OK logs in. Any other result clears the logged flag but leaves the other stored
            // values untouched.
            if (strres == ResultHelper.OK)
            {
                string Session = kv.getValueFromKey(UserTableHelper.Column_name_Session);
                string strId = kv.getValueFromKey(UserTableHelper.Column_name_ID);
                // An OK without session or id is downgraded in place: kvalue is the same object
                // held in kv, so the returned collection reads NOTVALID. The logged flag is left
                // as it was.
                if(Session == null || strId == null)
                {
                    kvalue.value = ResultHelper.NOTVALID;
                    return kv;
                }
                string username = kv.getValueFromKey(UserTableHelper.Column_name_Name);
                ProjectUtility.SetConfigBool(LOGGED_PREFS, true);
                ProjectUtility.SetConfigString(MAIL_PREFS, mail);
                ProjectUtility.SetConfigBool(action_LOGIN_FB, false);
                ProjectUtility.SetConfigString(NAME_PREFS, username);
                ProjectUtility.SetConfigString(PASSWORD_PREFS, ProjectUtility.Encryption.EncryptString(password));
                ProjectUtility.SetConfigString(SESSION_PREFS, Session);
                // Convert.ToInt32 throws on a non-numeric id and nothing here catches it. The
                // exception reaches the awaiting caller after the earlier settings have already
                // been written.
                ProjectUtility.SetConfigInt(ID_PREFS, Convert.ToInt32(strId));
                ProjectUtility.SetConfigBool(ISFACEBOOK_PREFS, false);
            }
            else
                ProjectUtility.SetConfigBool(LOGGED_PREFS, false);           
            return kv;
        }

        public static bool CheckMail(string strIn)
        {
            return RegexUtilities.Instance.IsValidEmail(strIn);
        }

        /// <summary>
        /// Length is checked before equality, so "abcd" with "abcd" reports the length message.
        /// problemstr is written only when false is returned, and a null pass1 throws.
        /// </summary>
        public static bool CheckPassword(string pass1,string pass2,ref string problemstr)
        {
            if (pass1.Length < 5)
            {
                problemstr = "Password must be al least 5 characters";
                return false;
            }
            if(pass1 != pass2)
            {
                problemstr = "Passwords are different ";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Clears the logged flag, blanks the stored password and removes id, session and name. The
        /// stored mail is kept, so GetMail still returns it.
        /// </summary>
        public static void Logout()
        {
            ProjectUtility.SetConfigBool(LOGGED_PREFS, false);
            ProjectUtility.SetConfigString(PASSWORD_PREFS, "");
            CleanConfiguration();
        }
        public static bool isLoggedIn()
        {
            // Defaults to false when the flag was never stored.
            return ProjectUtility.GetConfigBool(LOGGED_PREFS, false);
        }
        public static string GetUserName()
        {
            return ProjectUtility.GetConfigString(NAME_PREFS);
        }
        public static int? GetID()
        {
            return ProjectUtility.GetConfigInt(ID_PREFS);
        }
        public static string GetSession()
        {
            return ProjectUtility.GetConfigString(SESSION_PREFS);
        }
        /// <summary>
        /// Never returns null: a missing mail becomes an empty string.
        /// </summary>
        public static string GetMail()
        {
            string mail = ProjectUtility.GetConfigString(MAIL_PREFS);
            if (mail == null)
                mail = "";
            return mail;
        }

        /// <summary>
        /// Returns the decrypted stored password, or an empty string when none is stored or
        /// decryption throws.
        /// </summary>
        public static string GetPassword()
        {
            string str = ProjectUtility.GetConfigString(PASSWORD_PREFS);
            if (str == null)
                return "";
            try
            {
                return ProjectUtility.Encryption.DecryptString(str);
            }
            catch
            {
                return "";
            }
        }

        public static void SetisLogged(bool isLogged)
        {
            ProjectUtility.SetConfigBool(LOGGED_PREFS, isLogged);
        }
        public static void SetuserName(string userName)
        {
            ProjectUtility.SetConfigString(NAME_PREFS, userName);
        }
        public static void Setmail(string mail)
        {
            ProjectUtility.SetConfigString("mail", mail);
        }
        /// <summary>
        /// Removes only the id, session and name keys. Logout pairs it with clearing the logged
        /// flag and the password.
        /// </summary>
        public static void CleanConfiguration()
        {
            ProjectUtility.RemoveConfig(ID_PREFS);
            ProjectUtility.RemoveConfig(SESSION_PREFS);
            ProjectUtility.RemoveConfig(NAME_PREFS);
        }
        /// <summary>
        /// Initialized once together with the class, so later changes to ProjectUtility.LoginURL
        /// are not picked up.
        /// </summary>
        private static string urlST = ProjectUtility.LoginURL;
    }
    /// <summary>
    /// Mutable pair; Login relies on changing value in place while the pair sits inside a
    /// collection.
    /// </summary>
    public class keyvalue
    {
        public keyvalue(string k, string v)
        {
            key = k;
            value = v;
        }
        public string key;
        public string value;
    }

    /// <summary>
    /// Ordered list of pairs in which its own Add keeps at most one entry per exact key.
    /// </summary>
    public class keyvaluecollection:List<keyvalue>
    {
        /// <summary>
        /// Matches keys ignoring case, unlike getValueFromKey and Add, which compare keys exactly.
        /// </summary>
        public keyvalue getKeyValueFromKey(string key)
        {
            return this.FirstOrDefault(item => item.key.ToLower() == key.ToLower());
        }
        /// <summary>
        /// Throws NullReferenceException when no RESULT is present; HasResult tests for that first.
        /// </summary>
        public string GetResult()
        {
            return getKeyValueFromKey(ResultHelper.RESULT).value;
        }
        public bool HasResult()
        {
            keyvalue kv = getKeyValueFromKey(ResultHelper.RESULT);
            if (kv == null)
                return false;
            return true;
        }
        /// <summary>
        /// The four result tests compare ignoring case and return false when RESULT is absent. A
        /// result such as NOTLOGGEDIN makes all four false.
        /// </summary>
        public bool IsNotValid()
        {
            keyvalue kv =  getKeyValueFromKey(ResultHelper.RESULT);
            if (kv != null)
            {
                if (kv.value.ToLower() == ResultHelper.NOTVALID.ToLower())
                    return true;
            }
            return false;
        }
        public bool IsOk()
        {
            keyvalue kv = getKeyValueFromKey(ResultHelper.RESULT);
            if (kv != null)
            {
                if (kv.value.ToLower() == ResultHelper.OK.ToLower())
                    return true;
            }
            return false;
        }
        public bool IsNotOk()
        {
            keyvalue kv = getKeyValueFromKey(ResultHelper.RESULT);
            if (kv != null)
            {
                if (kv.value.ToLower() == ResultHelper.NOK.ToLower())
                    return true;
            }
            return false;
        }
        public bool AlreadyExist()
        {
            keyvalue kv = getKeyValueFromKey(ResultHelper.RESULT);
            if (kv != null)
            {
                if (kv.value.ToLower() == ResultHelper.ALREADYEXIST.ToLower())
                    return true;
            }
            return false;
        }
        public string getValueFromKey(string key)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].key == key)
                    return this[i].value;
            }
            return null;
        }
        /// <summary>
        /// A missing key yields 0, since Convert.ToInt64 maps a null string to 0; a non-numeric
        /// value throws.
        /// </summary>
        public long getValueFromKeyLong(string key)
        {
            string strvalue = getValueFromKey(key);
            return Convert.ToInt64(strvalue);
        }
        /// <summary>
        /// Commas become dots before an invariant-culture parse, so "3,75" reads as 3.75. A missing
        /// key throws on Replace.
        /// </summary>
        public double getValueFromKeyDouble(string key)
        {
            string strvalue = getValueFromKey(key).Replace(",",".");
            return Convert.ToDouble(strvalue, CultureInfo.InvariantCulture);
        }


        /// <summary>
        /// Replaces the value of an existing key (exact match) and keeps its position, so the last
        /// duplicate wins. It hides List.Add, so code holding the object as a List&lt;keyvalue&gt;
        /// bypasses this check.
        /// </summary>
        public void Add(keyvalue kv)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].key == kv.key)
                {
                    this[i].value = kv.value;
                    return;
                }    
            }
            base.Add(kv);
        }
        /// <summary>
        /// Decodes the buffer as UTF-8, decrypts it, then parses the text the same way as
        /// DeserializeFromString.
        /// </summary>
        public void Deserialize(byte[] buffer)
        {
            string strres = Encoding.UTF8.GetString(buffer);
            string decpars = ProjectUtility.Encryption.DecryptString(strres);
            string[] pars = decpars.Split('&');
            for (int i = 0; i < pars.Length; i++)
            {
                string[] kv = pars[i].Split('=');
                this.Add(new keyvalue(kv[0], kv[1]));
            }
        }
        public void DeserializeFromString(string strdec)
        {
            // NUL characters are stripped first so that padding does not end up in keys or values.
            strdec = strdec.Replace("\0","");
            string[] pars = strdec.Split('&');
            for (int i = 0; i < pars.Length; i++)
            {
                // Only the text between the first and second '=' is kept as the value, so "a=b=c"
                // stores key a with value b. A part without '=', including an empty input, throws
                // IndexOutOfRangeException.
                string[] kv = pars[i].Split('=');
                this.Add(new keyvalue(kv[0], kv[1]));
            }
        }
        /// <summary>
        /// Joins pairs without encoding. DeserializeFromString can read the result back only when
        /// no key or value contains '&amp;' or '='.
        /// </summary>
        public string Serialize()
        {
            string outstr = "";
            for (int i = 0; i < Count; i++)
            {
                if (i != 0)
                    outstr += "&";
                outstr += this[i].key + "=" + this[i].value;
            }
            return outstr;
        }
    }
    /// <summary>
    /// Values of the RESULT field; the keyvaluecollection tests compare against these ignoring
    /// case.
    /// </summary>
    public class ResultHelper
    {
        public static string RESULT = "RESULT";
        public static string OK = "OK";
        public static string NOK = "NOT OK";
        public static string NOTLOGGEDIN = "NOTLOGGEDIN";
        public static string NOTEXIST = "NOTEXIST";
        public static string NOTVALID = "NOTVALID";
        public static string ALREADYEXIST = "ALREADYEXIST";
        public static string NOTVERIFIED = "NOTVERIFIED";
        public static string IDFRIEND = "IDFRIEND";
        public static string FRIENDSLIST = "FRIENDSLIST";
    }
    public class UserTableHelper
    {
        private static string Table_Name = "ST_USERS";
        public static string Column_name_ID = "ID";
        public static string Column_name_GoogleID = "GoogleID";
        public static string Column_name_FBID = "FBID";
        /// <summary>
        /// Bracketed names go out verbatim as form keys, brackets included.
        /// </summary>
        public static string Column_name_Mail = "[Mail]";
        public static string Column_name_PasswordHash = "PasswordHash";
        public static string Column_name_PasswordSalt = "PasswordSalt";
        public static string Column_name_Name = "[Name]";
        public static string Column_name_Surname = "[Surname]";
        /// <summary>
        /// STRequestPost searches the encoded form for this exact text to spot requests that need a
        /// login.
        /// </summary>
        public static string Column_name_Session = "[Session]";
        public static string Column_name_Verified = "Verified";
        public static string Column_name_CodeToBeVerified = "CodeToBeVerified";
        public static string Column_name_DataInserimento = "DataInserimento";
        public static string Column_name_Longitude = "Longitude";
        public static string Column_name_Latitude = "Latitude";
    }
    public class CreditsTableHelper
    {
        private static string Table_Name = "ST_CREDITS";
        public static string Column_name_ID = "ID";
        public static string Column_name_NCREDITS = "NCredits";
        public static string Column_name_IDUSER = "IDUser";
    }

    public class PerformanceTableHelper
    {
        private static string Table_Name = "ST_PERFORMANCES";
        public static string Column_name_IDUSER = "IDUser";
        public static string Column_name_ID = "ID";
        public static string Column_name_IDMap = "IDMap";
        /// <summary>
        /// Measurement keys are the PerformanceKey names, the same strings the readers above look
        /// up with ToString(), so uploads and replies share their keys.
        /// </summary>
        public static string Column_name_KMI = PerformanceKey.KM.ToString();
        public static string Column_name_KMMEANSPEED = PerformanceKey.MEANSPEED.ToString();
        public static string Column_name_KMMAXSPEED = PerformanceKey.MAXSPEED.ToString();
        public static string Column_name_NSLOPESI = PerformanceKey.NSLOPES.ToString();
        public static string Column_name_SLOPES_AT_HI = PerformanceKey.SLOPES_AT_H.ToString();
        public static string Column_name_EFFECTIVETIME_HI = PerformanceKey.EFFECTIVETIME_H.ToString();
        public static string Column_name_TIMERATIOI = PerformanceKey.TIMERATIO.ToString();
        public static string Column_name_DISLIVELLOTOT_MI = PerformanceKey.DISLIVELLOTOT_M.ToString();
        public static string Column_name_PERFORMANCE_KEY = "PERFORMANCEKEY";
        public static string Column_name_MAX_REC = "MaxREC";
        public static string Column_name_USERNAME = "UserName";
    }

    public class MapAcquiredTableHelper
    {
        private static string Table_Name = "ST_ACQUISTI";
        public static string Column_name_ID = "ID";
        public static string Column_name_MAPID = "MapID";
        public static string Column_name_IDUSER = "IDUser";
        public static string Column_name_MAPBOUGHT = "MAPBOUGHT";
    }
}
