/*
 * Sends JSON method calls to one URI through a GeoStreamClient, using the repository's connection
 * when none was given. Invoke builds a JSONRequest carrying the repository's current dataset
 * names, and the client sends it while keeping the pending web request and the abort flag in this
 * object's fields. Abort reads those fields under the client's syncRoot lock to cancel the request
 * in flight. MultiCall sends several calls as one request and chooses the error mode from the
 * server version.
 */
namespace Zennetia.SyraLor.GeoStream
{
    using System;
    using System.Net;
    using NativeInterop;
    using Zennetia.SyraLor;
    using Zennetia.SyraLor.Internal;
    using Zennetia.SyraLor.Repositories;

    [Unobfuscated]
    internal class JSONCall
    {
        private bool _canReauthenticate = true;
        private const string MultiCallMethodName = "MultiCall";
        private const string MultiCallIgnoreErrorsMethodName = "MultiCallIgnoreErrors";
        private GeoStreamClient m_servers;
        private string uri;
        private System.Net.HttpWebRequest m_pendingRequest;
        private bool m_abort;

        public JSONCall(string uri)
        {
            this.uri = uri;
        }

        public JSONCall(string uri, GeoStreamClient servers)
        {
            this.uri = uri;
            m_servers = servers;
        }

        public bool CanReauthenticate
        {
            get { return _canReauthenticate; }
            set { _canReauthenticate = value; }
        }

        public object Invoke(GeoStreamRepository repos, string method, GeoStreamMode gsMode, object[] args)
        {
            SyraLorLicense.RequireGeoStreamClient();
            
            // Once taken here, the repository's connection stays in use for later calls, even
            // those made with another repository.
            if(m_servers == null) m_servers = repos.Connection; //use the repositories server connections if we dont have our own connection impl 

            // Every request built here carries id 0.
            var id = CreateMethodInvocation(method, args);
            id.datasets = repos.CurrentDataSetNames;

            return m_servers.SendJsonRequest(uri, id, gsMode, ref m_pendingRequest, ref m_abort, CanReauthenticate);
        }


        private static readonly Version MinServerVersionWithIgnoreSubCallSupport = new Version("4.84");
        public JSONResponse[] MultiCall(GeoStreamRepository repos, GeoStreamMode gsMode, bool abortOnSubCallErrors, object[] calls)
        {
            // Sub-call errors are ignored only when the caller allows it and the server is 4.84 or
            // later; a server reporting 4.80 gets MultiCall even when abortOnSubCallErrors is
            // false.
            bool shouldAbortWhenSubCallError = abortOnSubCallErrors || !DoesServerSupportIgnoringSubCallErrors(repos);
            object rawResult = Invoke(repos, shouldAbortWhenSubCallError ? MultiCallMethodName : MultiCallIgnoreErrorsMethodName, gsMode, calls);
            // The raw result must be an object array whose elements are JSONResponse instances;
            // the cast or the copy throws otherwise.
            JSONResponse[] array = new JSONResponse[((object[]) rawResult).Length];
            ((object[]) rawResult).CopyTo(array, 0);
            return array;
        }

        private static bool DoesServerSupportIgnoringSubCallErrors(GeoStreamRepository repos)
        {
            // Version parsing throws if the server version string is not in dotted numeric form.
            Version serverVersion = new Version(repos.ServerVersion);
            return serverVersion >= MinServerVersionWithIgnoreSubCallSupport;
        }


        public static JSONRequest CreateMethodInvocation(string method, object[] args)
        {
            return new JSONRequest(method, args, 0);
        }

        public void Abort()
        {
            lock(m_servers.syncRoot)
            {
                // The flag is set even when no request is pending, and the aborted request
                // reference is cleared so it is not aborted twice.
                m_abort = true;
                if (m_pendingRequest != null)
                {
                    m_pendingRequest.Abort();
                    m_pendingRequest = null;
                }
            }
        }
    }
}
