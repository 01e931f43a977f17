// Stand-in for the QuickBooks Desktop request processor (the COM interop assembly Interop.QBXMLRP2).
// No QuickBooks runs here: a session opens an in-memory company file (CompanyFile.cs) by its name, and
// ProcessRequest hands the qbXML request message to it and returns its qbXML response message.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Interop.QBXMLRP2
{
    public enum QBXMLRPConnectionTypeEnum
    {
        qbXMLRPLocalQBD = 1,
    }

    public enum QBFileModeEnum
    {
        qbFileOpenSingleUser = 0,
    }

    public interface RequestProcessor2
    {
        void OpenConnection2(string appID, string appName, QBXMLRPConnectionTypeEnum connPref);

        string BeginSession(string qbFileName, QBFileModeEnum reqFileMode);

        void EndSession(string ticket);

        void CloseConnection();

        string ProcessRequest(string ticket, string inputRequest);
    }

    public class RequestProcessor2Class : RequestProcessor2
    {
        private bool connected;
        private readonly Dictionary<string, CompanyFile> sessions = new Dictionary<string, CompanyFile>();

        public void OpenConnection2(string appID, string appName, QBXMLRPConnectionTypeEnum connPref)
        {
            connected = true;
        }

        /// <summary>Opens the company file of that name (an empty name is the one open now) and returns the session's ticket.</summary>
        public string BeginSession(string qbFileName, QBFileModeEnum reqFileMode)
        {
            if (!connected)
            {
                throw new COMException("BeginSession needs an open connection.");
            }
            string ticket = Guid.NewGuid().ToString("B");
            sessions[ticket] = CompanyFile.Open(qbFileName ?? string.Empty);
            return ticket;
        }

        public void EndSession(string ticket)
        {
            if (ticket == null || !sessions.Remove(ticket))
            {
                throw new COMException("The ticket names no session.");
            }
        }

        public void CloseConnection()
        {
            sessions.Clear();
            connected = false;
        }

        public string ProcessRequest(string ticket, string inputRequest)
        {
            CompanyFile file;
            if (ticket == null || !sessions.TryGetValue(ticket, out file))
            {
                throw new COMException("The ticket names no session.");
            }
            return file.Process(inputRequest);
        }
    }
}
