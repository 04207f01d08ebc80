/*
 * Supplies a System.Net WebProxy to code that needs one.
 */
using System.Net;

namespace ElteLix.PrintAgent.Communication
{
    public interface IWebProxyProvider
    {
        WebProxy GetWebProxy();
    }
}
