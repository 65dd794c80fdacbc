/*
 * Tracks open media streams as agents, one per camera, video profile, stream type and protocol,
 * and gives each session that opens a stream a token on its agent. A MEDIA_OPEN answer reuses a
 * matching agent or registers the answered one under a new id, then adds the session's token. A
 * MEDIA_CLOSE answer removes the token and deletes the agent once its token list is empty. Logging
 * a session out turns its tokens into MEDIA_CLOSE requests to the media module, while removing a
 * camera or device drops its agents outright.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using DataCenterLib;
using CommonLib;

namespace DllSystemMan
{
    /// <summary>
    /// Media provider: the open streams (agents) and the sessions' tokens on them
    /// </summary>
    class MediaProvider
    {
        private SystemMan m_SystemMan = null;
        private MGDataCenter m_DataCenter = null;
        private MediaAgentCenter m_AgentCenter = new MediaAgentCenter();
        // One counter for agent and token ids; MediaAgentCenter takes 0 for "none", so ids start at 1.
        private uint m_nLastMID = 0;

        public MediaProvider(SystemMan sysMan, MGDataCenter dc)
        {
            m_SystemMan = sysMan;
            m_DataCenter = dc;
        }

        public void Release()
        {
            // Agents are dropped from the center without any close request to the media module.
            DelMediaAgent(m_AgentCenter.GetMediaAgentAll());
        }

        /// <summary>
        /// The agent already open for the stream that m_lstData[0] describes, or null
        /// </summary>
        public MediaAgent GetOpenMediaAgent(RequestObj ReqObj)
        {
            MediaAgent stream = (MediaAgent)ReqObj.m_lstData[0];
            // All four fields must match; m_lstData[0] has to be a MediaAgent, or the cast throws
            // InvalidCastException.
            return m_AgentCenter.GetMediaAgent(stream.m_CamUuid, stream.m_nVideoProfile, stream.m_nStreamType, stream.m_nPtclType);
        }

        /// <summary>
        /// Gives the request's session a token on the agent and appends it to the request's data
        /// </summary>
        public void AddMediaToken(MediaAgent mediaAgent, RequestObj ReqObj)
        {
            MediaToken mediaToken = new MediaToken();
            // Agent and token ids come from the same counter. On a fresh provider the first agent
            // gets 1 and its first token gets 2, and a second session on that stream gets token 3.
            mediaToken.m_nMediaID = Interlocked.Increment(ref m_nLastMID);
            mediaToken.m_nSessID = ReqObj.m_nSessID;
            // The token lists are locked because Res_MediaClose and CloseSessionMedia also read
            // and change them.
            lock (mediaAgent.m_lstToken)
            {
                mediaAgent.m_lstToken.Add(mediaToken);
            }
            // The token goes after what the data already holds, so an open answer ends up carrying
            // the agent, then the token.
            ReqObj.m_lstData.Add(mediaToken);
        }

        public int Res_MediaOpen(RequestObj ResObj)
        {
            MediaAgent mediaAgent = GetOpenMediaAgent(ResObj);
            // With no matching agent, the agent in the answer becomes the registered one. When an
            // agent already matched, the answered object is not kept and only a token is added.
            if (mediaAgent == null)
            {
                mediaAgent = (MediaAgent)ResObj.m_lstData[0];
                mediaAgent.m_nAgentMID = Interlocked.Increment(ref m_nLastMID);
                // When the camera is not in the data center, m_DeviceUuid stays as the answer gave
                // it, and DelDeviceMediaAgent can only match what is set here.
                BaseUnit unit = m_DataCenter.GetChannel(mediaAgent.m_CamUuid);
                if (unit != null)
                {
                    mediaAgent.m_DeviceUuid = unit.m_DeviceUuid;
                }
                m_AgentCenter.Add(mediaAgent);
            }
            AddMediaToken(mediaAgent, ResObj);
            return m_SystemMan.OnResponseEx(ResObj);
        }

        public int Res_MediaClose(RequestObj ResObj)
        {
            MediaToken mediaToken = (MediaToken)ResObj.m_lstData[0];
            // The agent is found by the token's id. A token that no agent holds leaves the center
            // unchanged, yet the answer is still passed on.
            MediaAgent mediaAgent = m_AgentCenter.GetMediaAgentTokenMid(mediaToken.m_nMediaID);
            if (mediaAgent != null)
            {
                bool bEmpty;
                lock (mediaAgent.m_lstToken)
                {
                    mediaAgent.m_lstToken.RemoveAll((MediaToken item) =>
                    {
                        return item.m_nMediaID == mediaToken.m_nMediaID;
                    });
                    // The count is read inside the same lock as the removal, so AddMediaToken
                    // cannot slip a token in between. Example: with tokens 2 and 3, closing 2
                    // keeps the agent; closing 3 empties it and it is deleted.
                    bEmpty = (mediaAgent.m_lstToken.Count == 0);
                }
                if (bEmpty)
                {
                    m_AgentCenter.Del(mediaAgent.m_nAgentMID);
                }
            }
            return m_SystemMan.OnResponseEx(ResObj);
        }

        /// <summary>
        /// Closes every token of the session through the media module
        /// </summary>
        public void CloseSessionMedia(uint nSessID)
        {
            // Matching tokens are gathered first, under each agent's lock, and the close requests
            // are sent afterwards with no lock held, so a close answer handled meanwhile can take
            // those locks.
            List<MediaToken> lstToken = new List<MediaToken>();
            foreach (MediaAgent mediaAgent in m_AgentCenter.GetMediaAgentAll())
            {
                lock (mediaAgent.m_lstToken)
                {
                    lstToken.AddRange(mediaAgent.m_lstToken.FindAll((MediaToken item) =>
                    {
                        return item.m_nSessID == nSessID;
                    }));
                }
            }

            foreach (MediaToken mediaToken in lstToken)
            {
                // Each token gets its own MEDIA_CLOSE carrying the session id; a session with no
                // tokens sends nothing.
                RequestObj req = new RequestObj(REQ_TYPE.MEDIA_CLOSE);
                req.m_nSessID = nSessID;
                req.m_lstData.Add(mediaToken);
                m_SystemMan.RequestEx(ref req, MAN_TYPE.MEDIA);
            }
        }

        public void DelCameraMediaAgent(Guid camUuid)
        {
            DelMediaAgent(m_AgentCenter.GetMediaAgentCamUuid(camUuid));
        }

        public void DelDeviceMediaAgent(Guid deviceUuid)
        {
            DelMediaAgent(m_AgentCenter.GetMediaAgentDevUuid(deviceUuid));
        }

        private void DelMediaAgent(List<MediaAgent> lstAgent)
        {
            if (lstAgent == null)
            {
                return;
            }
            foreach (MediaAgent mediaAgent in lstAgent)
            {
                m_AgentCenter.Del(mediaAgent.m_nAgentMID);
            }
        }

        public int Req_MetadataOpen(ref RequestObj ReqObj)
        {
            // Metadata and media control requests and answers only pass through; no agent or token
            // changes for them.
            return m_SystemMan.RequestEx(ref ReqObj, MAN_TYPE.MEDIA);
        }

        public int Req_MetadataClose(RequestObj ReqObj)
        {
            return m_SystemMan.RequestEx(ref ReqObj, MAN_TYPE.MEDIA);
        }

        public int Res_MetadataOpen(RequestObj ResObj)
        {
            return m_SystemMan.OnResponseEx(ResObj);
        }

        public int Res_MetadataClose(RequestObj ResObj)
        {
            return m_SystemMan.OnResponseEx(ResObj);
        }

        public int Res_MediaControl(RequestObj ResObj)
        {
            return m_SystemMan.OnResponseEx(ResObj);
        }
    }
}
