/*
 * Static factory for platform services: it shows alerts through Utilities.AlertViews, builds a new
 * native web view per call, and lazily creates single shared instances of the utility plugin
 * bindings and certificate validator.
 */
using UnityEngine;

class PluginFactory {
	private static ICertificateValidation validator;
	private static INativePluginBindings utilityPluginsInstance = null;

	public static INativeAlertView CreateAlertView(string title, string message, System.Action dismissed) {

		Utilities.AlertViews.ShowAlertWithTitleAndMessage( title, message );
		return null;
	}

	public static INativeWebView CreateNativeWebView(){
		return new NativeWebViewAndroid();
	}

	/// <summary>
	/// Created on first access, then the same instance is returned on every later access.
	/// </summary>
	public static INativePluginBindings UtilityPlugins {
		get {
			if( utilityPluginsInstance == null ){
				utilityPluginsInstance = new PluginBindingsAndroid();
			}
			return utilityPluginsInstance;
		}
	}

	public static ICertificateValidation CertificateValidator {
		get {
			if( validator == null ){
				validator = new MonoCertificateValidator();
			}
			return validator;
		}
	}
}
