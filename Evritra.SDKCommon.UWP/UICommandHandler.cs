using System;
using System.Threading.Tasks;

namespace Evritra.SDKCommon
{
    /// <summary>
    /// A UI sink for the log: the host hands in what it does with a line and its style ("Error" or "Info").
    /// </summary>
    internal sealed class UICommandHandler
    {
        private readonly Func<string, string, Task> m_oExecute;

        public UICommandHandler(Func<string, string, Task> oExecute)
        {
            m_oExecute = oExecute;
        }

        public Task Execute(string text, string style)
        {
            // Returns the host's task as is, so the caller can await the UI write; a null delegate
            // given to the constructor throws here, not there.
            return m_oExecute(text, style);
        }
    }
}
