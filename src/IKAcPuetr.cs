/*
 * Declares the COM-visible interface through which COM programs make KAcPuetr's application calls,
 * such as choosing the server, logging in and generic requests. KAcPuetr forwards each of these
 * calls to a WCF service.
 */
using System;
using System.Runtime.InteropServices;

namespace KAcPuetrBD
{
    // Define an Server interface.
    [ComVisible(true)]
    [GuidAttribute("A611BD6E-3B17-45CB-861C-2D79A31A8775")]
    public interface IKAcPuetr
    {
        /// <summary>
        /// Call this first, because every other member uses the channel it opens.
        /// </summary>
        void Set_Appserver(string pStServidor, string pStServicio);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        System.DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);
        
        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
