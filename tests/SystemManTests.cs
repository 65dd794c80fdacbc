using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

using DataCenterLib;
using CommonLib;
using CommonLib.Control;
using CommonLib.Event;
using CommonLib.IManager;
using DllSystemMan;
using Xunit;

/// <summary>
/// The jobs, run from the VIEW stand-in through SystemMan, with the modules joined as the example joins them
/// </summary>
public class SystemManTests
{
    /// <summary>
    /// Shared with SystemMan through its constructor, so tests can seed channels and read back
    /// ports and objects directly.
    /// </summary>
    private MGDataCenter m_DataCenter = new MGDataCenter();
    private SystemMan m_SystemMan;
    private StandInMan m_Xml = new StandInMan(MAN_TYPE.XML);
    private StandInMan m_View = new StandInMan(MAN_TYPE.VIEW);
    private StandInMan m_Media = new StandInMan(MAN_TYPE.MEDIA);

    public SystemManTests()
    {
        m_SystemMan = new SystemMan(m_DataCenter);
        Program.JoinInputs(new List<BaseMan> { m_SystemMan, m_Xml, new StandInMan(MAN_TYPE.EVENT), m_View, m_Media });
    }

    private static RequestObj NewRequest(REQ_TYPE nCommand, params object[] arrData)
    {
        RequestObj req = new RequestObj(nCommand);
        req.m_lstData.AddRange(arrData);
        return req;
    }

    /// <summary>
    /// Sends by ref from VIEW to SYSTEM and returns SystemMan's result code; zero is expected for
    /// handled or ignored commands, and -1 for a refused licence update.
    /// </summary>
    private int Send(RequestObj req)
    {
        return m_View.RequestEx(ref req, MAN_TYPE.SYSTEM);
    }

    /// <summary>
    /// Returns null on an empty list instead of throwing. It locks the list object so the read
    /// lines up with any writer that locks the same list.
    /// </summary>
    private static RequestObj Last(List<RequestObj> lst)
    {
        lock (lst)
        {
            return lst.Count == 0 ? null : lst[lst.Count - 1];
        }
    }

    /// <summary>
    /// Counts by both command and sub-command, so PTZ_GET_ABSOLUTE polls are told apart from
    /// PTZ_START and PTZ_STOP.
    /// </summary>
    private static int Count(List<RequestObj> lst, REQ_TYPE nCommand, SUB_REQ_TYPE nSubCommand)
    {
        lock (lst)
        {
            return lst.FindAll((RequestObj item) =>
            {
                return item.m_nCommand == nCommand && item.m_nSubCommand == nSubCommand;
            }).Count;
        }
    }

    /// <summary>
    /// Opens video profile 1 on a camera for one session and requires the answer to reach VIEW.
    /// Callers then read the agent at m_lstData[0] and the issued MediaToken at m_lstData[1].
    /// </summary>
    private RequestObj OpenMedia(Guid camUuid, uint nSessID)
    {
        MediaAgent stream = new MediaAgent();
        stream.m_CamUuid = camUuid;
        stream.m_nVideoProfile = 1;
        RequestObj req = NewRequest(REQ_TYPE.MEDIA_OPEN, stream);
        req.m_nSessID = nSessID;
        Assert.Equal(0, Send(req));
        Assert.Same(req, Last(m_View.m_lstResponse));
        return req;
    }

    /// <summary>
    /// Counts the opens SystemMan passed to the media module. A count that stays the same after
    /// another OpenMedia means an existing agent was reused.
    /// </summary>
    private int MediaOpens()
    {
        return Count(m_Media.m_lstRequest, REQ_TYPE.MEDIA_OPEN, SUB_REQ_TYPE.NONE);
    }

    [Fact]
    public void StartService_StopService_Release()
    {
        try
        {
            Assert.Equal(0, m_SystemMan.StartService());
            Assert.Equal(SERVICE_STATUS.RUNNING, m_SystemMan.m_nStatus);
            // Starting the service is expected to tell the XML module with a SERVICE_START
            // request.
            Assert.Equal(REQ_TYPE.SERVICE_START, Last(m_Xml.m_lstRequest).m_nCommand);
        }
        finally
        {
            Stopwatch watch = Stopwatch.StartNew();
            m_SystemMan.StopService();
            // StopService must return within two seconds, so a stop that waits on a worker thread
            // too long fails the test.
            Assert.True(watch.ElapsedMilliseconds < 2000);
        }
        Assert.Equal(SERVICE_STATUS.STOPPED, m_SystemMan.m_nStatus);
        m_SystemMan.Release();
        // The second Release checks that releasing an already released SystemMan does not throw.
        m_SystemMan.Release();
    }

