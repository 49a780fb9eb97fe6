/// <summary>
/// Sends one error event carrying the default data plus the error's type and message, tagged
/// ErrorAnalytics. A null defaultErrorParameters throws before anything is queued.
/// </summary>
public class ErrorAnalyticsReporter : AAnalyticsReporterBase, IAnalyticsError {
	public ErrorAnalyticsReporter( System.Action<AnalyticEvent> enqueueEvent, System.Action forceFlush ) : base( enqueueEvent, forceFlush ) {
	}

	public void LogError( AnalyticsDefaultErrorParameters defaultErrorParameters ) {
		var parameters = GenerateDefaultEventData();
		parameters.Add( AnalyticsKeys.Error.Parameters.TYPE, defaultErrorParameters.type );
		parameters.Add( AnalyticsKeys.Error.Parameters.MESSAGE, defaultErrorParameters.message );

		enqueueEvent( new AnalyticEvent( AnalyticsKeys.Error.Log.ERROR, parameters, AnalyticInterface.ErrorAnalytics ) );
	}
}
