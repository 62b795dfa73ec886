/*
 * COM-visible interface that COM clients use to select an application server, log in, exchange
 * untyped data arrays and run SQL; KAcRepor implements it by forwarding each call to a WCF
 * service.
 */
using System;
using System.Runtime.InteropServices;

namespace KAcReporBD
{
    [Guid("749DC8AC-DEBB-4AC2-BE45-0284D5A3D605")]
    [ComVisible(true)]
    public interface IKAcRepor
    {
        /// <summary>
        /// Must be called before any other member, because KAcRepor builds its service channel
        /// here.
        /// </summary>
        void Set_Appserver(String server, String service);

        int ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError);
        int Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(String pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams
            , String pStTipUsua, String pStCodUsua, out Object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);

    }
}
