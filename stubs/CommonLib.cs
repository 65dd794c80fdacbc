// Stand-in for the maker's CommonLib library, which can't be had: the types the modules share, the
// service control manager (CommUtil), the licence service (always refuses) and the sound device.
using System;
using System.Collections.Generic;

namespace CommonLib
{
    public enum MAN_TYPE { NONE, SYSTEM, XML, EVENT, VIEW, MEDIA }

    public enum SERVICE_STATUS { STOPPED, RUNNING }

    public enum STREAM_TYPE { LIVE, PLAYBACK }

    public enum MEDIA_PROTOCOL_TYPE { RTSP, HTTP }

    public enum SUB_REQ_TYPE { NONE, SERVER_DELETE, CAMERA_DELETE, CAMERA_LOGIN_DELETE, PTZ_START, PTZ_STOP, PTZ_GET_ABSOLUTE }

    public enum REQ_TYPE
    {
        SERVICE_START, SERVICE_STOP, HEART_BEAT, LOGIN, LOGOUT, LOGOUT_SESSION,
        ADD_OBJECT, DELETE_OBJECT, UPDATE_OBJECT, GET_OBJECT,
        DEVICE_CONNECT, DEVICE_DISCONNECT, DEVICE_AUTO_SCAN, DEVICE_IP_INSTALL, DEVICE_RECORD, DEVICE_STOP_RECORD,
        WEBPAGE_GET_SHIFT_TIMEZONE,
        MEDIA_OPEN, MEDIA_CLOSE, MEDIA_CONTROL, MEDIA_TALK, MEDIA_DEFAULT_PARAMETERS,
        SEARCH_AUTHORITY, SEARCH_TIMELINE, SEARCH_EVENTLINE, SEARCH_EVENTUALS, EVENT_ATTACHMENT, CHANNEL_TAG_DATA,
        SEARCH_MGMT, SEARCH_RECORD_LOCATION, SEARCH_RECORD_DATE, SEARCH_BACKLIGHT, SEARCH_TAG, SEARCH_BASIC,
        SEARCH_DELETE_BY_FLAG, DO_OUTPUT_CONTROL, PTZ_CONTROL,
        SW_UPLOAD, CONFIG_INITIAL, CONFIG_IMPORT, CONFIG_EXPORT, MEDIA_SERVER_CONFIG, VIDEO_PROFILE, DEFOG,
        CAMERA_CONNECT, CAMERA_DISCONNECT, GET_SNMP, TALK_ACTION, GET_STORAGE_INFO, GET_RESOURCE_INFO, GET_RAID_INFO,
        CONFIG_RELOAD, RELOAD_HA_CONFIG, AUDIT_OPEN, AUDIT_CLOSE, AUDIT_UPDATE_INFO, AUDIT_TAMPERING_CHECK,
        UPDATE_LICENSE, METADATA_OPEN, METADATA_CLOSE, REQ_TYPE_RTSP_AUTHORITY, REQ_TYPE_RTSP_INFO,
        REQ_TYPE_TRANSCODE_GET_CONFIG, REQ_TYPE_TRANSCODE_SET_CONFIG, REQ_TYPE_TRANSCODE_SET_MODE,
        REQ_TYPE_TRANSCODE_GET_MODE, REQ_TYPE_TRANSCODE_GET_CONTROLLER, REQ_TYPE_TRANSCODE_GET_PARAMETERS,
        SET_MULTI_PASSWORD, DDNS_REGISTER
    }

    public class RequestObj
    {
        public REQ_TYPE m_nCommand;
        public SUB_REQ_TYPE m_nSubCommand = SUB_REQ_TYPE.NONE;
        public int m_nParam = 0;
        public uint m_nSessID = 0;
        public List<object> m_lstData = new List<object>();

        // The modules the request passed through; an answer goes back to the last one.
        private Stack<MAN_TYPE> m_stackManType = new Stack<MAN_TYPE>();

        public RequestObj(REQ_TYPE nCommand)
        {
            m_nCommand = nCommand;
        }

        public void PushManType(MAN_TYPE nManType)
        {
            m_stackManType.Push(nManType);
        }

        public MAN_TYPE PopManType()
        {
            if (m_stackManType.Count == 0)
            {
                return MAN_TYPE.NONE;
            }
            return m_stackManType.Pop();
        }

        public MAN_TYPE PeekLastManType()
        {
            if (m_stackManType.Count == 0)
            {
                return MAN_TYPE.NONE;
            }
            return m_stackManType.Peek();
        }
    }

    public class MediaAgent
    {
        public uint m_nAgentMID;
        public Guid m_CamUuid;
        public Guid m_DeviceUuid;
        public uint m_nVideoProfile;
        public STREAM_TYPE m_nStreamType;
        public MEDIA_PROTOCOL_TYPE m_nPtclType;
        public List<MediaToken> m_lstToken = new List<MediaToken>();
    }

    public class MediaToken
    {
        public uint m_nMediaID;
        public uint m_nSessID;
    }

    public static class CommUtil
    {
        private static string m_strServiceName = "";
        // Restarts asked of the service control manager, by service name.
        public static Dictionary<string, int> m_dicRestartCount = new Dictionary<string, int>();

        public static void SetServiceName(string strServiceName)
        {
            m_strServiceName = strServiceName;
        }

        public static void RestartService(string strServiceName)
        {
            lock (m_dicRestartCount)
            {
                int nCount;
                m_dicRestartCount.TryGetValue(strServiceName, out nCount);
                m_dicRestartCount[strServiceName] = nCount + 1;
            }
            Console.WriteLine("[" + m_strServiceName + "] restart service " + strServiceName);
        }
    }

    public class LicenseManager
    {
        // The licence service is not here: every licence is refused.
        public int UpdateLicense(string strLicense)
        {
            return -1;
        }
    }

    public class AudioCapture
    {
        public Guid m_CamUuid;
        public bool m_bRunning = false;

        public AudioCapture(Guid camUuid)
        {
            m_CamUuid = camUuid;
        }

        public void Start()
        {
            m_bRunning = true;
        }

        public void Stop()
        {
            m_bRunning = false;
        }
    }
}

namespace CommonLib.Control
{
    public enum MEDIA_TALK_TYPE { INIT, STATUS, CONTROL }
}

namespace CommonLib.Event
{
    public struct SearchDateTime
    {
        public ushort wYear, wMonth, wDay, wHour, wMinute, wSecond;
        public byte bDST;
    }

    public class SearchTime
    {
        public Guid Uuid;
        public SearchDateTime m_tStart;
        public SearchDateTime m_tEnd;
    }
}
