/*
 * Is the input SystemMan gives one peer module. It names SYSTEM as the module it leads into and
 * the peer's type as the one it is meant for, and it passes each request and answer straight into
 * SystemMan.
 */
using CommonLib;
using CommonLib.IManager;

namespace DllSystemMan
{
    /// <summary>
    /// Handed to a peer module, it leads the peer's requests and answers into SystemMan
    /// </summary>
    class ISystemInput : IManInput
    {
        private SystemMan m_SystemMan = null;
        private MAN_TYPE m_nPeerManType = MAN_TYPE.NONE;

        public ISystemInput(SystemMan sysMan, MAN_TYPE nPeerManType)
        {
            m_SystemMan = sysMan;
            m_nPeerManType = nPeerManType;
        }

        public MAN_TYPE ManType
        {
            get { return MAN_TYPE.SYSTEM; }
        }

        /// <summary>
        /// Program.JoinInputs gives this input only to modules whose m_nManType equals this value.
        /// </summary>
        public MAN_TYPE PeerManType
        {
            get { return m_nPeerManType; }
        }

        public int Request(ref RequestObj ReqObj)
        {
            return m_SystemMan.Request(ref ReqObj);
        }

        public int OnResponse(RequestObj ResObj)
        {
            return m_SystemMan.OnResponse(ResObj);
        }
    }
}
