/*
 * Declares the COM-visible contract that KNmCobon implements. Set_Appserver sets up the connection
 * and ProgramLogin returns an int result with an error text. Most of the other calls take arrays
 * typed as object and hand results back through out parameters or return values.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmCobonBD
{
    [ComVisible(true)]
    [GuidAttribute("659950EC-4451-4F68-A730-BA0FB9E3EA7B")]
    public interface IKNmCobon
    {
        void Set_Appserver(string valueA, string valueB);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        Int32 GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        Int32 EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        Int32 Procesar(object pDataIn, out object pDataOut, out string pStError);
        Int32 Progreso(object pDataIn, out object pDataOut, out string pStError);
    }
}
