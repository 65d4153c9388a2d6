using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace StockTickerService
{
    /// <summary>
    /// Field names are serialized as they stand, so the differing casing of symbol is visible to
    /// clients.
    /// </summary>
    [DataContract]
    public class StockData
    {
        [DataMember]
        public string symbol { get; set; }

        [DataMember]
        public string StockName { get; set; }

        [DataMember]
        public string LastTrade { get; set; }

        [DataMember]
        public string Change { get; set; }

        [DataMember]
        public string Volume { get; set; }
    }
    // One instance a call, so theQuotes holds only this call's quotes.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    public class StockService : IStockService
    {
        readonly List<StockData> theQuotes = new List<StockData>();
        public IList<StockData> GetStockData(string symbols)
        {
            // An empty symbol list makes no request and returns the list as it stands.
            if (symbols != string.Empty)
            {
                string strResponse = GetStock(symbols);
                // Splits on CRLF only, so each quote line must end with that sequence to be
                // separated.
                string[] lines = Regex.Split(strResponse, "\r\n");

                foreach (string str in lines)
                {
                    // A line that holds nothing but quotes is skipped.
                    string temp = str.Replace("\"", string.Empty);

                    if (temp != string.Empty)
                    {
                        // Each field is a quoted text, which may hold commas, or the text up to the
                        // next comma. Empty fields are dropped, so a blank value shifts every later
                        // field one index to the left.
                        string[] stockData = Regex.Matches(str, "\"[^\"]*\"|[^,]+").Cast<Match>().Select(m => m.Value.Replace("\"", string.Empty)).ToArray();

                        // Lines with fewer than five fields cannot fill every StockData member and
                        // are skipped, not reported.
                        if (stockData.Length < 5)
                            continue;

                        StockData quote = new StockData();
                        quote.symbol = stockData[0];
                        quote.StockName = stockData[1];
                        quote.LastTrade = stockData[2];
                        quote.Change = stockData[3];
                        quote.Volume = stockData[4];
                        theQuotes.Add(quote);
                    }
                }
            }
            return theQuotes;
        }
        string GetStock(string symbols)
        {
            // Escapes each symbol separately so that '+' stays the separator the feed expects,
            // e.g. "A&B+MSFT" becomes "A%26B+MSFT".
            string encodedSymbols = string.Join("+", symbols.Split('+').Select(Uri.EscapeDataString));
            // The format string requests fields in the order symbol, name, last trade, change,
            // volume, which the indexes in GetStockData rely on.
            string quoteUrl = "http://finance.yahoo.com/d/quotes.csv?s=" + encodedSymbols + "&f=snl1c1v";

            WebRequest wrGETURL = WebRequest.Create(quoteUrl);

            WebResponse objResponse = wrGETURL.GetResponse(); // Returns a response from an Internet resource

            Stream objStream = objResponse.GetResponseStream(); // Return the data stream from the Internet resource

            StreamReader objStreamReader = new StreamReader(objStream); // Open the stream using a StreamReader for easy access

            string strResponse = objStreamReader.ReadToEnd(); // Read the entire stream content

            if (objStreamReader != null)
                objStreamReader = null;

            // Make Sure We Close Stream
            if (objStream != null)
                objStream.Close();

            // Clean up the streaming content
            if (objResponse != null)
                objResponse.Close();

            
            return strResponse;
        }
        private string[] GetDisplayValues(string stockQuoteDetails)
        {
            string[] stockData = stockQuoteDetails.Split(new char[] { '"' });
            if (stockData.Length < 5)
                return new string[0];
            StringBuilder strStockValues = new StringBuilder();
            strStockValues.Append(stockData[1] + stockData[4]);
            return strStockValues.ToString().Split(new char[] { ',' });
        }
    }
        [ServiceContract]
        public interface IStockService
        {
            [OperationContract]
            IList<StockData> GetStockData(string symbols);
        }
    
}
