/*
 * Static logging entry points whose Log calls discard their input; only a configurable address is
 * kept.
 */
using System;

namespace RemoteConsoleClient
{
 public static class RemoteConsole
 {
 static public void Configure(string ipAddress){ _ip = ipAddress; }
 static public void ConfigureDefaultIfRequired(){ _ = _ip; }
 static public void Log(string text){ }
 static public void LogException(Exception ex){ }
 /// <summary>
 /// Holds the built-in default until Configure replaces it.
 /// </summary>
 static string _ip = "172.27.27.169";
 }
}
