/*
 * Integer codes for dependency process types; Utilidades writes these numbers into SQL filters.
 */
namespace Beneficios_Tributarios.clases
{
    public enum EnumTipoDependenciaProceso
    {
        NoAplica=-1,
        SubSecretariaRentas=1,
        FiscalizacionConciliacion=2,
        FiscalizacionTransaccion=3,
        CobroCoactivo=4
    }
}
