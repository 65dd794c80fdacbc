using System;
using System.Collections.Generic;

using DataCenterLib;
using CommonLib;
using CommonLib.IManager;
using DllSystemMan;

/// <summary>
/// The host's part: makes the modules, hands every module's inputs to their peers, starts them,
/// waits for a line on standard input, then stops them
/// </summary>
public static class Program
{
    public static int Main()
    {
        SystemMan systemMan = new SystemMan(new MGDataCenter());
        List<BaseMan> lstMan = new List<BaseMan>();
        lstMan.Add(systemMan);
        lstMan.Add(new StandInMan(MAN_TYPE.XML));
        lstMan.Add(new StandInMan(MAN_TYPE.EVENT));
        lstMan.Add(new StandInMan(MAN_TYPE.VIEW));
        lstMan.Add(new StandInMan(MAN_TYPE.MEDIA));
        JoinInputs(lstMan);

        foreach (BaseMan man in lstMan)
        {
            man.StartService();
        }
        Console.WriteLine("MG service running; press Enter to stop");
        // ReadLine returns null when standard input is closed, so the service then stops at once
        // instead of waiting.
        Console.ReadLine();

        foreach (BaseMan man in lstMan)
        {
            man.StopService();
        }
        systemMan.Release();
        Console.WriteLine("MG service stopped");
        return 0;
    }

    /// <summary>
    /// For every input a module offers, each module whose m_nManType equals the input's PeerManType
    /// accepts it. An input with no matching module goes to none, and two modules of one type would
    /// both get it. Each StandInMan names SYSTEM as its peer, so only a SYSTEM module takes those
    /// four inputs.
    /// </summary>
    public static void JoinInputs(List<BaseMan> lstMan)
    {
        foreach (BaseMan man in lstMan)
        {
            foreach (IManInput Input in man.GetInput())
            {
                foreach (BaseMan peer in lstMan)
                {
                    if (peer.m_nManType == Input.PeerManType)
                    {
                        peer.AcceptInput(Input);
                    }
                }
            }
        }
    }
}