    [Fact]
    public void Request_ReachesItsModule_AnswerComesBackToView()
    {
        REQ_TYPE[] arrXml = { REQ_TYPE.SERVICE_STOP, REQ_TYPE.LOGIN, REQ_TYPE.ADD_OBJECT, REQ_TYPE.UPDATE_OBJECT,
            REQ_TYPE.GET_OBJECT, REQ_TYPE.DEVICE_CONNECT, REQ_TYPE.DEVICE_IP_INSTALL, REQ_TYPE.DEVICE_RECORD,
            REQ_TYPE.SEARCH_AUTHORITY, REQ_TYPE.SW_UPLOAD, REQ_TYPE.CONFIG_INITIAL, REQ_TYPE.CONFIG_IMPORT,
            REQ_TYPE.CONFIG_EXPORT, REQ_TYPE.VIDEO_PROFILE, REQ_TYPE.DEFOG, REQ_TYPE.CAMERA_CONNECT, REQ_TYPE.GET_SNMP,
            REQ_TYPE.REQ_TYPE_RTSP_AUTHORITY, REQ_TYPE.REQ_TYPE_RTSP_INFO, REQ_TYPE.DO_OUTPUT_CONTROL,
            REQ_TYPE.SET_MULTI_PASSWORD };
        REQ_TYPE[] arrMedia = { REQ_TYPE.MEDIA_CONTROL, REQ_TYPE.MEDIA_TALK, REQ_TYPE.METADATA_OPEN, REQ_TYPE.METADATA_CLOSE };

        // Each of these commands must pass through to the XML module unchanged, and the same
        // object must come back to VIEW.
        foreach (REQ_TYPE nCommand in arrXml)
        {
            RequestObj req = NewRequest(nCommand);
            Assert.Equal(0, Send(req));
            Assert.Same(req, Last(m_Xml.m_lstRequest));
            Assert.Same(req, Last(m_View.m_lstResponse));
        }
        foreach (REQ_TYPE nCommand in arrMedia)
        {
            RequestObj req = NewRequest(nCommand);
            Assert.Equal(0, Send(req));
            Assert.Same(req, Last(m_Media.m_lstRequest));
            Assert.Same(req, Last(m_View.m_lstResponse));
        }
    }

    private static SearchTime NewSearchTime(Guid uuid)
    {
        // 8 March 2026, New York: daylight saving time begins at 02:00. The client's flags are both wrong.
        SearchTime stime = new SearchTime();
        stime.Uuid = uuid;
        stime.m_tStart = new SearchDateTime { wYear = 2026, wMonth = 3, wDay = 8, wHour = 3, wMinute = 30, bDST = 0 };
        stime.m_tEnd = new SearchDateTime { wYear = 2026, wMonth = 3, wDay = 8, wHour = 1, wMinute = 30, bDST = 1 };
        return stime;
    }

    [Fact]
    public void SearchTimeline_FlagsDstByTheChannelsTimeZone()
    {
        BaseUnit unit = new BaseUnit();
        unit.Uuid = Guid.NewGuid();
        unit.m_TimeZone = TimeZoneInfo.FindSystemTimeZoneById("America/New_York");
        m_DataCenter.AddUnit(unit);

        SearchTime stime = NewSearchTime(unit.Uuid);
        // SystemMan sets each bDST from the channel's own time zone, overwriting the client's
        // flags; the comparison is made against the time zone shown above.
        Send(NewRequest(REQ_TYPE.SEARCH_TIMELINE, stime));
        Assert.Equal(1, stime.m_tStart.bDST);
        Assert.Equal(0, stime.m_tEnd.bDST);
        Assert.Same(stime, Last(m_View.m_lstResponse).m_lstData[0]);

        // No channel has this uuid, so SystemMan has no time zone to apply and the client's flags
        // must stay exactly as sent.
        SearchTime unknown = NewSearchTime(Guid.NewGuid());
        Send(NewRequest(REQ_TYPE.SEARCH_EVENTLINE, unknown));
        Assert.Equal(0, unknown.m_tStart.bDST);
        Assert.Equal(1, unknown.m_tEnd.bDST);
    }

