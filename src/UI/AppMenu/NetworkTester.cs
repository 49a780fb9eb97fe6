/*
 * Base for components that need the network. CheckNetwork runs succeedAction when IOManager
 * reports a connection. Otherwise it raises a hard no-connectivity error carrying the connectivity
 * status in a WebException message, then runs failAction. Either action may be null.
 */
namespace UI.AppMenu {
    using Utilities;
    using System;
    using System.Net;
    using UnityEngine;

    /// <summary>
    /// Base class for UI elements that require functioning network connection(s).
    /// </summary>
    public abstract class NetworkTester: MonoBehaviour {
        protected NetworkTester() {
        }

        protected virtual void CheckNetwork(Action succeedAction, Action failAction) {
            if (!IOManager.IsConnected()) {
                ErrorSystem.RaiseHardError(new WebException(string.Format("UI.AppMenu.NetworkTester: CheckNetwork: IOManager.GetConnectivityStatus=\"{0}\".", IOManager.GetConnectivityStatus())), GlobalDataKeys.ErrorKeys.NO_CONNECTIVITY_ERROR);

                if (failAction != null) {
                    failAction();
                }
            } else if (succeedAction != null) {
                succeedAction();
            }
        }
    }
}
