/*
 * Device types for client ports; numbering starts at 1 and each later member takes the next value,
 * so DIRECT is 3.
 */
namespace Syretec.ServerRouter.Description
{
    public enum R2ClientType
    {
        M250Old = 1,
        ANCOM,
        DIRECT,
        НЗИФC102,
        CENC,
        НЗИФУСД204,
        МЕРКУРИЙ228,
        PGC02,
        НЗИФУСД203,
        УСПДCD100,
        ТЕЛЕОФИСWRX,
        R2,
        Taipit,
        MercuryNBIOT,
        МЕРКУРИЙGPRS,
        SprutNet,
        MercuryGPRS2SIM
    }
}
