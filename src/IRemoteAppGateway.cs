/*
 * Declares the COM-visible operations the gateway adds to the IAppServer ones: choosing the
 * server, logging in, a generic call, the server date, program paths, company selection, SQL
 * execution and processing. KNmRPrsA implements it by forwarding each call to a WCF channel.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmRPrsABD
{
    /// <summary>
    /// This fixed GUID identifies the interface to COM clients, so changing it breaks clients
    /// already bound to it.
    /// </summary>
    [Guid("D9272196-B409-490A-80BE-94120FD33F3D")]
    [ComVisible(true)]
    public interface IRemoteAppGateway
    {
        void Set_Appserver(string server, string service);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();
        #region 09/05/2018 Improvements
        void ActualizarSalidas(String pStCodProg);
        #endregion
        #region Runtime
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        Int32 GenerarRMT(object pDataIN);
        #endregion

        #region Multiempresa
        /// <summary>
        /// Applies to the current session; after a reconnect the gateway sends it again.
        /// </summary>
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(Object pDataIN, out object pDataOUT, out string pStError);
        #endregion

        #region Procesar
        int Progreso(object pDataIn, out object pDataOut, out string pStError);
        int Procesar(object pDataIn, out object pDataOut, out string pStError);
        #endregion
    }
}
