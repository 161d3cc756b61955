// STAND-IN (stub) for the Welronex server, which can't be had here; not the real server.
// A small HTTP server on localhost that answers the Caller ID program's incoming-call
// requests (ApiClient.SendIncomingCall / TestKey) from the keys and customer accounts
// (cari) in data.json beside it. Usage: mono WelronexApi.exe [PORT]  (default 5080,
// the port of ApiBaseUrl in the program's App.config).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace WelronexApi
{
    public sealed class Anahtar
    {
        public string anahtar { get; set; }
        public string kullanici { get; set; }
        public bool ekran_acik { get; set; }
    }

    public sealed class Cari
    {
        public string telefon { get; set; }
        public string ad { get; set; }
    }

    public sealed class Veri
    {
        public List<Anahtar> anahtarlar { get; set; }
        public List<Cari> cariler { get; set; }
    }

    internal static class Program
    {
        private const string GelenAramaPath = "/api/caller-id/gelen-arama";

        private static readonly JavaScriptSerializer Json = new JavaScriptSerializer();

        private static void Main(string[] args)
        {
            int port = (args.Length > 0) ? Int32.Parse(args[0]) : 5080;
            Veri veri = Json.Deserialize<Veri>(File.ReadAllText(
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"), Encoding.UTF8));

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            Console.WriteLine("WelronexApi stand-in: POST http://localhost:" + port + GelenAramaPath);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Handle(context, veri);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Hata: " + ex.Message);
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        private static void Handle(HttpListenerContext context, Veri veri)
        {
            HttpListenerRequest request = context.Request;
            if (request.HttpMethod != "POST" || request.Url.AbsolutePath != GelenAramaPath)
            {
                Reply(context, 404, new { status = false, msg = "Bulunamadı" });
                return;
            }

            string apiKey = request.Headers["X-Api-Key"];
            Anahtar user = veri.anahtarlar.Find(a => a.anahtar == apiKey);
            if (user == null)
            {
                Console.WriteLine(Now() + " 401 geçersiz anahtar");
                Reply(context, 401, new { status = false, msg = "API anahtarı geçersiz." });
                return;
            }

            string telefon = ReadTelefon(request);
            if (!IsPhone(telefon))
            {
                Console.WriteLine(Now() + " 422 " + user.kullanici + ": geçersiz telefon '" + telefon + "'");
                Reply(context, 422, new
                {
                    status = false,
                    msg = new Dictionary<string, string[]> { { "telefon", new[] { "Telefon 10-13 haneli rakamlardan oluşmalıdır." } } }
                });
                return;
            }

            Cari cari = veri.cariler.Find(c => Last10(c.telefon) == Last10(telefon));
            Console.WriteLine(Now() + " 200 " + user.kullanici + ": " + telefon + " -> " +
                (cari != null ? cari.ad : "kayıtsız") + (user.ekran_acik ? ", ekrana iletildi" : ", ekran kapalı"));
            Reply(context, 200, new
            {
                status = true,
                msg = (cari != null) ? "Arama iletildi." : "Numara kayıtlı değil.",
                data = new { kayitli = cari != null, cari_adi = (cari != null) ? cari.ad : null, yonlendirildi = user.ekran_acik }
            });
        }

        private static string ReadTelefon(HttpListenerRequest request)
        {
            try
            {
                using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    IDictionary<string, object> body = Json.DeserializeObject(reader.ReadToEnd()) as IDictionary<string, object>;
                    object telefon;
                    return (body != null && body.TryGetValue("telefon", out telefon)) ? telefon as string : null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static bool IsPhone(string telefon)
        {
            if (telefon == null || telefon.Length < 10 || telefon.Length > 13)
            {
                return false;
            }
            foreach (char c in telefon)
            {
                if (c < '0' || c > '9') return false;
            }
            return true;
        }

        // 0532..., 90532... ve 532... aynı numaradır: son 10 hane karşılaştırılır.
        private static string Last10(string telefon)
        {
            return (telefon.Length > 10) ? telefon.Substring(telefon.Length - 10) : telefon;
        }

        private static string Now()
        {
            return DateTime.Now.ToString("HH:mm:ss");
        }

        private static void Reply(HttpListenerContext context, int status, object body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(Json.Serialize(body));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
