/*
 * Maps between the product type enum and its two string product ID forms, in both directions.
 */
namespace App3.Domain.Intefaces
{
    public interface IProductManager
    {
        PRODUCTTYPE GetProducTypeFromUniversalProductID(string productid);
        string GetProductIDFromProductType(PRODUCTTYPE ptype);
        string GetUniversalProductIDFromProductType(PRODUCTTYPE ptype);
    }
}
