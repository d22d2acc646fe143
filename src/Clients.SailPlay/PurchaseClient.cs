using Clients.SailPlay.Interfaces;
using Clients.SailPlay.Models;
using RestSharp;

namespace Clients.SailPlay
{
    /// <summary>
    /// Клиент атрибутов покупок SailPlay по HTTP
    /// </summary>
    public class PurchaseClient : IPurchaseClient
    {
        private readonly RestClient _client;
        private readonly string _storeDepartmentId;
        private readonly string _storeDepartmentKey;
        private readonly string _pinCode;

        public PurchaseClient(string server, string storeDepartmentId, string storeDepartmentKey, string pinCode)
        {
            _client = new RestClient(server);
            _storeDepartmentId = storeDepartmentId;
            _storeDepartmentKey = storeDepartmentKey;
            _pinCode = pinCode;
        }

        /// <inheritdoc />
        public RestResponse<PurchaseAttributes> GetPurchaseAttribute() =>
            _client.ExecuteGet<PurchaseAttributes>(Authorized("api/v2/purchases/attributes/list/"));

        /// <inheritdoc />
        public RestResponse<PurchaseAttribute> CreatePurchaseAttribute(string alias) =>
            _client.ExecuteGet<PurchaseAttribute>(Authorized("api/v2/purchases/attributes/add/")
                .AddQueryParameter("alias", alias).AddQueryParameter("type", "string"));

        private RestRequest Authorized(string resource)
        {
            var login = _client.ExecuteGet<Login>(new RestRequest("api/v2/login/")
                .AddQueryParameter("store_department_id", _storeDepartmentId)
                .AddQueryParameter("store_department_key", _storeDepartmentKey)
                .AddQueryParameter("pin_code", _pinCode));
            return new RestRequest(resource).AddQueryParameter("token", login.Data?.Token ?? "")
                .AddQueryParameter("store_department_id", _storeDepartmentId);
        }

        private class Login
        {
            public string Token { get; set; }
        }
    }
}
