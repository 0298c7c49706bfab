/*
 * Defines the hardware reports for the units of one CAN-based system, one class per unit. Each
 * constructor sets the main node and turns off m_HasMainInterfaceForComponents. Each InitTables
 * fills the named CAN node, changer, servo and axis tables that the inherited report uses, setting
 * unused tables to null. The classes hold no other state and differ only in these values.
 */
namespace ZENLELIO.MTB.Config
{
    /// <summary>
    /// Lists the main node as its only CAN node, with no changer, servo or axis tables.
    /// </summary>
    class ReportPollux : ReportCAN29Base
    {
        public ReportPollux()
        {
            // Node 25 is both the main node and the only CAN node entry.
            m_mainNode = 25;
            m_HasMainInterfaceForComponents = false;
        }

        protected override void InitTables()
        {
            this.m_CanNodes = new ReportBase.ListEntry[]
            {
                new ReportBase.ListEntry("Main", 25),
            };
            m_Changers = null;
            m_Servos = null;
            m_Axes = null;
        }
    }

    /// <summary>
    /// Nosepiece unit whose CAN node and main node are both 2; its single changer entry carries its
    /// own number 0.
    /// </summary>
    class ReportPolluxNosepiece : ReportCAN29Base
    {
        public ReportPolluxNosepiece()
        {
            m_mainNode = 2;
            m_HasMainInterfaceForComponents = false;
        }

        protected override void InitTables()
        {
            this.m_CanNodes = new ReportBase.ListEntry[]
            {
                new ReportBase.ListEntry("Nosepiece", 2),
            };
            m_Changers = new ReportBase.ListEntry[]
            {
                new ReportBase.ListEntry("Nosepiece", 0),
            };
            m_Servos = null;
            m_Axes = null;
        }
    }

    /// <summary>
    /// Reflector unit on node 1 with four changers numbered 0 to 3: the reflector and the
    /// excitation, beamsplitter and emission wheels.
    /// </summary>
    class ReportPolluxReflector : ReportCAN29Base
    {
        public ReportPolluxReflector()
        {
            m_mainNode = 1;
            m_HasMainInterfaceForComponents = false;
        }

        protected override void InitTables()
        {
            this.m_CanNodes = new ReportBase.ListEntry[]
            {
                new ReportBase.ListEntry("Reflector", 1),
            };
            m_Changers = new ReportBase.ListEntry[]
            {
                new ReportBase.ListEntry("Reflector", 0),
                new ReportBase.ListEntry("Excitation wheel", 1),
                new ReportBase.ListEntry("Beamsplitter wheel", 2),
                new ReportBase.ListEntry("Emission wheel", 3),
            };
            m_Servos = null;
            m_Axes = null;
        }
    }

    /// <summary>
    /// Camera changer unit whose CAN node table names node 84 while m_mainNode is 2; it has two
    /// changers, numbered 0 and 3, and two fieldstop servos, numbered 1 and 2.
    /// </summary>
    class ReportPolluxCameraChanger : ReportCAN29Base
    {
        public ReportPolluxCameraChanger()
        {
            m_mainNode = 2;
            m_HasMainInterfaceForComponents = false;
        }

        protected override void InitTables()
        {
            this.m_CanNodes = new ReportBase.ListEntry[]
            {
                new ReportBase.ListEntry("CameraChanger", 84),
            };
            m_Changers = new ReportBase.ListEntry[]
            {
                new ReportBase.ListEntry("virt. CameraChanger", 0),
                new ReportBase.ListEntry("Mirror", 3),
            };

            m_Servos = new ReportBase.ListEntry[]
            {
                new ReportBase.ListEntry("Y Fieldstop", 1),
                new ReportBase.ListEntry("X Fieldstop", 2),
            };
        
            m_Axes = null;
        }
    }

    /// <summary>
    /// Focus and stage unit with three CAN nodes; the focus node 15 is the main node, and there are
    /// no changer, servo or axis entries.
    /// </summary>
    class ReportPolluxXYZ : ReportCAN29Base
    {
        public ReportPolluxXYZ()
        {
            m_mainNode = 15;
            m_HasMainInterfaceForComponents = false;
        }

