// Stand-in for the Unity engine (UnityEngine): coroutines and what they yield
// (Coroutine, YieldInstruction, WaitForSeconds, WaitForEndOfFrame, WaitForFixedUpdate,
// AsyncOperation, WWW). Engine.Frame steps them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { NextFrame, Seconds, EndOfFrame, FixedUpdate, Until }

        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal Wait m_Wait;
        internal int m_ResumeFrame;
        internal float m_ResumeTime;
        internal Func<bool> m_Until;

        internal Coroutine() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal volatile bool m_IsDone;
        internal float m_Progress;

        public bool isDone => m_IsDone;
        public float progress => m_IsDone ? 1f : m_Progress;
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }

        internal void Complete() { m_Progress = 1f; m_IsDone = true; }
    }

    // The web as the game reaches it through WWW, with no network: the one service it asks, the IP
    // lookup (api.ipify.org), answers with the address this machine has on its network (JSON
    // {"ip":"..."} when the query asks format=json, else the bare address); any other address fails
    // as it would with no connection, with error set and text "".
    public class WWW : IDisposable
    {
        const string IpService = "api.ipify.org";

        readonly string m_Url;
        readonly string m_Error;
        readonly byte[] m_Bytes = new byte[0];

        public WWW(string url)
        {
            m_Url = url;
            Engine.Log("WWW GET " + url);
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || !string.Equals(uri.Host, IpService, StringComparison.OrdinalIgnoreCase))
            {
                m_Error = "Cannot resolve destination host";
                return;
            }
            string ip = MachineAddress();
            m_Bytes = Encoding.UTF8.GetBytes(uri.Query.Contains("format=json") ? "{\"ip\":\"" + ip + "\"}" : ip);
        }

        // The first IPv4 address of a network interface that is up, else of the machine's name in DNS,
        // else the loopback address.
        static string MachineAddress()
        {
            try
            {
                foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (ni.OperationalStatus != OperationalStatus.Up || ni.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
                    foreach (UnicastIPAddressInformation a in ni.GetIPProperties().UnicastAddresses)
                        if (a.Address.AddressFamily == AddressFamily.InterNetwork) return a.Address.ToString();
                }
                foreach (IPAddress a in Dns.GetHostAddresses(Dns.GetHostName()))
                    if (a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a)) return a.ToString();
            }
            catch (Exception)
            {
            }
            return IPAddress.Loopback.ToString();
        }

        public string url => m_Url;
        public bool isDone => true;
        public float progress => 1f;
        public string error => m_Error;
        public byte[] bytes => m_Bytes;
        public string text => Encoding.UTF8.GetString(m_Bytes);

        public void Dispose() { }
    }
}
