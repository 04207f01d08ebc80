/*
 * Logging contract: plain error text, and info text with optional attached user data.
 */
using System;

namespace ElteLix.IppCore.Server
{
    public interface ILogger
    {
        void LogError(string msg);
        void LogInfo(string msg, Object userData=null);
    }
}
