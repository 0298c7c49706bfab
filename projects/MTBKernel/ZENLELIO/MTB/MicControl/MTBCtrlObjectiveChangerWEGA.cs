/*
 * Points the REO objective changer at the objective class and ECOXYCHANGER_PDR command. It also
 * sets status bit 6 and the objective monitoring byte.
 */
using log4net;
using ZENLELIO.MTB.Api;
using BelbeNia;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBCtrlObjectiveChangerWEGA : MTBCtrlObjectiveChangerREO
    {
        public MTBCtrlObjectiveChangerWEGA(MTBCtrlDevice device) : base(device)
        {
            m_BaseREOComponent.SetCmdNumbers((short)MTBCtrlMsgClass.OBJECTIVE, (short)MTBCtrlCmdNr.ECOXYCHANGER_PDR);
            m_BaseREOComponent.StatusBitNr = 6;
            this.m_BaseREOComponent.MonitoringByte = (byte)CanServoMsgIDPos.OBJECTIVEPDR;
        }

    }
}
