/*
 * Login operation driven as an IEnumerator that reports completion and a PlayerLoginResult.
 */
using System.Collections;

namespace BravelandOnline.Core
{
	public interface IPlayerLoginOperation : IEnumerator
	{
		bool IsCompleted { get; }
		PlayerLoginResult Result { get; }
	}
}
