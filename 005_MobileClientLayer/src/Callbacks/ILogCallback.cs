/*
 * Logging sink for info, warning and fatal messages, and for errors that carry an exception plus a
 * description.
 */
using System;

namespace MobileClientLayer.Callbacks
{
    public interface ILogCallback
    {
        void Info(string message);
        void Error(Exception exception, string whatHappened);
        void Warning(string warning);
        void Fatal(string message);
    }
}
