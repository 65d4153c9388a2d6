// Stand-in for the outside services the project calls, which can't be reached here: the stock quote
// feed (finance.yahoo.com/d/quotes.csv) and the weather service (weather.service.msn.com find.aspx and
// data.aspx). It answers as an HTTP proxy on 127.0.0.1: web.config's defaultProxy points outside
// requests at it, so the request line carries the full original URL. Its answers come from
// data/quotes.csv and data/weather.xml. Usage: OutsideServices.exe [port]
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;

/// <summary>
/// Each accepted connection is served on its own background thread. The thread reads the request
/// line and headers, rebuilds an absolute URL from the Host header when the target is only a path,
/// and routes by how the path ends. An unknown path gets a 404, and any exception gets a 500
/// carrying its message.
/// </summary>
class Program
{
    static readonly string dataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

    static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 8899;
        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("Outside services stand-in on 127.0.0.1:" + port);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    static void Serve(TcpClient client)
    {
        using (client)
        using (NetworkStream stream = client.GetStream())
        {
            StreamReader reader = new StreamReader(stream, Encoding.ASCII);
            string requestLine = reader.ReadLine();
            string host = null;
            for (string header = reader.ReadLine(); !string.IsNullOrEmpty(header); header = reader.ReadLine())
                if (header.StartsWith("Host:", StringComparison.OrdinalIgnoreCase)) host = header.Substring(5).Trim();
            if (requestLine == null) return;
            string target = requestLine.Split(' ')[1];
            Uri url = new Uri(target.StartsWith("/") ? "http://" + host + target : target);
            string status = "200 OK", type, body;
            try
            {
                body = Answer(url, out type);
                if (body == null) { status = "404 Not Found"; type = "text/plain"; body = "Not found"; }
            }
            catch (Exception ex)
            {
                status = "500 Internal Server Error"; type = "text/plain"; body = ex.Message;
            }
            byte[] content = Encoding.UTF8.GetBytes(body);
            // Every answer closes the connection, so a client must reconnect for each request.
            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: " + type + "\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(content, 0, content.Length);
        }
    }

    static string Answer(Uri url, out string type)
    {
        NameValueCollection query = HttpUtility.ParseQueryString(url.Query);
        string page = url.AbsolutePath.ToLowerInvariant();
        type = "text/xml; charset=utf-8";
        if (page.EndsWith("/d/quotes.csv"))
        {
            type = "text/csv";
            return Quotes(query["s"] ?? string.Empty, query["f"] ?? string.Empty);
        }
        if (page.EndsWith("/find.aspx"))
            return FindLocations(query["weasearchstr"] ?? string.Empty);
        if (page.EndsWith("/data.aspx"))
            return Weather(query["wealocations"] ?? string.Empty, query["weadegreetype"] ?? "F");
        return null;
    }

    /// <summary>One CRLF-ended CSV line a symbol, with the fields that f asks for in its order. In the
    /// data file a name may hold commas: the fields around it are the first and the last three.</summary>
    static string Quotes(string symbols, string format)
    {
        Dictionary<string, string[]> quotes = File.ReadAllLines(Path.Combine(dataFolder, "quotes.csv"))
            .Where(l => l.Trim().Length > 0).Select(l => l.Split(','))
            .Select(f => new[] { f[0], string.Join(",", f.Skip(1).Take(f.Length - 4)), f[f.Length - 3], f[f.Length - 2], f[f.Length - 1] })
            .ToDictionary(f => f[0], StringComparer.OrdinalIgnoreCase);
        // Only these five format codes are known; any other code, of the many the Yahoo feed
        // accepts, gives N/A in its column.
        string[] codes = { "s", "n", "l1", "c1", "v" };
        List<int> fields = new List<int>();
        for (int i = 0; i < format.Length; i++)
        {
            string code = i + 1 < format.Length && char.IsDigit(format[i + 1]) ? format.Substring(i++, 2) : format.Substring(i, 1);
            fields.Add(Array.IndexOf(codes, code));
        }
        StringBuilder csv = new StringBuilder();
        foreach (string symbol in symbols.Split(new[] { '+', ' ' }, StringSplitOptions.RemoveEmptyEntries))
        {
            string[] quote;
            if (!quotes.TryGetValue(symbol, out quote)) quote = new[] { symbol.ToUpperInvariant(), "N/A", "N/A", "N/A", "N/A" };
            csv.Append(string.Join(",", fields.Select(f => f < 0 ? "N/A" : f < 2 ? "\"" + quote[f] + "\"" : quote[f]))).Append("\r\n");
        }
        return csv.ToString();
    }

    static XmlDocument Locations()
    {
        XmlDocument doc = new XmlDocument();
        doc.Load(Path.Combine(dataFolder, "weather.xml"));
        return doc;
    }

    /// <summary>A weather element, code and name only, for each location whose name holds the text.</summary>
    static string FindLocations(string text)
    {
        StringBuilder xml = new StringBuilder("<?xml version=\"1.0\"?><weatherdata>");
        foreach (XmlElement weather in Locations().DocumentElement.SelectNodes("weather"))
        {
            string name = weather.GetAttribute("weatherlocationname");
            if (text.Trim().Length > 0 && name.IndexOf(text.Trim(), StringComparison.OrdinalIgnoreCase) >= 0)
                xml.Append("<weather weatherlocationcode=\"" + SecurityElementEscape(weather.GetAttribute("weatherlocationcode"))
                    + "\" weatherlocationname=\"" + SecurityElementEscape(name) + "\" />");
        }
        return xml.Append("</weatherdata>").ToString();
    }

    /// <summary>The location's weather element, its temperatures (kept in F) in the unit asked.</summary>
    static string Weather(string code, string degreeType)
    {
        XmlDocument doc = Locations();
        XmlElement result = doc.CreateElement("weatherdata");
        foreach (XmlElement weather in doc.DocumentElement.SelectNodes("weather"))
        {
            if (!string.Equals(weather.GetAttribute("weatherlocationcode"), code, StringComparison.OrdinalIgnoreCase)) continue;
            bool celsius = degreeType.Equals("C", StringComparison.OrdinalIgnoreCase);
            weather.SetAttribute("degreetype", celsius ? "C" : "F");
            foreach (XmlAttribute temperature in weather.SelectNodes("current/@temperature|forecast/@low|forecast/@high"))
            {
                int fahrenheit = int.Parse(temperature.Value, CultureInfo.InvariantCulture);
                if (celsius) temperature.Value = ((int)Math.Round((fahrenheit - 32) * 5 / 9.0)).ToString(CultureInfo.InvariantCulture);
            }
            result.AppendChild(weather);
        }
        return "<?xml version=\"1.0\"?>" + result.OuterXml;
    }

    static string SecurityElementEscape(string text)
    {
        return System.Security.SecurityElement.Escape(text);
    }
}
