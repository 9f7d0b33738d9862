namespace Renrilix.Partners.Api.AlfaWSCustomerAlfaClickServiceReference {
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://WSCustomerAlfaClick10.EQ.CS.ws.alfabank.ru", ConfigurationName="AlfaWSCustomerAlfaClickServiceReference.WSCustomerAlfaClickPortType")]
    public interface WSCustomerAlfaClickPortType
    {
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="/CS/EQ/WSCustomerAlfaClick10#Check", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(WSTechnicalException), Action="/CS/EQ/WSCustomerAlfaClick10#Check", Name="WSTechnicalException", Namespace="http://WSCommonTypes10.CS.ws.alfabank.ru")]
        [System.ServiceModel.FaultContractAttribute(typeof(WSAppTechnicalException), Action="/CS/EQ/WSCustomerAlfaClick10#Check", Name="WSAppTechnicalException", Namespace="http://WSCommonTypes10.CS.ws.alfabank.ru")]
        [System.ServiceModel.FaultContractAttribute(typeof(WSAppException), Action="/CS/EQ/WSCustomerAlfaClick10#Check", Name="WSAppException", Namespace="http://WSCommonTypes10.CS.ws.alfabank.ru")]
        [System.ServiceModel.FaultContractAttribute(typeof(WSAccessException), Action="/CS/EQ/WSCustomerAlfaClick10#Check", Name="WSAccessException", Namespace="http://WSCommonTypes10.CS.ws.alfabank.ru")]
        [System.ServiceModel.FaultContractAttribute(typeof(WSVerificationException), Action="/CS/EQ/WSCustomerAlfaClick10#Check", Name="WSVerificationException", Namespace="http://WSCommonTypes10.CS.ws.alfabank.ru")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        WSCustomerAlfaClickCheckResponse1 WSCustomerAlfaClickCheck(WSCustomerAlfaClickCheckRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="/CS/EQ/WSCustomerAlfaClick10#Check", ReplyAction="*")]
        
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<WSCustomerAlfaClickCheckResponse1> WSCustomerAlfaClickCheckAsync(WSCustomerAlfaClickCheckRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="/CS/EQ/WSCustomerAlfaClick10#Gather", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(WSTechnicalException), Action="/CS/EQ/WSCustomerAlfaClick10#Gather", Name="WSTechnicalException", Namespace="http://WSCommonTypes10.CS.ws.alfabank.ru")]
        [System.ServiceModel.FaultContractAttribute(typeof(WSAppTechnicalException), Action="/CS/EQ/WSCustomerAlfaClick10#Gather", Name="WSAppTechnicalException", Namespace="http://WSCommonTypes10.CS.ws.alfabank.ru")]
        [System.ServiceModel.FaultContractAttribute(typeof(WSAppException), Action="/CS/EQ/WSCustomerAlfaClick10#Gather", Name="WSAppException", Namespace="http://WSCommonTypes10.CS.ws.alfabank.ru")]
        [System.ServiceModel.FaultContractAttribute(typeof(WSAccessException), Action="/CS/EQ/WSCustomerAlfaClick10#Gather", Name="WSAccessException", Namespace="http://WSCommonTypes10.CS.ws.alfabank.ru")]
        [System.ServiceModel.FaultContractAttribute(typeof(WSVerificationException), Action="/CS/EQ/WSCustomerAlfaClick10#Gather", Name="WSVerificationException", Namespace="http://WSCommonTypes10.CS.ws.alfabank.ru")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        WSCustomerAlfaClickGatherResponse1 WSCustomerAlfaClickGather(WSCustomerAlfaClickGatherRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="/CS/EQ/WSCustomerAlfaClick10#Gather", ReplyAction="*")]
        
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<WSCustomerAlfaClickGatherResponse1> WSCustomerAlfaClickGatherAsync(WSCustomerAlfaClickGatherRequest request);
    }
}
