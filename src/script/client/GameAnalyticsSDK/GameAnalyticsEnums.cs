/*
 * GameAnalytics enums for error severity, gender, progression status and resource flow, each
 * starting with Undefined at zero.
 */
using UnityEngine;

namespace GameAnalyticsSDK
{
	public enum GAErrorSeverity
	{
		Undefined = 0,
		Debug,
		Info,
		Warning,
		Error,
		Critical
	}

	public enum GAGender
	{
		Undefined = 0,
		male,
		female
	}

	public enum GAProgressionStatus
	{
		Undefined = 0,
		Start,
		Complete,
		Fail
	}

	public enum GAResourceFlowType
	{
		Undefined = 0,
		Source,
		Sink
	}

}
