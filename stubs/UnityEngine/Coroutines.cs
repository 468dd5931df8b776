// Stand-in for the Unity engine (UnityEngine): coroutines and what they yield
// (Coroutine, YieldInstruction, WaitForSeconds, WaitForEndOfFrame, WaitForFixedUpdate,
// AsyncOperation, WWW). Engine.Frame steps them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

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

    // A real HTTP GET on a background task; on failure error is set and text is "".
    public class WWW : IDisposable
    {
        static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

        readonly string m_Url;
        volatile bool m_IsDone;
        string m_Error;
        byte[] m_Bytes = new byte[0];

        public WWW(string url)
        {
            m_Url = url;
            Engine.Log("WWW GET " + url);
            Task.Run(async () =>
            {
                try
                {
                    using (var resp = await s_Client.GetAsync(url).ConfigureAwait(false))
                    {
                        byte[] body = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        m_Bytes = body ?? new byte[0];
                        if (!resp.IsSuccessStatusCode) m_Error = ((int)resp.StatusCode) + " " + resp.ReasonPhrase;
                    }
                }
                catch (Exception e)
                {
                    m_Error = e.GetBaseException().Message;
                    if (string.IsNullOrEmpty(m_Error)) m_Error = e.GetType().Name;
                }
                finally
                {
                    m_IsDone = true;
                }
            });
        }

        public string url => m_Url;
        public bool isDone => m_IsDone;
        public float progress => m_IsDone ? 1f : 0f;
        public string error => m_IsDone ? m_Error : null;
        public byte[] bytes => m_IsDone ? m_Bytes : new byte[0];
        public string text => m_IsDone ? System.Text.Encoding.UTF8.GetString(m_Bytes) : "";

        public void Dispose() { }
    }
}
