using ZENLELIO.MTB.Api;
using Log = log4net.ILog;

namespace ZENLELIO.MTB.MicControl
{
}
