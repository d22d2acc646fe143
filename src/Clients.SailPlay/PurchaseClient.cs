/*
 * Calls the SailPlay v2 API for purchase attributes. Each public call first sends the stored login
 * request to get a token. It then sends the real request with that token and the department id as
 * query parameters, over one RestClient created on first use.
 */
using Clients.SailPlay.Interfaces;
using Clients.SailPlay.Models;
using RestSharp;

namespace Clients.SailPlay
{
    public class PurchaseClient : IPurchaseClient
    {
        private readonly string _server;
        private readonly string _storeDepartmentId;
        private readonly RestRequest _login;
        private RestClient _client;

        public PurchaseClient(string server, string storeDepartmentId, string storeDepartmentKey, string pinCode)
        {
            _server = server;
            _storeDepartmentId = storeDepartmentId;
            _login = new RestRequest("api/v2/login/").AddQueryParameter("store_department_id", storeDepartmentId)
                .AddQueryParameter("store_department_key", storeDepartmentKey).AddQueryParameter("pin_code", pinCode);
        }

        public RestResponse<PurchaseAttributes> GetPurchaseAttribute() =>
            Client.ExecuteGet<PurchaseAttributes>(Authorized("api/v2/purchases/attributes/list/"));

        /// <summary>
        /// Adding is done with a GET, and the attribute type is fixed to string.
        /// </summary>
        public RestResponse<PurchaseAttribute> CreatePurchaseAttribute(string alias) =>
            Client.ExecuteGet<PurchaseAttribute>(Authorized("api/v2/purchases/attributes/add/")
                .AddQueryParameter("alias", alias).AddQueryParameter("type", "string"));

        private RestClient Client => _client ?? (_client = new RestClient(_server));

        private RestRequest Authorized(string resource)
        {
            // Logs in anew on every call, so each operation makes two requests. If login gives no
            // data, the request is sent with an empty token instead of failing here.
            var token = Client.ExecuteGet<Login>(_login).Data?.Token ?? "";
            return new RestRequest(resource).AddQueryParameter("token", token)
                .AddQueryParameter("store_department_id", _storeDepartmentId);
        }

        private class Login
        {
            public string Token { get; set; }
        }
    }
}
