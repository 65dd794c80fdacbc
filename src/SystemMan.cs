/*
 * SystemMan is the system-management module: it takes requests, handles many of them itself, and
 * forwards the rest to other modules by module type, mostly to the XML module through RequestEx.
 * Replies come back through OnResponse, which routes them by command to local handlers, to the
 * MediaProvider, or to OnResponseEx. The constructor wires up the media provider, the preset group
 * control center and four inputs. StartService then marks the module running, sends itself a
 * SERVICE_START request, starts a PTZ polling thread and arms a web-server management timer.
 * StopService stops the thread and timer in turn, and Release tears down what the constructor
 * built.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Management;
using System.ServiceProcess;

using DataCenterLib;
using CommonLib;
using CommonLib.Control;
using CommonLib.Event;
using CommonLib.IManager;



namespace DllSystemMan
{
    /// <summary>
    /// 網路模組控管類別-系統管理主模組
    /// </summary>
    public partial class SystemMan : BaseMan
    {
        /// <summary>
        /// Set to true just before the PTZ thread starts and to false in StopService, which then
        /// gives the thread up to 5 seconds to end on its own.
        /// </summary>
        bool m_bAutoAbsPtzThread;
        /// <summary>
        /// A new thread is created on each StartService call; StopService joins it and aborts it if
        /// needed, but does not null the reference.
        /// </summary>
        Thread m_AutoAbsPtzThread;
        private List<AudioCapture> m_lstAudioCapture = new List<AudioCapture>();
        /// <summary>
        /// The data center passed to the constructor; Request uses it to look up a search channel's
        /// time zone.
        /// </summary>
        private MGDataCenter m_DataCenter = null;
        /// <summary>
        /// Created in the constructor with this module and the data center. It serves metadata
        /// requests and the media and metadata replies, and is released in Release.
        /// </summary>
        private MediaProvider m_MedProvider = null;
        /// <summary>
        /// Created in the constructor and disposed in Release.
        /// </summary>
        private PresetGroupCtrlCenter m_PresetGrpCtrlCenter = null;
        private LicenseManager m_LicenseManager = null;

        private HashSet<Guid> m_hashPtzStartCamera = new HashSet<Guid>();

        /**WebServer管理*/
        private Timer m_WebServerMgmtTimer = null;
        /// <summary>
        /// 12 h × 60 min × 60 s × 1000 ms = 43,200,000 ms, which fits in a uint. StartService uses
        /// it as the timer's due time.
        /// </summary>
        uint m_nWebServerRestartPeriod = 12 * 60 * 60 * 1000; // milliseconds

        /// <summary>
        /// 模組管理類別-系統管理模組建構子
        /// </summary>
        /// <param name="dc">DataCenter</param>
        public SystemMan(MGDataCenter dc)
        {
            m_DataCenter = dc;

            // The module identifies itself as SYSTEM and stays STOPPED until StartService runs.
            m_nManType = MAN_TYPE.SYSTEM;
            m_nStatus = SERVICE_STATUS.STOPPED;
            
            // init media provider
            m_MedProvider = new MediaProvider(this, dc);
            
            // preset group control center
            m_PresetGrpCtrlCenter = new PresetGroupCtrlCenter(this);

            // Registers one ISystemInput for each of the XML, EVENT, VIEW and MEDIA module types.
            // Each input is tagged with this module and that type.
            AddInput(new ISystemInput(this, MAN_TYPE.XML));
            AddInput(new ISystemInput(this, MAN_TYPE.EVENT));
            AddInput(new ISystemInput(this, MAN_TYPE.VIEW));
            AddInput(new ISystemInput(this, MAN_TYPE.MEDIA));
        }

        /// <summary>
        /// 模組管理類別-系統管理模組解構子
        /// </summary>
        ~SystemMan()
        {
            // The finalizer runs the same teardown as the public Release method.
            Release();
        }

        /// <summary>
        /// 釋放系統管理模組
        /// </summary>
        public void Release()
        {
            // Tears down in the reverse order of the constructor: the media provider first, then
            // the preset group center, then the inputs and input sinks.
            m_MedProvider.Release();
            m_PresetGrpCtrlCenter.Dispose();

            ClearInput();
            ClearInputSink();
        }

        /// <summary>
        /// 模組管理類別-系統管理模組啟動函式
        /// </summary>
        /// <returns>0</returns>
        public override int StartService()
        {
            // Status becomes RUNNING before the self-issued start request is handled.
            m_nStatus = SERVICE_STATUS.RUNNING;

            // The start request is built here and passed straight to its handler. This skips
            // Request, so no request log entry is written for it.
            RequestObj req = new RequestObj(REQ_TYPE.SERVICE_START);
            Req_ServiceStart(req);

            m_AutoAbsPtzThread = new Thread(ThreadGetAutoAbsPtz);
            // The flag is set before Start so that the thread sees true from the moment it runs.
            m_bAutoAbsPtzThread = true;
            // The name is set before Start and can be assigned only once per thread.
            m_AutoAbsPtzThread.Name = "GetAutoAbsPtz";
            m_AutoAbsPtzThread.Start();

            CommonLib.CommUtil.SetServiceName("MG");

            // because webserver checks http port at launch,
            // we need to check it here again at launching
            this.CheckWebServerHTTPPort(false);

            // up now we need to manage websever restart by service controller
            m_WebServerMgmtTimer = new Timer(TimerWebServerMgmt);
            // Due time 43,200,000 ms with period 0 means the callback fires once, 12 hours after
            // start, and does not repeat on its own.
            m_WebServerMgmtTimer.Change(m_nWebServerRestartPeriod, 0);

            // Always returns 0, whatever the start request or port check did.
            return 0;
        }

        /// <summary>
        /// 模組管理類別-系統管理模組停止函式
        /// </summary>
        /// <returns>0</returns>
        public override int StopService()
        {
            // Status becomes STOPPED before the thread and timer are torn down.
            m_nStatus = SERVICE_STATUS.STOPPED;

            // The thread is null only if StartService never ran.
            if (m_AutoAbsPtzThread != null)
            {
                m_bAutoAbsPtzThread = false;
                // Join returns false if the thread is still running after 5000 ms. Only then, and
                // only if it is still alive, is it aborted and joined without a time limit.
                if (m_AutoAbsPtzThread.Join(5000) == false)
                {
                    if (m_AutoAbsPtzThread.IsAlive)
                    {
                        m_AutoAbsPtzThread.Abort();
                        m_AutoAbsPtzThread.Join();
                    }
                }
            }

            // stop web server management timer
            if (m_WebServerMgmtTimer != null)
            {
                // Dispose(WaitHandle) signals this event once every callback already queued or
                // running has completed.
                System.Threading.WaitHandle event_dispose_complete = new System.Threading.AutoResetEvent(false);
                m_WebServerMgmtTimer.Dispose(event_dispose_complete);
                // Blocks until any TimerWebServerMgmt callback in progress has finished, so no
                // callback outlives StopService.
                event_dispose_complete.WaitOne();
                event_dispose_complete.Close();

                // Nulling the timer makes a second StopService call skip this block.
                m_WebServerMgmtTimer = null;
            }

            return 0;
        }

        /// <summary>
        /// 模組管理類別-系統管理模組加入系統輸入
        /// </summary>
        /// <param name="Input">IManInput類別</param>
        /// <returns>0</returns>
        public override int AcceptInput(IManInput Input)
        {
            // Each accepted input gets its own IViewInputSink keyed on the input's module type.
            // The sink is registered before it is handed the input.
            IManInputSink pInputSink = new IViewInputSink(this, Input.ManType);

            AddInputSink(pInputSink);
            pInputSink.AcceptInput(Input);

            return 0;
        }

        /// <summary>
        /// 模組管理類別-系統管理模組處理請求
        /// </summary>
        /// <param name="ReqObj">請求類別</param>
        /// <returns>0 成功 , 其他 失敗</returns>
        public override int Request(ref RequestObj ReqObj)
        {
            // Every request is logged before dispatch, including commands the switch below does
            // not know.
            DisplayRequestLog(ReqObj);

            // Commands are handled by local Req_ methods, by the MediaProvider (metadata open and
            // close), or forwarded unchanged to the XML module through RequestEx.
            switch (ReqObj.m_nCommand)
            {
                case REQ_TYPE.SERVICE_START:
                    return Req_ServiceStart(ReqObj);
                case REQ_TYPE.SERVICE_STOP:
                    return Req_ServiceStop(ReqObj);

                case REQ_TYPE.HEART_BEAT:
                    return Req_HeartBeat(ReqObj);

                case REQ_TYPE.LOGIN:
                    return Req_LogIn(ReqObj);

                case REQ_TYPE.LOGOUT:
                    return Req_LogOut(ReqObj);

                case REQ_TYPE.LOGOUT_SESSION:
                    return Req_LogOutSession(ReqObj);

                case REQ_TYPE.ADD_OBJECT:
                    // This handler takes the request by ref, as GET_OBJECT, MEDIA_OPEN,
                    // PTZ_CONTROL and UPDATE_LICENSE do, so it may replace the caller's request
                    // object.
                    return Req_AddObject(ref ReqObj);

                case REQ_TYPE.DELETE_OBJECT:
                    return Req_DeleteObject(ReqObj);

                case REQ_TYPE.UPDATE_OBJECT:
                    return Req_UpdateObject(ReqObj);

                case REQ_TYPE.GET_OBJECT:
                    return Req_GetObject(ref ReqObj);

                case REQ_TYPE.DEVICE_CONNECT:
                    return Req_DeviceConnect(ReqObj);

                case REQ_TYPE.DEVICE_DISCONNECT:
                    return Req_DeviceDisConnect(ReqObj);

                case REQ_TYPE.DEVICE_AUTO_SCAN:
                    return Req_DeviceAutoScan(ReqObj);

                case REQ_TYPE.DEVICE_IP_INSTALL:
                    return Req_DeviceIpInstall(ReqObj);

                case REQ_TYPE.DEVICE_RECORD:
                // Start recording and stop recording go to one shared handler.
                case REQ_TYPE.DEVICE_STOP_RECORD:
                    return Req_DeviceRecord(ReqObj);

                case REQ_TYPE.WEBPAGE_GET_SHIFT_TIMEZONE:
                    // The shift-timezone query goes to the XML module, and its reply returns
                    // through OnResponseEx.
                    return RequestEx(ref ReqObj, MAN_TYPE.XML);

                case REQ_TYPE.MEDIA_OPEN:
                    return Req_MediaOpen(ref ReqObj);

                case REQ_TYPE.MEDIA_CLOSE:
                    return Req_MediaClose(ReqObj);

                case REQ_TYPE.MEDIA_CONTROL:
                    return Req_MediaControl(ReqObj);

                case REQ_TYPE.MEDIA_TALK:
                    return Req_MediaTalk(ReqObj);

                case REQ_TYPE.MEDIA_DEFAULT_PARAMETERS:
                    // Default media parameters are fetched from the XML module first; OnResponse
                    // then turns the reply into a MEDIA_OPEN for the media module.
                    return RequestEx(ref ReqObj, MAN_TYPE.XML);

                case REQ_TYPE.SEARCH_AUTHORITY:
                    return Req_SearchAuthority(ReqObj);

                case REQ_TYPE.SEARCH_TIMELINE:
                case REQ_TYPE.SEARCH_EVENTLINE:
                    {
                        /**set the DST flag of start and end time by the channel's time zone*/
                        SearchTime stime = null;
                        // Adjusts DST only when there is a first data item and its exact runtime
                        // type is SearchTime, so subclasses are excluded. In any other case the
                        // request is forwarded untouched.
                        if ((ReqObj.m_lstData.Count > 0) && (ReqObj.m_lstData[0].GetType() == typeof(SearchTime) ))
                        {
                            stime = (SearchTime)ReqObj.m_lstData[0];
                            BaseUnit unit = m_DataCenter.GetChannel(stime.Uuid);
                            if (unit != null)
                            {
                                // The channel's time zone decides the DST flag: the wall-clock
                                // fields are read as the channel's own time to query
                                // IsDaylightSavingTime, so each end of the range is flagged on its
                                // own and a search spanning a DST switch can carry different flags
                                // for start and end. Without a matching channel the flags are left
                                // as the client sent them.
                                DateTime dtStart = new DateTime(stime.m_tStart.wYear, stime.m_tStart.wMonth, stime.m_tStart.wDay, stime.m_tStart.wHour, stime.m_tStart.wMinute, stime.m_tStart.wSecond, DateTimeKind.Unspecified);
                                // Example: in a zone that observes DST, a start time in summer
                                // gets bDST = 1, while an end time after the autumn switch gets
                                // bDST = 0.
                                if (unit.m_TimeZone.IsDaylightSavingTime(dtStart))
                                {
                                    stime.m_tStart.bDST = 1;    //enable DST
                                }
                                else
                                {
                                    stime.m_tStart.bDST = 0;    //disable DST
                                }

                                DateTime dtEnd = new DateTime(stime.m_tEnd.wYear, stime.m_tEnd.wMonth, stime.m_tEnd.wDay, stime.m_tEnd.wHour, stime.m_tEnd.wMinute, stime.m_tEnd.wSecond, DateTimeKind.Unspecified);
                                if (unit.m_TimeZone.IsDaylightSavingTime(dtEnd))
                                {
                                    stime.m_tEnd.bDST = 1;    //enable DST
                                }
                                else
                                {
                                    stime.m_tEnd.bDST = 0;    //disable DST
                                }
                            }
                        }

                        // The flags were written into the SearchTime object held in m_lstData, so
                        // the forwarded request carries them to the XML module.
                        return RequestEx(ref ReqObj, MAN_TYPE.XML);
                    }

                case REQ_TYPE.SEARCH_EVENTUALS:
                case REQ_TYPE.EVENT_ATTACHMENT:
                case REQ_TYPE.CHANNEL_TAG_DATA:
                case REQ_TYPE.SEARCH_MGMT:
                case REQ_TYPE.SEARCH_RECORD_LOCATION:
                case REQ_TYPE.SEARCH_RECORD_DATE:
                case REQ_TYPE.SEARCH_BACKLIGHT:
                case REQ_TYPE.SEARCH_TAG:
                case REQ_TYPE.SEARCH_BASIC:
                case REQ_TYPE.SEARCH_DELETE_BY_FLAG:
                case REQ_TYPE.DO_OUTPUT_CONTROL:
                    // All of these searches and the output control are forwarded to the XML module
                    // without local processing.
                    return RequestEx(ref ReqObj, MAN_TYPE.XML);

                case REQ_TYPE.PTZ_CONTROL:
                    return Req_PtzControl(ref ReqObj);

                case REQ_TYPE.SW_UPLOAD:
                    return Req_SwUpload(ReqObj);

                case REQ_TYPE.CONFIG_INITIAL:
                    return Req_ConfigInitialize(ReqObj);

                case REQ_TYPE.CONFIG_IMPORT:
                    return Req_ConfigImport(ReqObj);

                case REQ_TYPE.CONFIG_EXPORT:
                    return Req_ConfigExport(ReqObj);

                case REQ_TYPE.MEDIA_SERVER_CONFIG:
                    return Req_MediaServerConfig(ReqObj);

                case REQ_TYPE.VIDEO_PROFILE:
                    return Req_VideoProfile(ReqObj);

                case REQ_TYPE.DEFOG:
                    return Req_Defog(ReqObj);

                case REQ_TYPE.CAMERA_CONNECT:
                    return Req_CameraConnect(ReqObj);

                case REQ_TYPE.CAMERA_DISCONNECT:
                    return Req_CameraDisconnect(ReqObj);

                case REQ_TYPE.GET_SNMP:
                    return Req_GetSnmp(ReqObj);

                case REQ_TYPE.TALK_ACTION:
                    return Req_TalkAction(ReqObj);
                case REQ_TYPE.GET_STORAGE_INFO:
                case REQ_TYPE.GET_RESOURCE_INFO:
                case REQ_TYPE.GET_RAID_INFO:
                    return RequestEx(ref ReqObj, MAN_TYPE.XML);

                case REQ_TYPE.CONFIG_RELOAD:
                case REQ_TYPE.RELOAD_HA_CONFIG:
                case REQ_TYPE.AUDIT_OPEN:
                case REQ_TYPE.AUDIT_CLOSE:
                case REQ_TYPE.AUDIT_UPDATE_INFO:
                case REQ_TYPE.AUDIT_TAMPERING_CHECK:
                    return RequestEx(ref ReqObj, MAN_TYPE.XML);

                case REQ_TYPE.UPDATE_LICENSE:
                    return Req_UpdateLicense(ref ReqObj);

                case REQ_TYPE.METADATA_OPEN:
                    // Metadata open and close go directly to the media provider rather than to a
                    // local handler.
                    return m_MedProvider.Req_MetadataOpen(ref ReqObj);

                case REQ_TYPE.METADATA_CLOSE:
                    return m_MedProvider.Req_MetadataClose(ReqObj);

                case REQ_TYPE.REQ_TYPE_RTSP_AUTHORITY:
                    return Req_RtspAuthority(ReqObj);

                case REQ_TYPE.REQ_TYPE_RTSP_INFO:
                    return Req_RtspInfo(ReqObj);

                case REQ_TYPE.REQ_TYPE_TRANSCODE_GET_CONFIG:
                case REQ_TYPE.REQ_TYPE_TRANSCODE_SET_CONFIG:
                case REQ_TYPE.REQ_TYPE_TRANSCODE_SET_MODE:
                case REQ_TYPE.REQ_TYPE_TRANSCODE_GET_MODE:
                case REQ_TYPE.REQ_TYPE_TRANSCODE_GET_CONTROLLER:
                case REQ_TYPE.REQ_TYPE_TRANSCODE_GET_PARAMETERS:
                    return RequestEx(ref ReqObj, MAN_TYPE.XML);

                case REQ_TYPE.SET_MULTI_PASSWORD:
                    return RequestEx(ref ReqObj, MAN_TYPE.XML);

                // Unknown commands fall through and return 0, the same value as success, so a
                // caller cannot tell them apart.
                default:
                    break;
            }

            return 0;
        }

        /// <summary>
        /// 模組管理類別-系統管理模組回覆請求
        /// </summary>
        /// <param name="ResObj">回覆類別</param>
        /// <returns>0 成功 , 其他 失敗</returns>
        public override int OnResponse(RequestObj ResObj)
        {
            // Stays 0 for branches that do no work, such as an unmatched DELETE_OBJECT subcommand
            // or a talk init reply.
            int nRes = 0;

            switch (ResObj.m_nCommand)
            {
                case REQ_TYPE.GET_OBJECT:
                    nRes = Res_GetObject(ResObj);
                    break;

                case REQ_TYPE.ADD_OBJECT:
                    nRes = Res_AddObject(ResObj);
                    break;

                case REQ_TYPE.DELETE_OBJECT:   // REQ_TYPE.CAMERA_DELETE, REQ_TYPE.SERVER_DELETE
                    // Deleting a server or a camera login is treated as a device disconnect. A
                    // plain camera delete has its own handler, and any other subcommand is
                    // ignored.
                    if (ResObj.m_nSubCommand == SUB_REQ_TYPE.SERVER_DELETE || ResObj.m_nSubCommand == SUB_REQ_TYPE.CAMERA_LOGIN_DELETE)
                    {
                        nRes = Res_DeviceDisConnect(ResObj);
                    }
                    else if (ResObj.m_nSubCommand == SUB_REQ_TYPE.CAMERA_DELETE)
                    {
                        nRes = Res_CameraDelete(ResObj);
                    }
                    break;

                case REQ_TYPE.UPDATE_OBJECT:
                    nRes = Res_UpdateObject(ResObj);
                    break;

                case REQ_TYPE.DEVICE_CONNECT:
                    nRes = Res_DeviceConnect(ResObj);
                    break;

                case REQ_TYPE.DEVICE_DISCONNECT:
                    nRes = Res_DeviceDisConnect(ResObj);
                    break;

                case REQ_TYPE.DEVICE_AUTO_SCAN:
                    // Auto-scan replies are acknowledged with no further work.
                    nRes = 0;
                    break;

                case REQ_TYPE.DEVICE_RECORD:
                case REQ_TYPE.DEVICE_STOP_RECORD:
                    nRes = Res_DeviceRecord(ResObj);
                    break;

                case REQ_TYPE.MEDIA_DEFAULT_PARAMETERS:
                    // The default-parameters reply from the XML module is rewritten in place into
                    // a MEDIA_OPEN and sent on to the media module. RequestEx's result is
                    // discarded, so this branch returns 0.
                    ResObj.m_nCommand = REQ_TYPE.MEDIA_OPEN;
                    RequestEx(ref ResObj, MAN_TYPE.MEDIA);
                    break;

                case REQ_TYPE.MEDIA_OPEN:
                    nRes = m_MedProvider.Res_MediaOpen(ResObj);
                    break;

                case REQ_TYPE.MEDIA_CLOSE:
                    nRes = m_MedProvider.Res_MediaClose(ResObj);
                    break;

                case REQ_TYPE.METADATA_OPEN:
                    nRes = m_MedProvider.Res_MetadataOpen(ResObj);
                    break;

                case REQ_TYPE.METADATA_CLOSE:
                    nRes = m_MedProvider.Res_MetadataClose(ResObj);
                    break;

                case REQ_TYPE.MEDIA_CONTROL:
                    nRes = m_MedProvider.Res_MediaControl(ResObj);
                    break;

                case REQ_TYPE.MEDIA_TALK:
                    {
                        // Talk replies are split three ways: CONTROL replies, replies that still
                        // carry a module type (status), and the rest (init), which are dropped.
                        if (ResObj.m_nParam == (int)MEDIA_TALK_TYPE.CONTROL) // control
                        {
                            return Res_MediaTalkControl(ResObj);
                        }
                        else if (ResObj.PeekLastManType() != MAN_TYPE.NONE) // status
                        {
                            return Res_MediaTalkStatus(ResObj);
                        }
                        else // init
                        {
                            // do nothing
                        }
                    }
                    break;

                case REQ_TYPE.PTZ_CONTROL:
                    // PTZ and alarm-output replies return their handler's result directly instead
                    // of going through nRes.
                    return Res_PtzControl(ResObj);
                case REQ_TYPE.DO_OUTPUT_CONTROL:
                    return Res_AlarmOutCtrl(ResObj);
                case REQ_TYPE.SW_UPLOAD:
                    nRes = OnResponseEx(ResObj);
                    break;

                case REQ_TYPE.CONFIG_EXPORT:
                case REQ_TYPE.CONFIG_IMPORT:
                case REQ_TYPE.CONFIG_INITIAL:
                    nRes = OnResponseEx(ResObj);
                    break;

                case REQ_TYPE.WEBPAGE_GET_SHIFT_TIMEZONE:
                case REQ_TYPE.SEARCH_AUTHORITY:
                    nRes = OnResponseEx(ResObj);
                    break;

                case REQ_TYPE.SEARCH_TIMELINE:
                case REQ_TYPE.SEARCH_EVENTLINE:
                    // Search replies are passed on only while a module type is still recorded on
                    // the reply; otherwise they end here with 0.
                    if (ResObj.PeekLastManType() != MAN_TYPE.NONE)
                    {
                        return OnResponseEx(ResObj);
                    }
                    return 0;

                case REQ_TYPE.SEARCH_EVENTUALS:
                case REQ_TYPE.EVENT_ATTACHMENT:
                case REQ_TYPE.CHANNEL_TAG_DATA:
                case REQ_TYPE.SEARCH_RECORD_LOCATION:
                case REQ_TYPE.SEARCH_RECORD_DATE:
                case REQ_TYPE.SEARCH_BACKLIGHT:
                case REQ_TYPE.SEARCH_TAG:
                case REQ_TYPE.SEARCH_BASIC:
                case REQ_TYPE.SEARCH_DELETE_BY_FLAG:
                    {
                        nRes = OnResponseEx(ResObj);
                    }
                    break;

                case REQ_TYPE.MEDIA_SERVER_CONFIG:
                    // Media-server config replies get local handling, unlike the other config
                    // commands above, which go to OnResponseEx.
                    nRes = Res_MediaServerConfig(ResObj);
                    break;

                /**V1.1.0.0 add to maintain profile*/
                case REQ_TYPE.VIDEO_PROFILE:
                    nRes = OnResponseEx(ResObj);
                    break;

                case REQ_TYPE.DEFOG:
                    {
                        nRes = OnResponseEx(ResObj);
                    }
                    break;

                case REQ_TYPE.CAMERA_CONNECT:
                    nRes = Res_CameraConnect(ResObj);
                    break;
                case REQ_TYPE.CAMERA_DISCONNECT:
                    nRes = Res_CameraDisconnect(ResObj);
                    break;

                case REQ_TYPE.GET_SNMP:
                    nRes = Res_GetSnmp(ResObj);
                    break;

                /**V1.1.0.0 meta data*/
                case REQ_TYPE.GET_STORAGE_INFO:
                case REQ_TYPE.GET_RESOURCE_INFO:
                case REQ_TYPE.GET_RAID_INFO:
                case REQ_TYPE.CONFIG_RELOAD:
                    nRes = OnResponseEx(ResObj);
                    break;

                case REQ_TYPE.DDNS_REGISTER:
                    nRes = Res_DdnsRegister(ResObj);
                    break;

                case REQ_TYPE.RELOAD_HA_CONFIG:
                case REQ_TYPE.AUDIT_OPEN:
                case REQ_TYPE.AUDIT_CLOSE:
                case REQ_TYPE.AUDIT_UPDATE_INFO:
                case REQ_TYPE.AUDIT_TAMPERING_CHECK:
                    {
                        nRes = OnResponseEx(ResObj);
                    }
                    break;
                    
                case REQ_TYPE.SET_MULTI_PASSWORD:
                    nRes = Res_SetMultiPassword(ResObj);
                    break;

                default:
                    // Unlike Request, which drops unknown commands, unmatched replies are still
                    // passed on to OnResponseEx.
                    nRes = OnResponseEx(ResObj);
                    break;
            }

            // Returns the handler's code; branches that did no work return the initial 0.
            return nRes;
        }
    }
}
