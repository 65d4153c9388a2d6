namespace DalvaNex.stockProxy {
    using System;
    
    
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="stockProxy.IStockService")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IStockService {
    
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IStockService/GetStockData", ReplyAction="http://tempuri.org/IStockService/GetStockDataResponse")]
        System.IAsyncResult BeginGetStockData(string symbols, System.AsyncCallback callback, object asyncState);

        System.Collections.ObjectModel.ObservableCollection<DalvaNex.stockProxy.StockData> EndGetStockData(System.IAsyncResult result);
    }
}
