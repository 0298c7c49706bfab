/*
 * Averages the newest n values in a fixed-length window of integer samples; the window is built on
 * the first AddValue call.
 */
using System.Collections.Generic;

namespace ZENLELIO.MTB.MicControl
{
    public class IntegerMean
    {
        Queue<int> m_MeanValuesQueue;
        int m_MaxDepth;

        public IntegerMean(int maxDepth)
        {
            m_MaxDepth = maxDepth;
        }

        public void AddValue(int val)
        {
            // The first sample fills every slot, so depth 4 and value 10 give 10,10,10,10.
            if (m_MeanValuesQueue == null)
            {
                m_MeanValuesQueue = new Queue<int>();
                for (int i = 0; i < m_MaxDepth; i++)
                {
                    m_MeanValuesQueue.Enqueue(val);
                }
            }
            m_MeanValuesQueue.Dequeue();
            m_MeanValuesQueue.Enqueue(val);
        }

        public double GetMean(int n)
        {
            int sum = 0;
            int[] mVArray = m_MeanValuesQueue.ToArray();
            // ToArray lists the oldest first, so this sums the newest n entries.
            for (int i = m_MeanValuesQueue.Count - n; i < m_MeanValuesQueue.Count; i++)
            {
                sum += mVArray[i];
            }
            return (double)sum / n;
        }
    }
}
