/*
 * Receives log lines and page screenshot streams from the automation.
 */
using Newtonsoft.Json.Linq;
using System.IO;

namespace QuasaRix.Model
{
    interface ILogable
    {
        void AppendLog(string msg);
        void StreamBrowserPageScr(Stream img);
    }
}
