/*
 * Gives product IDs by indexing a fixed prefix array with the PRODUCTTYPE value, and exposes the
 * same array as the product list.
 */
using App3.Domain;
using App3.Domain.Products;
using App3.Droid.GLViews;
using ZXing.Mobile;

namespace App3.Droid.ProductsManager
{
    class DroidProductManager : UniversalProductManager
    {
        public static readonly string[] _productPrefix =
        {
                "dr3maps","drallmaps","dr1map", "dr1map", "dr1map", "dr1map", "dr1map", "dr1map", "mapparty",
        };
        /// <summary>
        /// For example, a type whose value is 2 gives "dr1map". Values outside 0–8 throw
        /// IndexOutOfRangeException.
        /// </summary>
        public override string GetProductIDFromProductType(PRODUCTTYPE ptype) =>  _productPrefix[(int)ptype];
        protected override string[] Products => _productPrefix;
    }
}
