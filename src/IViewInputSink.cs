/*
 * Lets SystemMan reach one peer module. The type given at construction names the peer, and the
 * input that peer handed over receives every request and answer.
 */
using CommonLib;
using CommonLib.IManager;

namespace DllSystemMan
{
    /// <summary>
    /// SystemMan's way to a peer module: keeps the input the peer handed over
    /// </summary>
    class IViewInputSink : IManInputSink
    {
        private MAN_TYPE m_nManType = MAN_TYPE.NONE;
        private IManInput m_Input = null;

        public IViewInputSink(SystemMan sysMan, MAN_TYPE nManType)
        {
            m_nManType = nManType;
        }

        public MAN_TYPE ManType
        {
            get { return m_nManType; }
        }

        /// <summary>
        /// A later call replaces the kept input.
        /// </summary>
        public int AcceptInput(IManInput Input)
        {
            m_Input = Input;
            return 0;
        }

        public int Request(ref RequestObj ReqObj)
        {
            // Needs AcceptInput to have run first; while m_Input is still null this call throws
            // NullReferenceException.
            return m_Input.Request(ref ReqObj);
        }

        public int OnResponse(RequestObj ResObj)
        {
            return m_Input.OnResponse(ResObj);
        }
    }
}
