/*
 * Declares the COM-visible interface, under a fixed GUID, whose methods KAcNivel implements by
 * forwarding each call to the WCF service. Arguments that carry arrays are typed object for COM,
 * and KAcNivel casts them to object[] before calling.
 */
using System.Runtime.InteropServices;

namespace KAcNivelBD
{
    [ComVisible(true)]
    [Guid("6AA08968-51B8-44E9-B477-DAA504021E3D")]
    public interface IKAcNivel
    {

        void Set_Appserver(string valueA, string valueB);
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
