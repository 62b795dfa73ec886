namespace KAcReporBD.ServiceReference
{
    using System;
    using System.ServiceModel;
    using System.CodeDom.Compiler;
    
    
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKAcReporWCF", SessionMode=SessionMode.Required)]
    public interface IKAcReporWCF
    {
        
        [OperationContractAttribute(Action="http://kactus/IKAcReporWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKAcReporWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKAcReporWCF/AS_GetRecords", ReplyAction="http://kactus/IKAcReporWCF/AS_GetRecordsResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKAcReporWCF/AS_DataRequest", ReplyAction="http://kactus/IKAcReporWCF/AS_DataRequestResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [OperationContractAttribute(Action="http://kactus/IKAcReporWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKAcReporWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [OperationContractAttribute(Action="http://kactus/IKAcReporWCF/AS_GetParams", ReplyAction="http://kactus/IKAcReporWCF/AS_GetParamsResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKAcReporWCF/AS_RowRequest", ReplyAction="http://kactus/IKAcReporWCF/AS_RowRequestResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKAcReporWCF/AS_Execute", ReplyAction="http://kactus/IKAcReporWCF/AS_ExecuteResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        [OperationContractAttribute(Action="http://kactus/IKAcReporWCF/ProgramLogin", ReplyAction="http://kactus/IKAcReporWCF/ProgramLoginResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [OperationContractAttribute(Action="http://kactus/IKAcReporWCF/Generic", ReplyAction="http://kactus/IKAcReporWCF/GenericResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [OperationContractAttribute(Action="http://kactus/IKAcReporWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKAcReporWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [OperationContractAttribute(Action="http://kactus/IKAcReporWCF/ActualizarSalidas", ReplyAction="http://kactus/IKAcReporWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [OperationContractAttribute(Action="http://kactus/IKAcReporWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKAcReporWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [OperationContractAttribute(Action="http://kactus/IKAcReporWCF/GenerarRMT", ReplyAction="http://kactus/IKAcReporWCF/GenerarRMTResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

	[OperationContractAttribute(Action="http://kactus/IKAcReporWCF/AsignaEmpresa", ReplyAction="http://kactus/IKAcReporWCF/AsignaEmpresaResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        [OperationContractAttribute(Action="http://kactus/IKAcReporWCF/EjecutarSQL", ReplyAction="http://kactus/IKAcReporWCF/EjecutarSQLResponse")]
        [ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
