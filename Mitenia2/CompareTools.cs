/*
 * Compares two byte arrays byte by byte; two nulls count as equal, and one null or different
 * lengths count as unequal.
 */
namespace Mitenia2
{
	/// <summary>
	/// Summary description for CompareTools.
	/// </summary>
	public class CompareTools
	{
		public CompareTools()
		{}

        public static bool CompareByteArrays(byte[] data1, byte[] data2)
        {
            if(data1 == null && data2 == null)  {   return true; }
            if(data1 == null || data2 == null)  {   return false; }
            if(data1.Length != data2.Length)    {   return false; }

            // Stops at the first differing byte, so a mismatch near the start returns at once.
            for(int i=0;i<data1.Length;i++)
            {
                if(data1[i] != data2[i])
                {
                    return false;
                }
            }

            return true;
        }
	}
}
