/*
 * Declares the map selection screen: it fills its list from rows and reports a failed map
 * download.
 */
using App3.Domain.Views.models;

namespace App3.Domain.Views.interfaces
{
    public interface ISelectMapView
    {
        void FillTable(TableSourceItem[] rows);
        void ErrorDownloadingMap();
    }
}
