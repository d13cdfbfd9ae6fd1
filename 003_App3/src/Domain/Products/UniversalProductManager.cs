using App3.Domain.Intefaces;
using System;

namespace App3.Domain.Products
{
    /// <summary>
    /// Product IDs by PRODUCTTYPE, from the platform's list: Products[(int)type].
    /// </summary>
    public abstract class UniversalProductManager : IProductManager
    {
        protected abstract string[] Products { get; }

        /// <summary>
        /// Where several types share an ID, the first of them.
        /// </summary>
        public PRODUCTTYPE GetProducTypeFromUniversalProductID(string productid)
        {
            int index = Array.IndexOf(Products, productid);
            if (index < 0)
                throw new ArgumentException("Unknown product " + productid, nameof(productid));
            return (PRODUCTTYPE)index;
        }

        public virtual string GetProductIDFromProductType(PRODUCTTYPE ptype)
        {
            return GetUniversalProductIDFromProductType(ptype);
        }

        public string GetUniversalProductIDFromProductType(PRODUCTTYPE ptype)
        {
            return Products[(int)ptype];
        }
    }
}
