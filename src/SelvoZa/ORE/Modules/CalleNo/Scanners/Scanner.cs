/*
 * Gives scanners a callback for passing found target data on and makes them follow the AR
 * manager's status. Active activates a scanner, Destroying destroys it, and every other status
 * deactivates it. ScannerData is the data type whose Create builds a scanner for an ARManager
 * container.
 */
using System;
using UnityEngine;

namespace SelvoZa.ORE.Modules.CalleNo.Scanners
{
    /// <summary>
    /// A Scanner is responsible for finding IARTargets and sending them to the TargetManager to be created
    /// </summary>
    public abstract class ScannerBase: ConfigurationBase
    {
        protected Action<ScannerTargetData> addTarget;
        protected ScannerBase() { }

        /// <summary>
        /// addTarget stays null until this runs, so a scanner must be initialized before it reports
        /// targets.
        /// </summary>
        public void Init (Action<ScannerTargetData> addTarget)
        {
            this.addTarget = addTarget;
        }

        protected void RegisterARStateChanged(ARManager.ARStateChangedRegister register)
        {
            register(HandleChangedARState);
        }

        void HandleChangedARState(ObjectStatus currentState)
        {
            switch (currentState)
            {
                case ObjectStatus.Active:
                    Activate();
                    break;
                case ObjectStatus.Destroying:
                    Destroy();
                    break;
                default:
                    Deactivate();
                    break;
            }
        }
    }

    public abstract class ScannerData: DataBase<ScannerBase, ARManager>{
        protected ScannerData() {
        }
    }
}
