/*
 * Turns the current map's paths into table rows for a path picker, one row per path, with the list
 * index as ID. Logos are cached per path type so that paths of one type share an image, and
 * Dispose releases those images.
 */
using System;
using System.Collections.Generic;
using App3.Domain.Views.models;
using GLRendering.GLComponents.Interfaces;

namespace App3.Domain.Controllers
{
    public class SelectPathController
    {
        /// <summary>
        /// One logo per path type, loaded the first time that type appears and kept across calls.
        /// </summary>
        Dictionary<Percorso, IImage> dictimages = new Dictionary<Percorso, IImage>();
        TableSourceItem[] tsi;
        public TableSourceItem[] GetTablePaths()
        {
            List<Path> listpath = Map.ActualMap.GetPaths();
            // TableSourceItem is a struct, so the fields below are set directly on the array
            // elements.
            tsi = new TableSourceItem[listpath.Count];
            for (int i = 0; i < listpath.Count; i++)
            {
                this.tsi[i].Text = listpath[i].GetNameComplete();
                if (!dictimages.ContainsKey(listpath[i].GetTipoPercorso()))
                    dictimages[listpath[i].GetTipoPercorso()] = listpath[i].GetLogoPath();
                this.tsi[i].ImageFile =dictimages[listpath[i].GetTipoPercorso()];
                this.tsi[i].Subtext = "";
                // The ID is the index into the GetPaths list, so it holds only while that list
                // keeps its order.
                this.tsi[i].ID = i;
            }
            return tsi;
        }
        /// <summary>
        /// Disposes every cached logo, so call it only when the returned rows are no longer shown.
        /// </summary>
        public void Dispose()
        {
            foreach(var par in dictimages)
                par.Value.Dispose();
            GC.Collect();
        }
    }
}
