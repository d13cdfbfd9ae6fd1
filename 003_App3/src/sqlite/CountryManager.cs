/*
 * Maps country indexes to display names and COUNTRY enum values to flag images loaded from the app
 * bundle. The two lookups are separate: names come from a fixed array position, images from the
 * enum value.
 */
using App3.Domain;
using GLRendering.GLComponents.Interfaces;

namespace App3.sqlite
{
    public static class CountryManager
    {
        public static string[] Countrys = { "Italy",
            "New Zeland",
            "Australia",
            "Switzerland",
            "Austria",
            "France",
            "Germany",
            "Spain",
            "USA",
            "England"
        };
        /// <summary>
        /// Zero-based position in Countrys, e.g. 0 gives Italy. Values outside 0 to 9 throw
        /// IndexOutOfRangeException.
        /// </summary>
        public static string GetCountryFromIndex(int index)
        {
            return Countrys[index];
        }
        /// <summary>
        /// NORWAY has an image but no entry in Countrys. Any enum value without its own case falls
        /// back to the Italy image.
        /// </summary>
        public static IImage GetBitmapResourceFromIndex(COUNTRY indexC)
        {
            switch (indexC)
            {
                case COUNTRY.ITALY: return ProjectUtility.LoadImageFromBundle("italia.png");
                case COUNTRY.ENGLAND: return ProjectUtility.LoadImageFromBundle("granbretagna.png");
                case COUNTRY.FRANCE: return ProjectUtility.LoadImageFromBundle("francia.png");
                case COUNTRY.USA: return ProjectUtility.LoadImageFromBundle("usa.png");
                case COUNTRY.NEWZELAND: return ProjectUtility.LoadImageFromBundle("newzeland.png");
                case COUNTRY.AUSTRALIA: return ProjectUtility.LoadImageFromBundle("australia.png");
                case COUNTRY.GERMANY: return ProjectUtility.LoadImageFromBundle("germania.png");
                case COUNTRY.SPAIN: return ProjectUtility.LoadImageFromBundle("spagna.png");
                case COUNTRY.AUSTRIA: return ProjectUtility.LoadImageFromBundle("austria.png");
                case COUNTRY.SWISS: return ProjectUtility.LoadImageFromBundle("svizzera.png");
                case COUNTRY.NORWAY: return ProjectUtility.LoadImageFromBundle("norway.png");
                default: return ProjectUtility.LoadImageFromBundle("italia.png");
            }
        }
    }
}
