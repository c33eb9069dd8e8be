/*
 * Declares the COM-visible contract that COM clients use to reach the WCF bridge: connection
 * setup, login, generic calls, SQL execution and server lookups. Its identifier is fixed so
 * clients can bind to it.
 */
using System;
using Midas;
using System.Runtime.InteropServices;

namespace PmsBridge
{
    [ComVisible(true)]
    [Guid("F0F67D97-DE7C-41DC-8131-371CA92A03F4")]
    public interface IPmsComClient
    {
        /// <summary>
        /// Must be called first, because it opens the channel that every other member uses. Its two
        /// values are kept for reconnects.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        
        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua,
                                       out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }
} 
