// Stand-in for the host's XML, EVENT, VIEW and MEDIA modules, which can't be had: each keeps the
// requests it gets and answers them at once, and keeps the answers that reach it.
using System.Collections.Generic;
using CommonLib.IManager;

namespace CommonLib
{
    public class StandInMan : BaseMan, IManInput
    {
        public List<RequestObj> m_lstRequest = new List<RequestObj>();
        public List<RequestObj> m_lstResponse = new List<RequestObj>();

        public StandInMan(MAN_TYPE nManType)
        {
            m_nManType = nManType;
            // The module is its own input, handed to SYSTEM.
            AddInput(this);
        }

        public MAN_TYPE ManType
        {
            get { return m_nManType; }
        }

        public MAN_TYPE PeerManType
        {
            get { return MAN_TYPE.SYSTEM; }
        }

        public override int StartService()
        {
            m_nStatus = SERVICE_STATUS.RUNNING;
            return 0;
        }

        public override int StopService()
        {
            m_nStatus = SERVICE_STATUS.STOPPED;
            return 0;
        }

        public override int AcceptInput(IManInput Input)
        {
            AddInputSink(new InputSink(Input));
            return 0;
        }

        public override int Request(ref RequestObj ReqObj)
        {
            lock (m_lstRequest)
            {
                m_lstRequest.Add(ReqObj);
            }
            return OnResponseEx(ReqObj);
        }

        public override int OnResponse(RequestObj ResObj)
        {
            lock (m_lstResponse)
            {
                m_lstResponse.Add(ResObj);
            }
            return 0;
        }

        class InputSink : IManInputSink
        {
            private IManInput m_Input;

            public InputSink(IManInput Input)
            {
                m_Input = Input;
            }

            public MAN_TYPE ManType
            {
                get { return m_Input.ManType; }
            }

            public int AcceptInput(IManInput Input)
            {
                m_Input = Input;
                return 0;
            }

            public int Request(ref RequestObj ReqObj)
            {
                return m_Input.Request(ref ReqObj);
            }

            public int OnResponse(RequestObj ResObj)
            {
                return m_Input.OnResponse(ResObj);
            }
        }
    }
}
