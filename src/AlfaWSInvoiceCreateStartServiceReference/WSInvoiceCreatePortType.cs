namespace Renrilix.Partners.Api.AlfaWSInvoiceCreateStartServiceReference {
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://WSInvoiceCreate10.IV.AS.ws.alfabank.ru", ConfigurationName="AlfaWSInvoiceCreateStartServiceReference.WSInvoiceCreatePortType")]
    public interface WSInvoiceCreatePortType
    {
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="/AS/IV/WSInvoiceCreate10#Start", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(WSAppTechnicalException), Action="/AS/IV/WSInvoiceCreate10#Start", Name="WSAppTechnicalException", Namespace="http://WSCommonTypes10.AS.ws.alfabank.ru")]
        [System.ServiceModel.FaultContractAttribute(typeof(WSVerificationException), Action="/AS/IV/WSInvoiceCreate10#Start", Name="WSVerificationException", Namespace="http://WSCommonTypes10.AS.ws.alfabank.ru")]
        [System.ServiceModel.FaultContractAttribute(typeof(WSAppException), Action="/AS/IV/WSInvoiceCreate10#Start", Name="WSAppException", Namespace="http://WSCommonTypes10.AS.ws.alfabank.ru")]
        [System.ServiceModel.FaultContractAttribute(typeof(WSTechnicalException), Action="/AS/IV/WSInvoiceCreate10#Start", Name="WSTechnicalException", Namespace="http://WSCommonTypes10.AS.ws.alfabank.ru")]
        [System.ServiceModel.FaultContractAttribute(typeof(WSAccessException), Action="/AS/IV/WSInvoiceCreate10#Start", Name="WSAccessException", Namespace="http://WSCommonTypes10.AS.ws.alfabank.ru")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        WSInvoiceCreateStartResponse1 WSInvoiceCreateStart(WSInvoiceCreateStartRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="/AS/IV/WSInvoiceCreate10#Start", ReplyAction="*")]
        
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<WSInvoiceCreateStartResponse1> WSInvoiceCreateStartAsync(WSInvoiceCreateStartRequest request);
    }
}
