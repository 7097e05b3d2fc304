/*
 * Long-operation progress callbacks; one overload lets the callee request cancellation.
 */
namespace C1.Util
{
	public interface IOnLongOpInProgressProvider
	{
        void OnLongOpInProgress(out bool cancel);
        void OnLongOpInProgress();
	}
}
