// Stand-in for the maker's CommonLib.IManager, which can't be had: the module base class and the
// inputs and sinks that join the modules. A request carries the modules it passed through, and an
// answer goes back along them.
using System;
using System.Collections.Generic;

namespace CommonLib.IManager
{
    public interface IManInput
    {
        // The module the input leads into.
        MAN_TYPE ManType { get; }
        // The module the input is handed to.
        MAN_TYPE PeerManType { get; }
        int Request(ref RequestObj ReqObj);
        int OnResponse(RequestObj ResObj);
    }

    public interface IManInputSink
    {
        // The module the sink leads to.
        MAN_TYPE ManType { get; }
        int AcceptInput(IManInput Input);
        int Request(ref RequestObj ReqObj);
        int OnResponse(RequestObj ResObj);
    }

    public abstract class BaseMan
    {
        public MAN_TYPE m_nManType = MAN_TYPE.NONE;
        public SERVICE_STATUS m_nStatus = SERVICE_STATUS.STOPPED;
        private List<IManInput> m_lstInput = new List<IManInput>();
        private List<IManInputSink> m_lstInputSink = new List<IManInputSink>();

        public abstract int StartService();
        public abstract int StopService();
        public abstract int AcceptInput(IManInput Input);
        public abstract int Request(ref RequestObj ReqObj);
        public abstract int OnResponse(RequestObj ResObj);

        protected void AddInput(IManInput Input)
        {
            lock (m_lstInput)
            {
                m_lstInput.Add(Input);
            }
        }

        protected void ClearInput()
        {
            lock (m_lstInput)
            {
                m_lstInput.Clear();
            }
        }

        protected void AddInputSink(IManInputSink InputSink)
        {
            lock (m_lstInputSink)
            {
                m_lstInputSink.Add(InputSink);
            }
        }

        protected void ClearInputSink()
        {
            lock (m_lstInputSink)
            {
                m_lstInputSink.Clear();
            }
        }

        public List<IManInput> GetInput()
        {
            lock (m_lstInput)
            {
                return new List<IManInput>(m_lstInput);
            }
        }

        protected void DisplayRequestLog(RequestObj ReqObj)
        {
            Console.WriteLine("[" + m_nManType + "] request " + ReqObj.m_nCommand + " " + ReqObj.m_nSubCommand);
        }

        public int RequestEx(ref RequestObj ReqObj, MAN_TYPE nManType)
        {
            IManInputSink InputSink = GetInputSink(nManType);
            if (InputSink == null)
            {
                return -1;
            }
            ReqObj.PushManType(m_nManType);
            return InputSink.Request(ref ReqObj);
        }

        public int OnResponseEx(RequestObj ResObj)
        {
            IManInputSink InputSink = GetInputSink(ResObj.PopManType());
            if (InputSink == null)
            {
                return -1;
            }
            return InputSink.OnResponse(ResObj);
        }

        private IManInputSink GetInputSink(MAN_TYPE nManType)
        {
            lock (m_lstInputSink)
            {
                foreach (IManInputSink InputSink in m_lstInputSink)
                {
                    if (InputSink.ManType == nManType)
                    {
                        return InputSink;
                    }
                }
            }
            return null;
        }
    }
}
