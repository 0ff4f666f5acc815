namespace Evvitor.CaltaRex.Client.Framework.Proxy.ServicePiCi
{
    using System.ServiceModel;
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://local.service.example/PiCiManagerService.Contract", ConfigurationName="ServicePiCi.IPiciManager")]
    public interface IPiciManager {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://local.service.example/PiCiManagerService.Contract/IPiciManager/GetPici", ReplyAction="http://local.service.example/PiCiManagerService.Contract/IPiciManager/GetPiciRespo" +
            "nse")]
        string GetPici(string sn);
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class PiciManagerClient : System.ServiceModel.ClientBase<IPiciManager>, IPiciManager {
        
        public PiciManagerClient() {
        }
        
        public PiciManagerClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public PiciManagerClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public PiciManagerClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public PiciManagerClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public string GetPici(string sn) {
            return base.Channel.GetPici(sn);
        }
    }
}
