namespace Evritro.Mps.JsonRpc
{
    public enum SessionRejectionReason
    {
        AtConnectionLimit,

        AtWorkerThreadLimit
    }
}
