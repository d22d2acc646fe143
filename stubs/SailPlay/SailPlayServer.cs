// Заглушка сервера SailPlay: HttpListener на 127.0.0.1 со входом и атрибутами покупок API v2.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace SailPlay.Stub
{
    public class SailPlayServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _login;
        private readonly string _token = Guid.NewGuid().ToString("N");

        public SailPlayServer(string departmentId, string departmentKey, string pinCode, params string[] attributes)
        {
            _login = $"{departmentId}|{departmentKey}|{pinCode}";
            Attributes = attributes.ToList();
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
            port.Stop();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(Serve);
        }

        public string Url { get; }
        public List<string> Attributes { get; }

        private async Task Serve()
        {
            while (true)
            {
                var context = await _listener.GetContextAsync();
                var answer = Answer(context.Request.Url.AbsolutePath, context.Request.QueryString.Get);
                if (answer is string message)
                {
                    context.Response.StatusCode = (int)HttpStatusCode.BadRequest;
                    answer = new { status = "error", message };
                }

                var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private object Answer(string path, Func<string, string> query)
        {
            if (path == "/api/v2/login/")
                return $"{query("store_department_id")}|{query("store_department_key")}|{query("pin_code")}" == _login
                    ? new { status = "ok", token = _token }
                    : (object)"Wrong login";
            if (query("token") != _token) return "Invalid token";
            if (path == "/api/v2/purchases/attributes/list/")
                return new { status = "ok", attributes = Attributes.Select((a, i) => new { id = i + 1, alias = a }) };
            var alias = query("alias");
            if (path != "/api/v2/purchases/attributes/add/" || Attributes.Contains(alias)) return "Wrong attribute";
            Attributes.Add(alias);
            return new { status = "ok", id = Attributes.Count, alias };
        }

        public void Dispose() => _listener.Close();
    }
}
