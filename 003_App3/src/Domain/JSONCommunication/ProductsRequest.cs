using System;
using System.Threading.Tasks;

namespace App3.Domain.JSONCommunication
{
    public static class ProductsRequest
    {
        /// <summary>
        /// Tells the server of a product bought in the store, for the signed-in account.
        /// </summary>
        public static Task BuyProduct(string universalProductId, int ncredits)
        {
            return JsonRequest.SendAsync(string.Format(ProjectUtility.BuyProduct, Uri.EscapeDataString(universalProductId), ncredits));
        }
    }
}
