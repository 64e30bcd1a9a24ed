// Stand-in for the playout application server's AppServerLog COM server: appends each message to
// $STUBS_STATE_DIR/AppServerLog.log.
using System;
using System.IO;
using System.Runtime.InteropServices;
using Interop.AppServerLog;

namespace AppServer
{
    [ComVisible(true)]
    public class AppServerLog : Interop.AppServerLog.AppServerLog
    {
        public void LogMsg(EntryPointMsgType msgType, int msgCode, string msg)
        {
            File.AppendAllText(Path.Combine(Environment.GetEnvironmentVariable("STUBS_STATE_DIR") ?? ".", "AppServerLog.log"),
                msgType + "\t" + msgCode + "\t" + msg + "\n");
        }
    }
}
