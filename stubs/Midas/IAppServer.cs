// Stand-in for the IAppServer interface of midas.dll's type library, which can't be had here.
// It holds only the seven members that KAcPuetrBD.KAcPuetr implements, in its signatures.
namespace Midas
{
    /// <summary>
    /// Interfaz IAppServer de midas.dll: la que un cliente COM usa para pedir y devolver datos
    /// a un proveedor del servidor de aplicaciones.
    /// </summary>
    public interface IAppServer
    {
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData);

        object AS_DataRequest(string ProviderName, object Data);

        object AS_GetProviderNames();

        object AS_GetParams(string ProviderName, ref object OwnerData);

        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
    }
}
