/*
 * Translates app texts by looking them up in the Translation table under the primary part of the
 * device's language code. The static Translate checks a process-wide cache first and only on a
 * miss calls Find on the singleton, which is made on first use. Find queries the database while
 * holding the shared database lock. Every result is cached for the life of the process, including
 * a miss that falls back to the original text.
 */
using App3.sqlite;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;

namespace App3.Domain.sqlite
{
    /// <summary>
    /// The app's texts in the device's language, from Translation.db.
    /// </summary>
    public class DBLanguageWrapper : DBbaseWrapper
    {
        private static DBLanguageWrapper instance = null;
        private static readonly object padlock = new object();
        /// <summary>
        /// Keys look like "de|Settings". Each value is either the translation or the original text,
        /// never null. Because misses are cached too, a row added to the database later is not seen
        /// until the process restarts.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> translated = new ConcurrentDictionary<string, string>();

        private DBLanguageWrapper(DBbaseHelper helper) : base(helper)
        {
        }

        public static DBLanguageWrapper Instance
        {
            get
            {
                lock (padlock)
                {
                    if (instance == null)
                    {
                        // The padlock ensures that concurrent first calls build only one wrapper.
                        instance = new DBLanguageWrapper(new DBLanguageHelper(ProjectUtility.DeviceUtility.GetTranslationDBFile()));
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// The text in the device's language, or the text itself where it has none; either is cut
        /// to maxlength characters.
        /// </summary>
        public static string Translate(string str, int maxlength = 10000)
        {
            if (str == null)
                return null;
            // "de-AT" and "de_AT" are looked up as "de".
            var language = ProjectUtility.DeviceUtility.GetLanguage().Split('-', '_')[0].ToLowerInvariant();
            // When two threads miss the same key at once, GetOrAdd can run the lookup twice, but
            // only one result is stored.
            var text = translated.GetOrAdd(language + "|" + str, s => Instance.Find(language, str) ?? str);
            // The cut is applied after caching, so callers with different maxlength values share
            // one cached entry. For example, a 15-character translation with maxlength 10 gives
            // its first 10 characters.
            return text.Length > maxlength ? text.Substring(0, maxlength) : text;
        }

        private string Find(string language, string str)
        {
            try
            {
                DataTable dt;
                // DBbaseHelper.LockObj is static, so this query is serialized with database access
                // that takes the same lock elsewhere.
                lock (DBbaseHelper.LockObj)
                {
                    dt = _dbexec.FillTable(helper.ConnectionString,
                        "SELECT " + DBLanguageHelper.COLUMN_NAME_TRANSLATED + " FROM " + helper.TableName
                        + " WHERE " + DBLanguageHelper.COLUMN_NAME_LANGUAGE + " = @language AND " + DBLanguageHelper.COLUMN_NAME_TEXT + " = @text",
                        new Dictionary<string, object> { { "@language", language }, { "@text", str } });
                }
                // If rows repeat for a language and text, only the first one is used. An empty
                // Translated value counts as no translation.
                if (dt.Rows.Count > 0)
                {
                    var res = dt.Rows[0][DBLanguageHelper.COLUMN_NAME_TRANSLATED].checkString();
                    if (res != "")
                        return res;
                }
            }
            catch (Exception)
            {
            }
            // Exceptions are swallowed, so a missing or unreadable database makes Translate give
            // the original text.
            return null;
        }
    }
}
