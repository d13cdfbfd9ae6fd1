/*
 * Lists the recorded runs for the current map from the database and resolves a picked row to its
 * run ID and file path. Each row shows the start time, the run's duration and the map's country
 * image, which is loaded once per country and shared by all rows. Delete removes a run by its
 * record ID, and Dispose releases the cached images.
 */
using System;
using System.Collections.Generic;
using App3.sqlite;
using App3.Domain.Views.models;
using GLRendering.GLComponents.Interfaces;

namespace App3.Domain.Controllers
{
    public class SelectRecordedPathController
    {
        /// <summary>
        /// Empty until SelectedItem runs; after that, a full path under the device record folder.
        /// </summary>
        public string SelectedFilePath = "";
        public int SelectedRunID;
        Dictionary<COUNTRY, IImage> dictimages = new Dictionary<COUNTRY, IImage>();
        public TableSourceItem[] GetRecordedPath()
        {
            // Reads only the ID, start and stop columns, filtered on the current map's ID.
            var dt = DBRecordedPathWrapper.Instance.GetDataWhereCustom
                (new string[] { DBbaseHelper._ID, DBRecordedPathHelper.COLUMN_NAME_DATETIME_START,
                DBRecordedPathHelper.COLUMN_NAME_DATETIME_STOP },
                DBRecordedPathHelper.COLUMN_NAME_IDMAP + " = " + Map.ActualMap.IdMap.ToString());
            TableSourceItem[] itemsource = new TableSourceItem[dt.Rows.Count];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DateTime start = DBUtility.checkDateTime(dt.Rows[i][DBRecordedPathHelper.COLUMN_NAME_DATETIME_START]);
                DateTime stop = DBUtility.checkDateTime(dt.Rows[i][DBRecordedPathHelper.COLUMN_NAME_DATETIME_STOP]);
                TimeSpan duration = stop - start;
                itemsource[i].Text = start.ToString("dd/MM/yy HH:mm:ss");
                // All rows share the map's country, so at most one image is loaded per call.
                if (!dictimages.ContainsKey((COUNTRY)Map.ActualMap.CountryIndex))
                    dictimages[(COUNTRY)Map.ActualMap.CountryIndex] = CountryManager.GetBitmapResourceFromIndex((COUNTRY)Map.ActualMap.CountryIndex);
                itemsource[i].ImageFile = dictimages[(COUNTRY)Map.ActualMap.CountryIndex];
                // Hours ignores whole days. For example, start 10:00:00 and stop 11:05:30 give
                // "1h:5':30''", while a 26 hour run shows as 2h.
                itemsource[i].Subtext = string.Format("{0}h:{1}':{2}''", duration.Hours, duration.Minutes, duration.Seconds);
                // This is the database ID, not the row index, so SelectedItem and Delete can
                // address the record.
                itemsource[i].ID = DBUtility.checkInt(dt.Rows[i][DBbaseHelper._ID]);
            }
            return itemsource;
        }
        public void SelectedItem(TableSourceItem item)
        {
            // Reads the first row returned for the ID. The stored value is a file name relative to
            // the record folder.
            var dt = DBRecordedPathWrapper.Instance.GetSomeDataFromID(new string[] { DBRecordedPathHelper.COLUMN_NAME_FILEPATH }, item.ID);
            SelectedRunID = item.ID;
            SelectedFilePath = DBUtility.checkString(dt.Rows[0][DBRecordedPathHelper.COLUMN_NAME_FILEPATH]);
            SelectedFilePath = System.IO.Path.Combine(ProjectUtility.DeviceUtility.GetRecordPathFolder(), SelectedFilePath);
        }
        public void Delete(TableSourceItem TableSourceItem)
        {
            // Removes only the database row; this call does not touch the recorded file on disk.
            DBRecordedPathWrapper.Instance.DeleteWhere(" Where " + DBbaseHelper._ID + "=" + TableSourceItem.ID.ToString());
        }
        public void Dispose()
        {
            foreach (var par in dictimages)
                par.Value.Dispose();
            GC.Collect();
        }

    }
}
