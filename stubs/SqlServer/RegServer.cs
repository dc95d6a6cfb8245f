// Stand-in for the vendor's registration (licence) server, for the CRM's tests and local runs:
// it answers every request, on any path, GET or POST, with the refusal "Err2". It never grants a licence.
using System.Net;
using System.Text;

namespace SqlServerStandIn;

static class RegServer
{
    public static void Start(int port)
    {
        var l = new HttpListener();
        l.Prefixes.Add($"http://127.0.0.1:{port}/");
        l.Start();
        Console.WriteLine($"Registration server stand-in listening on 127.0.0.1:{port}");
        new Thread(() =>
        {
            while (true)
            {
                var ctx = l.GetContext();
                var body = Encoding.UTF8.GetBytes("Err2");
                ctx.Response.ContentType = "text/plain; charset=utf-8";
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body);
                ctx.Response.Close();
            }
        }) { IsBackground = true }.Start();
    }
}
