/*
 * Holds the client side of a WCF stock service. StockData is the quote record that the service's
 * data contract carries, and every value in it is a string. StockServiceClient calls the service's
 * one operation, GetStockData, through the Begin/End pair of IStockService.
 * GetStockDataCompletedEventArgs hands the reply to subscribers. A caller subscribes to
 * GetStockDataCompleted and then calls GetStockDataAsync, and the reply arrives as an
 * ObservableCollection of StockData.
 */
namespace DalvaNex.stockProxy {
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Runtime.Serialization;
    using System.ServiceModel;

    /// <summary>
    /// A quote as StockTickerService sends it: the names and namespace of its data contract.
    /// </summary>
    [DataContract(Name="StockData", Namespace="http://schemas.datacontract.org/2004/07/StockTickerService")]
    public partial class StockData {

        /// <summary>
        /// A DataMember without a Name uses the property's own name, lowercase symbol included, so
        /// renaming any of these properties stops it matching the service's member.
        /// </summary>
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

    public partial class GetStockDataCompletedEventArgs : AsyncCompletedEventArgs {

        /// <summary>
        /// These are the values that the end delegate in GetStockDataAsync returned, and the single
        /// collection sits at index 0.
        /// </summary>
        private readonly object[] results;

        public GetStockDataCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <summary>
        /// Throws the call's error, if it failed, rather than giving a result.
        /// </summary>
        public ObservableCollection<StockData> Result {
            get {
                // RaiseExceptionIfNecessary also throws when the call was cancelled, so Result is
                // only read as a value after a call that completed.
                base.RaiseExceptionIfNecessary();
                return (ObservableCollection<StockData>)this.results[0];
            }
        }
    }

    /// <summary>
    /// The client of StockService.svc; its endpoint comes from ServiceReferences.ClientConfig.
    /// </summary>
    public partial class StockServiceClient : ClientBase<IStockService>, IStockService {

        public StockServiceClient() {
        }

        public event EventHandler<GetStockDataCompletedEventArgs> GetStockDataCompleted;

        /// <summary>
        /// These explicit implementations forward to the channel, so the Begin/End pair can only be
        /// reached through an IStockService reference.
        /// </summary>
        IAsyncResult IStockService.BeginGetStockData(string symbols, AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetStockData(symbols, callback, asyncState);
        }

        ObservableCollection<StockData> IStockService.EndGetStockData(IAsyncResult result) {
            return base.Channel.EndGetStockData(result);
        }

        /// <summary>
        /// Calls GetStockData; GetStockDataCompleted is raised with its result on the caller's
        /// synchronization context.
        /// </summary>
        public void GetStockDataAsync(string symbols) {
            // Taking the client as IStockService lets the lambdas below reach the explicitly
            // implemented Begin and End methods.
            IStockService service = this;
            // InvokeAsync runs the begin delegate with the symbols and wraps the end result in a
            // one-element array. It then posts the last delegate with an
            // InvokeAsyncCompletedEventArgs. The final null is the user state, so UserState is
            // always null for these calls.
            base.InvokeAsync(
                (values, callback, state) => service.BeginGetStockData((string)values[0], callback, state),
                new object[] { symbols },
                result => new object[] { service.EndGetStockData(result) },
                state => {
                    InvokeAsyncCompletedEventArgs completed = (InvokeAsyncCompletedEventArgs)state;
                    // The handler is copied into a local first, so a subscriber removed after the
                    // null check can't cause a NullReferenceException.
                    EventHandler<GetStockDataCompletedEventArgs> handler = this.GetStockDataCompleted;
                    if (handler != null) {
                        handler(this, new GetStockDataCompletedEventArgs(completed.Results, completed.Error, completed.Cancelled, completed.UserState));
                    }
                },
                null);
        }
    }
}
