// Stand-in for the maker's DataCenterLib, the host's data center, which can't be had: the units
// and settings kept in memory.
using System;
using System.Collections.Generic;

namespace DataCenterLib
{
    public class BaseUnit
    {
        public Guid Uuid;
        public Guid m_DeviceUuid;
        public TimeZoneInfo m_TimeZone = TimeZoneInfo.Local;
    }

    public class MGDataCenter
    {
        private Dictionary<Guid, BaseUnit> m_dicUnit = new Dictionary<Guid, BaseUnit>();
        // The web server's HTTP port setting.
        public int m_nHttpPort = 80;

        public void AddUnit(BaseUnit unit)
        {
            lock (m_dicUnit)
            {
                m_dicUnit[unit.Uuid] = unit;
            }
        }

        public void DelUnit(Guid uuid)
        {
            lock (m_dicUnit)
            {
                m_dicUnit.Remove(uuid);
            }
        }

        public BaseUnit GetChannel(Guid uuid)
        {
            lock (m_dicUnit)
            {
                BaseUnit unit;
                m_dicUnit.TryGetValue(uuid, out unit);
                return unit;
            }
        }
    }
}
