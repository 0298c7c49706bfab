/*
 * Drives a multi-channel AOTF in which each laser line must be routed through one of a limited set
 * of output channels, and keeps that line-to-channel routing consistent. InitFromXML builds the
 * laser lines from a template node and the channels from FilterChannel nodes. Init then works out
 * which lines each channel may carry from their frequencies. FinishInitialization precomputes a
 * table that says, for every on/off combination of lines, whether a routing exists. SwitchLineOn
 * and SelectLines use that table and a recursive search over a channel-by-line boolean matrix to
 * attach channels to lines, and hardware changes run under a lock object taken from the device
 * controller.
 */
using System;
using System.Reflection;
using System.Globalization;
using System.Xml;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Summary description for MTBCtrlMultiChannelAOTF.
	/// </summary>
	internal class MTBCtrlMultiChannelAOTF : MTBCtrlComponent, IMTBMultiChannelAOTF
	{
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		#region Constructors

		/// <summary>
		/// Consructor for the class
		/// </summary>
		/// <param name="device">device the component belongs to</param>
		public MTBCtrlMultiChannelAOTF(MTBCtrlDevice device)
			: base(device)
		{
			// The fields stay empty until InitFromXML, Init and FinishInitialization run in that
			// order. Most members below dereference m_LaserLines or m_Channels without a null
			// check, so they need at least InitFromXML to have run first.
			m_IsCan29 = false;
			m_UseMonitoringThreads = false;
			m_LaserLines = null;
			m_Channels = null;
			m_Functions = MTBAOTFFunctions.None;
			m_CanSwitchOnLines = null;
			m_SyncObject = null;
		}

		#endregion

        /// <summary>
        /// Pushes the current CanSwitchOnLine answer to every line, so each line's own switch-on
        /// flag matches the channels now in use. It is called after each change of allocation.
        /// </summary>
        public void UpdateCanSwitchOn()
        {
            for (int i = 0; i < m_LaserLines.Length; ++i)
            {
                m_LaserLines[i].UpdateCanSwitchOn(CanSwitchOnLine(m_LaserLines[i]));
            }
        }

        /// <summary>
        /// Picks a channel for the line in two passes. The first pass looks for an available,
        /// allowed channel with no line attached. The second looks for an available, allowed
        /// channel whose line is switched off, so that channel can be taken over. It returns null
        /// if every allowed channel is held by a switched-on line. The second pass can read
        /// AOTFLaserLine without a null check, because the first pass would already have returned
        /// any available allowed channel that had no line.
        /// </summary>
        private MTBCtrlAOTFChannelMDS FindFreeChannelForLine(MTBCtrlLaserLineMDS LaserLine)
        {
            int i;

            for (i = 0; i < m_Channels.Length; i++)
            {
                if (m_Channels[i].IsAvailable)
                {
                    if (m_Channels[i].AllowedLines[LaserLine.AOTFLaserLineId] == MTBOnOff.On)
                    {
                        if (m_Channels[i].AOTFLaserLine == null)
                        {
                            return m_Channels[i];
                        }
                    }
                }
            }

            for (i = 0; i < m_Channels.Length; i++)
            {
                if (m_Channels[i].IsAvailable)
                {
                    if (m_Channels[i].AllowedLines[LaserLine.AOTFLaserLineId] == MTBOnOff.On)
                    {
                        if (m_Channels[i].AOTFLaserLine.OnOff == MTBOnOff.Off)
                        {
                            return m_Channels[i];
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Tries the cheap path first: a free or idle channel is taken directly. Otherwise it asks
        /// for a full reallocation covering every line that is on plus this one, and reshuffles the
        /// channels to match. False means no routing exists for that combination.
        /// </summary>
        public bool SwitchLineOn(MTBCtrlLaserLineMDS LaserLine)
        {
            MTBCtrlAOTFChannelMDS channel = FindFreeChannelForLine(LaserLine);

            if(channel != null)
            {
                MTBCtrlLaserLineMDS other = channel.AOTFLaserLine;
                if (other != null)
                {
                    // The previous owner is off, so it only loses the channel. It is detached
                    // before the new line takes the channel, so that a channel never belongs to
                    // two lines.
                    other.ReleaseAOTFChannel(false);
                }
                bool ret = LaserLine.SetAOTFChannel(channel, true);
                UpdateCanSwitchOn();
                return ret;
            }

            MTBOnOff[] lineSwitchingStates = new MTBOnOff[m_LaserLines.Length];
            for (int i = 0; i < m_LaserLines.Length; i++)
            {
                lineSwitchingStates[i] = m_LaserLines[i].OnOff;
            }
            lineSwitchingStates[LaserLine.AOTFLaserLineId] = MTBOnOff.On;
            MTBCtrlAOTFChannelMDS[] channelSelection = SelectChannelsForLineSwitchingStates(lineSwitchingStates);
            if (channelSelection == null)
            {
                return false;
            }

            bool retval = ResortChannelsForLine(LaserLine, channelSelection);
            UpdateCanSwitchOn();
            return retval;
        }

        /// <summary>
        /// Applies a full allocation in three passes whose order matters. First it detaches
        /// channels from lines that will lose them. Next it attaches each selected channel to its
        /// line. Last it switches off any available channel that is still on but has no line, or
        /// has a line it was not selected for.
        /// </summary>
        private bool ResortChannelsForLine(MTBCtrlLaserLineMDS LaserLine, MTBCtrlAOTFChannelMDS[] channelSelection)
        {
            // The requested line must have received a channel; otherwise nothing is changed and
            // false is returned.
            if (channelSelection[LaserLine.AOTFLaserLineId] == null)
            {
                if (log.IsErrorEnabled)
                {
                    log.Error("ResortChannelsForLine: no channel for line");
                }
                return false;
            }

            // Release a channel from the lines, which are not allocated anymore.
            for (int iLine = 0; iLine < m_LaserLines.Length; iLine++)
            {
                if (channelSelection[iLine] != null)
                {
                    MTBCtrlLaserLineMDS other = channelSelection[iLine].AOTFLaserLine;
                    if (other != null)
                    {
                        // A line that keeps its own channel is left alone; only lines whose
                        // channel goes to another line are released.
                        if (other != m_LaserLines[iLine])
                        {
                            other.ReleaseAOTFChannel(false);
                        }
                    }
                }
            }

            // everybody should have their channel allocated
            for (int iLine = 0; iLine < m_LaserLines.Length; iLine++)
            {
                // Lines that already hold their selected channel are skipped, so unchanged routes
                // are not reattached.
                if (channelSelection[iLine] != null && m_LaserLines[iLine].AOTFChannel != channelSelection[iLine])
                {
                    m_LaserLines[iLine].SetAOTFChannel(channelSelection[iLine], true);
                }
            }

            // check if unselected lines are switched on
            for (int iChannel = 0; iChannel < m_Channels.Length; iChannel++)
            {
                MTBCtrlAOTFChannelMDS channel = m_Channels[iChannel];
                // This is a sweep for leftovers. The first two passes only move channels between
                // lines, so a channel whose line lost it, or that never had a line, may still be
                // switched on.
                if (channel.IsAvailable && channel.OnOff != MTBOnOff.Off)
                {
                    MTBCtrlLaserLineMDS line = channel.AOTFLaserLine;
                    if (line == null)
                    {
                        log.Warn("ResortChannelsForLine: channel without laser line is still switched on");
                        channel.SetOnOff(MTBOnOff.Off);
                    }
                    else if (line != null && channelSelection[line.AOTFLaserLineId] != channel)
                    {
                        log.Warn("ResortChannelsForLine: unselected line still switched on");
                        channel.SetOnOff(MTBOnOff.Off);
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Turns the desired line states into a per-line channel array, with null for lines that
        /// are Off. It returns null for null or wrong-length input, when no line is On, or when no
        /// routing exists, so the result alone does not tell these cases apart.
        /// </summary>
        private MTBCtrlAOTFChannelMDS[] SelectChannelsForLineSwitchingStates(MTBOnOff[] lineSwitchingStates)
		{
            // check if lineSwitchingStates are ok
			if (lineSwitchingStates == null || lineSwitchingStates.Length != m_LaserLines.Length)
			{
				return null;
			}

            // check how many lines are switched on
            int requestedLineCount = 0;
            int iLine;
            for (iLine = 0; iLine < lineSwitchingStates.Length; iLine++)
			{
                if (lineSwitchingStates[iLine] == MTBOnOff.On)
				{
                    requestedLineCount++;
				}
			}

            // if no lines are switched on, there is no channel allocation needed
            if (requestedLineCount == 0)
            {
                return null;
            }

            // check, if the number of available channels is enough to switch all requested lines in action
            int availableChannelCount = 0;
            int iChannel;
			// Only available channels count toward the limit. Unavailable ones are skipped here
			// and when the matrix is built.
			for (iChannel = 0; iChannel < m_Channels.Length; iChannel++)
			{
				if(m_Channels[iChannel].IsAvailable)
				{
					availableChannelCount++;
				}
			}

            // try to find a working allocation by searching all allocations recursively
            bool[,] selectionMatrix = GetChannelAllocationMatrix(availableChannelCount, requestedLineCount, lineSwitchingStates);
            if (selectionMatrix == null)
            {
                return null;
            }

            // create results array
            MTBCtrlAOTFChannelMDS[] channelSelection = new MTBCtrlAOTFChannelMDS[m_LaserLines.Length];
            int indexSelectionMatrix = 0;
            for (iLine = 0; iLine < m_LaserLines.Length; iLine++)
            {
                channelSelection[iLine] = null;

                if (lineSwitchingStates[iLine] == MTBOnOff.On)
                {
                    int indexSelectionMatrixSub = 0;
                    for (iChannel = 0; iChannel < m_Channels.Length; iChannel++)
                    {
                        if (m_Channels[iChannel].IsAvailable)
                        {
                            if (selectionMatrix[indexSelectionMatrixSub, indexSelectionMatrix])
                            {
                                channelSelection[iLine] = m_Channels[iChannel];
                                break;
                            }
                            indexSelectionMatrixSub++;
                        }
                    }
                    indexSelectionMatrix++;
                }
            }
            return channelSelection;
        }

        /// <summary>
        /// Builds the compact channel-by-line matrix of allowed routes, with true where an
        /// available channel may carry an On line, and solves it with ReduceMatrix. It returns null
        /// early when there are more On lines than available channels, or when an On line has no
        /// allowed channel at all, because no one-to-one routing can exist then.
        /// </summary>
        private bool[,] GetChannelAllocationMatrix(int availableChannelCount, int requestedLineCount, MTBOnOff[] lineSwitchingStates)
        {
            if (requestedLineCount > availableChannelCount)
            {
                return null;
            }

            // allocate matrix
            bool[,] selectionMatrix = new bool[availableChannelCount, requestedLineCount];

            // initialize matrix based on given switching states
            int indexSelectionMatrix = 0;
            for (int iLine = 0; iLine < m_LaserLines.Length; iLine++)
            {
                if (lineSwitchingStates[iLine] == MTBOnOff.On)
                {
                    int indexSelectionMatrixSub = 0;
                    // Counts the allowed channels for this line, so that an impossible line aborts
                    // before the recursive search starts.
                    int lineSelectionSum = 0;

                    for (int iChannel = 0; iChannel < m_Channels.Length; iChannel++)
                    {
                        if (m_Channels[iChannel].IsAvailable)
                        {
                            if (m_Channels[iChannel].AllowedLines[iLine] == MTBOnOff.On)
                            {
                                selectionMatrix[indexSelectionMatrixSub, indexSelectionMatrix] = true;
                                lineSelectionSum++;
                            }
                            else
                            {
                                selectionMatrix[indexSelectionMatrixSub, indexSelectionMatrix] = false;
                            }
                            indexSelectionMatrixSub++;
                        }
                    }

                    // no channel found for requested line -> abort
                    if (lineSelectionSum == 0)
                    {
                        return null;
                    }

                    indexSelectionMatrix++;
                }
            }

            // try to reduce the matrix, start with the lines having the least possible channels allocated.
            // in subsequences we try to allocate a change to the next line at the first valid channel
            return ReduceMatrix(selectionMatrix);
        }

        /// <summary>
        /// Backtracking search for a one-to-one routing. For the first line (column 0), each
        /// allowed channel is tried in turn; that channel's row and the column are removed, and the
        /// rest is solved recursively. The result has exactly one true per column and at most one
        /// per row; null means no routing. Example: c0 allows l0 and l1, c1 allows only l0, giving
        /// rows {T,T},{T,F}. Trying c0 for l0 leaves {F}, which fails. Trying c1 leaves {T}, so c1
        /// carries l0 and c0 carries l1.
        /// </summary>
        private bool[,] ReduceMatrix(bool[,] selectionMatrix)
        {
            int lineCount = selectionMatrix.GetLength(1);
            bool[,] subSelectionMatrix = null;
            // A single line needs no submatrix. The caller guarantees at least as many rows as
            // columns, so the submatrix size never goes negative.
            if (lineCount > 1)
            {
                subSelectionMatrix = new bool[selectionMatrix.GetLength(0)-1, selectionMatrix.GetLength(1)-1];
            }
            for (int iChannelSelection = 0; iChannelSelection < selectionMatrix.GetLength(0); iChannelSelection++)
            {
                // A false cell means this channel may not carry the first line, so it is not
                // tried.
                if (selectionMatrix[iChannelSelection, 0])
                {
                    if (lineCount == 1)
                    {
                        bool[,] retval = new bool[selectionMatrix.GetLength(0), 1];
                        retval[iChannelSelection, 0] = true;
                        return retval;
                    }
                    // The submatrix is reused for each candidate channel. FillSubMatrix overwrites
                    // every cell and the recursive call returns a new array, so earlier tries
                    // leave nothing behind.
                    FillSubMatrix(selectionMatrix, subSelectionMatrix, iChannelSelection, 0);
                    bool[,] subRetval = ReduceMatrix(subSelectionMatrix);
                    if (subRetval != null)
                    {
                        bool[,] retval = new bool[selectionMatrix.GetLength(0), selectionMatrix.GetLength(1)];
                        FillMainMatrix(retval, subRetval, iChannelSelection, 0);
                        return retval;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Copies mainMatrix into subMatrix minus one row and one column, shifting the later rows
        /// and columns down by one. subMatrix must be exactly one smaller than mainMatrix in each
        /// dimension.
        /// </summary>
        private void FillSubMatrix(bool[,] mainMatrix, bool[,] subMatrix, int Index1ToEliminate, int Index2ToEliminate)
        {
            int iSubMatrixIndex1 = 0;
            for (int iMainMatrixIndex1 = 0; iMainMatrixIndex1 < mainMatrix.GetLength(0); iMainMatrixIndex1++)
            {
                if (iMainMatrixIndex1 != Index1ToEliminate)
                {
                    int iSubMatrixIndex2 = 0;
                    for (int iMainMatrixIndex2 = 0; iMainMatrixIndex2 < mainMatrix.GetLength(1); iMainMatrixIndex2++)
                    {
                        if (iMainMatrixIndex2 != Index2ToEliminate)
                        {
                            subMatrix[iSubMatrixIndex1, iSubMatrixIndex2] = mainMatrix[iMainMatrixIndex1, iMainMatrixIndex2];
                            iSubMatrixIndex2++;
                        }
                    }
                    iSubMatrixIndex1++;
                }
            }
        }

        /// <summary>
        /// Inverse of FillSubMatrix. It spreads the solved submatrix back to full size, leaves the
        /// removed row and column false, and marks their crossing true. The chosen channel thus
        /// carries the removed line and nothing else.
        /// </summary>
        private void FillMainMatrix(bool[,] mainMatrix, bool[,] subMatrix, int Index1Reduced, int Index2Reduced)
        {
            int iSubMatrixIndex1 = 0;
            for (int iMainMatrixIndex1 = 0; iMainMatrixIndex1 < mainMatrix.GetLength(0); iMainMatrixIndex1++)
            {
                if (iMainMatrixIndex1 == Index1Reduced)
                {
                    for (int iMainMatrixIndex2 = 0; iMainMatrixIndex2 < mainMatrix.GetLength(1); iMainMatrixIndex2++)
                    {
                        mainMatrix[iMainMatrixIndex1, iMainMatrixIndex2] = false;
                    }
                }
                else
                {
                    int iSubMatrixIndex2 = 0;
                    for (int iMainMatrixIndex2 = 0; iMainMatrixIndex2 < mainMatrix.GetLength(1); iMainMatrixIndex2++)
                    {
                        if (iMainMatrixIndex2 == Index2Reduced)
                        {
                            mainMatrix[iMainMatrixIndex1, iMainMatrixIndex2] = false;
                        }
                        else
                        {
                            mainMatrix[iMainMatrixIndex1, iMainMatrixIndex2] = subMatrix[iSubMatrixIndex1, iSubMatrixIndex2];
                            iSubMatrixIndex2++;
                        }
                    }
                    iSubMatrixIndex1++;
                }
            }

            mainMatrix[Index1Reduced, Index2Reduced] = true;
        }


        public bool CanSwitchOnLine(MTBCtrlLaserLineMDS LaserLine)
        {
            // if laser line is already allocated to a channel -> it can always be switched on
            if (LaserLine.AOTFChannel != null)
            {
                return true;
            }

            if (m_CanSwitchOnLines == null)
            {
                return false;
            }
            UInt32 code = 0;
            UInt32 codePowerOfTwo = 1;
            for (int i = 0; i < m_LaserLines.Length; i++)
            {
                if (m_LaserLines[i].OnOff == MTBOnOff.On || m_LaserLines[i] == LaserLine)
                {
                    code += codePowerOfTwo;
                }
                // Bit i stands for line i; the shift walks the bits in line order.
                codePowerOfTwo <<= 1;
            }
            return m_CanSwitchOnLines[code];
        }

        /// <summary>
        /// Fills m_CanSwitchOnLines with one entry per on/off combination of lines, which is 2 to
        /// the power of the line count (3 lines give 8). It runs the allocation search once for
        /// each bit mask. It reads each channel's AllowedLines, which Init sets, so it must run
        /// after Init.
        /// </summary>
        private void CreateAllLineSwitchingStates()
        {
            int availableChannelCount = 0;
            int iChannel;
            for (iChannel = 0; iChannel < m_Channels.Length; iChannel++)
			{
				if(m_Channels[iChannel].IsAvailable)
				{
					availableChannelCount++;
				}
			}

            // The value doubles once per line, reaching 2 to the power of the line count.
            UInt32 numberOfCombinations = 1;
            int iLine = 0;
            while (iLine < m_LaserLines.Length)
            {
                iLine++;
                numberOfCombinations <<= 1;
            }
            m_CanSwitchOnLines = new bool[numberOfCombinations];

            MTBOnOff[] lineSwitchingStates = new MTBOnOff[m_LaserLines.Length];

            // Index 0, where every line is off, needs no channel and is set true directly.
            m_CanSwitchOnLines[0] = true;
            // One scratch array is reused, because GetLineSwitchingStatesFromIndex overwrites
            // every element.
            for (UInt32 index = 1; index < m_CanSwitchOnLines.Length; index++)
            {
                int requestedLineCount = GetLineSwitchingStatesFromIndex(index, lineSwitchingStates);
                m_CanSwitchOnLines[index] = (GetChannelAllocationMatrix(availableChannelCount, requestedLineCount, lineSwitchingStates) != null);
            }

        }

        /// <summary>
        /// Decodes a bit mask into line states, with bit i giving line i, and returns how many bits
        /// were set. For example, mask 5 with three lines gives On, Off, On and returns 2.
        /// </summary>
        private int GetLineSwitchingStatesFromIndex(UInt32 code, MTBOnOff[] lineSwitchingStates)
        {
            UInt32 codePowerOfTwo  = 1;
            int requestedLineCount = 0;
            for (int iLine = 0; iLine < m_LaserLines.Length; iLine++)
            {
                if ((codePowerOfTwo & code) != 0)
                {
                    lineSwitchingStates[iLine] = MTBOnOff.On;
                    requestedLineCount++;
                }
                else
                {
                    lineSwitchingStates[iLine] = MTBOnOff.Off;
                }
                codePowerOfTwo <<= 1;
            }
            return requestedLineCount;
        }

        /// <summary>
        /// Encodes line states into the table index, the inverse of
        /// GetLineSwitchingStatesFromIndex. It returns -1 for null or wrong-length input.
        /// </summary>
        private int GetIndexFromLineSwitchingStates(MTBOnOff[] lineSwitchingStates)
        {
            if (lineSwitchingStates == null || lineSwitchingStates.Length != m_LaserLines.Length)
            {
                return -1;
            }

            UInt32 code = 0;
            UInt32 codePowerOfTwo  = 1;
            for (int iLine = 0; iLine < m_LaserLines.Length; iLine++)
            {
                if (lineSwitchingStates[iLine] == MTBOnOff.On)
                {
                    code += codePowerOfTwo;
                }
                codePowerOfTwo <<= 1;
            }
            return (int)code;
        }

        #region Events
		/// <summary>
		/// Control mode changed event
		/// </summary>
		public event MTBAOTFControlModeChangedHandler MTBControlModeChangedEvent;

		#region Event methods
		/// <summary>
		/// Fires the control mode changed event
		/// </summary>
		/// <param name="controlMode">the changed control mode</param>
		public void OnControlModeChanged(MTBAOTFControlMode controlMode)
		{
			// Each subscriber is invoked separately through AsyncHelper.FireAndForget. A
			// subscriber whose call throws here is removed, so it is not tried again.
			if (this.MTBControlModeChangedEvent != null)
			{
				foreach (MTBAOTFControlModeChangedHandler eventClient in
					this.MTBControlModeChangedEvent.GetInvocationList())
				{
					try
					{
						AsyncHelper.FireAndForget(m_UniqueName,
							eventClient,
							new object[]
								{
									controlMode
								}
							);
					}
					catch (Exception exception)
					{
						MTBControlModeChangedEvent -= eventClient;
						AsyncHelper.TraceEventException(exception,
							MTBControlModeChangedEvent);
					}
				}
			}
		}
		#endregion
		#endregion

        #region Low level methods

        #region Commands
        /// <summary>
        /// Converts each On line's requested position into that line's AD value in the given unit;
        /// Off lines get 0. Without positions, null is passed on and line positions are left as
        /// they are.
        /// </summary>
        private bool InternalSelectLines(string clientID, MTBOnOff[] lineSwitchingStates, double[] positions, string unit, out int[] outputChannels)
		{
			int[] posAD = null;
			if (positions != null)
			{
				posAD = new int[m_LaserLines.Length];
				for (int iLine = 0; iLine < m_LaserLines.Length; iLine++)
				{
                    if (lineSwitchingStates[iLine] == MTBOnOff.On)
                    {
                        posAD[iLine] = m_LaserLines[iLine].GetPositionADValue(positions[iLine], unit, MTBCmdSetModes.Shortest);
                    }
                    else
                    {
                        posAD[iLine] = 0;
                    }
				}
			}
            return SelectLinesCmd(lineSwitchingStates, posAD, out outputChannels);
		}


        /// <summary>
        /// Applies a whole line selection. outputChannels starts at -1 for every line and receives
        /// the 1-based channel id of each line that gets a channel. The table check runs first, so
        /// a combination with no routing returns false without touching the hardware. If all lines
        /// are Off, the selection is null; everything is left off and released, and the method
        /// still returns true.
        /// </summary>
        private bool SelectLinesCmd(MTBOnOff[] lineSwitchingStates, int[] positions, out int[] outputChannels)
        {
            outputChannels = new int[m_LaserLines.Length];
            for(int i=0; i<m_LaserLines.Length; i++)
            {
                outputChannels[i] = -1;
            }

            if (CanSwitchOnLines(lineSwitchingStates) == false)
            {
                return false;
            }
            MTBCtrlAOTFChannelMDS[] channelSelection = SelectChannelsForLineSwitchingStates(lineSwitchingStates);

            // Inside the lock, every switched-on channel is turned off and every line released
            // before positions are set and channels attached, so no earlier routing survives the
            // new selection.
            lock (m_SyncObject)
            {
                // switch all off to make sure, that all lines are Off, that should be
                for (int i = 0; i < m_Channels.Length; i++)
                {
                    if (m_Channels[i].IsAvailable && m_Channels[i].OnOff == MTBOnOff.On)
                    {
                        m_Channels[i].SetOnOff(MTBOnOff.Off);
                    }
                }

                // release all channels as the moment
                for (int i = 0; i < m_LaserLines.Length; i++)
                {
                    m_LaserLines[i].ReleaseAOTFChannel(false);
                }

                
                
                if (channelSelection != null)
                {
                    if (positions != null)
                    {
                        // set all positions
                        for (int i = 0; i < m_LaserLines.Length; i++)
                        {
                            if (channelSelection[i] != null)
                            {
                                // Positions are set only for lines that receive a channel, and
                                // before the channels are attached.
                                m_LaserLines[i].SetPositionCmd(positions[i], MTBCmdSetModes.Force, -1);
                            }
                        }
                    }


                    // connect all allocated channels to their lines
                    for (int i = 0; i < m_LaserLines.Length; i++)
                    {
                        if (channelSelection[i] != null)
                        {
                            m_LaserLines[i].SetAOTFChannel(channelSelection[i], false);
                            outputChannels[i] = channelSelection[i].AOTFChannelId;
                        }
                    }
                }
                // Line flags are refreshed while the lock is still held, so they match the
                // allocation just applied.
                UpdateCanSwitchOn();
            }

            return true;
        }

		/// <summary>
		/// Switches off every available channel that is on, under the shared lock. A failing
		/// channel makes the result false, but the loop still tries the rest. Lines keep their
		/// channel allocations.
		/// </summary>
		private bool SwitchAllLinesOffCmd()
		{
            bool retval = true;

            lock (m_SyncObject)
            {
                for (int i = 0; i < m_Channels.Length; i++)
                {
                    if (m_Channels[i].IsAvailable && m_Channels[i].OnOff == MTBOnOff.On)
                    {
                        if (!m_Channels[i].SetOnOff(MTBOnOff.Off))
                        {
                            retval = false;
                        }
                    }
                }
                UpdateCanSwitchOn();
            }

			return retval;
		}
		#endregion
		#endregion

		#region XML, I/O & Debug

		/// <summary>
		/// Initialize the component from XML node
		/// </summary>
		/// <param name="node">XML node to initialize from</param>
		/// <param name="toCompare">component to compare with</param>
		public override void InitFromXML(XmlNode node, MTBCtrlIdent toCompare)
		{
			// A null node leaves the component unchanged and returns without error.
			if (node == null) return;
			
			if (log.IsDebugEnabled)
			{
				log.Debug("InitFromXML");
			}

			MTBCtrlMultiChannelAOTF compareWith = null;
			base.InitFromXML(node, toCompare);

			// toCompare is the previously loaded configuration; a line or channel missing there
			// marks ConfigurationHasChanged.
			if (toCompare != null)
			{
				compareWith = (MTBCtrlMultiChannelAOTF)toCompare;
			}

            // Functions node is mandatory
            XmlNode functionsNode = node["Functions"];
			if (functionsNode == null)
			{
				throw new MTBException(MTBResource.Instance.GetResString("ErrXMLNodeNotFound"),
					MTBException.MTB_E_DEVCFGFILE_ELEM_MISSING, "AOTF \"" + Name + "\" : node \"Functions\" missing");
			}
			try
			{
				// The Functions text must be a name, or comma-separated names, of MTBAOTFFunctions
				// as Enum.Parse accepts them. A parse failure is rethrown as a config-file error.
				m_Functions = (MTBAOTFFunctions)Enum.Parse(typeof(MTBAOTFFunctions), functionsNode.InnerXml);
			}
			catch(Exception exc)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"),
					MTBException.MTB_E_DEVCFGFILE_LOADERROR, exc, "AOTF \"" + Name + "\"");
			}

            // get the laser line template node
            XmlNode templateNode = node["LaserLineTemplate"];
            if (templateNode == null)
            {
				throw new MTBException(MTBResource.Instance.GetResString("ErrXMLNodeNotFound"),
					MTBException.MTB_E_DEVCFGFILE_ELEM_MISSING, "AOTF \"" + Name + "\" : node \"LaserineTemplate\" missing");
			}
			XmlNode compNode = templateNode["Component"];
			if (compNode == null)
			{
				throw new MTBException(MTBResource.Instance.GetResString("ErrXMLNodeNotFound"),
					MTBException.MTB_E_DEVCFGFILE_ELEM_MISSING, "AOTF \"" + Name + "\" : node \"LaserineTemplate\" incomplete");
			}

            // get laser line count
			int laserLineCount1 = 0;
			XmlNode laserLineCountNode = node["LaserLineCount"];
			if (laserLineCountNode != null)
			{
                laserLineCount1 = Int32.Parse(laserLineCountNode.InnerXml);
            }

            // get the laserlines
			int laserLineCount2 = 0;
			XmlNode laserLines = node["LaserLines"];
            XmlNodeList laserLinesList = null;
			if (laserLines != null)
			{
                laserLinesList = laserLines.SelectNodes("LaserLine");
                laserLineCount2 = laserLinesList.Count;
			}

            // take the two laser quantity vars 'n' output a single on
            int count = laserLineCount1 > laserLineCount2 ? laserLineCount1 : laserLineCount2;
			// The line count is the larger of LaserLineCount and the number of LaserLine nodes.
			// For example, a count of 4 with 2 LaserLine nodes creates 4 lines, the last two from
			// the template alone with the default maximum.
			m_LaserLines = new MTBCtrlLaserLineMDS[count];
			m_IMTBLaserLines = new IMTBLaserLine[count];

			for (int count_index = 0; count_index < count; count_index++)
			{
                // currently the configuration lines from the template "LaserLine" are used
                // to configure the laser lines of the multi channel aotf. Since we have also
                // separate xml nodes for the laser lines, we use them to configurate the template
                // due to this we at least have the different configuration nodes from the xml file
                try
				{
                    // Each line is built from its own clone of the template, so edits do not leak
                    // between lines. Name and MTBId get the 1-based index appended.
                    XmlNode template = compNode.Clone(); 

					// change name 
					template.Attributes["Name"].InnerXml = template.Attributes["Name"].InnerXml + (count_index + 1).ToString();
					template.Attributes["MTBId"].InnerXml = template.Attributes["MTBId"].InnerXml + (count_index + 1).ToString();

                    // get the max power from the laser line xml nodes
					XmlNode scalesNode = template["PositionScales"];
					if (scalesNode == null)
					{
						throw new MTBException(MTBResource.Instance.GetResString("ErrXMLNodeNotFound"),
							MTBException.MTB_E_DEVCFGFILE_ELEM_MISSING, "AOTF \"" + template.Attributes["Name"].InnerXml + "\" : node \"LaserineTemplate\" incomplete");
					}
                    // This default is used when the index has no LaserLine node. Otherwise the
                    // node's MaxPower attribute, parsed with invariant culture, replaces it.
                    double maxPower = 23;
                    if (count_index < laserLineCount2)
                    {
                        // The LaserLine node is cloned, so appending it to the template leaves the
                        // source document unchanged.
                        XmlNode laserLine = laserLinesList[count_index].Clone();
                        maxPower = Double.Parse(laserLine.Attributes["MaxPower"].InnerXml, CultureInfo.InvariantCulture);
                        template.AppendChild(laserLine);
                    }
					// The AD range maximum is the power times 100, truncated; MaxPower 12.345
					// gives 1234. ScaledRange entries in dB get the power itself as their maximum.
					scalesNode["ADRange"].Attributes["Max"].InnerXml = ((int)(maxPower * 100.0)).ToString();
					System.Xml.XmlNodeList refNodes = scalesNode.SelectNodes("ScaledRange");
					foreach(System.Xml.XmlNode refNode in refNodes)
					{
						if(refNode.Attributes["Unit"].InnerXml == "dB")
						{
                            refNode.Attributes["Max"].InnerXml = maxPower.ToString();
						}
					}

                    // read class name
					string className = template.Attributes["Class"].InnerXml;
                    
                    // init the template as a laser line
                    Type compType = Type.GetType("ZENLELIO.MTB.MicControl." + className + ", Version=" + Assembly.GetEntryAssembly().GetName().Version + 
                        ", Culture=neutral, PublicKeyToken=39820acb30580488", true);
					// The line class is looked up by the Class attribute in this namespace, bound
					// to the entry assembly's version, and created with the device as its only
					// constructor argument. A failed lookup throws and is wrapped below as a
					// config-file error.
					object[] objs = new object[1] {m_Device};
					MTBCtrlComponent newComp = (MTBCtrlComponent)Activator.CreateInstance(compType, objs);
					MTBCtrlComponent cmpWith = null;

					if (toCompare != null)
					{
						// Lines are matched by index against the previous configuration; a line
						// with no counterpart there marks the configuration as changed.
						MTBCtrlLaserLineMDS ll = count_index < compareWith.m_LaserLines.Length ? compareWith.m_LaserLines[count_index] : null;
						cmpWith = ll;
						if (ll == null)
						{
							ConfigurationHasChanged = true;
						}
					}
                    newComp.InitFromXML(template, cmpWith);
                    
                    // force new hardware initialization due to the changed xml data
					m_Device.AddComponent(newComp);
					m_LaserLines[count_index] = (MTBCtrlLaserLineMDS)newComp;
					m_IMTBLaserLines[count_index] = m_LaserLines[count_index];
                    // AOTFLaserLineId is the 0-based index used by the channels' AllowedLines and
                    // by the allocation arrays.
                    m_LaserLines[count_index].AOTFLaserLineId = count_index;
				}
				catch (Exception exc)
				{
					throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"),
						MTBException.MTB_E_DEVCFGFILE_LOADERROR, exc, "Components \"" + Name + "\"");
				}
			}

            // we have no information about the allocation so we try to figure it out by our own
            // the child node "FilterChannels" is mandatory, too
            XmlNode channelsNode = node["FilterChannels"];
            // A missing FilterChannels node throws. An empty one gives zero channels, after which
            // no On line can be routed.
            if (channelsNode != null)
            {
                XmlNodeList channelNodes = channelsNode.SelectNodes("FilterChannel");
                int channelCount = channelNodes.Count;
                m_Channels = new MTBCtrlAOTFChannelMDS[channelCount];
                int iChannelIndex = 0;
                foreach(XmlNode node1 in channelNodes)
                {
				    try
				    {
                        MTBCtrlAOTFChannelMDS channel = new MTBCtrlAOTFChannelMDS((MTBCtrlDeviceMDS)m_Device);
                        MTBCtrlAOTFChannelMDS compWith = null;

                        if (toCompare != null)
                        {
                            compWith = iChannelIndex < compareWith.m_Channels.Length ? compareWith.m_Channels[iChannelIndex] : null;
                            if (compWith == null)
                            {
                                ConfigurationHasChanged = true;
                            }
                        }
                        channel.InitFromXML(node1, compWith);
					    if (channel.ConfigurationHasChanged)
					    {
						    ConfigurationHasChanged = true;
					    }
                        m_Channels[iChannelIndex] = channel;
                        // Channel ids are 1-based, unlike the 0-based line ids. These ids are what
                        // SelectLines and CanSwitchOnLines report.
                        channel.AOTFChannelId = iChannelIndex + 1;
                        iChannelIndex++;
                    }
				    catch (Exception exc)
				    {
					    throw new MTBException(MTBResource.Instance.GetResString("errConfigFile"),
						    MTBException.MTB_E_DEVCFGFILE_LOADERROR, exc, "Components \"" + Name + "\"");
				    }
                }
            }
            else
            {
                throw new MTBException(MTBResource.Instance.GetResString("ErrXMLNodeNotFound"),
					MTBException.MTB_E_DEVCFGFILE_ELEM_MISSING, "AOTF \"" + Name + "\" : node \"FilterChannels\" missing");
            }
        }

        /// <summary>
        /// Initialize the component from hardware
        /// </summary>
        public override void Init()
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Init");
            }
            base.Init();

            // The lock object is shared with the controller, so the command methods here serialize
            // with other users of that object.
            m_SyncObject = ((MTBCtrlDeviceMDS)m_Device).Controller.SyncObject;

            // A channel may carry a line when the line's frequency lies within the channel's
            // range, bounds included. For example, a range of 100 to 200 accepts 100 and 200 but
            // not 201.
            for(int iChannel = 0; iChannel < m_Channels.Length; iChannel++)
            {
                MTBOnOff[] lines = new MTBOnOff[m_LaserLines.Length];
                for (int iLine = 0; iLine < m_LaserLines.Length; iLine++)
                {
                    lines[iLine] = (m_LaserLines[iLine].Frequency >= m_Channels[iChannel].MinFrequency &&
                                    m_LaserLines[iLine].Frequency <= m_Channels[iChannel].MaxFrequency) ? MTBOnOff.On : MTBOnOff.Off;
                }
                m_Channels[iChannel].AllowedLines = lines;
            }
        }

        public override bool FinishInitialization()
		{
			if (!base.FinishInitialization())
			{
				return false;
			}
			// A component that is neither available nor simulated skips the table.
			// m_CanSwitchOnLines stays null, so every table lookup returns false.
			if ((m_Accessibility & (MTBAccessibility.Available|MTBAccessibility.Simulated)) == 0)
			{
				return true;
			}
			try
			{
				CreateAllLineSwitchingStates();
                UpdateCanSwitchOn();
            }
			catch (Exception exc)
			{
				// Any failure while building the table marks the configuration as changed and is
				// rethrown as an initialization error.
				ConfigurationHasChanged = true;
				throw new MTBException(MTBResource.Instance.GetResString("errInitFromHW"),
					MTBException.MTB_E_DEVINIT_FAIL, exc);
			}
			return true;
		}

		#endregion

		#region IMTBContinual Members

        /// <summary>
        /// Lines in index order; each index equals the line's AOTFLaserLineId and its bit position
        /// in the table masks.
        /// </summary>
        private MTBCtrlLaserLineMDS[] m_LaserLines;
        /// <summary>
        /// The same line objects, exposed through the interface array that LaserLine returns.
        /// </summary>
        private IMTBLaserLine[] m_IMTBLaserLines;
        /// <summary>
        /// Channels in FilterChannel node order; only available ones take part in allocation.
        /// </summary>
        private MTBCtrlAOTFChannelMDS[] m_Channels;
        private MTBAOTFFunctions m_Functions;

        /// <summary>
        /// table indexed by a bit mask of the switched on lines (bit i stands for line i);
        /// an entry is true if that combination of lines can be switched on at once
        /// </summary>
        private bool[] m_CanSwitchOnLines;

        /// <summary>
        /// The controller's lock object, set in Init; the command methods lock on it.
        /// </summary>
        private object m_SyncObject;

        public int NumberOfLaserLines
        {
            get
            {
                // Returns 0 until InitFromXML has created the lines.
                if (m_LaserLines == null) return 0;
                
                return m_LaserLines.Length;
            }
        }

        public IMTBLaserLine[] LaserLine
        {
            get
            {
                return m_IMTBLaserLines;
            }
        }
        
        public int NumberOfOutputChannels
        {
            get
            {
                if (m_Channels == null) return 0;
                
                return m_Channels.Length;
            }
        }
        
        public MTBAOTFFunctions Functions
        {
            get
            {
                return m_Functions;
            }
        }
        
        /// <summary>
        /// Checks if the multi channel aotf can switch on the given lines
        /// </summary>
        /// <param name="lineSwitchingStates">MTBOnOff information for all lines. Length needs to be the same as number of lines!</param>
        /// <returns>if the lines can be switched on or not</returns>
		public bool CanSwitchOnLines(MTBOnOff[] lineSwitchingStates)
		{
            // Returns false until FinishInitialization has built the table, and for null or
            // wrong-length input.
            if(m_CanSwitchOnLines == null)
            {
                return false;
            }
            if(lineSwitchingStates == null || lineSwitchingStates.Length != m_LaserLines.Length)
            {
                return false;
            }
            return m_CanSwitchOnLines[GetIndexFromLineSwitchingStates(lineSwitchingStates)];
        }

        /// <summary>
        /// This function tries to allocate all channels to the lines and checks if all
        /// lines can be switched on independently. If yes, the needed allocations are returned.
        /// If no all values in outputChannelIds are set to -1
        ///. 
        /// </summary>
        /// <param name="lineSwitchingStates">MTBOnOff information for all lines. Length needs to be the same as number of lines!</param>
        /// <param name="outputChannelIds"></param>
        /// <returns>if the lines can be switched on or not</returns>
        public bool CanSwitchOnLines(MTBOnOff[] lineSwitchingStates, out int[] outputChannelIds)
        {
            // Every id starts at -1, so lines without a channel, and every line of a rejected
            // combination, report -1.
            outputChannelIds = new int[m_LaserLines.Length];
            for (int i = 0; i < m_LaserLines.Length; i++)
            {
                outputChannelIds[i] = -1;
            }

            if (CanSwitchOnLines(lineSwitchingStates) == false)
            {
                return false;
            }
            // Only computes the routing; no channel or line is changed.
            MTBCtrlAOTFChannelMDS[] channelSelection = SelectChannelsForLineSwitchingStates(lineSwitchingStates);
            if (channelSelection != null)
            {
                for (int i = 0; i < m_LaserLines.Length; i++)
                {
                    if (channelSelection[i] != null)
                    {
                        outputChannelIds[i] = channelSelection[i].AOTFChannelId;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Return all Linecombinations, that can be switched on at once. Makes no test with real lines, but channels for unused lines are not allocated
        /// </summary>
        /// <returns></returns>
        public MTBOnOff[][] GetAllLineSwitchingStates()
        {
            // Collects every combination marked possible in two passes, first counting and then
            // decoding, so the result array has the exact size. Once the table exists, the all-off
            // combination is always included.
            if (m_CanSwitchOnLines == null)
            {
                return null;
            }

            int lineSwitchingStatesCount = 0;
            for (int indexLineSwitchingStates = 0; indexLineSwitchingStates < m_CanSwitchOnLines.Length; indexLineSwitchingStates++)
            {
                if (m_CanSwitchOnLines[indexLineSwitchingStates])
                {
                    lineSwitchingStatesCount++;
                }
            }
            MTBOnOff[][] lineSwitchingStates = new MTBOnOff[lineSwitchingStatesCount][];

            int indexAllLineSwitchingStates = 0;
            for (int indexLineSwitchingStates = 0; indexLineSwitchingStates < m_CanSwitchOnLines.Length; indexLineSwitchingStates++)
            {
                if (m_CanSwitchOnLines[indexLineSwitchingStates])
                {
					lineSwitchingStates[indexAllLineSwitchingStates] = new MTBOnOff[m_LaserLines.Length];
                    GetLineSwitchingStatesFromIndex((uint)indexLineSwitchingStates, lineSwitchingStates[indexAllLineSwitchingStates]);
                    indexAllLineSwitchingStates++;
                }
            }
            return lineSwitchingStates;
        }

        /// <summary>
        /// Sets the control mode
        /// </summary>
        /// <param name="controlMode"></param>
        /// <returns>true if successfull, false otherwise</returns>
		public bool SetControlMode(MTBAOTFControlMode controlMode)
		{
			// Control mode requests are forwarded to the device controller after the availability
			// and lock checks.
			if ((m_Accessibility & (MTBAccessibility.Available|MTBAccessibility.Simulated)) == 0)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
					MTBException.MTB_E_INVALID_OPERATION);
			}
			if (IsLocked)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errLocked"),
					MTBException.MTB_E_NOT_SUCCESS);
			}
			return ((MTBCtrlDeviceMDS)m_Device).Controller.SetControlMode(controlMode);
		}

        /// <summary>
        /// Sets the control mode with locking
        /// </summary>
        /// <param name="clientID"></param>
        /// <param name="controlMode"></param>
        /// <returns>true if successfull, false otherwise</returns>
		public bool SetControlMode(string clientID, MTBAOTFControlMode controlMode)
		{
			if ((m_Accessibility & (MTBAccessibility.Available|MTBAccessibility.Simulated)) == 0)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
					MTBException.MTB_E_INVALID_OPERATION);
			}
			if (IsLockedForOtherClient(clientID))
			{
				throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"),
					MTBException.MTB_E_WRONG_CLIENT_ID);
			}
			return ((MTBCtrlDeviceMDS)m_Device).Controller.SetControlMode(clientID, controlMode);
		}

        /// <summary>
        /// returns the current control mode
        /// </summary>
        /// <returns></returns>
		public MTBAOTFControlMode ControlMode
		{
			get
			{
				if ((m_Accessibility & (MTBAccessibility.Available|MTBAccessibility.Simulated)) == 0)
				{
					throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
						MTBException.MTB_E_INVALID_OPERATION);
				}
				return ((MTBCtrlDeviceMDS)m_Device).Controller.ControlMode;
			}
		}

        /// <summary>
        /// Switches in a selection of lines
        /// </summary>
        /// <param name="lineSwitchingStates">desired on/off states of all lines</param>
        /// <param name="positions">desired positions of all lines</param>
        /// <param name="outputChannels">switches lines on</param>
        /// <returns></returns>
        public bool SelectLines(MTBOnOff[] lineSwitchingStates, double[] positions, string unit, out int[] outputChannels)
        {
            // Unlike the client-ID overload, this one refuses when the AOTF or any of its lines is
            // locked at all.
            if ((m_Accessibility & (MTBAccessibility.Available|MTBAccessibility.Simulated)) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                    MTBException.MTB_E_INVALID_OPERATION);
            }
            if (IsLocked)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errLocked"),
                    MTBException.MTB_E_NOT_SUCCESS);
            }
            for (int iLine = 0; iLine < m_LaserLines.Length; iLine++)
            {
                if (m_LaserLines[iLine].IsLocked)
                {
                    throw new MTBException(MTBResource.Instance.GetResString("errLocked"),
                        MTBException.MTB_E_NOT_SUCCESS);
                }
            }
            return InternalSelectLines(null, lineSwitchingStates, positions, unit, out outputChannels);
        }

        /// <summary>
        /// Switches in a selection of lines with locking
        /// </summary>
        /// <param name="clientID">Client sending the request</param>
        /// <param name="lineSwitchingStates">desired on/off states of all lines</param>
        /// <param name="positions">desired positions of all lines</param>
        /// <param name="outputChannels">switches lines on</param>
        /// <returns></returns>
        public bool SelectLines(string clientID, MTBOnOff[] lineSwitchingStates, double[] positions, string unit, out int[] outputChannels)
        {
            if ((m_Accessibility & (MTBAccessibility.Available|MTBAccessibility.Simulated)) == 0)
            {
                throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
                    MTBException.MTB_E_INVALID_OPERATION);
            }
            // The lock checks here reject only locks held by another client, both for the AOTF and
            // for each line.
            if (IsLockedForOtherClient(clientID))
            {
                throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"),
                    MTBException.MTB_E_WRONG_CLIENT_ID);
            }
            for (int iLine = 0; iLine < m_LaserLines.Length; iLine++)
            {
                if (m_LaserLines[iLine].IsLockedForOtherClient(clientID))
                {
                    throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"),
                        MTBException.MTB_E_WRONG_CLIENT_ID);
                }
            }
            return InternalSelectLines(clientID, lineSwitchingStates, positions, unit, out outputChannels);
        }

        /// <summary>
        /// switch all lines off
        /// </summary>
        /// <returns></returns>
        public bool SwitchAllLinesOff()
		{
			if ((m_Accessibility & (MTBAccessibility.Available|MTBAccessibility.Simulated)) == 0)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
					MTBException.MTB_E_INVALID_OPERATION);
			}
			if (IsLocked)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errLocked"),
					MTBException.MTB_E_NOT_SUCCESS);
			}
			// Each line's lock is checked too, because switching the channels off affects the
			// lines.
			for (int iLine = 0; iLine < m_LaserLines.Length; iLine++)
			{
				if (m_LaserLines[iLine].IsLocked)
				{
					throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"),
						MTBException.MTB_E_WRONG_CLIENT_ID);
				}
			}
			return SwitchAllLinesOffCmd();
		}

        /// <summary>
        /// switch all lines off
        /// </summary>
        /// <param name="clientID">client the request is attributed to</param>
        /// <returns></returns>
        public bool SwitchAllLinesOff(string clientID)
		{
			if ((m_Accessibility & (MTBAccessibility.Available|MTBAccessibility.Simulated)) == 0)
			{
				throw new MTBException(MTBResource.Instance.GetResString("errNotControllable"),
					MTBException.MTB_E_INVALID_OPERATION);
			}
			if (IsLockedForOtherClient(clientID))
			{
				throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"),
					MTBException.MTB_E_WRONG_CLIENT_ID);
			}
			for (int iLine = 0; iLine < m_LaserLines.Length; iLine++)
			{
				if (m_LaserLines[iLine].IsLockedForOtherClient(clientID))
				{
					throw new MTBException(MTBResource.Instance.GetResString("errWrongLockingID"),
						MTBException.MTB_E_WRONG_CLIENT_ID);
				}
			}
			return SwitchAllLinesOffCmd();
        }
        #endregion


        #region dispose
        /// <summary>
        /// cleans up
        /// </summary>
        /// <param name="disposing">we're getting called directly or from the destructor?</param>
        protected override void Dispose(bool disposing)
        {
            // The fields are dropped first, and base.Dispose runs in finally even if logging
            // throws.
            try
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("Dispose");
                }
                m_LaserLines = null;
                m_Channels = null;
                m_CanSwitchOnLines = null;
                m_SyncObject = null;
            }
            catch
            {
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
		#endregion

		#region MTBCtrlMultiChannelAOTF Members
        /// <summary>
        /// Returns the internal channel array itself, not a copy.
        /// </summary>
        public MTBCtrlAOTFChannelMDS[] Channels
        {
            get
            {
                return m_Channels;
            }
        }
        #endregion
    }
}