    [Fact]
    public void MediaOpen_SharedBySessions_AgentGoesWithItsLastToken()
    {
        Guid camUuid = Guid.NewGuid();
        RequestObj open1 = OpenMedia(camUuid, 1);
        MediaToken token1 = (MediaToken)open1.m_lstData[1];
        // Only the first open for a camera goes through the XML module and creates the single
        // MEDIA_OPEN.
        Assert.Same(open1, Last(m_Xml.m_lstRequest));
        Assert.Equal(1, MediaOpens());

        // A second session on the same camera reuses the agent. It gets its own token, with its
        // own session id and a different media id.
        MediaToken token2 = (MediaToken)OpenMedia(camUuid, 2).m_lstData[1];
        Assert.Equal(1, MediaOpens());
        Assert.Equal(2u, token2.m_nSessID);
        Assert.NotEqual(0u, token1.m_nMediaID);
        Assert.NotEqual(token1.m_nMediaID, token2.m_nMediaID);

        // Closing one token while others remain keeps the agent, so session 3 still joins it
        // without a new MEDIA_OPEN.
        Send(NewRequest(REQ_TYPE.MEDIA_CLOSE, token1));
        MediaToken token3 = (MediaToken)OpenMedia(camUuid, 3).m_lstData[1];
        Assert.Equal(1, MediaOpens());

        // Once the last token is closed the agent goes away, and the next open for the camera
        // creates a second MEDIA_OPEN.
        Send(NewRequest(REQ_TYPE.MEDIA_CLOSE, token2));
        Send(NewRequest(REQ_TYPE.MEDIA_CLOSE, token3));
        OpenMedia(camUuid, 4);
        Assert.Equal(2, MediaOpens());
    }

    [Fact]
    public void LogOut_ClosesTheSessionsMedia()
    {
        Guid camUuid = Guid.NewGuid();
        MediaToken token1 = (MediaToken)OpenMedia(camUuid, 1).m_lstData[1];
        MediaToken token2 = (MediaToken)OpenMedia(camUuid, 2).m_lstData[1];

        // LOGOUT names the session through m_nSessID. Only that session's token is closed, and the
        // logout still goes on to XML and back to VIEW.
        RequestObj logout = NewRequest(REQ_TYPE.LOGOUT);
        logout.m_nSessID = 1;
        Send(logout);
        Assert.Equal(1, Count(m_Media.m_lstRequest, REQ_TYPE.MEDIA_CLOSE, SUB_REQ_TYPE.NONE));
        Assert.Same(token1, Last(m_Media.m_lstRequest).m_lstData[0]);
        Assert.Same(logout, Last(m_Xml.m_lstRequest));
        Assert.Same(logout, Last(m_View.m_lstResponse));

        // LOGOUT_SESSION names its session in m_nParam, not m_nSessID.
        RequestObj logoutSession = NewRequest(REQ_TYPE.LOGOUT_SESSION);
        logoutSession.m_nParam = 2;
        Send(logoutSession);
        Assert.Same(token2, Last(m_Media.m_lstRequest).m_lstData[0]);
        Assert.Same(logoutSession, Last(m_Xml.m_lstRequest));
        // Both sessions are now closed, so the shared agent is gone and this open has to reach the
        // media module again.
        OpenMedia(camUuid, 3);
        Assert.Equal(2, MediaOpens());
    }

