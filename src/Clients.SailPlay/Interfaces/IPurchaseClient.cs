/*
 * Lists and adds SailPlay purchase attributes, returning the raw RestSharp responses so callers
 * check status and data.
 */
using Clients.SailPlay.Models;
using RestSharp;

namespace Clients.SailPlay.Interfaces
{
    /// <summary>
    /// Клиент атрибутов покупок SailPlay
    /// </summary>
    public interface IPurchaseClient
    {
        RestResponse<PurchaseAttributes> GetPurchaseAttribute();

        RestResponse<PurchaseAttribute> CreatePurchaseAttribute(string alias);
    }
}
