/*
 * Declares a WCF service contract, published under the contract name IPiciManager, with a single
 * GetPici operation that takes a string and returns a string.
 */
namespace Evvitor.CaltaRex.Client.Framework.Proxy.ServicePiCi {
    
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [global::System.ServiceModel.ServiceContractAttribute(Name="IPiciManager", ConfigurationName="ServicePiCi.IPiciManager")]
    public interface ILegacyPiciManager {
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPiciManager/GetPici", ReplyAction="http://tempuri.org/IPiciManager/GetPiciResponse")]
        string GetPici(string sn);
    }
}