        protected override void InitTables()
        {
            this.m_CanNodes = new ReportBase.ListEntry[]
            {
                new ReportBase.ListEntry("Focus", 15),
                new ReportBase.ListEntry("Stage X", 38),
                new ReportBase.ListEntry("Stage Y", 39),
            };
            m_Changers = null;
            m_Servos = null;
            m_Axes = null;
        }
    }

    /// <summary>
    /// Trigger board on node 85, listed only as a CAN node.
    /// </summary>
    class ReportPolluxTrigger : ReportCAN29Base
    {
        public ReportPolluxTrigger()
        {
            m_mainNode = 85;
            m_HasMainInterfaceForComponents = false;
        }

        protected override void InitTables()
        {
            this.m_CanNodes = new ReportBase.ListEntry[]
            {
                new ReportBase.ListEntry("Trigger board", 85),
            };
            m_Changers = null;
            m_Servos = null;
            m_Axes = null;
        }
    }

    /// <summary>
    /// Prescan unit on node 82 with two LED servos numbered 1 and 2.
    /// </summary>
    class ReportPolluxPreScan : ReportCAN29Base
    {
        public ReportPolluxPreScan()
        {
            m_mainNode = 82;
            m_HasMainInterfaceForComponents = false;
        }

        protected override void InitTables()
        {
            this.m_CanNodes = new ReportBase.ListEntry[]
            {
                new ReportBase.ListEntry("Prescan", 82),
            };
            m_Changers = null;
            m_Servos = new ReportBase.ListEntry[]
            {
                new ReportBase.ListEntry("TL LED", 1),
                new ReportBase.ListEntry("RL LED", 2),
            };
            m_Axes = null;
        }
    }
    /// <summary>
    /// TL device on node 83 with a single servo entry numbered 0.
    /// </summary>
    class ReportPolluxTLDevice : ReportCAN29Base
    {
        public ReportPolluxTLDevice()
        {
            m_mainNode = 83;
            m_HasMainInterfaceForComponents = false;
        }

        protected override void InitTables()
        {
            this.m_CanNodes = new ReportBase.ListEntry[]
            {
                new ReportBase.ListEntry("TL Device", 83),
            };
            m_Changers = null;
            m_Servos = new ReportBase.ListEntry[]
            {
                new ReportBase.ListEntry("VIS LED", 0),
            };
            m_Axes = null;
        }
    }

    /// <summary>
    /// Condenser on node 34 with two changers, the turret as 1 and the shutter as 2.
    /// </summary>
    class ReportPolluxCondenser : ReportCAN29Base
    {
        public ReportPolluxCondenser()
        {
            m_mainNode = 34;
            m_HasMainInterfaceForComponents = false;
        }

        protected override void InitTables()
        {
            this.m_CanNodes = new ReportBase.ListEntry[]
            {
                new ReportBase.ListEntry("Condenser", 34),
            };
            m_Changers = new ReportBase.ListEntry[]
            {
                new ReportBase.ListEntry("Turret", 1),
                new ReportBase.ListEntry("Shuter", 2),
            };
            m_Servos = null;
            m_Axes = null;
        }
    }

    /// <summary>
    /// Loader on node 86 whose changer table lists the tray changer as 16 and the door as 48.
    /// </summary>
    class ReportPolluxLoader : ReportCAN29Base
    {
        public ReportPolluxLoader()
        {
            m_mainNode = 86;
            m_HasMainInterfaceForComponents = false;
        }

        protected override void InitTables()
        {
            this.m_CanNodes = new ReportBase.ListEntry[]
            {
                new ReportBase.ListEntry("Loader", 86),
            };
            m_Changers = new ReportBase.ListEntry[]
            {
                new ReportBase.ListEntry("Tray Changer", 16),
                new ReportBase.ListEntry("Door", 48),
            };
            m_Servos = null;
            m_Axes = null;
        }
    }

}
