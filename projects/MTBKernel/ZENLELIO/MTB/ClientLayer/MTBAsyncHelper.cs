/*
 * Declares a parameterless delegate type that returns a bool.
 */
using ZENLELIO.MTB.Api;
using System.Runtime.Remoting;
using System.Windows.Forms;

namespace ZENLELIO.MTB.ClientLayer
{
    public delegate bool StartMTBAsyncDelegate();
}
