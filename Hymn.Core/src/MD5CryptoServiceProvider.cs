/*
 * Declares an MD5 subclass whose only member is an empty public constructor.
 */
namespace Hymn
{
	/// <inheritdoc cref="MD5" />
	public class MD5CryptoServiceProvider : MD5
	{
		/// <summary>
		/// NoInlining keeps this constructor from being inlined into its callers.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public MD5CryptoServiceProvider()
		{
		}
	}
}