    [Fact]
    public void Objects_IntoAndOutOfTheDataCenter_DeleteAndDisconnectDropAgents()
    {
        Guid camUuid = Guid.NewGuid();
        Guid deviceUuid = Guid.NewGuid();
        BaseUnit unit = new BaseUnit();
        unit.Uuid = camUuid;
        Send(NewRequest(REQ_TYPE.ADD_OBJECT, unit));
        Assert.Same(unit, m_DataCenter.GetChannel(camUuid));
        BaseUnit updated = new BaseUnit();
        updated.Uuid = camUuid;
        updated.m_DeviceUuid = deviceUuid;
        // UPDATE_OBJECT replaces the stored channel object instead of copying fields into the old
        // one.
        Send(NewRequest(REQ_TYPE.UPDATE_OBJECT, updated));
        Assert.Same(updated, m_DataCenter.GetChannel(camUuid));

        // The agent takes its device uuid from the channel stored in the data center, which is
        // what lets DEVICE_DISCONNECT find it.
        Assert.Equal(deviceUuid, ((MediaAgent)OpenMedia(camUuid, 1).m_lstData[0]).m_DeviceUuid);
        // Disconnecting the device drops the agents on its channels, so reopening the same camera
        // and session sends a second MEDIA_OPEN.
        Send(NewRequest(REQ_TYPE.DEVICE_DISCONNECT, deviceUuid));
        OpenMedia(camUuid, 1);
        Assert.Equal(2, MediaOpens());

        RequestObj delete = NewRequest(REQ_TYPE.DELETE_OBJECT, camUuid);
        // The CAMERA_DELETE sub-command removes the channel from the data center and drops its
        // agent; after that, count 3 needs a fresh open.
        delete.m_nSubCommand = SUB_REQ_TYPE.CAMERA_DELETE;
        Send(delete);
        Assert.Null(m_DataCenter.GetChannel(camUuid));
        Assert.Same(delete, Last(m_View.m_lstResponse));
        OpenMedia(camUuid, 1);
        Assert.Equal(3, MediaOpens());

        // CAMERA_DISCONNECT drops agents by camera uuid, even though the channel was already
        // deleted, which gives count 4.
        Send(NewRequest(REQ_TYPE.CAMERA_DISCONNECT, camUuid));
        OpenMedia(camUuid, 1);
        Assert.Equal(4, MediaOpens());
    }

    [Fact]
    public void PtzStart_PositionsReachView_UntilPtzStop()
    {
        try
        {
            // The service is started because the position replies are awaited asynchronously, up
            // to five seconds, after PTZ_START is handled.
            m_SystemMan.StartService();
            Guid camUuid = Guid.NewGuid();
            RequestObj start = NewRequest(REQ_TYPE.PTZ_CONTROL, camUuid);
            start.m_nSubCommand = SUB_REQ_TYPE.PTZ_START;
            Send(start);
            Assert.Same(start, Last(m_Xml.m_lstRequest));
            Assert.True(SpinWait.SpinUntil(() =>
            {
                return Count(m_View.m_lstResponse, REQ_TYPE.PTZ_CONTROL, SUB_REQ_TYPE.PTZ_GET_ABSOLUTE) > 0;
            }, 5000));

            RequestObj stop = NewRequest(REQ_TYPE.PTZ_CONTROL, camUuid);
            stop.m_nSubCommand = SUB_REQ_TYPE.PTZ_STOP;
            Send(stop);
            // The first sleep lets any poll already under way finish. The count taken then must
            // not grow over the next 1.5 seconds, which shows that polling has stopped.
            Thread.Sleep(300);
            int nAsked = Count(m_Xml.m_lstRequest, REQ_TYPE.PTZ_CONTROL, SUB_REQ_TYPE.PTZ_GET_ABSOLUTE);
            Thread.Sleep(1500);
            Assert.Equal(nAsked, Count(m_Xml.m_lstRequest, REQ_TYPE.PTZ_CONTROL, SUB_REQ_TYPE.PTZ_GET_ABSOLUTE));
        }
        finally
        {
            m_SystemMan.StopService();
        }
    }

    [Fact]
    public void TalkAction_StartsAndStopsTheCapture()
    {
        // Reads SystemMan's private capture list by reflection, because no public member exposes
        // it.
        List<AudioCapture> lstCapture = (List<AudioCapture>)typeof(SystemMan)
            .GetField("m_lstAudioCapture", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_SystemMan);
        Guid camUuid = Guid.NewGuid();
        RequestObj start = NewRequest(REQ_TYPE.TALK_ACTION, camUuid);
        // m_nParam set to 1 starts talking. The stop request below leaves m_nParam unset.
        start.m_nParam = 1;
        Assert.Equal(0, Send(start));
        RequestObj talk = Last(m_Media.m_lstRequest);
        Assert.Equal(REQ_TYPE.MEDIA_TALK, talk.m_nCommand);
        // Starting talk sends MEDIA_TALK with the INIT parameter to the media module and adds
        // exactly one running capture.
        Assert.Equal((int)MEDIA_TALK_TYPE.INIT, talk.m_nParam);
        AudioCapture capture = Assert.Single(lstCapture);
        Assert.True(capture.m_bRunning);
        Assert.Same(start, Last(m_View.m_lstResponse));

        RequestObj stop = NewRequest(REQ_TYPE.TALK_ACTION, camUuid);
        Assert.Equal(0, Send(stop));
        // Stopping removes the capture from the list and stops it, and the request is still
        // answered to VIEW.
        Assert.Empty(lstCapture);
        Assert.False(capture.m_bRunning);
        Assert.Same(stop, Last(m_View.m_lstResponse));
    }

