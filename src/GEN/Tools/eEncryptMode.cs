namespace EVVETIA.GEN.Tools
{
    /// <summary>
    /// Cipher used by SYMELOR_NETCryptoServices.
    /// </summary>
    public enum eEncryptMode
    {
        None = 0,
        TRIPLEDES
    }
}
