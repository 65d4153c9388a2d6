/*
 * Calls a SOAP stock quote service the way any client would, by posting a raw envelope and reading
 * the StockData elements from its data contract namespace. The tests check the answers symbol by
 * symbol, including a symbol with no data and a feed line that is skipped. The last test drives
 * StockServiceClient's asynchronous call and waits on an event for it to complete.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using DalvaNex.stockProxy;
using Xunit;

public class StockServiceTests
{
    /// <summary>
    /// Namespace of the StockData elements in the reply; element names without it find nothing.
    /// </summary>
    static readonly XNamespace Contract = "http://schemas.datacontract.org/2004/07/StockTickerService";

    /// <summary>A SOAP call of GetStockData, as any client sends it; each quote as "symbol|name|last|change|volume".</summary>
    static string[] CallGetStockData(string symbols)
    {
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(PageClient.BaseUrl), "StockTickerService/StockService.svc"));
        request.Proxy = null;
        request.Method = "POST";
        request.ContentType = "text/xml; charset=utf-8";
        request.Headers["SOAPAction"] = "\"http://tempuri.org/IStockService/GetStockData\"";
        byte[] body = Encoding.UTF8.GetBytes("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><GetStockData xmlns=\"http://tempuri.org/\"><symbols>"
            + symbols + "</symbols></GetStockData></s:Body></s:Envelope>");
        using (Stream stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
        using (WebResponse response = request.GetResponse())
        {
            // A missing element becomes an empty part through the explicit string cast, so every
            // quote has five parts.
            return XDocument.Load(response.GetResponseStream()).Descendants(Contract + "StockData")
                .Select(q => string.Join("|", new[] { "symbol", "StockName", "LastTrade", "Change", "Volume" }.Select(f => (string)q.Element(Contract + f))))
                .ToArray();
        }
    }

    [Fact]
    public void GetStockDataReturnsAQuoteForEachSymbolThatTheFeedSent()
    {
        Assert.Equal(new[] { "MSFT|Microsoft Corporation|25.42|+0.31|48210633", "IBM|International Business Machines|131.27|-1.05|5236410" },
            CallGetStockData("MSFT+IBM"));
        Assert.Equal(new[] { "ACME|Acme Widgets, Inc.|48.10|+0.25|1203400" }, CallGetStockData("ACME"));
        // An empty symbol string yields no quotes.
        Assert.Empty(CallGetStockData(""));
    }

    [Fact]
    public void AFeedLineWithFewerThanFiveFieldsIsSkipped()
    {
        // ZZZZ comes back with N/A placeholders, HALT yields no quote, and AAPL still follows.
        Assert.Equal(new[] { "ZZZZ|N/A|N/A|N/A|N/A", "AAPL|Apple Inc.|251.03|+2.18|15320945" }, CallGetStockData("ZZZZ+HALT+AAPL"));
    }

    [Fact]
    public void DalvaNexsProxyGetsTheQuotesFromTheRunningService()
    {
        GetStockDataCompletedEventArgs completed = null;
        using (ManualResetEvent done = new ManualResetEvent(false))
        {
            StockServiceClient client = new StockServiceClient();
            // The handler runs on another thread. done.Set releases the wait, and the 60-second
            // timeout fails the test rather than hanging it.
            client.GetStockDataCompleted += (sender, e) => { completed = e; done.Set(); };
            client.GetStockDataAsync("IBM+MSFT");
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(60)));
        }
        Assert.Null(completed.Error);
        Assert.Equal(new[] { "IBM International Business Machines 131.27 -1.05 5236410", "MSFT Microsoft Corporation 25.42 +0.31 48210633" },
            completed.Result.Select(q => string.Join(" ", q.symbol, q.StockName, q.LastTrade, q.Change, q.Volume)));
    }
}
