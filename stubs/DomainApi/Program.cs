// 替身：腾讯云域名查询接口（CheckDomainAvailable）的本机替身，只供本机运行和测试使用。
// Stand-in for Tencent Cloud's domain availability check, for runs and tests on this machine.
// It answers the scanner's form POST from the DomainName that it reads: a name it doesn't sell is
// refused with 请输入正确域名, a name in registered.txt is taken, any other is free at its suffix's price.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace DomainApi
{
    class Program
    {
        //各后缀第一年价格
        static Dictionary<string, decimal> price = new Dictionary<string, decimal> { { ".com", 55 }, { ".net", 65 }, { ".club", 9 }, { ".vip", 19 }, { ".top", 8 }, { ".xyz", 7 }, { ".icu", 6 }, { ".cn", 29 }, { ".net.cn", 25 } };
        static Regex domain = new Regex("^[a-z0-9]([a-z0-9-]{0,61}[a-z0-9])?(" + string.Join("|", price.Keys.Select(Regex.Escape)) + ")$");
        static HashSet<string> registered;

        static void Main(string[] args)
        {
            registered = new HashSet<string>(File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "registered.txt")).Select(l => l.Trim()));
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://127.0.0.1:5080/");
            listener.Start();
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                new Thread(Answer).Start(context);
            }
        }

        static void Answer(object state)
        {
            HttpListenerContext context = (HttpListenerContext)state;
            string body;
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            string name = body.Split('&').Select(p => p.Split('=', 2)).Where(p => p.Length == 2 && p[0] == "DomainName").Select(p => WebUtility.UrlDecode(p[1])).FirstOrDefault() ?? "";
            name = name.ToLowerInvariant();
            Match match = domain.Match(name);
            string json;
            if (!match.Success)
            {
                json = "{\"result\":{\"Error\":{\"Code\":\"InvalidParameter\",\"Message\":\"请输入正确域名\"}}}";
            }
            else if (registered.Contains(name))
            {
                json = "{\"result\":{\"Available\":false}}";
            }
            else
            {
                json = "{\"result\":{\"Available\":true,\"RealPrice\":" + price[match.Groups[2].Value] + "}}";
            }
            byte[] data = Encoding.UTF8.GetBytes(json);
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }
    }
}
