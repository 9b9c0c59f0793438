/*
 * Answers a pipe request that lists callback IDs with those IDs whose callback objects are
 * currently marked as triggered.
 */
using System;
using System.Linq;
using System.Text;
using System.IO.Pipes;
namespace seldanix.Pipe
{
    class CallbacksHandler : GameCommHandler
    {
        public ServersConnected_t m_ServerConnected = new ServersConnected_t();
        public ServersDisconnected_t m_ServerDisconnected = new ServersDisconnected_t();
        public ServerConnectFailure_t m_ServerConnectFailure = new ServerConnectFailure_t();
        public CallbacksHandler()
        {
 
        }
        /// <summary>
        /// Input such as "[1;2;3]" is trimmed of whitespace and brackets, then split on semicolons;
        /// tokens that are not integers are skipped through the caught FormatException. The
        /// connected callback is appended as just its ID, and the other two as ID:result. For
        /// example, if the disconnected callback has id 2, is triggered and has result 5, then
        /// "[2;9]" yields "type:callback;data:[2:5]".
        /// </summary>
        public string handle(string data)
        {
            data = data.Trim();
            data = data.TrimStart(new char[] { '[' });
            data = data.TrimEnd(new char[] {']' });
            string[] spdata = data.Split(new char[]{';'});
            int success = 0;
            StringBuilder soResult = new StringBuilder();
            soResult.Append("type:callback;data:[");
            foreach (string id in spdata)
            {
                try
                {
                    int.Parse(id);
                    // The checks form an else-if chain, so each token adds at most one entry; an
                    // ID repeated in the input is reported once per occurrence.
                    if (m_ServerConnected.k_iCallback == int.Parse(id) && m_ServerConnected.triggered)
                    {
                        soResult.Append(m_ServerConnected.k_iCallback + ";");
                        success++;
                    }             
                    else if (m_ServerDisconnected.k_iCallback == int.Parse(id) && m_ServerDisconnected.triggered)
                    {
                        soResult.Append(m_ServerDisconnected.k_iCallback + ":"+m_ServerDisconnected.result+";");
                        success++;
                    }

                    else if (m_ServerConnectFailure.k_iCallback == int.Parse(id) && m_ServerConnectFailure.triggered)
                    {
                        soResult.Append(m_ServerConnectFailure.k_iCallback + ":" + m_ServerConnectFailure.result + ";");
                        success++;
                    }
                }
                catch (FormatException)
                {
                }
            }

            // With at least one match, the closing bracket overwrites the trailing semicolon; with
            // none, the bracket is appended, giving data:[].
            if (success > 0)
            {
                soResult[soResult.Length - 1] = ']';
            }
            else
            {
                soResult.Append("]");
             }
            return soResult.ToString();
        }
    }
}
