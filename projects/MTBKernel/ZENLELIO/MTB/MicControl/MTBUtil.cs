/*
 * Exposes a remotable utility object that maps a component's unique name to its component name
 * through the shared resource singleton.
 */
using System;
using System.Runtime.Remoting.Channels.Ipc;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    public class MTBUtil : MarshalByRefObject, ZENLELIO.MTB.Api.IMTBUtil
    {
        public MTBUtil()
        {
        }

        [System.Security.Permissions.SecurityPermission(
            System.Security.Permissions.SecurityAction.LinkDemand,
            Flags = System.Security.Permissions.SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            // A null lease gives the remoting object an unlimited lifetime, so remote clients are
            // not disconnected when a default lease expires.
            return null;
        }

        public string GetNameFromUniqueName(string uniqueName)
        {
            return MTBResource.Instance.GetComponentName(uniqueName);
        }
    }
}
