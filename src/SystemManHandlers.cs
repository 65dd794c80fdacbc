/*
 * Holds SystemMan's handler for each command: Req_ methods take requests and Res_ methods take
 * answers. Most of them forward a request to the XML or MEDIA module, or an answer back toward its
 * sender, unchanged. The rest keep SystemMan's state in step with the traffic: the media
 * provider's agents and tokens, the cameras under PTZ polling, the running audio captures, the
 * data center's units and the web server's HTTP port. ThreadGetAutoAbsPtz is a loop that polls
 * started PTZ cameras through XML, and TimerWebServerMgmt restarts the web server service on each
 * tick.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using DataCenterLib;
using CommonLib;
using CommonLib.Control;

namespace DllSystemMan
{
    /// <summary>
    /// The request and answer handlers of the system management module
    /// </summary>
    public partial class SystemMan
    {
        private const string WEB_SERVER_SERVICE_NAME = "MGWebServer";
        /// <summary>
        /// The HTTP port the web server last took
        /// </summary>
        private int m_nWebServerHttpPort = 0;

        private int Req_ServiceStart(RequestObj ReqObj)
        {
            // Each service start creates a new LicenseManager before the start goes on to XML;
            // Req_UpdateLicense uses whatever was created last.
            m_LicenseManager = new LicenseManager();
            return RequestEx(ref ReqObj, MAN_TYPE.XML);
        }

        private int Req_HeartBeat(RequestObj ReqObj)
        {
            // A heartbeat is answered here without reaching another module.
            return OnResponseEx(ReqObj);
        }

        private int Req_LogOut(RequestObj ReqObj)
        {
            // The media tokens of the caller's own session are closed before the logout goes on to
            // XML.
            m_MedProvider.CloseSessionMedia(ReqObj.m_nSessID);
            return RequestEx(ref ReqObj, MAN_TYPE.XML);
        }

        private int Req_LogOutSession(RequestObj ReqObj)
        {
            // Here the session to close comes from m_nParam, not from the caller. It is cast to
            // uint, so -1 becomes 4294967295.
            m_MedProvider.CloseSessionMedia((uint)ReqObj.m_nParam);
            return RequestEx(ref ReqObj, MAN_TYPE.XML);
        }

        private int Req_MediaOpen(ref RequestObj ReqObj)
        {
            MediaAgent mediaAgent = m_MedProvider.GetOpenMediaAgent(ReqObj);
            // When the stream is already open, the session only gets a token and is answered here,
            // and no other module is asked.
            if (mediaAgent != null)
            {
                m_MedProvider.AddMediaToken(mediaAgent, ReqObj);
                return OnResponseEx(ReqObj);
            }

            // The default parameters come first; their answer is sent on as MEDIA_OPEN to the media module.
            ReqObj.m_nCommand = REQ_TYPE.MEDIA_DEFAULT_PARAMETERS;
            return RequestEx(ref ReqObj, MAN_TYPE.XML);
        }

        private int Req_PtzControl(ref RequestObj ReqObj)
        {
            Guid camUuid = (Guid)ReqObj.m_lstData[0];
            lock (m_hashPtzStartCamera)
            {
                // PTZ_START puts the camera in the set that ThreadGetAutoAbsPtz polls, and
                // PTZ_STOP takes it out. Other sub-commands leave the set alone, and every PTZ
                // request still goes on to XML.
                if (ReqObj.m_nSubCommand == SUB_REQ_TYPE.PTZ_START)
                {
                    m_hashPtzStartCamera.Add(camUuid);
                }
                else if (ReqObj.m_nSubCommand == SUB_REQ_TYPE.PTZ_STOP)
                {
                    m_hashPtzStartCamera.Remove(camUuid);
                }
            }
            return RequestEx(ref ReqObj, MAN_TYPE.XML);
        }

        private int Req_TalkAction(RequestObj ReqObj)
        {
            Guid camUuid = (Guid)ReqObj.m_lstData[0];
            lock (m_lstAudioCapture)
            {
                // With m_nParam 1, an audio capture for the camera starts and the media module is
                // asked to INIT talk. With 0, the first capture found for the camera is stopped
                // and removed. Any other value changes nothing, and every case is answered at
                // once.
                if (ReqObj.m_nParam == 1)
                {
                    AudioCapture audioCapture = new AudioCapture(camUuid);
                    audioCapture.Start();
                    m_lstAudioCapture.Add(audioCapture);

                    RequestObj req = new RequestObj(REQ_TYPE.MEDIA_TALK);
                    req.m_nParam = (int)MEDIA_TALK_TYPE.INIT;
                    req.m_lstData.Add(camUuid);
                    // The INIT request is sent while the capture list is still locked, so a stop
                    // for the same camera on another thread waits until this returns.
                    RequestEx(ref req, MAN_TYPE.MEDIA);
                }
                else if (ReqObj.m_nParam == 0)
                {
                    AudioCapture audioCapture = m_lstAudioCapture.Find((AudioCapture item) =>
                    {
                        return item.m_CamUuid == camUuid;
                    });
                    if (audioCapture != null)
                    {
                        audioCapture.Stop();
                        m_lstAudioCapture.Remove(audioCapture);
                    }
                }
            }
            return OnResponseEx(ReqObj);
        }

        private int Req_UpdateLicense(ref RequestObj ReqObj)
        {
            // A refused licence returns -1 here, and the request is neither forwarded to XML nor
            // answered.
            if (m_LicenseManager.UpdateLicense((string)ReqObj.m_lstData[0]) != 0)
            {
                return -1;
            }
            return RequestEx(ref ReqObj, MAN_TYPE.XML);
        }

        private int Req_ServiceStop(RequestObj ReqObj)
        {
            // This handler and the ones that follow forward to XML unchanged and keep no state in
            // SystemMan.
            return RequestEx(ref ReqObj, MAN_TYPE.XML);
        }

        private int Req_LogIn(RequestObj ReqObj)
        {
            return RequestEx(ref ReqObj, MAN_TYPE.XML);
        }

        private int Req_DeleteObject(RequestObj ReqObj)
        {
            return RequestEx(ref ReqObj, MAN_TYPE.XML);
        }

        private int Req_UpdateObject(RequestObj ReqObj)
        {
            return RequestEx(ref ReqObj, MAN_TYPE.XML);
        }

        private int Req_DeviceConnect(RequestObj ReqObj)
        {
            return RequestEx(ref ReqObj, MAN_TYPE.XML);
        }

        private int Req_DeviceDisConnect(RequestObj ReqObj)
        {
            return RequestEx(ref ReqObj, MAN_TYPE.XML);
        }

        private int Req_DeviceAutoScan(RequestObj ReqObj)
        {
            return RequestEx(ref ReqObj, MAN_TYPE.XML);
        }

        private int Req_DeviceIpInstall(RequestObj ReqObj)
        {
            return RequestEx(ref ReqObj, MAN_TYPE.XML);
        }

        private int Req_DeviceRecord(RequestObj ReqObj)
        {
            return RequestEx(ref ReqObj, MAN_TYPE.XML);
        }

        private int Req_SearchAuthority(RequestObj ReqObj)
        {
            return RequestEx(ref ReqObj, MAN_TYPE.XML);
        }

        private int Req_SwUpload(RequestObj ReqObj)
        {
            return RequestEx(ref ReqObj, MAN_TYPE.XML);
        }

        private int Req_ConfigInitialize(RequestObj ReqObj)
        {
            return RequestEx(ref ReqObj, MAN_TYPE.XML);
        }

        private int Req_ConfigImport(RequestObj ReqObj)
        {
            return RequestEx(ref ReqObj, MAN_TYPE.XML);
        }

        private int Req_ConfigExport(RequestObj ReqObj)
        {
            return RequestEx(ref ReqObj, MAN_TYPE.XML);
        }

        private int Req_MediaServerConfig(RequestObj ReqObj)
        {
            return RequestEx(ref ReqObj, MAN_TYPE.XML);
        }

        private int Req_VideoProfile(RequestObj ReqObj)
        {
            return RequestEx(ref ReqObj, MAN_TYPE.XML);
        }

        private int Req_Defog(RequestObj ReqObj)
        {
            return RequestEx(ref ReqObj, MAN_TYPE.XML);
        }

        private int Req_CameraConnect(RequestObj ReqObj)
        {
            return RequestEx(ref ReqObj, MAN_TYPE.XML);
        }

        private int Req_CameraDisconnect(RequestObj ReqObj)
        {
            return RequestEx(ref ReqObj, MAN_TYPE.XML);
        }

        private int Req_GetSnmp(RequestObj ReqObj)
        {
            return RequestEx(ref ReqObj, MAN_TYPE.XML);
        }

        private int Req_RtspAuthority(RequestObj ReqObj)
        {
            return RequestEx(ref ReqObj, MAN_TYPE.XML);
        }

        private int Req_RtspInfo(RequestObj ReqObj)
        {
            return RequestEx(ref ReqObj, MAN_TYPE.XML);
        }

        private int Req_AddObject(ref RequestObj ReqObj)
        {
            return RequestEx(ref ReqObj, MAN_TYPE.XML);
        }

        private int Req_GetObject(ref RequestObj ReqObj)
        {
            return RequestEx(ref ReqObj, MAN_TYPE.XML);
        }

        private int Req_MediaClose(RequestObj ReqObj)
        {
            // The token and agent bookkeeping for a close is done in MediaProvider.Res_MediaClose.
            return RequestEx(ref ReqObj, MAN_TYPE.MEDIA);
        }

        private int Req_MediaControl(RequestObj ReqObj)
        {
            return RequestEx(ref ReqObj, MAN_TYPE.MEDIA);
        }

        private int Req_MediaTalk(RequestObj ReqObj)
        {
            return RequestEx(ref ReqObj, MAN_TYPE.MEDIA);
        }

        private int Res_AddObject(RequestObj ResObj)
        {
            // Only BaseUnit items in the answer are stored; anything else in m_lstData is skipped,
            // and the answer is passed on either way.
            foreach (object obj in ResObj.m_lstData)
            {
                if (obj is BaseUnit)
                {
                    m_DataCenter.AddUnit((BaseUnit)obj);
                }
            }
            return OnResponseEx(ResObj);
        }

        private int Res_UpdateObject(RequestObj ResObj)
        {
            // An update answer is stored just as an added one is.
            return Res_AddObject(ResObj);
        }

        private int Res_CameraDelete(RequestObj ResObj)
        {
            // The unit and every agent on the camera are dropped from bookkeeping, and no
            // MEDIA_CLOSE is sent for their tokens.
            Guid camUuid = (Guid)ResObj.m_lstData[0];
            m_DataCenter.DelUnit(camUuid);
            m_MedProvider.DelCameraMediaAgent(camUuid);
            return OnResponseEx(ResObj);
        }

        private int Res_DeviceDisConnect(RequestObj ResObj)
        {
            // Agents are matched by the device id they were given when their stream was opened.
            m_MedProvider.DelDeviceMediaAgent((Guid)ResObj.m_lstData[0]);
            return OnResponseEx(ResObj);
        }

        private int Res_CameraDisconnect(RequestObj ResObj)
        {
            m_MedProvider.DelCameraMediaAgent((Guid)ResObj.m_lstData[0]);
            return OnResponseEx(ResObj);
        }

        private int Res_MediaServerConfig(RequestObj ResObj)
        {
            // m_nParam is taken as the new HTTP port, and CheckWebServerHTTPPort restarts the web
            // server only if that port differs from the one last taken.
            m_DataCenter.m_nHttpPort = ResObj.m_nParam;
            CheckWebServerHTTPPort(true);
            return OnResponseEx(ResObj);
        }

        private int Res_GetObject(RequestObj ResObj)
        {
            // This answer and the similar ones below only go back toward the module the request
            // came from; nothing is kept here.
            return OnResponseEx(ResObj);
        }

        private int Res_DeviceConnect(RequestObj ResObj)
        {
            return OnResponseEx(ResObj);
        }

        private int Res_DeviceRecord(RequestObj ResObj)
        {
            return OnResponseEx(ResObj);
        }

        private int Res_MediaTalkControl(RequestObj ResObj)
        {
            return OnResponseEx(ResObj);
        }

        private int Res_MediaTalkStatus(RequestObj ResObj)
        {
            return OnResponseEx(ResObj);
        }

        private int Res_PtzControl(RequestObj ResObj)
        {
            return OnResponseEx(ResObj);
        }

        private int Res_AlarmOutCtrl(RequestObj ResObj)
        {
            return OnResponseEx(ResObj);
        }

        private int Res_CameraConnect(RequestObj ResObj)
        {
            return OnResponseEx(ResObj);
        }

        private int Res_GetSnmp(RequestObj ResObj)
        {
            return OnResponseEx(ResObj);
        }

        private int Res_DdnsRegister(RequestObj ResObj)
        {
            return OnResponseEx(ResObj);
        }

        private int Res_SetMultiPassword(RequestObj ResObj)
        {
            return OnResponseEx(ResObj);
        }

        /// <summary>
        /// Asks XML about once a second for the absolute position of each started PTZ camera; VIEW is
        /// pushed first so the answers reach the clients
        /// </summary>
        private void ThreadGetAutoAbsPtz()
        {
            while (m_bAutoAbsPtzThread)
            {
                List<Guid> lstCamera;
                lock (m_hashPtzStartCamera)
                {
                    // The set is copied under its lock so that the XML requests are sent without
                    // holding it, which lets Req_PtzControl change the set meanwhile.
                    lstCamera = new List<Guid>(m_hashPtzStartCamera);
                }
                foreach (Guid camUuid in lstCamera)
                {
                    RequestObj req = new RequestObj(REQ_TYPE.PTZ_CONTROL);
                    req.m_nSubCommand = SUB_REQ_TYPE.PTZ_GET_ABSOLUTE;
                    req.m_lstData.Add(camUuid);
                    req.PushManType(MAN_TYPE.VIEW);
                    RequestEx(ref req, MAN_TYPE.XML);
                }

                // Short steps, so StopService's join does not wait out a whole second.
                for (int i = 0; i < 10 && m_bAutoAbsPtzThread; i++)
                {
                    Thread.Sleep(100);
                }
            }
        }

        private void CheckWebServerHTTPPort(bool bRestart)
        {
            // Example: with 80 last taken, a new setting of 8080 records 8080 and, if bRestart is
            // set, restarts the web server. A second 8080 returns here with no restart. With
            // bRestart false the port is only recorded.
            if (m_DataCenter.m_nHttpPort == m_nWebServerHttpPort)
            {
                return;
            }
            m_nWebServerHttpPort = m_DataCenter.m_nHttpPort;
            if (bRestart)
            {
                CommUtil.RestartService(WEB_SERVER_SERVICE_NAME);
            }
        }

        private void TimerWebServerMgmt(object state)
        {
            // The timer is reset only after the restart call returns, so the next period is
            // counted from then.
            CommUtil.RestartService(WEB_SERVER_SERVICE_NAME);
            m_WebServerMgmtTimer.Change(m_nWebServerRestartPeriod, 0);
        }
    }
}
