/*
 * Tracks a last character position and high-surrogate flag; constructing or calling Init resets
 * them to -1 and false.
 */
namespace Sap.Data.Hana
{
	internal class GetCharsInfo
	{
		public long LastCharPosition;
		
		public bool LastCharIsHighSurrogate;
		
		public GetCharsInfo()
		{
			Init();
		}
		
		public void Init()
		{
			LastCharPosition = -1L;
			LastCharIsHighSurrogate = false;
		}
	}
}
