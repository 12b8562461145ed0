namespace MelraNex
{
    /// <summary>
    /// Servicio que ejecuta consumirServicio.
    /// </summary>
    public enum TiposDeServicio
    {
        Timbrar_RV,
        Timbrar_RVL,
        SellaVio,
        Cancelar_RV,
        Cancelar_RVL,
        Cancelar_LFE,
        Timbrado_Masivo_RV
    }

    /// <summary>
    /// Estado del último proceso (EstadoActual).
    /// </summary>
    public enum EstadosProceso
    {
        Procesando,
        Terminado,
        Error
    }
}
