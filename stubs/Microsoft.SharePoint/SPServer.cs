// Stand-in for SharePoint's server objects (Microsoft.SharePoint.Administration), not the real
// product: the farm's servers as farm.xml lists them; the first one is this machine.
using System;

namespace Microsoft.SharePoint.Administration
{
    public enum SPServerRole
    {
        Application
    }

    public class SPServer
    {
        readonly Guid id;
        readonly string name;
        readonly SPServerRole role;

        internal SPServer(Guid id, string name, SPServerRole role)
        {
            this.id = id;
            this.name = name;
            this.role = role;
        }

        public static SPServer Local
        {
            get { return SPFarm.Local.Servers[0]; }
        }

        public Guid Id
        {
            get { return id; }
        }

        public string Name
        {
            get { return name; }
        }

        public SPServerRole Role
        {
            get { return role; }
        }
    }
}
