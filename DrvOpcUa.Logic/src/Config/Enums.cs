namespace Scada.Comm.Drivers.DrvOpcUa.Config
{
    /// <summary>
    /// What a new item's tag code is made from.
    /// </summary>
    public enum DefaultTagCode
    {
        NodeID,
        DisplayName
    }

    /// <summary>
    /// Security policies, named as the end of their URIs.
    /// </summary>
    public enum SecurityPolicy
    {
        None,
        Basic128Rsa15,
        Basic256,
        Basic256Sha256,
        Aes128_Sha256_RsaOaep,
        Aes256_Sha256_RsaPss
    }

    public enum AuthenticationMode
    {
        Anonymous,
        Username
    }
}
