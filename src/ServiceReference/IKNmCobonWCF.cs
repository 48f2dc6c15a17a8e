using System;
using System.ServiceModel;

namespace KNmCobonBD.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmCobonWCF", SessionMode = System.ServiceModel.SessionMode.Required)]
    public interface IKNmCobonWCF
    {
        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmCobonWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmCobonWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]

        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmCobonWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmCobonWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]

        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmCobonWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmCobonWCF/AS_DataRequestResponse")]

        object AS_DataRequest(string ProviderName, object[] Data);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmCobonWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmCobonWCF/AS_GetProviderNamesResponse")]

        object AS_GetProviderNames();

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmCobonWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmCobonWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]

        object AS_GetParams(string ProviderName, ref object OwnerData);

        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmCobonWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmCobonWCF/AS_RowRequestResponse")]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmCobonWCF/AS_Execute", ReplyAction = "http://kactus/IKNmCobonWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]

        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmCobonWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmCobonWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]

        Int32 ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmCobonWCF/Generic", ReplyAction = "http://kactus/IKNmCobonWCF/GenericResponse")]

        Int32 Generic(object[] pDataIN, out object[] pDataOUT);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmCobonWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmCobonWCF/BuscarFechaServidorResponse")]

        DateTime BuscarFechaServidor();

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmCobonWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmCobonWCF/ActualizarSalidasResponse")]

        void ActualizarSalidas(string pStCodProg);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmCobonWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmCobonWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]

        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmCobonWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmCobonWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]

        Int32 GenerarRMT(object[] pDataIN);

        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmCobonWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmCobonWCF/AsignaEmpresaResponse")]

        void AsignaEmpresa(object[] pDataIN);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmCobonWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmCobonWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]

        Int32 EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute (Action="http://kactus/IKNmCobonWCF/Procesar", ReplyAction="http://kactus/IKNmCobonWCF/ProcesarResponse")]

        Int32 Procesar(object[] pDataIn, out object[] pDataOut, out string pStError);

        [System.ServiceModel.OperationContractAttribute(Action = "http://kactus/IKNmCobonWCF/Progreso", ReplyAction = "http://kactus/IKNmCobonWCF/ProgresoResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]

        Int32 Progreso(object[] pDataIn, out object[] pDataOut, out string pStError);
    }
}
