/*
 * Base type for purchase state that UI polls while the purchase coroutine runs, plus the mapping
 * from a finished result to the loading popup's final message.
 */
using System.Collections.Generic;
using RalteNex;

namespace BravelandOnline
{
	public abstract class IapPurchase
	{
		public abstract bool IsCompleted { get; }
		public abstract IapPurchasePhase Phase { get; }
		public abstract int ProblemCode { get; }
		public abstract IapPurchaseResult Result { get; }
		public abstract List<BravelandOnline.Core.ParcelConsumedResult> ParcelResults { get; }

		/// <summary>
		/// UserCanceled, PlatformError and any unlisted result close the popup; other results
		/// notify with a message and an icon name.
		/// </summary>
		public void ConfigureLoadingPopup( LoadingPopup loading )
		{
			switch( Result ){
			case IapPurchaseResult.UserCanceled:
				loading.message = Localization.GetMessage( "IapManager.CancelPurchase" );
				loading.Close();
				break;
			case IapPurchaseResult.PlatformError:
				loading.message = Localization.GetMessage( "IapManager.ErrorPurchase" );
				loading.Close();
				break;
			case IapPurchaseResult.OfferError:
				// Offer problem codes share numbers with the general ones, so ProblemCode is read
				// against Result; here 3 means already accepted.
				if( ProblemCode == ProblemOfferAlreadyAccepted )
					loading.Notify( Localization.GetMessage( "IapManager.SpecialOffer" ), "error" );
				else
					loading.Notify( Localization.GetMessage( "IapManager.CantActivate" ), "error" );
				break;
			case IapPurchaseResult.Deferred:
				loading.Notify( Localization.GetMessage( "IapManager.ApprovalPending" ), "clock" );
				break;
			case IapPurchaseResult.Waiting:
				loading.Notify( Localization.GetMessage( "IapManager.OfferWillDeliver" ), "clock" );
				break;
			case IapPurchaseResult.Completed:
				loading.Notify( Localization.GetMessage( "IapManager.SuccessPurchase" ), "tick" );
				break;
			case IapPurchaseResult.Error:
				// ProblemIncorrect and ProblemRejected share a message, ProblemDone reports later
				// delivery with a clock icon, and ProblemNone, ProblemDelivery or any unknown code
				// get the generic message.
				switch( ProblemCode ){
				case ProblemBusy:
					loading.Notify( Localization.GetMessage( "IapManager.TryLater" ), "error" );
					break;
				case ProblemIncorrect:
				case ProblemRejected:
					loading.Notify( Localization.GetMessage( "IapManager.WrongPurchaseData" ), "error" );
					break;
				case ProblemVerification:
					loading.Notify( Localization.GetMessage( "IapManager.PurchaseNotVerify" ), "error" );
					break;
				case ProblemDone:
					loading.Notify( Localization.GetMessage( "IapManager.DeliveredSoon" ), "clock" );
					break;
				default:
					loading.Notify( Localization.GetMessage( "IapManager.CantPurchase" ), "error" );
					break;
				}
				break;
			default:
				loading.Close();
				break;
			}
		}

		/// <summary>
		/// General problem codes from the payment server, read with an Error result.
		/// </summary>
		public const int ProblemNone = 0, ProblemBusy = 1,
			ProblemIncorrect = 2, ProblemRejected = 3, ProblemVerification = 4,
			ProblemDone = 5, ProblemDelivery = 6;
		/// <summary>
		/// Offer problem codes, set only with an OfferError result.
		/// </summary>
		public const int
			ProblemOfferUnknown = 1,
			ProblemOfferNotAvailable = 2,
			ProblemOfferAlreadyAccepted = 3;
	}
}
