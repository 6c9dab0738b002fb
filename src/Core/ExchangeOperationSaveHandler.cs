using System;
using LitJson;
using RalteNex;

namespace BravelandOnline.Core
{
	/// <summary>
	/// Exchange operation save handler.
	/// </summary>
	public abstract class ExchangeOperationSaveHandler
	{
		/// <summary>
		/// Exchange operation.
		/// </summary>
		protected ExchangeOperation _exchangeOperation;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="BravelandOnline.Core.ExchangeOperationSaveHandler"/> class.
		/// </summary>
		/// <param name="operation">Exchange operation.</param>
		public ExchangeOperationSaveHandler(ExchangeOperation operation)
		{
			_exchangeOperation = operation;
		}
		
		/// <summary>
		/// Stores the operation status changed.
		/// </summary>
		/// <param name="request">Remote request.</param>
		public void StatusChangedHandler(RemoteRequestSecure request)
		{
			// Working is intermediate, so the handler stays subscribed until a final status
			// arrives.
			if (request.status == RemoteRequestStatus.Working)
			{
				return;
			}
			
			// Request finished without error
			if (request.status == RemoteRequestStatus.Success)
			{
				JObject result = request.result;
				
				JArray operations = result.Array ("exchangeOperations");
				
				if (operations != null)
				{
					foreach (JObject curOp in operations)
					{
						// Find operation for the result
						ExchangeOperation op = GlobalSingleton<Player>.current.FindExchangeOperationByJson(curOp);
						// Entries are matched by player lookup and then Equals, so each subclass's
						// Equals decides which results belong to this handler.
						if (op != null && op.Equals(_exchangeOperation))
						{
							OnOperationSuccess (request, curOp);
						}
					}
				}
			}
			// Request was in error
			else if (request.status == RemoteRequestStatus.Error)
			{
				// Only exchange_failed carries per-operation failures. Any other error code goes
				// to OnRequestFailure.
				if (request.error.code == "exchange_failed")
				{
					JObject extra = request.error.extra;
					// Consume data contains at least one failed operation
					JArray failedOps = extra.Array ("failedOperations");
					// Find the failed transaction (if this is us)
					if (failedOps != null && failedOps.Count > 0)
					{
						foreach (JObject failedOp in failedOps)
						{
							ExchangeOperation op = GlobalSingleton<Player>.current.FindExchangeOperationByJson(failedOp);
							// Find operation for the result
							if (op != null && op.Equals(_exchangeOperation))
							{
								// Get the error code
								string errorCode = failedOp.String ("code");
								
								// Get the appropriate object
								JObject errorObj = failedOp.Object ("extra");
								
								// Trigger error
								OnOperationFailure (request, errorCode, errorObj);
							}
						}
					}
				}
				else
				{
					OnRequestFailure(request);
				}
			}
			
			// Unsubscribes after the first non-Working status, whether or not this operation
			// appeared in the result. Statuses other than Success and Error unsubscribe without
			// any callback.
			GlobalSingleton<SaveManager>.current.OnStatusChanged -= StatusChangedHandler;
		}
		
		/// <summary>
		/// Raises the request failure event.
		/// </summary>
		/// <param name="request">Remote request.</param>
		protected virtual void OnRequestFailure(RemoteRequestSecure request)
		{
		}
		
		/// <summary>
		/// Raises the operation failure event.
		/// </summary>
		/// <param name="request">Remote request.</param>
		/// <param name="code">Code.</param>
		/// <param name="extra">Extra JSON object.</param>
		protected virtual void OnOperationFailure(RemoteRequestSecure request, string code, JObject extra)
		{
		}
		
		/// <summary>
		/// Raises the operation success event.
		/// </summary>
		/// <param name="request">Remote request.</param>
		/// <param name="obj">JSON object.</param>
		protected virtual void OnOperationSuccess(RemoteRequestSecure request, JObject obj)
		{
		}
	}
}
