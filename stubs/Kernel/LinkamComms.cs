// Stand-in for LinkamCommsDll.Comms, the Linkam controller library (028, MTBCtrlDeviceLinkam).
// No real controller is reachable here: OpenComms opens only the simulated controller (port type 2
// after SetSimulationMode). It keeps the values the device writes (temperature limit and rate,
// vacuum limit, motor limits and speeds); the heater temperature ramps to the limit at the set rate
// while heating, and started motors stand at their limit.
using System;
using System.Collections.Generic;

namespace LinkamCommsDll
{
    public class Comms
    {
        private const ulong ControllerConfig = (1UL << 0) | (1UL << 10) | (1UL << 14) | (1UL << 15);
        private const ulong StageConfig = (1UL << 0) | (1UL << 26) | (1UL << 27) | (1UL << 48) | (1UL << 49) | (1UL << 50);
        private readonly Dictionary<uint, float> m_Values = new Dictionary<uint, float> { { 0, 25f }, { 1, 10f }, { 2, 25f }, { 12, 1000f }, { 13, 1000f } };
        private bool m_Simulated;
        private bool m_Open;
        private bool m_Heating;
        private bool m_Vacuum;
        private DateTime m_LastUpdate = DateTime.Now;

        public event EventHandler ControllerConnected;
        public event EventHandler ControllerDisconnected;

        public bool SetSimulationMode(uint simulationType)
        {
            m_Simulated = true;
            return true;
        }

        public uint OpenComms(bool open, uint portType, uint portNumber)
        {
            if (open && !(m_Simulated && portType == 2))
            {
                return 0;
            }
            m_Open = open;
            EventHandler handler = open ? ControllerConnected : ControllerDisconnected;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
            return 1;
        }

        public ulong GetControllerConfig() { return m_Open ? ControllerConfig : 0; }
        public ulong GetStageConfig() { return m_Open ? StageConfig : 0; }
        public string GetControllerName() { return m_Open ? "T95 (simulated)" : string.Empty; }
        public string GetControllerSerial() { return m_Open ? "0" : string.Empty; }
        public string GetControllerFirmwareVersion() { return m_Open ? "1.0" : string.Empty; }
        public string GetControllerError() { return m_Open ? string.Empty : "no controller"; }
        public string GetStageName() { return "Simulated stage"; }

        public float GetMinValue(uint id) { return id == 2 ? -196f : id == 1 ? 0.1f : 0f; }
        public float GetMaxValue(uint id) { return id == 2 ? 420f : id == 1 ? 150f : 1000f; }

        public float GetValue(uint id)
        {
            Update();
            float value;
            return m_Values.TryGetValue(id, out value) ? value : 0f;
        }

        public bool SetValue(uint id, float value)
        {
            Update();
            m_Values[id] = value;
            return m_Open;
        }

        public ulong GetStatus()
        {
            Update();
            ulong status = (1UL << 43) | (1UL << 46);
            if (m_Heating)
            {
                status |= 1UL << 2;
                if (GetValue(0) == GetValue(2))
                {
                    status |= 1UL << 1;
                }
            }
            return m_Vacuum ? status | (1UL << 5) | (1UL << 6) : status;
        }

        public bool StartHeating(bool start)
        {
            Update();
            m_Heating = start;
            return m_Open;
        }

        public bool StartVacuum(bool start)
        {
            m_Vacuum = start;
            m_Values[12] = start ? GetValue(13) : 1000f;
            return m_Open;
        }

        public bool StartMotors(bool start, uint axis)
        {
            if (start)
            {
                m_Values[axis == 0 ? 16u : 19u] = GetValue(axis == 0 ? 18u : 21u);
            }
            return m_Open;
        }

        public bool SetLnpMode(bool automatic) { return m_Open; }
        public bool SaveSampleCals() { return m_Open; }
        public bool ApplySampleCals(bool apply) { return m_Open; }

        private void Update()
        {
            DateTime now = DateTime.Now;
            if (m_Heating)
            {
                float step = (float)((now - m_LastUpdate).TotalMinutes * m_Values[1]);
                float temperature = m_Values[0];
                float limit = m_Values[2];
                m_Values[0] = Math.Abs(limit - temperature) <= step ? limit : temperature + Math.Sign(limit - temperature) * step;
            }
            m_LastUpdate = now;
        }
    }
}
