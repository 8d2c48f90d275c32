// Stand-in for the ads web service that the ads banner asks for its script. AdsService.exe [port] serves,
// on http://localhost:<port>/, the script /AdService/JS/AdsService.js, whose getAds(id, data) puts into the
// element id one ad made from data: a link to this server's ad page around a blank placeholder image.
using System;
using System.Net;
using System.Text;

namespace AdsService
{
    public static class Program
    {
        private const int DefaultPort = 8088;
        private const string ScriptPath = "/AdService/JS/AdsService.js";
        private const string AdPath = "/AdService/Ad";

        // Plain ES5: the banner runs in Internet Explorer's engine. {0} is this server's address; the product
        // number stays Base64 encoded, as the banner passes it, until the ad page decodes it.
        private const string Script = @"function getAds(id, data) {{
    var product = data.Devices && data.Devices.length > 0 ? data.Devices[0].ProductNumber : '';
    var link = document.createElement('a');
    link.href = '{0}{1}?tp=' + encodeURIComponent(data.TPName) + '&lang=' + encodeURIComponent(data.Lang) +
        '&country=' + encodeURIComponent(data.Country) + '&product=' + encodeURIComponent(product);
    link.target = '_blank';
    var image = document.createElement('img');
    image.src = 'data:image/gif;base64,R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7';
    image.width = 468;
    image.height = 60;
    image.alt = image.title = 'Ad for ' + data.TPName;
    image.style.backgroundColor = '#dde4ec';
    link.appendChild(image);
    document.getElementById(id).appendChild(link);
}}
";

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : DefaultPort;
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            Console.WriteLine("Serving http://localhost:" + port + ScriptPath);
            while (true)
            {
                Answer(listener.GetContext());
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            using (HttpListenerResponse response = context.Response)
            {
                string body;
                if (request.Url.AbsolutePath == ScriptPath)
                {
                    response.ContentType = "application/javascript";
                    body = string.Format(Script, request.Url.GetLeftPart(UriPartial.Authority), AdPath);
                }
                else if (request.Url.AbsolutePath == AdPath)
                {
                    response.ContentType = "text/html; charset=utf-8";
                    body = "<!DOCTYPE html><html><head><title>Ad</title></head><body><p>Opened the ad for "
                        + WebUtility.HtmlEncode(Encoding.UTF8.GetString(Convert.FromBase64String(request.QueryString["product"] ?? ""))) + ", shown by "
                        + WebUtility.HtmlEncode(request.QueryString["tp"]) + " (" + WebUtility.HtmlEncode(request.QueryString["country"])
                        + ", " + WebUtility.HtmlEncode(request.QueryString["lang"]) + ").</p></body></html>";
                }
                else
                {
                    response.StatusCode = (int)HttpStatusCode.NotFound;
                    body = "Not found";
                }

                byte[] content = Encoding.UTF8.GetBytes(body);
                if (request.HttpMethod != "HEAD")
                {
                    response.ContentLength64 = content.Length;
                    response.OutputStream.Write(content, 0, content.Length);
                }
            }
        }
    }
}