    [Fact]
    public void UpdateLicense_RefusedAndNotForwarded()
    {
        // SERVICE_START is sent first, so the XML list is not empty, and its last entry shows the
        // licence update was not forwarded.
        Send(NewRequest(REQ_TYPE.SERVICE_START));
        Assert.Equal(-1, Send(NewRequest(REQ_TYPE.UPDATE_LICENSE, "licence")));
        Assert.Equal(REQ_TYPE.SERVICE_START, Last(m_Xml.m_lstRequest).m_nCommand);
    }

    [Fact]
    public void HeartBeat_AnsweredBySystemMan()
    {
        RequestObj beat = NewRequest(REQ_TYPE.HEART_BEAT);
        Assert.Equal(0, Send(beat));
        Assert.Same(beat, Last(m_View.m_lstResponse));
        // A heartbeat is answered by SystemMan itself; nothing is forwarded to XML.
        Assert.Empty(m_Xml.m_lstRequest);
    }

    [Fact]
    public void UnknownCommand_AndSearchAnswerWithNobodyWaiting_GiveZero()
    {
        Assert.Equal(0, Send(NewRequest(REQ_TYPE.DDNS_REGISTER)));
        Assert.Empty(m_Xml.m_lstRequest);
        Assert.Empty(m_Media.m_lstRequest);
        // A search answer arriving with no matching request waiting is ignored and returns zero,
        // not an error.
        Assert.Equal(0, m_SystemMan.OnResponse(NewRequest(REQ_TYPE.SEARCH_TIMELINE)));
    }

    [Fact]
    public void MediaServerConfig_NewPortRestartsTheWebServer()
    {
        RequestObj config = NewRequest(REQ_TYPE.MEDIA_SERVER_CONFIG);
        config.m_nParam = 8080;
        int nRestart = RestartCount();
        Send(config);
        // The new port is stored in the data center and the web server restart counter goes up by
        // one.
        Assert.Equal(8080, m_DataCenter.m_nHttpPort);
        Assert.Equal(nRestart + 1, RestartCount());
        Assert.Same(config, Last(m_View.m_lstResponse));

        // Sending the same port again leaves the counter unchanged, so a restart happens only when
        // the port changes.
        Send(config);
        Assert.Equal(nRestart + 1, RestartCount());
    }

    private static int RestartCount()
    {
        lock (CommUtil.m_dicRestartCount)
        {
            int nCount;
            // TryGetValue leaves nCount at zero when the web server has never been restarted.
            CommUtil.m_dicRestartCount.TryGetValue("MGWebServer", out nCount);
            return nCount;
        }
    }

    [Fact]
    public void MediaAgentCenter_Rules()
    {
        MediaAgentCenter center = new MediaAgentCenter();
        Guid camUuid = Guid.NewGuid();
        MediaAgent agent = new MediaAgent { m_nAgentMID = 1, m_CamUuid = camUuid };
        agent.m_lstToken.Add(new MediaToken { m_nMediaID = 7, m_nSessID = 3 });
        center.Add(agent);
        // A second agent with an existing m_nAgentMID is not added; the first agent stays, and the
        // uuid lookup still finds one agent.
        center.Add(new MediaAgent { m_nAgentMID = 1, m_CamUuid = camUuid });
        Assert.Same(agent, center.GetMediaAgent(1u));
        Assert.Single(center.GetMediaAgentCamUuid(camUuid));
        Assert.Same(agent, center.GetMediaAgentTokenMid(7));
        // Stream lookup also matches on the session of the agent's tokens: session 3 finds the
        // agent and session 4 gives null.
        Assert.Same(agent, center.GetMediaAgent(camUuid, 0, STREAM_TYPE.LIVE, MEDIA_PROTOCOL_TYPE.RTSP, 3));
        Assert.Null(center.GetMediaAgent(camUuid, 0, STREAM_TYPE.LIVE, MEDIA_PROTOCOL_TYPE.RTSP, 4));

        center.Del(1);
        // After Del, a camera that had agents gives an empty list, while a camera never seen gives
        // null.
        Assert.Empty(center.GetMediaAgentCamUuid(camUuid));
        Assert.Null(center.GetMediaAgentCamUuid(Guid.NewGuid()));
    }
}
