using BelbeNia;
using System;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl {
  /// <summary>
  /// Access to parfocality and parcentrality values of Pollux.
  /// </summary>
  public class MTBParfocalParcentralValuesPollux : MTBParfocalParcentralValues {
    /// <summary>
    /// Creates a new instance.
    /// </summary>
    /// <param name="microscopeManager">Owner component.</param>
    public MTBParfocalParcentralValuesPollux(MTBCtrlMicroscopeManager microscopeManager) : base(microscopeManager) {
    }

    /// <summary>
    /// Watches value-change messages from the manager's own node and keeps the cached values and
    /// events in sync with the hardware.
    /// </summary>
    public void AnalyseMessage(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short cmdSubNr, short PID, object message) {
      // read value from incoming speed message of the stage axis.
      byte[] bData = null;
      // A DBNull payload is treated the same as an empty one and is ignored.
      if (message != System.DBNull.Value) {
        bData = (byte[])message;
      }
      if (bData == null || bData.Length == 0) {
        return;
      }

      // Skip if the source is another control node than main node.
      // Analyze also the speed of other nodes, but do not apply the mapping, but forward the messages
      if (msgType == CZCom_MessageType.CZCom_MessageType_CAN29 && sourceAddr == ((MTBCtrlCanPortDevice)m_OwnerMicroscopeManager.Device).CanNodeAddress) {
        // Only command numbers 0x15 and 0xA0 from the manager's node get past this point.
        switch (cmdNr) {
          case 0x15: // 21
          case 0xA0: // 160
            break;

          default:
            return;
        }
      }
      else {
        return;
      }

      // Function class: speed (= 7), SubClass IOCtrl (= 4), SubNr value change = 0x15 (= 21) 
      //
      // Coldstart of focus: all values zero
      //01,07,04,2D,54,15,10,00,00,00,18,00,00,00,0F,0F,00,10,00,00,...
      //
      // Coldstart of focus (with software):
      //01,07,04,2D,54,15,00,00,00,70,53,BC,FF,91,61,08,00,00,00,00,...  X = FFBC5370, Y = 08619163
      //
      // Values for 40x object:
      // focus:   01,07,04,2D,54,15,70,00,00,80,00,00,00,FA,FF,00,00,F1,FF,00,00,...
      // X:       01,07,04,2D,54,15,90,00,00,70,E6,FF,07,F4,01,00,00,FA,01,00,...     X = 07FFE670, Y = 1f4
      // Y:       01,07,04,2D,54,15,A0,00,00,20,CF,04,F8,53,FF,00,00,82,FF,00,...     X = F8FECF20, Y = FF5382
      //                  260x               170x               260y               170y


      if (cmdClass == 7 && cmdSubNr == 0x04 && cmdNr == 0x15) {
        // check affected control node
        object[] vals = MTBTool.ConvertCan29Data(bData, new Type[] { typeof(ushort), typeof(byte), typeof(byte) });
        ushort nodePID = (ushort)vals[0];
        byte Offset = (byte)vals[1];

        // Descriptor 0x1000 holds seven slots per value: parfocality at 0x70-0x76, X at 0x90-0x96
        // and Y at 0xA0-0xA6. For example, offset 0x92 is X for position 3.
        if (nodePID == 0x1000) {
          if ((Offset >= 0x70) && (Offset <= 0x76)) { //parfocality
            int z = MTBTool.ConvertCan29Long(bData, 4);
            int[] positions = new int[] { Offset - 0x70 + 1 };
            // The event is raised before the cached value is updated, so handlers still see the
            // old cached value.
            OnParfocalValueChangedEvent(positions, z);
            m_Values[new ValuesKey(positions)][0] = z;
          }
          else if ((Offset >= 0x90) && (Offset <= 0x96)) { //parcentrality X
            int x = MTBTool.ConvertCan29Long(bData, 4);
            int[] positions = new int[] { Offset - 0x90 + 1 };
            OnParcentralXValueChangedEvent(positions, x);
            m_Values[new ValuesKey(positions)][1] = x;
          }
          else if ((Offset >= 0xA0) && (Offset <= 0xA6)) { //parcentrality Y
            int y = MTBTool.ConvertCan29Long(bData, 4);
            int[] positions = new int[] { Offset - 0xA0 + 1 };
            OnParcentralYValueChangedEvent(positions, y);
            m_Values[new ValuesKey(positions)][2] = y;
          }
        }
      }
    }

    /// <summary>
    /// Get values from hardware.
    /// </summary>
    /// <param name="componentPositions">Positions of components.</param>
    /// <param name="values">Read values.</param>
    protected override bool ReadValues(int[] componentPositions, out int[] values) {
      // Positions are 1-based, so position 1 reads offsets 0x70, 0x90 and 0xA0. Each value is a
      // separate read.
      int z = (int)((MTBCtrlCan29Device)m_OwnerMicroscopeManager.Device).ReadDescriptor(true, (short)(0x1000), (byte)((ushort)(byte)(0x70 + componentPositions[0] - 1)), typeof(int));
      int x = (int)((MTBCtrlCan29Device)m_OwnerMicroscopeManager.Device).ReadDescriptor(true, (short)(0x1000), (byte)((ushort)(byte)(0x90 + componentPositions[0] - 1)), typeof(int));
      int y = (int)((MTBCtrlCan29Device)m_OwnerMicroscopeManager.Device).ReadDescriptor(true, (short)(0x1000), (byte)((ushort)(byte)(0xA0 + componentPositions[0] - 1)), typeof(int));
      values = new int[] { z, x, y };
      return true;
    }

    /// <summary>
    /// Set values to hardware.
    /// </summary>
    /// <param name="componentPositions">Positions of components.</param>
    /// <param name="values">Values to set.</param>
    protected override bool SetValuesCmd(int[] componentPositions, int[] values) {
      ((MTBCtrlCan29Device)m_OwnerMicroscopeManager.Device).BeginWriteSession("MTBServer");
      ((MTBCtrlCan29Device)m_OwnerMicroscopeManager.Device).WriteDescriptor("MTBServer", true, 0x1000, (ushort)(byte)(0x70 + componentPositions[0] - 1), values[0]);
      ((MTBCtrlCan29Device)m_OwnerMicroscopeManager.Device).WriteDescriptor("MTBServer", true, 0x1000, (ushort)(byte)(0x90 + componentPositions[0] - 1), values[1]);
      ((MTBCtrlCan29Device)m_OwnerMicroscopeManager.Device).WriteDescriptor("MTBServer", true, 0x1000, (ushort)(byte)(0xA0 + componentPositions[0] - 1), values[2]);
      ((MTBCtrlCan29Device)m_OwnerMicroscopeManager.Device).EndWriteSession("MTBServer");
      // Always reports success; the write results are not checked.
      return true;
    }
  }
}
